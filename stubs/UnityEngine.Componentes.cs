// Stand-in for the UnityEngine components the plug-in creates or reads: camera, light, renderers,
// audio, textures and a small physics of sphere colliders (no rendering, no sound is played).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.AI
{
    public struct NavMeshHit { public Vector3 position; }

    /// <summary>The whole level counts as walkable.</summary>
    public static class NavMesh
    {
        public const int AllAreas = -1;
        /// <summary>
        /// This stub always returns true and puts the hit at the origin itself, ignoring the
        /// distance and the areas; Unity returns false when no NavMesh point lies within the
        /// distance, and otherwise moves the hit onto the mesh.
        /// </summary>
        public static bool SamplePosition(Vector3 origen, out NavMeshHit golpe, float distancia, int areas)
        {
            golpe = new NavMeshHit { position = origen };
            return true;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        /// <summary>La cámara con la que mira el jugador; la pone el anfitrión.</summary>
        public static Camera main;
        public RenderTexture targetTexture;
        public CameraClearFlags clearFlags;
        public Color backgroundColor;
        public float fieldOfView = 60f, nearClipPlane = 0.3f, farClipPlane = 1000f;

        /// <summary>0..1 across the view and the depth in front, as a perspective camera gives it.</summary>
        public Vector3 WorldToViewportPoint(Vector3 punto)
        {
            var local = Quaternion.Inverse(transform.rotation) * (punto - transform.position);
            var z = Mathf.Abs(local.z) < 1e-4f ? 1e-4f : local.z;
            var alto = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            // The horizontal spread is fixed at a 16:9 aspect here, whereas Unity uses the
            // camera's own aspect.
            return new Vector3(0.5f + local.x / (z * alto * 16f / 9f) * 0.5f, 0.5f + local.y / (z * alto) * 0.5f, local.z);
        }
    }

    public class Light : Behaviour
    {
        public LightType type;
        public float range, intensity;
        public Color color;
    }

    public class Material : Object { }
    public class Mesh : Object { public Bounds bounds = new Bounds(Vector3.zero, Vector3.one); }
    public class MeshFilter : Component { public Mesh sharedMesh; }

    public class Renderer : Component
    {
        public bool enabled = true;
        public bool forceRenderingOff;
        public Material[] sharedMaterials = new Material[0];
        public Rendering.ShadowCastingMode shadowCastingMode;
        public Bounds bounds
        {
            get
            {
                // Here the box is centred on the transform position and sized from the mesh
                // extents times the lossy scale, ignoring rotation and the mesh's own centre, and
                // it is empty for renderers with no mesh; Unity gives the world-space box of what
                // is drawn.
                var malla = GetComponent<MeshFilter>()?.sharedMesh ?? (this as SkinnedMeshRenderer)?.sharedMesh;
                var tam = malla == null ? Vector3.zero : Vector3.Scale(malla.bounds.extents * 2f, transform.lossyScale);
                return new Bounds(transform.position, tam);
            }
        }
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { public Mesh sharedMesh; }
    public class ParticleSystemRenderer : Renderer { }
    public class LineRenderer : Renderer { }

    public class AudioClip : Object
    {
        public float[] muestras;
        public int frequency;
        public static AudioClip Create(string nombre, int longitud, int canales, int frecuencia, bool stream) =>
            new AudioClip { name = nombre, muestras = new float[longitud * canales], frequency = frecuencia };
        public bool SetData(float[] datos, int desde)
        {
            Array.Copy(datos, 0, muestras, desde, Math.Min(datos.Length, muestras.Length - desde));
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        public float spatialBlend, volume = 1f, pitch = 1f;
        public bool playOnAwake = true;
        /// <summary>Lo último que sonó, para quien lo quiera mostrar.</summary>
        public AudioClip ultimoClip;
        public float ultimoVolumen;
        public void PlayOneShot(AudioClip clip, float volumen) { ultimoClip = clip; ultimoVolumen = volumen; }
    }

    public class Texture : Object { public int width, height; public TextureWrapMode wrapMode; }

    public class Texture2D : Texture
    {
        readonly Color[] _pixeles;
        public Texture2D(int ancho, int alto, TextureFormat formato, bool mipmaps)
        {
            width = ancho;
            height = alto;
            _pixeles = new Color[ancho * alto];
        }
        public void SetPixel(int x, int y, Color c) => _pixeles[y * width + x] = c;
        public void Apply() { }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int ancho, int alto, int profundidad, RenderTextureFormat formato) { width = ancho; height = alto; }
    }

    public class Sprite : Object
    {
        public Texture2D texture;
        public static Sprite Create(Texture2D tex, Rect rect, Vector2 pivote) => new Sprite { texture = tex };
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public int sortingOrder;
    }

    public class Collider : Component
    {
        internal static readonly List<Collider> Todos = new List<Collider>();
        /// <summary>Radio de la esfera con la que choca.</summary>
        public float radio = 0.5f;
        public bool enabled = true;
        public bool isTrigger;
        internal override void AlAnadir() => Todos.Add(this);
    }

    public class SphereCollider : Collider { }

    public struct RaycastHit
    {
        public float distance;
        public Vector3 point;
        public Collider collider;
        public Transform transform => collider ? collider.transform : null;
    }

    /// <summary>Only sphere colliders: enough for overlaps and for line-of-sight checks.</summary>
    public static class Physics
    {
        static IEnumerable<Collider> Validos(int mascara, QueryTriggerInteraction q) => Collider.Todos
            .Where(c => c && c.gameObject.activeInHierarchy && (mascara & (1 << c.gameObject.layer)) != 0
                        && !(c.isTrigger && q == QueryTriggerInteraction.Ignore));

        /// <summary>
        /// Every collider counts as a sphere of radio at its transform position, and disabled ones
        /// are still hit here, unlike Unity; a sphere that already holds the origin is reported at
        /// distance zero, where Unity's casts skip it.
        /// </summary>
        static IEnumerable<RaycastHit> Impactos(Vector3 origen, float radio, Vector3 dir, float alcance, int mascara, QueryTriggerInteraction q)
        {
            dir = dir.normalized;
            foreach (var c in Validos(mascara, q))
            {
                var hacia = c.transform.position - origen;
                var a = Vector3.Dot(hacia, dir);
                var r = c.radio + radio;
                var d2 = hacia.sqrMagnitude - a * a;
                if (d2 > r * r) continue;
                var t = a - Mathf.Sqrt(r * r - d2);
                if (t < 0f) t = 0f;
                if (a + r < 0f || t > alcance) continue;
                yield return new RaycastHit { distance = t, point = origen + dir * t, collider = c };
            }
        }

        public static bool Raycast(Vector3 origen, Vector3 dir, float alcance, int mascara, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Impactos(origen, 0f, dir, alcance, mascara, q).Any();

        public static bool SphereCast(Vector3 origen, float radio, Vector3 dir, out RaycastHit golpe, float alcance, int mascara, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            golpe = Impactos(origen, radio, dir, alcance, mascara, q).OrderBy(h => h.distance).FirstOrDefault();
            return golpe.collider != null;
        }

        public static int RaycastNonAlloc(Vector3 origen, Vector3 dir, RaycastHit[] salida, float alcance, int mascara, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var n = 0;
            foreach (var h in Impactos(origen, 0f, dir, alcance, mascara, q).Take(salida.Length)) salida[n++] = h;
            return n;
        }

        public static int OverlapSphereNonAlloc(Vector3 centro, float radio, Collider[] salida, int mascara, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var n = 0;
            foreach (var c in Validos(mascara, q))
                if (c.enabled && n < salida.Length && Vector3.Distance(c.transform.position, centro) <= radio + c.radio) salida[n++] = c;
            return n;
        }
    }
}
