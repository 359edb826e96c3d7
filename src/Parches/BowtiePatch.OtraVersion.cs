/*
 * Replaces the enemy's per-frame Update with a player-driven version whenever Autoridad.Controla
 * reports control of it, and otherwise lets the original Update run. The prefix keeps the enemy's
 * own collider, spring, eye and rotation helpers running. It turns the notice and yell states
 * toward the flat camera look and hands every other state to Controlar, which maps input to
 * attack, idle or roam. A static flag records that an attack began, so Furia.FinDeSecuencia runs
 * once when the state falls back to a default. While the enemy is possessed, three event prefixes
 * skip its vision, investigate and grab reactions.
 */
using HarmonyLib;
using UnityEngine;

namespace JugadorMonstruo.Parches
{
    [HarmonyPatch(typeof(EnemyBowtie))]
    internal static class BowtiePatch
    {
        /// <summary>
        /// Scales the agent's default speed while the run input is held; a default speed of 2
        /// becomes 3.2 in the override.
        /// </summary>
        private const float MultiplicadorCorrer = 1.6f;

        /// <summary>
        /// Static, so it is shared by every instance; PlayerNotice sets it and the default branch
        /// clears it.
        /// </summary>
        private static bool _enAtaque;

        [HarmonyPrefix]
        [HarmonyPatch("Update")]
        private static bool UpdatePrefix(EnemyBowtie __instance)
        {
            var enemy = __instance.enemy;

            // Returning true lets Harmony run the original Update, so enemies not under control
            // keep their normal AI.
            if (!Autoridad.Controla(enemy))
                return true;

            __instance.HurtColliderLeaveLogic();
            __instance.SpringLogic();
            __instance.PlayerEyesLogic();

            // The three helpers above still run before generation finishes, but returning false
            // skips both the original Update and the state logic below.
            if (!LevelGenerator.Instance.Generated)
                return false;

            var entrada = Autoridad.Entrada;
            var estado = __instance.currentState;

            // Al atacar y al gritar gira hacia donde mira la cámara.
            if (estado == EnemyBowtie.State.PlayerNotice || estado == EnemyBowtie.State.Yell)
            {
                // With factor 3 * deltaTime, the target closes a fixed share of the gap each
                // frame; at 60 fps that is 5% per frame.
                var destino = Quaternion.LookRotation(DireccionCamara());
                __instance.horizontalRotationTarget =
                    Quaternion.Slerp(__instance.horizontalRotationTarget, destino, 3f * Time.deltaTime);
            }

            __instance.HorizontalRotationLogic();
            __instance.VerticalRotationLogic();

            // Stun takes priority over despawn, and both are forced before the switch so their
            // case runs this same frame.
            if (enemy.IsStunned())
                __instance.UpdateState(EnemyBowtie.State.Stun);
            else if (enemy.CurrentState == EnemyState.Despawn)
                __instance.UpdateState(EnemyBowtie.State.Despawn);

            switch (__instance.currentState)
            {
                case EnemyBowtie.State.PlayerNotice:
                    _enAtaque = true;
                    __instance.StatePlayerNotice();
                    break;

                case EnemyBowtie.State.Yell:
                    // Releasing attack while stateImpulse is false and the timer is under 4 zeroes
                    // stateTimer before StateYell reads it; holding attack leaves the timer to the
                    // original state code.
                    if (!entrada.Atacar && !__instance.stateImpulse && __instance.stateTimer < 4f)
                        __instance.stateTimer = 0f;
                    __instance.StateYell();
                    break;

                case EnemyBowtie.State.YellEnd:
                    __instance.StateYellEnd();
                    break;

                case EnemyBowtie.State.Stun:
                    __instance.StateStun();
                    break;

                // Despawn has no handler here; only the rotation logic above keeps running.
                case EnemyBowtie.State.Despawn:
                    break;

                default:
                    // On the first default frame after an attack, the sequence end is reported
                    // once and the flag is cleared.
                    if (_enAtaque)
                    {
                        _enAtaque = false;
                        Furia.FinDeSecuencia();
                    }
                    Controlar(__instance, enemy, entrada);
                    break;
            }

            return false;
        }

        private static void Controlar(EnemyBowtie bowtie, Enemy enemy, EntradaMonstruo entrada)
        {
            // Attack wins over movement when Furia.PuedeAtacar allows it; the switch then drives
            // PlayerNotice on the following frames.
            if (entrada.Atacar && Furia.PuedeAtacar)
            {
                bowtie.UpdateState(EnemyBowtie.State.PlayerNotice);
                return;
            }

            var agente = enemy.NavMeshAgent;

            // No movement input clears the path, so the agent stops instead of finishing the last
            // 3-unit target.
            if (entrada.Direccion == Vector3.zero)
            {
                agente.ResetPath();
                bowtie.UpdateState(EnemyBowtie.State.Idle);
                return;
            }

            // The destination is recomputed every frame 3 units ahead of the input direction, so
            // it keeps moving while input is held; position (0,0,0) with direction (1,0,0) gives
            // (3,0,0).
            agente.SetDestination(enemy.transform.position + entrada.Direccion * 3f);
            if (entrada.Correr)
                agente.OverrideAgent(agente.DefaultSpeed * MultiplicadorCorrer, agente.DefaultAcceleration, 0.2f);

            bowtie.UpdateState(EnemyBowtie.State.Roam);
        }

        // Con la cámara libre el monstruo mira a donde tú miras.
        private static Vector3 DireccionCamara() => Autoridad.Entrada.MiradaPlana;

        /// <summary>
        /// Returning false while possessed skips the original handler, so what the enemy sees
        /// cannot change its state under the player.
        /// </summary>
        [HarmonyPrefix]
        [HarmonyPatch("OnVisionTriggered")]
        private static bool OnVisionPrefix(EnemyBowtie __instance) => !Autoridad.EstaPoseido(__instance.enemy);

        [HarmonyPrefix]
        [HarmonyPatch("OnInvestigate")]
        private static bool OnInvestigatePrefix(EnemyBowtie __instance) => !Autoridad.EstaPoseido(__instance.enemy);

        [HarmonyPrefix]
        [HarmonyPatch("OnGrabbed")]
        private static bool OnGrabbedPrefix(EnemyBowtie __instance) => !Autoridad.EstaPoseido(__instance.enemy);
    }
}
