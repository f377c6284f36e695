// Stand-in for the game itself: the content it ships (its shader, the bodies the plugins look up
// or fight, a projectile), its start-up that initialises the catalogs, the character select
// screen, the HUD, and a run that spawns the player's survivor and monsters.
using System;
using System.Linq;
using EntityStates;
using RoR2.Projectile;
using UnityEngine;

namespace RoR2
{
    public static class RoR2Application
    {
        /// <summary>The game's content, there from the moment the game runs, before plugins load.</summary>
        public static void LoadContent()
        {
            Shader.Register("Hopoo Games/Deferred/Standard");
            Resources.Register("prefabs/characterbodies/CommandoBody", MakeBody("CommandoBody", 1, 2, 110f, 12f, 7f));
            Resources.Register("prefabs/characterbodies/EngiBody", MakeBody("EngiBody", 5, 2, 130f, 14f, 7f));
            Resources.Register("prefabs/characterbodies/EngiTurretBody", MakeBody("EngiTurretBody", 1, 2, 130f, 16f, 0f));
            Resources.Register("prefabs/characterbodies/LemurianBody", MakeBody("LemurianBody", 1, 1, 480f, 11f, 6f));
            Resources.Register("prefabs/characterbodies/GolemBody", MakeBody("GolemBody", 1, 1, 1000f, 20f, 6f));
            Resources.Register("prefabs/projectiles/MageLightningBombProjectile", MakeProjectile("MageLightningBombProjectile"));
        }

        /// <summary>Initialises the catalogs, as the game does once its plugins are loaded.</summary>
        public static void Init()
        {
            BodyCatalog.Init();
            SurvivorCatalog.Init();
            ProjectileCatalog.Init();
        }

        static GameObject Child(GameObject parent, string name)
        {
            GameObject child = Engine.NewPrefab(name);
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        /// <summary>A body: stats, health, team, motor, input, skills and a model with renderers, two skins and a hurtbox.</summary>
        public static GameObject MakeBody(string name, int renderers, int skinCount, float health, float damage, float speed)
        {
            GameObject body = Engine.NewPrefab(name);
            body.AddComponent<TeamComponent>();
            body.AddComponent<HealthComponent>();
            CharacterBody stats = body.AddComponent<CharacterBody>();
            stats.baseMaxHealth = health; stats.levelMaxHealth = health * 0.3f; stats.baseDamage = damage; stats.levelDamage = damage * 0.2f; stats.baseMoveSpeed = speed;
            stats.baseNameToken = name.Replace("Body", "").ToUpperInvariant() + "_BODY_NAME";
            body.AddComponent<Rigidbody>();
            body.AddComponent<CharacterMotor>();
            body.AddComponent<KinematicCharacterController.KinematicCharacterMotor>();
            body.AddComponent<InputBankTest>();
            SkillLocator locator = body.AddComponent<SkillLocator>();
            locator.primary = body.AddComponent<GenericSkill>();
            locator.secondary = body.AddComponent<GenericSkill>();
            locator.utility = body.AddComponent<GenericSkill>();
            locator.special = body.AddComponent<GenericSkill>();
            body.AddComponent<EntityStateMachine>();

            GameObject model = Child(Child(body, "ModelBase"), "mdl" + name.Replace("Body", ""));
            body.AddComponent<CharacterDirection>().modelAnimator = model.AddComponent<Animator>();
            model.AddComponent<CharacterModel>();
            for (int i = 0; i < renderers; i++)
                Child(model, name + "Mesh" + i).AddComponent<SkinnedMeshRenderer>().sharedMaterials = new[] { new Material { name = "mat" + name + i, shader = Shader.Find("Hopoo Games/Deferred/Standard") } };
            ModelSkinController skins = model.AddComponent<ModelSkinController>();
            skins.skins = Enumerable.Range(0, skinCount).Select(i => new SkinDef { name = "skin" + name.Replace("Body", "") + (i == 0 ? "Default" : "Alt"), nameToken = name.ToUpperInvariant() + "_SKIN" + i, rootObject = model }).ToArray();
            HurtBoxGroup group = model.AddComponent<HurtBoxGroup>();
            GameObject hurtbox = Child(model, "Hurtbox");
            hurtbox.layer = LayerIndex.entityPrecise.intVal;
            hurtbox.transform.localPosition = Vector3.up;
            hurtbox.AddComponent<SphereCollider>().radius = 1f;
            HurtBox box = hurtbox.AddComponent<HurtBox>();
            box.healthComponent = body.GetComponent<HealthComponent>();
            box.hurtBoxGroup = group;
            group.hurtBoxes = new[] { box };
            return body;
        }

        static GameObject MakeProjectile(string name)
        {
            GameObject projectile = Engine.NewPrefab(name);
            projectile.AddComponent<SphereCollider>().radius = 0.5f;
            projectile.AddComponent<ProjectileController>();
            projectile.AddComponent<ProjectileDamage>();
            projectile.AddComponent<ProjectileSimple>();
            projectile.AddComponent<ProjectileImpactExplosion>();
            return projectile;
        }
    }

    /// <summary>
    /// Run is a static class in this stub, unlike the game, where it is a component reached through
    /// Run.instance.
    /// </summary>
    public static class Run
    {
        public static event Action onRunStartGlobal;
        public static CharacterBody player;

        /// <summary>A new run: the bodies of the last one are gone and everything that resets per run is told.</summary>
        public static void Start()
        {
            foreach (GameObject body in Engine.SceneObjects.Where(g => g.GetComponent<CharacterBody>() != null).ToList()) UnityEngine.Object.Destroy(body);
            player = null;
            onRunStartGlobal?.Invoke();
        }

        /// <summary>Spawns the player's body, with the camera on it and the HUD made.</summary>
        public static CharacterBody SpawnSurvivor(string bodyName, Vector3 position)
        {
            player = Spawn(bodyName, position, TeamIndex.Player);
            new GameObject("CameraRig").AddComponent<CameraRigController>();
            UI.HUD.Create();
            return player;
        }

        /// <summary>
        /// The body is instantiated with no CharacterMaster in this stub, so its master stays null,
        /// unlike the game, where a master spawns the body and owns it.
        /// </summary>
        public static CharacterBody Spawn(string bodyName, Vector3 position, TeamIndex team)
        {
            GameObject prefab = BodyCatalog.FindBodyPrefab(bodyName) ?? throw new ArgumentException("no body named " + bodyName);
            GameObject body = UnityEngine.Object.Instantiate(prefab, position, Quaternion.identity);
            body.GetComponent<TeamComponent>().teamIndex = team;
            Debug.Log($"[spawn] {body.name} ({team}) at {position}");
            return body.GetComponent<CharacterBody>();
        }
    }
}

namespace RoR2.UI
{
    /// <summary>The in-game HUD: its clusters that elements are added to.</summary>
    public class HUD : MonoBehaviour
    {
        public static event Action<HUD> onHudCreated;
        public Transform bottomLeftCluster, bottomRightCluster, barRoots;

        public static HUD Create()
        {
            GameObject root = new GameObject("HUD");
            foreach (string cluster in new[] { "BottomLeftCluster", "BottomRightCluster", "BarRoots" }) new GameObject(cluster).transform.SetParent(root.transform);
            return root.AddComponent<HUD>();
        }

        void Awake()
        {
            bottomLeftCluster = transform.Find("BottomLeftCluster");
            bottomRightCluster = transform.Find("BottomRightCluster");
            barRoots = transform.Find("BarRoots");
            onHudCreated?.Invoke(this);
        }
    }

    /// <summary>The character select screen: shows a survivor's display model and readies up.</summary>
    public static class CharacterSelectController
    {
        public static event Action<SurvivorDef, GameObject> onReadyUp;
        public static SurvivorDef selected;
        public static GameObject display;

        public static GameObject SelectSurvivor(SurvivorDef survivor)
        {
            if (display) UnityEngine.Object.Destroy(display);
            selected = survivor;
            display = UnityEngine.Object.Instantiate(survivor.displayPrefab, Vector3.zero, Quaternion.identity);
            return display;
        }

        public static void ReadyUp() => onReadyUp?.Invoke(selected, display);
    }
}
