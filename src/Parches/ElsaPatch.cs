/*
 * Drives Elsa from player input by taking over her Update when this side controls her. Each frame
 * runs the cosmetic and physics upkeep, maps IraElsa's level onto angryTimer, and forces stun,
 * shrink or despawn. Her transition states then run the game's routines, while the remaining
 * states go to ControlarPequena or ControlarGrande. Small Elsa moves through Mover, which either
 * gives the agent a destination or, where HaceFaltaMoverLibre finds no usable mesh, shifts the
 * transform directly; the static _libre flag carries that choice between frames. Barking and
 * petting feed IraElsa, and a full IraElsa lets an attack start the transformation if CabeGrande
 * finds room.
 */
using HarmonyLib;
using UnityEngine;

namespace JugadorMonstruo.Parches;

/// <summary>
/// El perro. Su máquina de estados sigue a los jugadores sola; el jugador
/// monstruo la apaga y reutiliza cada estado con sus teclas: este archivo
/// lleva a Elsa al estado que toca y le deja a ella las rutinas del juego.
/// </summary>
[HarmonyPatch(typeof(EnemyElsa))]
internal static class ElsaPatch
{
    /// <summary>
    /// These speeds feed OverrideMoveSpeed or OverrideAgent. Small Elsa only gets an override when
    /// running; big Elsa always gets 4 or 5.5.
    /// </summary>
    private const float VelocidadCorrerPequena = 3f;
    private const float VelocidadGrande = 4f;
    private const float VelocidadCorrerGrande = 5.5f;

    /// <summary>Velocidad de la Elsa pequeña fuera del NavMesh.</summary>
    private const float VelocidadLibre = 1.5f;
    private const float VelocidadLibreCorriendo = 2.5f;

    /// <summary>Si la última vez que se movió fue fuera del NavMesh: cada cambio
    /// de modo debe dejar hecho lo de antes.</summary>
    private static bool _libre;

    [HarmonyPrefix]
    [HarmonyPatch("Update")]
    private static bool UpdatePrefix(EnemyElsa __instance)
    {
        var enemy = __instance.enemy;
        // Elsas this side does not control run the game's Update unchanged.
        if (!Autoridad.Controla(enemy)) return true;

        // Estas rutinas corren aunque el nivel no esté generado.
        __instance.HeadRotationLogic();
        __instance.TailSpringLogic();
        __instance.EarSpringLogic();
        __instance.BarkLogic();
        __instance.HeadWiggle();
        __instance.EyeEmissionLogic();
        __instance.DuckBucketCheck();
        __instance.OverrideOvercharge();
        if (!LevelGenerator.Instance.Generated) return false;

        // Su nivel de enfado (0..1) escala a `angryTimer`.
        __instance.angryTimer = IraElsa.Nivel * __instance.angryTimerMax;

        // A stun while big resets IraElsa and starts the shrink, so it does not use a big stun
        // state. While small, a stun enters the small stun state instead.
        if (enemy.IsStunned())
        {
            if (__instance.IsBig()) { IraElsa.Reiniciar(); __instance.UpdateState(EnemyElsa.State.TransformBigToSmallStart); }
            else __instance.UpdateState(EnemyElsa.State.StunSmallStart);
        }
        else if (enemy.CurrentState == EnemyState.Despawn && !__instance.IsBig())
            // Despawn solo la lleva a su estado de irse si está pequeña.
            __instance.UpdateState(EnemyElsa.State.DespawnSmallStart);

        // Gravity, the fly-back checks, the return to the NavMesh and the bucket logic run every
        // frame in every state, before the switch picks the behaviour.
        __instance.GravityLogic();
        __instance.FlyBackConditionLogic();
        __instance.BackToNavmeshPosition();
        __instance.DuckBucketLogic();

        var entrada = Autoridad.Entrada;

        // En los estados que pilota el jugador el giro sale de la entrada;
        // en los demás lo hace el juego.
        bool pilotado = EsEstadoPilotado(__instance.currentState);

        // pilotado is read from the state at the start of the frame. If the switch changes the
        // state, this frame's rotation still follows the old one.
        if (!pilotado) __instance.RotationLogic();

        switch (__instance.currentState)
        {
            // Each game-driven state calls its own routine unchanged. These are the same states
            // that EsEstadoPilotado reports as not piloted.
            case EnemyElsa.State.SpawnSmallStart:
                __instance.StateSpawnSmall();
                break;

            case EnemyElsa.State.PetSmall:
                __instance.StatePetSmall();
                break;

            case EnemyElsa.State.StunSmallStart:
                __instance.StateStunSmall();
                break;

            case EnemyElsa.State.BackToNavMeshSmallStart:
                __instance.StateBackToNavMeshSmall();
                break;

            case EnemyElsa.State.FlyBackUpSmallStart:
                __instance.StateFlyBackUpSmall();
                break;

            case EnemyElsa.State.FlyBackToNavMeshSmallStart:
                __instance.StateFlyBackToNavMeshSmall();
                break;

            case EnemyElsa.State.FlyBackStopSmallStart:
                __instance.StateFlyBackStopSmall();
                break;

            case EnemyElsa.State.DespawnSmallStart:
                __instance.StateDespawnSmall();
                break;

            case EnemyElsa.State.TransformSmallToBigStart:
                __instance.StateTransformSmallToBig();
                break;

            case EnemyElsa.State.TransformBigToSmallStart:
                __instance.StateTransformBigToSmall();
                break;

            // Every big state, including the idle and item ones, goes to ControlarGrande, which
            // forces Big_Move.
            case EnemyElsa.State.Big_IdleTired:
            case EnemyElsa.State.Big_IdleEmote:
            case EnemyElsa.State.Big_Move:
            case EnemyElsa.State.Big_Roam:
            case EnemyElsa.State.Big_LoseItem:
            case EnemyElsa.State.Big_ReturnItem:
                ControlarGrande(__instance, enemy, entrada);
                break;

            // The remaining states, such as the Idle and Wander that Mover sets, are the player's
            // small-dog states.
            default:
                ControlarPequena(__instance, enemy, entrada);
                break;
        }

        if (pilotado) Rotar(__instance, entrada);

        return false;
    }

    /// <summary>
    /// Keep this list in step with the game-driven cases of the switch. States listed here get the
    /// game's RotationLogic, and all others get Rotar after the switch.
    /// </summary>
    private static bool EsEstadoPilotado(EnemyElsa.State estado) => estado switch
    {
        // Estos los lleva el juego con sus propias rutinas.
        EnemyElsa.State.SpawnSmallStart
        or EnemyElsa.State.BackToNavMeshSmallStart
        or EnemyElsa.State.FlyBackUpSmallStart
        or EnemyElsa.State.FlyBackToNavMeshSmallStart
        or EnemyElsa.State.FlyBackStopSmallStart
        or EnemyElsa.State.DespawnSmallStart
        or EnemyElsa.State.PetSmall
        or EnemyElsa.State.StunSmallStart
        or EnemyElsa.State.TransformSmallToBigStart
        or EnemyElsa.State.TransformBigToSmallStart => false,
        _ => true,
    };

    /// <summary>
    /// Gira hacia donde se anda, en horizontal, con el muelle de rotación
    /// de Elsa.
    /// </summary>
    private static void Rotar(EnemyElsa elsa, EntradaMonstruo entrada)
    {
        // Only the horizontal part of the input is used. Below a squared length of 1e-4 (a length
        // of 0.01) the previous target is kept, so standing still does not snap her facing.
        var hacia = entrada.Direccion;
        hacia.y = 0f;
        if (hacia.sqrMagnitude > 1e-4f)
            elsa.rotationTarget = Quaternion.LookRotation(hacia);

        // The spring is sampled every frame even with no input, so she keeps easing toward the
        // last target.
        elsa.transform.rotation = SemiFunc.SpringQuaternionGet(
            elsa.rotationSpring, elsa.rotationTarget);
    }

    /// <summary>Perro despierto, sobre el NavMesh.</summary>
    private static void ControlarPequena(EnemyElsa elsa, Enemy enemy, EntradaMonstruo entrada)
    {
        // An attack either transforms or barks, never both in one frame. The checks run left to
        // right, so CabeGrande, which toggles the big collider, only runs once anger is full and
        // she is not jumping.
        if (entrada.Atacar && Furia.PuedeAtacar)
        {
            // Nunca mientras salta.
            if (IraElsa.Llena && !enemy.Jump.jumping && CabeGrande(elsa, enemy))
            {
                Plugin.Log.LogInfo("Elsa: transformación.");
                elsa.UpdateState(EnemyElsa.State.TransformSmallToBigStart);
                return;
            }

            // When transforming is not possible the attack falls back to a bark, and the movement
            // below still runs this frame.
            Ladrar(elsa, enemy);
        }

        // A speed of 0 means Mover applies no override, so walking uses the agent's own speed;
        // running asks for 3.
        Mover(elsa, enemy, entrada, entrada.Correr ? VelocidadCorrerPequena : 0f,
            EnemyElsa.State.Wander, EnemyElsa.State.Idle);
    }

    /// <summary>
    /// Elsa grande. En vez de dejarla a su aire se la lleva en persona con el
    /// agente, a más velocidad si corre, mientras le dure el enfado.
    /// </summary>
    private static void ControlarGrande(EnemyElsa elsa, Enemy enemy, EntradaMonstruo entrada)
    {
        // Big movement always uses the agent, so the off-mesh flag is cleared here.
        _libre = false;

        // Any big state collapses into Big_Move, the one big state this code drives.
        if (elsa.currentState != EnemyElsa.State.Big_Move)
            elsa.UpdateState(EnemyElsa.State.Big_Move);

        // The flag is cleared after one RigidbodyReset, so the reset happens only while the flag
        // is still set after entering the state.
        if (elsa.stateImpulse)
        {
            elsa.stateImpulse = false;
            elsa.RigidbodyReset();
        }

        // Grande gasta el enfado; al acabarse vuelve a ser pequeña.
        if (IraElsa.GastarEnGrande(Time.deltaTime))
        {
            Plugin.Log.LogInfo("Elsa: se le ha pasado el enfado, vuelve a ser pequeña.");
            elsa.UpdateState(EnemyElsa.State.TransformBigToSmallStart);
            return;
        }

        // A bark while big does not go through Ladrar. It ends the Furia sequence without adding
        // to IraElsa.
        if (entrada.Atacar && Furia.PuedeAtacar)
        {
            Furia.FinDeSecuencia();
            elsa.Bark();
        }

        // BigOverrides is reapplied every frame, including frames where she stands still.
        elsa.BigOverrides();

        var agent = enemy.NavMeshAgent;
        if (entrada.Direccion == Vector3.zero)
        {
            agent.ResetPath();
            return;
        }

        // Speed is 4 walking or 5.5 running, with acceleration 999 in both cases.
        agent.SetDestination(enemy.transform.position + entrada.Direccion * 3f);
        agent.OverrideAgent(
            entrada.Correr ? VelocidadCorrerGrande : VelocidadGrande,
            999f, 0.2f);
    }

    /// <summary>
    /// Al ladrar le sube el enfado, según haya o no un humano cerca.
    /// </summary>
    private static void Ladrar(EnemyElsa elsa, Enemy enemy)
    {
        // The order is: end the Furia sequence, bark, then pass IraElsa whether Presencia finds a
        // human near.
        Furia.FinDeSecuencia();
        elsa.Bark();
        IraElsa.Ladrido(Presencia.HayHumanoCerca(enemy));
    }

    /// <param name="andando">Estado que toca al moverse.</param>
    /// <param name="quieta">El que toca sin moverse.</param>
    private static void Mover(EnemyElsa elsa, Enemy enemy, EntradaMonstruo entrada,
        float velocidad, EnemyElsa.State andando, EnemyElsa.State quieta)
    {
        var agent = enemy.NavMeshAgent;
        if (entrada.Direccion == Vector3.zero)
        {
            // Stopping after an off-mesh step keeps the agent disabled and snaps the transform to
            // the rigidbody. _libre stays set, so the next on-mesh step runs AgentReset.
            if (_libre)
            {
                enemy.NavMeshAgent.Disable(0.1f);
                elsa.transform.position = enemy.Rigidbody.transform.position;
            }
            // Al pararse se vuelve a colocar el agente.
            else if (elsa.currentState != quieta)
                elsa.AgentReset();
            // stateImpulse is cleared right after every UpdateState here, in both the stopped and
            // the moving branches.
            elsa.UpdateState(quieta);
            elsa.stateImpulse = false;
            return;
        }

        elsa.UpdateState(andando);
        elsa.stateImpulse = false;

        // Off-mesh movement is checked each frame before the agent is used. If it applies, the
        // agent gets no destination this frame.
        if (HaceFaltaMoverLibre(enemy, entrada.Direccion))
        {
            MoverLibre(elsa, enemy, entrada);
            return;
        }

        // When she comes back onto the mesh, the flag is cleared and the agent is reset once
        // before it receives a destination.
        if (_libre)
        {
            _libre = false;
            elsa.AgentReset();
        }

        // 3 m y no la dirección pelada: a 1 m el agente daba el destino por
        // alcanzado enseguida.
        agent.SetDestination(enemy.transform.position + entrada.Direccion * 3f);

        SemiFunc.EnemyCartJump(enemy);

        // A velocidad of 0 skips the override.
        if (velocidad > 0f)
            elsa.OverrideMoveSpeed(velocidad, 0.2f);
    }

    /// <summary>
    /// Hace falta moverse fuera del NavMesh si no hay malla debajo, o si delante
    /// no la hay pero sí techo encima y ninguna pared en medio.
    /// </summary>
    private static bool HaceFaltaMoverLibre(Enemy enemy, Vector3 direccion)
    {
        // Step one: no mesh within 1 m of the rigidbody position means off-mesh at once.
        var actual = enemy.Rigidbody.transform.position;
        if (!UnityEngine.AI.NavMesh.SamplePosition(actual, out _, 1f, UnityEngine.AI.NavMesh.AllAreas)) return true;

        // Step two: a mesh point within 0.5 m of a spot 0.6 × the direction ahead lets the agent
        // carry on. With a unit direction, that spot is 0.6 m ahead.
        var delante = actual + direccion * 0.6f;
        if (UnityEngine.AI.NavMesh.SamplePosition(delante, out _, 0.5f, UnityEngine.AI.NavMesh.AllAreas)) return false;

        // Step three, reached only with no mesh ahead, uses the Default layer and ignores
        // triggers. It needs a ceiling within 1.2 m above the spot and no wall within 0.6 along
        // the direction; anything else returns false and stays on the agent.
        int mascara = LayerMask.GetMask("Default");
        bool hayTecho = Physics.Raycast(delante + Vector3.up * 0.1f, Vector3.up, 1.2f, mascara, QueryTriggerInteraction.Ignore);
        bool hayPared = Physics.Raycast(actual + Vector3.up * 0.15f, direccion, 0.6f, mascara, QueryTriggerInteraction.Ignore);
        return hayTecho && !hayPared;
    }

    private static void MoverLibre(EnemyElsa elsa, Enemy enemy, EntradaMonstruo entrada)
    {
        // The flag is set first, so Mover resets the agent when she returns to the mesh.
        // Disable(0.1) is repeated on every free step.
        _libre = true;
        enemy.NavMeshAgent.Disable(0.1f);

        // Desde el rigidbody y no el transform.
        var actual = enemy.Rigidbody.transform.position;
        // The transform snaps to the rigidbody only when they drift more than 0.5 m apart, then
        // moves directly at 1.5 units of direction per second, or 2.5 when running. Example:
        // walking with a unit direction at 60 fps moves 1.5 / 60 = 0.025 m per frame.
        if (Vector3.Distance(elsa.transform.position, actual) > 0.5f)
            elsa.transform.position = actual;

        float velocidad = entrada.Correr ? VelocidadLibreCorriendo : VelocidadLibre;
        elsa.transform.position += entrada.Direccion * velocidad * Time.deltaTime;
    }

    /// <summary>
    /// ¿Cabe la Elsa grande donde está? Se prueba con su collider grande
    /// activo un momento.
    /// </summary>
    private static bool CabeGrande(EnemyElsa elsa, Enemy enemy)
    {
        // The big collider is switched on only for the bounding-box check and switched off again
        // right after it in the same call.
        var pos = enemy.Rigidbody.transform.position;
        elsa.bigColliderTransform.gameObject.SetActive(true);
        // The box runs from the rigidbody position to 0.1 above it, and a true result is treated
        // as blocked.
        bool ocupado = SemiFunc.EnemyPhysObjectBoundingBoxCheck(pos, pos + new Vector3(0f, 0.1f, 0f),
            enemy.Rigidbody.rb, true, 1f);
        elsa.bigColliderTransform.gameObject.SetActive(false);
        if (ocupado) Plugin.Log.LogInfo("Elsa: no hay sitio para transformarse aquí.");
        return !ocupado;
    }

    /// <summary>
    /// Una caricia a la Elsa pequeña poseída se le cuenta a su enfado.
    /// </summary>
    [HarmonyPostfix]
    [HarmonyPatch("PetRPC")]
    private static void PetRPCPostfix(EnemyElsa __instance)
    {
        // Pets are counted only on the host or in single-player, only for a possessed Elsa, and
        // only while she is small and not transforming.
        if (!SemiFunc.IsMasterClientOrSingleplayer() || !Autoridad.EstaPoseido(__instance.enemy))
            return;
        if (!__instance.IsBig() && !__instance.IsTransforming()) IraElsa.Caricia();
    }

    /// <summary>
    /// Like the other patches, these prefixes skip the game's sight and investigate handlers only
    /// while Elsa is possessed.
    /// </summary>
    [HarmonyPrefix]
    [HarmonyPatch("OnVision")]
    private static bool OnVisionPrefix(EnemyElsa __instance)
        => !Autoridad.EstaPoseido(__instance.enemy);

    [HarmonyPrefix]
    [HarmonyPatch("OnInvestigate")]
    private static bool OnInvestigatePrefix(EnemyElsa __instance)
        => !Autoridad.EstaPoseido(__instance.enemy);
}
