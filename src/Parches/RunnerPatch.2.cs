using HarmonyLib;
using UnityEngine;

namespace JugadorMonstruo.Parches
{
    [HarmonyPatch(typeof(EnemyRunner))]
    internal static class RunnerPatch
    {
        private const float VelocidadAndar = 1.5f;

        [HarmonyPrefix]
        [HarmonyPatch("Update")]
        private static bool UpdatePrefix(EnemyRunner __instance)
        {
            var enemy = __instance.enemy;

            if (!Autoridad.Controla(enemy))
                return true;

            __instance.HeadSpringUpdate();

            // Despawn is handled only when not stunned. Both branches return early, skipping
            // movement and rotation.
            if (enemy.CurrentState == EnemyState.Despawn && !enemy.IsStunned())
            {
                __instance.UpdateState(EnemyRunner.State.Despawn);
                __instance.StateDespawn();
                return false;
            }

            if (enemy.IsStunned())
            {
                __instance.UpdateState(EnemyRunner.State.Stun);
                __instance.StateStun();
                return false;
            }

            var entrada = Autoridad.Entrada;
            var agente = enemy.NavMeshAgent;
            bool anda = entrada.Direccion != Vector3.zero;

            if (anda)
            {
                // Attacking or running uses the instance's agentSpeed. Plain walking uses a fixed
                // 1.5.
                float velocidad = (entrada.Atacar || entrada.Correr) ? __instance.agentSpeed : VelocidadAndar;
                agente.SetDestination(enemy.transform.position + entrada.Direccion * 3f);
                agente.OverrideAgent(velocidad, agente.DefaultAcceleration, 0.2f);
            }
            else
            {
                agente.ResetPath();
            }

            // Attack is set whenever the attack is held, moving or not, with no Furia check.
            // Otherwise the state is Idle when stopped and Roam when moving.
            var estado = entrada.Atacar ? EnemyRunner.State.Attack
                       : !anda      ? EnemyRunner.State.Idle
                       :               EnemyRunner.State.Roam;
            __instance.UpdateState(estado);

            Rotar(__instance, entrada);
            __instance.TimerLogic();
            return false;
        }

        private static void Rotar(EnemyRunner runner, EntradaMonstruo entrada)
        {
            // Hacia donde andas; parado y atacando, hacia donde mira la cámara.
            Vector3 hacia = entrada.Direccion;
            if (hacia == Vector3.zero && entrada.Atacar)
                hacia = entrada.MiradaPlana;

            if (hacia != Vector3.zero)
                runner.rotationTarget = Quaternion.LookRotation(hacia);

            // Spring speed is forced to 10 on every frame.
            runner.rotationSpring.speed = 10f;
            runner.transform.rotation = SemiFunc.SpringQuaternionGet(runner.rotationSpring, runner.rotationTarget);
        }

        [HarmonyPrefix]
        [HarmonyPatch("OnVision")]
        private static bool OnVisionPrefix(EnemyRunner __instance) => !Autoridad.EstaPoseido(__instance.enemy);

        [HarmonyPrefix]
        [HarmonyPatch("OnInvestigate")]
        private static bool OnInvestigatePrefix(EnemyRunner __instance) => !Autoridad.EstaPoseido(__instance.enemy);

        [HarmonyPrefix]
        [HarmonyPatch("OnGrabbed")]
        private static bool OnGrabbedPrefix(EnemyRunner __instance) => !Autoridad.EstaPoseido(__instance.enemy);
    }
}
