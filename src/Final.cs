/*
 * Ends a match the monster has won. On the authority, VigilarDerrota waits until every human is
 * disabled and then changes level, and NivelPerdidoPatch announces the win when a level is lost.
 * Anunciar sends the pilot's actor and nickname through Mensajes. Mostrar only stores them and
 * arms a pending flag. Tick later waits for a freshly generated level before showing the win
 * banner for eight seconds, giving up if none appears within sixty.
 */
using HarmonyLib;
using Photon.Pun;
using UnityEngine;

namespace JugadorMonstruo
{
    /// <summary>
    /// El cierre de la partida cuando cae el equipo de humanos.
    ///
    /// El anuncio no sale enseguida sino que se aplaza hasta que el nuevo nivel está listo.
    /// </summary>
    internal static class Final
    {
        private const float Duracion = 8f;
        private const float EsperaMaxima = 60f;

        /// <summary>
        /// Time.time when everyone was first seen down, or -1 while the countdown is not running.
        /// </summary>
        private static float _todosMuertosDesde = -1f;

        private static bool _pendiente;
        /// <summary>
        /// Instance ID of the level generator at the moment of the win. A later level must have a
        /// different ID.
        /// </summary>
        private static int _nivelAlAnunciar;
        private static float _caducaEn;
        /// <summary>
        /// Unscaled time until which the banner shows. At 0 by default, so nothing is drawn until a
        /// window opens.
        /// </summary>
        private static float _hasta;
        private static bool _eraYo;

        /// <summary>
        /// La autoridad vigila si no queda ningún humano en pie y, pasados unos segundos, pasa a la arena.
        /// </summary>
        public static void VigilarDerrota()
        {
            if (!Mensajes.SoyAutoridad || !SemiFunc.IsMultiplayer() || !Autoridad.Activa)
            {
                return;
            }
            if (!SemiFunc.RunIsLevel() || RunManager.instance == null || RunManager.instance.restarting
                || RunManager.instance.allPlayersDeadCheckDisabled || GameDirector.instance == null
                || GameDirector.instance.currentState != GameDirector.gameState.Main || GameDirector.instance.PlayerList.Count == 0)
            {
                // Outside an active level the countdown is reset, so it always starts from zero.
                _todosMuertosDesde = -1f;
                return;
            }
            foreach (PlayerAvatar jugador in GameDirector.instance.PlayerList)
            {
                if (jugador && !jugador.isDisabled)
                {
                    _todosMuertosDesde = -1f;
                    return;
                }
            }
            // Con la cámara de espectador activa no se pasa a la arena por su cuenta.
            if (SpectateCamera.instance)
            {
                _todosMuertosDesde = -1f;
                return;
            }
            if (_todosMuertosDesde < 0f)
            {
                // The first frame with no one standing starts the timer. Any standing player on a
                // later frame resets it.
                _todosMuertosDesde = Time.time;
            }
            // Cinco segundos antes de cambiar de nivel.
            if (Time.time - _todosMuertosDesde >= 5f)
            {
                _todosMuertosDesde = -1f;
                Plugin.Log.LogInfo("Final: no queda ningún humano vivo y el anfitrión es el monstruo; se pasa a la arena.");
                RunManager.instance.ChangeLevel(false, true);
            }
        }

        /// <summary>El remate lo anuncia la autoridad: ella es la que sabe que no queda nadie en pie.</summary>
        public static void Anunciar()
        {
            // In single player the actor stays 0 and the name stays empty.
            string nombre = "";
            int actor = 0;
            if (SemiFunc.IsMultiplayer() && PhotonNetwork.CurrentRoom != null)
            {
                actor = Autoridad.PilotoActor;
                Photon.Realtime.Player jugador = PhotonNetwork.CurrentRoom.GetPlayer(actor, false);
                nombre = jugador != null ? jugador.NickName : "";
            }
            Plugin.Log.LogInfo($"Final: el equipo ha caído, gana el monstruo ('{nombre}').");
            Mensajes.EnviarVictoria(actor, nombre);
        }

        public static void Mostrar(int actorDelMonstruo, string nombre)
        {
            _nombre = nombre ?? "";
            // True in single player, or when the local actor is the monster's.
            _eraYo = !SemiFunc.IsMultiplayer() || (PhotonNetwork.LocalPlayer != null && PhotonNetwork.LocalPlayer.ActorNumber == actorDelMonstruo);
            _pendiente = true;
            _nivelAlAnunciar = LevelGenerator.Instance ? LevelGenerator.Instance.GetInstanceID() : 0;
            // Unscaled time, so a changed time scale does not stretch the sixty-second wait.
            _caducaEn = Time.unscaledTime + EsperaMaxima;
        }

        /// <summary>
        /// El anuncio sale con el nivel nuevo, ya generado y en juego.
        /// </summary>
        private static bool SiguienteNivelListo()
        {
            LevelGenerator nivel = LevelGenerator.Instance;
            // Ready means a different generator instance that has finished generating, with the
            // game in its main state.
            return nivel && nivel.GetInstanceID() != _nivelAlAnunciar && nivel.Generated
                && GameDirector.instance && GameDirector.instance.currentState == GameDirector.gameState.Main;
        }

        public static void Tick()
        {
            if (_pendiente)
            {
                if (SiguienteNivelListo())
                {
                    _pendiente = false;
                    _hasta = Time.unscaledTime + Duracion;
                }
                else if (Time.unscaledTime >= _caducaEn)
                {
                    // Without a new level in time, the announcement is dropped.
                    _pendiente = false;
                }
            }
            if (Time.unscaledTime >= _hasta)
            {
                return;
            }
            // The monster's own player sees a win message. Everyone else sees who the monster was,
            // or the quota line when no name arrived.
            string titular = _eraYo ? Idioma.T("HAS GANADO", "YOU WIN") : Idioma.T("EL MONSTRUO GANA", "THE MONSTER WINS");
            string quien;
            if (_eraYo)
            {
                quien = Idioma.T("Nadie cumplió la cuota", "Nobody met the quota");
            }
            else if (_nombre.Length > 0)
            {
                quien = _nombre + Idioma.T(" era el monstruo", " was the monster");
            }
            else
            {
                quien = Idioma.T("Nadie cumplió la cuota", "Nobody met the quota");
            }
            // Called on every frame of the window. noparse keeps rich-text tags in a nickname from
            // being interpreted by TextMeshPro.
            Aviso.Mostrar(titular + "\n<size=40%><color=#FFFFFF><noparse>" + quien + "</noparse></color></size>", 120f, Color.red);
        }
        private static string _nombre = "";
    }

    /// <summary>
    /// Cuando el equipo pierde el nivel, la autoridad anuncia la victoria del monstruo y reinicia la rotación.
    /// </summary>
    [HarmonyPatch(typeof(RunManager), "ChangeLevel")]
    internal static class NivelPerdidoPatch
    {
        /// <summary>
        /// Runs before RunManager.ChangeLevel and only acts for a failed level on the authority.
        /// The rotation is reset even when no win is announced.
        /// </summary>
        private static void Prefix(bool _levelFailed)
        {
            if (_levelFailed && Mensajes.SoyAutoridad)
            {
                if (Autoridad.Activa && SemiFunc.RunIsLevel())
                {
                    Final.Anunciar();
                }
                Rotacion.Reiniciar("el equipo perdió el nivel");
            }
        }
    }
}
