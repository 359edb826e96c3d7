/*
 * Replaces the Runner's Update for a controlled Runner with a direct mapping from input to its
 * state and agent. Despawn and stun each run their routine and end the frame early. Otherwise the
 * agent is steered by the input direction, the state is set from the attack and move inputs, Rotar
 * turns the body, and TimerLogic runs last.
 */
using HarmonyLib;
using UnityEngine;

namespace JugadorMonstruo.Parches;

/// <summary>
/// Reaper, el que corre. Lo que da de sí es el placaje, que queda en manos
/// de su máquina de estados. Por el suelo anda despacio y al correr o
/// atacar va a toda su velocidad.
/// </summary>
[HarmonyPatch(typeof(EnemyRunner))]
internal static class RunnerPatch
{
    /// <summary>
    /// The walking speed; running or attacking uses the Runner's own agentSpeed instead.
    /// </summary>
    private const float VelocidadAndar = 1.5f;

    [HarmonyPrefix]
    [HarmonyPatch("Update")]
    private static bool UpdatePrefix(EnemyRunner __instance)
    {
        var enemy = __instance.enemy;
        if (!Autoridad.Controla(enemy)) return true;

        __instance.HeadSpringUpdate();

        // Despawn is checked before stun but only when not stunned, so a stunned Runner that is
        // despawning still runs StateStun.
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
        var agent = enemy.NavMeshAgent;

        bool hayDireccion = entrada.Direccion != Vector3.zero;
        if (hayDireccion)
        {
            // Example: holding attack with a direction uses agentSpeed even without the run input.
            float velocidad = entrada.Atacar || entrada.Correr ? __instance.agentSpeed : VelocidadAndar;
            agent.SetDestination(enemy.transform.position + entrada.Direccion * 3f);
            agent.OverrideAgent(velocidad, agent.DefaultAcceleration, 0.2f);
        }
        else
        {
            agent.ResetPath();
        }

        // Attack selects Target whether moving or not. Without attack, Run covers both walking and
        // running, and Idle is used only when there is no direction.
        var estado = entrada.Atacar
            ? EnemyRunner.State.Target
            : hayDireccion ? EnemyRunner.State.Run : EnemyRunner.State.Idle;
        __instance.UpdateState(estado);

        Rotar(__instance, entrada);

        __instance.TimerLogic();
        return false;
    }

    /// <summary>
    /// Gira hacia donde se anda; quieto y atacando, hacia donde mira la
    /// cámara.
    /// </summary>
    private static void Rotar(EnemyRunner runner, EntradaMonstruo entrada)
    {
        var hacia = entrada.Direccion;
        // Standing still while attacking turns toward the flat camera direction; moving always
        // faces the direction of travel.
        if (hacia == Vector3.zero && entrada.Atacar) hacia = entrada.MiradaPlana;

        if (hacia != Vector3.zero)
            runner.rotationTarget = Quaternion.LookRotation(hacia);

        // The spring speed is set to 10 on every frame before the spring is sampled.
        runner.rotationSpring.speed = 10f;
        runner.transform.rotation = SemiFunc.SpringQuaternionGet(
            runner.rotationSpring, runner.rotationTarget, -1f);
    }

    /// <summary>
    /// These prefixes skip the game's handlers only while the Runner is possessed.
    /// </summary>
    [HarmonyPrefix]
    [HarmonyPatch("OnVision")]
    private static bool OnVisionPrefix(EnemyRunner __instance)
        => !Autoridad.EstaPoseido(__instance.enemy);

    [HarmonyPrefix]
    [HarmonyPatch("OnInvestigate")]
    private static bool OnInvestigatePrefix(EnemyRunner __instance)
        => !Autoridad.EstaPoseido(__instance.enemy);

    [HarmonyPrefix]
    [HarmonyPatch("OnGrabbed")]
    private static bool OnGrabbedPrefix(EnemyRunner __instance)
        => !Autoridad.EstaPoseido(__instance.enemy);
}
