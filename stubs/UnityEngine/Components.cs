// Stand-ins for the rest of Unity that the game calls: time, input, log, files, JSON, random, scenes, and
// components that only hold their values. The screen is text on standard output: Debug.Log, the text of a
// TextMeshProUGUI when it changes, the clip an AudioSource plays. No rendering and no real sound.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public class SerializeField : Attribute
    {
    }

    public class HideInInspector : Attribute
    {
    }

    public class MultilineAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public RequireComponent(Type type) { }
    }

    public static class Time
    {
        public static float time, deltaTime, timeScale = 1, fixedDeltaTime = 0.02f;
    }

    public static class Input
    {
        static HashSet<string> down = new HashSet<string>(), held = new HashSet<string>();
        static Dictionary<string, float> axes = new Dictionary<string, float>();
        public static Vector3 mousePosition;

        public static bool GetButtonDown(string name) => down.Contains(name);
        public static bool GetKeyDown(string name) => down.Contains(name);
        public static bool GetButton(string name) => held.Contains(name);
        public static float GetAxisRaw(string name) => axes.TryGetValue(name, out var v) ? v : 0;

        // Set by the start: a held button is down in the first frame after Hold.
        public static void Hold(string name)
        {
            down.Add(name);
            held.Add(name);
        }
        public static void Release(string name) => held.Remove(name);
        public static void SetAxis(string name, float value) => axes[name] = value;
        internal static void EndFrame() => down.Clear();
        internal static void Reset()
        {
            down.Clear();
            held.Clear();
            axes.Clear();
            mousePosition = Vector3.zero;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        /// <summary>
        /// Draws nothing in this stub; Unity draws these lines in the Scene view for the given
        /// duration.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0) { }
        public static void DrawRay(Vector3 start, Vector3 direction, Color color = default, float duration = 0) { }
    }

    public static class Random
    {
        /// <summary>
        /// Seeded with 0, so every run gives the same numbers until InitState is called; Unity
        /// starts from a varying seed.
        /// </summary>
        static System.Random random = new System.Random(0);
        public static void InitState(int seed) => random = new System.Random(seed);
        public static float value => (float)random.NextDouble();
        public static float Range(float min, float max) => min + value * (max - min);
        public static int Range(int min, int max) => min + (int)(random.NextDouble() * (max - min));
    }

    public static class Application
    {
        static string path;
        public static string persistentDataPath
        {
            get => Directory.CreateDirectory(path ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify), "unity3d", "TakeYourLighter")).FullName;
            set => path = value;
        }
        public static void Quit() => Engine.quit = true;
    }

    public static class JsonUtility
    {
        /// <summary>
        /// Built on System.Text.Json, so it also writes public properties and skips private
        /// [SerializeField] fields, unlike Unity's JsonUtility, which keeps only serialized fields.
        /// </summary>
        static JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), options);
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
    }

    public class AsyncOperation
    {
        public float progress;
        public bool isDone;
        internal string scene;
    }

    public static class Screen
    {
        public static int width = 1920, height = 1080;
    }

    public enum CursorLockMode
    {
        None,
        Locked,
        Confined
    }

    public static class Cursor
    {
        public static bool visible = true;
        public static CursorLockMode lockState;
    }

    public static class RenderSettings
    {
        public static Color ambientLight;
    }

    public static class QualitySettings
    {
        public static int pixelLightCount;
    }

    public class Sprite : Object
    {
    }

    public class AudioClip : Object
    {
    }

    public class RenderTexture : Object
    {
        public int width, height;
    }

    public class Animator : Behaviour
    {
        [NonSerialized] public Dictionary<string, object> parameters = new Dictionary<string, object>();
        public void SetFloat(string name, float value) => parameters[name] = value;
        public void SetBool(string name, bool value) => parameters[name] = value;
        public void SetInteger(string name, int value) => parameters[name] = value;
        /// <summary>
        /// The trigger stays true here; Unity resets a trigger once a transition consumes it.
        /// </summary>
        public void SetTrigger(string name) => parameters[name] = true;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float pitch = 1, volume = 1;
        public void Play() => Console.WriteLine(name + " plays " + (clip == null ? "nothing" : clip.name));
        /// <summary>
        /// Stop does nothing in this stub; Unity halts playback.
        /// </summary>
        public void Stop() { }
    }

    public class SpriteRenderer : Behaviour
    {
        public Sprite sprite;
        public string sortingLayerName = "Default";
    }

    public class LineRenderer : Behaviour
    {
        [NonSerialized] List<Vector3> points = new List<Vector3>();
        public int positionCount
        {
            get => points.Count;
            set => points = Enumerable.Range(0, value).Select(i => i < points.Count ? points[i] : Vector3.zero).ToList();
        }
        public void SetPosition(int index, Vector3 position) => points[index] = position;
        public Vector3 GetPosition(int index) => points[index];
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5;
        public RenderTexture targetTexture;
        public static Camera main => Engine.objects.FirstOrDefault(o => o.activeInHierarchy && o.tag == "MainCamera")?.GetComponent<Camera>();

        /// <summary>
        /// Treats the camera as orthographic and ignores its rotation; Unity also handles
        /// perspective cameras and rotation.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            float w = targetTexture == null ? Screen.width : targetTexture.width, h = targetTexture == null ? Screen.height : targetTexture.height;
            return transform.position + new Vector3((p.x / w - 0.5f) * 2 * orthographicSize * w / h, (p.y / h - 0.5f) * 2 * orthographicSize, p.z);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        static List<(string name, Action build)> scenes = new List<(string, Action)>();
        static Scene active;
        static AsyncOperation pending;

        // Set by the start: the scenes in build order, each built by its builder.
        public static void AddScene(string name, Action build) => scenes.Add((name, build));
        public static Scene GetActiveScene() => active;
        public static AsyncOperation LoadSceneAsync(string sceneName) => pending = new AsyncOperation { scene = sceneName };

        /// <summary>
        /// Loads the scene at once, inside the call; Unity's LoadScene finishes loading in the next
        /// frame.
        /// </summary>
        public static void LoadScene(string sceneName)
        {
            int index = scenes.FindIndex(s => s.name == sceneName);
            foreach (var go in Engine.objects.Where(o => o.transform.parent == null && !o.kept && !o.prefab).ToList())
                Engine.Kill(go);
            active = new Scene { name = sceneName };
            Engine.building = true;
            scenes[index].build();
            Engine.building = false;
            Engine.Wake();
            Engine.Broadcast("OnLevelWasLoaded", index);
        }

        internal static void Tick()
        {
            if (pending == null)
                return;
            // Here progress rises by a fixed 0.45 per Tick before the scene loads; in Unity it
            // follows the real loading work.
            if (pending.progress < 0.9f)
            {
                pending.progress += 0.45f;
                return;
            }
            LoadScene(pending.scene);
            pending.isDone = true;
            pending = null;
        }

        internal static void Reset()
        {
            scenes.Clear();
            pending = null;
            active = default;
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public class UnityEvent
    {
        List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => calls.Add(call);
        public void Invoke()
        {
            foreach (var call in calls.ToList())
                call();
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Sprite sprite;
        public Color color = Color.white;
        public float fillAmount = 1;
    }

    public class Slider : Behaviour
    {
        public float value;
    }
}

namespace UnityEngine.PostProcessing
{
    public class PostProcessingModel
    {
        public bool enabled = true;
    }

    public class PostProcessingProfile : Object
    {
        public PostProcessingModel dithering = new PostProcessingModel(), vignette = new PostProcessingModel(), bloom = new PostProcessingModel();
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerSnapshot : Object
    {
        public void TransitionTo(float timeToReach) => Console.WriteLine("Mixer snapshot: " + name);
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Behaviour
    {
        string shown = "";
        public string text
        {
            get => shown;
            set
            {
                if (value == shown)
                    return;
                shown = value;
                System.Console.WriteLine(name + ": " + value);
            }
        }
    }
}
