/*
 * Tracks how long an enemy has stayed near human players and forces it to withdraw once that time
 * fills up. Tick accumulates Nivel between 0 and 1 while a player is close, and drains it
 * otherwise. When Nivel reaches 1 and PonerEnReposo manages to idle the enemy, a retreat window
 * opens. During that window Nivel drains and forceLeave is set on the enemy's parent once per
 * second. HayHumanoCerca checks nearness, and its result is cached for a quarter second in shared
 * static state.
 */
using UnityEngine;

namespace JugadorMonstruo;

// El tiempo pegado a los jugadores. Dentro de un radio alrededor de un
// humano, o en su misma sala, el tiempo "cuenta". Al llenarse, el enemigo
// pasa a reposo y recibe la orden de irse durante la retirada.
internal static class Presencia
{
    /// <summary>
    /// Time.time at which the retreat ends; 0 leaves EnRetirada false because Time.time is never
    /// negative.
    /// </summary>
    private static float _retiradaHasta;
    private static float _siguienteOrden;
    private static float _siguienteRevision;
    /// <summary>
    /// Last sweep result, reused on every call until the next quarter-second check.
    /// </summary>
    private static bool _cerca;

    public static float Nivel { get; private set; }
    public static bool EnRetirada => Time.time < _retiradaHasta;

    public static void Reiniciar()
    {
        Nivel = 0f;
        // Only the level and the retreat end; the throttle timers and the cached nearness keep
        // their values.
        _retiradaHasta = 0f;
    }

    public static void Tick(Enemy enemigo, TipoMonstruo tipo)
    {
        if (!Plugin.UsarPresencia.Value)
        {
            // Resetting on every call while disabled means that turning the option back on starts
            // from an empty level.
            Reiniciar();
            return;
        }

        // En retirada el tiempo se vacía y cada segundo se refresca la
        // orden de abandonar la sala.
        if (EnRetirada)
        {
            if (Time.time >= _siguienteOrden)
            {
                // Sets forceLeave again at most once per second instead of on every call.
                _siguienteOrden = Time.time + 1f;
                enemigo.EnemyParent.forceLeave = true;
            }
            // The drain rate is 1/PresenciaRetirada per second, so a full level empties over
            // exactly the retreat length; with 8 s it loses 0.125 per second.
            Nivel = Mathf.MoveTowards(Nivel, 0f,
                Time.deltaTime / Mathf.Max(1f, Plugin.PresenciaRetirada.Value));
            return;
        }

        // Barrido de cercanía cada cuarto de segundo.
        if (Time.time >= _siguienteRevision)
        {
            _siguienteRevision = Time.time + 0.25f;
            _cerca = HayHumanoCerca(enemigo);
        }

        // Max(1, …) keeps a zero or negative setting from dividing by zero. With 20, continuous
        // nearness fills the level in 20 s, and being away empties it in 10 s, since the drain
        // uses half the time.
        float segundos = Mathf.Max(1f, Plugin.PresenciaSegundos.Value);
        if (_cerca)
            Nivel = Mathf.MoveTowards(Nivel, 1f, Time.deltaTime / segundos);
        else
            Nivel = Mathf.MoveTowards(Nivel, 0f,
                Time.deltaTime / (segundos * 0.5f));

        // If the enemy can't be idled, Nivel stays at 1 while the player remains near, and the
        // attempt repeats on each call.
        if (Nivel >= 1f && PonerEnReposo(enemigo, tipo))
        {
            _retiradaHasta = Time.time + Mathf.Max(1f,
                Plugin.PresenciaRetirada.Value);
            // Zero makes the first call inside the retreat send the leave order immediately.
            _siguienteOrden = 0f;
            Plugin.Log.LogInfo("Presencia: demasiado tiempo junto a los " +
                               "jugadores, retirada forzada.");
        }
    }

    // Pasa el enemigo a Idle. Salvo el Animal y el Runner, solo se hace
    // desde estados tranquilos; el Runner se exceptúa en dos estados.
    // Si no se puede, la retirada se vuelve a intentar más tarde.
    private static bool PonerEnReposo(Enemy enemigo, TipoMonstruo tipo)
    {
        // Any type without a case falls through to return false, so it never starts a retreat.
        switch (tipo)
        {
            case TipoMonstruo.Animal:
                enemigo.GetComponent<EnemyAnimal>()
                    .UpdateState(EnemyAnimal.State.Idle);
                return true;
            case TipoMonstruo.Runner:
            {
                var r = enemigo.GetComponent<EnemyRunner>();
                var e = r.currentState;
                // The Runner is refused only in these two states; any other state is forced to
                // Idle.
                if (e == EnemyRunner.State.DisableAndWaitForPlayersToStare
                    || e == EnemyRunner.State.PlayerGrab)
                    return false;
                r.UpdateState(EnemyRunner.State.Idle);
                return true;
            }
            case TipoMonstruo.Tumbler:
            {
                var t = enemigo.GetComponent<EnemyTumbler>();
                var e = t.currentState;
                bool tranquilo = e == EnemyTumbler.State.Idle
                    || e == EnemyTumbler.State.Roam
                    || e == EnemyTumbler.State.Investigate;
                if (!tranquilo) return false;
                t.UpdateState(EnemyTumbler.State.Idle);
                return true;
            }
            case TipoMonstruo.Bowtie:
            {
                var b = enemigo.GetComponent<EnemyBowtie>();
                var e = b.currentState;
                bool tranquilo = e == EnemyBowtie.State.Idle
                    || e == EnemyBowtie.State.Roam
                    || e == EnemyBowtie.State.Investigate;
                if (!tranquilo) return false;
                b.UpdateState(EnemyBowtie.State.Idle);
                return true;
            }
            case TipoMonstruo.Hunter:
            {
                var h = enemigo.GetComponent<EnemyHunter>();
                var e = h.currentState;
                if (e != EnemyHunter.State.Idle
                    && e != EnemyHunter.State.Roam)
                    return false;
                h.UpdateState(EnemyHunter.State.Idle);
                return true;
            }
            case TipoMonstruo.Tick:
            {
                var t = enemigo.GetComponent<EnemyTick>();
                var e = t.currentState;
                if (e != EnemyTick.State.Idle
                    && e != EnemyTick.State.Roam)
                    return false;
                t.UpdateState(EnemyTick.State.Idle);
                return true;
            }
            case TipoMonstruo.Robe:
            {
                var r = enemigo.GetComponent<EnemyRobe>();
                var e = r.currentState;
                if (e != EnemyRobe.State.Idle
                    && e != EnemyRobe.State.Roam)
                    return false;
                r.UpdateState(EnemyRobe.State.Idle);
                return true;
            }
            case TipoMonstruo.SlowWalker:
            {
                var s = enemigo.GetComponent<EnemySlowWalker>();
                var e = s.currentState;
                if (e != EnemySlowWalker.State.Idle
                    && e != EnemySlowWalker.State.Roam)
                    return false;
                s.UpdateState(EnemySlowWalker.State.Idle);
                return true;
            }
            case TipoMonstruo.Beamer:
            {
                var b = enemigo.GetComponent<EnemyBeamer>();
                var e = b.currentState;
                bool tranquilo = e == EnemyBeamer.State.Idle
                    || e == EnemyBeamer.State.Roam
                    || e == EnemyBeamer.State.Investigate;
                if (!tranquilo) return false;
                b.UpdateState(EnemyBeamer.State.Idle);
                return true;
            }
        }
        return false;
    }

    // Cerca de un jugador: a metros, o en su misma sala aunque el
    // contacto no sea inmediato.
    internal static bool HayHumanoCerca(Enemy enemigo)
    {
        // Unity's bool conversion treats a missing or destroyed CenterTransform as false and falls
        // back to the root position.
        Vector3 centro = enemigo.CenterTransform
            ? enemigo.CenterTransform.position
            : enemigo.transform.position;
        float radio = Plugin.PresenciaRadio.Value;

        foreach (var avatar in GameDirector.instance.PlayerList)
        {
            // Destroyed or disabled avatars never count as near.
            if (!avatar || avatar.isDisabled) continue;
            // The radius is read as-is, so a zero or negative value disables the distance test and
            // leaves only the room check.
            if (Vector3.Distance(centro, avatar.transform.position) <= radio)
                return true;

            var room = avatar.RoomVolumeCheck;
            if (room == null) continue;
            foreach (var sala in room.CurrentRooms)
            {
                // A shared room counts as near at any distance; destroyed room entries are
                // skipped.
                if (sala && enemigo.EnemyParent.currentRooms.Contains(sala))
                    return true;
            }
        }
        return false;
    }
}
