using HarmonyLib;
using UnityEngine;

namespace JugadorMonstruo.Parches
{
    [HarmonyPatch(typeof(EnemyRobe))]
    internal static class RobePatch
    {
        /// <summary>
        /// Running doubles both speed and acceleration.
        /// </summary>
        private const float MultiplicadorCorrer = 2f;

        private static bool _enAtaque;

        [HarmonyPrefix]
        [HarmonyPatch("Update")]
        private static bool UpdatePrefix(EnemyRobe __instance)
        {
            var enemy = __instance.enemy;

            if (!Autoridad.Controla(enemy))
                return true;

            __instance.EndPieceLogic();
            __instance.RigidbodyRotationSpeed();

            if (enemy.IsStunned())
                __instance.UpdateState(EnemyRobe.State.Stun);
            else if (enemy.CurrentState == EnemyState.Despawn)
                __instance.UpdateState(EnemyRobe.State.Despawn);

            var entrada = Autoridad.Entrada;

            switch (__instance.currentState)
            {
                case EnemyRobe.State.Attack:
                    _enAtaque = true;
                    // StateAttack may itself change the state; any change is forced back to Idle.
                    __instance.StateAttack();
                    // Si el ataque cambia de estado, vuelve a Idle.
                    if (__instance.currentState != EnemyRobe.State.Attack)
                        __instance.UpdateState(EnemyRobe.State.Idle);
                    break;

                case EnemyRobe.State.Stun:
                    __instance.StateStun();
                    break;

                case EnemyRobe.State.Despawn:
                    __instance.StateDespawn();
                    break;

                default:
                    if (_enAtaque)
                    {
                        _enAtaque = false;
                        Furia.FinDeSecuencia();
                    }
                    Controlar(__instance, enemy, entrada);
                    break;
            }

            // Runs after the switch on every frame, in every state, so the spring keeps being
            // applied.
            Rotar(__instance, entrada);
            return false;
        }

        private static void Controlar(EnemyRobe robe, Enemy enemy, EntradaMonstruo entrada)
        {
            if (entrada.Atacar && Furia.PuedeAtacar)
            {
                robe.UpdateState(EnemyRobe.State.Attack);
                return;
            }

            var agente = enemy.NavMeshAgent;

            if (entrada.Direccion == Vector3.zero)
            {
                agente.ResetPath();
                robe.UpdateState(EnemyRobe.State.Idle);
                return;
            }

            agente.SetDestination(enemy.transform.position + entrada.Direccion * 3f);
            if (entrada.Correr)
                agente.OverrideAgent(agente.DefaultSpeed * MultiplicadorCorrer, agente.DefaultAcceleration * MultiplicadorCorrer, 0.2f);

            robe.UpdateState(EnemyRobe.State.Roam);
        }

        // Atacando gira hacia la cámara; si no, hacia donde anda.
        private static void Rotar(EnemyRobe robe, EntradaMonstruo entrada)
        {
            // Reads the state left by the switch, so an attack started this frame already turns
            // toward the camera.
            Vector3 hacia = robe.currentState == EnemyRobe.State.Attack ? entrada.MiradaPlana : entrada.Direccion;

            // Aturdido o desapareciendo no gira.
            bool aturde = robe.currentState == EnemyRobe.State.Stun || robe.currentState == EnemyRobe.State.Despawn;
            if (aturde)
                hacia = Vector3.zero;

            // A zero direction keeps the previous target and avoids LookRotation of a zero vector.
            if (hacia != Vector3.zero)
                robe.rotationTarget = Quaternion.LookRotation(hacia);

            robe.transform.rotation = SemiFunc.SpringQuaternionGet(robe.rotationSpring, robe.rotationTarget);
        }

        [HarmonyPrefix]
        [HarmonyPatch("OnVision")]
        private static bool OnVisionPrefix(EnemyRobe __instance) => !Autoridad.EstaPoseido(__instance.enemy);

        [HarmonyPrefix]
        [HarmonyPatch("OnInvestigate")]
        private static bool OnInvestigatePrefix(EnemyRobe __instance) => !Autoridad.EstaPoseido(__instance.enemy);

        [HarmonyPrefix]
        [HarmonyPatch("OnGrabbed")]
        private static bool OnGrabbedPrefix(EnemyRobe __instance) => !Autoridad.EstaPoseido(__instance.enemy);
    }
}
