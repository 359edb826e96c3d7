/*
 * Draws the piloted monster's HUD on its own overlay canvas, which persists across scenes. Tick
 * hides the canvas whenever no piloted enemy has spawned. Otherwise it builds the canvas on first
 * use through Crear and updates it from Piloto.Estado. The rage bar's width follows Furia, and the
 * presence bar's width follows Presencia. The HP line also carries a colored prompt that depends
 * on the monster type.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JugadorMonstruo
{
    /// <summary>
    /// La barra de furia y la de presencia, para el que hace de monstruo.
    /// Un lienzo propio por encima del juego.
    /// </summary>
    internal static class Hud
    {
        private static readonly Color ColorPresencia = new(0.9f, 0.7f, 0.15f);
        private static readonly Color ColorPresenciaAlta = new(1f, 0.35f, 0.1f);
        private static readonly Color ColorFuria = new(0.85f, 0.1f, 0.1f);
        private static readonly Color ColorRecargando = new(0.55f, 0.35f, 0.1f);
        private static readonly Color ColorAgotado = new(0.35f, 0.35f, 0.35f);

        /// <summary>La de la Elsa es otra escala (la ira) y su llenada dispara la transformación: otro color.</summary>
        private static readonly Color ColorIra = new(0.75f, 0.1f, 0.45f);
        private static readonly Color ColorIraLlena = new(1f, 0.15f, 0.15f);

        private static GameObject _raiz;
        private static RectTransform _relleno;
        private static Image _rellenoImagen;
        private static TextMeshProUGUI _vida;
        private static RectTransform _presencia;
        private static Image _presenciaImagen;

        public static void Tick()
        {
            Enemy propio = Piloto.Enemigo;
            if (propio == null || !propio || !propio.EnemyParent.Spawned)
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
            // The fill's right anchor is the rage level, so 0.5 covers half the bar.
            _relleno.anchorMax = new Vector2(estado.Furia, 1f);
            // Grey while exhausted, red when full, brown while recharging.
            _rellenoImagen.color = estado.Agotado ? ColorAgotado : (estado.Furia >= 1f ? ColorFuria : ColorRecargando);
            _presencia.anchorMax = new Vector2(Mathf.Clamp01(estado.Presencia), 1f);

            string aviso;
            if (estado.Tipo == TipoMonstruo.Elsa)
            {
                // For Elsa the presence bar shows her anger. A full bar switches to the transform
                // prompt.
                bool transformando = estado.Presencia >= 1f;
                _presenciaImagen.color = transformando ? ColorIraLlena : ColorIra;
                aviso = transformando ? "   <color=#FF3030>" + Idioma.T("¡TRANSFÓRMATE!", "TRANSFORM!") + "</color>"
                    : "   <color=#C040A0>" + Idioma.T("IRA: LADRA CERCA", "ANGER: BARK NEARBY") + "</color>";
            }
            else
            {
                // For other types, presence at 75% or more, or a retreat, turns the bar orange and
                // adds a prompt.
                bool sobrepasada = estado.Presencia >= 0.75f || estado.Retirada;
                _presenciaImagen.color = sobrepasada ? ColorPresenciaAlta : ColorPresencia;
                aviso = estado.Retirada ? "   <color=#FF6030>" + Idioma.T("RETIRADA", "RETREAT") + "</color>"
                    : (sobrepasada ? "   <color=#FF6030>" + Idioma.T("¡MUÉVETE!", "MOVE ON!") + "</color>" : "");
            }

            // When there is no maximum HP, the text keeps whatever it last showed.
            if (estado.VidaMaxima > 0)
            {
                _vida.text = $"{Idioma.T("VIDA", "HP")} {estado.Vida} / {estado.VidaMaxima}{aviso}";
            }

            // La misma fuente que los letreros del juego.
            if (BigMessageUI.instance && BigMessageUI.instance.Text && _vida.font != BigMessageUI.instance.Text.font)
            {
                _vida.font = BigMessageUI.instance.Text.font;
            }
        }

        private static void Crear()
        {
            // Built once. Later calls reuse the same objects.
            if (_raiz != null)
            {
                return;
            }
            _raiz = new GameObject("PlayerMonster HUD");
            UnityEngine.Object.DontDestroyOnLoad(_raiz);
            _raiz.hideFlags = HideFlags.HideAndDontSave;
            Canvas canvas = _raiz.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // A very high sort order draws the canvas above the game's own canvases with lower
            // orders.
            canvas.sortingOrder = 29990;
            CanvasScaler escalado = _raiz.AddComponent<CanvasScaler>();
            escalado.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            escalado.referenceResolution = new Vector2(1920f, 1080f);
            // Scales from a 1920x1080 reference, weighing width and height equally.
            escalado.matchWidthOrHeight = 0.5f;

            // Bottom center, from the screen edge up: presence bar at 46 to 56, rage bar at 60 to
            // 78, HP text from 84.
            RectTransform fondo = Rectangulo("Fondo", _raiz.transform, new Color(0f, 0f, 0f, 0.6f));
            fondo.anchorMin = fondo.anchorMax = new Vector2(0.5f, 0f);
            fondo.pivot = new Vector2(0.5f, 0f);
            fondo.anchoredPosition = new Vector2(0f, 60f);
            fondo.sizeDelta = new Vector2(420f, 18f);
            _relleno = Rectangulo("Relleno", fondo, ColorFuria);
            _relleno.anchorMin = Vector2.zero;
            _relleno.anchorMax = Vector2.one;
            _relleno.offsetMin = new Vector2(2f, 2f);
            // Insets of 2 units keep a dark border around the fill, even when the bar is full.
            _relleno.offsetMax = new Vector2(-2f, -2f);
            _rellenoImagen = _relleno.GetComponent<Image>();

            RectTransform fondoPresencia = Rectangulo("Fondo presencia", _raiz.transform, new Color(0f, 0f, 0f, 0.6f));
            fondoPresencia.anchorMin = fondoPresencia.anchorMax = new Vector2(0.5f, 0f);
            fondoPresencia.pivot = new Vector2(0.5f, 0f);
            fondoPresencia.anchoredPosition = new Vector2(0f, 46f);
            fondoPresencia.sizeDelta = new Vector2(420f, 10f);
            _presencia = Rectangulo("Presencia", fondoPresencia, ColorPresencia);
            _presencia.anchorMin = Vector2.zero;
            // Starts at zero width until Tick sets the presence level.
            _presencia.anchorMax = new Vector2(0f, 1f);
            _presencia.offsetMin = new Vector2(2f, 2f);
            _presencia.offsetMax = new Vector2(-2f, -2f);
            _presenciaImagen = _presencia.GetComponent<Image>();

            GameObject textoVida = new("Vida");
            textoVida.transform.SetParent(_raiz.transform, false);
            _vida = textoVida.AddComponent<TextMeshProUGUI>();
            _vida.alignment = TextAlignmentOptions.Center;
            _vida.fontSize = 30f;
            _vida.color = Color.white;
            _vida.raycastTarget = false;
            _vida.richText = true;
            // No wrapping, so a long prompt stays on one line.
            _vida.textWrappingMode = TextWrappingModes.NoWrap;
            RectTransform rectTexto = _vida.rectTransform;
            rectTexto.anchorMin = rectTexto.anchorMax = new Vector2(0.5f, 0f);
            rectTexto.pivot = new Vector2(0.5f, 0f);
            rectTexto.anchoredPosition = new Vector2(0f, 84f);
            rectTexto.sizeDelta = new Vector2(600f, 40f);
        }

        private static RectTransform Rectangulo(string nombre, Transform padre, Color color)
        {
            GameObject objeto = new(nombre);
            objeto.transform.SetParent(padre, false);
            Image imagen = objeto.AddComponent<Image>();
            imagen.color = color;
            // Not a raycast target, so the HUD never blocks pointer input.
            imagen.raycastTarget = false;
            return imagen.rectTransform;
        }
    }
}
