/*
 * Drives Vegeta's non-beam skills through VegetaTests.Play with held keys and checks the
 * animations, sounds, projectiles, damage lines and Ki printed along the way. Several tests read
 * state names with the time spent in them, and some set Ki first with the ki command to check
 * refusal and the drain to zero.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class VegetaSkillTests
{
    /// <summary>
    /// Split returns one more piece than there are matches, so "a,b,a" split on "a" gives three
    /// pieces and a count of 2.
    /// </summary>
    static int Count(string output, string text) => output.Split(text).Length - 1;

    [Fact]
    public void MeleeStrikeRunsItsSixHitCombo()
    {
        string output = VegetaTests.Play("spawn LemurianBody 0 0 2", "wait 0.1", "press primary", "wait 3.6", "release primary", "wait 0.5");
        for (int i = 0; i < 6; i++) Assert.Contains($"[anim] VegetaBody(Clone): MeleeStrike_Skill_{i} (layer 0)", output);
        foreach (string voice in new[] { "vgt_primary_swing_voices_0", "vgt_primary_swing_voices_1", "vgt_primary_swing_voices_2", "primary_swing_0", "primary_swing_2" })
            Assert.Contains($"[sound] {voice} on VegetaBody(Clone)", output);
        // Each of the six hits deals 26: one takes the lemurian from 480 to 454, six take it to
        // 324, since 6 × 26 = 156.
        Assert.Contains("[damage] LemurianBody(Clone) -26 from VegetaBody(Clone): health 454/480", output);
        Assert.Contains("[damage] LemurianBody(Clone) -26 from VegetaBody(Clone): health 324/480", output);
    }

    [Fact]
    public void ContinuousEnergyBlastFiresWhileHeld()
    {
        string output = VegetaTests.Play("spawn LemurianBody 0 0 8", "wait 0.1", "press secondary", "wait 1.5", "release secondary", "wait 0.2", "show body");
        Assert.Contains("[ki] Continuous Energy Blast costs 10: 490 left", output);
        // Five or six shots are accepted for the 1.5 s hold.
        Assert.InRange(Count(output, "[projectile] YellowKiBlastProjectile from VegetaBody(Clone): damage 15.6, speed 110"), 5, 6);
        Assert.Contains("[damage] LemurianBody(Clone) -15.6 from VegetaBody(Clone): health 464.4/480", output);
        Assert.Matches(@"GenericCharacterMain at 1\.7\d s", output);
        double ki = double.Parse(Regex.Match(output, @"Ki ([\d.]+)/500").Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
        // After the 10 cost, Ki drains about 18 per second; the range allows 1.48 to 1.52 s of
        // drain, from 462.64 to 463.36.
        Assert.InRange(ki, 490 - 18 * 1.52, 490 - 18 * 1.48);
    }

    [Fact]
    public void ContinuousEnergyBlastEndsAtZeroKi()
    {
        // With 20 Ki, the 10 cost leaves 10, which an 18 per second drain uses up in about 0.56 s,
        // hence the state change near 0.6 s; the still-held key is then refused at 0 Ki.
        string output = VegetaTests.Play("ki 20", "press secondary", "wait 1", "show body");
        Assert.Matches(@"GenericCharacterMain at 0\.6\d s", output);
        Assert.Contains("Ki 0/500", output);
        Assert.Contains("[ki] Continuous Energy Blast refused: 0 Ki of 10", output);
    }

    [Fact]
    public void SkillIsRefusedWhenKiIsShort()
    {
        string output = VegetaTests.Play("ki 5", "press secondary", "wait 0.5", "show body");
        Assert.Contains("[ki] Continuous Energy Blast refused: 5 Ki of 10", output);
        Assert.DoesNotContain("ContinuousEnergyBlastSkill", output);
        // A refused skill leaves Ki untouched at 5.
        Assert.Contains("Ki 5/500", output);
    }

    [Fact]
    public void RisingSledgehammerLaunchesThenSlamsTheSurvivingTarget()
    {
        string output = VegetaTests.Play("spawn GolemBody 0 0 3", "wait 0.1", "loadout secondary 1", "press secondary", "wait 2", "release secondary", "show body GolemBody(Clone)");
        Assert.Contains("[ki] Rising Sledgehammer costs 30: 470 left", output);
        Assert.Contains("[damage] GolemBody(Clone) -52 from VegetaBody(Clone): health 948/1000, stunned 1 s", output);
        Assert.Contains("[teleport] VegetaBody(Clone) to (0, 11.", output);
        Assert.Contains("[anim] VegetaBody(Clone): Sledgehammer_Skill_1 (layer 0)", output);
        // Launch and slam deal 52 and 143, so the golem keeps 1000 - 52 - 143 = 805.
        Assert.Contains("[damage] GolemBody(Clone) -143 from VegetaBody(Clone): health 805/1000, stunned 1 s", output);
        Assert.Contains("GolemBody(Clone) level 1 health 805/1000", output);
    }

    [Fact]
    public void RisingSledgehammerWithoutTargetEndsAtNinetyPercent()
    {
        // Nothing is spawned, so the skill runs without a target.
        string output = VegetaTests.Play("loadout secondary 1", "press secondary", "wait 2");
        Assert.Matches(@"SledgehammerSkill at 0\.12 s", output);
        Assert.Matches(@"GenericCharacterMain at 1\.2\d s", output);
        Assert.DoesNotContain("[teleport]", output);
        Assert.DoesNotContain("Sledgehammer_Skill_1", output);
    }

    [Fact]
    public void KiChargeRaisesKiWhileHeld()
    {
        string output = VegetaTests.Play("ki 100", "press utility", "wait 1", "show body", "release utility", "wait 0.5", "show body");
        Assert.Contains("[sound] vgt_charge_voices on VegetaBody(Clone)", output);
        // Holding for 1 s takes Ki from 100 to 200, while the half second after release adds only
        // 1.7.
        Assert.Contains("state VegetaKichargeSkill Ki 200/500", output);
        Assert.Contains("state GenericCharacterMain Ki 201.7/500", output);
    }
}
