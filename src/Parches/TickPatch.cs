/*
 * Lets the player steer the enemy and trigger bites while Autoridad.Controla reports control. The
 * Update prefix forces stun, despawn or a return to the navmesh when the target is gone, applies
 * spring rotation and dispatches the state. Controlar bites a player grabbing the enemy at once;
 * failing that it leaps at the nearest player within AlcanceSalto, and failing both it just moves.
 * A prefix and postfix on Suck sum the health taken during one bite in _chupado and end the bite
 * once it reaches MaximoPorMordisco. When the state falls back to default after an attack, Digerir
 * clips health to its maximum and clears stolen health.
 */
using HarmonyLib;
using UnityEngine;

namespace JugadorMonstruo.Parches
{
    // Cada mordisco roba a lo sumo 50 de vida.
    [HarmonyPatch(typeof(EnemyTick))]
    internal static class TickPatch
    {
        private const int MaximoPorMordisco = 50;

        /// <summary>
        /// The range for VictimaCercana; a player exactly 2.5 units away is not picked, because the
        /// comparison is strict.
        /// </summary>
        private const float AlcanceSalto = 2.5f;

        /// <summary>
        /// A default speed of 2 becomes 3 while running.
        /// </summary>
        private const float MultiplicadorCorrer = 1.5f;

        private static bool _enAtaque;
        /// <summary>
        /// Health taken in the current bite; EmpezarMordisco resets it and SuckPostfix adds to it.
        /// </summary>
        private static int _chupado;

        [HarmonyPrefix]
        [HarmonyPatch("Update")]
        private static bool UpdatePrefix(EnemyTick __instance)
        {
            var enemy = __instance.enemy;

            if (!Autoridad.Controla(enemy))
                return true;

            // Returning false skips both the original Update and the state logic until the level
            // exists.
            if (!LevelGenerator.Instance.Generated)
                return false;

            if (enemy.IsStunned())
                __instance.UpdateState(EnemyTick.State.Stun);
            else if (enemy.CurrentState == EnemyState.Despawn)
                __instance.UpdateState(EnemyTick.State.Despawn);

            // Sin un objetivo válido, vuelve a la navmesh.
            if (__instance.playerTarget == null || __instance.playerTarget.isDisabled)
                if (__instance.currentState == EnemyTick.State.Tumble || __instance.currentState == EnemyTick.State.Bite)
                    __instance.UpdateState(EnemyTick.State.MoveBackToNav);

            // The spring rotation is applied in every state, before the switch.
            __instance.transform.rotation = SemiFunc.SpringQuaternionGet(__instance.rotationSpring, __instance.rotationTarget);

            __instance.BackToNavmeshPosition();

            var entrada = Autoridad.Entrada;

            switch (__instance.currentState)
            {
                case EnemyTick.State.Tumble:
                    __instance.StateTumble();
                    // Al llegar junto al objetivo, muerde.
                    if (__instance.currentState == EnemyTick.State.Tumble && __instance.playerTarget != null &&
                        Vector3.Distance(enemy.Rigidbody.transform.position, __instance.playerTarget.transform.position) < 2f)
                        __instance.UpdateState(EnemyTick.State.Bite);
                    break;

                case EnemyTick.State.Bite:
                    __instance.StateBite();
                    break;

                case EnemyTick.State.TumbleEnd:
                    __instance.StateTumbleEnd();
                    break;

                case EnemyTick.State.MoveBackToNav:
                    __instance.StateMoveBackToNavMesh();
                    break;

                case EnemyTick.State.Stun:
                    __instance.StateStun();
                    break;

                case EnemyTick.State.Despawn:
                    __instance.StateDespawn();
                    break;

                default:
                    // The sequence end and Digerir run once, on the first default frame after a
                    // bite.
                    if (_enAtaque)
                    {
                        _enAtaque = false;
                        Furia.FinDeSecuencia();
                        Digerir(__instance);
                    }
                    __instance.RotationLogic();
                    Controlar(__instance, enemy, entrada);
                    break;
            }

            return false;
        }

        private static void Controlar(EnemyTick tick, Enemy enemy, EntradaMonstruo entrada)
        {
            if (entrada.Atacar && Furia.PuedeAtacar)
            {
                // Si alguien lo tiene agarrado, le muerde.
                foreach (var cazador in enemy.Rigidbody.physGrabObject.playerGrabbing)
                {
                    // The first grabber whose avatar exists and is enabled is bitten directly,
                    // with no leap.
                    if (cazador.playerAvatar && !cazador.playerAvatar.isDisabled)
                    {
                        EmpezarMordisco(tick, cazador.playerAvatar, EnemyTick.State.Bite);
                        return;
                    }
                }

                // Si hay alguien cerca, salta hacia él y al llegar muerde.
                var cerca = VictimaCercana(enemy);
                // With no grabber and nobody in range, the held attack falls through to plain
                // movement.
                if (cerca != null)
                {
                    EmpezarMordisco(tick, cerca, EnemyTick.State.Tumble);
                    return;
                }
            }

            var agente = enemy.NavMeshAgent;

            if (entrada.Direccion == Vector3.zero)
            {
                agente.ResetPath();
                tick.UpdateState(EnemyTick.State.Idle);
                return;
            }

            agente.SetDestination(enemy.transform.position + entrada.Direccion * 3f);
            if (entrada.Correr)
                agente.OverrideAgent(agente.DefaultSpeed * MultiplicadorCorrer, agente.DefaultAcceleration, 0.2f);

            tick.UpdateState(EnemyTick.State.Roam);
        }

        private static void EmpezarMordisco(EnemyTick tick, PlayerAvatar victima, EnemyTick.State estado)
        {
            _enAtaque = true;
            // Reset here so the cap counts each bite on its own.
            _chupado = 0;

            // The victim is stored locally and also passed to NetworkTargetQueue before the state
            // changes.
            tick.playerTarget = victima;
            tick.NetworkTargetQueue(victima);
            tick.lastSeenGrabbedObject = victima.transform;
            tick.UpdateState(estado);
        }

        private static PlayerAvatar VictimaCercana(Enemy enemy)
        {
            PlayerAvatar mejor = null;
            // Starting at the range means only closer players count; with players at 1.8 and 2.2
            // units, the one at 1.8 is chosen.
            float distancia = AlcanceSalto;
            Vector3 origen = enemy.Rigidbody.transform.position;

            foreach (var avatar in GameDirector.instance.PlayerList)
            {
                if (avatar && !avatar.isDisabled)
                {
                    float d = Vector3.Distance(origen, avatar.transform.position);
                    if (d < distancia)
                    {
                        distancia = d;
                        mejor = avatar;
                    }
                }
            }
            return mejor;
        }

        // La vida que pase de su máximo se recorta y lo robado vuelve a cero.
        private static void Digerir(EnemyTick tick)
        {
            var salud = tick.enemy.Health;

            // With a maximum of 100 and a current 140 after bites, health is set to 100, then
            // synced and the mass scale refreshed; at or below the maximum nothing changes.
            if (salud.healthCurrent > salud.health)
            {
                salud.healthCurrent = salud.health;
                tick.UpdateSyncedHealth(salud.healthCurrent);
                tick.UpdateMassScale();
            }

            // Cleared on every digest, even when no clipping was needed.
            tick.stolenHealth = 0;
        }

        [HarmonyPrefix]
        [HarmonyPatch("Suck")]
        private static bool SuckPrefix(EnemyTick __instance, out int __state)
        {
            // Assigned before the possession check because an out parameter must be set on every
            // path; the postfix uses it as the value before Suck.
            __state = __instance.stolenHealth;

            if (!Autoridad.EstaPoseido(__instance.enemy))
                return true;

            // Checked before each Suck, so the total can pass 50 by one call's amount: at 45, a
            // Suck taking 10 brings it to 55, and the next call switches to TumbleEnd.
            if (_chupado >= MaximoPorMordisco)
            {
                __instance.UpdateState(EnemyTick.State.TumbleEnd);
                return false;
            }

            return true;
        }

        [HarmonyPostfix]
        [HarmonyPatch("Suck")]
        private static void SuckPostfix(EnemyTick __instance, int __state)
        {
            // Max(0, ...) ignores any drop in stolenHealth during the call, so the counter only
            // grows.
            if (Autoridad.EstaPoseido(__instance.enemy))
                _chupado += Mathf.Max(0, __instance.stolenHealth - __state);
        }

        /// <summary>
        /// Returning false while possessed keeps vision and investigate events from changing
        /// states.
        /// </summary>
        [HarmonyPrefix]
        [HarmonyPatch("OnVision")]
        private static bool OnVisionPrefix(EnemyTick __instance) => !Autoridad.EstaPoseido(__instance.enemy);

        [HarmonyPrefix]
        [HarmonyPatch("OnInvestigate")]
        private static bool OnInvestigatePrefix(EnemyTick __instance) => !Autoridad.EstaPoseido(__instance.enemy);
    }
}
