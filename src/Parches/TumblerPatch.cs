/*
 * Hands the enemy's movement and hop attack to player input while Autoridad.Controla reports
 * control. Each frame the prefix pins the vision fields and turns the mesh toward the flat camera
 * look during Tell. It then runs hop and rotation logic and dispatches the state. Controlar starts
 * Tell only when the enemy is grounded and not jumping, and otherwise idles, roams or runs. On the
 * impulse frame of Tumble, Lanzar launches the body toward the camera direction. When the state
 * returns to default after an attack, Furia.FinDeSecuencia runs and Mensajes.EnviarMareo is sent
 * 3.5, once per attack via the static flag.
 */
using HarmonyLib;
using UnityEngine;

namespace JugadorMonstruo.Parches
{
    [HarmonyPatch(typeof(EnemyTumbler))]
    internal static class TumblerPatch
    {
        private static bool _enAtaque;

        [HarmonyPrefix]
        [HarmonyPatch("Update")]
        private static bool UpdatePrefix(EnemyTumbler __instance)
        {
            var enemy = __instance.enemy;

            if (!Autoridad.Controla(enemy))
                return true;

            var entrada = Autoridad.Entrada;

            // Both vision fields are overwritten every frame before the enemy's own logic below
            // runs.
            __instance.visionTimer = 1f;
            __instance.visionPrevious = true;

            // Al avisar, gira hacia donde mira la cámara.
            if (__instance.currentState == EnemyTumbler.State.Tell)
                __instance.mainMeshTargetRotation = Quaternion.LookRotation(DireccionCamara());

            __instance.HopLogic();
            __instance.RotationLogic();

            if (enemy.IsStunned())
                __instance.UpdateState(EnemyTumbler.State.Stunned);
            else if (enemy.CurrentState == EnemyState.Despawn)
                __instance.UpdateState(EnemyTumbler.State.Despawn);

            switch (__instance.currentState)
            {
                case EnemyTumbler.State.Tell:
                    _enAtaque = true;
                    __instance.StateTell();
                    break;

                case EnemyTumbler.State.Tumble:
                    // Lanzar clears stateImpulse and sets the timer to 1 before StateTumble runs,
                    // so StateTumble sees the impulse already used.
                    if (__instance.stateImpulse)
                        Lanzar(__instance);
                    __instance.StateTumble();
                    break;

                case EnemyTumbler.State.TumbleEnd:
                    __instance.StateTumbleEnd();
                    break;

                case EnemyTumbler.State.BackToNav:
                    __instance.StateBackToNavmesh();
                    break;

                case EnemyTumbler.State.Stunned:
                    __instance.StateStunned();
                    break;

                case EnemyTumbler.State.Despawn:
                    __instance.StateDespawn();
                    break;

                // Attached has no handler; only hop and rotation logic run.
                case EnemyTumbler.State.Attached:
                    break;

                default:
                    if (_enAtaque)
                    {
                        _enAtaque = false;
                        Furia.FinDeSecuencia();
                        Mensajes.EnviarMareo(3.5f);
                    }
                    Controlar(__instance, enemy, entrada);
                    break;
            }

            return false;
        }

        private static void Controlar(EnemyTumbler tumbler, Enemy enemy, EntradaMonstruo entrada)
        {
            // The attack needs ground contact and no jump in progress; otherwise the input falls
            // through to movement.
            bool quieto = enemy.Grounded.grounded && !enemy.Jump.jumping;

            if (entrada.Atacar && quieto && Furia.PuedeAtacar)
            {
                tumbler.UpdateState(EnemyTumbler.State.Tell);
                return;
            }

            if (entrada.Direccion == Vector3.zero)
            {
                enemy.NavMeshAgent.ResetPath();
                tumbler.UpdateState(EnemyTumbler.State.Idle);
                return;
            }

            // The destination is set only on the ground, 4 units ahead, so input in mid-hop does
            // not retarget the agent.
            if (enemy.Grounded.grounded)
                enemy.NavMeshAgent.SetDestination(enemy.transform.position + entrada.Direccion * 4f);

            // Running is chosen by state here, not by an agent speed override as in the other
            // patches.
            tumbler.UpdateState(entrada.Correr ? EnemyTumbler.State.Run : EnemyTumbler.State.Roam);
        }

        // El salto, hacia donde mira la cámara.
        private static void Lanzar(EnemyTumbler tumbler)
        {
            var enemy = tumbler.enemy;

            tumbler.stateImpulse = false;
            tumbler.stateTimer = 1f;

            // Moves the agent to the body's position and clears its path before the physics launch
            // takes over the body.
            enemy.NavMeshAgent.Warp(enemy.Rigidbody.transform.position);
            enemy.NavMeshAgent.ResetPath();

            // A camera direction of (1,0,0) gives (5,0,0) * 0.4 + (0,1,0) * 0.6 = (2,0.6,0), which
            // normalizes to about (0.958,0.287,0), roughly 17 degrees above flat.
            Vector3 hacia = Vector3.Lerp(DireccionCamara() * 5f, Vector3.up, 0.6f).normalized;
            enemy.Rigidbody.rb.AddForce(hacia * 40f, ForceMode.Impulse);
            // The torque impulse about the body's right axis spins it as it flies.
            enemy.Rigidbody.rb.AddTorque(enemy.Rigidbody.transform.right * 8f, ForceMode.Impulse);
        }

        private static Vector3 DireccionCamara() => Autoridad.Entrada.MiradaPlana;

        /// <summary>
        /// Returning false while possessed keeps vision, investigate and grab events from changing
        /// states.
        /// </summary>
        [HarmonyPrefix]
        [HarmonyPatch("OnVision")]
        private static bool OnVisionPrefix(EnemyTumbler __instance) => !Autoridad.EstaPoseido(__instance.enemy);

        [HarmonyPrefix]
        [HarmonyPatch("OnInvestigate")]
        private static bool OnInvestigatePrefix(EnemyTumbler __instance) => !Autoridad.EstaPoseido(__instance.enemy);

        [HarmonyPrefix]
        [HarmonyPatch("OnGrabbed")]
        private static bool OnGrabbedPrefix(EnemyTumbler __instance) => !Autoridad.EstaPoseido(__instance.enemy);
    }
}
