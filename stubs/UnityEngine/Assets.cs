// Stand-in for the Unity engine's assets: asset bundles read from the placeholder text form,
// materials and shaders, meshes, sprites, renderers, Resources and the animator.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> known = new Dictionary<string, Shader>();

        /// <summary>The shaders that the running game holds; Find knows only these.</summary>
        public static void Register(string shaderName) { if (!known.ContainsKey(shaderName)) known[shaderName] = new Shader { name = shaderName }; }
        public static Shader Find(string shaderName) => known.TryGetValue(shaderName, out Shader s) ? s : null;
    }

    public class Texture : Object { }
    public class Texture2D : Texture { }

    public class Sprite : Object
    {
        public Texture2D texture;
    }

    public class Material : Object
    {
        public Shader shader;
        public Color color = Color.white;
    }

    public class Mesh : Object { }

    public class Renderer : Component
    {
        Material[] materials_ = new Material[0];
        public Material[] sharedMaterials { get => materials_; set => materials_ = value; }
        /// <summary>
        /// Unlike Unity, whose getter gives new instances of each material, this returns a copy of
        /// the array that holds the same Material objects.
        /// </summary>
        public Material[] materials { get => (Material[])materials_.Clone(); set => materials_ = value; }
        /// <summary>
        /// The getter returns the shared first material, while Unity's gives an instance owned by
        /// this renderer.
        /// </summary>
        public Material material { get => materials_.FirstOrDefault(); set { materials_ = new[] { value }.Concat(materials_.Skip(1)).ToArray(); } }
        public void SetMaterials(Material[] newMaterials, int count) => materials_ = newMaterials.Take(count).ToArray();
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer { }

    public class AnimationClip : Object
    {
        public float length;
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips = new AnimationClip[0];
    }

    public enum HumanBodyBones { Hips, Spine, Chest, Head, LeftHand, RightHand }

    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController = new RuntimeAnimatorController();
        string[] states = new string[4];

        /// <summary>The bone is the descendant object tagged "bone:NAME" in the model.</summary>
        public Transform GetBoneTransform(HumanBodyBones bone) =>
            GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.tag == "bone:" + bone);

        /// <summary>
        /// Switches the layer's state at once and ignores the transition time, where Unity blends
        /// between the states over that time.
        /// </summary>
        public void CrossFadeInFixedTime(string stateName, float transitionDuration, int layer)
        {
            states = (string[])states.Clone();
            states[layer] = stateName;
            Debug.Log($"[anim] {transform.root.name}: {stateName} (layer {layer})");
        }

        public string GetCurrentState(int layer) => states[layer];
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Called by the running game for the assets that it ships.</summary>
        public static void Register(string path, Object asset) => assets[path] = asset;
        public static T Load<T>(string path) where T : Object => assets.TryGetValue(path, out Object o) ? o as T : null;
        public static T[] LoadAll<T>(string folder) where T : Object =>
            assets.Where(a => a.Key.StartsWith(folder, StringComparison.OrdinalIgnoreCase)).Select(a => a.Value).OfType<T>().ToArray();
    }

    /// <summary>
    /// Reads the placeholder text form: one asset a line ("material NAME", "mesh NAME",
    /// "sprite NAME", "prefab NAME"); under a prefab, indented two spaces a level, "object NAME"
    /// children (with "bone=RightHand", "inactive", "at=X,Y,Z" for the local position), "component TYPE" (with "materials=N") and
    /// "clip NAME LENGTH" lines for the animator of the object above.
    /// </summary>
    public class AssetBundle : Object
    {
        readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static AssetBundle LoadFromStream(Stream stream)
        {
            if (stream == null) return null;
            AssetBundle bundle = new AssetBundle();
            var stack = new List<GameObject>();
            foreach (string raw in new StreamReader(stream).ReadToEnd().Split('\n'))
            {
                string line = raw.TrimEnd('\r');
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#")) continue;
                int depth = (line.Length - line.TrimStart().Length) / 2;
                string[] parts = line.Trim().Split(' ');
                string kind = parts[0], assetName = parts.Length > 1 ? parts[1] : "";
                if (depth == 0)
                {
                    Object asset = kind == "material" ? new Material() : kind == "mesh" ? new Mesh() : kind == "texture" ? new Texture2D()
                        : kind == "sprite" ? new Sprite { texture = new Texture2D { name = assetName } } : kind == "prefab" ? (Object)new GameObject(assetName, false) : null;
                    if (asset == null) throw new InvalidDataException("unknown asset kind: " + kind);
                    asset.name = assetName;
                    bundle.assets[assetName] = asset;
                    stack.Clear();
                    if (asset is GameObject go) stack.Add(go);
                    continue;
                }
                GameObject parent = stack[depth - 1];
                if (kind == "object")
                {
                    GameObject child = new GameObject(assetName, false);
                    child.transform.SetParent(parent.transform, false);
                    foreach (string attr in parts.Skip(2))
                    {
                        if (attr.StartsWith("bone=")) child.tag = "bone:" + attr.Substring(5);
                        if (attr == "inactive") child.SetActive(false);
                        if (attr.StartsWith("at="))
                        {
                            float[] xyz = attr.Substring(3).Split(',').Select(v => float.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
                            child.transform.localPosition = new Vector3(xyz[0], xyz[1], xyz[2]);
                        }
                    }
                    stack.RemoveRange(depth, stack.Count - depth);
                    stack.Add(child);
                }
                else if (kind == "component")
                {
                    Type type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
                        .First(t => typeof(Component).IsAssignableFrom(t) && (t.Name == assetName || t.FullName == assetName));
                    Component c = parent.AddComponent(type);
                    string mats = parts.Skip(2).FirstOrDefault(a => a.StartsWith("materials="));
                    if (c is Renderer r && mats != null)
                        r.sharedMaterials = Enumerable.Range(0, int.Parse(mats.Substring(10))).Select(i => new Material { name = parent.name + "_mat" + i }).ToArray();
                }
                else if (kind == "clip")
                {
                    Animator animator = parent.GetComponent<Animator>();
                    animator.runtimeAnimatorController.animationClips = animator.runtimeAnimatorController.animationClips
                        .Concat(new[] { new AnimationClip { name = assetName, length = float.Parse(parts[2], System.Globalization.CultureInfo.InvariantCulture) } }).ToArray();
                }
            }
            return bundle;
        }

        public T LoadAsset<T>(string assetName) where T : Object => LoadAsset(assetName) as T;
        public Object LoadAsset(string assetName) => assets.TryGetValue(assetName, out Object o) ? o : null;
    }
}
