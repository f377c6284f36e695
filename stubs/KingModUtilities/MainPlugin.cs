// Replacement of the framework plugin NS_KingModUtilities (itself a BepInEx plugin), written from
// what the Vegeta plugin calls: the plugin's statics and configured keys, sound and effect
// helpers, text helpers, asset loading, and its own placeholder assets and sounds.
using System;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using RoR2;
using UnityEngine;

namespace KingEnums
{
    /// <summary>
    /// Awake binds the four key settings, loads the framework's embedded asset bundle and sound
    /// bank, loads transformations, and hooks run start, HUD creation and stat recalculation. Run
    /// start calls the shared reset delegate, to which the transformation reset is added. The
    /// static helpers post and stop sound events, spawn effects that are destroyed after a delay,
    /// make camera shakes, wrap text in colour tags and search a transform tree by name.
    /// AssetLoader opens a resource by name from the loaded non-dynamic assemblies. BaseAssets.Load
    /// must load the bundle before its lookups, since each one reads Bundle. BaseSounds holds sound
    /// engine ids made from event names.
    /// </summary>
    public enum ETransformationType { Main, Kaioken, Custom }
}

namespace NS_KingModUtilities
{
    public enum EHUDSkew { None, Left, Right }

    [BepInDependency("com.bepis.r2api", BepInDependency.DependencyFlags.HardDependency)]
    [BepInPlugin("com.Talnetix.KingModUtilities", "NS_KingModUtilities", "1.0.0")]
    public class MainPlugin : BaseUnityPlugin
    {
        public static bool DEBUG_MODE = false;
        public static bool ENABLE_UNIQUE_SKILLS = true;
        public static bool ShowInGameUI = true;

        public static ConfigEntry<KeyCode> Config_TransformKey, Config_PowerDownKey, Config_UltimateKey, Config_DuoKey;
        public static KeyCode Input_TransformKey => Config_TransformKey.Value;
        public static KeyCode Input_PowerDownKey => Config_PowerDownKey.Value;
        public static KeyCode Input_UltimateKey => Config_UltimateKey.Value;
        public static KeyCode Input_DuoKey => Config_DuoKey.Value;

        public static ProjectileRegistrationManager s_projectileRegistrationManager = new ProjectileRegistrationManager();

        /// <summary>Things that reset when a new run starts.</summary>
        public static Action s_delegate_ResetStaticCharacterValues;

        static readonly PopUpTextHandler s_popUpTextHandler = new PopUpTextHandler();

        private void Awake()
        {
            Config_TransformKey = Config.Bind("Keys", "Transform", KeyCode.F, "Transform to the next chosen form");
            Config_PowerDownKey = Config.Bind("Keys", "PowerDown", KeyCode.G, "Return to base form");
            Config_UltimateKey = Config.Bind("Keys", "Ultimate", KeyCode.V, "Use the form's ultimate skill");
            Config_DuoKey = Config.Bind("Keys", "Duo", KeyCode.T, "Request a duo skill");

            BaseAssets.Load();
            TransformationBank.LoadTransformations();
            Run.onRunStartGlobal += () => s_delegate_ResetStaticCharacterValues?.Invoke();
            s_delegate_ResetStaticCharacterValues += TransformationHandler.ResetStaticValues;
            RoR2.UI.HUD.onHudCreated += UIManager.OnHudCreated;
            On.RoR2.CharacterBody.RecalculateStats += BonusStatHandler.RecalculateStats;
            DebugLog("NS_KingModUtilities loaded");
        }

        public static void DebugLog(string message) => Debug.Log("[KingMod] " + message);

        public static string ColorText(string text, string hexColor) => $"<color={hexColor}>{text}</color>";
        public static string CreateKiCostDescription(string kiCost) => ColorText("Ki Cost: " + kiCost, "#03bcff");
        public static string CreateDamageDescription(string damagePercent) => ColorText(damagePercent + "% damage", "#FFA500");

        public static uint PlaySoundEvent(GameObject source, uint soundID, float volume) => AkSoundEngine.PostEvent(soundID, source);

        /// <summary>A voice line: the source's voice still playing is stopped first.</summary>
        public static uint PlayVoiceSoundEvent(GameObject source, uint soundID, float volume)
        {
            VoiceHolder voice = source.GetComponent<VoiceHolder>() ?? source.AddComponent<VoiceHolder>();
            StopSoundEvent(ref voice.playingID);
            return voice.playingID = PlaySoundEvent(source, soundID, volume);
        }

        public static void StopSoundEvent(ref uint playingID)
        {
            if (playingID != 0) AkSoundEngine.StopPlayingID(playingID);
            playingID = 0;
        }

        /// <summary>A copy of the effect at the place; it goes after duration seconds, or stays when duration is negative.</summary>
        public static GameObject SpawnFX(GameObject fx, Vector3 position, Quaternion rotation, float duration = 2f)
        {
            if (fx == null) return null;
            GameObject go = UnityEngine.Object.Instantiate(fx, position, rotation);
            Debug.Log($"[fx] {fx.name} at {position} ({Time.time:0.00} s)");
            if (duration >= 0f) UnityEngine.Object.Destroy(go, duration);
            return go;
        }

        public static ShakeEmitter CreateCameraShake(Vector3 position, float duration, float radius, float amplitude, float frequency, float cycleOffset = 0f, bool decay = true) =>
            ShakeEmitter.CreateSimpleShakeEmitter(position, new Wave { amplitude = amplitude, frequency = frequency, cycleOffset = cycleOffset }, duration, radius, decay).GetComponent<ShakeEmitter>();

        public static Vector3 RotateAroundPoint(Vector3 pivot, Vector3 point, Quaternion rotation) => rotation * (point - pivot) + pivot;

        public static Transform FindTransformRecursive(Transform parent, string name)
        {
            if (parent.gameObject.name == name) return parent;
            foreach (Transform child in parent)
            {
                Transform found = FindTransformRecursive(child, name);
                if (found != null) return found;
            }
            return null;
        }

        public static PopUpTextHandler GetPopUpTextHandler() => s_popUpTextHandler;

        public static Vector2 GetScreenSizeScaled(Vector2 fraction) => new Vector2(fraction.x * Screen.width, fraction.y * Screen.height);
    }

    /// <summary>Holds the voice line a body is saying.</summary>
    public class VoiceHolder : MonoBehaviour
    {
        public uint playingID;
    }

    public class PopUpTextHandler
    {
        public void AddNewPopUpText(string text, bool important) => Debug.Log("[popup] " + text);
    }

    public static class KingUtil
    {
        public static float PercentToMult(float percent) => percent / 100f;
    }

    public static class AssetLoader
    {
        static Stream OpenResource(string resourceName) => AppDomain.CurrentDomain.GetAssemblies()
            .Where(a => !a.IsDynamic && a.GetManifestResourceNames().Contains(resourceName))
            .Select(a => a.GetManifestResourceStream(resourceName)).FirstOrDefault();

        public static void LoadAssetBundle(string resourceName, ref AssetBundle bundle)
        {
            using (Stream stream = OpenResource(resourceName)) bundle = AssetBundle.LoadFromStream(stream);
            if (bundle == null) Debug.LogError("[KingMod] no asset bundle resource " + resourceName);
        }

        public static void LoadSoundBank(string resourceName)
        {
            using (Stream stream = OpenResource(resourceName))
            {
                if (stream == null) { Debug.LogError("[KingMod] no sound bank resource " + resourceName); return; }
                MemoryStream bytes = new MemoryStream();
                stream.CopyTo(bytes);
                AkSoundEngine.LoadBank(bytes.ToArray());
            }
        }

        public static void LoadAsset<T>(ref T field, string assetName, AssetBundle bundle) where T : UnityEngine.Object
        {
            field = bundle.LoadAsset<T>(assetName);
            if (field == null) Debug.LogWarning($"[KingMod] asset {assetName} is not in the bundle");
        }
    }

    /// <summary>The framework's own assets, from its placeholder bundle.</summary>
    public static class BaseAssets
    {
        public static AssetBundle Bundle;
        public static Sprite MeleeStrikeSkillIcon, KiBlastBarrageSkillIcon, MeleeSkillIcon, KiChargeSkillIcon, TransformationSkillIcon, Black_Background;
        public static GameObject BlankGO, HitFX, PrimaryAttackFX, EmpoweredKiChargeFX, KiChargeFX, TransformationAuraFX;

        public static void Load()
        {
            AssetLoader.LoadAssetBundle("NS_KingModUtilities.kingmod_assetbundle", ref Bundle);
            AssetLoader.LoadSoundBank("NS_KingModUtilities.kingmod_soundbank.bnk");
            AssetLoader.LoadAsset(ref MeleeStrikeSkillIcon, "MeleeStrikeSkillIcon", Bundle);
            AssetLoader.LoadAsset(ref KiBlastBarrageSkillIcon, "KiBlastBarrageSkillIcon", Bundle);
            AssetLoader.LoadAsset(ref MeleeSkillIcon, "MeleeSkillIcon", Bundle);
            AssetLoader.LoadAsset(ref KiChargeSkillIcon, "KiChargeSkillIcon", Bundle);
            AssetLoader.LoadAsset(ref TransformationSkillIcon, "TransformationSkillIcon", Bundle);
            AssetLoader.LoadAsset(ref Black_Background, "Black_Background", Bundle);
            AssetLoader.LoadAsset(ref BlankGO, "BlankGO", Bundle);
            AssetLoader.LoadAsset(ref HitFX, "HitFX", Bundle);
            AssetLoader.LoadAsset(ref PrimaryAttackFX, "PrimaryAttackFX", Bundle);
            AssetLoader.LoadAsset(ref EmpoweredKiChargeFX, "EmpoweredKiChargeFX", Bundle);
            AssetLoader.LoadAsset(ref KiChargeFX, "KiChargeFX", Bundle);
            AssetLoader.LoadAsset(ref TransformationAuraFX, "TransformationAuraFX", Bundle);
        }
    }

    /// <summary>The framework's own sound events, by the sound engine's id of each name.</summary>
    public static class BaseSounds
    {
        public static readonly uint primary_swing_0 = AkSoundEngine.GetIDFromString("primary_swing_0");
        public static readonly uint primary_swing_1 = AkSoundEngine.GetIDFromString("primary_swing_1");
        public static readonly uint primary_swing_2 = AkSoundEngine.GetIDFromString("primary_swing_2");
        public static readonly uint prepare_move_0 = AkSoundEngine.GetIDFromString("prepare_move_0");
        public static readonly uint prepare_move_1 = AkSoundEngine.GetIDFromString("prepare_move_1");
        public static readonly uint explosion_0 = AkSoundEngine.GetIDFromString("explosion_0");
        public static readonly uint kiblast_fire = AkSoundEngine.GetIDFromString("kiblast_fire");
        public static readonly uint kicharge_start = AkSoundEngine.GetIDFromString("kicharge_start");
        public static readonly uint kicharge_loop = AkSoundEngine.GetIDFromString("kicharge_loop");
        public static readonly uint transformation = AkSoundEngine.GetIDFromString("transformation");
        public static readonly uint kamehameha_charge = AkSoundEngine.GetIDFromString("kamehameha_charge");
        public static readonly uint kamehameha_fire = AkSoundEngine.GetIDFromString("kamehameha_fire");
        public static readonly uint swings = AkSoundEngine.GetIDFromString("swings");
        public static readonly uint hits_medium = AkSoundEngine.GetIDFromString("hits_medium");
        public static readonly uint hits_large = AkSoundEngine.GetIDFromString("hits_large");
        public static readonly uint hit_large_S = AkSoundEngine.GetIDFromString("hit_large_S");
    }
}
