using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace JugadorMonstruo;

/// <summary>
/// Selección de la forma: lista de las formas que el juego tiene para este
/// nivel, con su dificultad y si el nivel las permite. La vista 3D del panel
/// la pone [ VistaModelo ]. Solo el jugador ve el panel.
/// </summary>
internal static class Seleccion
{
    /// <summary>La elegida, si el jugador ya eligió esta vez; si no, null.</summary>
    public static TipoMonstruo? Cursor =>
        Plugin.ElegirMonstruo.Value && _indice >= 0 && _indice < Opciones.Count
            ? Opciones[_indice].Tipo
            : null;

    private class Opcion
    {
        public TipoMonstruo Tipo;
        public EnemySetup Setup;
        public string Nombre = "";
        public int Dificultad = 1;

        /// <summary>Que el juego la deja salir en el nivel en que se está
        /// eligiendo: condiciones de nivel de su propio <c>EnemySetup</c> y
        /// cupos de dificultad del director.</summary>
        public bool PermitidoPorNivel;
    }

    private static readonly List<Opcion> Opciones = [];
    private static readonly Dictionary<TipoMonstruo, float> Bloqueos = [];
    private static int _nivelPreparado = -1;
    private static int _indice;

    private static float BloqueadoHasta(TipoMonstruo tipo) =>
        Bloqueos.TryGetValue(tipo, out float hasta) ? hasta : 0f;

    private static bool Disponible(Opcion o) =>
        o.PermitidoPorNivel && Time.time >= BloqueadoHasta(o.Tipo);

    /// <summary>Marca una forma como bloqueada tras ser usada: el tiempo sale
    /// de [ BloqueoDificultad ] según su dificultad.</summary>
    public static void Bloquear(TipoMonstruo tipo)
    {
        Preparar();
        var opcion = Opciones.FirstOrDefault(o => o.Tipo == tipo);
        // A form with no option falls back to the difficulty 2 cooldown. Any difficulty above 2
        // uses the difficulty 3 cooldown.
        float segundos = (opcion?.Dificultad ?? 2) switch
        {
            1 => Plugin.BloqueoDificultad1.Value,
            2 => Plugin.BloqueoDificultad2.Value,
            _ => Plugin.BloqueoDificultad3.Value,
        };
        // This overwrites any earlier lock, so the latest use decides the expiry time.
        Bloqueos[tipo] = Time.time + segundos;
        Plugin.Log.LogInfo($"Selección: {tipo} bloqueado {segundos:0} s.");
    }

    /// <summary>La disponibilidad de cada forma en este nivel, indexada por
    /// [ TipoMonstruo ]: segundos que le quedan de bloqueo, 0 si ya está
    /// libre, y negativo si el juego no la deja salir en este nivel.</summary>
    public static float[] Disponibilidad()
    {
        Preparar();
        // Indexing by (int)Tipo holds only while the enum values run from 0 upward without gaps.
        // Forms with no option stay at -1, the same as not allowed.
        var resultado = new float[System.Enum.GetValues(typeof(TipoMonstruo)).Length];
        for (int i = 0; i < resultado.Length; i++)
            resultado[i] = -1f;
        foreach (var op in Opciones)
            resultado[(int)op.Tipo] = op.PermitidoPorNivel
                ? Mathf.Max(0f, BloqueadoHasta(op.Tipo) - Time.time)
                : -1f;
        return resultado;
    }

    /// <summary>La forma con la que se empezará a jugar: la preferida si
    /// [ ElegirMonstruo ] está activo y sigue disponible; la de prueba si
    /// ambas opciones están desactivadas o no hay opciones; si no, una
    /// sorteada entre las disponibles.</summary>
    public static TipoMonstruo Resolver(TipoMonstruo? preferida)
    {
        Preparar();
        // With both modes off, the preferred form is ignored and the test form is used.
        if (!Plugin.MonstruoAleatorio.Value && !Plugin.ElegirMonstruo.Value)
            return Plugin.MonstruoDePrueba.Value;
        if (Opciones.Count == 0)
            return Plugin.MonstruoDePrueba.Value;
        var elegida = Plugin.ElegirMonstruo.Value && preferida is { } p
            ? Opciones.FirstOrDefault(o => o.Tipo == p && Disponible(o))
            : null;
        if (elegida == null)
        {
            // Se sortea entre las disponibles; si todas están bloqueadas, la
            // permitida que antes se libera; si ninguna está permitida,
            // cualquiera de las opciones.
            var disponibles = Opciones.Where(Disponible).ToList();
            // When every allowed form is locked, only the one whose lock ends first is kept.
            if (disponibles.Count == 0)
                disponibles = Opciones
                    .Where(o => o.PermitidoPorNivel)
                    .OrderBy(o => BloqueadoHasta(o.Tipo))
                    .Take(1).ToList();
            if (disponibles.Count == 0)
                disponibles = Opciones.ToList();
            // The int overload of Random.Range excludes its upper bound, so every index from 0 to
            // Count-1 can come out.
            elegida = disponibles[Random.Range(0, disponibles.Count)];
        }
        return elegida.Tipo;
    }

    /// <summary>
    /// An out-of-range type or a missing array reads as 0, meaning free.
    /// </summary>
    private static float Valor(Opcion o) =>
        _disponibilidad != null && (int)o.Tipo < _disponibilidad.Length ? _disponibilidad[(int)o.Tipo] : 0f;

    /// <summary>Rehace la lista y coloca el cursor en la primera forma
    /// disponible (o en la primera, si no queda ninguna).</summary>
    public static void Empezar(float[] disponibilidad)
    {
        // Resetting the stored level forces Preparar to rebuild the list even when the level
        // object has not changed.
        _nivelPreparado = -1;
        Preparar();
        _disponibilidad = disponibilidad;
        // Valor is 0 only for a free form. If the array is null, every form counts as free.
        // FindIndex returns -1 when none is free, and the Max turns that into the first option.
        _indice = Mathf.Max(0, Opciones.FindIndex(o => Valor(o) == 0f));
    }
    private static float[] _disponibilidad;

    /// <summary>Pinta el panel con la forma bajo el cursor. La disponibilidad
    /// que llega, si no es null, sustituye a la guardada.</summary>
    public static void Mostrar(float[] disponibilidad)
    {
        if (!Plugin.ElegirMonstruo.Value)
            return;
        Preparar();
        if (disponibilidad != null)
            _disponibilidad = disponibilidad;
        if (Opciones.Count == 0)
            return;
        // El cursor se mueve con las flechas izquierda y derecha.
        var teclado = Keyboard.current;
        if (teclado != null)
        {
            if (teclado[Key.RightArrow].wasPressedThisFrame)
                _indice = (_indice + 1) % Opciones.Count;
            // Adding Count before the modulo avoids a negative result. Example: with 5 options,
            // moving left from 0 gives (0-1+5)%5 = 4.
            if (teclado[Key.LeftArrow].wasPressedThisFrame)
                _indice = (_indice - 1 + Opciones.Count) % Opciones.Count;
        }
        // Preparar may have rebuilt a shorter list since the last call, so the index is clamped
        // before use.
        _indice = Mathf.Clamp(_indice, 0, Opciones.Count - 1);
        var op = Opciones[_indice];
        float bloqueo = Valor(op);
        // This must run before the panel fields below are used, since they are null until it does.
        Crear();
        VistaModelo.Mostrar(op.Setup);
        _imagen.texture = VistaModelo.Textura;
        _nombre.text = op.Nombre.ToUpperInvariant();
        if (bloqueo < 0f)
        {
            _estado.text = $"<color=#888888>{Idioma.T("Aún no en este nivel", "Not on this level yet")}</color>";
            _imagen.color = new Color(0.35f, 0.35f, 0.35f);
        }
        else if (bloqueo > 0f)
        {
            _estado.text = $"<color=#888888>{Idioma.T("Bloqueado", "Locked")} {Mathf.CeilToInt(bloqueo)} s</color>";
            _imagen.color = new Color(0.35f, 0.35f, 0.35f);
        }
        else
        {
            _estado.text = $"<color=#FF4040>{Idioma.T("Disponible", "Available")}</color>";
            _imagen.color = Color.white;
        }
        _pie.text = $"<  {_indice + 1} / {Opciones.Count}  >\n<size=75%><color=#AAAAAA>{Idioma.T("Flechas izquierda / derecha", "Left / right arrows")}</color></size>";
        var fuente = BigMessageUI.instance && BigMessageUI.instance.Text
            ? BigMessageUI.instance.Text.font
            : null;
        // Only _nombre is compared, since all four texts always get the same font together.
        if (fuente != null && _nombre.font != fuente)
            _titulo.font = _nombre.font = _estado.font = _pie.font = fuente;
        // The deadline uses unscaled time so the panel still works when the time scale is zero.
        // Mostrar must keep being called, because a gap longer than VisibleGraciaSeg lets Tick
        // hide the panel.
        _visibleHasta = Time.unscaledTime + VisibleGraciaSeg;
    }

    /// <summary>Esconde el panel (y la vista 3D) en cuanto deja de llamarse
    /// a [ Mostrar ] durante el tiempo de gracia.</summary>
    public static void Tick()
    {
        if (_raiz == null)
            return;
        bool visible = Time.unscaledTime < _visibleHasta;
        if (_raiz.activeSelf != visible)
        {
            _raiz.SetActive(visible);
            if (!visible)
                VistaModelo.Ocultar();
        }
    }

    /// <summary>Hasta cuándo sigue visible el panel sin otra llamada a
    /// [ Mostrar ].</summary>
    private static float _visibleHasta;
    private const float VisibleGraciaSeg = 0.15f;

    /// <summary>Las opciones son las formas del juego con su dificultad; se
    /// rehacen al cambiar de nivel. Las permitidas son las que cumplen la
    /// condición de nivel de su <c>EnemySetup</c> y caben en los cupos de
    /// dificultad del director; si ninguna lo está, se permiten las de la
    /// dificultad mínima.</summary>
    private static void Preparar()
    {
        var generator = LevelGenerator.Instance;
        // The generator's instance ID identifies the level; with no generator the ID is 0. An
        // empty list never counts as prepared, so it is rebuilt on every call until some form is
        // found.
        int id = generator ? generator.GetInstanceID() : 0;
        if (id == _nivelPreparado && Opciones.Count > 0)
            return;
        _nivelPreparado = id;
        Opciones.Clear();
        // Los cupos del juego en este nivel, por dificultad.
        var director = EnemyDirector.instance;
        int nivel = RunManager.instance ? RunManager.instance.levelsCompleted : 0;
        // Slot 0 is padding so that cupos[d] is the quota of difficulty d.
        int[] cupos = director
            ? new[] { 0, director.amountCurve1Value, director.amountCurve2Value, director.amountCurve3Value }
            : new int[4];
        // Highest difficulty with a positive quota. Every form at or below it is allowed, even
        // where a lower quota is zero. Example: cupos {0, 2, 1, 0} gives 2, so d1 and d2 forms
        // pass.
        int tabla = cupos[3] > 0 ? 3 : cupos[2] > 0 ? 2 : cupos[1] > 0 ? 1 : 0;
        foreach (var tipo in (TipoMonstruo[])System.Enum.GetValues(typeof(TipoMonstruo)))
        {
            var setup = Autoridad.SetupDe(tipo);
            var prefab = setup?.spawnObjects
                .Where(o => o != null && o.Prefab != null)
                .Select(o => o.Prefab.GetComponent<EnemyParent>())
                .FirstOrDefault(p => p != null);
            // El nombre es el que el juego da al enemigo; si no lo define, el
            // de la enum.
            if (setup == null || prefab == null)
                continue;
            // The +1 puts the game's difficulty on the 1-based scale used by cupos and by the
            // cooldown switch in Bloquear.
            int dificultad = (int)prefab.difficulty + 1;
            Opciones.Add(new Opcion
            {
                Tipo = tipo,
                Setup = setup,
                Nombre = string.IsNullOrEmpty(prefab.enemyName) ? tipo.ToString() : prefab.enemyName,
                Dificultad = dificultad,
                PermitidoPorNivel = (!setup.levelsCompletedCondition || (nivel >= setup.levelsCompletedMin
                    && (setup.levelsCompletedMax == 0 || nivel <= setup.levelsCompletedMax)))
                    && dificultad <= tabla,
            });
        }
        // Si ninguna está permitida, la mínima de las que hay.
        Opciones.Sort((a, b) => a.Dificultad.CompareTo(b.Dificultad));
        if (Opciones.Count > 0)
        {
            // This guarantees at least one allowed form whenever the list is not empty.
            if (!Opciones.Any(o => o.PermitidoPorNivel))
            {
                int minima = Opciones.Min(o => o.Dificultad);
                foreach (var o in Opciones.Where(o => o.Dificultad == minima))
                    o.PermitidoPorNivel = true;
            }
        }
        // The list is logged only on the authority.
        if (Mensajes.SoyAutoridad)
        {
            string todas = string.Join(", ", Opciones.Select(o => $"{o.Nombre}(d{o.Dificultad}{(o.PermitidoPorNivel ? "" : ", no")})"));
            Plugin.Log.LogInfo($"Selección: nivel {nivel + 1}, cupos del juego d1={cupos[1]} d2={cupos[2]} d3={cupos[3]} -> {todas}");
        }
    }

    private static TextMeshProUGUI _titulo;
    private static TextMeshProUGUI _nombre;
    private static TextMeshProUGUI _estado;
    private static RawImage _imagen;
    private static TextMeshProUGUI _pie;
    private static GameObject _raiz;

    /// <summary>El panel: un rectángulo oscuro fijo a la derecha de la
    /// pantalla con el título, la vista, el nombre, el estado y el
    /// contador.</summary>
    private static void Crear()
    {
        if (_raiz != null)
            return;
        _raiz = new GameObject("PlayerMonster Seleccion");
        // The panel survives scene loads. The flags keep it out of the hierarchy and out of
        // saving.
        Object.DontDestroyOnLoad(_raiz);
        _raiz.hideFlags = HideFlags.HideAndDontSave;
        var canvas = _raiz.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // The high sorting order draws this canvas above other overlay canvases with lower orders.
        canvas.sortingOrder = 29995;
        var escala = _raiz.AddComponent<CanvasScaler>();
        escala.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        escala.referenceResolution = new Vector2(1920f, 1080f);
        escala.matchWidthOrHeight = 0.5f;
        var fondo = new GameObject("Panel");
        fondo.transform.SetParent(_raiz.transform, false);
        var imagen = fondo.AddComponent<Image>();
        imagen.color = new Color(0f, 0f, 0f, 0.78f);
        imagen.raycastTarget = false;
        var rect = imagen.rectTransform;
        // The panel is anchored to the right-middle of the screen and sits 50 reference units in
        // from the edge.
        rect.anchorMin = rect.anchorMax = new Vector2(1f, 0.5f);
        rect.pivot = new Vector2(1f, 0.5f);
        rect.anchoredPosition = new Vector2(-50f, 0f);
        rect.sizeDelta = new Vector2(400f, 600f);
        // Una franja roja en el borde superior del panel.
        var linea = new GameObject("Franja");
        linea.transform.SetParent(fondo.transform, false);
        var franja = linea.AddComponent<Image>();
        franja.color = new Color(0.75f, 0.08f, 0.08f);
        franja.raycastTarget = false;
        var franjaRect = franja.rectTransform;
        franjaRect.anchorMin = new Vector2(0f, 1f);
        franjaRect.anchorMax = new Vector2(1f, 1f);
        franjaRect.pivot = new Vector2(0.5f, 1f);
        franjaRect.sizeDelta = new Vector2(0f, 6f);
        _titulo = Texto(fondo.transform, Idioma.T("ELIGE TU FORMA", "CHOOSE YOUR FORM"), 34f, -48f, 50f);
        _titulo.color = new Color(1f, 0.25f, 0.25f);
        // La vista de la forma bajo el cursor.
        var vista = new GameObject("Vista");
        vista.transform.SetParent(fondo.transform, false);
        _imagen = vista.AddComponent<RawImage>();
        _imagen.raycastTarget = false;
        var imgRect = _imagen.rectTransform;
        imgRect.anchorMin = imgRect.anchorMax = new Vector2(0.5f, 1f);
        imgRect.pivot = new Vector2(0.5f, 1f);
        imgRect.anchoredPosition = new Vector2(0f, -90f);
        imgRect.sizeDelta = new Vector2(340f, 340f);
        _nombre = Texto(fondo.transform, "", 44f, -470f, 56f);
        _estado = Texto(fondo.transform, "", 28f, -516f, 40f);
        _pie = Texto(fondo.transform, "", 30f, -565f, 70f);
        // The panel starts hidden. Tick activates it once Mostrar sets a visible deadline.
        _raiz.SetActive(false);
    }

    /// <summary>
    /// The anchors sit on the parent's top edge and the pivot is centred, so y is the offset of the
    /// text's centre below that edge.
    /// </summary>
    private static TextMeshProUGUI Texto(Transform padre, string contenido, float tamano, float y, float alto)
    {
        var obj = new GameObject("Texto");
        obj.transform.SetParent(padre, false);
        var tmp = obj.AddComponent<TextMeshProUGUI>();
        tmp.text = contenido;
        tmp.fontSize = tamano;
        tmp.alignment = TextAlignmentOptions.Center;
        tmp.richText = true;
        tmp.raycastTarget = false;
        tmp.textWrappingMode = TextWrappingModes.NoWrap;
        var rect = tmp.rectTransform;
        rect.anchorMin = new Vector2(0f, 1f);
        rect.anchorMax = new Vector2(1f, 1f);
        rect.pivot = new Vector2(0.5f, 0.5f);
        rect.anchoredPosition = new Vector2(0f, y);
        rect.sizeDelta = new Vector2(0f, alto);
        return tmp;
    }
}
