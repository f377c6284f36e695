// Stand-in for the game's character bodies: stats and buffs, health and damage, teams and
// hurtboxes, the motor (gravity, ground at y = 0), facing, player input, and camera shakes.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    public enum TeamIndex { Neutral, Player, Monster }

    public enum BuffIndex { None = -1, ArmorBoost = 0, Cloak = 1, SpeedBoost = 2 }

    public class CharacterMaster : MonoBehaviour { }

    public class CharacterBody : MonoBehaviour
    {
        public string baseNameToken;
        public float level = 1f;
        public float baseMaxHealth = 100f, levelMaxHealth, baseRegen, levelRegen, baseArmor, levelArmor;
        public float baseDamage = 12f, levelDamage, baseMoveSpeed = 7f, levelMoveSpeed, baseAttackSpeed = 1f, baseCrit = 1f;
        public float baseJumpPower = 15f;
        public int baseJumpCount = 1;
        public bool isChampion;
        public Texture portraitIcon;
        public CharacterMaster master;

        public float maxHealth { get; set; }
        public float regen { get; set; }
        public float armor { get; set; }
        public float damage { get; set; }
        public float moveSpeed { get; set; }
        public float attackSpeed { get; set; }
        public float crit { get; set; }
        public float jumpPower { get; set; }
        public int maxJumpCount { get; set; }

        readonly Dictionary<BuffIndex, float> buffs = new Dictionary<BuffIndex, float>();

        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public TeamComponent teamComponent => GetComponent<TeamComponent>();

        void Awake()
        {
            RecalculateStats();
            healthComponent.health = maxHealth;
        }

        /// <summary>Stats from the base values and the level, then whatever the hooks add.</summary>
        public void RecalculateStats() => On.RoR2.CharacterBody.Run(RecalculateOriginal, this);

        /// <summary>
        /// Only the base values, the level and the SpeedBoost buff set the stats in this stub,
        /// unlike the game, where items and other buffs such as ArmorBoost also change them.
        /// </summary>
        static void RecalculateOriginal(CharacterBody b)
        {
            float lv = b.level - 1f;
            b.maxHealth = b.baseMaxHealth + b.levelMaxHealth * lv;
            b.regen = b.baseRegen + b.levelRegen * lv;
            b.armor = b.baseArmor + b.levelArmor * lv;
            b.damage = b.baseDamage + b.levelDamage * lv;
            b.moveSpeed = (b.baseMoveSpeed + b.levelMoveSpeed * lv) * (b.HasBuff(BuffIndex.SpeedBoost) ? 1.3f : 1f);
            b.attackSpeed = b.baseAttackSpeed;
            b.crit = b.baseCrit;
            b.jumpPower = b.baseJumpPower;
            b.maxJumpCount = b.baseJumpCount;
        }

        public void AddTimedBuff(BuffIndex buff, float duration)
        {
            buffs[buff] = Math.Max(duration, buffs.TryGetValue(buff, out float left) ? left : 0f);
            Debug.Log($"[buff] {name}: {buff} for {duration:0.##} s");
            RecalculateStats();
        }

        public bool HasBuff(BuffIndex buff) => buffs.ContainsKey(buff);

        void FixedUpdate()
        {
            foreach (BuffIndex buff in buffs.Keys.ToList())
                if ((buffs[buff] -= Time.fixedDeltaTime) <= 0f) { buffs.Remove(buff); Debug.Log($"[buff] {name}: {buff} ends"); RecalculateStats(); }
            HealthComponent h = healthComponent;
            if (h != null && h.alive) h.health = Math.Min(maxHealth, h.health + regen * Time.fixedDeltaTime);
        }
    }

    public class TeamComponent : MonoBehaviour
    {
        public TeamIndex teamIndex;
    }

    [Flags]
    public enum DamageType { Generic = 0, NonLethal = 1, BypassArmor = 2, Stun1s = 4 }

    public enum DamageColorIndex { Default }

    public class DamageInfo
    {
        public float damage;
        public GameObject attacker;
        public float procCoefficient = 1f;
        public Vector3 position;
        public Vector3 force;
        public bool crit;
        public DamageType damageType;
        public DamageColorIndex damageColorIndex;
    }

    public class DamageReport
    {
        public DamageInfo damageInfo;
        public CharacterBody victimBody;
    }

    public static class GlobalEventManager
    {
        public static event Action<DamageReport> onCharacterDeathGlobal;
        internal static void CharacterDied(DamageReport report) => onCharacterDeathGlobal?.Invoke(report);
    }

    public class HealthComponent : MonoBehaviour
    {
        public float health;
        public bool alive => health > 0f;
        public CharacterBody body => GetComponent<CharacterBody>();
        public float fullHealth => body.maxHealth;

        /// <summary>
        /// Crits double the damage; armour reduces it unless bypassed; non-lethal damage leaves 1
        /// health; force pushes the body by its mass; a death is announced, the hurtboxes go and the
        /// body's state becomes its death.
        /// </summary>
        public void TakeDamage(DamageInfo info)
        {
            // Shields, barrier and items play no part in this stub's damage, unlike the game,
            // where the health component also handles them.
            if (!alive) return;
            float amount = info.damage * (info.crit ? 2f : 1f);
            if ((info.damageType & DamageType.BypassArmor) == 0)
                amount *= body.armor >= 0f ? 100f / (100f + body.armor) : 2f - 100f / (100f - body.armor);
            if ((info.damageType & DamageType.NonLethal) != 0) amount = Math.Max(0f, Math.Min(amount, health - 1f));
            health -= amount;
            CharacterMotor motor = GetComponent<CharacterMotor>();
            if (motor != null && info.force != Vector3.zero)
            {
                motor.velocity += info.force / (GetComponent<Rigidbody>()?.mass ?? 100f);
                if (info.force.y > 0f) motor.isGrounded = false;
            }
            else GetComponent<Rigidbody>()?.AddForce(info.force);
            // Stun1s is only written to the log in this stub, unlike the game, where it stuns a
            // victim that has a SetStateOnHurt component.
            Debug.Log($"[damage] {name} -{amount:0.#}{(info.crit ? " crit" : "")} from {(info.attacker ? info.attacker.name : "nobody")}: health {Math.Max(0f, health):0.#}/{fullHealth:0.#}"
                + ((info.damageType & DamageType.Stun1s) != 0 ? ", stunned 1 s" : ""));
            if (!alive)
            {
                Debug.Log($"[death] {name}");
                foreach (HurtBox box in GetComponentsInChildren<HurtBox>()) box.collider.enabled = false;
                GetComponent<EntityStateMachine>()?.SetNextState(new EntityStates.GenericCharacterDeath());
                GlobalEventManager.CharacterDied(new DamageReport { damageInfo = info, victimBody = body });
            }
        }
    }

    public class HurtBoxGroup : MonoBehaviour
    {
        public HurtBox[] hurtBoxes = new HurtBox[0];
    }

    public class HurtBox : MonoBehaviour
    {
        public HealthComponent healthComponent;
        public HurtBoxGroup hurtBoxGroup;
        public Collider collider => GetComponent<Collider>();
        public TeamIndex teamIndex => healthComponent.GetComponent<TeamComponent>().teamIndex;
        public float volume => collider.Volume;
    }

    public struct LayerIndex
    {
        public int intVal;
        public LayerMask mask => 1 << intVal;
        public static readonly LayerIndex entityPrecise = new LayerIndex { intVal = 10 };
    }

    public class CharacterMotor : MonoBehaviour
    {
        public Vector3 velocity;
        public Vector3 rootMotion;
        public bool isGrounded = true;
        public bool useGravity = true;
        public KinematicCharacterController.KinematicCharacterMotor Motor => GetComponent<KinematicCharacterController.KinematicCharacterMotor>();

        void FixedUpdate()
        {
            // The ground is the plane y = 0 in this stub, unlike the game, where the motor
            // collides with the level's geometry.
            if (useGravity && !isGrounded) velocity.y -= 30f * Time.fixedDeltaTime;
            Vector3 p = transform.position + velocity * Time.fixedDeltaTime + rootMotion;
            rootMotion = Vector3.zero;
            if (p.y <= 0f && velocity.y <= 0f) { p.y = 0f; velocity.y = 0f; isGrounded = true; }
            else if (p.y > 0f) isGrounded = false;
            transform.position = p;
        }
    }

    public class CharacterDirection : MonoBehaviour
    {
        public Vector3 moveVector;
        public Animator modelAnimator;
        public Vector3 forward => transform.forward;

        void Update()
        {
            Vector3 flat = new Vector3(moveVector.x, 0f, moveVector.z);
            if (flat.sqrMagnitude > 1e-6f) transform.rotation = Quaternion.LookRotation(flat, Vector3.up);
        }
    }

    public class InputBankTest : MonoBehaviour
    {
        public struct ButtonState { public bool down, justPressed; }
        public ButtonState skill1, skill2, skill3, skill4, jump;

        /// <summary>A button pressed or released by the player; a press is fresh until the frame ends.</summary>
        public void SetButton(string slot, bool down)
        {
            ButtonState state = new ButtonState { down = down, justPressed = down };
            if (slot == "skill1") skill1 = state; else if (slot == "skill2") skill2 = state; else if (slot == "skill3") skill3 = state; else if (slot == "skill4") skill4 = state; else jump = state;
        }

        void LateUpdate() { skill1.justPressed = skill2.justPressed = skill3.justPressed = skill4.justPressed = jump.justPressed = false; }
        public Vector3 aimDirection = Vector3.forward;
        public Vector3 moveVector;
    }

    public struct Wave
    {
        public float amplitude, frequency, cycleOffset;
    }

    public class ShakeEmitter : MonoBehaviour
    {
        public Wave wave;
        public float duration, radius, age;
        public bool amplitudeTimeDecay = true;

        public static GameObject CreateSimpleShakeEmitter(Vector3 position, Wave wave, float duration, float radius, bool amplitudeTimeDecay)
        {
            GameObject go = new GameObject("ShakeEmitter");
            go.transform.position = position;
            ShakeEmitter e = go.AddComponent<ShakeEmitter>();
            e.wave = wave; e.duration = duration; e.radius = radius; e.amplitudeTimeDecay = amplitudeTimeDecay;
            Debug.Log($"[shake] amplitude {wave.amplitude:0.##} for {duration:0.##} s within {radius:0.#}");
            return go;
        }

        void Update()
        {
            if ((age += Time.deltaTime) >= duration) Destroy(gameObject);
        }
    }

    public static class Util
    {
        /// <summary>
        /// The master argument is ignored in this stub, unlike the game, where the master's luck
        /// adds extra rolls.
        /// </summary>
        public static bool CheckRoll(float percentChance, CharacterMaster master = null) => UnityEngine.Random.value * 100f < percentChance;
        public static Quaternion QuaternionSafeLookRotation(Vector3 forward) => forward.sqrMagnitude < 1e-10f ? Quaternion.identity : Quaternion.LookRotation(forward, Vector3.up);
    }

    /// <summary>The game's camera: the local offset from its target that it sits at.</summary>
    public class CameraRigController : MonoBehaviour
    {
        public static readonly Vector3 defaultLocalCameraPos = new Vector3(0f, 0f, -12f);
        public static CameraRigController instance;
        public Vector3 localCameraPos = defaultLocalCameraPos;

        void Awake() => instance = this;
    }
}

namespace KinematicCharacterController
{
    public class KinematicCharacterMotor : MonoBehaviour
    {
        public bool collisionsEnabled = true;

        public void ForceUnground() => GetComponent<RoR2.CharacterMotor>().isGrounded = false;
        public void SetPosition(Vector3 position) => transform.position = position;
    }
}
