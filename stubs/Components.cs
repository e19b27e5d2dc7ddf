// Stand-in for the engine's other parts (UnityEngine, UnityEngine.UI, UnityEngine.SceneManagement):
// animation, sound, renderers, camera, UI, input, screen, saved settings, scenes and logging. Nothing is
// drawn or heard; each part keeps the state that the game sets and reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class AnimationState
    {
        public float speed = 1;
        public float time;
        public float length;
    }

    public class Animation : Behaviour
    {
        Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

        /// <summary>The clip playing, or null.</summary>
        public string clip;

        public void AddClip(string name, float length)
        {
            states[name] = new AnimationState { length = length };
        }

        public AnimationState this[string name] => states[name];

        public bool Play(string name)
        {
            clip = states.ContainsKey(name) ? name : null;
            return clip != null;
        }

        public void PlayQueued(string name)
        {
            // Unlike Unity, where PlayQueued waits for the playing clip to end, this stub plays
            // the clip only when none is set and otherwise drops it. Clips here never end on their
            // own; only Stop clears them.
            if (clip == null)
            {
                Play(name);
            }
        }

        public void Stop()
        {
            clip = null;
        }

        internal override void OnCloned()
        {
            states = states.ToDictionary(s => s.Key, s => new AnimationState { speed = s.Value.speed, time = s.Value.time, length = s.Value.length });
        }
    }

    public class AudioSource : Behaviour
    {
        public float volume = 1;

        /// <summary>
        /// This stub plays nothing, whereas Unity starts the source's clip.
        /// </summary>
        public void Play()
        {
        }
    }

    public static class AudioListener
    {
        public static float volume = 1;
    }

    public class Sprite : Object
    {
        public Sprite(string name)
        {
            this.name = name;
        }
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class Material
    {
        public Color color = Color.white;
    }

    public class MeshRenderer : Component
    {
        public Material material = new Material();

        internal override void OnCloned()
        {
            material = new Material { color = material.color };
        }
    }

    public class TextMesh : Component
    {
        public string text = "";
    }

    public class RectTransform : Component
    {
        public Vector2 anchoredPosition;
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5;

        public static Camera main => GameObject.FindGameObjectWithTag("MainCamera")?.GetComponent<Camera>();
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        /// <summary>
        /// The type is ignored here. In Unity, adding a component that carries this attribute also
        /// adds the required component.
        /// </summary>
        public RequireComponent(Type type)
        {
        }
    }

    public enum KeyCode
    {
        Escape
    }

    /// <summary>The host sets what is held and pressed; keys pressed last for one frame.</summary>
    public static class Input
    {
        public static HashSet<string> buttons = new HashSet<string>();
        public static HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        public static int touchCount = 0;

        public static bool GetButton(string name) => buttons.Contains(name);
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
    }

    public static class Screen
    {
        /// <summary>
        /// These sizes are fixed in this stub, unlike Unity, which reports the real screen or
        /// window size.
        /// </summary>
        public static int width = 1080;
        public static int height = 2340;
    }

    public static class Application
    {
        public static bool quitRequested;

        public static void Quit()
        {
            quitRequested = true;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    /// <summary>Gizmos are drawn in the editor only: here nothing is drawn.</summary>
    public static class Gizmos
    {
        public static Color color;

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawSphere(Vector3 center, float radius)
        {
        }
    }

    /// <summary>Whole numbers by key, kept in a file of key=value lines so that they last between runs.</summary>
    public static class PlayerPrefs
    {
        public static string path = "playerprefs.txt";

        static Dictionary<string, int> Load() => File.Exists(path)
            ? File.ReadAllLines(path).Select(l => l.Split('=')).ToDictionary(p => p[0], p => int.Parse(p[1]))
            : new Dictionary<string, int>();

        public static bool HasKey(string key) => Load().ContainsKey(key);

        public static int GetInt(string key) => Load().TryGetValue(key, out int value) ? value : 0;

        public static void SetInt(string key, int value)
        {
            Dictionary<string, int> prefs = Load();
            prefs[key] = value;
            File.WriteAllLines(path, prefs.Select(p => p.Key + "=" + p.Value));
        }

        public static void DeleteAll()
        {
            File.Delete(path);
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text = "";
    }

    public class Image : Component
    {
        public Sprite sprite;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    /// <summary>Scenes are built by the host's builders, registered by build index.</summary>
    public static class SceneManager
    {
        static readonly Dictionary<int, (string name, Action build)> scenes = new Dictionary<int, (string, Action)>();
        static string active;
        internal static int pending = -1;
        static bool loading;

        public static void Register(int index, string name, Action build)
        {
            scenes[index] = (name, build);
        }

        public static Scene GetActiveScene() => new Scene { name = active };

        /// <summary>Loads at the end of the frame; outside a frame, at once.</summary>
        public static void LoadScene(int index)
        {
            pending = index;
            if (!Engine.inFrame && !loading)
            {
                LoadPending();
            }
        }

        internal static void LoadPending()
        {
            loading = true;
            while (pending >= 0)
            {
                var (name, build) = scenes[pending];
                pending = -1;
                Engine.Clear();
                active = name;
                Engine.building = true;
                build();
                Engine.building = false;
                Engine.AwakeAll(Engine.objects);
            }
            loading = false;
        }
    }
}
