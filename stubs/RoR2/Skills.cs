// Stand-in for the game's entity states and skills: state machines that run a body's state each
// frame, the character's main state that starts the skill of a held slot, skill slots with
// their families of variants, and skill definitions.
using System;
using System.Linq;
using EntityStates;
using RoR2.Skills;
using UnityEngine;

namespace EntityStates
{
    public enum InterruptPriority { Any, Skill, PrioritySkill, Pain, Frozen, Vehicle, Death }

    public struct SerializableEntityStateType
    {
        public Type stateType;
        public SerializableEntityStateType(Type stateType) { this.stateType = stateType; }
    }

    public class EntityState
    {
        public RoR2.EntityStateMachine outer;
        public float age, fixedAge;

        public GameObject gameObject => outer.gameObject;
        public Transform transform => outer.transform;
        /// <summary>
        /// Always true in this stub; in the game, authority depends on which network side owns the
        /// object.
        /// </summary>
        protected bool isAuthority => true;
        protected RoR2.CharacterBody characterBody => GetComponent<RoR2.CharacterBody>();
        protected RoR2.CharacterMotor characterMotor => GetComponent<RoR2.CharacterMotor>();
        protected RoR2.CharacterDirection characterDirection => GetComponent<RoR2.CharacterDirection>();
        protected RoR2.InputBankTest inputBank => GetComponent<RoR2.InputBankTest>();
        protected RoR2.HealthComponent healthComponent => GetComponent<RoR2.HealthComponent>();
        protected RoR2.TeamComponent teamComponent => GetComponent<RoR2.TeamComponent>();
        protected RoR2.SkillLocator skillLocator => GetComponent<RoR2.SkillLocator>();
        protected T GetComponent<T>() => gameObject.GetComponent<T>();

        public virtual void OnEnter() { }
        public virtual void OnExit() { }
        public virtual void Update() => age += Time.deltaTime;
        public virtual void FixedUpdate() => fixedAge += Time.fixedDeltaTime;
        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Skill;

        public static EntityState Instantiate(SerializableEntityStateType type) => (EntityState)Activator.CreateInstance(type.stateType);
        public static void Destroy(UnityEngine.Object obj) => UnityEngine.Object.Destroy(obj);
    }

    public class BaseState : EntityState
    {
        protected float damageStat, critStat;

        public override void OnEnter()
        {
            RoR2.CharacterBody body = characterBody;
            if (body == null) return;
            damageStat = body.damage; critStat = body.crit;
        }

        protected bool RollCrit() => RoR2.Util.CheckRoll(critStat, characterBody.master);

        /// <summary>Turns the body to the aim for the given time.</summary>
        protected void StartAimMode(float duration = 2f, bool snap = false)
        {
            // The duration and snap arguments are ignored here, so the body turns only once; the
            // game keeps the aim for the given time.
            Vector3 aim = inputBank.aimDirection;
            characterDirection.moveVector = new Vector3(aim.x, 0f, aim.z);
        }
    }

    public class Idle : EntityState
    {
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;
    }

    public class GenericCharacterDeath : EntityState
    {
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }

    /// <summary>The body's main state: moves with the input and starts the skill of each held slot.</summary>
    public class GenericCharacterMain : BaseState
    {
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            RoR2.InputBankTest input = inputBank;
            RoR2.SkillLocator skills = skillLocator;
            if (input == null || skills == null) return;
            Vector3 move = input.moveVector * characterBody.moveSpeed;
            characterMotor.velocity = new Vector3(move.x, characterMotor.velocity.y, move.z);
            if (input.moveVector.sqrMagnitude > 0f) characterDirection.moveVector = input.moveVector;
            Execute(skills.primary, input.skill1);
            Execute(skills.secondary, input.skill2);
            Execute(skills.utility, input.skill3);
            Execute(skills.special, input.skill4);
        }

        /// <summary>A held slot starts its skill; one that must be pressed starts only on a fresh press.</summary>
        static void Execute(RoR2.GenericSkill slot, RoR2.InputBankTest.ButtonState button)
        {
            if (slot != null && button.down && (button.justPressed || !(slot.skillDef?.mustKeyPress ?? false))) slot.ExecuteIfReady();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;
    }
}

namespace RoR2
{
    public class EntityStateMachine : MonoBehaviour
    {
        public SerializableEntityStateType initialStateType;
        public SerializableEntityStateType mainStateType = new SerializableEntityStateType(typeof(GenericCharacterMain));
        public EntityState state;
        EntityState nextState;

        void Start()
        {
            if (state == null) SetState(EntityState.Instantiate(initialStateType.stateType != null ? initialStateType : mainStateType));
        }

        public void SetState(EntityState newState)
        {
            nextState = null;
            state?.OnExit();
            state = newState;
            newState.outer = this;
            Debug.Log($"[state] {name}: {newState.GetType().Name} at {Time.time:0.00} s");
            newState.OnEnter();
        }

        public void SetNextState(EntityState newState) => nextState = newState;
        public void SetNextStateToMain() => nextState = EntityState.Instantiate(mainStateType);
        public bool CanInterrupt(InterruptPriority priority) => state == null || state.GetMinimumInterruptPriority() <= priority;

        public bool SetInterruptState(EntityState newState, InterruptPriority priority)
        {
            if (!CanInterrupt(priority)) return false;
            SetNextState(newState);
            return true;
        }

        void FixedUpdate()
        {
            if (nextState != null) SetState(nextState);
            state?.FixedUpdate();
        }

        void Update()
        {
            if (nextState != null) SetState(nextState);
            state?.Update();
        }
    }

    public class SkillLocator : MonoBehaviour
    {
        public struct PassiveSkill
        {
            public bool enabled;
            public string skillNameToken, skillDescriptionToken;
            public Sprite icon;
        }

        public GenericSkill primary, secondary, utility, special;
        public PassiveSkill passiveSkill;
    }

    /// <summary>A skill slot: its family, the variant chosen (-1 for none) and the state machine it runs on.</summary>
    public class GenericSkill : MonoBehaviour
    {
        public SkillFamily _skillFamily;
        public int selectedVariant;
        public SkillFamily skillFamily => _skillFamily;

        public SkillDef skillDef => _skillFamily != null && selectedVariant >= 0 && selectedVariant < _skillFamily.variants.Length ? _skillFamily.variants[selectedVariant].skillDef : null;

        /// <summary>
        /// The first state machine on the slot's own object; in the game, the skill definition
        /// names the machine to use.
        /// </summary>
        public EntityStateMachine stateMachine => GetComponent<EntityStateMachine>();

        public bool ExecuteIfReady()
        {
            SkillDef def = skillDef;
            if (def == null || !stateMachine.CanInterrupt(def.interruptPriority) || !def.CanExecute(this)) return false;
            def.OnExecute(this);
            return true;
        }
    }
}

namespace RoR2.Skills
{
    public class SkillDef : ScriptableObject
    {
        public SerializableEntityStateType activationState;
        public string skillName, skillNameToken, skillDescriptionToken;
        public Sprite icon;
        public InterruptPriority interruptPriority = InterruptPriority.Skill;
        public bool mustKeyPress;

        /// <summary>
        /// Always true in this stub, so a skill never waits on stock or cooldown as it does in the
        /// game.
        /// </summary>
        public virtual bool CanExecute(GenericSkill skillSlot) => true;

        public virtual void OnExecute(GenericSkill skillSlot) =>
            skillSlot.stateMachine.SetInterruptState(EntityState.Instantiate(activationState), interruptPriority);
    }

    public class SkillFamily : ScriptableObject
    {
        public struct Variant
        {
            public SkillDef skillDef;
        }

        public Variant[] variants = new Variant[0];
    }
}
