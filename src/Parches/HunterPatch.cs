/*
 * Replaces the Hunter's Update with player control when this side controls it. Each frame runs
 * aiming, hurt-collider and line-renderer upkeep and forces Stun or Despawn. It then dispatches:
 * Point is driven by Apuntar, Shoot by Disparar, the end, stun and despawn states by the game's
 * routines, and everything else by Controlar. Controlar starts aiming on attack and records the
 * start time, and Apuntar switches to Shoot once the button is released after the minimum aim.
 * PuntoDeMira supplies the target that all three use.
 */
using HarmonyLib;
using UnityEngine;

namespace JugadorMonstruo.Parches;

/// <summary>
/// Hunter, el de la pistola. Sus estados Idle/Roam/Stun repiten lo de
/// siempre; el suyo es el de Point/Shoot: la pistola apunta donde mire el
/// jugador y dispara al soltar el clic. Andar también se le da sin la IA.
/// </summary>
[HarmonyPatch(typeof(EnemyHunter))]
internal static class HunterPatch
{
    /// <summary>
    /// Multiplies only the default speed, and only while running.
    /// </summary>
    private const float MultiplicadorCorrer = 1.4f;

    /// <summary>
    /// Lo que tiene que aguantar apuntando antes de disparar.
    /// </summary>
    private const float ApuntadoMinimo = 0.5f;

    /// <summary>
    /// Shared by every Hunter. It is set when aiming starts and cleared, with a
    /// Furia.FinDeSecuencia call, on the first frame back in a movement state.
    /// </summary>
    private static bool _enAtaque;
    /// <summary>
    /// The Time.time when the attack began; Apuntar measures the 0.5 s minimum from it.
    /// </summary>
    private static float _apuntandoDesde;

    [HarmonyPrefix]
    [HarmonyPatch("Update")]
    private static bool UpdatePrefix(EnemyHunter __instance)
    {
        if (!Autoridad.Controla(__instance.enemy)) return true;

        __instance.VerticalRotationLogic();
        __instance.HurtColliderTimer();
        __instance.LineRendererLogic();

        var enemy = __instance.enemy;
        // Stun is forced first, and Despawn is forced only when not stunned, so a stunned Hunter
        // stays in Stun even while despawning.
        if (enemy.IsStunned())
            __instance.UpdateState(EnemyHunter.State.Stun);

        if (enemy.CurrentState == EnemyState.Despawn && !enemy.IsStunned())
            __instance.UpdateState(EnemyHunter.State.Despawn);

        __instance.HorizontalRotationLogic();

        var entrada = Autoridad.Entrada;

        switch (__instance.currentState)
        {
            case EnemyHunter.State.Point:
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
                if (_enAtaque) { _enAtaque = false; Furia.FinDeSecuencia(); }
                // shotsFired is reset on every movement frame, so each new Point and Shoot
                // sequence starts counting from zero.
                __instance.shotsFired = 0;
                Controlar(__instance, enemy, entrada);
                break;
        }

        return false;
    }

    /// <summary>
    /// Con el clic empieza a apuntar; si no, anda hacia donde pida el jugador.
    /// </summary>
    private static void Controlar(EnemyHunter hunter, Enemy enemy, EntradaMonstruo entrada)
    {
        var agent = enemy.NavMeshAgent;

        if (entrada.Atacar && Furia.PuedeAtacar)
        {
            // Stops the agent, marks the attack and stamps the start time before switching to
            // Point.
            agent.ResetPath();
            _enAtaque = true;
            _apuntandoDesde = Time.time;

            // La pistola apunta a donde mira el jugador.
            hunter.investigatePointHasTransform = false;
            hunter.investigatePoint = PuntoDeMira(hunter);
            hunter.UpdateState(EnemyHunter.State.Point);
            return;
        }

        if (entrada.Direccion == Vector3.zero)
        {
            agent.ResetPath();
            hunter.UpdateState(EnemyHunter.State.Idle);
            return;
        }

        agent.SetDestination(enemy.transform.position + entrada.Direccion * 3f);
        if (entrada.Correr)
            agent.OverrideAgent(
                agent.DefaultSpeed * MultiplicadorCorrer,
                agent.DefaultAcceleration, 0.2f);

        hunter.UpdateState(EnemyHunter.State.Roam);
    }

    /// <summary>
    /// Mantiene `investigatePoint` en el punto de mira y dispara al soltar el
    /// clic, pasado el tiempo mínimo de apuntado.
    /// </summary>
    private static void Apuntar(EnemyHunter hunter, EntradaMonstruo entrada)
    {
        // Keeps the agent stopped for as long as it is aiming.
        hunter.enemy.NavMeshAgent.ResetPath();
        hunter.investigatePointHasTransform = false;
        hunter.investigatePoint = PuntoDeMira(hunter);
        hunter.AimLogic();

        // Example: pressing attack at t = 10 and releasing at t = 10.2 keeps Point until t = 10.5,
        // then switches to Shoot. If held longer, it shoots on the frame the button is let go.
        bool dandoTiempo = Time.time - _apuntandoDesde < ApuntadoMinimo;
        if (!entrada.Atacar && !dandoTiempo)
            hunter.UpdateState(EnemyHunter.State.Shoot);
    }

    /// <summary>
    /// En el disparo orienta el cañón al punto de mira y luego lo deja como
    /// estaba.
    /// </summary>
    private static void Disparar(EnemyHunter hunter)
    {
        // After the first frame, StateShoot runs untouched; only the impulse frame gets the
        // temporary barrel rotation.
        if (!hunter.stateImpulse)
        {
            hunter.StateShoot();
            return;
        }

        // The barrel is turned to the aim point just for the StateShoot call and then put back, so
        // the change lasts only for that call.
        var canon = hunter.gunAimTransform;
        var antes = canon.rotation;

        var hacia = PuntoDeMira(hunter) - canon.position;
        // Skipped when the aim point is within 0.1 of the barrel (0.01 squared), where
        // LookRotation would have no usable direction.
        if (hacia.sqrMagnitude > 0.01f)
            canon.rotation = Quaternion.LookRotation(hacia);

        hunter.StateShoot();

        canon.rotation = antes;
    }

    /// <summary>
    /// El punto que mira el jugador o, si no lo hay o está pegado al cañón,
    /// uno a 20 m en la dirección de la mirada.
    /// </summary>
    private static Vector3 PuntoDeMira(EnemyHunter hunter)
    {
        var origen = hunter.gunAimTransform.position;
        var punto = Autoridad.Entrada.PuntoMira;
        // A PuntoMira of exactly zero counts as no point, and a point within 0.3 m of the barrel
        // is also rejected.
        if (punto != Vector3.zero && Vector3.Distance(punto, origen) > 0.3f) return punto;

        var mirada = Autoridad.Entrada.Mirada;
        // If the look direction is also near zero, the Hunter's forward is used, so the fallback
        // is always 20 m from the barrel.
        if (mirada.sqrMagnitude < 0.01f) mirada = hunter.transform.forward;
        return origen + mirada.normalized * 20f;
    }

    /// <summary>
    /// While possessed, these four prefixes skip the game's investigate, touch and grab handlers.
    /// </summary>
    [HarmonyPrefix]
    [HarmonyPatch("OnInvestigate")]
    private static bool OnInvestigatePrefix(EnemyHunter __instance)
        => !Autoridad.EstaPoseido(__instance.enemy);

    [HarmonyPrefix]
    [HarmonyPatch("OnTouchPlayer")]
    private static bool OnTouchPlayerPrefix(EnemyHunter __instance)
        => !Autoridad.EstaPoseido(__instance.enemy);

    [HarmonyPrefix]
    [HarmonyPatch("OnTouchPlayerGrabbedObject")]
    private static bool OnTouchObjetoPrefix(EnemyHunter __instance)
        => !Autoridad.EstaPoseido(__instance.enemy);

    [HarmonyPrefix]
    [HarmonyPatch("OnGrabbed")]
    private static bool OnGrabbedPrefix(EnemyHunter __instance)
        => !Autoridad.EstaPoseido(__instance.enemy);
}
