/*
 * Hides the local player's human body while they pilot the monster and brings it back afterwards,
 * with the static _oculto flag holding which state applies. Only after Ocultar sets the flag does
 * Tick keep re-applying the movement and input locks and hiding the health, energy, inventory and
 * aim UI. Restaurar or Olvidar clears the flag.
 */
using UnityEngine;

namespace JugadorMonstruo
{
    /// <summary>
    /// Hace invisible al humano mientras pilota al monstruo.
    /// </summary>
    internal static class CuerpoJugador
    {
        private static bool _oculto;

        public static void Ocultar()
        {
            PlayerAvatar yo = PlayerAvatar.instance;
            if (_oculto || yo == null || !PlayerController.instance)
            {
                return;
            }
            // Drops anything being grabbed before the avatar is deactivated.
            yo.physGrabber.ReleaseObject(-1, 0.1f);
            yo.SetDisabled();
            yo.playerAvatarVisuals.gameObject.SetActive(false);
            yo.gameObject.SetActive(false);
            PlayerController.instance.col.enabled = false;
            _oculto = true;
            RedMonstruo.Anunciar(true);
        }

        public static void Tick()
        {
            if (!_oculto)
            {
                return;
            }
            // Both locks get short durations and are renewed on every Tick for as long as the body
            // is hidden.
            PlayerController.instance.Kinematic(0.2f);
            PlayerController.instance.InputDisable(0.1f);
            SemiFunc.UIHideHealth();
            SemiFunc.UIHideOvercharge();
            SemiFunc.UIHideEnergy();
            SemiFunc.UIHideInventory();
            SemiFunc.UIHideAim();
        }

        public static void Restaurar()
        {
            PlayerAvatar yo = PlayerAvatar.instance;
            if (!_oculto || yo == null)
            {
                // If the avatar is gone but the body was hidden, the end is still announced and
                // the flag cleared, with nothing left to restore.
                if (_oculto)
                {
                    RedMonstruo.Anunciar(false);
                }
                _oculto = false;
                return;
            }
            yo.isDisabled = false;
            yo.gameObject.SetActive(true);
            yo.playerAvatarVisuals.gameObject.SetActive(true);
            if (PlayerController.instance)
            {
                PlayerController.instance.col.enabled = true;
            }
            _oculto = false;
            RedMonstruo.Anunciar(false);
        }

        public static void Olvidar()
        {
            // Clears the flag without touching the avatar or announcing anything.
            _oculto = false;
        }
    }
}
