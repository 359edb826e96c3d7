using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace JugadorMonstruo;

/// <summary>
/// Los sentidos del monstruo poseído: lo que ve según el monstruo que es.
///
/// · Ceguera (solo Hunter): un fundido negro sobre su visión, y los demás jugadores
///   dejan de dibujarse.
/// · Oído (solo Hunter): los ruidos cercanos dibujan anillos donde se han producido
///   y aclaran la oscuridad un momento.
/// </summary>
internal static class Sentidos
{
    /// <summary>
    /// One heard noise. Inicio is in Time.time and is used both to age the ring out and to size and
    /// fade it.
    /// </summary>
    private struct Ruido
    {
        public Vector3 Posicion;
        public float Radio;
        public float Inicio;
    }

    /// <summary>El tope: sin él, un bombardeo de ruidos haría crecer la lista sin fin.</summary>
    private const int MaximoRuidos = 40;

    /// <summary>
    /// Lifetime of a ring in seconds. It is also the span over which the ring grows and fades, from
    /// 0 to 1.
    /// </summary>
    private const float DuracionAnillo = 2.5f;
    /// <summary>
    /// Noises farther than this from the enemy neither brighten the darkness nor draw a ring.
    /// </summary>
    private const float AlcanceOido = 45f;

    private static GameObject _raiz;
    private static Image _negro;
    private static Sprite _spriteAnillo;
    private static readonly List<Ruido> Ruidos = [];
    private static readonly List<Image> Anillos = [];

    /// <summary>Hasta cuándo dura el mareo.</summary>
    private static float _mareadoHasta;

    /// <summary>
    /// Cuánto aclara la oscuridad un ruido cercano (0..1); se apaga solo poco a poco.
    /// </summary>
    private static float _destello;

    /// <summary>
    /// Último Tick: si deja de llegar (el monstruo se ha quitado), Mantener lo oculta
    /// todo para que no se quede en pantalla.
    /// </summary>
    private static float _pedidoEn = -1f;

    /// <summary>
    /// This replaces any earlier deadline rather than adding to it, so a shorter later call can end
    /// the dizziness sooner. It uses scaled time, like the check in Tick.
    /// </summary>
    public static void Marear(float segundos) => _mareadoHasta = Time.time + segundos;

    public static void Mantener()
    {
        // Both this check and the stamp in Tick use unscaled time, so a change of time scale never
        // triggers the timeout on its own.
        if (_raiz != null && _raiz.activeSelf && Time.unscaledTime - _pedidoEn > 0.25f)
            Ocultar();
    }

    public static void Tick(TipoMonstruo tipo, Enemy enemy, EntradaMonstruo entrada)
    {
        // The stamp comes before every early return, so a tick with the senses off still counts as
        // live, and Mantener does not hide everything a second time.
        _pedidoEn = Time.unscaledTime;

        if (!Plugin.UsarSentidos.Value || PostProcessing.Instance == null)
        {
            Ocultar();
            return;
        }

        var yo = Plugin.Instancia.gameObject;

        var hunter = tipo == TipoMonstruo.Hunter;

        // Lo que se ve, según lo que se es. Todo prioridad alta: gana al resto de
        // monstruos del mapa que también tocan la cámara.
        switch (tipo)
        {
            case TipoMonstruo.Hunter:
                PostProcessing.Instance.SaturationOverride(-100f, 5f, 2f, 0.2f, yo, 999);
                break;

            // Viñeta negra, más cerrada mientras corre o ataca.
            case TipoMonstruo.Runner:
                var carga = entrada.Correr || entrada.Atacar;
                PostProcessing.Instance.VignetteOverride(Color.black, carga ? 0.75f : 0.45f,
                    1f, 2f, 2f, 0.2f, yo, 999);
                break;

            // Campo de visión muy abierto.
            case TipoMonstruo.Animal:
                CameraZoom.Instance.OverrideZoomSet(100f, 0.2f, 2f, 2f, yo, 60);
                break;

            // Mareado: la cámara bambolea (zoom que oscila, ruido, desaturación).
            case TipoMonstruo.Tumbler:
                if (Time.time < _mareadoHasta)
                {
                    // sin(t·7) repeats about every 0.9 s, so the zoom swings between 57 and 93 (75
                    // ± 18).
                    var vaiven = Mathf.Sin(Time.time * 7f);
                    CameraZoom.Instance.OverrideZoomSet(75f + vaiven * 18f, 0.2f, 6f, 2f, yo, 60);
                    CameraNoise.Instance.Override(0.2f, 0.2f);
                    PostProcessing.Instance.SaturationOverride(-40f, 4f, 2f, 0.2f, yo, 999);
                }
                break;

            // Penumbra morada: desaturación y viñeta violeta.
            case TipoMonstruo.Robe:
                PostProcessing.Instance.SaturationOverride(-60f, 4f, 2f, 0.2f, yo, 999);
                PostProcessing.Instance.VignetteOverride(new Color(0.2f, 0f, 0.25f), 0.55f,
                    1f, 2f, 2f, 0.2f, yo, 999);
                break;

            // Campo de visión estrecho y viñeta.
            case TipoMonstruo.SlowWalker:
                CameraZoom.Instance.OverrideZoomSet(48f, 0.2f, 2f, 2f, yo, 60);
                PostProcessing.Instance.VignetteOverride(Color.black, 0.5f, 1f, 2f, 2f, 0.2f, yo, 999);
                break;

            // Colores sobresaturados.
            case TipoMonstruo.Beamer:
                PostProcessing.Instance.SaturationOverride(60f, 4f, 2f, 0.2f, yo, 999);
                break;

            // Resolución baja, salvo mientras ataca.
            case TipoMonstruo.Bowtie:
                // No override is sent while attacking, so the normal resolution comes back for the
                // attack.
                if (!entrada.Atacar)
                    PostProcessing.Instance.ResolutionOverride(0.35f, 0.2f);
                break;
        }

        // The camera effects above apply to every type. The overlay and hidden players apply only
        // to Hunter, so any other type restores them, for example after switching away from
        // Hunter.
        if (!hunter)
        {
            Ocultar();
            return;
        }

        OcultarJugadores();

        Crear();
        _raiz.SetActive(true);

        // El destello se apaga poco a poco; mientras dura, aclara la oscuridad.
        _destello = Mathf.MoveTowards(_destello, 0f, Time.deltaTime / 1.5f);
        // A full flash halves the darkness: with CegueraHunter at 0.9, a flash of 1 gives 0.45.
        // The flash drops by 1/1.5 per second, so a full flash fades out in 1.5 s.
        var oscuridad = Mathf.Clamp01(Plugin.CegueraHunter.Value) * (1f - 0.5f * _destello);
        _negro.color = new Color(0f, 0f, 0f, oscuridad);

        DibujarAnillos(enemy);
    }

    /// <summary>Un ruido inventado delante de la cámara, para probar el oído.</summary>
    public static void RuidoDePrueba()
    {
        var cam = Camera.main;
        if (cam == null || EnemyDirector.instance == null || !SemiFunc.RunIsLevel()) return;

        var lado = cam.transform.right * Random.Range(-5f, 5f);
        var punto = cam.transform.position + cam.transform.forward * Random.Range(6f, 14f) + lado;
        EnemyDirector.instance.SetInvestigate(punto, 10f, false);
        Plugin.Log.LogInfo($"Sentidos: ruido de prueba en {punto}.");
    }

    /// <summary>
    /// El Hunter no ve a los demás jugadores: se dejan de dibujar. Se barren cada
    /// medio segundo para pillar a los que aparecen después.
    /// </summary>
    private static void OcultarJugadores()
    {
        // The sweep runs at most every half second, because GetComponentsInChildren on every
        // player each frame is costly.
        if (Time.time < _siguienteBarridoJugadores || GameDirector.instance == null) return;
        _siguienteBarridoJugadores = Time.time + 0.5f;

        foreach (var jugador in GameDirector.instance.PlayerList)
        {
            if (jugador == null || jugador.isLocal || jugador.playerAvatarVisuals == null) continue;

            // Renderers that are already forced off are not recorded, so MostrarJugadores never
            // switches on a piece that this code did not hide.
            foreach (var pieza in jugador.playerAvatarVisuals.GetComponentsInChildren<Renderer>(true))
                if (!pieza.forceRenderingOff)
                {
                    pieza.forceRenderingOff = true;
                    JugadoresOcultos.Add(pieza);
                }
        }
    }

    private static readonly List<Renderer> JugadoresOcultos = [];
    private static float _siguienteBarridoJugadores;

    private static void MostrarJugadores()
    {
        foreach (var pieza in JugadoresOcultos)
            if (pieza) pieza.forceRenderingOff = false;

        JugadoresOcultos.Clear();
        // Resetting this makes the next Hunter tick sweep at once instead of waiting half a
        // second.
        _siguienteBarridoJugadores = 0f;
    }

    public static void Ocultar()
    {
        if (JugadoresOcultos.Count > 0) MostrarJugadores();

        if (_raiz != null && _raiz.activeSelf)
            _raiz.SetActive(false);

        // Pending noises are dropped, so no old rings show up when Hunter's senses come back.
        Ruidos.Clear();
    }

    /// <summary>Hunter es el "ciego": solo él registra ruidos (la lista no crece fuera de servicio).</summary>
    public static void RegistrarRuido(Vector3 posicion, float radio)
    {
        var enemy = Piloto.Enemigo;
        if (enemy == null || Piloto.Estado.Tipo != TipoMonstruo.Hunter) return;

        if (Ruidos.Count >= MaximoRuidos) return;

        Ruidos.Add(new Ruido { Posicion = posicion, Radio = radio, Inicio = Time.time });

        // Un ruido dentro del alcance aclara la oscuridad un momento: cuanto más
        // cerca, más.
        var distancia = Vector3.Distance(posicion, enemy.transform.position);
        if (distancia < AlcanceOido)
            _destello = Mathf.Max(_destello, Mathf.Lerp(1f, 0.3f, distancia / AlcanceOido));
    }

    /// <summary>
    /// Un anillo por ruido reciente, en el punto de la pantalla donde sonó.
    /// </summary>
    private static void DibujarAnillos(Enemy enemy)
    {
        var cam = Camera.main;
        // Expired noises are removed first, so they neither take a ring nor count against the cap.
        Ruidos.RemoveAll(r => Time.time - r.Inicio > DuracionAnillo);

        var usados = 0;

        if (cam != null)
        {
            foreach (var ruido in Ruidos)
            {
                // At most Anillos.Count rings (24) are drawn. Any extra noises are simply not
                // drawn this frame.
                if (usados >= Anillos.Count) break;
                if (Vector3.Distance(ruido.Posicion, enemy.transform.position) > AlcanceOido) continue;

                var vista = cam.WorldToViewportPoint(ruido.Posicion);
                // Clamping keeps a noise that is off to the side pinned to the screen edge, so it
                // still shows which way it came from.
                if (vista.z <= 0) continue; // está detrás del jugador

                var frente = (Time.time - ruido.Inicio) / DuracionAnillo;
                var a = Anillos[usados++];
                var rt = a.rectTransform;
                rt.anchorMin = rt.anchorMax = new Vector2(Mathf.Clamp01(vista.x), Mathf.Clamp01(vista.y));
                rt.anchoredPosition = Vector2.zero;

                // Tamaño: según cuánto retumbaba el ruido, y se abre mientras dura —
                // un anillo que crece y se apaga, como un eco.
                var tamaño = Mathf.Clamp(ruido.Radio * 60f / Mathf.Max(vista.z, 2f), 40f, 420f);
                rt.sizeDelta = Vector2.one * tamaño * Mathf.Lerp(0.5f, 1.4f, frente);

                // Alpha falls linearly from 1 at the start to 0 when DuracionAnillo runs out.
                a.color = new Color(1f, 1f, 1f, 1f - frente);
                a.enabled = true;
            }
        }

        // Rings from the pool that were not used this frame are switched off, so no stale ring
        // stays on screen.
        for (var i = usados; i < Anillos.Count; i++)
            Anillos[i].enabled = false;
    }

    /// <summary>Los anillos nacen con el negro: SOBRE él (se ve el eco también en la oscuridad).</summary>
    private static void Crear()
    {
        // The overlay is built once. DontDestroyOnLoad keeps it, and the ring pool, across level
        // loads.
        if (_raiz != null) return;

        _raiz = new GameObject("PlayerMonster Sentidos");
        Object.DontDestroyOnLoad(_raiz);
        _raiz.hideFlags = HideFlags.HideAndDontSave;

        var canvas = _raiz.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = 29000; // sobre casi todo el HUD

        var escala = _raiz.AddComponent<CanvasScaler>();
        escala.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        escala.referenceResolution = new Vector2(1920f, 1080f);
        escala.matchWidthOrHeight = 0.5f;

        // Negro is added before the rings. UI draws children in sibling order, so the rings draw
        // on top of the darkness.
        var negro = new GameObject("Negro");
        negro.transform.SetParent(_raiz.transform, false);
        _negro = negro.AddComponent<Image>();
        // The sprite is white. Image.color (black, with alpha oscuridad) tints it, so the final
        // opacity is oscuridad times the sprite's alpha.
        _negro.sprite = CrearSpriteOscuridad();
        _negro.raycastTarget = false;
        var rt = _negro.rectTransform;
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = rt.offsetMax = Vector2.zero;

        _spriteAnillo = CrearSpriteAnillo();
        const int maximos = 24;
        for (var i = 0; i < maximos; i++)
        {
            var go = new GameObject("Anillo");
            go.transform.SetParent(_raiz.transform, false);
            var a = go.AddComponent<Image>();
            a.sprite = _spriteAnillo;
            a.raycastTarget = false;
            a.enabled = false;
            Anillos.Add(a);
        }
    }

    /// <summary>Algo menos opaco en el centro que en los bordes.</summary>
    private static Sprite CrearSpriteOscuridad()
    {
        const int tamaño = 128;
        var tex = new Texture2D(tamaño, tamaño, TextureFormat.RGBA32, false)
        {
            wrapMode = TextureWrapMode.Clamp
        };

        var centro = new Vector2(tamaño / 2f - 0.5f, tamaño / 2f - 0.5f);
        for (var y = 0; y < tamaño; y++)
        for (var x = 0; x < tamaño; x++)
        {
            var d = Vector2.Distance(new Vector2(x, y), centro) / (tamaño / 2f);
            // Alpha is 0.72 within 0.1 of the half-size and 1 beyond 0.8, with a smooth step
            // between. With CegueraHunter at 1, the middle stays 72% dark.
            var a = Mathf.Lerp(0.72f, 1f, Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.1f, 0.8f, d)));
            tex.SetPixel(x, y, new Color(1f, 1f, 1f, a));
        }

        tex.Apply();
        return Sprite.Create(tex, new Rect(0, 0, tamaño, tamaño), new Vector2(0.5f, 0.5f));
    }

    /// <summary>Un aro fino, hueco por dentro (la tinta la pone Image.color).</summary>
    private static Sprite CrearSpriteAnillo()
    {
        const int tamaño = 128;
        var tex = new Texture2D(tamaño, tamaño, TextureFormat.RGBA32, false);

        var centro = new Vector2(tamaño / 2f - 0.5f, tamaño / 2f - 0.5f);
        const float radioFino = 0.85f, grosor = 0.08f; // 0..1 del radio, del centro al borde
        for (var y = 0; y < tamaño; y++)
        for (var x = 0; x < tamaño; x++)
        {
            var d = Vector2.Distance(new Vector2(x, y), centro) / (tamaño / 2f);
            // Alpha is 1 exactly at 0.85 of the radius and falls to 0 at 0.77 and at 0.93, which
            // gives a thin line.
            var a = Mathf.Clamp01(1f - Mathf.Abs(d - radioFino) / grosor);
            tex.SetPixel(x, y, new Color(1f, 1f, 1f, a)); // Image.color lo tinta
        }

        tex.Apply();
        return Sprite.Create(tex, new Rect(0, 0, tamaño, tamaño), new Vector2(0.5f, 0.5f));
    }
}
