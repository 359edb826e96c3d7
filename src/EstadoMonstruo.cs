using UnityEngine;

namespace JugadorMonstruo
{
    /// <summary>
    /// Lo que la autoridad publica de su monstruo y el piloto recibe (ver Mensajes para el orden).
    /// </summary>
    internal struct EstadoMonstruo
    {
        public FaseMonstruo Fase;
        public TipoMonstruo Tipo;
        public int Serie;
        public int EnemigoViewId;
        public float Furia;
        public bool Agotado;
        public int Vida;
        public int VidaMaxima;
        public float SegundosParaReaparecer;
        public Vector3 UltimaPosicion;
        public float Progreso;
        /// <summary>Disponibilidad de cada tipo mientras el piloto elige; null en las demás fases.</summary>
        public float[] Opciones;
        public float Presencia;
        public bool Retirada;
    }
}
