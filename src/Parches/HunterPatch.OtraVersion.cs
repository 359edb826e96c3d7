/*
 * Takes over the enemy's Update when Autoridad.Controla reports control, keeping its rotation,
 * hurt-collider and line-renderer helpers and replacing target choice with player input. Controlar
 * either starts an aim at the player's aim point, or stops, or roams. Apuntar re-aims every frame
 * and moves to Shoot once attack is released after ApuntadoMinimo seconds. Disparar turns the gun
 * transform toward the aim point only for the call that fires and then restores it. The static
 * _enAtaque and _apuntandoDesde are shared by every instance and link the aim start to one
 * Furia.FinDeSecuencia call when the state returns to default.
 */
using HarmonyLib;
using UnityEngine;

namespace JugadorMonstruo.Parches
{
    [HarmonyPatch(typeof(EnemyHunter))]
    internal static class HunterPatch
    {
        /// <summary>
        /// A default speed of 3 becomes 4.2 while running.
        /// </summary>
        private const float MultiplicadorCorrer = 1.4f;

        // Tiempo mínimo apuntando antes de que soltar el ataque dispare.
        private const float ApuntadoMinimo = 0.5f;

        private static bool _enAtaque;
        /// <summary>
        /// Time.time when the current aim started, written by Controlar and compared in Apuntar.
        /// </summary>
        private static float _apuntandoDesde;

        [HarmonyPrefix]
        [HarmonyPatch("Update")]
        private static bool UpdatePrefix(EnemyHunter __instance)
        {
            var enemy = __instance.enemy;

            // Returning true leaves uncontrolled enemies to the original Update.
            if (!Autoridad.Controla(enemy))
                return true;

            __instance.VerticalRotationLogic();
            __instance.HurtColliderTimer();
            __instance.LineRendererLogic();

            // Despawn is applied only when not stunned, so Stun wins if both hold.
            if (enemy.IsStunned())
                __instance.UpdateState(EnemyHunter.State.Stun);
            if (enemy.CurrentState == EnemyState.Despawn && !enemy.IsStunned())
                __instance.UpdateState(EnemyHunter.State.Despawn);

            __instance.HorizontalRotationLogic();

            var entrada = Autoridad.Entrada;

            switch (__instance.currentState)
            {
                case EnemyHunter.State.Aim:
                    Apuntar(__instance, entrada);
                    break;

                case EnemyHunter.State.Shoot:
                    Disparar(__instance);
                    break;

                case EnemyHunter.State.ShootEnd:
                    __instance.StateShootEnd();
                    break;

                case EnemyHunter.State.Stun:
                    __instance.StateStun();
                    break;

                case EnemyHunter.State.Despawn:
                    __instance.StateDespawn();
                    break;

                default:
                    if (_enAtaque)
                    {
                        _enAtaque = false;
                        Furia.FinDeSecuencia();
                    }
                    // Resetting the shot counter outside attack states makes each new aim start
                    // from zero shots.
                    __instance.shotsFired = 0;
                    Controlar(__instance, enemy, entrada);
                    break;
            }

            return false;
        }

        private static void Controlar(EnemyHunter hunter, Enemy enemy, EntradaMonstruo entrada)
        {
            var agente = enemy.NavMeshAgent;

            if (entrada.Atacar && Furia.PuedeAtacar)
            {
                // Se para y apunta a tu punto de mira.
                agente.ResetPath();
                _enAtaque = true;
                // Recorded here so the release-to-shoot delay in Apuntar counts from the start of
                // this aim.
                _apuntandoDesde = Time.time;
                hunter.investigatePointHasTransform = false;
                // The aim point is set as a plain position now and refreshed every frame by
                // Apuntar.
                hunter.investigatePoint = PuntoDeMira(hunter);
                hunter.UpdateState(EnemyHunter.State.Aim);
                return;
            }

            if (entrada.Direccion == Vector3.zero)
            {
                agente.ResetPath();
                hunter.UpdateState(EnemyHunter.State.Idle);
                return;
            }

            agente.SetDestination(enemy.transform.position + entrada.Direccion * 3f);
            if (entrada.Correr)
                agente.OverrideAgent(agente.DefaultSpeed * MultiplicadorCorrer, agente.DefaultAcceleration, 0.2f);

            hunter.UpdateState(EnemyHunter.State.Roam);
        }

        private static void Apuntar(EnemyHunter hunter, EntradaMonstruo entrada)
        {
            // The path is cleared every frame so the hunter stays put while aiming.
            hunter.enemy.NavMeshAgent.ResetPath();

            hunter.investigatePointHasTransform = false;
            hunter.investigatePoint = PuntoDeMira(hunter);
            hunter.AimLogic();

            // If the aim started at time 10.0, a release at 10.3 gives 0.3, below 0.5, so aiming
            // goes on; Shoot begins on the first frame at or after 10.5 with attack up.
            bool quieto = Time.time - _apuntandoDesde >= ApuntadoMinimo;
            if (!entrada.Atacar && quieto)
                hunter.UpdateState(EnemyHunter.State.Shoot);
        }

        private static void Disparar(EnemyHunter hunter)
        {
            // Frames other than the impulse frame run the original shot state with the gun
            // untouched.
            if (!hunter.stateImpulse)
            {
                hunter.StateShoot();
                return;
            }

            // El disparo sale hacia el punto de mira; después se devuelve la
            // rotación que tenía el arma.
            var mano = hunter.gunAimTransform;
            var antes = mano.rotation;

            Vector3 hacia = PuntoDeMira(hunter) - mano.position;
            // Skips the turn when the vector is shorter than 0.1, since LookRotation needs a
            // usable direction; the gun then keeps its current rotation.
            if (hacia.sqrMagnitude > 0.01f)
                mano.rotation = Quaternion.LookRotation(hacia);

            hunter.StateShoot();

            // Restored so the enemy's own aim logic resumes from the rotation it had before the
            // shot.
            mano.rotation = antes;
        }

        private static Vector3 PuntoDeMira(EnemyHunter hunter)
        {
            Vector3 origen = hunter.gunAimTransform.position;
            Vector3 punto = Autoridad.Entrada.PuntoMira;

            // Uses the player's aim point unless it is zero, treated as unset, or lies within 0.3
            // units of the gun.
            if (punto != Vector3.zero && Vector3.Distance(punto, origen) > 0.3f)
                return punto;

            Vector3 mirada = Autoridad.Entrada.Mirada;
            // A near-zero look vector falls back to the hunter's own forward.
            if (mirada.sqrMagnitude < 0.01f)
                mirada = hunter.transform.forward;

            // With origin (0,1,0) and look (0,0,2), the point is (0,1,20): 20 units along the
            // normalized look.
            return origen + mirada.normalized * 20f;
        }

        /// <summary>
        /// Returning false while possessed keeps investigate, touch and grab events from driving
        /// the hunter.
        /// </summary>
        [HarmonyPrefix]
        [HarmonyPatch("OnInvestigate")]
        private static bool OnInvestigatePrefix(EnemyHunter __instance) => !Autoridad.EstaPoseido(__instance.enemy);

        [HarmonyPrefix]
        [HarmonyPatch("OnTouchPlayer")]
        private static bool OnTouchPlayerPrefix(EnemyHunter __instance) => !Autoridad.EstaPoseido(__instance.enemy);

        [HarmonyPrefix]
        [HarmonyPatch("OnTouchPlayerGrabbedObject")]
        private static bool OnTouchObjetoPrefix(EnemyHunter __instance) => !Autoridad.EstaPoseido(__instance.enemy);

        [HarmonyPrefix]
        [HarmonyPatch("OnGrabbed")]
        private static bool OnGrabbedPrefix(EnemyHunter __instance) => !Autoridad.EstaPoseido(__instance.enemy);
    }
}
