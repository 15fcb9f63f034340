// Stand-in do motor Unity (UnityEngine): só os membros que o plugin, o exemplo e os testes chamam.
// Objetos e componentes guardam o que recebem; não há renderização nem hierarquia de posições
// (position e rotation são as do mundo). O laço de frames fica em Engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        /// <summary>Os objetos vivos, para Resources e GameObject.Find.</summary>
        internal static readonly List<Object> Live = new List<Object>();
        internal bool destroyed;
        public string name;

        public Object()
        {
            Live.Add(this);
        }

        /// <summary>Remove o objeto na hora (com filhos e componentes, se for um GameObject).</summary>
        public static void Destroy(Object obj)
        {
            if (obj == null || obj.destroyed) return;
            obj.destroyed = true;
            Live.Remove(obj);
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform) Destroy(child.gameObject);
                foreach (var c in go.components.ToArray()) Destroy(c);
                go.transform.SetParent(null, false);
            }
            else if (obj is Component c)
            {
                c.gameObject.components.Remove(c);
                (c as MonoBehaviour)?.Send("OnDestroy");
            }
        }

        /// <summary>Não há cenas no stand-in: tudo já sobrevive.</summary>
        public static void DontDestroyOnLoad(Object target) { }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public int layer;
        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = components.Contains(typeof(RectTransform));
            transform = (Transform)AddComponent(rect ? typeof(RectTransform) : typeof(Transform));
            foreach (var type in components.Where(t => t != typeof(RectTransform))) AddComponent(type);
        }

        /// <summary>Como na Unity, o Awake de um MonoBehaviour roda dentro do AddComponent.</summary>
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            (c as MonoBehaviour)?.Send("Awake");
            return c;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        public static GameObject Find(string name)
        {
            return Live.OfType<GameObject>().FirstOrDefault(g => g.name == name && g.activeSelf);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponentInChildren<T>()
        {
            var own = gameObject.GetComponent<T>();
            if (own != null) return own;
            foreach (Transform child in transform)
            {
                var found = child.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return default;
        }
    }

    public class Transform : Component, IEnumerable
    {
        readonly List<Transform> children = new List<Transform>();
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        public Transform parent { get; private set; }
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;

        public void SetParent(Transform p, bool worldPositionStays)
        {
            parent?.children.Remove(this);
            parent = p;
            p?.children.Add(this);
        }

        /// <summary>Os filhos, copiados, para que destruir durante o foreach não atrapalhe.</summary>
        public IEnumerator GetEnumerator()
        {
            return children.ToArray().GetEnumerator();
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 sizeDelta, anchorMin, anchorMax, pivot, offsetMin, offsetMax, anchoredPosition;
    }

    /// <summary>Awake, Update, LateUpdate e OnDestroy são achados pelo nome, como na Unity.</summary>
    public class MonoBehaviour : Component
    {
        internal void Send(string message)
        {
            var method = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            // Como na Unity, uma exceção num script vai para o log e o jogo segue.
            try { method?.Invoke(this, null); }
            catch (TargetInvocationException e) { Console.WriteLine(e.InnerException); }
        }
    }

    public sealed class Camera : Component
    {
        public static Camera main => Live.OfType<Camera>().FirstOrDefault();
    }

    public enum RenderMode { ScreenSpaceOverlay, WorldSpace }

    public sealed class Canvas : Component
    {
        public RenderMode renderMode;
        public int sortingOrder;
    }

    public sealed class CanvasGroup : Component
    {
        public float alpha = 1f;
        public bool interactable = true, blocksRaycasts = true;
    }

    public enum TextureFormat { RGBA32 }

    public enum TextureWrapMode { Clamp }

    public sealed class Texture2D : Object
    {
        readonly Color[] pixels;
        readonly int width;
        public TextureWrapMode wrapMode;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color)
        {
            pixels[y * width + x] = color;
        }

        public void Apply() { }
    }

    public static class Time
    {
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
    }

    public static class Application
    {
        public static event Action onBeforeRender;

        internal static void BeforeRender()
        {
            onBeforeRender?.Invoke();
        }

        internal static void Reset()
        {
            onBeforeRender = null;
        }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            return Object.Live.OfType<T>().ToArray();
        }
    }

    public enum KeyCode { None, F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12 }

    public static class Input
    {
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode key)
        {
            return down.Contains(key);
        }

        /// <summary>Quem faz o papel do teclado: a tecla conta como apertada só na próxima frame.</summary>
        public static void Press(KeyCode key)
        {
            down.Add(key);
        }

        internal static void Clear()
        {
            down.Clear();
        }
    }

    /// <summary>O laço de frames do motor; quem faz o papel do jogo chama Step a cada frame.</summary>
    public static class Engine
    {
        public static void Step(float deltaTime)
        {
            Time.unscaledDeltaTime = deltaTime;
            Time.unscaledTime += deltaTime;
            var behaviours = Object.Live.OfType<MonoBehaviour>().ToArray();
            foreach (var b in behaviours) if (!b.destroyed) b.Send("Update");
            foreach (var b in behaviours) if (!b.destroyed) b.Send("LateUpdate");
            Application.BeforeRender();
            Input.Clear();
        }

        /// <summary>Destrói tudo e zera relógio, teclado e XR (os testes dividem esses estáticos).</summary>
        public static void Reset()
        {
            foreach (var go in Object.Live.OfType<GameObject>().ToArray()) Object.Destroy(go);
            Object.Live.Clear();
            Time.unscaledTime = Time.unscaledDeltaTime = 0f;
            Input.Clear();
            Application.Reset();
            XR.XRSettings.isDeviceActive = false;
            XR.InputDevices.buttons.Clear();
        }
    }
}
