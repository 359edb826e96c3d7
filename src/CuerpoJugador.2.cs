namespace JugadorMonstruo;

/// <summary>
/// Oculta el cuerpo del jugador mientras conduce el monstruo. Hay que tirar
/// también el objeto que el jugador lleve.
/// </summary>
internal static class CuerpoJugador
{
    static bool _oculto;

    public static void Ocultar()
    {
        PlayerAvatar propio = PlayerAvatar.instance;
        if (_oculto || propio == null || !PlayerController.instance)
        {
            return;
        }

        // Whatever is held is released before the avatar is disabled.
        propio.physGrabber.ReleaseObject(-1, 0.1f);

        propio.SetDisabled();

        propio.playerAvatarVisuals.gameObject.SetActive(false);
        propio.gameObject.SetActive(false);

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

        // The kinematic state and input lock are renewed every frame with short timeouts, so they
        // lapse by themselves once Restaurar stops this.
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
        PlayerAvatar propio = PlayerAvatar.instance;

        // With no avatar left, only the flag is cleared. It still announces false if the body was
        // hidden.
        if (!_oculto || propio == null)
        {
            if (_oculto)
            {
                RedMonstruo.Anunciar(false);
            }

            _oculto = false;
            return;
        }

        propio.isDisabled = false;

        propio.gameObject.SetActive(true);
        propio.playerAvatarVisuals.gameObject.SetActive(true);

        if (PlayerController.instance)
        {
            PlayerController.instance.col.enabled = true;
        }

        _oculto = false;
        RedMonstruo.Anunciar(false);
    }

    /// <summary>
    /// Clears the flag without showing the body or announcing anything.
    /// </summary>
    public static void Olvidar()
    {
        _oculto = false;
    }
}
