using UnityEngine;
using UnityEngine.UI;

namespace JugadorMonstruo
{
    /// <summary>
    /// El recurso del monstruo para no quedarse sin presa: cuando lleva un rato sin nadie cerca
    /// puede olfatear, y se le marca en pantalla dónde anda el jugador más cercano.
    /// </summary>
    internal static class Olfato
    {
        private const float RadioContacto = 15f;     // metros
        private const float CadaSegundos = 12f;
        private const float DuracionMarca = 4f;

        /// <summary>
        /// Reiniciar sets this to now, so smelling is never available right after a reset.
        /// </summary>
        private static float _ultimoContacto;        // = ahora al reiniciar, así empieza con retraso
        private static float _siguienteRastro;
        private static float _marcaHasta;

        private static GameObject _raiz;
        private static Image _marca;

        public static void Reiniciar()
        {
            _ultimoContacto = Time.time;
            // The sniff schedule is not reset. If its time has already passed, the first sniff
            // happens as soon as the wait is over.
            _marcaHasta = 0f;
        }

        /// <summary>Cada fotograma, con el cazador ya gobernado.</summary>
        public static void Tick(Enemy enemigo)
        {
            if (!Plugin.UsarOlfato.Value || GameDirector.instance == null) return;
            Vector3 mio = enemigo.CenterTransform ? enemigo.CenterTransform.position : enemigo.transform.position;

            // El más cercano de los demás jugadores vivos.
            PlayerAvatar cercano = null;
            float mejor = float.MaxValue;
            foreach (PlayerAvatar jugador in GameDirector.instance.PlayerList)
            {
                // This skips the local player and disabled players.
                if (jugador == null || jugador.isLocal || jugador.isDisabled) continue;
                float d = Vector3.Distance(mio, jugador.transform.position);
                if (d < mejor) { mejor = d; cercano = jugador; }
            }

            // With nobody else alive, or someone within 15 m, the no-contact clock restarts.
            if (cercano == null || mejor <= RadioContacto)
            {
                _ultimoContacto = Time.time;   // con alguien cerca se le reinicia el reloj
                return;
            }
            // For example, with OlfatoSegundos at 30, marks appear once 30 s pass with nobody
            // within 15 m. After that they show for 4 s out of every 12 s.
            if (Time.time - _ultimoContacto < Plugin.OlfatoSegundos.Value) return;

            // Olfatea cada CadaSegundos y la marca dura DuracionMarca.
            if (Time.time >= _siguienteRastro)
            {
                _siguienteRastro = Time.time + CadaSegundos;
                _marcaHasta = Time.time + DuracionMarca;
            }
            if (Time.time < _marcaHasta)
                Dibujar(cercano.transform.position + Vector3.up);
        }

        /// <summary>Cuando la marca deja de pedirse, se esconde.</summary>
        public static void Mantener()
        {
            if (_raiz != null)
            {
                // The mark is timed in unscaled time, while the sniff schedule uses scaled time.
                bool esta = Time.unscaledTime - _pedidoEn < 0.1f;
                if (_raiz.activeSelf != esta) _raiz.SetActive(esta);
            }
        }

        /// <summary>Un rombo rojo en la dirección del rastro, pegado al borde si está detrás.</summary>
        private static void Dibujar(Vector3 objetivo)
        {
            Camera cam = Camera.main;
            if (cam == null) return;
            Crear();
            Vector3 v = cam.WorldToViewportPoint(objetivo);
            Vector2 pos = new Vector2(v.x, v.y);
            // Viewport coordinates flip for points behind the camera, so they are mirrored back.
            if (v.z < 0f) pos = Vector2.one - pos;            // detrás: espeja
            // This pushes the point far outside the viewport so the clamp below pins it to the
            // edge.
            if (v.z < 0f) { Vector2 centro = new Vector2(0.5f, 0.5f); pos = centro + (pos - centro).normalized * 2f; }
            // Siempre dentro del marco con un margen, para que se vea de dónde tira.
            pos.x = Mathf.Clamp(pos.x, 0.06f, 0.94f);
            pos.y = Mathf.Clamp(pos.y, 0.10f, 0.90f);

            RectTransform rect = _marca.rectTransform;
            rect.anchorMin = rect.anchorMax = pos;
            // Parpadea.
            float alfa = 0.55f + 0.45f * Mathf.Sin(Time.time * 9f);
            // Alpha swings between 0.1 and 1.0 at about 1.4 Hz.
            _marca.color = new Color(1f, 0.1f, 0.1f, alfa);
            _pedidoEn = Time.unscaledTime;
        }

        private static void Crear()
        {
            if (_raiz != null) return;
            _raiz = new GameObject("PlayerMonster Olfato");
            Object.DontDestroyOnLoad(_raiz);
            _raiz.hideFlags = HideFlags.HideAndDontSave;
            Canvas canvas = _raiz.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 29980;
            CanvasScaler escala = _raiz.AddComponent<CanvasScaler>();
            escala.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            escala.referenceResolution = new Vector2(1920, 1080);
            escala.matchWidthOrHeight = 0.5f;

            GameObject go = new("Marca");
            go.transform.SetParent(_raiz.transform, false);
            _marca = go.AddComponent<Image>();
            _marca.raycastTarget = false;
            RectTransform rect = _marca.rectTransform;
            rect.sizeDelta = new Vector2(34f, 34f);
            rect.anchoredPosition = Vector2.zero;
            rect.localRotation = Quaternion.Euler(0f, 0f, 45f); // hecho un rombo
            _raiz.SetActive(false);
        }

        private static float _pedidoEn = -1f;
    }
}
