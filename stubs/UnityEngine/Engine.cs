// Stand-in for the Unity engine: not the engine. The frame loop, for the host (the example and the tests):
// load a scene from a build action, step one frame, click for the next frame. Also Input, PlayerPrefs,
// Application, SceneManager and Debug.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static Action buildScene;
        internal static string sceneName;
        internal static bool building, reloading;
        internal static int frame;
        internal static bool mouseDown;
        internal static GameObject clickedUI;

        /// <summary>Builds the scene with the given action (again on each reload), then wakes it.</summary>
        public static void LoadScene(string name, Action build)
        {
            sceneName = name;
            buildScene = build;
            Reload();
        }

        /// <summary>A prefab: an object kept out of the scene, for Instantiate to copy.</summary>
        public static GameObject Prefab(string name) => new GameObject(name) { prefab = true };

        /// <summary>A tap for the next frame: on the game, or on a UI object (pressing its button).</summary>
        public static void Click(GameObject ui = null)
        {
            mouseDown = true;
            clickedUI = ui;
        }

        public static void Step(float deltaTime)
        {
            frame++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Physics.Simulate(deltaTime);

            if (clickedUI != null && clickedUI.running)
                clickedUI.GetComponent<Button>()?.onClick.Invoke();

            List<MonoBehaviour> behaviours = objects.Where(o => o.running).SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (!behaviour.started && behaviour.enabled && !behaviour.destroyed && behaviour.gameObject.running)
                {
                    behaviour.started = true;
                    Call(behaviour, "Start");
                }
            }
            foreach (MonoBehaviour behaviour in behaviours)
                if (behaviour.started && behaviour.enabled && !behaviour.destroyed && behaviour.gameObject.running)
                    Call(behaviour, "Update");

            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                if (!coroutine.owner || !coroutine.owner.gameObject.running)
                    coroutines.Remove(coroutine);
                else if (coroutine.frame < frame && Time.time >= coroutine.until && coroutines.Contains(coroutine))
                    Advance(coroutine);
            }

            mouseDown = false;
            clickedUI = null;
            if (reloading)
                Reload();
        }

        static void Reload()
        {
            reloading = false;
            foreach (GameObject gameObject in objects.ToArray())
                Destroy(gameObject);
            coroutines.Clear();
            building = true;
            buildScene();
            building = false;
            foreach (GameObject gameObject in objects.ToArray())
                if (gameObject.running)
                    foreach (Component component in gameObject.components.ToArray())
                        Wake(component);
        }

        internal static void Wake(Component component)
        {
            if (component is MonoBehaviour behaviour && !behaviour.awoken)
            {
                behaviour.awoken = true;
                Call(behaviour, "Awake");
            }
        }

        internal static void WakeTree(GameObject gameObject)
        {
            foreach (Component component in gameObject.components.ToArray())
                Wake(component);
            foreach (Transform child in gameObject.transform.children.ToArray())
                if (child.gameObject.activeSelf)
                    WakeTree(child.gameObject);
        }

        /// <summary>Calls a life-cycle or message method by name, private ones too, as Unity does.</summary>
        internal static void Call(MonoBehaviour behaviour, string method, params object[] arguments)
        {
            Type type = behaviour.GetType();
            if (!methods.TryGetValue((type, method), out MethodInfo info))
                methods[(type, method)] = info = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try
            {
                info?.Invoke(behaviour, info.GetParameters().Length == 0 ? null : arguments);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            // On an inactive object this returns null silently, where Unity logs an error and
            // starts nothing.
            if (!owner.gameObject.running)
                return null;
            Coroutine coroutine = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(coroutine);
            Advance(coroutine);
            return coroutine;
        }

        // Runs to the next yield: null waits for the next frame, WaitForSeconds for its time.
        static void Advance(Coroutine coroutine)
        {
            if (!coroutine.routine.MoveNext())
            {
                coroutines.Remove(coroutine);
                return;
            }
            coroutine.frame = frame;
            coroutine.until = coroutine.routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0;
        }

        /// <summary>
        /// Destruction happens at once here, whereas Unity's Object.Destroy waits until the end of
        /// the current frame.
        /// </summary>
        internal static void Destroy(Object obj)
        {
            if (obj is GameObject gameObject)
            {
                foreach (Transform child in gameObject.transform.children.ToArray())
                    Destroy(child.gameObject);
                foreach (Component component in gameObject.components)
                    component.destroyed = true;
                gameObject.transform.AttachTo(null);
                objects.Remove(gameObject);
            }
            else if (obj is Component component && !(obj is Transform))
                component.gameObject.components.Remove(component);
            if (obj != null)
                obj.destroyed = true;
        }

        /// <summary>A live copy of the object's whole GameObject, public fields copied, woken before it returns.</summary>
        internal static T Clone<T>(T original) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component).gameObject;
            Dictionary<Object, Object> copies = new Dictionary<Object, Object>();
            GameObject copy = CloneTree(source, null, copies);
            copy.name = source.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in copies)
                if (pair.Key is Component component && !(component is Transform))
                    CopyFields(component, (Component)pair.Value, copies);
            if (copy.running)
                WakeTree(copy);
            return (T)copies[original];
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> copies)
        {
            GameObject copy = new GameObject(source.name) { layer = source.layer };
            copy.SetActive(source.activeSelf);
            copies[source] = copy;
            copies[source.transform] = copy.transform;
            copy.transform.AttachTo(parent);
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (Component component in source.components)
            {
                if (component is Transform)
                    continue;
                Component componentCopy = (Component)Activator.CreateInstance(component.GetType());
                copy.Attach(componentCopy);
                copies[component] = componentCopy;
            }
            foreach (Transform child in source.transform.children)
                CloneTree(child.gameObject, copy.transform, copies);
            return copy;
        }

        // The game's own components get their public fields copied; the engine's get all their state.
        static void CopyFields(Component source, Component copy, Dictionary<Object, Object> copies)
        {
            if (source is Behaviour behaviour)
                ((Behaviour)copy).enabled = behaviour.enabled;
            for (Type type = source.GetType(); type != typeof(MonoBehaviour) && type != typeof(Behaviour) && type != typeof(Component); type = type.BaseType)
            {
                BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly;
                if (type.Assembly == typeof(Engine).Assembly)
                    flags |= BindingFlags.NonPublic;
                foreach (FieldInfo field in type.GetFields(flags))
                {
                    object value = field.GetValue(source);
                    if (value is Object reference && copies.TryGetValue(reference, out Object referenceCopy))
                        value = referenceCopy;
                    field.SetValue(copy, value);
                }
            }
        }
    }

    public static class Input
    {
        /// <summary>
        /// Only the left button is ever reported down, and only for the stepped frame after
        /// Engine.Click, unlike Unity, which tracks all the mouse buttons.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && Engine.mouseDown;
    }

    /// <summary>Kept in memory for the run.</summary>
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public static float GetFloat(string key, float defaultValue) => floats.TryGetValue(key, out float value) ? value : defaultValue;
        public static void SetFloat(string key, float value) => floats[key] = value;
        public static void DeleteAll() => floats.Clear();
    }

    public static class Application
    {
        /// <summary>
        /// This always gives 0 in this stub, unlike Unity, where it reports the index of the level
        /// last loaded.
        /// </summary>
        public static int loadedLevel => 0;

        /// <summary>Rebuilds the scene at the end of the frame.</summary>
        public static void LoadLevel(int index) => Engine.reloading = true;
    }

    public static class Debug
    {
        public static void LogWarning(object message) => Console.WriteLine("warning: " + message);
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        /// <summary>
        /// The scene carries only its name here; Unity's Scene also has a build index, path and
        /// loaded state.
        /// </summary>
        public static Scene GetActiveScene() => new Scene { name = Engine.sceneName };
    }
}
