using HarmonyLib;
using UnityEngine;

namespace JugadorMonstruo
{
    /// <summary>
    /// Regla de la casa: el camión protege al jugador del daño del monstruo, pero quien se queda
    /// en él demasiado tiempo mientras hay monstruo en el nivel pierde esa protección.
    /// </summary>
    internal static class Camion
    {
        static float _acampado;
        static int _avatar;
        static bool _avisado;

        /// <summary>
        /// Si ahora estamos dentro del camión y aún dentro de la gracia: el daño del monstruo no
        /// cuenta.
        /// </summary>
        public static bool Protegido
        {
            get
            {
                var avatar = PlayerAvatar.instance;
                // Does not check isDisabled, unlike Tick.
                return Plugin.ReglaCamion.Value && avatar
                    && avatar.RoomVolumeCheck && avatar.RoomVolumeCheck.inTruck
                    && _acampado < Plugin.CamionSegundos.Value;
            }
        }

        public static void Tick()
        {
            var avatar = PlayerAvatar.instance;
            if (!avatar || !SemiFunc.RunIsLevel()) { _acampado = 0f; return; }
            // A different avatar instance starts with a clean count and warning.
            if (avatar.GetInstanceID() != _avatar) { _avatar = avatar.GetInstanceID(); _acampado = 0f; _avisado = false; }

            var dentro = !avatar.isDisabled && avatar.RoomVolumeCheck && avatar.RoomVolumeCheck.inTruck;
            // Grows only while a monster is in the level; otherwise drains twice as fast, so 20 s
            // camped clears in 10 s.
            if (dentro && RedMonstruo.MonstruoEnElNivel() != null) _acampado += Time.deltaTime;
            else _acampado = Mathf.Max(0f, _acampado - Time.deltaTime * 2f);

            var gracia = Plugin.CamionSegundos.Value;
            if (Plugin.ReglaCamion.Value && dentro && _acampado >= gracia && !_avisado)
            {
                _avisado = true;
                SemiFunc.UIFocusText(Idioma.T("El camión ya no te protege", "The truck no longer protects you"), Color.red, Color.white, 4f);
            }
            // Re-arms below half the grace, e.g. under 15 s for a 30 s grace, so the warning
            // doesn't repeat at the boundary.
            if (_acampado < gracia * 0.5f) _avisado = false;
        }
    }
}
