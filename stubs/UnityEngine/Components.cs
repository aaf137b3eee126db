// Stand-in for the engine's components and services (UnityEngine, UnityEngine.UI, UnityEngine.Analytics):
// renderers, silent audio, an orthographic camera, bodies and circle colliders, GUI labels, the game service
// (Social) and analytics, which print what they are sent.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Texture : Object { }
    public class Material : Object
    {
        public Texture mainTexture;
    }
    public class Sprite : Object
    {
        public Texture texture;
    }
    public class AudioClip : Object { }

    public class Renderer : Behaviour { }
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }
    public class ParticleSystemRenderer : Renderer
    {
        public Material material = new Material();
    }
    public class ParticleSystem : Component
    {
        public float duration = 0.5f;
        public float startLifetime = 0.5f;
        public Color startColor = Color.white;
    }

    /// <summary>Silent: it keeps its clip, volume, pitch and whether it plays.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;
        public void PlayOneShot(AudioClip clip) { }
    }

    /// <summary>Orthographic, looking down the z axis.</summary>
    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;

        public static Camera main => Engine.objects.FirstOrDefault(o => o.tag == "MainCamera" && o.activeInHierarchy)?.GetComponent<Camera>();

        float Width => 2 * orthographicSize * Screen.width / Screen.height;

        public Vector3 ScreenToWorldPoint(Vector3 p) => transform.position + new Vector3(
            (p.x / Screen.width - 0.5f) * Width, (p.y / Screen.height - 0.5f) * 2 * orthographicSize, p.z);

        /// <summary>0 to 1 across the view in x and y.</summary>
        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            var d = p - transform.position;
            return new Vector3(d.x / Width + 0.5f, d.y / (2 * orthographicSize) + 0.5f, d.z);
        }
    }

    /// <summary>Gravity moves it unless kinematic or asleep; the frame loop's physics step does that.</summary>
    public class Rigidbody2D : Component
    {
        public bool isKinematic;
        public float gravityScale = 1f;
        public Vector2 velocity;
        public float rotation;
        bool asleep;

        public void MoveRotation(float angle)
        {
            rotation = angle;
            transform.localRotation = Quaternion.Euler(new Vector3(0, 0, angle));
        }

        public bool IsAwake() => !asleep;
        public void Sleep() => asleep = true;
        public void WakeUp() => asleep = false;
    }

    /// <summary>A circle of the given radius around the object's position.</summary>
    public class Collider2D : Behaviour
    {
        public float radius = 0.5f;

        internal bool Moving => GetComponent<Rigidbody2D>() is Rigidbody2D body && !body.isKinematic;

        public bool OverlapPoint(Vector2 point) => (point - (Vector2)transform.position).magnitude <= radius;
    }

    public class Collision2D
    {
        public Collider2D collider;
    }

    public enum TextAnchor { UpperLeft }

    public class GUIStyleState
    {
        public Color textColor;
    }

    public class GUIStyle
    {
        public TextAnchor alignment;
        public int fontSize;
        public GUIStyleState normal = new GUIStyleState();
    }

    public static class GUI
    {
        /// <summary>The text of the last label drawn, for the start to print.</summary>
        public static string LastLabel { get; private set; }

        public static void Label(Rect position, string text, GUIStyle style) => LastLabel = text;
    }

    /// <summary>The platform's game service: prints what is reported and answers true.</summary>
    public static class Social
    {
        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            Debug.Log("Social: score " + score + " on " + board);
            callback?.Invoke(true);
        }

        public static void ReportProgress(string achievement, double progress, Action<bool> callback)
        {
            Debug.Log("Social: progress " + progress + " on " + achievement);
            callback?.Invoke(true);
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Sprite sprite;
        public Color color = Color.white;
        public float fillAmount = 1f;
    }

    public class Text : Behaviour
    {
        public string text = "";
        public Color color = Color.white;
    }
}

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        /// <summary>Prints the event and its values.</summary>
        public static void CustomEvent(string name, IDictionary<string, object> data) =>
            Debug.Log("Analytics: " + name + " " + string.Join(", ", data.Select(p => p.Key + "=" + p.Value)));
    }
}
