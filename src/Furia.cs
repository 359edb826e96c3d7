/*
 * Meters the monster's rage, which gates its attacks. Filtrar is applied to each frame's input and
 * removes the attack or run that the meter forbids. Continuous types drain while attacking, then
 * refill. The other types only refill, and are drained by calls to Gastar and FinDeSecuencia.
 * Reiniciar fills the meter and clears every timer.
 */
using System.Linq;
using UnityEngine;

namespace JugadorMonstruo
{
    /// <summary>
    /// La furia: un recurso que se gasta con el ataque y tarda en recuperarse. Cada tipo de monstruo
    /// tiene sus propios tiempos.
    /// </summary>
    internal static class Furia
    {
        /// <summary>
        /// Los tiempos de un tipo de monstruo. Si <see cref="Continuo"/> es falso, solo cuenta la recarga.
        /// </summary>
        private readonly struct Ajuste
        {
            /// <summary>
            /// When true, holding attack drains the full bar in SegundosDeAtaque, and reaching zero
            /// locks it out for SegundosAgotado.
            /// </summary>
            public readonly bool Continuo;
            public readonly float SegundosDeAtaque;
            public readonly float SegundosDeRecarga;
            public readonly float SegundosAgotado;

            public Ajuste(bool continuo, float ataque, float recarga, float agotado)
            {
                Continuo = continuo;
                SegundosDeAtaque = ataque;
                SegundosDeRecarga = recarga;
                SegundosAgotado = agotado;
            }
        }

        /// <summary>Nivel actual, de 0 (agotada) a 1 (llena).</summary>
        public static float Nivel { get; private set; } = 1f;

        /// <summary>Hasta cuándo el monstruo queda sin poder atacar.</summary>
        private static float _agotadoHasta;
        /// <summary>
        /// Set by Gastar and cleared by FinDeSecuencia or Reiniciar. While set, non-continuous
        /// types do not refill.
        /// </summary>
        private static bool _gastando;
        /// <summary>Hasta cuándo queda bloqueado el ataque tras acertar un golpe.</summary>
        private static float _pausaHasta;

        public static bool Agotado => Time.time < _agotadoHasta;

        /// <summary>Solo con la barra llena.</summary>
        public static bool PuedeAtacar => Nivel >= 1f;

        private static Ajuste Para(TipoMonstruo tipo)
        {
            // Any unlisted type gets the Runner values. A Runner that holds attack empties the bar
            // in 3 s, waits 2.5 s, then needs 5 s more to refill.
            return tipo switch
            {
                TipoMonstruo.Runner => new Ajuste(true, 3f, 5f, 2.5f),
                TipoMonstruo.Animal => new Ajuste(true, 5f, 5f, 2f),
                TipoMonstruo.Tumbler => new Ajuste(false, 0f, 4f, 0f),
                TipoMonstruo.Bowtie  => new Ajuste(false, 0f, 6f, 0f),
                TipoMonstruo.Hunter => new Ajuste(false, 0f, 2f, 0f),
                TipoMonstruo.Tick => new Ajuste(false, 0f, 30f, 0f),
                TipoMonstruo.Robe => new Ajuste(false, 0f, 5f, 0f),
                TipoMonstruo.SlowWalker => new Ajuste(false, 0f, 8f, 0f),
                TipoMonstruo.Beamer => new Ajuste(false, 0f, 7f, 0f),
                TipoMonstruo.Elsa => new Ajuste(false, 0f, 1f, 0f),
                _ => new Ajuste(true, 3f, 5f, 2.5f),
            };
        }

        /// <summary>Vuelve a llenar la barra.</summary>
        public static void Reiniciar()
        {
            Nivel = 1f;
            _agotadoHasta = 0f;
            _gastando = false;
            _pausaHasta = 0f;
        }

        /// <summary>Tras acertar un golpe, el ataque se pausa un rato.</summary>
        public static void GolpeAcertado()
        {
            _pausaHasta = Time.time + Mathf.Max(0f, Plugin.PausaTrasGolpe.Value);
        }

        /// <summary>Fin de la secuencia: la barra queda vacía.</summary>
        public static void FinDeSecuencia()
        {
            Nivel = 0f;
            _gastando = false;
        }

        /// <summary>Baja la furia hasta el nivel dado.</summary>
        public static void Gastar(float nivel)
        {
            _gastando = true;
            // Can only lower the meter: at 0.8, Gastar(0.5) gives 0.5, and a later Gastar(0.9)
            // leaves it at 0.5.
            Nivel = Mathf.Clamp01(Mathf.Min(Nivel, nivel));
        }

        /// <summary>Filtra lo que pulsa el jugador: lo que la furia no permite queda fuera.</summary>
        public static void Filtrar(ref EntradaMonstruo entrada, TipoMonstruo tipo)
        {
            if (!Plugin.UsarFuria.Value)
            {
                // With the meter turned off it stays full and the input passes through unchanged.
                Nivel = 1f;
                return;
            }
            Ajuste ajuste = Para(tipo);
            float dt = Time.deltaTime;

            if (ajuste.Continuo && Time.time < _pausaHasta)
            {
                // During the pause after a hit the attack is blocked. Since Atacar is now false,
                // the meter refills below.
                entrada.Atacar = false;
            }

            if (!ajuste.Continuo)
            {
                // Estos se recargan solos.
                if (!_gastando)
                {
                    // A 4 s recharge restores a quarter of the bar per second.
                    Nivel = Mathf.MoveTowards(Nivel, 1f, dt / ajuste.SegundosDeRecarga);
                }
                return;
            }

            // The lockout returns before the refill branch, so refilling starts only after the
            // lockout ends.
            if (Agotado)
            {
                entrada.Atacar = false;
                entrada.Correr = false;
                return;
            }

            if (entrada.Atacar)
            {
                Nivel = Mathf.MoveTowards(Nivel, 0f, dt / ajuste.SegundosDeAtaque);
                if (Nivel <= 0f)
                {
                    _agotadoHasta = Time.time + ajuste.SegundosAgotado;
                    entrada.Atacar = false;
                    entrada.Correr = false;
                }
            }
            else
            {
                Nivel = Mathf.MoveTowards(Nivel, 1f, dt / ajuste.SegundosDeRecarga);
            }
        }
    }
}
