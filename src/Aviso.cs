/*
 * Shows one centred message on its own overlay canvas, and the message must be requested every
 * frame to stay visible. Mostrar builds the canvas on first use, sets the text, size and colour,
 * and extends visibility by 0.15 unscaled seconds. Tick shows or hides the canvas, plays a
 * shrinking punch and a jitter that restart whenever the text changes, and copies the game's font
 * when one is available.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace JugadorMonstruo
{
    /// <summary>
    /// Rótulo central para avisos pasajeros, en un canvas propio por encima del del juego.
    /// </summary>
    internal static class Aviso
    {
        static GameObject _raiz;
        static TextMeshProUGUI _texto;
        /// <summary>
        /// Cleared when the message hides, so asking again for the same text later restarts the
        /// punch.
        /// </summary>
        static string _ultimo = "";
        static float _visibleHasta;
        /// <summary>
        /// Falls from 1 to 0 at 3 per second, about a third of a second. Scale eases from 1.5 to 1
        /// and the jitter radius from 12 to 2 units.
        /// </summary>
        static float _golpe;

        public static void Mostrar(string mensaje, float tamano, Color color)
        {
            Crear();
            // Stops here if building the text failed, leaving nothing to update.
            if (_texto == null) return;
            if (mensaje != _ultimo)
            {
                _ultimo = mensaje;
                _texto.text = mensaje;
                _golpe = 1f;
            }
            _texto.fontSize = tamano;
            _texto.color = color;
            // Si se deja de pedir, se apaga solo.
            _visibleHasta = Time.unscaledTime + 0.15f;
        }

        public static void Tick()
        {
            if (_raiz == null || _texto == null) return;

            var visible = Time.unscaledTime < _visibleHasta;
            if (_raiz.activeSelf != visible) _raiz.SetActive(visible);
            // Once hidden, no animation runs until the next Mostrar.
            if (!visible) { _ultimo = ""; return; }

            _golpe = Mathf.MoveTowards(_golpe, 0f, Time.unscaledDeltaTime * 3f);
            _texto.rectTransform.localScale = Vector3.one * (1f + 0.5f * _golpe * _golpe);
            _texto.rectTransform.anchoredPosition = Random.insideUnitCircle * (2f + 10f * _golpe);

            // La tipografía se toma del juego cuando hay uno disponible.
            if (BigMessageUI.instance && BigMessageUI.instance.Text
                && _texto.font != BigMessageUI.instance.Text.font)
                _texto.font = BigMessageUI.instance.Text.font;
        }

        static void Crear()
        {
            // Built only once. Later calls reuse the same objects.
            if (_raiz != null) return;

            _raiz = new GameObject("PlayerMonster Aviso");
            Object.DontDestroyOnLoad(_raiz);
            // DontDestroyOnLoad and these flags keep the canvas across scene loads and out of the
            // hierarchy and saved scenes.
            _raiz.hideFlags = HideFlags.HideAndDontSave;

            // Por encima del canvas del juego.
            var canvas = _raiz.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 30000;
            var escala = _raiz.AddComponent<CanvasScaler>();
            escala.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            escala.referenceResolution = new Vector2(1920, 1080);
            escala.matchWidthOrHeight = 0.5f;

            var objeto = new GameObject("Texto");
            objeto.transform.SetParent(_raiz.transform, false);
            _texto = objeto.AddComponent<TextMeshProUGUI>();
            _texto.alignment = TextAlignmentOptions.Center;
            _texto.textWrappingMode = TextWrappingModes.NoWrap;
            _texto.raycastTarget = false;
            _texto.fontStyle = FontStyles.Bold;
            var rt = _texto.rectTransform;
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.62f);
            rt.sizeDelta = new Vector2(1800, 300);

            // Starts hidden. Tick turns it on only while a request is still within its visibility
            // window.
            _raiz.SetActive(false);
        }
    }
}
