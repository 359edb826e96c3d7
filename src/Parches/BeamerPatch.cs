using HarmonyLib;
using Photon.Pun;
using UnityEngine;

namespace JugadorMonstruo.Parches;

/// <summary>
/// EnemyBeamer: mientras está poseído, lo mueve la entrada del jugador. Atacar
/// lanza la patada si hay un jugador a tiro y el rayo si no; el rayo se apunta
/// con la mira, en horizontal y en vertical.
/// </summary>
[HarmonyPatch(typeof(EnemyBeamer))]
internal static class BeamerPatch
{
    private const float DistanciaPatada = 2.5f;
    private const float InclinacionMaxima = 30f; // grados, arriba y abajo

    /// <summary>
    /// true desde que empieza un ataque (rayo o patada) hasta que vuelve a moverse:
    /// entonces se avisa a Furia del fin de la secuencia.
    /// </summary>
    private static bool _enAtaque;

    [HarmonyPrefix]
    [HarmonyPatch("Update")]
    private static bool UpdatePrefix(EnemyBeamer __instance)
    {
        var enemy = __instance.enemy;
        if (!Autoridad.Controla(enemy)) return true;

        var entrada = Autoridad.Entrada;

        // Mientras arranca el rayo, la vertical sigue a la mira.
        if (__instance.currentState == EnemyBeamer.State.AttackStart)
            ApuntarVertical(__instance, entrada);

        __instance.VerticalAimLogic();
        __instance.LaserLogic();
        __instance.MoveFastLogic();

        // Until the level is generated, only the logic calls above run, and no state is handled.
        if (!LevelGenerator.Instance.Generated) return false;

        if (enemy.IsStunned())
            __instance.UpdateState(EnemyBeamer.State.Stun);
        if (enemy.CurrentState == EnemyState.Despawn)
            __instance.UpdateState(EnemyBeamer.State.Despawn);

        switch (__instance.currentState)
        {
            case EnemyBeamer.State.AttackStart:
                _enAtaque = true;
                EmpezarRayo(__instance);
                ApuntarHorizontal(__instance, enemy, entrada);
                break;

            case EnemyBeamer.State.Attack:
                __instance.StateAttack();
                break;

            case EnemyBeamer.State.AttackEnd:
                __instance.StateAttackEnd();
                break;

            case EnemyBeamer.State.MeleeStart:
                _enAtaque = true;
                __instance.StateMeleeStart();
                break;

            case EnemyBeamer.State.Melee:
                __instance.StateMelee();
                break;

            case EnemyBeamer.State.Stun:
                __instance.StateStun();
                break;

            case EnemyBeamer.State.Despawn:
                __instance.StateDespawn();
                break;

            default:
                // Furia is told once, on the first frame back in a non-attack state after an
                // attack.
                if (_enAtaque) { _enAtaque = false; Furia.FinDeSecuencia(); }
                Controlar(__instance, enemy, entrada);
                break;
        }

        if (_enAtaque && __instance.currentState == EnemyBeamer.State.MoveAttack)
            __instance.UpdateState(EnemyBeamer.State.Idle);

        __instance.RotationLogic();

        return false;
    }

    /// <summary>
    /// StateAttackStart pide un playerTarget: se le presta el jugador local mientras
    /// arranca y luego se quita.
    /// </summary>
    private static void EmpezarRayo(EnemyBeamer beamer)
    {
        var objetivoAntes = beamer.playerTarget;
        // A local target is lent only on the first frame of the state, and only when there is
        // none. Afterwards playerTarget always ends up null, even if it held one before.
        if (beamer.stateImpulse && objetivoAntes == null)
            beamer.playerTarget = PlayerAvatar.instance;

        beamer.StateAttackStart();

        beamer.playerTarget = null;
    }

    private static void ApuntarHorizontal(EnemyBeamer beamer, Enemy enemy, EntradaMonstruo entrada)
    {
        var hacia = Vector3.ProjectOnPlane(entrada.PuntoMira - enemy.Rigidbody.transform.position, Vector3.up);
        // When the aim point is less than 1 m away horizontally, the flat look direction is used
        // instead, so LookRotation never gets a near-zero vector.
        if (hacia.sqrMagnitude < 1f) hacia = entrada.MiradaPlana;
        beamer.aimHorizontalTarget = Quaternion.Euler(0f, Quaternion.LookRotation(hacia).eulerAngles.y, 0f);
    }

    /// <summary>
    /// El rayo sale de laserRayTransform: el pitcheo se calcula desde ahí hasta el
    /// punto de mira, limitado a InclinacionMaxima.
    /// </summary>
    private static void ApuntarVertical(EnemyBeamer beamer, EntradaMonstruo entrada)
    {
        var hacia = entrada.PuntoMira - beamer.laserRayTransform.position;
        var horizontal = new Vector2(hacia.x, hacia.z).magnitude;

        // Con el punto de mira casi encima o debajo, el pitcheo no tiene sentido:
        // se deja recto.
        if (horizontal < 1f)
        {
            beamer.aimVerticalTarget = Quaternion.identity;
            return;
        }

        // The angle is negated because positive pitch tilts down. Example: a point 10 m away and 5
        // m up gives −26.6°. Anything past ±30° is clamped.
        var pitcheo = Mathf.Clamp(-Mathf.Atan2(hacia.y, horizontal) * Mathf.Rad2Deg,
            -InclinacionMaxima, InclinacionMaxima);
        beamer.aimVerticalTarget = Quaternion.Euler(pitcheo, beamer.laserRayTransform.eulerAngles.y, 0f);
    }

    private static void Controlar(EnemyBeamer beamer, Enemy enemy, EntradaMonstruo entrada)
    {
        // No attack starts in mid-jump or while Furia forbids it. Attack input then falls through
        // to movement.
        if (entrada.Atacar && Furia.PuedeAtacar && !enemy.Jump.jumping)
        {
            if (HayJugadorCerca(enemy))
            {
                // Patada al frente.
                beamer.meleeTarget = enemy.Rigidbody.transform.position + entrada.MiradaPlana * 1.5f;
                beamer.meleePlayer = false;
                beamer.UpdateState(EnemyBeamer.State.MeleeStart);
            }
            else
            {
                beamer.UpdateState(EnemyBeamer.State.AttackStart);
            }
            return;
        }

        var agente = enemy.NavMeshAgent;

        if (entrada.Direccion == Vector3.zero)
        {
            agente.ResetPath();
            beamer.UpdateState(EnemyBeamer.State.Idle);
            return;
        }

        agente.SetDestination(enemy.transform.position + entrada.Direccion * 3f);

        if (entrada.Correr)
        {
            // Corriendo: el doble de velocidad y de aceleración.
            agente.OverrideAgent(agente.DefaultSpeed * 2f,
                agente.DefaultAcceleration * 2f, 0.1f);
            beamer.UpdateState(EnemyBeamer.State.MoveAttack);
            if (!beamer.moveFast)
            {
                beamer.moveFast = true;
                // The RPC is sent only when moveFast flips on, and only in multiplayer, so other
                // clients get one message per switch, not one per frame.
                if (SemiFunc.IsMultiplayer())
                    beamer.photonView.RPC("MoveFastRPC", RpcTarget.Others, true);
            }
        }
        else
        {
            beamer.UpdateState(EnemyBeamer.State.Roam);
        }
    }

    /// <summary>Un jugador a tiro de patada: cerca y casi a la misma altura.</summary>
    private static bool HayJugadorCerca(Enemy enemy)
    {
        var yo = enemy.Rigidbody.transform.position;
        foreach (var jugador in GameDirector.instance.PlayerList)
        {
            if (jugador == null || jugador.isDisabled) continue;
            if (Vector3.Distance(yo, jugador.transform.position) >= DistanciaPatada) continue;
            // The kick counts only players within 1 m of height, so players on another floor
            // directly overhead are ignored.
            if (Mathf.Abs(yo.y - jugador.transform.position.y) >= 1f) continue;
            return true;
        }
        return false;
    }

    /// <summary>Sin esto, su vista y sus investigaciones le cambiarían el estado.</summary>
    [HarmonyPrefix]
    [HarmonyPatch("OnVision")]
    private static bool OnVisionPrefix(EnemyBeamer __instance) => !Autoridad.EstaPoseido(__instance.enemy);

    [HarmonyPrefix]
    [HarmonyPatch("OnInvestigate")]
    private static bool OnInvestigatePrefix(EnemyBeamer __instance) => !Autoridad.EstaPoseido(__instance.enemy);
}
