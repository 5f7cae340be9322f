// Заглушка движка Unity (namespace UnityEngine): только члены, которые вызывают мод и его хост.
// Это не движок: объекты живут в списке, кадр шагает по вызову хоста, земля - плоскость.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool m_destroyed;

        // копия объекта и его компонентов в заданной точке, с именем "<имя>(Clone)"
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            // Only a GameObject original is handled. A Component, which Unity's Instantiate
            // accepts, becomes null here and throws a NullReferenceException.
            GameObject source = original as GameObject;
            GameObject copy = new GameObject(source.name + "(Clone)");
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            foreach (Component c in source.m_components)
                copy.Attach(c.Copy());
            return (T)(Object)copy;
        }

        public static void Destroy(Object obj)
        {
            if ((object)obj == null) return;
            // Unity defers destruction to the end of the frame, but here the object and its
            // components count as destroyed at once, so == null is true right after the call.
            obj.m_destroyed = true;
            if (!(obj is GameObject go)) return;
            GameObject.s_live.Remove(go);
            foreach (Component c in go.m_components) c.m_destroyed = true;
        }

        // уничтоженный объект равен null, как в Unity
        static bool IsNull(Object o)
        {
            return (object)o == null || o.m_destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    public class GameObject : Object
    {
        // живые объекты сцены
        internal static readonly List<GameObject> s_live = new List<GameObject>();

        public Transform transform = new Transform();
        internal readonly List<Component> m_components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            s_live.Add(this);
        }

        // последний созданный живой объект с этим именем
        public static GameObject Find(string name)
        {
            for (int i = s_live.Count - 1; i >= 0; i--)
                if (s_live[i].name == name) return s_live[i];
            return null;
        }

        public T GetComponent<T>() where T : Component
        {
            foreach (Component c in m_components)
                if (c is T t) return t;
            return null;
        }

        // как в Unity: у поведения сразу вызывается Awake
        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T();
            Attach(c);
            return c;
        }

        internal void Attach(Component c)
        {
            c.gameObject = this;
            m_components.Add(c);
            // Unity also calls OnEnable after Awake on an active object, but this stub calls only
            // Awake.
            if (c is MonoBehaviour) MonoBehaviour.Call(c, "Awake");
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        // поля копируются как есть; владельца ставит Attach
        internal Component Copy()
        {
            // MemberwiseClone is shallow, so reference fields stay shared with the original, while
            // Unity's Instantiate clones the object through serialization.
            return (Component)MemberwiseClone();
        }
    }

    public class Transform
    {
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
    }

    public class MonoBehaviour : Component
    {
        // один кадр: frameCount растёт, затем Update каждого живого поведения
        public static void StepFrame()
        {
            Time.frameCount++;
            // Unity calls Start once before a behaviour's first Update, but this stub never calls
            // Start.
            foreach (GameObject go in GameObject.s_live.ToArray())
                foreach (Component c in go.m_components.ToArray())
                    if (c is MonoBehaviour && !c.m_destroyed) Call(c, "Update");
        }

        // Awake и Update ищутся по имени, как их зовёт Unity
        internal static void Call(Component c, string method)
        {
            MethodInfo m = c.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m != null) m.Invoke(c, null);
        }
    }

    public static class Time
    {
        public static int frameCount { get; internal set; }
    }

    public static class Debug
    {
        public static void LogWarning(object message)
        {
            Console.WriteLine(message);
        }
    }

    public static class Mathf
    {
        public static int Max(int a, int b) { return Math.Max(a, b); }
        public static int Min(int a, int b) { return Math.Min(a, b); }
        public static float Max(float a, float b) { return Math.Max(a, b); }
        public static float Pow(float f, float p) { return MathF.Pow(f, p); }
    }

    public static class Random
    {
        static readonly System.Random s_random = new System.Random();

        // max не входит
        public static int Range(int min, int max)
        {
            return s_random.Next(min, max);
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 up { get { return new Vector3(0f, 1f, 0f); } }
        public static Vector3 down { get { return new Vector3(0f, -1f, 0f); } }

        public float sqrMagnitude { get { return x * x + y * y + z * z; } }

        public Vector3 normalized
        {
            get
            {
                float m = MathF.Sqrt(sqrMagnitude);
                return m > 1e-5f ? this * (1f / m) : new Vector3(0f, 0f, 0f);
            }
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:0.00}, {1:0.00}, {2:0.00})", x, y, z);
        }
    }

    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

        // поворот, при котором ось Z смотрит вдоль forward, а верх - вверх: рыскание, затем тангаж
        public static Quaternion LookRotation(Vector3 forward)
        {
            Vector3 f = forward.normalized;
            float yaw = MathF.Atan2(f.x, f.z) * 0.5f;
            float pitch = -MathF.Asin(Math.Clamp(f.y, -1f, 1f)) * 0.5f;
            float sy = MathF.Sin(yaw), cy = MathF.Cos(yaw), sp = MathF.Sin(pitch), cp = MathF.Cos(pitch);
            return new Quaternion(cy * sp, sy * cp, -sy * sp, cy * cp);
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
    }

    public static class LayerMask
    {
        // слои, известные заглушке; бит слоя - его номер в списке
        static readonly string[] s_layers = { "Default", "static_solid", "terrain" };

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames)
            {
                int i = Array.IndexOf(s_layers, n);
                if (i >= 0) mask |= 1 << i;
            }
            return mask;
        }
    }

    public static class Physics
    {
        // высота плоской земли на слое terrain; null - земли нет
        public static float? groundHeight;

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            Vector3 d = direction.normalized;
            if (groundHeight == null || (layerMask & LayerMask.GetMask("terrain")) == 0 || d.y >= 0f) return false;
            float distance = (origin.y - groundHeight.Value) / -d.y;
            if (distance < 0f || distance > maxDistance) return false;
            hitInfo.point = origin + d * distance;
            return true;
        }
    }
}
