// Stand-in for the Unity engine: time, scenes, settings, input and the log, and the player loop
// (Host) through which the host program runs frames and builds the scenes that get loaded.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float timeScale = 1, deltaTime, time;
        public static int frameCount;
    }

    public static class Application
    {
        // The build's scene list: LoadLevel takes an index or a name from it.
        public static string[] levelNames = new string[0];
        public static int targetFrameRate, loadedLevel;
        public static string loadedLevelName;
        internal static string pendingLevel;

        public static void LoadLevel(int index) => pendingLevel = levelNames[index];
        /// <summary>
        /// A name missing from levelNames still loads here, with loadedLevel -1; Unity refuses a
        /// scene that is not in the build.
        /// </summary>
        public static void LoadLevel(string name) => pendingLevel = name;
        /// <summary>
        /// Only logs; Unity's Quit closes the player.
        /// </summary>
        public static void Quit() => Debug.Log("Application.Quit");
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL " + url);
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Held in memory only; Unity keeps PlayerPrefs on disk across runs.
        /// </summary>
        static readonly Dictionary<string, object> prefs = new Dictionary<string, object>();
        public static bool HasKey(string key) => prefs.ContainsKey(key);
        public static int GetInt(string key) => prefs.TryGetValue(key, out object v) && v is int i ? i : 0;
        public static string GetString(string key) => prefs.TryGetValue(key, out object v) && v is string s ? s : "";
        public static void SetInt(string key, int value) => prefs[key] = value;
        public static void SetString(string key, string value) => prefs[key] = value;
        public static void DeleteAll() => prefs.Clear();
    }

    public enum KeyCode { Escape }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
    }

    public static class QualitySettings
    {
        static int level;
        public static void SetQualityLevel(int index) => level = index;
        public static int GetQualityLevel() => level;
    }

    public static class Resources
    {
        // There are no assets.
        public static Object Load(string path, Type systemTypeInstance) => null;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
    }

    public static class Host
    {
        internal static readonly Dictionary<GameObject, float> destroyAt = new Dictionary<GameObject, float>();
        static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();

        // Builds the scene of that name after a load has cleared the last one.
        public static Action<string> buildScene;

        public static void PressKey(KeyCode key) => pressed.Add(key);

        // Frames of 0.02 s.
        public static void Run(float seconds)
        {
            for (float t = 0; t < seconds - 1e-4f; t += 0.02f) Frame(0.02f);
        }

        public static void Frame(float seconds)
        {
            Time.deltaTime = seconds * Time.timeScale;
            Time.time += Time.deltaTime;
            Time.frameCount++;
            Input.down.Clear();
            Input.down.UnionWith(pressed);
            pressed.Clear();

            // Bodies move once per frame by their velocity alone, with no gravity or collisions,
            // unlike Unity's fixed-step physics.
            foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>().Where(b => !b.isKinematic))
                body.transform.position = body.transform.position + body.velocity * Time.deltaTime;

            MonoBehaviour[] behaviours = Object.FindObjectsOfType<MonoBehaviour>();
            foreach (MonoBehaviour b in behaviours.Where(b => b.isActiveAndEnabled))
            {
                if (!b.started) { b.started = true; b.Message("Start", null); }
                if (b.isActiveAndEnabled) b.Message("Update", null);
            }
            foreach (MonoBehaviour b in behaviours.Where(b => b.gameObject.activeInHierarchy))
                foreach (Coroutine c in b.routines.ToArray())
                    if (b.routines.Contains(c) && Time.frameCount >= c.resumeFrame && Time.time >= c.resumeAt - 1e-4f) b.Step(c);

            foreach (GameObject go in destroyAt.Where(d => d.Value <= Time.time).Select(d => d.Key).ToArray())
            {
                destroyAt.Remove(go);
                go.DestroyNow();
            }

            // A scene load takes effect at the end of the frame: every object goes, Time and PlayerPrefs stay.
            if (Application.pendingLevel == null) return;
            Application.loadedLevelName = Application.pendingLevel;
            Application.loadedLevel = Array.IndexOf(Application.levelNames, Application.pendingLevel);
            Application.pendingLevel = null;
            foreach (GameObject go in GameObject.all.ToArray()) go.DestroyNow();
            destroyAt.Clear();
            buildScene?.Invoke(Application.loadedLevelName);
        }
    }
}
