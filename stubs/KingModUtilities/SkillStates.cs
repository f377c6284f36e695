// Replacement of the framework's skill states (part of NS_KingModUtilities): the base skill
// state with its helpers, the melee combo, the Ki charge, the charged beam and the duo state.
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using RoR2;
using UnityEngine;

namespace NS_KingModUtilities
{
    /// <summary>
    /// CharacterModSkillState gives each skill its sibling components, networked animation and
    /// sound, movement, teleporting, camera offsets, and a sphere damage helper that hits each
    /// enemy hurtbox group at most once. MeleeStrikeSkill picks its attack from a combo index
    /// stored on CharacterModSkillsHandler, which restarts at zero when more than ComboResetTime
    /// has passed since the last strike. It strikes once, at hitTimePercent of the clip time.
    /// KichargeSkill adds a share of maximum Ki each frame, scaled by frame time, until the utility
    /// button is released. BaseBeamChargeSkillState charges and then fires, damaging every
    /// DamageTick. DuoFinalKamehamehaSkill holds the body still for Duration seconds.
    /// </summary>
    public class KingModSkillState : BaseState
    {
        public enum EChargeEffectLocation { Hands, HandsAndChest, Chest }
        public enum EFireBeamLocation { Hands, Chest, Abdomen, kChargeEffectLocation }
    }

    public class CharacterModSkillState : KingModSkillState
    {
        public bool m_canBeStunned = true;
        protected bool m_allowHover;
        protected float m_skillAttackSpeedCap = 100f;
        protected float m_animationSpeedMulti = 1f;
        protected CharacterModelSwapBase m_characterModelSwap;

        public override void OnEnter()
        {
            base.OnEnter();
            m_characterModelSwap = GetComponent<CharacterModelSwapBase>();
        }

        protected NetworkHandler GetNetworkHandler() => GetComponent<NetworkHandler>();
        protected KiHandler GetKiHandler() => GetComponent<KiHandler>();
        protected BonusStatHandler GetBonusStatHandler() => GetComponent<BonusStatHandler>();
        protected TransformationHandler GetTransformationHandler() => GetComponent<TransformationHandler>();
        protected CharacterModelSwapBase GetCharacterModelSwap() => m_characterModelSwap ?? GetComponent<CharacterModelSwapBase>();

        protected void PlaySkillAnimationNetworked(string stateName, float fadeTime, int layer = 0) =>
            GetNetworkHandler().PlayAnimationNetworked(characterDirection, stateName, fadeTime, layer, false);

        protected void AddGravityDisableCounter() => GetComponent<CharacterModSkillsHandler>().SetGravityDisabled(true);
        protected void RemoveGravityDisableCounter() => GetComponent<CharacterModSkillsHandler>().SetGravityDisabled(false);

        protected Vector3 GetAimRayDirection() => inputBank.aimDirection.normalized;
        protected Vector3 GetAimRayDirectionXZ() => new Vector3(inputBank.aimDirection.x, 0f, inputBank.aimDirection.z).normalized;

        protected float GetCappedAttackSpeed() => Mathf.Min(characterBody.attackSpeed, m_skillAttackSpeedCap);

        /// <summary>The clip's length on the model, played at the skill's animation speed and the capped attack speed.</summary>
        protected float GetAnimationTime(string clipName)
        {
            AnimationClip clip = characterDirection.modelAnimator?.runtimeAnimatorController.animationClips.FirstOrDefault(c => c.name == clipName);
            if (clip == null)
            {
                Debug.LogWarning("[KingMod] no animation clip " + clipName);
                return 1f;
            }
            return clip.length / (m_animationSpeedMulti * GetCappedAttackSpeed());
        }

        /// <summary>Moves with the player's input as the main state does; hovering holds the height in the air.</summary>
        protected void ProcessMainStateMovement(bool allowHover)
        {
            Vector3 move = inputBank.moveVector * characterBody.moveSpeed;
            float y = allowHover && m_allowHover && !characterMotor.isGrounded ? 0f : characterMotor.velocity.y;
            characterMotor.velocity = new Vector3(move.x, y, move.z);
        }

        protected void ResetMainStateMovement() => characterMotor.velocity = new Vector3(0f, characterMotor.velocity.y, 0f);

        /// <summary>Closes in on the tracked target, stopping just before it.</summary>
        protected void TryMoveTowardsTarget(TargetTracker tracker)
        {
            HurtBox target = tracker?.GetTrackingTarget();
            if (target == null) return;
            Vector3 to = target.transform.position - transform.position;
            to.y = 0f;
            characterDirection.moveVector = to;
            if (to.magnitude > 1.5f) characterMotor.Motor.SetPosition(transform.position + to.normalized * (to.magnitude - 1.5f));
            Debug.Log($"[move] {gameObject.name} closes in on {target.healthComponent.name}");
        }

        /// <summary>Moves the body there at once, hidden until the caller shows it again.</summary>
        protected void DoTeleport(Vector3 lookDirection, Vector3 position)
        {
            GetCharacterModelSwap().AddHideBodyCounter();
            characterMotor.Motor.SetPosition(position);
            characterMotor.velocity = Vector3.zero;
            if (lookDirection != Vector3.zero) characterDirection.moveVector = lookDirection;
            Debug.Log($"[teleport] {gameObject.name} to {position}");
        }

        protected void EnableCollisions(bool enable) => characterMotor.Motor.collisionsEnabled = enable;

        static CameraRigController Rig => CameraRigController.instance;
        protected Vector3 GetOriginalCameraPosition() => CameraRigController.defaultLocalCameraPos;
        protected Vector3 GetCameraPosition() => Rig != null ? Rig.localCameraPos : GetOriginalCameraPosition();
        protected void SetCameraPosition(Vector3 position) { if (Rig != null) Rig.localCameraPos = position; }
        protected void ResetCameraPosition() => SetCameraPosition(GetOriginalCameraPosition());
        protected void MultiplyCameraPosition(float mult) => SetCameraPosition(GetCameraPosition() * mult);

        /// <summary>Hits each enemy hurtbox group in the sphere once; true when something was hit.</summary>
        protected bool DamageEnemiesInSphere(Vector3 center, float radius, float damage, float coeff)
        {
            var hit = new HashSet<HurtBoxGroup>();
            foreach (HurtBox h in Physics.OverlapSphere(center, radius, LayerIndex.entityPrecise.mask).Select(c => c.GetComponent<HurtBox>()))
            {
                if (h == null || h.healthComponent == healthComponent || h.teamIndex == teamComponent.teamIndex || !hit.Add(h.hurtBoxGroup)) continue;
                GetNetworkHandler().ApplyDamageNetworked(new DamageInfo { damage = damage, attacker = gameObject, procCoefficient = coeff, position = h.transform.position, crit = RollCrit() }, h.healthComponent.gameObject);
                MainPlugin.SpawnFX(BaseAssets.HitFX, h.collider.ClosestPoint(center), Quaternion.identity, 1f);
            }
            return hit.Count > 0;
        }
    }

    public class NewMeleeAttackData
    {
        public string animationStateName, animationName;
        public int animationLayer, swingVoiceIdx;
        public uint swingSoundID;
        public float hitTimePercent, hitPauseTime;
        public bool mirrorSwingFX;

        public NewMeleeAttackData(string animationStateName, string animationName, int animationLayer, uint swingSoundID, int swingVoiceIdx, float hitTimePercent, float hitPauseTime, bool mirrorSwingFX)
        {
            this.animationStateName = animationStateName; this.animationName = animationName; this.animationLayer = animationLayer;
            this.swingSoundID = swingSoundID; this.swingVoiceIdx = swingVoiceIdx; this.hitTimePercent = hitTimePercent;
            this.hitPauseTime = hitPauseTime; this.mirrorSwingFX = mirrorSwingFX;
        }
    }

    /// <summary>
    /// One strike of the combo a run of presses goes through: the next attack's animation, swing
    /// sound and voice; at its hit time the enemies in front take the damage; the strike ends with
    /// its clip, held a little longer when it hit.
    /// </summary>
    public abstract class MeleeStrikeSkill : CharacterModSkillState
    {
        public const float DamageMult = 2f, HitRadius = 2.5f, HitForwardOffset = 1f, ComboResetTime = 1f;
        protected NewMeleeAttackData[] m_meleeAttacks;
        NewMeleeAttackData m_attack;
        float m_duration;
        bool m_hitDone;

        protected abstract void InitMeleeAttackData();
        protected virtual string ConstructMeleeAttackAnimName(int num) => "MeleeAttack_" + num;
        protected string ConstructMeleeAttackAnimStateName(int index) => "MeleeStrike_Skill_" + index;
        protected virtual uint GetSwingVoiceSoundID(int voiceIdx) => 0;
        protected virtual void LockHipPosition() { }

        public static string GetBaseSkillDescription() =>
            "Strike with a combo of punches and kicks, Dealing " + MainPlugin.CreateDamageDescription((DamageMult * 100f).ToString()) + " with each hit!";

        public override void OnEnter()
        {
            base.OnEnter();
            InitMeleeAttackData();
            CharacterModSkillsHandler skills = GetComponent<CharacterModSkillsHandler>();
            if (Time.time - skills.lastMeleeTime > ComboResetTime) skills.meleeComboIndex = 0;
            m_attack = m_meleeAttacks[skills.meleeComboIndex % m_meleeAttacks.Length];
            skills.meleeComboIndex++;
            m_duration = GetAnimationTime(m_attack.animationName);
            PlaySkillAnimationNetworked(m_attack.animationStateName, 0.05f, m_attack.animationLayer);
            GetNetworkHandler().PlaySoundNetworked(gameObject, m_attack.swingSoundID, 100);
            uint voice = GetSwingVoiceSoundID(m_attack.swingVoiceIdx);
            if (voice != 0) GetNetworkHandler().PlaySoundNetworked(gameObject, voice, 100, true);
            LockHipPosition();
            StartAimMode(m_duration);
            TryMoveTowardsTarget(GetComponent<TargetTracker>());
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            characterMotor.velocity = Vector3.zero;
            if (!m_hitDone && fixedAge >= m_duration * m_attack.hitTimePercent)
            {
                m_hitDone = true;
                Vector3 forward = characterDirection.forward;
                Quaternion swing = Quaternion.LookRotation(forward, Vector3.up) * Quaternion.Euler(0f, 0f, m_attack.mirrorSwingFX ? 180f : 0f);
                MainPlugin.SpawnFX(BaseAssets.PrimaryAttackFX, transform.position, swing, 1f);
                if (DamageEnemiesInSphere(transform.position + forward * HitForwardOffset, HitRadius, damageStat * DamageMult, 1f))
                {
                    GetNetworkHandler().PlaySoundNetworked(gameObject, BaseSounds.hits_medium, 100);
                    m_duration += m_attack.hitPauseTime;
                }
            }
            if (fixedAge >= m_duration) outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            GetComponent<CharacterModSkillsHandler>().lastMeleeTime = Time.time;
            m_characterModelSwap.SetLockHipPosition(false);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Skill;
    }

    /// <summary>Charges Ki while the utility button is held: a share of the maximum each second, with its voice and effect.</summary>
    public abstract class KichargeSkill : CharacterModSkillState
    {
        protected uint m_chargeVoiceSoundID;
        GameObject m_chargeFX;
        uint m_loopSoundID;

        public abstract float GetKiPercentIncreasePerSecond();

        public static string ConstructSkillDescription(float kiPercentIncreasePerSecond) =>
            "Charge your Ki, restoring " + MainPlugin.ColorText(kiPercentIncreasePerSecond.ToString("n0") + "% of Max Ki", "#03bcff") + " per second whilst held!";

        /// <summary>Tints the effect with the current form's hair colour (white in base form).</summary>
        public static void ModifyKiChargeColor(TransformationHandler transformationHandler, GameObject chargeFX)
        {
            Color color = transformationHandler?.GetCurrentTransformation()?.m_hairColor ?? Color.white;
            foreach (Renderer r in chargeFX.GetComponentsInChildren<Renderer>(true)) r.material = new Material { name = "KiCharge", color = color };
        }

        public override void OnEnter()
        {
            base.OnEnter();
            m_canBeStunned = false;
            PlaySkillAnimationNetworked("KiCharge_Skill_0", 0.1f);
            GetNetworkHandler().PlaySoundNetworked(gameObject, BaseSounds.kicharge_start, 100);
            if (m_chargeVoiceSoundID != 0) GetNetworkHandler().PlaySoundNetworked(gameObject, m_chargeVoiceSoundID, 100, true);
            m_loopSoundID = MainPlugin.PlaySoundEvent(gameObject, BaseSounds.kicharge_loop, 100);
            m_chargeFX = MainPlugin.SpawnFX(BaseAssets.KiChargeFX, transform.position, Quaternion.identity, -1f);
        }

        public override void Update()
        {
            base.Update();
            KiHandler ki = GetKiHandler();
            ki.AddCurrentKi(ki.GetMaxKi() * GetKiPercentIncreasePerSecond() / 100f * Time.deltaTime);
            characterMotor.velocity = Vector3.zero;
            if (m_chargeFX != null)
            {
                m_chargeFX.transform.position = transform.position;
                ModifyKiChargeColor(GetTransformationHandler(), m_chargeFX);
            }
            if (!inputBank.skill3.down) outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            MainPlugin.StopSoundEvent(ref m_loopSoundID);
            if (m_chargeFX != null) Destroy(m_chargeFX);
            PlaySkillAnimationNetworked("Idle", 0.1f);
            base.OnExit();
        }
    }

    public class BeamChargeValues
    {
        public string chargeAnimationStateName;
        public int chargeAnimationStateLayer;
        public float beamMinChargeTime = 1f;
        public bool addBSB;
        public float bsb_baseArmorAdd;
        public float bsb_multMovementSpeed = 1f;
        public uint beamChargeSoundEventID, beamChargeVoiceSoundEventID;
        public GameObject chargeFX;
        public KingModSkillState.EChargeEffectLocation chargeEffectLocation;
        public float baseKiDrainPerSecond, addKiDrainPerSecond;
        public bool canMoveDuringCharge = true, canAimDuringCharge = true, freezePositionDuringCharge, increaseChargeMultFromCharging = true;
    }

    public class BeamFireValues
    {
        public float beamDuration = 2f, beamBaseRange = 100f, beamRangePerCharge, beamBaseRadius = 1f, beamRadiusChargeAdd;
        public float beamBaseDamageMult = 1f, beamDamageChargeAddMult, beamCoeff = 1f;
        public GameObject beamFX;
        public uint beamFireSoundID, beamFireVoiceSoundID;
        public string fireAnimationStateName;
        public Vector3 fireChestRotationOffset;
        public KingModSkillState.EFireBeamLocation fireBeamLocation;
        public bool scaleBeamVisuals;
        public Vector3 forcedFireDirection;
        public bool rotateChestToFiringDirection = true;
        public bool sendChargingCameraOffset;
        public Vector3 chargingCameraOffset;
        public Vector3 customFireBeamLocation;
    }

    /// <summary>
    /// A charged beam: charges with m_beamChargeValues (Ki drain growing with the charge time, the
    /// bonus stat bundle, moving, aiming and freezing as allowed, the charge multiplier growing
    /// by a second per second plus the form's modifier), fires once the minimum charge time has
    /// passed and ChildCanFireBeam agrees, then for the beam's duration deals damage every
    /// 0.1 s to each enemy within the beam's radius along its range.
    /// </summary>
    public abstract class BaseBeamChargeSkillState : CharacterModSkillState
    {
        public const string ChargeBonusName = "BeamChargeBonus";
        public const float DamageTick = 0.1f;
        protected BeamChargeValues m_beamChargeValues = new BeamChargeValues();
        protected BeamFireValues m_beamFireValuesToSend = new BeamFireValues();

        float m_chargeMult, m_fireStartTime, m_damageTimer, m_range, m_radius, m_damagePerSecond;
        bool m_firing, m_frozen;
        uint m_chargeSoundID;
        Vector3 m_lockedAim, m_fireDirection, m_fireLocation;
        GameObject m_chargeFX, m_beamFX;

        protected abstract void InitSkillValues();
        protected abstract bool ChildCanFireBeam();

        public float GetChargeMult() => m_chargeMult;

        public override void OnEnter()
        {
            base.OnEnter();
            InitSkillValues();
            BeamChargeValues c = m_beamChargeValues;
            m_lockedAim = GetAimRayDirection();
            PlaySkillAnimationNetworked(c.chargeAnimationStateName, 0.1f, c.chargeAnimationStateLayer);
            if (c.beamChargeSoundEventID != 0) m_chargeSoundID = MainPlugin.PlaySoundEvent(gameObject, c.beamChargeSoundEventID, 100);
            if (c.beamChargeVoiceSoundEventID != 0) GetNetworkHandler().PlaySoundNetworked(gameObject, c.beamChargeVoiceSoundEventID, 100, true);
            m_chargeFX = MainPlugin.SpawnFX(c.chargeFX, GetChargeEffectLocation(), Quaternion.identity, -1f);
            if (c.addBSB)
            {
                BonusStatBundle bundle = new BonusStatBundle(ChargeBonusName);
                bundle.AddBonusStat("armor", false, c.bsb_baseArmorAdd);
                bundle.AddBonusStat("moveSpeed", true, c.bsb_multMovementSpeed - 1f);
                GetBonusStatHandler().AddBonusStatBundle(bundle);
            }
            if (m_frozen = c.freezePositionDuringCharge) AddGravityDisableCounter();
            Debug.Log($"[beam] {GetType().Name} charging: armour {characterBody.armor:0.#}, speed {characterBody.moveSpeed:0.##}");
        }

        Vector3 HandsCenter()
        {
            Animator a = characterDirection.modelAnimator;
            Transform l = a?.GetBoneTransform(HumanBodyBones.LeftHand), r = a?.GetBoneTransform(HumanBodyBones.RightHand);
            return l != null && r != null ? (l.position + r.position) / 2f : transform.position + Vector3.up;
        }

        Vector3 BonePosition(HumanBodyBones bone) => characterDirection.modelAnimator?.GetBoneTransform(bone)?.position ?? transform.position + Vector3.up;

        Vector3 GetChargeEffectLocation() => m_beamChargeValues.chargeEffectLocation == EChargeEffectLocation.Chest ? BonePosition(HumanBodyBones.Chest)
            : m_beamChargeValues.chargeEffectLocation == EChargeEffectLocation.HandsAndChest ? (HandsCenter() + BonePosition(HumanBodyBones.Chest)) / 2f : HandsCenter();

        Vector3 GetFireLocation()
        {
            BeamFireValues f = m_beamFireValuesToSend;
            if (f.customFireBeamLocation != Vector3.zero) return f.customFireBeamLocation;
            switch (f.fireBeamLocation)
            {
                case EFireBeamLocation.Chest: return BonePosition(HumanBodyBones.Chest);
                case EFireBeamLocation.Abdomen: return BonePosition(HumanBodyBones.Hips);
                case EFireBeamLocation.kChargeEffectLocation: return GetChargeEffectLocation();
                default: return HandsCenter();
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!m_firing) Charge();
            else FireTick();
        }

        void Charge()
        {
            BeamChargeValues c = m_beamChargeValues;
            KiHandler ki = GetKiHandler();
            float drain = c.baseKiDrainPerSecond + c.addKiDrainPerSecond * fixedAge;
            if (drain > 0f) ki.AddCurrentKi(-drain * Time.fixedDeltaTime);
            if (c.increaseChargeMultFromCharging && (drain <= 0f || ki.GetCurrentKi() > 0f))
                m_chargeMult += Time.fixedDeltaTime * (1f + (GetTransformationHandler()?.GetChargeMultMod() ?? 0f));
            if (c.freezePositionDuringCharge || !c.canMoveDuringCharge) characterMotor.velocity = Vector3.zero;
            else ProcessMainStateMovement(false);
            if (m_chargeFX != null) m_chargeFX.transform.position = GetChargeEffectLocation();
            if (fixedAge >= c.beamMinChargeTime && ChildCanFireBeam()) StartFiring();
        }

        void StartFiring()
        {
            BeamFireValues f = m_beamFireValuesToSend;
            m_firing = true;
            m_fireStartTime = fixedAge;
            RemoveChargeBonus();
            MainPlugin.StopSoundEvent(ref m_chargeSoundID);
            if (m_chargeFX != null) Destroy(m_chargeFX);
            m_fireDirection = f.forcedFireDirection != Vector3.zero ? f.forcedFireDirection.normalized : m_beamChargeValues.canAimDuringCharge ? GetAimRayDirection() : m_lockedAim;
            m_fireLocation = GetFireLocation();
            m_range = f.beamBaseRange + f.beamRangePerCharge * m_chargeMult;
            m_radius = f.beamBaseRadius + f.beamRadiusChargeAdd * m_chargeMult;
            m_damagePerSecond = damageStat * (f.beamBaseDamageMult + f.beamDamageChargeAddMult * m_chargeMult);
            if (f.beamFireSoundID != 0) GetNetworkHandler().PlaySoundNetworked(gameObject, f.beamFireSoundID, 100);
            if (f.beamFireVoiceSoundID != 0) GetNetworkHandler().PlaySoundNetworked(gameObject, f.beamFireVoiceSoundID, 100, true);
            PlaySkillAnimationNetworked(f.fireAnimationStateName, 0.1f);
            if (f.rotateChestToFiringDirection) m_characterModelSwap.SetChestTargetLookAt(transform.position + m_fireDirection * 10f);
            m_characterModelSwap.SetChestRotationOffset(f.fireChestRotationOffset);
            m_beamFX = MainPlugin.SpawnFX(f.beamFX, m_fireLocation, Quaternion.LookRotation(m_fireDirection), -1f);
            if (m_beamFX != null && f.scaleBeamVisuals) m_beamFX.transform.localScale = Vector3.one * m_radius;
            if (!f.sendChargingCameraOffset) ResetCameraPosition();
            Debug.Log($"[beam] {GetType().Name} fires after {fixedAge:0.##} s (charge {m_chargeMult:0.##}): direction {m_fireDirection}, range {m_range:0.#}, radius {m_radius:0.##}, {m_damagePerSecond:0.#} damage per second for {f.beamDuration:0.##} s");
        }

        void FireTick()
        {
            if ((m_damageTimer -= Time.fixedDeltaTime) <= 1e-4f)
            {
                m_damageTimer = DamageTick;
                DamageInBeam(m_damagePerSecond * DamageTick);
            }
            if (m_frozen || !m_beamChargeValues.canMoveDuringCharge) characterMotor.velocity = Vector3.zero;
            if (fixedAge - m_fireStartTime >= m_beamFireValuesToSend.beamDuration) outer.SetNextStateToMain();
        }

        /// <summary>Each enemy whose hurtbox comes within the radius of the beam's line.</summary>
        void DamageInBeam(float damage)
        {
            Vector3 end = m_fireLocation + m_fireDirection * m_range;
            var hit = new HashSet<HurtBoxGroup>();
            foreach (HurtBox h in Physics.OverlapSphere((m_fireLocation + end) / 2f, m_range / 2f + m_radius, LayerIndex.entityPrecise.mask).Select(c => c.GetComponent<HurtBox>()))
            {
                if (h == null || h.teamIndex == teamComponent.teamIndex || h.healthComponent == healthComponent || hit.Contains(h.hurtBoxGroup)) continue;
                float along = Mathf.Clamp(Vector3.Dot(h.transform.position - m_fireLocation, m_fireDirection), 0f, m_range);
                Vector3 nearest = m_fireLocation + m_fireDirection * along;
                if ((h.collider.ClosestPoint(nearest) - nearest).magnitude > m_radius) continue;
                hit.Add(h.hurtBoxGroup);
                GetNetworkHandler().ApplyDamageNetworked(new DamageInfo { damage = damage, attacker = gameObject, procCoefficient = m_beamFireValuesToSend.beamCoeff, position = nearest, crit = RollCrit() }, h.healthComponent.gameObject);
            }
        }

        void RemoveChargeBonus()
        {
            if (!m_beamChargeValues.addBSB) return;
            string bonusName = ChargeBonusName;
            GetBonusStatHandler().RemoveBonusStatBundle(ref bonusName);
        }

        public override void OnExit()
        {
            if (!m_firing) RemoveChargeBonus();
            MainPlugin.StopSoundEvent(ref m_chargeSoundID);
            if (m_chargeFX != null) Destroy(m_chargeFX);
            if (m_beamFX != null) Destroy(m_beamFX);
            if (m_frozen) RemoveGravityDisableCounter();
            m_characterModelSwap.SetChestTargetLookAt(Vector3.zero);
            m_characterModelSwap.SetChestRotationOffset(Vector3.zero);
            PlaySkillAnimationNetworked("Idle", 0.1f);
            base.OnExit();
        }
    }

    /// <summary>The duo state each partner enters: held in place for its pose, reaching out both hands.</summary>
    public class DuoFinalKamehamehaSkill : CharacterModSkillState
    {
        public const float Duration = 6f;

        protected Vector3 GetLeftHandBonePosition() => characterDirection.modelAnimator?.GetBoneTransform(HumanBodyBones.LeftHand)?.position ?? transform.position;
        protected Vector3 GetRightHandBonePosition() => characterDirection.modelAnimator?.GetBoneTransform(HumanBodyBones.RightHand)?.position ?? transform.position;

        public override void OnEnter()
        {
            base.OnEnter();
            m_canBeStunned = false;
            PlaySkillAnimationNetworked("DuoFinalKamehameha_Skill_0", 0.1f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            characterMotor.velocity = Vector3.zero;
            if (fixedAge >= Duration) outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            PlaySkillAnimationNetworked("Idle", 0.1f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Vehicle;
    }
}
