using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace JugadorMonstruo
{
    /// <summary>
    /// Los dos pequeños arbitrios de la partida: cuándo hay monstruo en el nivel y quién lleva
    /// la criatura.
    /// </summary>
    internal static class ModoJuego
    {
        private static int _nivelProcesado;
        private static int _nivelDecidido;
        private static bool _hayMonstruo;

        /// <summary>
        /// ¿Toca jugador-monstruo en este nivel? Solo lo decide la autoridad, y una sola vez
        /// por nivel: la consultan varios sitios y cada consulta debe dar la misma respuesta.
        /// </summary>
        public static bool HayMonstruoEnEsteNivel()
        {
            LevelGenerator nivel = LevelGenerator.Instance;
            // Clients and automatic-off always get false. Only the authority rolls.
            if (!Plugin.ModoAutomatico.Value || nivel == null || !Mensajes.SoyAutoridad) return false;
            int id = nivel.GetInstanceID();
            // The roll is keyed on the LevelGenerator instance, so a new level instance gets a new
            // roll.
            if (id != _nivelDecidido)
            {
                _nivelDecidido = id;
                // Probabilidad is a percentage. For example, 30 gives a monster on about 30% of
                // levels.
                _hayMonstruo = UnityEngine.Random.Range(0f, 100f) < Plugin.Probabilidad.Value;
                Plugin.Log.LogInfo(_hayMonstruo ? "Modo: en este nivel hay jugador-monstruo." : "Modo: en este nivel no hay jugador-monstruo (probabilidad).");
            }
            return _hayMonstruo;
        }

        /// <summary>
        /// El piloto de la tecla: el jugador local, o, si se ha forzado el primer cliente, el de
        /// menor número de jugador entre los demás.
        /// </summary>
        public static int PilotoDeLaTecla()
        {
            // 0 means no pilot in single player.
            if (!SemiFunc.IsMultiplayer() || PhotonNetwork.LocalPlayer == null) return 0;
            // The forced first client is the lowest actor number among the other players. The
            // local player is never chosen here.
            if (Plugin.PilotoForzado.Value == ForzarPiloto.FirstClient && PhotonNetwork.PlayerListOthers.Length > 0)
            {
                int menor = int.MaxValue;
                foreach (Player j in PhotonNetwork.PlayerListOthers)
                    menor = Mathf.Min(menor, j.ActorNumber);
                return menor;
            }
            return PhotonNetwork.LocalPlayer.ActorNumber;
        }

        /// <summary>Cada fotograma del nivel: decide si toca monstruo y con quién.</summary>
        public static void Tick()
        {
            if (!Plugin.ModoAutomatico.Value || !Mensajes.SoyAutoridad) return;
            LevelGenerator nivel = LevelGenerator.Instance;
            if (nivel == null || !nivel.Generated || !SemiFunc.RunIsLevel()) return;
            if (PlayerAvatar.instance == null || GameDirector.instance == null
                || GameDirector.instance.currentState != GameDirector.gameState.Main) return;

            int id = nivel.GetInstanceID();
            // This uses a separate level marker from the roll, so the transformation starts only
            // once per level even though the roll can be asked for many times.
            if (id != _nivelProcesado)
            {
                _nivelProcesado = id;
                if (HayMonstruoEnEsteNivel())
                    Autoridad.EmpezarTransformacion(Rotacion.PilotoParaEsteNivel(),
                        Mathf.Max(1f, Plugin.RetrasoTransformacion.Value));
            }
        }
    }
}
