using HarmonyLib;
using Photon.Pun;
using UnityEngine;

namespace JugadorMonstruo.Parches;

/// <summary>
/// EnemyAnimal: mientras está poseído, lo mueve la entrada del jugador — quieto,
/// andando, corriendo o atacando.
/// </summary>
[HarmonyPatch(typeof(EnemyAnimal))]
internal static class AnimalPatch
{
    private const float VelocidadAndar = 2.5f;
    private const float VelocidadCorrer = 5f;
    private const float Aceleracion = 12f;

    [HarmonyPrefix]
    [HarmonyPatch("Update")]
    private static bool UpdatePrefix(EnemyAnimal __instance, Enemy ___enemy)
    {
        // For enemies not under this player's control, the original Update runs unchanged.
        if (!Autoridad.Controla(___enemy)) return true;

        var entrada = Autoridad.Entrada;
        var agente = ___enemy.NavMeshAgent;

        // While stunned, the original Update is skipped too, so the agent keeps its last path
        // until the stun ends.
        if (___enemy.IsStunned()) return false;

        if (entrada.Direccion == Vector3.zero)
        {
            agente.ResetPath();
            __instance.UpdateState(entrada.Atacar ? EnemyAnimal.State.Attack : EnemyAnimal.State.Idle);
            return false;
        }

        var correr = entrada.Correr || entrada.Atacar;
        // The destination is set again every frame 3 m along the input, so the agent never reaches
        // it and keeps walking while the input is held.
        agente.SetDestination(___enemy.transform.position + entrada.Direccion * 3f);
        // Attacking also moves at running speed.
        agente.OverrideAgent(correr ? VelocidadCorrer : VelocidadAndar, Aceleracion, 0.25f);
        __instance.UpdateState(entrada.Atacar ? EnemyAnimal.State.Attack : EnemyAnimal.State.Roam);
        return false;
    }

    /// <summary>Sin estas puertas, su vista, sus investigaciones y los agarres le
    /// cambiarían el estado y el NavMeshAgent por su cuenta.</summary>
    [HarmonyPrefix]
    [HarmonyPatch("OnVision")]
    private static bool OnVisionPrefix(Enemy ___enemy) => !Autoridad.EstaPoseido(___enemy);

    [HarmonyPrefix]
    [HarmonyPatch("OnInvestigate")]
    private static bool OnInvestigatePrefix(Enemy ___enemy) => !Autoridad.EstaPoseido(___enemy);

    [HarmonyPrefix]
    [HarmonyPatch("OnGrabbed")]
    private static bool OnGrabbedPrefix(Enemy ___enemy) => !Autoridad.EstaPoseido(___enemy);
}
