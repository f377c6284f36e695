/*
 * Loads an asset bundle embedded in the plugin assembly and gives two of its materials a shader
 * found by name. It registers display names and hooks RoR2's BodyCatalog initialization so that
 * two skins are built once body prefabs exist. The bundle is loaded in Awake and kept in a static
 * field that every loader reads, so it must be set before the hook fires. The turret skin is added
 * before the Engineer skin because the Engineer skin looks the turret skin up by name as its
 * minion skin. Each new skin is appended to the body's ModelSkinController, and the catalog's
 * per-body skin table is updated to match.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using BepInEx;
using RoR2;
using R2API;
using R2API.Utils;

namespace TeamFortress2_Engineer_Engineer_Skin
{
    /// <summary>
    /// HardDependency stops BepInEx from loading this plugin without R2API. The submodule list
    /// requests the LoadoutAPI and LanguageAPI modules that the skin and token code below call.
    /// </summary>
    [BepInDependency("com.bepis.r2api", BepInDependency.DependencyFlags.HardDependency)]
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [NetworkCompatibility(CompatibilityLevel.NoNeedForSync, VersionStrictness.EveryoneNeedSameModVersion)]
    [R2APISubmoduleDependency(new string[]
    {
        "LoadoutAPI",
        "LanguageAPI"
    })]
    public class TeamFortress2_Engineer_Engineer_SkinPlugin : BaseUnityPlugin
    {
        private const string PluginAuthor = "alriVia";
        private const string PluginName = "TeamFortress2_Engineer_Engineer_Skin";
        // The GUID joins "com", the author and the plugin name with dots.
        private const string PluginGuid = "com." + PluginAuthor + "." + PluginName;
        private const string PluginVersion = "1.0.1";

        // Null until Awake assigns it; every asset lookup below dereferences it.
        private static AssetBundle assetBundle;

        // Filled by ReplaceShaders with the two materials whose shader was reassigned.
        private static readonly List<UnityEngine.Material> materialsWithRoRShader = new List<UnityEngine.Material>();

        private void Awake()
        {
            // The resource name is the namespace, a dot, then the lowercased author and name
            // joined with no separator. The using block disposes the stream once the bundle has
            // been read from it.
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("TeamFortress2_Engineer_Engineer_Skin." + PluginAuthor.ToLower() + PluginName.ToLower()))
            {
                assetBundle = AssetBundle.LoadFromStream(stream);
            }

            // Skins are added from the hook because FindBodyPrefab and the catalog's skin table
            // depend on the catalog having been initialized.
            On.RoR2.BodyCatalog.Init += new On.RoR2.BodyCatalog.hook_Init(BodyCatalogInit);

            ReplaceShaders();
            AddLanguageTokens();
        }

        private static void ReplaceShaders()
        {
            // Both materials get the same shader, looked up by name through Shader.Find.
            materialsWithRoRShader.Add(LoadMaterialWithReplacedShader("Assets/engitf2/matEngi.mat", "Hopoo Games/Deferred/Standard"));
            materialsWithRoRShader.Add(LoadMaterialWithReplacedShader("Assets/engitf2/matSentry.mat", "Hopoo Games/Deferred/Standard"));
        }

        private static Material LoadMaterialWithReplacedShader(string materialPath, string shaderName)
        {
            Material material = assetBundle.LoadAsset<Material>(materialPath);
            material.shader = Shader.Find(shaderName);
            return material;
        }

        private static void AddLanguageTokens()
        {
            // Each token is added twice: once with no language argument and once for "en".
            LanguageAPI.Add("ALRIVIA_SKIN_TF2SENTRYSKIN_NAME", "Hard Hat");
            LanguageAPI.Add("ALRIVIA_SKIN_TF2SENTRYSKIN_NAME", "Hard Hat", "en");
            LanguageAPI.Add("ALRIVIA_SKIN_TF2ENGISKIN_NAME", "Hard Hat");
            LanguageAPI.Add("ALRIVIA_SKIN_TF2ENGISKIN_NAME", "Hard Hat", "en");
        }

        private static void BodyCatalogInit(On.RoR2.BodyCatalog.orig_Init orig)
        {
            // The original Init must run first so the body prefabs and skin table exist. The
            // turret skin comes next so the Engineer skin's minion lookup can find it.
            orig.Invoke();
            AddEngiTurretBodyTF2SentrySkinSkin();
            AddEngiBodyTF2EngiSkinSkin();
        }

        private static void AddEngiTurretBodyTF2SentrySkinSkin()
        {
            string bodyName = "EngiTurretBody";
            string skinName = "TF2SentrySkin";

            try
            {
                GameObject bodyPrefab = BodyCatalog.FindBodyPrefab(bodyName);
                // Passing true includes inactive renderers, so the indices used below depend on
                // the full child hierarchy order.
                Renderer[] renderers = bodyPrefab.GetComponentsInChildren<Renderer>(true);
                ModelSkinController skinController = bodyPrefab.GetComponentInChildren<ModelSkinController>();
                GameObject rootObject = skinController.gameObject;
                // The first existing skin is the base, so parts this skin does not replace keep
                // that skin's setup.
                LoadoutAPI.SkinDefInfo skinDefInfo = new LoadoutAPI.SkinDefInfo
                {
                    Icon = assetBundle.LoadAsset<Sprite>(@"Assets\SkinMods\TeamFortress2_Engineer_Engineer_Skin\Icons\TF2SentrySkinIcon.png"),
                    Name = skinName,
                    NameToken = "ALRIVIA_SKIN_TF2SENTRYSKIN_NAME",
                    RootObject = rootObject,
                    BaseSkins = new SkinDef[] { skinController.skins[0] },
                    UnlockableName = "",
                    GameObjectActivations = new SkinDef.GameObjectActivation[0],
                    RendererInfos = new CharacterModel.RendererInfo[]
                    {
                new CharacterModel.RendererInfo
                {
                    defaultMaterial = assetBundle.LoadAsset<UnityEngine.Material>("Assets/engitf2/matSentry.mat"),
                    defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                    ignoreOverlays = false,
                    renderer = renderers[0]
                }
                    },
                    MeshReplacements = new SkinDef.MeshReplacement[]
                    {
                new SkinDef.MeshReplacement
                {
                    // The mesh and the material go on the same renderer, index 0.
                    mesh = assetBundle.LoadAsset<Mesh>("Assets/engitf2/EngiTurretMesh.mesh"),
                    renderer = renderers[0]
                }
                    },
                    MinionSkinReplacements = new SkinDef.MinionSkinReplacement[0],
                    ProjectileGhostReplacements = new SkinDef.ProjectileGhostReplacement[0],
                };

                // Array.Resize allocates a new array and assigns it through ref. For example, two
                // skins become length 3, and the new skin goes at index 2. The catalog still
                // points at the old array.
                Array.Resize(ref skinController.skins, skinController.skins.Length + 1);
                skinController.skins[skinController.skins.Length - 1] = LoadoutAPI.CreateNewSkinDef(skinDefInfo);

                // Reads BodyCatalog's static "skins" field through reflection. It is indexed by
                // body index, and this slot is repointed to the resized array so catalog lookups
                // see the new skin.
                SkinDef[][] allSkins = Reflection.GetFieldValue<SkinDef[][]>(typeof(BodyCatalog), "skins");
                allSkins[BodyCatalog.FindBodyIndex(bodyPrefab)] = skinController.skins;
            }
            catch (Exception e)
            {
                // Any exception, such as a missing prefab or too few renderers, is logged and the
                // skin is skipped without stopping the game.
                Debug.LogWarning("Failed to add \"" + skinName + "\" skin to \"" + bodyName + "\"");
                Debug.LogError(e);
            }
        }

        private static void AddEngiBodyTF2EngiSkinSkin()
        {
            string bodyName = "EngiBody";
            string skinName = "TF2EngiSkin";

            try
            {
                GameObject bodyPrefab = BodyCatalog.FindBodyPrefab(bodyName);
                Renderer[] renderers = bodyPrefab.GetComponentsInChildren<Renderer>(true);
                ModelSkinController skinController = bodyPrefab.GetComponentInChildren<ModelSkinController>();
                GameObject rootObject = skinController.gameObject;
                LoadoutAPI.SkinDefInfo skinDefInfo = new LoadoutAPI.SkinDefInfo
                {
                    Icon = assetBundle.LoadAsset<Sprite>(@"Assets\SkinMods\TeamFortress2_Engineer_Engineer_Skin\Icons\TF2EngiSkinIcon.png"),
                    Name = skinName,
                    NameToken = "ALRIVIA_SKIN_TF2ENGISKIN_NAME",
                    RootObject = rootObject,
                    BaseSkins = new SkinDef[] { skinController.skins[0] },
                    UnlockableName = "",
                    GameObjectActivations = new SkinDef.GameObjectActivation[0],
                    RendererInfos = new CharacterModel.RendererInfo[]
                    {
                new CharacterModel.RendererInfo
                {
                    defaultMaterial = assetBundle.LoadAsset<UnityEngine.Material>("Assets/engitf2/matEngi.mat"),
                    defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                    ignoreOverlays = false,
                    renderer = renderers[4]
                }
                    },
                    MeshReplacements = new SkinDef.MeshReplacement[]
                    {
                new SkinDef.MeshReplacement
                {
                    mesh = assetBundle.LoadAsset<Mesh>("Assets/engitf2/EngiMesh.mesh"),
                    renderer = renderers[4]
                }
                    },
                    MinionSkinReplacements = new SkinDef.MinionSkinReplacement[]
                    {
                new SkinDef.MinionSkinReplacement
                {
                    // Links the Engineer skin to the turret skin, so turret bodies get
                    // TF2SentrySkin when this skin is chosen. First throws if the turret skin was
                    // not added, and the catch below logs that case.
                    minionBodyPrefab = BodyCatalog.FindBodyPrefab("EngiTurretBody"),
                    minionSkin = BodyCatalog.GetBodySkins(BodyCatalog.FindBodyIndex("EngiTurretBody")).First(s => s.name == "TF2SentrySkin"),
                },
                    },
                    ProjectileGhostReplacements = new SkinDef.ProjectileGhostReplacement[0],
                };

                // Same resize-and-append pattern as the turret skin, so this skin lands at the old
                // length.
                Array.Resize(ref skinController.skins, skinController.skins.Length + 1);
                skinController.skins[skinController.skins.Length - 1] = LoadoutAPI.CreateNewSkinDef(skinDefInfo);

                SkinDef[][] allSkins = Reflection.GetFieldValue<SkinDef[][]>(typeof(BodyCatalog), "skins");
                allSkins[BodyCatalog.FindBodyIndex(bodyPrefab)] = skinController.skins;
            }
            catch (Exception e)
            {
                // If this body fails, the turret skin added earlier is still in place.
                Debug.LogWarning("Failed to add \"" + skinName + "\" skin to \"" + bodyName + "\"");
                Debug.LogError(e);
            }
        }
    }
}
