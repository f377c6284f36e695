// Stand-in for the Unity engine's services: logging, time, keyboard input, physics overlap
// queries, immediate-mode GUI, and the UI, Networking and Rendering namespaces.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Write(message?.ToString());
        /// <summary>
        /// This stub adds the [Warning] and [Error] prefixes itself and prints to the console;
        /// Unity's log adds no such text to the message.
        /// </summary>
        public static void LogWarning(object message) => Write("[Warning] " + message);
        public static void LogError(object message) => Write("[Error] " + message);

        static void Write(string line) => Console.WriteLine(line);
    }

    public static class Time
    {
        public static float deltaTime = 1f / 60f;
        public static float fixedDeltaTime = 1f / 60f;
        public static float time;
        public static int frameCount;
    }

    public enum KeyCode
    {
        None, Space, Return, Escape, LeftShift, LeftControl,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9, Mouse0, Mouse1
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), pressed = new HashSet<KeyCode>();

        /// <summary>Called by the host for a key going down or up; GetKeyDown sees a press for one frame.</summary>
        public static void SetKey(KeyCode key, bool down)
        {
            if (down && held.Add(key)) pressed.Add(key);
            if (!down) held.Remove(key);
        }

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);

        internal static void EndFrame() => pressed.Clear();
    }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
    }

    public class Collider : Component
    {
        public bool enabled = true;
        /// <summary>
        /// Returns the object's position whatever point is asked, where Unity returns the nearest
        /// point on the collider.
        /// </summary>
        public virtual Vector3 ClosestPoint(Vector3 point) => transform.position;
        public virtual float Volume => 0f;
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
        public Vector3 center;

        public override Vector3 ClosestPoint(Vector3 point)
        {
            Vector3 c = transform.position + center, d = point - c;
            return d.magnitude <= radius ? point : c + d.normalized * radius;
        }

        public override float Volume => 4f / 3f * (float)Math.PI * radius * radius * radius;
    }

    public class Rigidbody : Component
    {
        public float mass = 100f;
        public Vector3 velocity;

        /// <summary>
        /// Changes velocity at once by force divided by mass, where Unity applies a default-mode
        /// force over the next physics step.
        /// </summary>
        public void AddForce(Vector3 force) => velocity += force / mass;
    }

    public static class Physics
    {
        /// <summary>The enabled colliders in the scene on a layer of the mask that reach within radius of position.</summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) =>
            Engine.SceneObjects.Where(g => g.activeInHierarchy && (layerMask & (1 << g.layer)) != 0)
                .SelectMany(g => g.GetComponents<Collider>())
                .Where(c => c.enabled && (c.ClosestPoint(position) - position).magnitude <= radius).ToArray();
    }

    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

    public static class Screen
    {
        public static int width = 1920, height = 1080;
    }

    public static class GUI
    {
        /// <summary>What OnGUI drew in the last frame: texture and tint.</summary>
        public static readonly List<(Texture texture, Color color)> Drawn = new List<(Texture, Color)>();

        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect, Color color, float borderWidth, float borderRadius) =>
            Drawn.Add((image, color));
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Color color = Color.white;
        public Sprite sprite;
    }
}

namespace UnityEngine.Networking
{
    public static class NetworkServer { }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}
