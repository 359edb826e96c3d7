/*
 * Draws a crosshair at screen centre from five UI images on an overlay canvas, built on first use
 * and kept across scene loads. Mostrar recolours it, pulls the four arms in or out and stamps the
 * request time. Mantener is what actually turns the canvas on or off: visible only while that
 * stamp is under 0.1 s old. So Mostrar is called each frame it should show, and Mantener each
 * frame to show or hide it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JugadorMonstruo
{
    /// <summary>
    /// La mira en pantalla: le marca al piloto adónde va a caer el ataque. El punto al que
    /// apunta se manda al anfitrión, que golpea en ese sitio.
    /// </summary>
    internal static class Mira
    {
        private static GameObject _raiz;
        /// <summary>
        /// Slots 0 and 1 are the upper and lower arms, 2 and 3 the left and right ones, and 4 the
        /// centre dot, which Mostrar never moves.
        /// </summary>
        private static readonly Image[] Piezas = new Image[5];
        private static float _pedidaEn = -1f;

        /// <summary>El piloto la pide cada fotograma que quiere verla.</summary>
        public static void Mostrar(bool apuntando)
        {
            // The canvas is built on the first call and reused afterwards.
            Crear();
            Color color = apuntando ? new Color(1f, 0.2f, 0.15f, 0.95f) : new Color(1f, 1f, 1f, 0.75f);
            foreach (Image pieza in Piezas) pieza.color = color;
            // Se cierra mientras se apunta.
            float abre = apuntando ? 10f : 16f;
            // Each arm sits abre units from the centre, in 1920x1080 reference units.
            Piezas[0].rectTransform.anchoredPosition = new Vector2(0f, abre);
            Piezas[1].rectTransform.anchoredPosition = new Vector2(0f, -abre);
            Piezas[2].rectTransform.anchoredPosition = new Vector2(-abre, 0f);
            Piezas[3].rectTransform.anchoredPosition = new Vector2(abre, 0f);
            _pedidaEn = Time.unscaledTime;
        }

        /// <summary>Cuando deja de pedirse se esconde sola.</summary>
        public static void Mantener()
        {
            if (_raiz == null) return;
            // Example: requested at t=5.00, it is still shown at 5.09 and hidden from 5.10 on.
            bool queda = Time.unscaledTime - _pedidaEn < 0.1f;
            if (_raiz.activeSelf != queda) _raiz.SetActive(queda);
        }

        private static void Crear()
        {
            if (_raiz != null) return;
            _raiz = new GameObject("PlayerMonster Mira");
            Object.DontDestroyOnLoad(_raiz);
            // Together with DontDestroyOnLoad, this keeps the object alive across level loads
            // while leaving it out of the hierarchy and out of saved scenes.
            _raiz.hideFlags = HideFlags.HideAndDontSave;

            Canvas canvas = _raiz.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // Draws above overlay canvases with a lower sorting order.
            canvas.sortingOrder = 29500;
            CanvasScaler escala = _raiz.AddComponent<CanvasScaler>();
            escala.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            escala.referenceResolution = new Vector2(1920, 1080);
            // Scales against 1920x1080, weighing width and height equally.
            escala.matchWidthOrHeight = 0.5f;

            Vector2 vertical = new(3f, 14f), horizontal = new(14f, 3f);
            Piezas[0] = Pieza(vertical);
            Piezas[1] = Pieza(vertical);
            Piezas[2] = Pieza(horizontal);
            Piezas[3] = Pieza(horizontal);
            Piezas[4] = Pieza(new Vector2(4f, 4f));   // el punto central
            // Starts hidden; only Mantener turns it on.
            _raiz.SetActive(false);
        }

        private static Image Pieza(Vector2 tamano)
        {
            GameObject go = new("Pieza");
            go.transform.SetParent(_raiz.transform, false);
            Image image = go.AddComponent<Image>();
            // Not a raycast target, so it never blocks clicks on UI beneath it.
            image.raycastTarget = false;
            RectTransform rect = image.rectTransform;
            // Anchored at the canvas centre, so anchoredPosition is an offset from the middle of
            // the screen.
            rect.anchorMax = rect.anchorMin = new Vector2(0.5f, 0.5f);
            rect.sizeDelta = tamano;
            rect.anchoredPosition = Vector2.zero;
            return image;
        }
    }
}
