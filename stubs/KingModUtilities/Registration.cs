// Replacement of the framework's character registration (part of NS_KingModUtilities): the
// character data, the template methods that build and register a survivor, skill definitions
// that cost Ki, projectiles, and duo skill registrations.
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using R2API;
using RoR2;
using RoR2.Projectile;
using RoR2.Skills;
using UnityEngine;

namespace NS_KingModUtilities
{
    /// <summary>
    /// CharacterModDataManager keeps one record per character in an array that grows by one on each
    /// add, and returns it by reference so registration can fill in its prefabs. RegisterCharacter
    /// clones the game's Commando body, adds the model swap type to both body and display, and
    /// gives each slot an empty skill family of the given size. It then runs the overrides in
    /// order: components first, because the ultimate family is set on the CharacterModSkillsHandler
    /// added there, then skills, stats and passive info. Finally it adds body and survivor to the
    /// game's catalogs and hooks death and ready-up events, filtered to this character.
    /// Register_Skill fills the first empty variant, and projectiles and duo skills are recorded
    /// for the game or for later lookup.
    /// </summary>
    public class CharacterModData
    {
        public string characterName, assetPrefabName, prefabName;
        public GameObject bodyPrefab, displayPrefab;
        public List<int> ValidMainTransformationsIndexes = new List<int>();
    }

    public static class CharacterModDataManager
    {
        static CharacterModData[] s_data = new CharacterModData[0];

        public static void AddCharacterNameData(string characterName, string assetPrefabName, string prefabName)
        {
            Array.Resize(ref s_data, s_data.Length + 1);
            s_data[s_data.Length - 1] = new CharacterModData { characterName = characterName, assetPrefabName = assetPrefabName, prefabName = prefabName };
        }

        /// <summary>The character's data, by reference, so that callers fill it in place.</summary>
        public static ref CharacterModData GetCharacterNameData(string characterName)
        {
            for (int i = 0; i < s_data.Length; i++)
                if (s_data[i].characterName == characterName) return ref s_data[i];
            throw new KeyNotFoundException("no character data for " + characterName);
        }

        public static CharacterModData FindByBody(GameObject body) => s_data.FirstOrDefault(d => body.name.Replace("(Clone)", "") == d.prefabName);
    }

    /// <summary>A skill that costs Ki: refused when Ki is short, paid when it starts.</summary>
    public class CharacterModSkillDef : SkillDef
    {
        public float kiCost;
        int m_lastRefusalFrame = -10;

        /// <summary>Refused while Ki is short; a held button is told once.</summary>
        public override bool CanExecute(GenericSkill skillSlot)
        {
            KiHandler ki = skillSlot.GetComponent<KiHandler>();
            if (ki == null || ki.GetCurrentKi() >= kiCost) return true;
            if (Time.frameCount - m_lastRefusalFrame > 1) Debug.Log($"[ki] {skillName} refused: {ki.GetCurrentKi():0.#} Ki of {kiCost:0.#}");
            m_lastRefusalFrame = Time.frameCount;
            return false;
        }

        public override void OnExecute(GenericSkill skillSlot)
        {
            KiHandler ki = skillSlot.GetComponent<KiHandler>();
            if (ki != null && kiCost > 0f)
            {
                ki.AddCurrentKi(-kiCost);
                Debug.Log($"[ki] {skillName} costs {kiCost:0.#}: {ki.GetCurrentKi():0.#} left");
            }
            base.OnExecute(skillSlot);
        }
    }

    public abstract class CharacterRegistrationBase
    {
        protected string m_cachedCharacterName;

        /// <summary>
        /// Makes the body from the game's survivor template with the model swap, and the display
        /// body from the bundle model; gives them their skill families of the given sizes, runs
        /// the overrides, and registers body and survivor with the game.
        /// </summary>
        protected void RegisterCharacter(string characterName, Type modelSwapType, Texture2D icon, GameObject characterModel,
            int primaryCount, int secondaryCount, int utilityCount, int specialCount, int ultimateCount)
        {
            CharacterModData cmd = CharacterModDataManager.GetCharacterNameData(characterName);
            GameObject mainBody = PrefabAPI.InstantiateClone(Resources.Load<GameObject>("prefabs/characterbodies/CommandoBody"), cmd.prefabName);
            GameObject displayBody = PrefabAPI.InstantiateClone(characterModel, characterName + "Display");
            mainBody.AddComponent(modelSwapType);
            displayBody.AddComponent(modelSwapType);
            cmd.bodyPrefab = mainBody;
            cmd.displayPrefab = displayBody;

            CharacterBody body = mainBody.GetComponent<CharacterBody>();
            body.baseNameToken = characterName.ToUpperInvariant() + "_BODY_NAME";
            body.portraitIcon = icon;
            LanguageAPI.Add(body.baseNameToken, characterName);

            SkillLocator locator = mainBody.GetComponent<SkillLocator>();
            locator.primary._skillFamily = NewFamily(primaryCount);
            locator.secondary._skillFamily = NewFamily(secondaryCount);
            locator.utility._skillFamily = NewFamily(utilityCount);
            locator.special._skillFamily = NewFamily(specialCount);

            RegisterComponents(mainBody, displayBody, cmd);
            mainBody.GetComponent<CharacterModSkillsHandler>().ultimate._skillFamily = NewFamily(ultimateCount);
            RegisterSkills(mainBody, locator);
            RegisterStats(body);
            RegisterPassiveSkillInfo(locator);

            BodyCatalog.getAdditionalEntries += list => list.Add(mainBody);
            SurvivorDef survivor = new SurvivorDef { name = characterName, bodyPrefab = mainBody, displayPrefab = displayBody };
            SurvivorCatalog.getAdditionalSurvivorDefs += list => list.Add(survivor);
            GlobalEventManager.onCharacterDeathGlobal += report => { if (report.victimBody != null && CharacterModDataManager.FindByBody(report.victimBody.gameObject) == cmd) OnCharacterDeath(report.victimBody.gameObject); };
            RoR2.UI.CharacterSelectController.onReadyUp += (selected, display) => { if (selected == survivor) OnCharacterReadyUp(display); };

            CallSpawnCharacterMenuDisplay();
            MainPlugin.DebugLog($"Registered survivor {characterName} ({cmd.prefabName})");
        }

        static SkillFamily NewFamily(int size) => new SkillFamily { variants = new SkillFamily.Variant[size] };

        /// <summary>The framework's components of every character body; the display body gets none of them.</summary>
        protected virtual void RegisterComponents(GameObject mainBody, GameObject displayBody, CharacterModData cmd)
        {
            mainBody.AddComponent<KiHandler>();
            mainBody.AddComponent<PowerLevelHandler>();
            mainBody.AddComponent<BonusStatHandler>();
            mainBody.AddComponent<TargetTracker>();
            mainBody.AddComponent<CharacterModSkillsHandler>().ultimate = mainBody.AddComponent<GenericSkill>();
            mainBody.GetComponent<CharacterModSkillsHandler>().ultimate.selectedVariant = -1;
        }

        protected abstract void RegisterSkills(GameObject characterPrefab, SkillLocator locator);
        protected virtual void RegisterStats(CharacterBody characterBody) { }
        protected virtual void RegisterPassiveSkillInfo(SkillLocator locator) { }
        protected virtual void SetupProjectiles() { }
        protected virtual void SetupValidTransformationIndexes(ref CharacterModData cmd) { }
        protected virtual void CallSpawnCharacterMenuDisplay() { }
        protected virtual void OnCharacterDeath(GameObject characterGO) { }
        protected virtual void OnCharacterReadyUp(GameObject sourceGo) { }

        /// <summary>Puts the skill into the first free variant of the family.</summary>
        protected void Register_Skill(SkillFamily family, Type stateType, string skillName, string description, Sprite icon, bool mustKeyPress, float kiCost)
        {
            int slot = Array.FindIndex(family.variants, v => v.skillDef == null);
            if (slot < 0)
            {
                Debug.LogError($"[KingMod] no free variant for {skillName}");
                return;
            }
            family.variants[slot].skillDef = new CharacterModSkillDef
            {
                name = skillName, skillName = skillName, skillNameToken = skillName, skillDescriptionToken = description, icon = icon,
                activationState = new SerializableEntityStateType(stateType), mustKeyPress = mustKeyPress, kiCost = kiCost,
            };
        }

        /// <summary>Shows the model in the title menu at the position.</summary>
        public static void SpawnCharacterMenuDisplay(GameObject model, Vector3 position)
        {
            GameObject display = UnityEngine.Object.Instantiate(model, position, Quaternion.identity);
            display.name = model.name + "(MenuDisplay)";
            Debug.Log($"[menu] {model.name} shown at {position}");
        }
    }

    public class ProjectileRegistrationManager
    {
        /// <summary>Collision and blast radius of the projectile, and how it explodes.</summary>
        public void InitProjectileImpactData(ref GameObject prefab, bool destroyOnWorld, float collisionRadius, float blastRadius, bool explodeOnLifeTimeExpiration, bool applyBlastForce)
        {
            prefab.GetComponent<SphereCollider>().radius = collisionRadius;
            ProjectileImpactExplosion impact = prefab.GetComponent<ProjectileImpactExplosion>();
            impact.destroyOnWorld = destroyOnWorld;
            impact.blastRadius = blastRadius;
            impact.explodeOnLifeTimeExpiration = explodeOnLifeTimeExpiration;
            impact.applyBlastForce = applyBlastForce;
        }

        /// <summary>Names the projectile, gives it its damage type, look and impact effect, and adds it to the game's catalog.</summary>
        public void CreateNewProjectile(string projectileName, DamageType damageType, GameObject prefab, GameObject ghost, GameObject impactFX)
        {
            prefab.name = projectileName;
            prefab.GetComponent<ProjectileDamage>().damageType = damageType;
            prefab.GetComponent<ProjectileController>().ghostPrefab = ghost;
            prefab.GetComponent<ProjectileImpactExplosion>().impactEffect = impactFX;
            ProjectileCatalog.getAdditionalEntries += list => list.Add(prefab);
        }
    }

    /// <summary>Shakes the camera, plays a sound and shows an explosion where its projectile ends.</summary>
    public class OnProjectileDestroyComponent : MonoBehaviour
    {
        public bool cameraShakeOnDestroy;
        public float shakeDuration, shakeRadius, shakeAmplitude, shakeFrequency;
        public bool shakeDecayAmplitude;
        public uint SoundIDToPlayOnDestroy;
        public GameObject ExplosionFX;

        void OnDestroy()
        {
            if (cameraShakeOnDestroy) MainPlugin.CreateCameraShake(transform.position, shakeDuration, shakeRadius, shakeAmplitude, shakeFrequency, 0f, shakeDecayAmplitude);
            if (SoundIDToPlayOnDestroy != 0) MainPlugin.PlaySoundEvent(gameObject, SoundIDToPlayOnDestroy, 100);
            MainPlugin.SpawnFX(ExplosionFX, transform.position, Quaternion.identity, 3f);
        }
    }

    public static class DuoSkillManager
    {
        static readonly List<(string skillName, string characterName, Type state)> s_registrations = new List<(string, string, Type)>();
        public static IEnumerable<(string skillName, string characterName, Type state)> Registrations => s_registrations;

        public static void AddDuoSkillRegistration(string duoSkillName, string characterName, Type stateType) => s_registrations.Add((duoSkillName, characterName, stateType));

        public static Type FindDuoSkillState(string duoSkillName, string characterName) =>
            s_registrations.Where(r => r.skillName == duoSkillName && r.characterName == characterName).Select(r => r.state).FirstOrDefault();
    }
}
