using Photon.Pun;

namespace JugadorMonstruo;

/// <summary>
/// Qué pasa cuando se acaba la partida.
///
/// Si el equipo muere y el monstruo es el anfitrión, aquí se detecta y se pasa a la arena, con el mensaje grande con el nombre del monstruo.
/// </summary>
internal static class Final
{
    /// <summary>Lo que dura en pantalla lo del monstruo ganador.</summary>
    private const float Duracion = 8f;

    /// <summary>
    /// Si el nivel nuevo no llega en este plazo, el anuncio se cae solo.
    ///
    /// Con un generador de niveles a Generated falso el nivel nuevo no se daría nunca por listo y el mensaje quedaría colgado para toda la sesión.
    /// </summary>
    private const float EsperaMaxima = 60f;

    static bool _pendiente;

    /// <summary>El nivel que hay al anunciar; cambia cuando empieza el siguiente.</summary>
    static int _nivelAlAnunciar;

    static float _caducaEn;
    static float _hasta;

    static string _nombre = "";
    static bool _eraYo;

    /// <summary>
    /// -1 means no countdown is running. Any frame with a live player, a spectate camera or a
    /// failed check resets it, so the level changes only after five unbroken seconds.
    /// </summary>
    static float _todosMuertosDesde = -1f;

    /// <summary>
    /// Si no queda ningún humano vivo durante cinco segundos y el anfitrión es el monstruo, se pasa a la arena.
    /// </summary>
    public static void VigilarDerrota()
    {
        if (!Mensajes.SoyAutoridad || !SemiFunc.IsMultiplayer() || !Autoridad.Activa
            || !SemiFunc.RunIsLevel() || !RunManager.instance)
        {
            _todosMuertosDesde = -1f;
            return;
        }

        if (RunManager.instance.restarting || RunManager.instance.allPlayersDeadCheckDisabled
            || !GameDirector.instance || GameDirector.instance.currentState != GameDirector.gameState.Main
            || GameDirector.instance.PlayerList.Count == 0)
        {
            _todosMuertosDesde = -1f;
            return;
        }

        foreach (PlayerAvatar avatar in GameDirector.instance.PlayerList)
        {
            if (avatar && !avatar.isDisabled)
            {
                _todosMuertosDesde = -1f;
                return;
            }
        }

        if (SpectateCamera.instance)
        {
            _todosMuertosDesde = -1f;
            return;
        }

        if (_todosMuertosDesde < 0f)
        {
            _todosMuertosDesde = UnityEngine.Time.time;
        }

        if (UnityEngine.Time.time - _todosMuertosDesde < 5f)
        {
            return;
        }

        _todosMuertosDesde = -1f;
        Plugin.Log.LogInfo("Final: no queda ningún humano vivo y el anfitrión es el monstruo; se pasa a la arena.");
        RunManager.instance.ChangeLevel(false, true, RunManager.ChangeLevelType.Normal);
    }

    /// <summary>
    /// Quién ha ganado, decidido ANTES de salir a la arena y mandado
    /// a todos con un mensaje suelto.
    /// </summary>
    public static void Anunciar()
    {
        string nombre = "";
        int actor = 0;

        // Outside a room, actor 0 and an empty name are sent, which shows the quota line.
        if (SemiFunc.IsMultiplayer() && PhotonNetwork.CurrentRoom != null)
        {
            actor = Autoridad.PilotoActor;
            Photon.Realtime.Player cuenta = PhotonNetwork.CurrentRoom.GetPlayer(actor);
            // An actor not in the room leaves the name empty.
            nombre = cuenta != null ? cuenta.NickName : "";
        }

        Plugin.Log.LogInfo($"Final: el equipo ha caído, gana el monstruo ('{nombre}').");
        Mensajes.EnviarVictoria(actor, nombre);
    }

    /// <summary>Deja el mensaje pendiente hasta que empiece el nivel siguiente.</summary>
    public static void Mostrar(int actorDelMonstruo, string nombre)
    {
        _nombre = nombre ?? "";

        // In single player the local player always counts as the monster.
        _eraYo = !SemiFunc.IsMultiplayer()
                 || (PhotonNetwork.LocalPlayer != null
                     && PhotonNetwork.LocalPlayer.ActorNumber == actorDelMonstruo);

        _pendiente = true;

        // This is the current generator's id, or 0 when there is none. SiguienteNivelListo needs a
        // different one.
        _nivelAlAnunciar = LevelGenerator.Instance ? LevelGenerator.Instance.GetInstanceID() : 0;
        // unscaledTime is used, so a time scale of zero stops neither the deadline nor the
        // display.
        _caducaEn = UnityEngine.Time.unscaledTime + EsperaMaxima;
    }

    /// <summary>
    /// Que haya un generador nuevo no basta: tiene que estar generado y la partida en marcha.
    /// </summary>
    static bool SiguienteNivelListo()
    {
        LevelGenerator generador = LevelGenerator.Instance;

        return generador
               && generador.GetInstanceID() != _nivelAlAnunciar
               && generador.Generated
               && GameDirector.instance
               && GameDirector.instance.currentState == GameDirector.gameState.Main;
    }

    public static void Tick()
    {
        // El texto espera a estar en el nivel nuevo.
        if (_pendiente)
        {
            if (SiguienteNivelListo())
            {
                _pendiente = false;
                // The 8 s display starts only once the next level is ready. On timeout _hasta
                // keeps its old value and nothing shows.
                _hasta = UnityEngine.Time.unscaledTime + Duracion;
            }
            else if (UnityEngine.Time.unscaledTime >= _caducaEn)
            {
                _pendiente = false;
            }
        }

        // _hasta starts at 0, so nothing shows until a level has been ready.
        if (UnityEngine.Time.unscaledTime >= _hasta)
        {
            return;
        }

        string quien = _eraYo
            ? Idioma.T("HAS GANADO", "YOU WIN")
            : Idioma.T("EL MONSTRUO GANA", "THE MONSTER WINS");

        string como;

        if (_eraYo)
        {
            como = Idioma.T("Nadie cumplió la cuota", "Nobody met the quota");
        }
        else if (_nombre.Length > 0)
        {
            como = _nombre + Idioma.T(" era el monstruo", " was the monster");
        }
        else
        {
            como = Idioma.T("Nadie cumplió la cuota", "Nobody met the quota");
        }

        // noparse keeps tags inside a nickname from being read as rich text.
        Aviso.Mostrar(
            $"{quien}\n<size=40%><color=#FFFFFF><noparse>{como}</noparse></color></size>",
            120f,
            UnityEngine.Color.red);
    }
}
