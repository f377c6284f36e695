/*
 * Holds the prefabs, sprites and material that the Vegeta character uses as public static fields,
 * all filled from one Unity asset bundle. PopulateAssets loads the bundle into LocalAssetBundle
 * and loads the sound bank through AssetLoader. It then calls LoadAllAssetsFromAssetBundle, which
 * looks up each field by a name string identical to the field's name and writes the result back
 * through a ref argument. Until PopulateAssets has run, every field is null. Code that reads these
 * fields must therefore run after it, such as the registration constructor that takes VegetaIcon's
 * texture. Nothing in this class clears or reloads a field once it is set.
 */
using RoR2;
using UnityEngine;
using NS_KingModUtilities;

namespace NS_Vegeta
{
    public static class VegetaAssets
    {
        /// <summary>
        /// Set by AssetLoader.LoadAssetBundle through its ref parameter. Every LoadAsset call below
        /// reads it, and the registration class also loads the character prefab from it directly by
        /// name, so it must stay assigned after loading.
        /// </summary>
        public static AssetBundle LocalAssetBundle;

        // Character
        public static GameObject vegeta_obj;

        // Aura Start Fx
        public static GameObject AuraStart_Majin_FX;

        // Aura Fx
        public static GameObject Aura_Majin_FX;

        // Big Bang Attack FX
        public static GameObject BigBangAttackChargeFX;
        /// <summary>
        /// Not given to CreateNewProjectile as an impact effect. The registration class instead
        /// hands it to the OnProjectileDestroyComponent on the Big Bang projectile, so it appears
        /// when that projectile is destroyed.
        /// </summary>
        public static GameObject BigBangAttackExplosionFX;

        // Final Explosion FX
        public static GameObject FinalExplosionChargeFX;
        public static GameObject FinalExplosionExplodeFX;

        // Final Flash FX
        public static GameObject FinalFlashChargeFX;
        public static GameObject FinalFlashFX;

        // Final Shine Attack FX
        public static GameObject FinalShineAttackChargeFX;
        public static GameObject FinalShineAttackFX;

        // Full Power Final Explosion FX
        public static GameObject FullPowerFinalExplosionChargeFX;
        public static GameObject FullPowerFinalExplosionExplodeFX;

        // Galaxy Breaker FX
        public static GameObject GalaxyBreakerChargeFX;
        public static GameObject GalaxyBreakerFX;

        // Galick Gun FX
        public static GameObject GalickGunChargeFX;
        public static GameObject GalickGunFX;

        // Niagra Pummel FX
        public static GameObject NiagraPummelHand_FX;
        public static GameObject NiagraPummelStart_FX;

        // Prominence Flash Fx
        public static GameObject ProminenceFlashChargeFX;
        public static GameObject ProminenceFlashFX;

        // SuperGalickGun FX
        public static GameObject SuperGalickGunChargeFX;
        public static GameObject SuperGalickGunFX;

        // Yellow Kiblast FX
        public static GameObject YellowKiblastExplosion_FX;
        public static GameObject YellowKiBlastFireFX;

        // Projectiles
        public static GameObject BigBangAttackProjectileGO;

        // Custom Hair
        public static GameObject CustomHairHolder;

        // Majin
        public static GameObject MajinSymbol_Projector;
        public static GameObject MajinUIGO;

        // Yellow Kiblast
        public static GameObject YellowKiblastGO;

        // Icons
        public static Sprite MajinSymbol;
        public static Sprite MajinSymbolWhite;
        public static Sprite Babidi_Scare;
        /// <summary>
        /// Only its texture is read during registration, where it becomes the character icon passed
        /// to RegisterCharacter.
        /// </summary>
        public static Sprite VegetaIcon;
        public static Sprite BigBangAttackIcon;
        public static Sprite FinalExplosionIcon;
        public static Sprite FinalFlashIcon;
        public static Sprite FinalShineAttackSkillIcon;
        public static Sprite GalaxyBreakerSkillIcon;
        public static Sprite GalickGunSkillIcon;
        public static Sprite NiagraPummelIcon;
        public static Sprite ProminenceFlashIcon;

        // Material
        public static Material MajinMaterial;

        /// <summary>
        /// Entry point that the VegetaCharacterRegistration constructor calls before any other
        /// setup. The bundle must load first because LoadAllAssetsFromAssetBundle passes
        /// LocalAssetBundle to every lookup. The sound bank load fills no field here and only has
        /// to happen once, in the same step.
        /// </summary>
        public static void PopulateAssets()
        {
            // The start and complete messages bracket the whole load. If the log shows the start
            // message without the complete one, the failure happened while loading the bundle, the
            // bank or an asset.
            NS_KingModUtilities.MainPlugin.DebugLog("VegetaAssets::PopulateAssets() Started!");

            // The first argument tells AssetLoader where to find the bundle. The ref argument
            // receives the loaded bundle, which is the only way LocalAssetBundle gets its value in
            // this class.
            AssetLoader.LoadAssetBundle("PlayableVegeta.vegeta_assetbundle", ref LocalAssetBundle);
            // VegetaSounds holds the uint IDs that playback calls such as PlayVoiceSoundEvent
            // receive; this is the single place a bank is loaded for them.
            AssetLoader.LoadSoundBank("PlayableVegeta.vegeta_soundbank.bnk");

            // Populate Game Objects and Audio
            LoadAllAssetsFromAssetBundle();

            NS_KingModUtilities.MainPlugin.DebugLog("VegetaAssets::PopulateAssets() Complete!");
        }

        /// <summary>
        /// The same LoadAsset call fills GameObject, Sprite and Material fields, so the field type
        /// passed by ref selects which overload or type argument applies. Each name string matches
        /// its field name exactly. Adding an asset means adding a field and a line here whose
        /// string equals the asset's name in the bundle. The two must agree, or the field is left
        /// however AssetLoader handles a failed lookup.
        /// </summary>
        private static void LoadAllAssetsFromAssetBundle()
        {
            // Character
            AssetLoader.LoadAsset(ref vegeta_obj, "vegeta_obj", LocalAssetBundle);

            // Aura Start Fx
            AssetLoader.LoadAsset(ref AuraStart_Majin_FX, "AuraStart_Majin_FX", LocalAssetBundle);

            // Aura Fx
            AssetLoader.LoadAsset(ref Aura_Majin_FX, "Aura_Majin_FX", LocalAssetBundle);

            // Big Bang Attack FX
            AssetLoader.LoadAsset(ref BigBangAttackChargeFX, "BigBangAttackChargeFX", LocalAssetBundle);
            AssetLoader.LoadAsset(ref BigBangAttackExplosionFX, "BigBangAttackExplosionFX", LocalAssetBundle);

            // Final Explosion
            AssetLoader.LoadAsset(ref FinalExplosionChargeFX, "FinalExplosionChargeFX", LocalAssetBundle);
            AssetLoader.LoadAsset(ref FinalExplosionExplodeFX, "FinalExplosionExplodeFX", LocalAssetBundle);

            // Final Flash
            AssetLoader.LoadAsset(ref FinalFlashChargeFX, "FinalFlashChargeFX", LocalAssetBundle);
            AssetLoader.LoadAsset(ref FinalFlashFX, "FinalFlashFX", LocalAssetBundle);

            // Final Shine Attack Fx
            AssetLoader.LoadAsset(ref FinalShineAttackChargeFX, "FinalShineAttackChargeFX", LocalAssetBundle);
            AssetLoader.LoadAsset(ref FinalShineAttackFX, "FinalShineAttackFX", LocalAssetBundle);

            // Full Power Final Explosion
            AssetLoader.LoadAsset(ref FullPowerFinalExplosionChargeFX, "FullPowerFinalExplosionChargeFX", LocalAssetBundle);
            AssetLoader.LoadAsset(ref FullPowerFinalExplosionExplodeFX, "FullPowerFinalExplosionExplodeFX", LocalAssetBundle);

            // Galaxy Breaker FX
            AssetLoader.LoadAsset(ref GalaxyBreakerChargeFX, "GalaxyBreakerChargeFX", LocalAssetBundle);
            AssetLoader.LoadAsset(ref GalaxyBreakerFX, "GalaxyBreakerFX", LocalAssetBundle);

            // Galick Gun FX
            AssetLoader.LoadAsset(ref GalickGunChargeFX, "GalickGunChargeFX", LocalAssetBundle);
            AssetLoader.LoadAsset(ref GalickGunFX, "GalickGunFX", LocalAssetBundle);

            // Niagra Pummel
            AssetLoader.LoadAsset(ref NiagraPummelHand_FX, "NiagraPummelHand_FX", LocalAssetBundle);
            AssetLoader.LoadAsset(ref NiagraPummelStart_FX, "NiagraPummelStart_FX", LocalAssetBundle);

            // Prominence Flash Fx
            AssetLoader.LoadAsset(ref ProminenceFlashChargeFX, "ProminenceFlashChargeFX", LocalAssetBundle);
            AssetLoader.LoadAsset(ref ProminenceFlashFX, "ProminenceFlashFX", LocalAssetBundle);

            // SuperGalickGun
            AssetLoader.LoadAsset(ref SuperGalickGunChargeFX, "SuperGalickGunChargeFX", LocalAssetBundle);
            AssetLoader.LoadAsset(ref SuperGalickGunFX, "SuperGalickGunFX", LocalAssetBundle);

            // Yellow Kiblast FX
            AssetLoader.LoadAsset(ref YellowKiblastExplosion_FX, "YellowKiblastExplosion_FX", LocalAssetBundle);
            AssetLoader.LoadAsset(ref YellowKiBlastFireFX, "YellowKiBlastFireFX", LocalAssetBundle);

            // Projectiles
            AssetLoader.LoadAsset(ref BigBangAttackProjectileGO, "BigBangAttackProjectileGO", LocalAssetBundle);

            // Custom Hair
            AssetLoader.LoadAsset(ref CustomHairHolder, "CustomHairHolder", LocalAssetBundle);

            // Majin
            AssetLoader.LoadAsset(ref MajinSymbol_Projector, "MajinSymbol_Projector", LocalAssetBundle);
            // The Majin projector and UI objects are loaded like the rest. Their use lies outside
            // this class; here they are only stored.
            AssetLoader.LoadAsset(ref MajinUIGO, "MajinUIGO", LocalAssetBundle);

            // Yellow Kiblast
            AssetLoader.LoadAsset(ref YellowKiblastGO, "YellowKiblastGO", LocalAssetBundle);

            // Icons
            AssetLoader.LoadAsset(ref MajinSymbol, "MajinSymbol", LocalAssetBundle);
            AssetLoader.LoadAsset(ref MajinSymbolWhite, "MajinSymbolWhite", LocalAssetBundle);
            AssetLoader.LoadAsset(ref Babidi_Scare, "Babidi_Scare", LocalAssetBundle);
            // Must be loaded before the registration constructor calls RegisterCharacter, which
            // dereferences VegetaIcon.texture immediately. The skill icons around it feed
            // Register_Skill in RegisterSkills.
            AssetLoader.LoadAsset(ref VegetaIcon, "VegetaIcon", LocalAssetBundle);
            AssetLoader.LoadAsset(ref BigBangAttackIcon, "BigBangAttackIcon", LocalAssetBundle);
            AssetLoader.LoadAsset(ref FinalExplosionIcon, "FinalExplosionIcon", LocalAssetBundle);
            AssetLoader.LoadAsset(ref FinalFlashIcon, "FinalFlashIcon", LocalAssetBundle);
            AssetLoader.LoadAsset(ref FinalShineAttackSkillIcon, "FinalShineAttackSkillIcon", LocalAssetBundle);
            AssetLoader.LoadAsset(ref GalaxyBreakerSkillIcon, "GalaxyBreakerSkillIcon", LocalAssetBundle);
            AssetLoader.LoadAsset(ref GalickGunSkillIcon, "GalickGunSkillIcon", LocalAssetBundle);
            AssetLoader.LoadAsset(ref NiagraPummelIcon, "NiagraPummelIcon", LocalAssetBundle);
            AssetLoader.LoadAsset(ref ProminenceFlashIcon, "ProminenceFlashIcon", LocalAssetBundle);

            // Material
            AssetLoader.LoadAsset(ref MajinMaterial, "MajinMaterial", LocalAssetBundle);
        }
    }
}
