/*
 * Registers Vegeta as a playable character on top of the shared CharacterRegistrationBase. The
 * BepInEx plugin's Awake only constructs VegetaCharacterRegistration, and that constructor does
 * the whole setup in a fixed order. It loads assets, records the name data, registers the body
 * with its model-swap type, icon and prefab, and builds the projectiles. It then subscribes to the
 * transformation, reset and UI delegates and registers a duo skill. The overrides below supply the
 * per-character pieces: components, skills, stats, passive text, death and ready-up voices, valid
 * transformations and the menu display. m_cachedCharacterName, copied from CharacterName, is how
 * the transformation hook recognises this character.
 */
using UnityEngine;
using R2API;
using RoR2;
using RoR2.Skills;
using BepInEx;
using BepInEx.Configuration;
using NS_KingModUtilities;
using R2API.Utils;
using RoR2.Networking;

namespace NS_Vegeta
{
    /// <summary>
    /// Because of the two hard dependencies, BepInEx loads this plugin only when the utilities
    /// plugin and R2API are present. The submodule attribute asks R2API to enable the listed
    /// modules that this code relies on, such as PrefabAPI for projectile cloning.
    /// </summary>
    [BepInPlugin(MOD_UID, MOD_NAME, "1.2.5")]
    [R2APISubmoduleDependency(new string[] { "SurvivorAPI", "LoadoutAPI", "EntityAPI", "EffectAPI", "AssetPlus", "PrefabAPI", "CommandHelper" })]
    [BepInDependency("com.Talnetix.KingModUtilities", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api", BepInDependency.DependencyFlags.HardDependency)]
    public class VegetaPlugin : BaseUnityPlugin
    {
        public const string MOD_NAME = "VegetaMod";
        public const string MOD_UID = "com.Talnetix.VegetaMod";

        // Nothing else in the plugin reads it; all of the registration work happens inside the
        // constructor.
        private VegetaCharacterRegistration m_characterRegistration;

        // Awake is called when the game initialises this plugin
        private void Awake()
        {
            m_characterRegistration = new VegetaCharacterRegistration();
        }
    }

    public class VegetaCharacterRegistration : CharacterRegistrationBase
    {
        public static string CharacterName = "Vegeta";
        /// <summary>
        /// Must equal the character prefab's asset name in the bundle, because both
        /// RegisterCharacter and CallSpawnCharacterMenuDisplay load the prefab with this exact
        /// string instead of using VegetaAssets.vegeta_obj.
        /// </summary>
        public static string CharacterAssetPrefabName = "vegeta_obj";
        public static string CharacterPrefabName = "VegetaBody";

        public VegetaCharacterRegistration()
        {
            // The order below matters. PopulateAssets runs first because RegisterCharacter reads
            // VegetaIcon.texture and LocalAssetBundle, which are null until then. The name data
            // must exist before SetupValidTransformationIndexes fetches it by
            // m_cachedCharacterName. GetCharacterNameData is passed with ref, so it returns by
            // reference and the added indexes land in the stored entry. Handlers are attached with
            // += and never removed here, so a second instance would run each one twice.
            MainPlugin.DebugLog("VegetaCharacterRegistration Constructed!");

            // Populate our assets before doing anything else
            VegetaAssets.PopulateAssets();

            // Add our character name to the character mod data manager
            CharacterModDataManager.AddCharacterNameData(CharacterName, CharacterAssetPrefabName, CharacterPrefabName);

            // Must be set before the hook subscription and the GetCharacterNameData lookup below,
            // since both depend on this value.
            m_cachedCharacterName = CharacterName;

            // Register our character. We do this by sending it through to this protected virtual call.
            RegisterCharacter(CharacterName,
                typeof(VegetaCharacterModelSwap),
                VegetaAssets.VegetaIcon.texture,
                VegetaAssets.LocalAssetBundle.LoadAsset<GameObject>(CharacterAssetPrefabName), 1, 2, 1, 2, 7);

            // Create and register projectiles
            SetupProjectiles();

            // Setup the default runtime transformation indexes.
            TransformationBank.SetupDefaultRuntimeTransformationIndexes_Delegate += SetupDefaultRuntimeTransformationIndexes_Hook;

            // Setup the valid list of selectable transformations for the character
            SetupValidTransformationIndexes(ref CharacterModDataManager.GetCharacterNameData(m_cachedCharacterName));

            // Reset the static majin values
            MainPlugin.s_delegate_ResetStaticCharacterValues += MajinHandler.ResetStaticValues;

            // Ui add
            UIManager.s_delegate_AddAdditionalUIElements += UI_Majin.AddMajinUIElement;

            // Add duo skill
            DuoSkillManager.AddDuoSkillRegistration("DuoFinalKamehamehaSkill", CharacterName, typeof(DuoFinalKamehamehaSkill_Vegeta));
        }

        // The virtual function that initialises any protected components.
        protected override void RegisterComponents(GameObject mainBody, GameObject displayBody, CharacterModData cmd)
        {
            // The base components go on first. VegetaTransformationData is added to both the
            // gameplay body and the display body. The transformation, network, majin and duo-skill
            // handlers go only on the gameplay body.
            base.RegisterComponents(mainBody, displayBody, cmd);

            // Add our transformation data
            mainBody.AddComponent<VegetaTransformationData>(); // Add this first so we can send the transformation metadata
            displayBody.AddComponent<VegetaTransformationData>(); // Add this first so we can send the transformation metadata

            // Add our transformation handler
            mainBody.AddComponent<VegetaTransformationHandler>();

            // Add a network handler
            mainBody.AddComponent<VegetaNetworkHandler>();

            // Add a majin handler
            mainBody.AddComponent<MajinHandler>();

            // Add a duo skill handler
            mainBody.AddComponent<VegetaDuoSkillHandler>();
        }

        // The virtual function that initialises the skills.
        protected override void RegisterSkills(GameObject characterPrefab, SkillLocator locator)
        {
            // Initialise all the skills.
            SkillFamily primary = locator.primary.skillFamily;
            // The slots hold several variants: secondary and special each get two skills below.
            SkillFamily secondary = locator.secondary.skillFamily;
            SkillFamily utility = locator.utility.skillFamily;
            SkillFamily special = locator.special.skillFamily;

            // The last argument is each skill's Ki cost.
            Register_Skill(primary, typeof(VegetaMeleeStrikeSkill), "Melee Strike", VegetaMeleeStrikeSkill.GetSkillDescription(), BaseAssets.MeleeStrikeSkillIcon, false, 0f);
            Register_Skill(secondary, typeof(ContinuousEnergyBlastSkill), "Continuous Energy Blast", ContinuousEnergyBlastSkill.GetSkillDescription(), BaseAssets.KiBlastBarrageSkillIcon, false, ContinuousEnergyBlastSkill.BaseKiCost);
            Register_Skill(secondary, typeof(SledgehammerSkill), "Rising Sledgehammer", SledgehammerSkill.GetSkillDescription(), BaseAssets.MeleeSkillIcon, true, SledgehammerSkill.BaseKiCost);
            // Melee Strike and Empowered Ki Charge pass 0f, so they cost no Ki. Every other skill
            // registered here takes its cost from its own class's BaseKiCost.
            Register_Skill(utility, typeof(VegetaKichargeSkill), "Empowered Ki Charge", VegetaKichargeSkill.GetSkillDescription(), BaseAssets.KiChargeSkillIcon, false, 0f);
            Register_Skill(special, typeof(GalickGunSkill), "Galick Gun", GalickGunSkill.GetSkillDescription(), VegetaAssets.GalickGunSkillIcon, false, GalickGunSkill.BaseKiCost);
            Register_Skill(special, typeof(GalaxyBreakerSkill), "Galaxy Breaker", GalaxyBreakerSkill.GetSkillDescription(), VegetaAssets.GalaxyBreakerSkillIcon, false, GalaxyBreakerSkill.BaseKiCost);

            // With this flag off, the character registers only the six skills above. With it on,
            // seven more go into the ultimate family of CharacterModSkillsHandler rather than a
            // SkillLocator slot.
            if (MainPlugin.ENABLE_UNIQUE_SKILLS)
            {
                // The prefab must already carry CharacterModSkillsHandler when this runs.
                // Otherwise GetComponent returns null and the first ultimate registration throws.
                CharacterModSkillsHandler CharacterModSkillsHandlerComponent = characterPrefab.GetComponent<CharacterModSkillsHandler>();
                
                // Special skills
                Register_Skill(CharacterModSkillsHandlerComponent.ultimate.skillFamily, typeof(BigBangAttackSkill), BigBangAttackSkill.SkillName,
                    BigBangAttackSkill.GetSkillDescription(), VegetaAssets.BigBangAttackIcon, true, BigBangAttackSkill.BaseKiCost);

                Register_Skill(CharacterModSkillsHandlerComponent.ultimate.skillFamily, typeof(FinalFlashSkill), "Final Flash",
                    FinalFlashSkill.GetSkillDescription(), VegetaAssets.FinalFlashIcon, true, FinalFlashSkill.BaseKiCost);

                Register_Skill(CharacterModSkillsHandlerComponent.ultimate.skillFamily, typeof(FinalExplosionSkill), FinalExplosionSkill.SkillName,
                    FinalExplosionSkill.GetSkillDescription(), VegetaAssets.FinalExplosionIcon, true, FinalExplosionSkill.BaseKiCost);

                Register_Skill(CharacterModSkillsHandlerComponent.ultimate.skillFamily, typeof(ProminenceFlashSkill), "Prominence Flash",
                    ProminenceFlashSkill.GetSkillDescription(), VegetaAssets.ProminenceFlashIcon, true, ProminenceFlashSkill.BaseKiCost);

                Register_Skill(CharacterModSkillsHandlerComponent.ultimate.skillFamily, typeof(NiagraPummelSkill), NiagraPummelSkill.SkillName,
                    NiagraPummelSkill.GetSkillDescription(), VegetaAssets.NiagraPummelIcon, true, NiagraPummelSkill.BaseKiCost);

                // Reuses FinalExplosionIcon, so both Final Explosion skills show the same icon in
                // the loadout.
                Register_Skill(CharacterModSkillsHandlerComponent.ultimate.skillFamily, typeof(FullPowerFinalExplosionSkill), FullPowerFinalExplosionSkill.SkillName,
                    FullPowerFinalExplosionSkill.GetSkillDescription(), VegetaAssets.FinalExplosionIcon, true, FullPowerFinalExplosionSkill.BaseKiCost);

                Register_Skill(CharacterModSkillsHandlerComponent.ultimate.skillFamily, typeof(FinalShineAttackSkill), "Final Shine Attack",
                    FinalShineAttackSkill.GetSkillDescription(), VegetaAssets.FinalShineAttackSkillIcon, true, FinalShineAttackSkill.BaseKiCost);
            }
        }

        protected override void OnCharacterDeath(GameObject characterGO)
        {
            // Both voice overrides play a VegetaSounds ID on the given object through
            // MainPlugin.PlayVoiceSoundEvent.
            MainPlugin.PlayVoiceSoundEvent(characterGO, VegetaSounds.vgt_death_voices, 100);
        }

        protected override void OnCharacterReadyUp(GameObject sourceGo)
        {
            MainPlugin.PlayVoiceSoundEvent(sourceGo, VegetaSounds.vgt_readyup_voice, 100);
        }

        protected override void SetupProjectiles()
        {
            // Both projectiles are clones of the game's MageLightningBombProjectile loaded from
            // Resources. Each clone gets its own name, and that same string is used when it is
            // registered with CreateNewProjectile.
            GameObject yellowKiblastPrefab = PrefabAPI.InstantiateClone(UnityEngine.Resources.Load<GameObject>("prefabs/projectiles/MageLightningBombProjectile"), "YellowKiBlastProjectile");
            MainPlugin.s_projectileRegistrationManager.InitProjectileImpactData(ref yellowKiblastPrefab, true, 0.8f, 1.6f, false, false);

            MainPlugin.s_projectileRegistrationManager.CreateNewProjectile("YellowKiBlastProjectile", DamageType.Generic, yellowKiblastPrefab, VegetaAssets.YellowKiblastGO, VegetaAssets.YellowKiblastExplosion_FX);

            GameObject bigBangAttackPrefab = PrefabAPI.InstantiateClone(UnityEngine.Resources.Load<GameObject>("prefabs/projectiles/MageLightningBombProjectile"), "BigBangAttackProjectile");
            // These settings belong to the cloned prefab, so every Big Bang projectile spawned
            // from it shakes the camera, plays BaseSounds.explosion_0 and spawns
            // BigBangAttackExplosionFX when destroyed.
            OnProjectileDestroyComponent ddpc = bigBangAttackPrefab.AddComponent<OnProjectileDestroyComponent>();
            ddpc.cameraShakeOnDestroy = true;
            ddpc.shakeDuration = 1.1f;
            ddpc.shakeRadius = 150f;
            ddpc.shakeAmplitude = 2f;
            ddpc.shakeDecayAmplitude = true;
            ddpc.shakeFrequency = 180f;
            ddpc.SoundIDToPlayOnDestroy = BaseSounds.explosion_0;
            ddpc.ExplosionFX = VegetaAssets.BigBangAttackExplosionFX;

            MainPlugin.s_projectileRegistrationManager.InitProjectileImpactData(ref bigBangAttackPrefab, false, 1.25f, 10f, true, true);
            // BaseAssets.BlankGO fills the slot where the yellow blast passes its explosion FX,
            // because this projectile's explosion effect and sound come from the destroy component
            // above.
            MainPlugin.s_projectileRegistrationManager.CreateNewProjectile("BigBangAttackProjectile", DamageType.Generic, bigBangAttackPrefab, VegetaAssets.BigBangAttackProjectileGO, BaseAssets.BlankGO);
        }

        protected override void RegisterPassiveSkillInfo(SkillLocator locator)
        {
            // The key names are read from MainPlugin.Input_TransformKey and Input_PowerDownKey
            // with ToString when this runs, so the text shows the bindings as they were at
            // registration. ColorText wraps each segment in the given hex colour.
            locator.passiveSkill.skillDescriptionToken = "All skills have no cooldowns; A "
                + MainPlugin.ColorText("Ki", "#03bcff") + " resource is used instead!.\n"
                + "Perform a " + MainPlugin.ColorText("Main Transformation", "#FF5400") + " by tapping " + MainPlugin.ColorText(MainPlugin.Input_TransformKey.ToString(), "#03f4fc")
                + " (View Transformations Tab for more info).\n"
                + MainPlugin.ColorText("Power down", "#FF5400") + " by tapping " + MainPlugin.ColorText(MainPlugin.Input_PowerDownKey.ToString(), "#03f4fc")
                + ".\n"
                + MainPlugin.ColorText("Fly", "#FF5400") + " by holding " + MainPlugin.ColorText("Jump", "#03f4fc") + ".";
            locator.passiveSkill.skillNameToken = "Saiyan Blood";
            locator.passiveSkill.icon = BaseAssets.TransformationSkillIcon;
        }

        // Custom Data
        private void SetupDefaultRuntimeTransformationIndexes_Hook(string characterName)
        {
            if (m_cachedCharacterName == characterName)
            {
                // The bank's delegate passes a character name, and only Vegeta's name adds
                // anything. The defaults, in this order, are Base Form, five Super Saiyan forms,
                // Blue Evolved and Kaioken None, each found by its exact loaded name.
                TransformationBank.AddChosenRuntimeTransformationIndex_Unsorted(TransformationBank.FindLoadedTransformationIndex("Base Form"));
                TransformationBank.AddChosenRuntimeTransformationIndex_Unsorted(TransformationBank.FindLoadedTransformationIndex("Super Saiyan"));
                TransformationBank.AddChosenRuntimeTransformationIndex_Unsorted(TransformationBank.FindLoadedTransformationIndex("Ascended Super Saiyan"));
                TransformationBank.AddChosenRuntimeTransformationIndex_Unsorted(TransformationBank.FindLoadedTransformationIndex("Super Saiyan 2"));
                TransformationBank.AddChosenRuntimeTransformationIndex_Unsorted(TransformationBank.FindLoadedTransformationIndex("Super Saiyan God"));
                TransformationBank.AddChosenRuntimeTransformationIndex_Unsorted(TransformationBank.FindLoadedTransformationIndex("Super Saiyan Blue"));
                TransformationBank.AddChosenRuntimeTransformationIndex_Unsorted(TransformationBank.FindLoadedTransformationIndex("Super Saiyan Blue Evolved"));
                TransformationBank.AddChosenRuntimeTransformationIndex_Unsorted(TransformationBank.FindLoadedTransformationIndex("Kaioken None"));
            }
        }

        // Custom Data
        protected override void SetupValidTransformationIndexes(ref CharacterModData cmd)
        {
            // The eleven valid main forms leave out Base Form and Kaioken None from the default
            // list. They add Super Saiyan 3 and 4 and the God 3, Blue 3 and Blue Evolved 3 forms,
            // which the defaults do not include.
            cmd.ValidMainTransformationsIndexes.Add(TransformationBank.FindLoadedTransformationIndex("Super Saiyan"));
            cmd.ValidMainTransformationsIndexes.Add(TransformationBank.FindLoadedTransformationIndex("Ascended Super Saiyan"));
            cmd.ValidMainTransformationsIndexes.Add(TransformationBank.FindLoadedTransformationIndex("Super Saiyan 2"));
            cmd.ValidMainTransformationsIndexes.Add(TransformationBank.FindLoadedTransformationIndex("Super Saiyan 3"));
            cmd.ValidMainTransformationsIndexes.Add(TransformationBank.FindLoadedTransformationIndex("Super Saiyan God"));
            cmd.ValidMainTransformationsIndexes.Add(TransformationBank.FindLoadedTransformationIndex("Super Saiyan Blue"));
            cmd.ValidMainTransformationsIndexes.Add(TransformationBank.FindLoadedTransformationIndex("Super Saiyan Blue Evolved"));
            cmd.ValidMainTransformationsIndexes.Add(TransformationBank.FindLoadedTransformationIndex("Super Saiyan God 3"));
            cmd.ValidMainTransformationsIndexes.Add(TransformationBank.FindLoadedTransformationIndex("Super Saiyan Blue 3"));
            cmd.ValidMainTransformationsIndexes.Add(TransformationBank.FindLoadedTransformationIndex("Super Saiyan 4"));
            cmd.ValidMainTransformationsIndexes.Add(TransformationBank.FindLoadedTransformationIndex("Super Saiyan Blue Evolved 3"));
        }

        protected override void RegisterStats(CharacterBody characterBody)
        {
            characterBody.baseJumpPower = 20f;
            characterBody.baseJumpCount = 2;

            // Each per-level value adds to its base once for every level after the first. For
            // example, at level 3 max health is 160 + 25 × 2 = 210, regen is 2 + 0.3 × 2 = 2.6 and
            // damage is 13 + 2 × 2 = 17.
            characterBody.baseMaxHealth = 160f;
            characterBody.levelMaxHealth = 25f;
            characterBody.baseRegen = 2f;
            characterBody.levelRegen = 0.3f;

            characterBody.baseArmor = 20f;

            characterBody.baseDamage = 13f;
            characterBody.levelDamage = 2f;

            characterBody.baseMoveSpeed = 9f;
        }

        protected override void CallSpawnCharacterMenuDisplay()
        {
            // Loads the prefab from the bundle by CharacterAssetPrefabName again, so renaming the
            // bundle asset also means changing that constant.
            CharacterRegistrationBase.SpawnCharacterMenuDisplay(VegetaAssets.LocalAssetBundle.LoadAsset<GameObject>(CharacterAssetPrefabName), new Vector3(5f, 1.2f, 0.0f));
        }
    }
}
