// Replacement of the framework's transformations (part of NS_KingModUtilities): the bank of
// loaded forms (its data ships as transformations.txt), the character's modifier and skill
// mapping, the handler that transforms on the keys, and the cutscene state.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using EntityStates;
using KingEnums;
using RoR2;
using UnityEngine;

namespace NS_KingModUtilities
{
    public class MainTransformationState
    {
        public string m_name, m_skillNameID;
        public float m_powerLevelRequirementToUnlock, m_damagePercentBonus, m_armorPercentBonus, m_chargeMultMod;
        public Color m_hairColor;

        public string GetName() => m_name;
        public MainTransformationState Clone() => (MainTransformationState)MemberwiseClone();
    }

    /// <summary>Changes to a form's fields by name: each becomes (value + add) * mult.</summary>
    public class TModifier
    {
        readonly List<(string field, float add, float mult)> m_elements = new List<(string, float, float)>();

        public void AddElement(string fieldName, float add, float mult) => m_elements.Add((fieldName, add, mult));

        public MainTransformationState Apply(MainTransformationState form)
        {
            MainTransformationState modified = form.Clone();
            foreach (var (field, add, mult) in m_elements)
            {
                FieldInfo f = typeof(MainTransformationState).GetField(field);
                f.SetValue(modified, ((float)f.GetValue(modified) + add) * mult);
            }
            return modified;
        }
    }

    /// <summary>A character's forms: the skill each grants and how the character changes them.</summary>
    public class CharacterTransformationData : MonoBehaviour
    {
        public virtual string GetTransformationSkillName(string transformationSkillNameID) => "None";
        public virtual TModifier GetTransformationModifier() => new TModifier();
    }

    public static class TransformationBank
    {
        static readonly List<MainTransformationState> s_loaded = new List<MainTransformationState>();
        static List<int> s_chosen = new List<int>();

        /// <summary>Told the character's name when its chosen forms are set up, to add its defaults.</summary>
        public static Action<string> SetupDefaultRuntimeTransformationIndexes_Delegate;

        /// <summary>Reads transformations.txt: name | skill id | type | power level | damage % | armour % | charge mult | hair colour.</summary>
        public static void LoadTransformations()
        {
            using (Stream stream = typeof(TransformationBank).Assembly.GetManifestResourceStream("NS_KingModUtilities.transformations.txt"))
            using (StreamReader reader = new StreamReader(stream))
            {
                foreach (string line in reader.ReadToEnd().Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")))
                {
                    string[] p = line.Split('|').Select(x => x.Trim()).ToArray();
                    float F(int i) => float.Parse(p[i], CultureInfo.InvariantCulture);
                    string[] c = p[6].Split(',');
                    s_loaded.Add(new MainTransformationState
                    {
                        m_name = p[0], m_skillNameID = p[1],
                        m_powerLevelRequirementToUnlock = F(2), m_damagePercentBonus = F(3), m_armorPercentBonus = F(4), m_chargeMultMod = F(5),
                        m_hairColor = new Color(float.Parse(c[0], CultureInfo.InvariantCulture), float.Parse(c[1], CultureInfo.InvariantCulture), float.Parse(c[2], CultureInfo.InvariantCulture)),
                    });
                }
            }
        }

        public static int FindLoadedTransformationIndex(string transformationName)
        {
            int index = s_loaded.FindIndex(t => t.m_name == transformationName);
            if (index < 0) Debug.LogWarning("[KingMod] no loaded transformation " + transformationName);
            return index;
        }

        public static MainTransformationState GetLoadedTransformation(int index) => s_loaded[index];

        public static void AddChosenRuntimeTransformationIndex_Unsorted(int index) => s_chosen.Add(index);

        /// <summary>The chosen forms start from the character's defaults, sorted by the power level each needs.</summary>
        public static void SetupDefaultRuntimeTransformationIndexes(string characterName)
        {
            s_chosen.Clear();
            SetupDefaultRuntimeTransformationIndexes_Delegate?.Invoke(characterName);
            s_chosen = s_chosen.Where(i => i >= 0).Distinct().OrderBy(i => s_loaded[i].m_powerLevelRequirementToUnlock).ToList();
        }

        public static IReadOnlyList<int> ChosenRuntimeTransformationIndexes => s_chosen;
    }

    /// <summary>
    /// Transforms the local player's body: the transform key goes to the next chosen main form
    /// when the power level allows it, the power-down key back to base form.
    /// </summary>
    public class TransformationHandler : CharacterModComponent
    {
        public const string BonusName = "TransformationBonus";
        static readonly HashSet<string> s_transformedOnce = new HashSet<string>();
        MainTransformationState m_current;
        CharacterModData m_characterData;

        public static void ResetStaticValues() => s_transformedOnce.Clear();

        protected virtual void OnTransformedFirstTime(MainTransformationState mTState) { }
        protected virtual void OnStartTransforming(MainTransformationState mTState) { }

        public MainTransformationState GetCurrentTransformation() => m_current;
        public float GetChargeMultMod() => m_current?.m_chargeMultMod ?? 0f;

        public override void Init()
        {
            m_characterData = CharacterModDataManager.FindByBody(gameObject);
            if (IsAuthority()) TransformationBank.SetupDefaultRuntimeTransformationIndexes(m_characterData.characterName);
            base.Init();
        }

        protected override void InternalUpdate()
        {
            if (!IsAuthority()) return;
            if (Input.GetKeyDown(MainPlugin.Input_TransformKey) && IsInMainState()) TryTransformToNext();
            if (Input.GetKeyDown(MainPlugin.Input_PowerDownKey)) PowerDown();
        }

        /// <summary>The chosen main forms this character may take, as the character modifies them.</summary>
        public List<MainTransformationState> GetChosenMainForms()
        {
            TModifier modifier = GetComponent<CharacterTransformationData>().GetTransformationModifier();
            return TransformationBank.ChosenRuntimeTransformationIndexes
                .Where(i => m_characterData.ValidMainTransformationsIndexes.Contains(i))
                .Select(i => modifier.Apply(TransformationBank.GetLoadedTransformation(i)))
                .OrderBy(f => f.m_powerLevelRequirementToUnlock).ToList();
        }

        public bool TryTransformToNext()
        {
            List<MainTransformationState> forms = GetChosenMainForms();
            MainTransformationState next = forms.ElementAtOrDefault(m_current == null ? 0 : forms.FindIndex(f => f.m_name == m_current.m_name) + 1);
            if (next == null) return false;
            float powerLevel = GetComponent<PowerLevelHandler>().GetPowerLevel();
            if (powerLevel < next.m_powerLevelRequirementToUnlock)
            {
                Debug.Log($"[transform] {name}: {next.m_name} needs power level {next.m_powerLevelRequirementToUnlock:n0}, have {powerLevel:n0}");
                return false;
            }
            OnStartTransforming(next);
            SetTransformation(next);
            return true;
        }

        public void PowerDown()
        {
            if (m_current != null) SetTransformation(null);
        }

        void SetTransformation(MainTransformationState form)
        {
            m_current = form;
            Debug.Log($"[transform] {name}: {form?.m_name ?? "Base Form"}");
            string bonusName = BonusName;
            GetComponent<BonusStatHandler>().RemoveBonusStatBundle(ref bonusName);
            CharacterModelSwapBase modelSwap = GetCharacterModelSwap();
            if (form != null)
            {
                GetNetworkHandler().PlaySoundNetworked(gameObject, BaseSounds.transformation, 100);
                if (s_transformedOnce.Add(form.m_name)) OnTransformedFirstTime(form);
                BonusStatBundle bonus = new BonusStatBundle(BonusName);
                bonus.AddBonusStat("damage", true, form.m_damagePercentBonus);
                bonus.AddBonusStat("armor", true, form.m_armorPercentBonus);
                GetComponent<BonusStatHandler>().AddBonusStatBundle(bonus);
            }
            GetComponent<CharacterModSkillsHandler>().SetUltimateSkill(form == null ? "None" : GetComponent<CharacterTransformationData>().GetTransformationSkillName(form.m_skillNameID));
            modelSwap.ChangeLoopingAura(form == null ? null : BaseAssets.TransformationAuraFX, ETransformationType.Main, Vector3.zero);
            modelSwap.OnTransformationChanged(form);
        }
    }

    /// <summary>Holds the body still for the cutscene, on the ground when asked, zooming the camera in and out when asked.</summary>
    public class TransformationCutsceneState : CharacterModSkillState
    {
        public float cutsceneTime = 2f;
        public bool forceToGround;
        public bool lerpingZoomCam;

        public override void OnEnter()
        {
            base.OnEnter();
            m_canBeStunned = false;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            characterMotor.velocity = forceToGround && !characterMotor.isGrounded ? new Vector3(0f, -30f, 0f) : Vector3.zero;
            if (lerpingZoomCam) SetCameraPosition(GetOriginalCameraPosition() * Mathf.Lerp(1f, 0.5f, 1f - Mathf.Abs(fixedAge / cutsceneTime * 2f - 1f)));
            if (fixedAge >= cutsceneTime) outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            if (lerpingZoomCam) ResetCameraPosition();
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Vehicle;
    }
}
