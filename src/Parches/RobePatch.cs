/*
 * Runs the Robe from player input when this side controls it, replacing the game's Update. After
 * its end-piece and rigidbody upkeep and the stun and despawn overrides, the switch dispatches on
 * state. Attack runs the game's StateAttack, Stun and Despawn run their routines, and every other
 * state goes to Controlar, which chooses Attack, Idle or Roam. Rotar runs last on every frame, so
 * the facing follows the state the switch left.
 */
using HarmonyLib;
using UnityEngine;

namespace JugadorMonstruo.Parches;

/// <summary>
/// Robe. Los mismos estados de andar y descansar de siempre; su Attack lo
/// pide el jugador y `EnemyRobe.StateAttack` hace el resto.
/// </summary>
[HarmonyPatch(typeof(EnemyRobe))]
internal static class RobePatch
{
    /// <summary>
    /// Running doubles both the default speed and the default acceleration, whereas the Bowtie and
    /// Hunter patches keep the default acceleration.
    /// </summary>
    private const float MultiplicadorCorrer = 2f;

    /// <summary>
    /// Shared by every Robe. It is set on each attack frame, and the first movement frame
    /// afterwards clears it and calls Furia.FinDeSecuencia.
    /// </summary>
    private static bool _enAtaque;

    [HarmonyPrefix]
    [HarmonyPatch("Update")]
    private static bool UpdatePrefix(EnemyRobe __instance)
    {
        if (!Autoridad.Controla(__instance.enemy)) return true;

        __instance.EndPieceLogic();
        __instance.RigidbodyRotationSpeed();

        var enemy = __instance.enemy;
        if (enemy.IsStunned())
            __instance.UpdateState(EnemyRobe.State.Stun);
        else if (enemy.CurrentState == EnemyState.Despawn)
            __instance.UpdateState(EnemyRobe.State.Despawn);

        var entrada = Autoridad.Entrada;

        switch (__instance.currentState)
        {
            case EnemyRobe.State.Attack:
                _enAtaque = true;
                __instance.StateAttack();

                // Al acabar el ataque vuelve a quedarse quieto en vez de
                // seguir lo que hubiera elegido la IA.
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
                if (_enAtaque) { _enAtaque = false; Furia.FinDeSecuencia(); }
                Controlar(__instance, enemy, entrada);
                break;
        }

        Rotar(__instance, entrada);
        return false;
    }

    private static void Controlar(EnemyRobe robe, Enemy enemy, EntradaMonstruo entrada)
    {
        // Attack takes over from movement only when Furia allows it.
        if (entrada.Atacar && Furia.PuedeAtacar)
        {
            robe.UpdateState(EnemyRobe.State.Attack);
            return;
        }

        var agent = enemy.NavMeshAgent;
        if (entrada.Direccion == Vector3.zero)
        {
            agent.ResetPath();
            robe.UpdateState(EnemyRobe.State.Idle);
            return;
        }

        // The destination is three times the direction ahead, refreshed every frame while input is
        // held.
        agent.SetDestination(enemy.transform.position + entrada.Direccion * 3f);
        if (entrada.Correr)
            agent.OverrideAgent(
                agent.DefaultSpeed * MultiplicadorCorrer,
                agent.DefaultAcceleration * MultiplicadorCorrer, 0.2f);

        robe.UpdateState(EnemyRobe.State.Roam);
    }

    /// <summary>
    /// Atacando mira a donde mira tu cámara; el resto del tiempo gira hacia
    /// donde anda.
    /// </summary>
    private static void Rotar(EnemyRobe robe, EntradaMonstruo entrada)
    {
        // Rotar runs after the switch, so an attack entered this frame already turns toward the
        // flat camera direction.
        var hacia = robe.currentState == EnemyRobe.State.Attack
            ? entrada.MiradaPlana
            : entrada.Direccion;

        // Aturdido o yéndose no se le cambia el objetivo de giro.
        var estado = robe.currentState;
        if (estado == EnemyRobe.State.Stun || estado == EnemyRobe.State.Despawn) hacia = Vector3.zero;

        // A zero direction keeps the old target. The spring is still sampled every frame, so the
        // Robe keeps easing toward it.
        if (hacia != Vector3.zero)
            robe.rotationTarget = Quaternion.LookRotation(hacia);

        robe.transform.rotation = SemiFunc.SpringQuaternionGet(
            robe.rotationSpring, robe.rotationTarget);
    }

    /// <summary>
    /// These prefixes skip the game's handlers only while the Robe is possessed.
    /// </summary>
    [HarmonyPrefix]
    [HarmonyPatch("OnVision")]
    private static bool OnVisionPrefix(EnemyRobe __instance)
        => !Autoridad.EstaPoseido(__instance.enemy);

    [HarmonyPrefix]
    [HarmonyPatch("OnInvestigate")]
    private static bool OnInvestigatePrefix(EnemyRobe __instance)
        => !Autoridad.EstaPoseido(__instance.enemy);

    [HarmonyPrefix]
    [HarmonyPatch("OnGrabbed")]
    private static bool OnGrabbedPrefix(EnemyRobe __instance)
        => !Autoridad.EstaPoseido(__instance.enemy);
}
