/*
 * Holds one frame of monster input and builds it from the local player's controls. LeerLocal turns
 * the movement axes into a world direction relative to the camera's heading, reads sprint and
 * interact as run and attack, and casts a ray for the aim point. Without a main camera it returns
 * an empty input: no movement, run or attack.
 */
using UnityEngine;

namespace JugadorMonstruo
{
    /// <summary>Lo que el monstruo quiere hacer este frame.</summary>
    internal struct EntradaMonstruo
    {
        /// <summary>Dirección del movimiento en el mundo.</summary>
        public Vector3 Direccion;
        public bool Correr;
        /// <summary>Mantener pulsado: el ataque dura el tiempo que se mantiene.</summary>
        public bool Atacar;

        /// <summary>Hacia dónde mira el jugador.</summary>
        public Vector3 Mirada;

        /// <summary>Hasta dónde apunta su mira.</summary>
        public Vector3 PuntoMira;

        private const float AlcanceMira = 40f;

        public readonly Vector3 MiradaPlana
        {
            get
            {
                Vector3 plana = Vector3.ProjectOnPlane(Mirada, Vector3.up);
                // Looking almost straight up or down leaves no usable horizontal part, so it falls
                // back to world forward.
                return plana.sqrMagnitude > 0.001f ? plana.normalized : Vector3.forward;
            }
        }

        /// <summary>Lo que está pulsando el jugador local.</summary>
        public static EntradaMonstruo LeerLocal(Enemy propio = null)
        {
            EntradaMonstruo entrada = new();
            Camera camara = Camera.main;
            if (camara == null)
            {
                return entrada;
            }

            Vector2 ejes = SemiFunc.InputMovement();
            Vector3 adelante = Vector3.ProjectOnPlane(camara.transform.forward, Vector3.up).normalized;
            // Right of the flattened camera heading. Facing +Z, a stick push of (1, 0) gives a
            // world direction of +X.
            Vector3 derecha = Vector3.Cross(Vector3.up, adelante);
            Vector3 plano = adelante * ejes.y + derecha * ejes.x;
            // A dead zone of 0.1 in length. The result is normalized, so diagonal input is no
            // faster than straight input.
            entrada.Direccion = plano.sqrMagnitude > 0.01f ? plano.normalized : Vector3.zero;
            entrada.Correr = SemiFunc.InputHold(InputKey.Sprint);
            entrada.Atacar = SemiFunc.InputHold(InputKey.Interact);
            entrada.Mirada = camara.transform.forward;
            entrada.PuntoMira = CalcularPuntoMira(camara, propio);
            return entrada;
        }

        /// <summary>Hasta dónde apunta la mira del jugador dentro del nivel.</summary>
        private static Vector3 CalcularPuntoMira(Camera camara, Enemy propio)
        {
            Vector3 origen = camara.transform.position;
            Vector3 direccion = camara.transform.forward;
            // Level geometry that blocks vision, players and physics objects can stop the aim.
            // Triggers are ignored.
            LayerMask capas = SemiFunc.LayerMaskGetVisionObstruct() | LayerMask.GetMask("Player", "PhysGrabObject");

            int impactos = Physics.RaycastNonAlloc(origen, direccion, Impactos, AlcanceMira, capas, QueryTriggerInteraction.Ignore);
            float hasta = AlcanceMira;
            // The second check catches a destroyed Unity object that is not yet null in C#.
            EnemyParent cuerpoPropio = propio != null && propio ? propio.EnemyParent : null;
            // RaycastNonAlloc does not sort its hits, so the loop keeps the nearest one that is
            // not part of the monster's own body.
            for (int i = 0; i < impactos; i++)
            {
                RaycastHit hit = Impactos[i];
                if (cuerpoPropio != null && hit.collider.GetComponentInParent<EnemyParent>() == cuerpoPropio)
                {
                    continue;
                }
                if (hit.distance < hasta)
                {
                    hasta = hit.distance;
                }
            }
            // With no valid hit, the point lies 40 units straight ahead.
            return origen + direccion * hasta;
        }

        /// <summary>
        /// A shared buffer of 16 hits. Any hits beyond 16 are dropped from the search.
        /// </summary>
        private static readonly RaycastHit[] Impactos = new RaycastHit[16];
    }
}
