using UnityEngine;
using UnityEngine.Rendering;

namespace JugadorMonstruo;

/// <summary>
/// Un monstruo como si lo tuvieras delante: su figura de verdad — la del prefab con
/// EnemyParent de su EnemySetup — rota sobre sí misma en una escena aparte y su
/// imagen se da al panel de la elección.
///
/// Es una copia estática de sus mallas, y por eso no anima.
///
/// • Solo se copian las mallas activas en el prefab (ella y todos sus padres):
///   las desactivadas no forman parte de la figura que se ve en la partida.
///
/// Sin luz propia la escena sería negra: la cámara lleva su luz, para que las
/// texturas se vean dé donde dé el mapa.
/// </summary>
internal static class VistaModelo
{
    private static GameObject _raiz;
    private static Transform _pivote;
    private static Camera _camara;
    private static RenderTexture _textura;
    private static EnemySetup _mostrado;

    /// <summary>Muy al fondo del mapa: ahí no planta nadie un modelo.</summary>
    private static readonly Vector3 Lugar = new(0f, -3000f, 0f);

    public static Texture Textura => _textura;

    public static void Mostrar(EnemySetup setup)
    {
        Crear();

        // The model is rebuilt only when the choice changes. Repeated calls with the same setup
        // only keep it turning.
        if (setup != _mostrado)
        {
            _mostrado = setup;
            Construir(setup);
        }

        _camara.enabled = true;
        // Unscaled time keeps the model turning even when the time scale is zero. At 40°/s one
        // full turn takes 9 s.
        _pivote.Rotate(0f, 40f * Time.unscaledDeltaTime, 0f, Space.World);
    }

    public static void Ocultar()
    {
        // Only rendering stops here. The texture keeps its last image, and the statue stays built
        // for the next Mostrar.
        if (_camara != null) _camara.enabled = false;
    }

    private static void Construir(EnemySetup setup)
    {
        // Destroy takes effect at the end of the frame. The old statue is still a child during
        // this frame but is already marked to go.
        for (var i = _pivote.childCount - 1; i >= 0; i--)
            Object.Destroy(_pivote.GetChild(i).gameObject);

        // Each new model starts from the same angle instead of whatever angle the last one had
        // reached.
        _pivote.localRotation = Quaternion.Euler(0f, 160f, 0f);

        GameObject modelo = null;
        if (setup != null)
            foreach (var prefabRef in setup.spawnObjects)
            {
                var prefab = prefabRef?.Prefab;
                if (prefab != null && prefab.GetComponent<EnemyParent>())
                {
                    modelo = prefab;
                    break;
                }
            }

        // When no spawn object carries an EnemyParent, the pivot is left empty and the texture
        // shows only the background.
        if (modelo == null) return;

        var estatua = new GameObject("Estatua").transform;
        estatua.SetParent(_pivote, false);

        // Cada malla conserva su sitio relativo: se cuelga de la estatua como hija,
        // y para clonarla se copian los ingredientes (malla + materiales + la pose
        // que trae respecto del modelo).
        var haySitio = false;
        var sitio = new Bounds();

        foreach (var malla in modelo.GetComponentsInChildren<Renderer>(true))
        {
            if (!malla.enabled || !ActivoEnElPrefab(malla.transform, modelo.transform)) continue;

            Mesh mesh = malla switch
            {
                MeshRenderer => malla.GetComponent<MeshFilter>() ? malla.GetComponent<MeshFilter>().sharedMesh : null,
                SkinnedMeshRenderer piel => piel.sharedMesh,
                _ => null
            };
            if (mesh == null) continue;

            // This is the mesh's pose relative to the prefab root. Applied under the statue, it
            // keeps the layout of the pieces, whatever the prefab root's own transform is.
            var relativo = modelo.transform.worldToLocalMatrix * malla.transform.localToWorldMatrix;
            var pieza = new GameObject(malla.name);
            pieza.transform.SetParent(estatua, false);
            pieza.transform.localPosition = relativo.GetColumn(3);
            pieza.transform.localRotation = relativo.rotation;
            pieza.transform.localScale = relativo.lossyScale;

            pieza.AddComponent<MeshFilter>().sharedMesh = mesh;
            var render = pieza.AddComponent<MeshRenderer>();
            render.sharedMaterials = malla.sharedMaterials;
            // Shadows are off because only the camera's point light lights this scene.
            render.shadowCastingMode = ShadowCastingMode.Off;

            // These bounds are in world space after placement, so centring the statue below uses
            // them directly.
            if (!haySitio) { sitio = render.bounds; haySitio = true; }
            else sitio.Encapsulate(render.bounds);
        }

        if (!haySitio) return;

        // Se centra sobre el pivote (gira por su centro, no por los pies) y la cámara
        // se aleja según su propio bounds: pequeño o enorme, siempre cabe entero.
        estatua.position += _pivote.position - sitio.center;
        // The radius has a floor of 0.3. Example: radius 1 puts the camera 2.6 back and 0.25 up,
        // and the 30° field of view keeps the model inside the frame.
        var radio = Mathf.Max(sitio.extents.magnitude, 0.3f);
        _camara.transform.position = Lugar + new Vector3(0f, radio * 0.25f, -radio * 2.6f);
        _camara.transform.LookAt(Lugar);
    }

    /// <summary>Activo de verdad: él y todos sus dueños hasta el prefab raíz.</summary>
    private static bool ActivoEnElPrefab(Transform pieza, Transform raiz)
    {
        // The loop stops at the root, so the prefab root's own active flag is never checked.
        for (var t = pieza; t != null && t != raiz; t = t.parent)
            if (!t.gameObject.activeSelf) return false;
        return true;
    }

    private static void Crear()
    {
        if (_raiz != null) return;

        _raiz = new GameObject("PlayerMonster Vista");
        Object.DontDestroyOnLoad(_raiz);
        _raiz.hideFlags = HideFlags.HideAndDontSave;
        _raiz.transform.position = Lugar;

        _pivote = new GameObject("Pivote").transform;
        _pivote.SetParent(_raiz.transform, false);

        // The 16-bit depth buffer is needed so the model's faces are drawn in the right order.
        _textura = new RenderTexture(512, 512, 16, RenderTextureFormat.ARGB32)
        {
            name = "PlayerMonster Vista"
        };

        var camaraGO = new GameObject("Camara");
        camaraGO.transform.SetParent(_raiz.transform, false);
        _camara = camaraGO.AddComponent<Camera>();
        _camara.targetTexture = _textura;
        _camara.clearFlags = CameraClearFlags.SolidColor;
        _camara.backgroundColor = new Color(0.04f, 0.02f, 0.02f, 1f);
        _camara.fieldOfView = 30f;            // teleobjetivo: la cara sin deformar
        _camara.nearClipPlane = 0.05f;
        _camara.farClipPlane = 60f;
        _camara.enabled = false;

        var luz = camaraGO.AddComponent<Light>();
        luz.type = LightType.Point;
        luz.range = 40f;
        luz.intensity = 2.5f;
        luz.color = new Color(1f, 0.92f, 0.85f);
    }
}
