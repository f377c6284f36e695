// Replacement of the framework's body components (part of NS_KingModUtilities): the network
// handler, Ki, power level, bonus stats, the ultimate slot, target tracking, the base of
// character components, the model swap, duo requests and the HUD element manager.
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using KingEnums;
using RoR2;
using UnityEngine;

namespace NS_KingModUtilities
{
    /// <summary>
    /// Carries what one player's game must show the others. The host is the only player here, so
    /// each call does its work on this machine.
    /// </summary>
    public class NetworkHandler : MonoBehaviour
    {
        public void PlaySoundNetworked(GameObject source, uint soundID, float volume, bool voiceSound = false)
        {
            if (voiceSound) MainPlugin.PlayVoiceSoundEvent(source, soundID, volume);
            else MainPlugin.PlaySoundEvent(source, soundID, volume);
        }

        public void ApplyBuffNetworked(GameObject target, BuffIndex buff, float duration) => target.GetComponent<CharacterBody>().AddTimedBuff(buff, duration);

        public void ApplyDamageNetworked(DamageInfo damageInfo, GameObject victim) => victim.GetComponent<HealthComponent>().TakeDamage(damageInfo);

        /// <summary>Plays the animation state on the layer; when skipIfPlaying, a state already playing there goes on.</summary>
        public void PlayAnimationNetworked(CharacterDirection direction, string stateName, float fadeTime, int layer, bool skipIfPlaying = true)
        {
            Animator animator = direction.modelAnimator;
            if (animator == null || (skipIfPlaying && animator.GetCurrentState(layer) == stateName)) return;
            animator.CrossFadeInFixedTime(stateName, fadeTime, layer);
        }

        /// <summary>The copy for the other players; the host has none to send to, and callers show their own.</summary>
        public void SpawnFXNetworked(GameObject fx, Vector3 position, Quaternion rotation, float duration = 2f) { }
    }

    public class NetworkComponent : NetworkHandler { }

    public class KiHandler : MonoBehaviour
    {
        float m_maxKi = 500f, m_currentKi = 500f;

        public float GetMaxKi() => m_maxKi;
        public float GetCurrentKi() => m_currentKi;
        public void SetCurrentKi(float ki) => m_currentKi = Mathf.Clamp(ki, 0f, m_maxKi);
        public void AddCurrentKi(float ki) => SetCurrentKi(m_currentKi + ki);
    }

    public class PowerLevelHandler : MonoBehaviour
    {
        float m_powerLevel;

        public float GetPowerLevel() => m_powerLevel;

        public void SetPowerLevel(float powerLevel)
        {
            m_powerLevel = powerLevel;
            Debug.Log($"[power] {name}: {powerLevel:n0}");
        }
    }

    public class BonusStatBundle
    {
        public readonly string name;
        public readonly List<(string stat, bool isPercent, float value)> stats = new List<(string, bool, float)>();

        public BonusStatBundle(string bundleName) { name = bundleName; }

        /// <summary>A flat amount, or a percent given as a multiplier (0.5 for +50%).</summary>
        public void AddBonusStat(string stat, bool isPercent, float value) => stats.Add((stat, isPercent, value));
    }

    public class BonusStatHandler : MonoBehaviour
    {
        readonly List<BonusStatBundle> m_bundles = new List<BonusStatBundle>();

        public void AddBonusStatBundle(BonusStatBundle bundle)
        {
            m_bundles.RemoveAll(b => b.name == bundle.name);
            m_bundles.Add(bundle);
            GetComponent<CharacterBody>().RecalculateStats();
        }

        public void RemoveBonusStatBundle(ref string bundleName)
        {
            string removed = bundleName;
            m_bundles.RemoveAll(b => b.name == removed);
            GetComponent<CharacterBody>().RecalculateStats();
        }

        /// <summary>Each stat gets its flat bonuses added, then is raised by the sum of its percent bonuses.</summary>
        internal static void RecalculateStats(On.RoR2.CharacterBody.orig_RecalculateStats orig, CharacterBody body)
        {
            orig(body);
            BonusStatHandler handler = body.GetComponent<BonusStatHandler>();
            if (handler == null) return;
            float Apply(string stat, float value)
            {
                var bonuses = handler.m_bundles.SelectMany(b => b.stats).Where(s => s.stat == stat).ToList();
                return (value + bonuses.Where(s => !s.isPercent).Sum(s => s.value)) * (1f + bonuses.Where(s => s.isPercent).Sum(s => s.value));
            }
            body.damage = Apply("damage", body.damage);
            body.armor = Apply("armor", body.armor);
            body.moveSpeed = Apply("moveSpeed", body.moveSpeed);
            body.attackSpeed = Apply("attackSpeed", body.attackSpeed);
            body.maxHealth = Apply("maxHealth", body.maxHealth);
        }
    }

    /// <summary>The ultimate slot, started by its key, and what the body's skills count between them.</summary>
    public class CharacterModSkillsHandler : MonoBehaviour
    {
        public GenericSkill ultimate;
        public int gravityDisableCounter;
        public int meleeComboIndex;
        public float lastMeleeTime = -10f;

        /// <summary>The ultimate becomes the variant of that name; a name no variant has leaves none.</summary>
        public void SetUltimateSkill(string skillName)
        {
            ultimate.selectedVariant = Array.FindIndex(ultimate.skillFamily.variants, v => v.skillDef?.skillName == skillName);
            Debug.Log($"[ultimate] {name}: {(ultimate.skillDef != null ? ultimate.skillDef.skillName : "none")}");
        }

        public void SetGravityDisabled(bool disable)
        {
            gravityDisableCounter = Math.Max(0, gravityDisableCounter + (disable ? 1 : -1));
            GetComponent<CharacterMotor>().useGravity = gravityDisableCounter == 0;
        }

        void Update()
        {
            if (Run.player != null && gameObject == Run.player.gameObject && Input.GetKeyDown(MainPlugin.Input_UltimateKey)) ultimate.ExecuteIfReady();
        }
    }

    /// <summary>The nearest living enemy ahead of the aim.</summary>
    public class TargetTracker : MonoBehaviour
    {
        public float maxTrackingDistance = 25f, maxTrackingAngle = 60f;

        public HurtBox GetTrackingTarget()
        {
            TeamIndex team = GetComponent<TeamComponent>().teamIndex;
            Vector3 aim = GetComponent<InputBankTest>().aimDirection.normalized;
            return Physics.OverlapSphere(transform.position, maxTrackingDistance, LayerIndex.entityPrecise.mask)
                .Select(c => c.GetComponent<HurtBox>())
                .Where(h => h != null && h.teamIndex != team && h.healthComponent.alive)
                .Where(h => Vector3.Dot((h.transform.position - transform.position).normalized, aim) >= (float)Math.Cos(maxTrackingAngle * Mathf.Deg2Rad))
                .OrderBy(h => Vector3.Distance(h.transform.position, transform.position)).FirstOrDefault();
        }
    }

    /// <summary>A character's own component: Init at start, InitUI once the HUD is there, then InternalUpdate each frame.</summary>
    public abstract class CharacterModComponent : MonoBehaviour
    {
        bool m_initialized, m_uiInitialized;

        private void Start() => Init();

        public virtual void Init() => m_initialized = true;

        protected virtual bool InitUI() => true;

        protected virtual void InternalUpdate() { }

        private void Update()
        {
            if (!m_initialized) return;
            if (!m_uiInitialized && UIManager.Get() != null) m_uiInitialized = InitUI();
            InternalUpdate();
        }

        /// <summary>This machine drives the body: it is the local player's.</summary>
        protected bool IsAuthority() => Run.player != null && Run.player.gameObject == gameObject;
        protected CharacterBody GetCharacterBody() => GetComponent<CharacterBody>();
        protected CharacterMotor GetCharacterMotor() => GetComponent<CharacterMotor>();
        protected CharacterDirection GetCharacterDirection() => GetComponent<CharacterDirection>();
        protected EntityStateMachine GetEntityStateMachine() => GetComponent<EntityStateMachine>();
        protected CharacterModelSwapBase GetCharacterModelSwap() => GetComponent<CharacterModelSwapBase>();
        protected NetworkHandler GetNetworkHandler() => GetComponent<NetworkHandler>();
        protected bool IsInMainState() => GetEntityStateMachine().state is GenericCharacterMain;

        /// <summary>Not while a skill that may not be interrupted runs.</summary>
        protected bool CanBeStunned() => !(GetEntityStateMachine().state is CharacterModSkillState s) || s.m_canBeStunned;
    }

    /// <summary>
    /// Swaps the character's model in: on the body, the bundle model replaces the template's
    /// renderers; on the display body, the model is the object itself. Shows the current skin
    /// and drives the hips, chest, auras and hiding of the model.
    /// </summary>
    public abstract class CharacterModelSwapBase : MonoBehaviour
    {
        protected int m_skinCount = 1;
        protected int m_currentSkinIndex;
        protected Renderer m_faceRenderer;
        protected GameObject m_model;
        protected CharacterModData m_characterData;

        bool m_hipLocked;
        Vector3 m_hipLockPosition, m_chestTarget, m_chestRotationOffset, m_hipRotationVector;
        int m_hideBodyCounter;
        readonly Dictionary<ETransformationType, GameObject> m_auras = new Dictionary<ETransformationType, GameObject>();

        protected abstract GameObject GetCharacterAssetPrefab();
        protected virtual void SetEyebrowMaterial(Material newMat) { }
        protected virtual void OnDisplayModelEnter() { }
        protected virtual void InitAdditionalParts(Transform currentSkinTransform) { }

        public bool IsDisplayModel => GetComponent<CharacterBody>() == null;
        public GameObject GetModel() => m_model;
        public string GetSkinTransformName() => SkinTransformName(m_currentSkinIndex);
        string SkinTransformName(int index) => m_characterData.characterName.ToUpperInvariant() + "_SKIN_" + index;

        protected void InitCharacterModel(CharacterModData cmd)
        {
            m_characterData = cmd;
            if (IsDisplayModel) m_model = gameObject;
            else
            {
                Transform modelBase = transform.Find("ModelBase");
                foreach (Renderer r in modelBase.GetComponentsInChildren<Renderer>(true)) r.gameObject.SetActive(false);
                m_model = Instantiate(GetCharacterAssetPrefab());
                m_model.transform.SetParent(modelBase, false);
                GetComponent<CharacterDirection>().modelAnimator = m_model.GetComponent<Animator>();
            }
            for (int i = 0; i < m_skinCount; i++)
                MainPlugin.FindTransformRecursive(m_model.transform, SkinTransformName(i))?.gameObject.SetActive(i == m_currentSkinIndex);
            Transform skin = MainPlugin.FindTransformRecursive(m_model.transform, GetSkinTransformName());
            m_faceRenderer = MainPlugin.FindTransformRecursive(skin, GetSkinTransformName() + "_FACE")?.GetComponent<Renderer>();
            InitAdditionalParts(skin);
            Debug.Log($"[model] {name}: {GetCharacterAssetPrefab().name} with skin {GetSkinTransformName()}");
            if (IsDisplayModel) OnDisplayModelEnter();
        }

        /// <summary>The form's hair colour on the eyebrows.</summary>
        public void OnTransformationChanged(MainTransformationState form) =>
            SetEyebrowMaterial(new Material { name = (form?.GetName() ?? "Base Form") + " eyebrows", color = form?.m_hairColor ?? new Color(0f, 0f, 0f) });

        public void SetLockHipPosition(bool locked, Vector3 position = default)
        {
            m_hipLocked = locked;
            m_hipLockPosition = position;
        }

        public void SetChestTargetLookAt(Vector3 target) => m_chestTarget = target;
        public void SetChestRotationOffset(Vector3 euler) => m_chestRotationOffset = euler;
        public void SetHipRotationVector(Vector3 direction, bool upsideDown = false) => m_hipRotationVector = upsideDown ? -direction : direction;

        public void AddHideBodyCounter()
        {
            m_hideBodyCounter++;
            m_model?.SetActive(false);
        }

        public void RemoveHideBodyCounter()
        {
            m_hideBodyCounter = Math.Max(0, m_hideBodyCounter - 1);
            if (m_hideBodyCounter == 0) m_model?.SetActive(true);
        }

        /// <summary>The looping aura of that kind becomes the effect, following the body; null removes it.</summary>
        public void ChangeLoopingAura(GameObject auraFX, ETransformationType type, Vector3 offset)
        {
            if (m_auras.TryGetValue(type, out GameObject old) && old != null) Destroy(old);
            m_auras.Remove(type);
            if (auraFX == null) return;
            GameObject aura = MainPlugin.SpawnFX(auraFX, transform.position + offset, Quaternion.identity, -1f);
            aura.transform.SetParent(transform);
            m_auras[type] = aura;
        }

        Transform Bone(HumanBodyBones bone) => m_model?.GetComponent<Animator>()?.GetBoneTransform(bone);

        private void LateUpdate()
        {
            Transform hips = Bone(HumanBodyBones.Hips), chest = Bone(HumanBodyBones.Chest);
            if (hips != null && m_hipLocked) hips.localPosition = m_hipLockPosition;
            if (hips != null && m_hipRotationVector != Vector3.zero) hips.rotation = Quaternion.LookRotation(m_hipRotationVector);
            if (chest != null && m_chestTarget != Vector3.zero) chest.rotation = Quaternion.LookRotation(m_chestTarget - chest.position) * Quaternion.Euler(m_chestRotationOffset);
        }
    }

    /// <summary>
    /// Asks for the duo skill with the request voice; when another player's handler has asked
    /// within the window, each starts the duo state registered for its character.
    /// </summary>
    public class DuoSkillHandler : MonoBehaviour
    {
        public const string DuoSkillName = "DuoFinalKamehamehaSkill";
        public const float RequestWindow = 10f;
        static readonly List<DuoSkillHandler> s_handlers = new List<DuoSkillHandler>();
        float m_requestTime = -100f;

        protected virtual uint GetRequestSoundID() => 0;

        private void Awake() => s_handlers.Add(this);
        private void OnDestroy() => s_handlers.Remove(this);

        private void Update()
        {
            if (Run.player != null && gameObject == Run.player.gameObject && Input.GetKeyDown(MainPlugin.Input_DuoKey)) RequestDuo();
        }

        public void RequestDuo()
        {
            m_requestTime = Time.time;
            Debug.Log($"[duo] {name} requests {DuoSkillName}");
            GetComponent<NetworkHandler>().PlaySoundNetworked(gameObject, GetRequestSoundID(), 100, true);
            DuoSkillHandler partner = s_handlers.FirstOrDefault(h => h != this && h != null && Time.time - h.m_requestTime <= RequestWindow);
            if (partner == null) return;
            m_requestTime = partner.m_requestTime = -100f;
            StartDuo();
            partner.StartDuo();
        }

        void StartDuo()
        {
            CharacterModData cmd = CharacterModDataManager.FindByBody(gameObject);
            Type state = cmd == null ? null : DuoSkillManager.FindDuoSkillState(DuoSkillName, cmd.characterName);
            if (state != null) GetComponent<EntityStateMachine>().SetInterruptState(EntityState.Instantiate(new SerializableEntityStateType(state)), InterruptPriority.Vehicle);
        }
    }

    /// <summary>An element of the HUD, drawn every frame by the UI manager.</summary>
    public abstract class UI_Element
    {
        protected GameObject m_uiGO;
        protected bool m_initialized;

        protected bool InternalInit() => m_initialized = ValidateElement();
        public virtual bool ValidateElement() => m_uiGO != null;
        public virtual void DrawElement() { }
        public GameObject GetGameObject() => m_uiGO;
    }

    public class UIManager : MonoBehaviour
    {
        static UIManager s_instance;
        public static Action<Transform, Transform, Transform> s_delegate_AddAdditionalUIElements;
        readonly List<UI_Element> m_elements = new List<UI_Element>();

        public static UIManager Get() => s_instance;

        internal static void OnHudCreated(RoR2.UI.HUD hud)
        {
            s_instance = hud.gameObject.AddComponent<UIManager>();
            s_delegate_AddAdditionalUIElements?.Invoke(hud.bottomLeftCluster, hud.bottomRightCluster, hud.barRoots);
        }

        /// <summary>A copy of the element's prefab in the cluster, turned to the cluster's skew.</summary>
        public static GameObject CreateUIElement(Transform parent, GameObject prefab, EHUDSkew skew)
        {
            GameObject element = Instantiate(prefab);
            element.transform.SetParent(parent, false);
            if (skew != EHUDSkew.None) element.transform.localRotation = Quaternion.Euler(0f, skew == EHUDSkew.Left ? -6f : 6f, 0f);
            return element;
        }

        public void AddUIElement(UI_Element element) => m_elements.Add(element);
        public UI_Element FindUIElement(string elementName) => m_elements.FirstOrDefault(e => e.GetType().Name == elementName);
        public IEnumerable<UI_Element> Elements => m_elements;

        private void Update()
        {
            foreach (UI_Element element in m_elements) element.DrawElement();
        }
    }
}
