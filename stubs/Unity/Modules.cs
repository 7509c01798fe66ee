// Stand-in for Unity's input, time, physics, audio, particles, JSON, UI and scene modules: they keep what they
// are told; no renderer, no audio device and no rigid bodies, only trigger circles.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace UnityEngine {
    public static class Time {
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float timeScale = 1f;
    }

    public static class Input {
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        internal static HashSet<string> buttons = new HashSet<string>();

        public static float GetAxis(string axisName) => axes.GetValueOrDefault(axisName);
        public static bool GetButtonDown(string buttonName) => buttons.Contains(buttonName);
        public static void SetAxis(string axisName, float value) => axes[axisName] = value;
        public static void PressButton(string buttonName) => buttons.Add(buttonName);
    }

    public static class Debug {
        public static void Log(object message) => Console.Error.WriteLine(message);
    }

    public class Collider2D : Component {
        public float radius = 0.5f;
    }

    public struct ContactFilter2D { }

    public static class Physics2D {
        public static int OverlapCircle(Vector2 point, float radius, ContactFilter2D contactFilter, Collider2D[] results) {
            int count = 0;
            foreach (Collider2D collider in Engine.Components<Collider2D>()) {
                Vector2 position = collider.transform.position;
                if (count < results.Length && new Vector2(position.x - point.x, position.y - point.y).magnitude < radius + collider.radius) {
                    results[count++] = collider;
                }
            }
            return count;
        }
    }

    public class ParticleSystem : Component {
        Color startColor;
        public MainModule main => new MainModule { system = this };

        public void Play() { }

        public struct MainModule {
            internal ParticleSystem system;
            public Color startColor { get => system.startColor; set => system.startColor = value; }
        }
    }

    public class AudioClip : Object {
        public int samples;
        public int frequency = 44100;
    }

    public class AudioSource : Behaviour {
        public AudioClip clip;
        public bool loop;
        public float volume = 1f;
        public float pitch = 1f;

        public void PlayOneShot(AudioClip clip) { }
        public void PlayScheduled(double time) { }
    }

    public static class AudioSettings {
        public static double dspTime { get; internal set; }
    }

    public class WaitForSeconds {
        internal float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class TooltipAttribute : Attribute {
        public TooltipAttribute(string tooltip) { }
    }

    public static class JsonUtility {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), options);
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
    }

    public class Canvas : Behaviour {
        public static void ForceUpdateCanvases() {
            foreach (UI.ScrollRect scrollRect in Engine.Components<UI.ScrollRect>()) {
                float y = 0;
                foreach (RectTransform entry in scrollRect.content.gameObject.children.Where(o => o.activeSelf).Select(o => (RectTransform)o.transform)) {
                    entry.anchoredPosition = new Vector2(entry.anchoredPosition.x, y);
                    y -= entry.rect.height;
                }
            }
        }
    }
}

namespace UnityEngine.UI {
    public class Slider : Behaviour {
        public float value;
    }

    public class ScrollRect : Behaviour {
        public RectTransform content;
        public RectTransform viewport;
    }

    public class Image : Behaviour { }
}

namespace TMPro {
    public class TextMeshProUGUI : Behaviour {
        public string text = "";
        public Color color = new Color(1f, 1f, 1f, 1f);
    }

    public class TMP_InputField : Behaviour {
        public string text = "";
    }
}

namespace UnityEngine.SceneManagement {
    public struct Scene {
        public string name;
    }

    public static class SceneManager {
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static string active;
        internal static string loading;

        public static Scene GetActiveScene() => new Scene { name = active };
        public static void LoadScene(string sceneName) => loading = sceneName;

        public static void Register(string sceneName, Action build) {
            builders[sceneName] = build;
            Open(sceneName);
        }

        internal static void Open(string sceneName) {
            Engine.Clear();
            loading = null;
            active = sceneName;
            builders[sceneName]();
        }
    }
}
