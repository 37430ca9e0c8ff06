// Stand-in for the Unity engine: not Unity itself, only the members that the game's scripts and the player call.
// Frames run on simulated time; scenes are built by the player (the host) through Engine.scenes.
using System;
using System.Collections;
using System.Reflection;
using System.Text.Json;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>
        /// The position and rotation arguments are ignored here, unlike Unity, which places the
        /// clone there; and components are shallow copies, so apart from Button onClick listeners,
        /// fields referring to objects inside the original still point at the original, where Unity
        /// redirects them to the clone.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            Dictionary<Object, Object> copies = new Dictionary<Object, Object>();
            GameObject clone = Copy(original, copies);
            clone.name = original.name + "(Clone)";
            foreach (Object copy in copies.Values)
            {
                if (copy is UI.Button button)
                {
                    button.onClick = button.onClick.Copy(copies);
                }
            }
            return clone;
        }

        static GameObject Copy(GameObject original, Dictionary<Object, Object> copies)
        {
            GameObject clone = new GameObject(original.name);
            clone.activeSelf = original.activeSelf;
            copies[original] = clone;
            foreach (Component component in original.components)
            {
                if (component is not Transform)
                {
                    Component copy = component.Copy(clone);
                    clone.components.Add(copy);
                    copies[component] = copy;
                }
            }
            foreach (Transform child in original.transform.children)
            {
                Copy(child.gameObject, copies).transform.SetParent(clone.transform, false);
            }
            return clone;
        }

        public static void Destroy(GameObject gameObject) => Engine.toDestroy.Add(gameObject);

        public static void DontDestroyOnLoad(GameObject gameObject) => gameObject.kept = true;
    }

    public class GameObject : Object
    {
        public bool activeSelf = true;
        public bool kept;
        public List<Component> components = new List<Component>();
        public Transform transform;

        public GameObject(string name)
        {
            this.name = name;
            // Every GameObject here gets a RectTransform, whereas Unity gives a new GameObject a
            // plain Transform.
            transform = AddComponent<RectTransform>();
            Engine.world.Add(this);
        }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            foreach (Component component in components)
            {
                if (component is T found)
                {
                    return found;
                }
            }
            return null;
        }

        public static GameObject Find(string name) => Engine.world.Find(gameObject => gameObject.name == name && gameObject.activeInHierarchy);
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();

        public Component Copy(GameObject owner)
        {
            Component copy = (Component)MemberwiseClone();
            copy.gameObject = owner;
            return copy;
        }
    }

    public class Transform : Component
    {
        public Transform parent;
        public List<Transform> children = new List<Transform>();
        public Vector3 localScale = Vector3.one;
        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            parent?.children.Remove(this);
            parent = newParent;
            parent?.children.Add(this);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        public bool started;

        public void StartCoroutine(IEnumerator routine) => Engine.Step(this, routine);

        public void Call(string method)
        {
            MethodInfo info = GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            info?.CreateDelegate<Action>(this)();
        }
    }

    public class Animator : Behaviour
    {
        public string state;

        public void Play(string stateName) => state = stateName;
    }

    public class AudioSource : Behaviour
    {
        public bool mute;

        public void PlayOneShot(AudioClip clip)
        {
            if (!mute)
            {
                Console.WriteLine("Sound: " + clip.name);
            }
        }
    }

    public class AudioClip : Object
    {
    }

    public class Sprite : Object
    {
    }

    public class TextAsset : Object
    {
        public string text;
    }

    public class WaitForSeconds
    {
        public float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    /// <summary>
    /// Equality here is the record's exact comparison of all four floats, whereas Unity's Color ==
    /// treats nearly equal colors as equal, so colors that differ only by a tiny rounding error
    /// compare unequal here but equal in Unity.
    /// </summary>
    public record struct Color(float r, float g, float b, float a = 1f);

    public record struct Vector2(float x, float y)
    {
        public static Vector2 zero => new Vector2(0, 0);

        public static implicit operator Vector3(Vector2 vector) => new Vector3(vector.x, vector.y, 0);
    }

    public record struct Vector3(float x, float y, float z)
    {
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
    }

    public struct Quaternion
    {
        public static Quaternion identity => new Quaternion();
    }

    public enum KeyCode
    {
        Escape
    }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) => Engine.keys.Contains(key);
    }

    public static class Mathf
    {
        public static int RoundToInt(float value) => (int)Math.Round(value);
    }

    public static class Random
    {
        static System.Random random = new System.Random();

        public static int Range(int min, int max) => random.Next(min, max);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine("Log: " + message);
    }

    public static class Application
    {
        public static void Quit()
        {
            Console.WriteLine("Quit");
            Engine.quit = true;
        }

        public static void OpenURL(string url) => Console.WriteLine("Open URL: " + url);
    }

    public static class PlayerPrefs
    {
        public static Dictionary<string, string> prefs;

        static string PrefsFile() => Environment.GetEnvironmentVariable("PLAYER_PREFS") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".wordgame-prefs.json");

        //Read from the file at the player's start.
        static Dictionary<string, string> Prefs()
        {
            if (prefs == null)
            {
                prefs = File.Exists(PrefsFile()) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(PrefsFile())) : new Dictionary<string, string>();
            }
            return prefs;
        }

        public static int GetInt(string key) => int.TryParse(GetString(key), out int value) ? value : 0;

        public static void SetInt(string key, int value) => Prefs()[key] = value.ToString();

        public static string GetString(string key) => Prefs().GetValueOrDefault(key, "");

        public static void SetString(string key, string value) => Prefs()[key] = value;

        public static void Save() => File.WriteAllText(PrefsFile(), JsonSerializer.Serialize(Prefs()));
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            if (typeof(T) == typeof(TextAsset))
            {
                return File.Exists(file + ".json") ? new TextAsset { name = path, text = File.ReadAllText(file + ".json") } as T : null;
            }
            return File.Exists(file + ".png") ? new Sprite { name = Path.GetFileName(path) } as T : null;
        }
    }

    public static class JsonUtility
    {
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, new JsonSerializerOptions { IncludeFields = true });
    }

    //********************* HOST: FRAMES AND SCENES *************************//
    public static class Engine
    {
        public static List<GameObject> world = new List<GameObject>();
        public static List<GameObject> toDestroy = new List<GameObject>();
        public static HashSet<KeyCode> keys = new HashSet<KeyCode>();
        public static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        public static string sceneToLoad;
        public static bool quit;
        static double time;
        static List<(MonoBehaviour owner, IEnumerator routine, double resume)> routines = new List<(MonoBehaviour, IEnumerator, double)>();

        public static void Frame(float deltaTime)
        {
            time += deltaTime;
            // Start and Update run for every MonoBehaviour on an active object even when its
            // enabled is false, unlike Unity, which skips disabled behaviours; Awake, OnEnable and
            // OnDisable are never called here.
            foreach (MonoBehaviour behaviour in Behaviours())
            {
                if (!behaviour.started)
                {
                    behaviour.started = true;
                    behaviour.Call("Start");
                }
            }
            foreach (MonoBehaviour behaviour in Behaviours())
            {
                behaviour.Call("Update");
            }
            foreach ((MonoBehaviour owner, IEnumerator routine, double resume) entry in routines.ToArray())
            {
                if (time >= entry.resume)
                {
                    routines.Remove(entry);
                    // A coroutine keeps running while its owner stays in the world, even if the
                    // object is inactive, whereas Unity stops coroutines when their object is
                    // deactivated.
                    if (world.Contains(entry.owner.gameObject))
                    {
                        Step(entry.owner, entry.routine);
                    }
                }
            }
            //End of frame
            foreach (GameObject gameObject in toDestroy)
            {
                Remove(gameObject);
            }
            toDestroy.Clear();
            keys.Clear();
            if (sceneToLoad != null)
            {
                string scene = sceneToLoad;
                sceneToLoad = null;
                foreach (GameObject gameObject in world.ToArray())
                {
                    if (gameObject.transform.parent == null && !gameObject.kept)
                    {
                        Remove(gameObject);
                    }
                }
                // A scene name missing from scenes throws KeyNotFoundException here, after the old
                // objects are already removed, whereas Unity logs an error and leaves the current
                // scene.
                scenes[scene]();
            }
        }

        public static void Step(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine.MoveNext())
            {
                routines.Add((owner, routine, time + (routine.Current is WaitForSeconds wait ? wait.seconds : 0)));
            }
        }

        static List<MonoBehaviour> Behaviours()
        {
            List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
            foreach (GameObject gameObject in world.ToArray())
            {
                if (gameObject.activeInHierarchy)
                {
                    foreach (Component component in gameObject.components)
                    {
                        if (component is MonoBehaviour behaviour)
                        {
                            behaviours.Add(behaviour);
                        }
                    }
                }
            }
            return behaviours;
        }

        //A prefab is an asset: out of the scene until it is instantiated.
        public static void Prefab(GameObject gameObject)
        {
            world.Remove(gameObject);
            foreach (Transform child in gameObject.transform.children)
            {
                Prefab(child.gameObject);
            }
        }

        static void Remove(GameObject gameObject)
        {
            if (!world.Remove(gameObject))
            {
                return;
            }
            foreach (Transform child in gameObject.transform.children.ToArray())
            {
                Remove(child.gameObject);
            }
            foreach (Component component in gameObject.components)
            {
                (component as MonoBehaviour)?.Call("OnDestroy");
            }
            gameObject.transform.SetParent(null, false);
        }

        //A new start of the player: nothing of an earlier run is left.
        public static void Reset()
        {
            foreach (GameObject gameObject in world.ToArray())
            {
                Remove(gameObject);
            }
            routines.Clear();
            toDestroy.Clear();
            keys.Clear();
            sceneToLoad = null;
            PlayerPrefs.prefs = null;
            quit = false;
            time = 0;
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);

        public void Invoke()
        {
            foreach (UnityAction listener in listeners.ToArray())
            {
                listener();
            }
        }

        //A listener on a component of the copied object calls the same component of the copy.
        public UnityEvent Copy(Dictionary<Object, Object> copies)
        {
            UnityEvent copy = new UnityEvent();
            foreach (UnityAction listener in listeners)
            {
                copy.AddListener(listener.Target is Object target && copies.TryGetValue(target, out Object copied) ? listener.Method.CreateDelegate<UnityAction>(copied) : listener);
            }
            return copy;
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text = "";
    }

    public class Image : Behaviour
    {
        public Sprite sprite;
        public Color color = new Color(1, 1, 1);
        public float fillAmount = 1;
    }

    public class Button : Behaviour
    {
        public bool interactable = true;
        public UnityEvent onClick = new UnityEvent();
    }

    public class GridLayoutGroup : Behaviour
    {
        public int constraintCount;
        public Vector2 cellSize;
        public Vector2 spacing;
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => Engine.sceneToLoad = sceneName;
    }
}
