// Stand-in for UnityEngine (the engine is not available here): a plain object and component
// model with the math the plug-in calls. No rendering; frames are advanced by the host (Time.Avanzar).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideAndDontSave = 61 }
    public enum SystemLanguage { English = 10, Spanish = 34, Unknown = 42 }
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5 }
    public enum RenderTextureFormat { ARGB32 = 0 }
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2 }
    public enum LightType { Spot, Directional, Point }
    public enum Space { World, Self }
    public enum TextureWrapMode { Repeat, Clamp }

    public static class Application
    {
        public static SystemLanguage systemLanguage = SystemLanguage.English;
    }

    public static class Time
    {
        public static float time, deltaTime = 1f / 60f, unscaledTime, unscaledDeltaTime = 1f / 60f;

        /// <summary>Lo llama el anfitrión (ejemplo o pruebas) al pasar un cuadro.</summary>
        public static void Avanzar(float dt)
        {
            // Here deltaTime always equals unscaledDeltaTime, since there is no time scale.
            deltaTime = unscaledDeltaTime = dt;
            time += dt;
            unscaledTime += dt;
        }
    }

    public static class Random
    {
        /// <summary>
        /// The seed is a fixed value, so every run gives the same sequence, unlike Unity, which
        /// seeds its generator at startup.
        /// </summary>
        static System.Random _azar = new System.Random(1);
        public static int Range(int min, int max) => max <= min ? min : _azar.Next(min, max);
        /// <summary>
        /// NextDouble never returns 1, so max itself is never produced here; Unity's float Range
        /// can return max.
        /// </summary>
        public static float Range(float min, float max) => min + (float)_azar.NextDouble() * (max - min);
        public static float value => (float)_azar.NextDouble();
        public static Vector2 insideUnitCircle
        {
            get
            {
                var a = Range(0f, 2f * Mathf.PI);
                var r = Mathf.Sqrt(value);
                return new Vector2(Mathf.Cos(a) * r, Mathf.Sin(a) * r);
            }
        }
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Rad2Deg = 180f / PI, Deg2Rad = PI / 180f;
        public static float Abs(float v) => Math.Abs(v);
        public static int Abs(int v) => Math.Abs(v);
        public static float Sin(float v) => (float)Math.Sin(v);
        public static float Cos(float v) => (float)Math.Cos(v);
        public static float Atan(float v) => (float)Math.Atan(v);
        public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
        public static float Tan(float v) => (float)Math.Tan(v);
        public static float Sqrt(float v) => (float)Math.Sqrt(v);
        public static float Exp(float v) => (float)Math.Exp(v);
        public static float Max(float a, float b) => a > b ? a : b;
        public static float Min(float a, float b) => a < b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;
        public static int Min(int a, int b) => a < b ? a : b;
        public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
        public static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;
        public static float Clamp01(float v) => Clamp(v, 0f, 1f);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float InverseLerp(float a, float b, float v) => a == b ? 0f : Clamp01((v - a) / (b - a));
        public static float MoveTowards(float a, float b, float d) => Abs(b - a) <= d ? b : a + Math.Sign(b - a) * d;
        public static float SmoothStep(float a, float b, float t) { t = Clamp01(t); t = t * t * (3f - 2f * t); return a + (b - a) * t; }
        public static int RoundToInt(float v) => (int)Math.Round(v, MidpointRounding.ToEven);
        public static int CeilToInt(float v) => (int)Math.Ceiling(v);
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0, 0);
        public static Vector2 one => new Vector2(1, 1);
        public float magnitude => Mathf.Sqrt(x * x + y * y);
        public Vector2 normalized => magnitude > 1e-5f ? this * (1f / magnitude) : zero;
        public static float Distance(Vector2 a, Vector2 b) => Mathf.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y));
        public static Vector2 operator *(Vector2 a, float f) => new Vector2(a.x * f, a.y * f);
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
        public override string ToString() => $"({x:0.00}, {y:0.00})";
    }

    public struct Vector3 : IEquatable<Vector3>
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public Vector3(float x, float y) : this(x, y, 0) { }
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 forward => new Vector3(0, 0, 1);
        public static Vector3 right => new Vector3(1, 0, 0);
        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => Mathf.Sqrt(sqrMagnitude);
        public Vector3 normalized { get { var m = magnitude; return m > 1e-5f ? this / m : zero; } }
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) { t = Mathf.Clamp01(t); return a + (b - a) * t; }
        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static Vector3 ProjectOnPlane(Vector3 v, Vector3 n)
        {
            var m = n.sqrMagnitude;
            return m < 1e-6f ? v : v - n * (Dot(v, n) / m);
        }
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.x * f, a.y * f, a.z * f);
        public static Vector3 operator *(float f, Vector3 a) => a * f;
        public static Vector3 operator /(Vector3 a, float f) => new Vector3(a.x / f, a.y / f, a.z / f);
        public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 1e-10f;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public bool Equals(Vector3 o) => this == o;
        public override bool Equals(object o) => o is Vector3 v && this == v;
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => $"({x:0.00}, {y:0.00}, {z:0.00})";
    }

    public struct Vector4
    {
        public float x, y, z, w;
        public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static implicit operator Vector3(Vector4 v) => new Vector3(v.x, v.y, v.z);
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        public static Quaternion AngleAxis(float grados, Vector3 eje)
        {
            eje = eje.normalized;
            var m = grados * Mathf.Deg2Rad * 0.5f;
            var s = Mathf.Sin(m);
            return new Quaternion(eje.x * s, eje.y * s, eje.z * s, Mathf.Cos(m));
        }

        // Unity's order: Z, then X, then Y.
        public static Quaternion Euler(float x, float y, float z) =>
            AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);
        public static Quaternion Euler(Vector3 e) => Euler(e.x, e.y, e.z);

        public static Quaternion LookRotation(Vector3 delante) => LookRotation(delante, Vector3.up);
        /// <summary>
        /// The up vector is ignored here, so the result never rolls; Unity's LookRotation aligns it
        /// with the given up.
        /// </summary>
        public static Quaternion LookRotation(Vector3 delante, Vector3 arriba)
        {
            if (delante.sqrMagnitude < 1e-8f) return identity;
            var f = delante.normalized;
            var horizontal = Mathf.Sqrt(f.x * f.x + f.z * f.z);
            var guinada = (float)Math.Atan2(f.x, f.z) * Mathf.Rad2Deg;
            var cabeceo = -(float)Math.Atan2(f.y, horizontal) * Mathf.Rad2Deg;
            return Euler(cabeceo, guinada, 0f);
        }

        public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

        public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
        {
            t = Mathf.Clamp01(t);
            var d = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
            if (d < 0) { b = new Quaternion(-b.x, -b.y, -b.z, -b.w); d = -d; }
            // This interpolates the components linearly and then normalizes, so the angular speed
            // is not constant as in Unity's spherical Slerp.
            var r = new Quaternion(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t, a.w + (b.w - a.w) * t);
            var m = Mathf.Sqrt(r.x * r.x + r.y * r.y + r.z * r.z + r.w * r.w);
            return new Quaternion(r.x / m, r.y / m, r.z / m, r.w / m);
        }

        /// <summary>
        /// Here z always comes back as 0, so roll is lost; Unity returns all three angles.
        /// </summary>
        public Vector3 eulerAngles
        {
            get
            {
                var f = this * Vector3.forward;
                var guinada = (float)Math.Atan2(f.x, f.z) * Mathf.Rad2Deg;
                var cabeceo = -(float)Math.Atan2(f.y, Mathf.Sqrt(f.x * f.x + f.z * f.z)) * Mathf.Rad2Deg;
                return new Vector3((cabeceo + 360f) % 360f, (guinada + 360f) % 360f, 0f);
            }
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
            a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var u = new Vector3(q.x, q.y, q.z);
            var t = Vector3.Cross(u, v) * 2f;
            return v + t * q.w + Vector3.Cross(u, t);
        }
    }

    /// <summary>Only a translation, rotation and scale, which is all the plug-in composes.</summary>
    public struct Matrix4x4
    {
        public Vector3 posicion;
        public Quaternion rotation;
        public Vector3 lossyScale;
        /// <summary>
        /// Columns other than 3 come back as zero here; in Unity they hold the rotated and scaled
        /// axes.
        /// </summary>
        public Vector4 GetColumn(int i) => i == 3 ? new Vector4(posicion.x, posicion.y, posicion.z, 1f) : default;
        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b) => new Matrix4x4
        {
            posicion = a.posicion + a.rotation * Vector3.Scale(a.lossyScale, b.posicion),
            rotation = a.rotation * b.rotation,
            lossyScale = Vector3.Scale(a.lossyScale, b.lossyScale),
        };
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color black => new Color(0, 0, 0);
        public static Color white => new Color(1, 1, 1);
        public static Color red => new Color(1, 0, 0);
        public static Color yellow => new Color(1, 0.92f, 0.016f);
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float w, float h) { this.x = x; this.y = y; width = w; height = h; }
    }

    public struct Bounds
    {
        public Vector3 center, extents;
        public Bounds(Vector3 centro, Vector3 tamano) { center = centro; extents = tamano * 0.5f; }
        public void Encapsulate(Bounds b)
        {
            var min = new Vector3(Math.Min(center.x - extents.x, b.center.x - b.extents.x), Math.Min(center.y - extents.y, b.center.y - b.extents.y), Math.Min(center.z - extents.z, b.center.z - b.extents.z));
            var max = new Vector3(Math.Max(center.x + extents.x, b.center.x + b.extents.x), Math.Max(center.y + extents.y, b.center.y + b.extents.y), Math.Max(center.z + extents.z, b.center.z + b.extents.z));
            center = (min + max) * 0.5f;
            extents = (max - min) * 0.5f;
        }
    }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
        /// <summary>
        /// Names map to fixed indices in this list and unknown names add no bit; Unity reads layer
        /// names from the project's layer settings.
        /// </summary>
        static readonly string[] Capas = { "Default", "TransparentFX", "Ignore Raycast", "Player", "Enemy", "PhysGrabObject" };
        public static int GetMask(params string[] nombres) => nombres.Select(n => Array.IndexOf(Capas, n)).Where(i => i >= 0).Aggregate(0, (m, i) => m | 1 << i);
    }

    public class Object
    {
        static int _siguienteId;
        readonly int _id = ++_siguienteId;
        internal bool destruido;
        public string name = "";
        public HideFlags hideFlags;

        public int GetInstanceID() => _id;
        public static implicit operator bool(Object o) => o is not null && !o.destruido;

        public static void Destroy(Object o)
        {
            // Destruction takes effect at once here; Unity defers it to the end of the frame.
            if (o is null || o.destruido) return;
            o.destruido = true;
            if (o is GameObject go)
            {
                GameObject.Escena.Remove(go);
                foreach (var hijo in go.transform.hijos.ToArray()) Destroy(hijo.gameObject);
                go.transform.SetParent(null, false);
                foreach (var c in go.componentes.ToArray()) c.destruido = true;
            }
            else if (o is Component c) c.gameObject.componentes.Remove(c);
        }

        /// <summary>
        /// The delay is ignored and the object is destroyed at once; Unity waits that many seconds.
        /// </summary>
        public static void Destroy(Object o, float segundos) => Destroy(o);
        /// <summary>
        /// This does nothing here, since the stub has no scene loading.
        /// </summary>
        public static void DontDestroyOnLoad(Object o) { }
        public override string ToString() => name;
    }

    public class GameObject : Object
    {
        internal readonly List<Component> componentes = new List<Component>();
        bool _activo = true;
        public int layer;

        public GameObject() : this("New Game Object") { }
        /// <summary>Every live object, which the host walks to call Update each frame.</summary>
        public static readonly List<GameObject> Escena = new List<GameObject>();

        public GameObject(string nombre)
        {
            name = nombre;
            Escena.Add(this);
            // Every object's transform is a RectTransform here, unlike Unity, which gives a plain
            // Transform outside UI.
            AddComponent<RectTransform>();
        }
        public GameObject(string nombre, params Type[] tipos) : this(nombre)
        {
            foreach (var t in tipos) AddComponent(t);
        }

        public Transform transform => (Transform)componentes[0];
        public GameObject gameObject => this;
        public bool activeSelf => _activo;
        public bool activeInHierarchy => _activo && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// No OnEnable or OnDisable callbacks run here, unlike Unity.
        /// </summary>
        public void SetActive(bool valor) => _activo = valor;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type tipo)
        {
            // No Awake or OnEnable is called here, unlike Unity; only the AlAnadir hook runs.
            var c = (Component)Activator.CreateInstance(tipo, true);
            c.gameObject = this;
            c.name = name;
            componentes.Add(c);
            c.AlAnadir();
            return c;
        }

        public T GetComponent<T>() => componentes.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => componentes.OfType<T>().ToArray();
        public Component GetComponent(Type tipo) => componentes.FirstOrDefault(tipo.IsInstanceOfType);
        public T GetComponentInChildren<T>(bool inactivos = false) => GetComponentsInChildren<T>(inactivos).FirstOrDefault();
        public Component GetComponentInChildren(Type tipo, bool inactivos = false) =>
            Todos(inactivos).SelectMany(g => g.componentes).FirstOrDefault(tipo.IsInstanceOfType);
        public T[] GetComponentsInChildren<T>(bool inactivos = false) => Todos(inactivos).SelectMany(g => g.componentes.OfType<T>()).ToArray();
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        IEnumerable<GameObject> Todos(bool inactivos)
        {
            if (!inactivos && !activeInHierarchy) yield break;
            yield return this;
            foreach (var hijo in transform.hijos)
                foreach (var g in hijo.gameObject.Todos(inactivos)) yield return g;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        internal virtual void AlAnadir() { }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type tipo) => gameObject.GetComponent(tipo);
        public T GetComponentInChildren<T>(bool inactivos = false) => gameObject.GetComponentInChildren<T>(inactivos);
        public Component GetComponentInChildren(Type tipo, bool inactivos = false) => gameObject.GetComponentInChildren(tipo, inactivos);
        public T[] GetComponentsInChildren<T>(bool inactivos = false) => gameObject.GetComponentsInChildren<T>(inactivos);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour { }

    public class Transform : Component
    {
        internal readonly List<Transform> hijos = new List<Transform>();
        Transform _padre;
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get => _padre; set => SetParent(value, true); }
        public int childCount => hijos.Count;
        public Transform GetChild(int i) => hijos[i];

        public void SetParent(Transform padre) => SetParent(padre, true);
        public void SetParent(Transform padre, bool mantenerMundo)
        {
            var pos = position;
            var rot = rotation;
            _padre?.hijos.Remove(this);
            _padre = padre;
            padre?.hijos.Add(this);
            // Only the world position and rotation are kept; Unity also adjusts localScale so that
            // the world scale stays the same.
            if (mantenerMundo) { position = pos; rotation = rot; }
        }

        public Vector3 lossyScale => _padre == null ? localScale : Vector3.Scale(_padre.lossyScale, localScale);

        public Vector3 position
        {
            get => _padre == null ? localPosition : _padre.position + _padre.rotation * Vector3.Scale(_padre.lossyScale, localPosition);
            set
            {
                if (_padre == null) { localPosition = value; return; }
                var s = _padre.lossyScale;
                var l = Quaternion.Inverse(_padre.rotation) * (value - _padre.position);
                localPosition = new Vector3(l.x / s.x, l.y / s.y, l.z / s.z);
            }
        }

        public Quaternion rotation
        {
            get => _padre == null ? localRotation : _padre.rotation * localRotation;
            set => localRotation = _padre == null ? value : Quaternion.Inverse(_padre.rotation) * value;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;
        public void Rotate(float x, float y, float z, Space espacio) => rotation = espacio == Space.World ? Quaternion.Euler(x, y, z) * rotation : rotation * Quaternion.Euler(x, y, z);
        public void LookAt(Vector3 punto) => rotation = Quaternion.LookRotation(punto - position);

        public Matrix4x4 localToWorldMatrix => new Matrix4x4 { posicion = position, rotation = rotation, lossyScale = lossyScale };
        public Matrix4x4 worldToLocalMatrix
        {
            get
            {
                var inv = Quaternion.Inverse(rotation);
                var s = lossyScale;
                var escala = new Vector3(1f / s.x, 1f / s.y, 1f / s.z);
                return new Matrix4x4 { posicion = Vector3.Scale(escala, inv * -position), rotation = inv, lossyScale = escala };
            }
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin, anchorMax, anchoredPosition, sizeDelta, pivot, offsetMin, offsetMax;
    }

}
