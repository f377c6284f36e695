// Replacement of the R2API members that the plugins call (language tokens, skin definitions,
// prefab clones, static field reflection and the attributes), itself a BepInEx plugin as R2API is.
using System;
using System.Reflection;
using BepInEx;
using RoR2;
using UnityEngine;

namespace R2API
{
    [BepInPlugin("com.bepis.r2api", "R2API", "2.5.14")]
    public class R2API : BaseUnityPlugin { }

    public static class LanguageAPI
    {
        /// <summary>A token's text for every language.</summary>
        public static void Add(string key, string value) => Language.SetString(Language.AllLanguages, key, value);

        /// <summary>A token's text for one language, which wins over the text for every language.</summary>
        public static void Add(string key, string value, string language) => Language.SetString(language, key, value);
    }

    public static class LoadoutAPI
    {
        public class SkinDefInfo
        {
            public SkinDef[] BaseSkins;
            public Sprite Icon;
            public string NameToken;
            public string UnlockableName;
            public GameObject RootObject;
            public CharacterModel.RendererInfo[] RendererInfos;
            public SkinDef.MeshReplacement[] MeshReplacements;
            public SkinDef.GameObjectActivation[] GameObjectActivations;
            public SkinDef.ProjectileGhostReplacement[] ProjectileGhostReplacements;
            public SkinDef.MinionSkinReplacement[] MinionSkinReplacements;
            public string Name;
        }

        /// <summary>A skin definition holding what the info gives that the game reads; the info's Name becomes the skin's name.</summary>
        public static SkinDef CreateNewSkinDef(SkinDefInfo info) => new SkinDef
        {
            name = info.Name,
            icon = info.Icon,
            nameToken = info.NameToken,
            rootObject = info.RootObject,
            rendererInfos = info.RendererInfos,
            meshReplacements = info.MeshReplacements,
            minionSkinReplacements = info.MinionSkinReplacements,
        };
    }

    public static class PrefabAPI
    {
        /// <summary>A copy of the prefab under a new name, kept out of the scene as a prefab is.</summary>
        public static GameObject InstantiateClone(GameObject original, string newName, bool registerNetwork = true) =>
            (GameObject)Engine.Clone(original, newName, false);
    }
}

namespace R2API.Utils
{
    public static class Reflection
    {
        /// <summary>The value of a static field of the type, private ones included.</summary>
        public static T GetFieldValue<T>(Type staticType, string fieldName) =>
            (T)staticType.GetField(fieldName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null);
    }

    public enum CompatibilityLevel { NoNeedForSync, EveryoneMustHaveMod }
    public enum VersionStrictness { DifferentModVersionsAreOk, EveryoneNeedSameModVersion }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class)]
    public class NetworkCompatibility : Attribute
    {
        public CompatibilityLevel CompatibilityLevel { get; }
        public VersionStrictness VersionStrictness { get; }
        public NetworkCompatibility(CompatibilityLevel compatibility = CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness versionStrictness = VersionStrictness.EveryoneNeedSameModVersion)
        {
            CompatibilityLevel = compatibility;
            VersionStrictness = versionStrictness;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class R2APISubmoduleDependency : Attribute
    {
        public R2APISubmoduleDependency(params string[] submoduleNames) { }
    }
}

namespace R2API.Networking
{
    /// <summary>R2API's networking submodule, imported by the plugins; single-player here.</summary>
    public static class NetworkingAPI { }
}

namespace R2API.Networking.Interfaces
{
    /// <summary>R2API's networked message interface, imported by the plugins.</summary>
    public interface INetMessage { }
}
