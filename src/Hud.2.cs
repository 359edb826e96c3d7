namespace JugadorMonstruo;

/// <summary>
/// La barra de furia, la de presencia y la vida del monstruo que se conduce.
/// </summary>
internal static class Hud
{
    static UnityEngine.GameObject _raiz;
    static UnityEngine.RectTransform _relleno;
    static UnityEngine.UI.Image _rellenoImagen;
    static TMPro.TextMeshProUGUI _vida;
    static UnityEngine.RectTransform _presencia;
    static UnityEngine.UI.Image _presenciaImagen;

    private static readonly UnityEngine.Color ColorPresencia
        = new UnityEngine.Color(0.9f, 0.7f, 0.15f);

    private static readonly UnityEngine.Color ColorPresenciaAlta
        = new UnityEngine.Color(1f, 0.35f, 0.1f);

    private static readonly UnityEngine.Color ColorFuria
        = new UnityEngine.Color(0.85f, 0.1f, 0.1f);

    private static readonly UnityEngine.Color ColorRecargando
        = new UnityEngine.Color(0.55f, 0.35f, 0.1f);

    private static readonly UnityEngine.Color ColorAgotado
        = new UnityEngine.Color(0.35f, 0.35f, 0.35f);

    public static void Tick()
    {
        Enemy piloto = Piloto.Enemigo;
        // Checks both a null reference and a destroyed Unity object.
        bool mostrar = piloto != null && piloto && piloto.EnemyParent.Spawned;

        // The HUD is hidden, not destroyed, so Crear does not rebuild it.
        if (!mostrar)
        {
            if (_raiz != null && _raiz.activeSelf)
            {
                _raiz.SetActive(false);
            }

            return;
        }

        Crear();

        if (!_raiz.activeSelf)
        {
            _raiz.SetActive(true);
        }

        EstadoMonstruo estado = Piloto.Estado;

        // Width is anchorMax.x, so a fury of 0.4 fills 40% of the inner bar. Presence is clamped
        // to 0..1, while fury is used as is.
        _relleno.anchorMax = new UnityEngine.Vector2(estado.Furia, 1f);
        // Grey while exhausted wins, then red only at a full bar, and brown while refilling.
        _rellenoImagen.color = estado.Agotado
            ? ColorAgotado
            : (estado.Furia >= 1f ? ColorFuria : ColorRecargando);

        _presencia.anchorMax = new UnityEngine.Vector2(
            UnityEngine.Mathf.Clamp01(estado.Presencia), 1f);

        // At 0.75 presence or in retreat the bar turns orange. The retreat warning takes
        // precedence over MOVE ON.
        bool urge = estado.Presencia >= 0.75f || estado.Retirada;
        _presenciaImagen.color = urge ? ColorPresenciaAlta : ColorPresencia;

        string aviso = estado.Retirada
            ? "   <color=#FF6030>" + Idioma.T("RETIRADA", "RETREAT") + "</color>"
            : (urge ? "   <color=#FF6030>" + Idioma.T("¡MUÉVETE!", "MOVE ON!") + "</color>" : "");

        // With VidaMaxima at 0 or less, the text keeps whatever it showed last, warning included.
        if (estado.VidaMaxima > 0)
        {
            _vida.text = string.Format(
                "{0} {1} / {2}{3}",
                Idioma.T("VIDA", "HP"),
                estado.Vida,
                estado.VidaMaxima,
                aviso);
        }

        // La fuente de los mensajes grandes del juego.
        if (BigMessageUI.instance && BigMessageUI.instance.Text && _vida.font != BigMessageUI.instance.Text.font)
        {
            // The font is copied only when it differs, and again if the game's font changes.
            _vida.font = BigMessageUI.instance.Text.font;
        }
    }

    static void Crear()
    {
        // Built once and kept across scene loads.
        if (_raiz != null)
        {
            return;
        }

        _raiz = new UnityEngine.GameObject("PlayerMonster HUD");
        UnityEngine.Object.DontDestroyOnLoad(_raiz);
        _raiz.hideFlags = UnityEngine.HideFlags.HideAndDontSave
                         | UnityEngine.HideFlags.DontSaveInEditor
                         | UnityEngine.HideFlags.DontSaveInBuild;

        UnityEngine.Canvas canvas = _raiz.AddComponent<UnityEngine.Canvas>();
        canvas.renderMode = UnityEngine.RenderMode.ScreenSpaceOverlay;
        // A high sorting order puts this canvas above overlays with a lower one.
        canvas.sortingOrder = 29990;

        UnityEngine.UI.CanvasScaler escala = _raiz.AddComponent<UnityEngine.UI.CanvasScaler>();
        escala.uiScaleMode = UnityEngine.UI.CanvasScaler.ScaleMode.ScaleWithScreenSize;
        // Scaled against 1920x1080, weighing width and height equally.
        escala.referenceResolution = new UnityEngine.Vector2(1920f, 1080f);
        escala.matchWidthOrHeight = 0.5f;

        UnityEngine.RectTransform fondo = Rectangulo(
            "Fondo",
            _raiz.transform,
            new UnityEngine.Color(0f, 0f, 0f, 0.6f));

        // All three pieces hang from the bottom centre: presence spans 46 to 56, fury 60 to 78,
        // and the text starts at 84.
        fondo.anchorMin = fondo.anchorMax = new UnityEngine.Vector2(0.5f, 0f);
        fondo.pivot = new UnityEngine.Vector2(0.5f, 0f);
        fondo.anchoredPosition = new UnityEngine.Vector2(0f, 60f);
        fondo.sizeDelta = new UnityEngine.Vector2(420f, 18f);

        _relleno = Rectangulo("Relleno", fondo, ColorFuria);
        _relleno.anchorMin = UnityEngine.Vector2.zero;
        _relleno.anchorMax = UnityEngine.Vector2.one;
        // A 2-unit inset leaves a dark border around the fill.
        _relleno.offsetMin = new UnityEngine.Vector2(2f, 2f);
        _relleno.offsetMax = new UnityEngine.Vector2(-2f, -2f);
        _rellenoImagen = _relleno.GetComponent<UnityEngine.UI.Image>();

        // La barra de presencia, debajo de la de furia.
        UnityEngine.RectTransform fondoP = Rectangulo(
            "Fondo presencia",
            _raiz.transform,
            new UnityEngine.Color(0f, 0f, 0f, 0.6f));

        fondoP.anchorMin = fondoP.anchorMax = new UnityEngine.Vector2(0.5f, 0f);
        fondoP.pivot = new UnityEngine.Vector2(0.5f, 0f);
        fondoP.anchoredPosition = new UnityEngine.Vector2(0f, 46f);
        fondoP.sizeDelta = new UnityEngine.Vector2(420f, 10f);

        _presencia = Rectangulo("Presencia", fondoP, ColorPresencia);
        _presencia.anchorMin = UnityEngine.Vector2.zero;
        // Presence starts with zero width until the first Tick.
        _presencia.anchorMax = new UnityEngine.Vector2(0f, 1f);
        _presencia.offsetMin = new UnityEngine.Vector2(2f, 2f);
        _presencia.offsetMax = new UnityEngine.Vector2(-2f, -2f);
        _presenciaImagen = _presencia.GetComponent<UnityEngine.UI.Image>();

        UnityEngine.GameObject textoVida = new UnityEngine.GameObject("Vida");
        textoVida.transform.SetParent(_raiz.transform, false);
        _vida = textoVida.AddComponent<TMPro.TextMeshProUGUI>();
        _vida.alignment = TMPro.TextAlignmentOptions.Center;
        _vida.fontSize = 30f;
        _vida.color = UnityEngine.Color.white;
        _vida.raycastTarget = false;
        _vida.richText = true;
        _vida.textWrappingMode = TMPro.TextWrappingModes.NoWrap;

        UnityEngine.RectTransform r = _vida.rectTransform;
        r.anchorMin = r.anchorMax = new UnityEngine.Vector2(0.5f, 0f);
        r.pivot = new UnityEngine.Vector2(0.5f, 0f);
        r.anchoredPosition = new UnityEngine.Vector2(0f, 84f);
        r.sizeDelta = new UnityEngine.Vector2(600f, 40f);
    }

    static UnityEngine.RectTransform Rectangulo(
        string nombre,
        UnityEngine.Transform padre,
        UnityEngine.Color color)
    {
        UnityEngine.GameObject go = new UnityEngine.GameObject(nombre);
        go.transform.SetParent(padre, false);

        UnityEngine.UI.Image imagen = go.AddComponent<UnityEngine.UI.Image>();
        imagen.color = color;
        // Not a raycast target, so it never catches clicks.
        imagen.raycastTarget = false;

        return imagen.rectTransform;
    }
}
