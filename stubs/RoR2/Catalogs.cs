// Stand-in for the game's catalogs (bodies with their skins, survivors, projectiles), skin
// definitions and language tokens. The catalogs are filled when the game initialises them.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

namespace RoR2
{
    public static class BodyCatalog
    {
        static GameObject[] bodyPrefabs = new GameObject[0];
        static SkinDef[][] skins = new SkinDef[0][];

        /// <summary>Mods add their bodies here before Init.</summary>
        public static event Action<List<GameObject>> getAdditionalEntries;

        public static void Init() => On.RoR2.BodyCatalog.Run(InitOriginal);

        static void InitOriginal()
        {
            var list = Resources.LoadAll<GameObject>("prefabs/characterbodies/").ToList();
            getAdditionalEntries?.Invoke(list);
            bodyPrefabs = list.ToArray();
            skins = bodyPrefabs.Select(b => b.GetComponentInChildren<ModelSkinController>(true)?.skins ?? new SkinDef[0]).ToArray();
        }

        public static GameObject FindBodyPrefab(string bodyName) => bodyPrefabs.FirstOrDefault(b => b.name == bodyName);
        public static int FindBodyIndex(string bodyName) => Array.FindIndex(bodyPrefabs, b => b.name == bodyName);
        public static int FindBodyIndex(GameObject bodyObject) => FindBodyIndex(bodyObject.name.Replace("(Clone)", ""));
        public static SkinDef[] GetBodySkins(int bodyIndex) => bodyIndex >= 0 && bodyIndex < skins.Length ? skins[bodyIndex] : new SkinDef[0];
    }

    public class SkinDef : ScriptableObject
    {
        public struct GameObjectActivation { }
        public struct MeshReplacement { public Renderer renderer; public Mesh mesh; }
        public struct MinionSkinReplacement { public GameObject minionBodyPrefab; public SkinDef minionSkin; }
        public struct ProjectileGhostReplacement { }

        public Sprite icon;
        public string nameToken;
        public GameObject rootObject;
        public CharacterModel.RendererInfo[] rendererInfos = new CharacterModel.RendererInfo[0];
        public MeshReplacement[] meshReplacements = new MeshReplacement[0];
        public MinionSkinReplacement[] minionSkinReplacements = new MinionSkinReplacement[0];
    }

    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins = new SkinDef[0];
    }

    public class CharacterModel : MonoBehaviour
    {
        public struct RendererInfo
        {
            public Renderer renderer;
            public Material defaultMaterial;
            public ShadowCastingMode defaultShadowCastingMode;
            public bool ignoreOverlays;
        }
    }

    public class SurvivorDef
    {
        public string name;
        public GameObject bodyPrefab;
        public GameObject displayPrefab;
    }

    public static class SurvivorCatalog
    {
        static SurvivorDef[] survivorDefs = new SurvivorDef[0];

        /// <summary>Mods add their survivors here before Init.</summary>
        public static event Action<List<SurvivorDef>> getAdditionalSurvivorDefs;

        /// <summary>
        /// Only survivors added through getAdditionalSurvivorDefs end up in this stub's catalog,
        /// unlike the game, which also registers its own survivors.
        /// </summary>
        public static void Init()
        {
            var list = new List<SurvivorDef>();
            getAdditionalSurvivorDefs?.Invoke(list);
            survivorDefs = list.ToArray();
        }

        public static IEnumerable<SurvivorDef> allSurvivorDefs => survivorDefs;
    }

    public enum ProjectileIndex { None = -1 }

    public static class ProjectileCatalog
    {
        static GameObject[] projectilePrefabs = new GameObject[0];

        /// <summary>Mods add their projectiles here before Init.</summary>
        public static event Action<List<GameObject>> getAdditionalEntries;

        public static void Init()
        {
            var list = Resources.LoadAll<GameObject>("prefabs/projectiles/").ToList();
            getAdditionalEntries?.Invoke(list);
            projectilePrefabs = list.ToArray();
        }

        public static ProjectileIndex FindProjectileIndex(string projectileName) => (ProjectileIndex)Array.FindIndex(projectilePrefabs, p => p.name == projectileName);
        public static GameObject GetProjectilePrefab(ProjectileIndex index) => index >= 0 && (int)index < projectilePrefabs.Length ? projectilePrefabs[(int)index] : null;
    }

    /// <summary>Token texts: one table for every language and one per language, which wins.</summary>
    public static class Language
    {
        static readonly Dictionary<string, Dictionary<string, string>> tables = new Dictionary<string, Dictionary<string, string>>();
        public const string AllLanguages = "";

        public static void SetString(string language, string token, string text)
        {
            if (!tables.TryGetValue(language ?? AllLanguages, out var table)) tables[language ?? AllLanguages] = table = new Dictionary<string, string>();
            table[token] = text;
        }

        public static string GetString(string token, string language)
        {
            if (token == null) return null;
            if (tables.TryGetValue(language ?? AllLanguages, out var own) && own.TryGetValue(token, out string text)) return text;
            return tables.TryGetValue(AllLanguages, out var all) && all.TryGetValue(token, out text) ? text : token;
        }
    }
}
