/*
 * Runs a corruption mechanic on the authority client. While the power level is strictly between
 * 150,000 and 450,000, the player is prompted to hold the transform key. Holding it for more than
 * three seconds activates the mode, which grants stat bonuses and then repeatedly interrupts the
 * character with a cutscene and a screen fade. Once the power level exceeds 2,000,000, a breakout
 * sequence turns those episodes off. The request, loss, activation, refusal-voice and debuff flags
 * are static, so every instance shares them until ResetStaticValues clears them. InternalUpdate
 * drives the logic each frame, timed follow-ups are chained through Unity Invoke by method name,
 * and OnGUI draws the fade.
 */
using System;
using EntityStates;
using R2API.Networking;
using KingEnums;
using RoR2;
using NS_KingModUtilities;
using UnityEngine;
using R2API.Networking.Interfaces;
using UnityEngine.Networking;

namespace NS_Vegeta {
	public class MajinHandler : CharacterModComponent {
		/// <summary>
		/// Set once by CheckStaticMajinMode; only ResetStaticValues returns it to false.
		/// </summary>
		private static bool s_majinModeActive = false;
		/// <summary>
		/// Requested makes the prompt appear only once. Lost is set when the power level passes the
		/// upper bound before activation, which stops the hold timer from advancing.
		/// </summary>
		private static bool s_majinModeRequested = false;
		private static bool s_majinModeLost = false;

		/// <summary>
		/// Each refusal voice line plays at most once until reset; see TryVegetaReject.
		/// </summary>
		private static bool s_refuseVoiceDone_0 = false;
		private static bool s_refuseVoiceDone_1 = false;
		private static bool s_refuseVoiceDone_2 = false;

		private static bool s_majinDebuffsDisabled = false;

		/// <summary>
		/// Per-instance copy of s_majinModeActive, set by CheckMajinMode so that the mark, bonus
		/// bundle and aura are applied once by this component.
		/// </summary>
		private bool m_majinModeActive = false;
		private const string m_firstTimeMajinTransformationStateName = "Majin_Transform_0";
		private const string m_majinSufferAnimationStateName = "Majin_Suffer_0";
		private const string m_majinBreakoutAnimationStateName = "Majin_Breakout_0";

		private TransformationHandler m_transformationHandler;
		private PowerLevelHandler m_powerLevelHandler;

		/// <summary>
		/// Seconds the transform key has been held continuously inside the request window;
		/// releasing the key zeroes it.
		/// </summary>
		private float m_buttonHeldTimer = 0f;
		private const float MIN_TIME_ACCEPT = 3f;

		private const float MIN_FADE_VALUE = 0f;
		private const float MAX_FADE_VALUE = 0.4f;
		/// <summary>
		/// Alpha of the overlay drawn in OnGUI, eased toward m_targetAlphaFadeValue at the rate
		/// given by m_currentAlphaChangeSpeedMult.
		/// </summary>
		private float m_currentAlphaFadeValue;
		private float m_targetAlphaFadeValue;
		private float m_currentAlphaChangeSpeedMult;
		private float m_timeSpentBlinded;

		private readonly float MIN_POWERLEVEL_FOR_MAJIN = 150000f;
		private readonly float MAX_POWERLEVEL_FOR_MAJIN = 450000f;
		private readonly float MIN_POWERLEVEL_FOR_BREAKOUT = 2000000f;

		private const string m_bsbName = "MajinBonus";

		/// <summary>
		/// Countdown in seconds until the next suffer episode, reseeded between 20 and 40 by
		/// ResetSufferTimer.
		/// </summary>
		private float m_sufferTimer = 0f;
		private const float MIN_SUFFER_TIME_DELAY = 20f;
		private const float MAX_SUFFER_TIME_DELAY = 40f;

		/// <summary>
		/// Id of the looping charge sound that TriggerMajinBreakout starts and PostMajinBreakout
		/// stops.
		/// </summary>
		private uint m_currentMajinBreakoutSoundEvent;

		public bool GetMajinModeActive() {
			return m_majinModeActive;
		}

		public bool GetsMajinDebuffsDisabled() {
			return s_majinDebuffsDisabled;
		}

		/// <summary>
		/// The static flags outlive any one component, and nothing else in this class sets them
		/// back to false.
		/// </summary>
		public static void ResetStaticValues() {
			MainPlugin.DebugLog("MajinHandler::ResetStaticValues() Called");
			s_majinModeActive = false;
			s_majinModeRequested = false;
			s_majinModeLost = false;

			s_refuseVoiceDone_0 = false;
			s_refuseVoiceDone_1 = false;
			s_refuseVoiceDone_2 = false;

			s_majinDebuffsDisabled = false;
		}

		/// <summary>
		/// Both sibling handlers are required; if either is missing, base.Init is skipped.
		/// </summary>
		public override void Init() {
			m_transformationHandler = GetComponent<TransformationHandler>();
			m_powerLevelHandler = GetComponent<PowerLevelHandler>();

			if (m_transformationHandler != null && m_powerLevelHandler != null) {
				if (IsAuthority()) {
					// Only the authority runs the InternalUpdate logic, so only it needs the
					// suffer countdown seeded.
					ResetSufferTimer();
				}
				base.Init();
			}
		}

		/// <summary>
		/// Succeeds only when the UI element is found and its Init accepts this handler.
		/// </summary>
		protected override bool InitUI() {
			UI_Majin uiMajin = UIManager.Get().FindUIElement("UI_Majin") as UI_Majin;
			if (uiMajin != null && uiMajin.Init(this)) {
                return true;
            }

            return false;
		}

        protected override void InternalUpdate() {
			if (!IsAuthority()) {
				return;
			}

			// Zeroing the timer lets the suffer check below fire on this frame if the mode is
			// active.
			if (MainPlugin.DEBUG_MODE && Input.GetKeyDown(KeyCode.N)) {
				m_sufferTimer = 0f;
			}

			// Both bounds are exclusive, so a power level of exactly 150,000 or 450,000 is outside
			// the window.
			if (CanRequestMajinMode()) {
				// The first frame inside the window only shows the prompt; key-hold counting
				// starts on a later frame.
				if (!s_majinModeRequested) {
					s_majinModeRequested = true;
					MainPlugin.GetPopUpTextHandler().AddNewPopUpText("An evil power tries to control you", false);
					MainPlugin.GetPopUpTextHandler().AddNewPopUpText("Hold " + MainPlugin.Config_TransformKey.Value + " for " + MIN_TIME_ACCEPT.ToString("n0") + " seconds to accept it", false);
				} else if (!s_majinModeLost && IsInMainState()) {
					if (Input.GetKey(MainPlugin.Input_TransformKey)) {
						m_buttonHeldTimer += Time.deltaTime;
					} else {
						m_buttonHeldTimer = 0f;
					}
				}
			} else if (CanNoLongerRequestMajinMode() && !s_majinModeLost) {
				// Only reached above 450,000 while the mode is inactive; an active mode never
				// counts as lost.
				s_majinModeLost = true;
				MainPlugin.GetPopUpTextHandler().AddNewPopUpText("The evil power fades away...", false);
			}

			if (m_majinModeActive && !s_majinDebuffsDisabled) {
				m_sufferTimer -= Time.deltaTime;
				// Clamping stops at zero instead of going negative. If CanTriggerSuffer is false,
				// the timer stays at 0 and the check is retried every frame.
				m_sufferTimer = Mathf.Clamp(m_sufferTimer, 0f, MAX_SUFFER_TIME_DELAY);

				if (m_sufferTimer == 0f && CanTriggerSuffer()) {
					// Strictly greater, so exactly 2,000,000 still suffers.
					if (m_powerLevelHandler.GetPowerLevel() > MIN_POWERLEVEL_FOR_BREAKOUT) {
						//You broke free from majin power
						s_majinDebuffsDisabled = true;
						MainPlugin.DebugLog("Majin power debuffs disabled!");
						TriggerMajinBreakout();
					} else {
						// MAX_FADE_VALUE is passed as the fade speed multiplier here, and
						// TriggerSuffer also uses it as the target.
						TriggerSuffer(MAX_FADE_VALUE, true);
					}
				}
			}

			// The static check runs first, so on the activation frame CheckMajinMode immediately
			// applies the mark, bonuses and aura.
			CheckStaticMajinMode();
			CheckMajinMode();
		}

		private bool CanTriggerSuffer() {
			return CanBeStunned() && GetCharacterBody().healthComponent.alive;
		}

        #region MAJIN BREAKOUT

        private void TriggerMajinBreakout() {
			// Breakout sequence: sounds and voice, an 8-second grounded cutscene, animations, and
			// a shake and effect. PostMajinBreakout follows 6.3 seconds later.
			GetComponent<NetworkHandler>().PlaySoundNetworked(gameObject, BaseSounds.kicharge_start, 100, false);

			m_currentMajinBreakoutSoundEvent = MainPlugin.PlaySoundEvent(gameObject, BaseSounds.kicharge_loop, 100);
			GetComponent<NetworkHandler>().PlaySoundNetworked(gameObject, VegetaSounds.vgt_majin_reject_FINAL, 100, true);


			TransformationCutsceneState tS = EntityState.Instantiate(new SerializableEntityStateType(typeof(TransformationCutsceneState))) as TransformationCutsceneState;
			tS.cutsceneTime = 8f;
			tS.forceToGround = true;
			GetEntityStateMachine().SetState(tS);

			GetComponent<NetworkHandler>().ApplyBuffNetworked(gameObject, BuffIndex.SpeedBoost, 10f); //We apply super speed only to do the X_X face in character select
			GetComponent<NetworkHandler>().PlayAnimationNetworked(GetCharacterDirection(), m_majinBreakoutAnimationStateName, 0.1f, 0, false);
			GetComponent<NetworkHandler>().PlayAnimationNetworked(GetCharacterDirection(), "UpperIdle", 0f, 1, false); //Fix bad poses

			MainPlugin.CreateCameraShake(transform.position, 6.3f, 100f, 0.35f, 180f);
			MainPlugin.SpawnFX(BaseAssets.EmpoweredKiChargeFX, transform.position, Quaternion.identity, 6.3f);

			// Invoke looks the method up by its string name, so renaming PostMajinBreakout would
			// silently stop the follow-up.
			Invoke("PostMajinBreakout", 6.3f);
		}
        #endregion

        #region SUFFER

        private void ResetSufferTimer() {
			// Unity's float Random.Range includes both ends, giving 20 to 40 seconds.
			m_sufferTimer = UnityEngine.Random.Range(MIN_SUFFER_TIME_DELAY, MAX_SUFFER_TIME_DELAY);
		}

		/// <summary>
		/// Reseeds the countdown, plays the pain voice and starts the fade. When babidiCommand is
		/// set, it also plays a 2.1-second cutscene; grounded characters get the suffer animation
		/// on layer 0, airborne ones on layer 1.
		/// </summary>
		private void TriggerSuffer(float fadeInSpeedMult, bool babidiCommand) {
			ResetSufferTimer();
			MainPlugin.PlayVoiceSoundEvent(gameObject, VegetaSounds.vgt_majin_pains, 100);

			if (babidiCommand) {
                MainPlugin.PlayVoiceSoundEvent(gameObject, VegetaSounds.vgt_babidi_commands, 100);
                TransformationCutsceneState tS = EntityState.Instantiate(new SerializableEntityStateType(typeof(TransformationCutsceneState))) as TransformationCutsceneState;
				tS.cutsceneTime = 2.1f;
				tS.forceToGround = false;
				GetEntityStateMachine().SetState(tS);
#pragma warning disable RCS1049 // Simplify boolean comparison.
                GetComponent<NetworkHandler>().PlayAnimationNetworked(GetCharacterDirection(), GetCharacterMotor().isGrounded ? "UpperIdle" : "Idle", 0.1f, GetCharacterMotor().isGrounded ? 1 : 0);
                GetComponent<NetworkHandler>().PlayAnimationNetworked(GetCharacterDirection(), m_majinSufferAnimationStateName, 0.1f, GetCharacterMotor().isGrounded ? 0 : 1, false);
#pragma warning restore RCS1049 // Simplify boolean comparison.
            }

            SetTargetFadeValue(MAX_FADE_VALUE, fadeInSpeedMult);

			// The refusal check runs 3 seconds after each episode.
			Invoke("TryVegetaReject", 3f);
		}
		#endregion
		private void TryVegetaReject() {
			if (!s_refuseVoiceDone_2 && m_powerLevelHandler.GetPowerLevel() > Mathf.Lerp(MAX_POWERLEVEL_FOR_MAJIN, MIN_POWERLEVEL_FOR_BREAKOUT, 0.9f)) { //90% for voice line 2
				s_refuseVoiceDone_2 = true;
				MainPlugin.PlayVoiceSoundEvent(gameObject, VegetaSounds.vgt_majin_reject_2, 100);
			} else if (!s_refuseVoiceDone_1 && m_powerLevelHandler.GetPowerLevel() > Mathf.Lerp(MAX_POWERLEVEL_FOR_MAJIN, MIN_POWERLEVEL_FOR_BREAKOUT, 0.7f)) { //70% for voice line 1
				s_refuseVoiceDone_1 = true;
				MainPlugin.PlayVoiceSoundEvent(gameObject, VegetaSounds.vgt_majin_reject_1, 100);
			} else if (!s_refuseVoiceDone_0 && m_powerLevelHandler.GetPowerLevel() > Mathf.Lerp(MAX_POWERLEVEL_FOR_MAJIN, MIN_POWERLEVEL_FOR_BREAKOUT, 0.4f)) { //40% for voice line 0
				s_refuseVoiceDone_0 = true;
				MainPlugin.PlayVoiceSoundEvent(gameObject, VegetaSounds.vgt_majin_reject_0, 100);
			}
		}

        /// <summary>
        /// Stopping the loop by reference uses the id stored when the breakout started.
        /// </summary>
        private void PostMajinBreakout() {
			//Post Explosion
			GetComponent<NetworkHandler>().PlaySoundNetworked(gameObject, BaseSounds.transformation, 100, false);
			MainPlugin.StopSoundEvent(ref m_currentMajinBreakoutSoundEvent);

			MainPlugin.SpawnFX(VegetaAssets.BigBangAttackExplosionFX, transform.position, Quaternion.identity, 3f);
			MainPlugin.CreateCameraShake(transform.position, 2.5f, 100f, 0.65f, 180f, 0, true);


			Invoke("PostMajinBreakoutMessage", 1.5f);

		}

		private void PostMajinBreakoutMessage() {
			MainPlugin.GetPopUpTextHandler().AddNewPopUpText("The evil vanishes, but the power remains...", false);
		}

		/// <summary>
		/// Exclusive window; see the bounds used in InternalUpdate.
		/// </summary>
		private bool CanRequestMajinMode() {
			return (m_powerLevelHandler.GetPowerLevel() > MIN_POWERLEVEL_FOR_MAJIN && m_powerLevelHandler.GetPowerLevel() < MAX_POWERLEVEL_FOR_MAJIN);
		}

		/// <summary>
		/// Reads the static flag, so activation by any instance prevents the mode from being marked
		/// lost.
		/// </summary>
		private bool CanNoLongerRequestMajinMode() {
			return (m_powerLevelHandler.GetPowerLevel() > MAX_POWERLEVEL_FOR_MAJIN && !s_majinModeActive);
		}

		private void CheckMajinMode() {
			// Fires once per instance, when the shared flag has become true but this instance has
			// not yet applied its effects.
			if (s_majinModeActive && !m_majinModeActive) {
				m_majinModeActive = true;
				OnMajinModeActivated();
			}
		}

		private void OnMajinModeActivated() {
			VegetaCharacterModelSwap charModel = GetCharacterModelSwap() as VegetaCharacterModelSwap;
			if (charModel != null) {
				charModel.EnableMajinMark(true);
			}

			// The bundle is named MajinBonus and holds damage, armor, moveSpeed and attackSpeed
			// entries.
			BonusStatBundle majinModeBonus = new BonusStatBundle(NS_Vegeta.MajinHandler.m_bsbName);
			//+50% dmg
			//+50% armor
			//+20% speed
			//+20% attack speed
			majinModeBonus.AddBonusStat("damage", true, KingUtil.PercentToMult(50f));
			majinModeBonus.AddBonusStat("armor", true, KingUtil.PercentToMult(50f));
			majinModeBonus.AddBonusStat("moveSpeed", true, KingUtil.PercentToMult(20f));
			majinModeBonus.AddBonusStat("attackSpeed", true, KingUtil.PercentToMult(20f));
			GetComponent<BonusStatHandler>().AddBonusStatBundle(majinModeBonus);

			GetCharacterModelSwap().ChangeLoopingAura(VegetaAssets.Aura_Majin_FX, ETransformationType.Custom, Vector3.zero);
		}

        #region ON MAJIN FIRST ACTIVATE
        /// <summary>
        /// First activation runs a slow fade (speed 0.3) without the babidi cutscene, then replaces
        /// it with its own 4-second zooming cutscene. The transformed step follows 2.6 seconds
        /// later and the message 2.5 seconds after that.
        /// </summary>
        private void OnMajinFirstActivated() {
			TriggerSuffer(0.3f, false);
			MainPlugin.PlayVoiceSoundEvent(gameObject, VegetaSounds.vgt_babidi_laugh, 100);

			TransformationCutsceneState tS = EntityState.Instantiate(new SerializableEntityStateType(typeof(TransformationCutsceneState))) as TransformationCutsceneState;
			tS.cutsceneTime = 4f;
			tS.forceToGround = false;
			tS.lerpingZoomCam = true;
			GetEntityStateMachine().SetState(tS);
			GetComponent<NetworkHandler>().PlayAnimationNetworked(GetCharacterDirection(), m_firstTimeMajinTransformationStateName, 0.1f, 0, false);
			GetComponent<NetworkHandler>().PlayAnimationNetworked(GetCharacterDirection(), "UpperIdle", 0f, 1, false); //Fix bad poses
			GetComponent<NetworkHandler>().ApplyBuffNetworked(gameObject, BuffIndex.SpeedBoost, 4f); //We apply super speed only to do the X_X face in character select
			MainPlugin.CreateCameraShake(transform.position, 3.8f, 100f, 0.25f, 180f);

			Invoke("OnMajinFirstActivatedTransformed", 2.6f);
		}

		private void OnMajinFirstActivatedTransformed() {
            GetComponent<NetworkHandler>().PlaySoundNetworked(gameObject, BaseSounds.transformation, 100, false);
            GameObject go = MainPlugin.SpawnFX(VegetaAssets.AuraStart_Majin_FX, transform.position, Quaternion.identity, 3f);
			// The effect is parented to the root so it follows the character.
			if (go) {
                go.transform.SetParent(transform.root);
            }

            Invoke("OnMajinFirstActivatedTransformedMessage", 2.5f);
		}

		private void OnMajinFirstActivatedTransformedMessage() {
			MainPlugin.GetPopUpTextHandler().AddNewPopUpText("Majin power gained...", false);
			MainPlugin.GetPopUpTextHandler().AddNewPopUpText("But at a price...", false);
		}
		#endregion

		#region STATIC MAJIN MODE
		/// <summary>
		/// Needs a hold of more than 3 seconds while the character can be stunned, is alive and is
		/// in the main state. The hold timer is not cleared afterwards, but the static flag
		/// prevents a repeat.
		/// </summary>
		private void CheckStaticMajinMode() {
			if (CanTriggerSuffer() && IsInMainState() && m_buttonHeldTimer > MIN_TIME_ACCEPT && !s_majinModeActive) {
				s_majinModeActive = true;
				OnMajinFirstActivated();
			}
		}
		#endregion

		#region GUI
		/// <summary>
		/// Unity can call OnGUI more than once per frame, once per GUI event, so the fade below
		/// advances on each call.
		/// </summary>
		private void OnGUI() {
			if (!IsAuthority()) { //Only run UI for authority
				return;
			}

			if (!MainPlugin.ShowInGameUI) {
				return;
			}

			UpdateMajinActivationUI();
		}

		private void UpdateMajinActivationUI() {
			if (!m_majinModeActive) {
				return;
			}

			// Time.deltaTime times the multiplier is the fraction of the remaining gap closed on
			// each call.
			m_currentAlphaFadeValue = Mathf.Lerp(m_currentAlphaFadeValue, m_targetAlphaFadeValue, Time.deltaTime * m_currentAlphaChangeSpeedMult);
			if (m_currentAlphaFadeValue > 0.01f) { //Keep the alpha above 0, its kinda pointless otherwise
				GUI.DrawTexture(new Rect(MainPlugin.GetScreenSizeScaled(new Vector2(0f, 0f)), MainPlugin.GetScreenSizeScaled(new Vector2(1f, 1f))), BaseAssets.Black_Background.texture, ScaleMode.StretchToFill, true, 0f, new Color(1f, 1f, 1f, m_currentAlphaFadeValue), 0f, 0f); //Black
				GUI.DrawTexture(new Rect(MainPlugin.GetScreenSizeScaled(new Vector2(0f, 0f)), MainPlugin.GetScreenSizeScaled(new Vector2(1f, 1f))), VegetaAssets.Babidi_Scare.texture, ScaleMode.ScaleToFit, true, 0f, new Color(1f, 1f, 1f, m_currentAlphaFadeValue), 0f, 0f); //Babidi Scaring you
			}

			// At 0.3 or above, the blind time accumulates. After 0.5 seconds, the target is set to
			// 0 at speed 2. Dropping back below 0.3 resets the timer.
			if (m_currentAlphaFadeValue >= 0.3f) { //Mark as blinded when we reach this value
				m_timeSpentBlinded += Time.deltaTime;
				if (m_timeSpentBlinded > 0.5f) {
					SetTargetFadeValue(MIN_FADE_VALUE, 2f);
				}
			} else {
				m_timeSpentBlinded = 0f;
			}
		}

		private void SetTargetFadeValue(float targetValue, float fadeSpeed) {
			m_targetAlphaFadeValue = targetValue;
			m_currentAlphaChangeSpeedMult = fadeSpeed;
		}
		#endregion
    }
}
