/*
 * Takes over the Bowtie enemy's Update when this side controls it and replaces the game's AI with
 * player input. Each frame runs the spring, eye and hurt-collider routines, stops if the level is
 * not generated, turns toward the camera during Notice and Yell, and lets stun and despawn
 * override the state. It then dispatches: the attack states run the game's own routines while
 * charging Furia, and every other state goes to Controlar, which picks Notice, Idle or Roam from
 * the input. The vision, investigate and grab handlers are skipped while the enemy is possessed.
 */
using HarmonyLib;
using UnityEngine;

namespace JugadorMonstruo.Parches;

/// <summary>
/// Bowtie (la pajarita). Máquina de estados: Idle, Roam, Stun y las
/// de ataque Notice/Yell. Manda el jugador o el Furia: Yell es
/// su grito. No corre solo, así que al correr se le acelera.
/// </summary>
[HarmonyPatch(typeof(EnemyBowtie))]
internal static class BowtiePatch
{
    /// <summary>
    /// Applies only to the agent's default speed, through OverrideAgent, while the run input is
    /// held; acceleration stays at the default.
    /// </summary>
    private const float MultiplicadorCorrer = 1.6f;

    /// <summary>
    /// Together with DuracionGrito it makes a six-second total (1 + 5) that normalises the timer
    /// before it goes to Furia.Gastar.
    /// </summary>
    private const float DuracionAviso = 1f;

    /// <summary>
    /// Also sets the Yell threshold: once the timer is below 5 − 1 = 4 seconds, a released attack
    /// button zeroes it.
    /// </summary>
    private const float DuracionGrito = 5f;

    /// <summary>
    /// One flag for the whole class, shared by every Bowtie. Notice sets it, and the first frame
    /// back in a movement state clears it and calls Furia.FinDeSecuencia once.
    /// </summary>
    private static bool _enAtaque;

    [HarmonyPrefix]
    [HarmonyPatch("Update")]
    private static bool UpdatePrefix(EnemyBowtie __instance)
    {
        // Returning true lets the game's own Update run for Bowties this side does not control;
        // every other path returns false and skips it.
        if (!Autoridad.Controla(__instance.enemy)) return true;

        // Igual que Elsa: sin el nivel generado no se sigue con la máquina
        // de estados.
        __instance.HurtColliderLeaveLogic();
        __instance.SpringLogic();
        __instance.PlayerEyesLogic();
        if (!LevelGenerator.Instance.Generated) return false;

        var entrada = Autoridad.Entrada;

        // Al avisar y al gritar mira hacia donde mira la cámara.
        var estado = __instance.currentState;
        if (estado == EnemyBowtie.State.Notice || estado == EnemyBowtie.State.Yell)
        {
            // The factor 3 × deltaTime is about 0.05 at 60 fps, so the target eases toward the
            // flat camera direction rather than snapping to it.
            Quaternion hacia = Quaternion.LookRotation(DireccionCamara());
            __instance.horizontalRotationTarget = Quaternion.Slerp(
                __instance.horizontalRotationTarget, hacia,
                3f * Time.deltaTime);
        }

        __instance.HorizontalRotationLogic();
        __instance.VerticalRotationLogic();

        var enemy = __instance.enemy;
        // Stun takes precedence over Despawn; both are forced before the switch, so the same frame
        // already runs their branch.
        if (enemy.IsStunned())
            __instance.UpdateState(EnemyBowtie.State.Stun);
        else if (enemy.CurrentState == EnemyState.Despawn)
            __instance.UpdateState(EnemyBowtie.State.Despawn);

        switch (__instance.currentState)
        {
            case EnemyBowtie.State.Notice:
                _enAtaque = true;
                __instance.StatePlayerNotice();
                // The fraction passed to Furia is (timer + 5) / 6. A timer of 1 gives (1 + 5) / 6
                // = 1, and a timer of 0 gives about 0.83.
                Furia.Gastar((__instance.stateTimer + DuracionGrito) / (DuracionGrito + DuracionAviso));
                break;

            case EnemyBowtie.State.Yell:
                // Once the state's first-frame impulse is spent and the timer has dropped below 4,
                // releasing the attack button sets the timer to 0 before StateYell runs.
                if (!entrada.Atacar && !__instance.stateImpulse
                    && __instance.stateTimer < DuracionGrito - DuracionAviso)
                {
                    __instance.stateTimer = 0f;
                }
                __instance.StateYell();
                Furia.Gastar(__instance.stateTimer / (DuracionGrito + DuracionAviso));
                break;

            case EnemyBowtie.State.YellEnd:
                __instance.StateYellEnd();
                break;

            case EnemyBowtie.State.Stun:
                __instance.StateStun();
                break;

            case EnemyBowtie.State.Despawn:
                break;

            default:
                if (_enAtaque) { _enAtaque = false; Furia.FinDeSecuencia(); }
                Controlar(__instance, enemy, entrada);
                break;
        }

        return false;
    }

    /// <summary>
    /// Andar está aquí y no en su `StateRoam`: el jugador elige el destino
    /// del agente.
    /// </summary>
    private static void Controlar(EnemyBowtie bowtie, Enemy enemy, EntradaMonstruo entrada)
    {
        // Attack wins over movement, but only when Furia.PuedeAtacar allows it; a held button with
        // no Furia available just moves.
        if (entrada.Atacar && Furia.PuedeAtacar)
        {
            bowtie.UpdateState(EnemyBowtie.State.Notice);
            return;
        }

        var agent = enemy.NavMeshAgent;
        if (entrada.Direccion == Vector3.zero)
        {
            agent.ResetPath();
            bowtie.UpdateState(EnemyBowtie.State.Idle);
            return;
        }

        // The destination is three times the input direction ahead of the enemy and is refreshed
        // every frame while there is input.
        agent.SetDestination(enemy.transform.position + entrada.Direccion * 3f);
        if (entrada.Correr)
            agent.OverrideAgent(
                agent.DefaultSpeed * MultiplicadorCorrer,
                agent.DefaultAcceleration, 0.2f);

        bowtie.UpdateState(EnemyBowtie.State.Roam);
    }

    /// <summary>Hacia donde mira la cámara, no hacia dónde se anda.</summary>
    private static Vector3 DireccionCamara() => Autoridad.Entrada.MiradaPlana;

    /// <summary>
    /// These three prefixes skip the game's sight, investigate and grab handlers while the Bowtie
    /// is possessed; unpossessed Bowties keep them.
    /// </summary>
    [HarmonyPrefix]
    [HarmonyPatch("OnVisionTriggered")]
    private static bool OnVisionPrefix(EnemyBowtie __instance)
        => !Autoridad.EstaPoseido(__instance.enemy);

    [HarmonyPrefix]
    [HarmonyPatch("OnInvestigate")]
    private static bool OnInvestigatePrefix(EnemyBowtie __instance)
        => !Autoridad.EstaPoseido(__instance.enemy);

    [HarmonyPrefix]
    [HarmonyPatch("OnGrabbed")]
    private static bool OnGrabbedPrefix(EnemyBowtie __instance)
        => !Autoridad.EstaPoseido(__instance.enemy);
}
