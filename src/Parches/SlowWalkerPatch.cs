/*
 * Drives the enemy with player input while Autoridad.Controla reports control; otherwise the
 * original Update runs. Each frame the prefix updates head look, forces despawn or stun, and runs
 * the current state. After the switch it always runs Rotar, TimerLogic and AttackOffsetLogic, in
 * that order. Controlar chooses attack, idle or roam from input. Rotar picks a facing from the
 * input direction, or from the flat camera look late in an attack, and feeds it through the
 * horizontal spring. The static _enAtaque flag ties entering Attack to a single
 * Furia.FinDeSecuencia call when the state returns to default.
 */
using HarmonyLib;
using UnityEngine;

namespace JugadorMonstruo.Parches
{
    [HarmonyPatch(typeof(EnemySlowWalker))]
    internal static class SlowWalkerPatch
    {
        /// <summary>
        /// A default speed of 2 becomes 3 while running.
        /// </summary>
        private const float MultiplicadorCorrer = 1.5f;

        private static bool _enAtaque;

        [HarmonyPrefix]
        [HarmonyPatch("Update")]
        private static bool UpdatePrefix(EnemySlowWalker __instance)
        {
            var enemy = __instance.enemy;

            if (!Autoridad.Controla(enemy))
                return true;

            __instance.HeadLookAt();

            // Despawn is set first and stun afterwards, so a stunned enemy ends the frame in Stun.
            if (enemy.CurrentState == EnemyState.Despawn && !enemy.IsStunned())
                __instance.UpdateState(EnemySlowWalker.State.Despawn);

            if (enemy.IsStunned())
                __instance.UpdateState(EnemySlowWalker.State.Stun);

            var entrada = Autoridad.Entrada;

            switch (__instance.currentState)
            {
                case EnemySlowWalker.State.Attack:
                    _enAtaque = true;
                    __instance.StateAttack();
                    break;

                case EnemySlowWalker.State.Stun:
                    __instance.StateStun();
                    break;

                case EnemySlowWalker.State.Despawn:
                    __instance.StateDespawn();
                    break;

                default:
                    // Reports the end of an attack sequence once, on the first default frame after
                    // Attack.
                    if (_enAtaque)
                    {
                        _enAtaque = false;
                        Furia.FinDeSecuencia();
                    }
                    Controlar(__instance, enemy, entrada);
                    break;
            }

            // Runs after the switch so it sees the state chosen this frame, whatever branch was
            // taken.
            Rotar(__instance, entrada);
            __instance.TimerLogic();
            __instance.AttackOffsetLogic();
            return false;
        }

        private static void Controlar(EnemySlowWalker trudge, Enemy enemy, EntradaMonstruo entrada)
        {
            // An attack is refused in mid-jump, and the input falls through to movement.
            if (entrada.Atacar && Furia.PuedeAtacar && !enemy.Jump.jumping)
            {
                trudge.UpdateState(EnemySlowWalker.State.Attack);
                return;
            }

            var agente = enemy.NavMeshAgent;

            if (entrada.Direccion == Vector3.zero)
            {
                agente.ResetPath();
                trudge.UpdateState(EnemySlowWalker.State.Idle);
                return;
            }

            agente.SetDestination(enemy.transform.position + entrada.Direccion * 3f);
            if (entrada.Correr)
                agente.OverrideAgent(agente.DefaultSpeed * MultiplicadorCorrer, agente.DefaultAcceleration, 0.2f);

            trudge.UpdateState(EnemySlowWalker.State.Roam);
        }

        private static void Rotar(EnemySlowWalker trudge, EntradaMonstruo entrada)
        {
            bool ataca = trudge.currentState == EnemySlowWalker.State.Attack;
            Vector3 hacia = Vector3.zero;

            if (ataca)
            {
                // Atacando, gira hacia la cámara pasado un rato.
                if (trudge.stateTimer > 2.5f)
                    hacia = entrada.MiradaPlana;
            }
            else if (trudge.currentState == EnemySlowWalker.State.Idle || trudge.currentState == EnemySlowWalker.State.Roam)
            {
                // In Idle the direction is zero, so the target is unchanged and the last facing
                // holds.
                hacia = entrada.Direccion;
            }

            // The zero guard keeps the old target, since LookRotation needs a non-zero vector.
            if (hacia != Vector3.zero)
                trudge.rotationTarget = Quaternion.LookRotation(hacia);

            // Attacking uses a stiffer spring, speed 15 and damping 0.8, against 5 and 0.7
            // otherwise.
            trudge.horizontalRotationSpring.speed = ataca ? 15f : 5f;
            trudge.horizontalRotationSpring.damping = ataca ? 0.8f : 0.7f;
            // The rotation is written straight to the transform every frame from the spring toward
            // rotationTarget.
            trudge.transform.rotation = SemiFunc.SpringQuaternionGet(trudge.horizontalRotationSpring, trudge.rotationTarget);
        }

        /// <summary>
        /// Returning false while possessed keeps vision, investigate and grab events from changing
        /// states.
        /// </summary>
        [HarmonyPrefix]
        [HarmonyPatch("OnVision")]
        private static bool OnVisionPrefix(EnemySlowWalker __instance) => !Autoridad.EstaPoseido(__instance.enemy);

        [HarmonyPrefix]
        [HarmonyPatch("OnInvestigate")]
        private static bool OnInvestigatePrefix(EnemySlowWalker __instance) => !Autoridad.EstaPoseido(__instance.enemy);

        [HarmonyPrefix]
        [HarmonyPatch("OnGrabbed")]
        private static bool OnGrabbedPrefix(EnemySlowWalker __instance) => !Autoridad.EstaPoseido(__instance.enemy);
    }
}
