/*
 * Tests for a survivor mod that drive a scripted host with text commands and assert on the text
 * log it returns. Start is the shared prelude: it loads the mod with its dependency, initializes,
 * begins a run, spawns the survivor body and waits briefly. Play appends each test's own commands
 * after that prelude. Most tests check log lines for sounds, transformations, stats and skills.
 * The last test skips the host and builds components on a bare GameObject to check how a form name
 * maps to an ultimate skill.
 */
using NS_KingModUtilities;
using NS_Vegeta;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using System.Linq;
using Xunit;

public class VegetaTests
{
    /// <summary>
    /// Lists NS_KingModUtilities alongside the mod; IsRefusedWithoutTheFramework leaves it out and
    /// expects a missing-dependency error.
    /// </summary>
    public const string Load = "load R2API NS_KingModUtilities NSVegeta";
    /// <summary>
    /// VegetaUltimateTests also goes through Play, so changing this prelude changes every in-run
    /// test in both classes.
    /// </summary>
    public static readonly string[] Start = { Load, "init", "run", "survivor VegetaBody", "wait 0.1" };

    /// <summary>
    /// Concat puts Start first, so every Play call begins in a run with the body already spawned.
    /// </summary>
    public static string Play(params string[] actions) => Host.Play(Start.Concat(actions));

    [Fact]
    public void LoadsAndRegistersTheSurvivor()
    {
        // Calls Host.Play directly rather than Play so registrations and the character-select
        // display can be checked before any run starts; "hurt 1000" at the end kills the body to
        // trigger the death voice.
        string output = Host.Play(Load, "init", "show survivors", "show skills VegetaBody", "show projectile YellowKiBlastProjectile", "show projectile BigBangAttackProjectile",
            "show transformations Vegeta", "show registrations", "select Vegeta", "wait 0.1", "show display", "ready", "run", "survivor VegetaBody", "wait 0.1", "hurt 1000");
        Assert.Contains("[sound] vgt_", output);
        Assert.Contains("[menu] vegeta_obj shown at (5, 1.2, 0)", output);
        Assert.Contains("survivor Vegeta body VegetaBody (Vegeta) icon VegetaIcon display VegetaDisplay", output);
        Assert.Contains("VegetaCharacterModelSwap, KiHandler, PowerLevelHandler, BonusStatHandler, TargetTracker, CharacterModSkillsHandler, GenericSkill, VegetaTransformationData, VegetaTransformationHandler, VegetaNetworkHandler, MajinHandler, VegetaDuoSkillHandler", output);
        Assert.Contains("display components: Transform, Animator, VegetaCharacterModelSwap, VegetaTransformationData", output);
        Assert.Contains("stats: health 160 +25 regen 2 +0.3 armor 20 damage 13 +2 speed 9 jump 20 x2", output);
        Assert.Contains("passive Saiyan Blood icon TransformationSkillIcon", output);
        Assert.Contains("by tapping <color=#03f4fc>F</color>", output);
        Assert.Contains("by tapping <color=#03f4fc>G</color>", output);
        // Base form has seven ultimate variants and none selected; a selection only appears after
        // transforming, as TransformsToTheNextFormAndPowersDown checks.
        foreach (string family in new[] { "primary: 1 variants", "secondary: 2 variants", "utility: 1 variants", "special: 2 variants", "ultimate: 7 variants, selected none" })
            Assert.Contains(family, output);
        // Each entry pins name, icon and Ki cost together; Full Power Final Explosion reuses
        // FinalExplosionIcon.
        foreach (string skill in new[] { "Melee Strike icon MeleeStrikeSkillIcon Ki 0", "Continuous Energy Blast icon KiBlastBarrageSkillIcon Ki 10", "Rising Sledgehammer icon MeleeSkillIcon Ki 30",
            "Empowered Ki Charge icon KiChargeSkillIcon Ki 0", "Galick Gun icon GalickGunSkillIcon Ki 40", "Galaxy Breaker icon GalaxyBreakerSkillIcon Ki 100",
            "Big Bang Attack icon BigBangAttackIcon Ki 60", "Final Flash icon FinalFlashIcon Ki 120", "Final Explosion icon FinalExplosionIcon Ki 200",
            "Prominence Flash icon ProminenceFlashIcon Ki 200", "Niagra Pummel icon NiagraPummelIcon Ki 300", "Full Power Final Explosion icon FinalExplosionIcon Ki 400",
            "Final Shine Attack icon FinalShineAttackSkillIcon Ki 80" })
            Assert.Contains(skill, output);
        Assert.Contains("projectile YellowKiBlastProjectile index 1: collision radius 0.8 blast radius 1.6 ghost YellowKiblastGO impact YellowKiblastExplosion_FX", output);
        Assert.Contains("projectile BigBangAttackProjectile index 2: collision radius 1.25 blast radius 10 ghost BigBangAttackProjectileGO impact BlankGO on destroy BigBangAttackExplosionFX", output);
        // The trailing comma matches only the start of each list, so the counts and first entries
        // are pinned but later entries are not.
        Assert.Contains("valid (11): Super Saiyan,", output);
        Assert.Contains("defaults (8): Base Form, Kaioken None, Super Saiyan,", output);
        Assert.Contains("run reset: TransformationHandler.ResetStaticValues, MajinHandler.ResetStaticValues", output);
        Assert.Contains("HUD elements: UI_Majin.AddMajinUIElement", output);
        Assert.Contains("duo skills: DuoFinalKamehamehaSkill for Vegeta: DuoFinalKamehamehaSkill_Vegeta", output);
        Assert.Contains("[sound] vgt_vegeta_select on VegetaDisplay(Clone)", output);
        // The quaternion is a Y-axis turn of about -45 degrees, since sin 22.5° ≈ 0.383 and cos
        // 22.5° ≈ 0.924.
        Assert.Contains("display VegetaDisplay(Clone) turned (0, -0.383, 0, 0.924)", output);
        Assert.Contains("[sound] vgt_readyup_voice on VegetaDisplay(Clone)", output);
        Assert.Contains("[sound] vgt_death_voices on VegetaBody(Clone)", output);
    }

    [Fact]
    public void IsRefusedWithoutTheFramework()
    {
        string output = Host.Play("load R2API NSVegeta");
        Assert.Contains("[Error] Could not load [VegetaMod 1.2.5] because it has missing dependencies: com.Talnetix.KingModUtilities", output);
        // The absent construction line shows loading stops before the mod's registration code
        // runs.
        Assert.DoesNotContain("VegetaCharacterRegistration Constructed", output);
    }

    [Fact]
    public void TransformsToTheNextFormAndPowersDown()
    {
        // 13000 is above the 12,500 threshold that TransformIsRefusedBelowThePowerLevel reports; F
        // steps up one form and G returns to base.
        string output = Play("power 13000", "press F", "wait 0.1", "release F", "show body", "show skills", "press G", "wait 0.1", "release G", "show body", "show skills");
        // The newline between the two lines pins the order: the yell is logged immediately before
        // the transformation.
        Assert.Contains("[sound] vgt_medium_yell on VegetaBody(Clone)\n[transform] VegetaBody(Clone): Super Saiyan", output);
        Assert.Contains("[sound] vgt_first_ssj on VegetaBody(Clone)", output);
        // Super Saiyan raises armor from 20 to 22 and damage from 13 to 14.3, which is 13 × 1.1.
        Assert.Contains("armor 22 damage 14.3", output);
        Assert.Contains("form Super Saiyan", output);
        Assert.Contains("ultimate: 7 variants, selected Big Bang Attack", output);
        Assert.Contains("[transform] VegetaBody(Clone): Base Form", output);
        // The trailing space stops this from matching a longer number such as 13.5.
        Assert.Contains("armor 20 damage 13 ", output);
        Assert.Contains("ultimate: 7 variants, selected none", output);
    }

    [Fact]
    public void TransformIsRefusedBelowThePowerLevel()
    {
        // 12000 is below the 12,500 threshold, so the form and voice must stay unchanged.
        string output = Play("power 12000", "press F", "wait 0.1", "show body");
        Assert.Contains("[transform] VegetaBody(Clone): Super Saiyan needs power level 12,500, have 12,000", output);
        Assert.Contains("form Base Form", output);
        Assert.DoesNotContain("vgt_medium_yell", output);
    }

    [Fact]
    public void FirstTimeVoiceOnlyOncePerRun()
    {
        // One full cycle: up to Super Saiyan, then back to base.
        string[] again = { "press F", "wait 0.1", "release F", "press G", "wait 0.1", "release G" };
        // Two cycles in the first run, then a new run with power set again for the fresh body,
        // then one more cycle.
        string output = Play(new[] { "power 13000" }.Concat(again).Concat(again).Concat(new[] { "run", "survivor VegetaBody", "wait 0.1", "power 13000" }).Concat(again).ToArray());
        // Splitting and subtracting one counts occurrences: three Super Saiyan transformations in
        // total.
        Assert.Equal(3, output.Split("[transform] VegetaBody(Clone): Super Saiyan\n").Length - 1);
        // Two first-time voices for three transformations: one per run, because the second cycle
        // of the first run must not replay it.
        Assert.Equal(2, output.Split("vgt_first_ssj").Length - 1);
    }

    [Fact]
    public void FormWhoseSkillMapsToNoneLeavesNoUltimate()
    {
        // Built without the host, so only these three components take part.
        GameObject body = new GameObject("Body");
        VegetaTransformationData data = body.AddComponent<VegetaTransformationData>();
        CharacterModSkillsHandler skills = body.AddComponent<CharacterModSkillsHandler>();
        skills.ultimate = body.AddComponent<GenericSkill>();
        // The family holds a single variant, Big Bang Attack, so any other skill name finds no
        // match.
        skills.ultimate._skillFamily = new SkillFamily { variants = new[] { new SkillFamily.Variant { skillDef = new SkillDef { skillName = BigBangAttackSkill.SkillName } } } };
        skills.SetUltimateSkill(data.GetTransformationSkillName("TSuperSaiyan"));
        Assert.Equal(BigBangAttackSkill.SkillName, skills.ultimate.skillDef.skillName);
        // TKaiokenNone maps to no variant in this family, and the ultimate ends up with a null
        // skillDef instead of keeping Big Bang Attack.
        skills.SetUltimateSkill(data.GetTransformationSkillName("TKaiokenNone"));
        Assert.Null(skills.ultimate.skillDef);
    }
}
