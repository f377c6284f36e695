/*
 * Ultimate-skill tests built on VegetaTests.Play. Cast runs the caller's setup commands, waits,
 * appends the command sequence VegetaBeamTests.Ultimate builds from a form count and power level,
 * then runs the remaining commands. TimeOf reads timestamps from log lines. The tests use it to
 * assert the gap between a skill's state entry and its effects within narrow windows. Each test
 * also checks Ki cost, damage to each target, sounds and the state the body ends in.
 */
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class VegetaUltimateTests
{
    /// <summary>
    /// The form count and power level go unchanged to VegetaBeamTests.Ultimate; the 0.1 s wait
    /// separates the setup commands from the cast.
    /// </summary>
    static string Cast(int forms, string powerLevel, string[] before, params string[] after) =>
        VegetaTests.Play(before.Concat(new[] { "wait 0.1" }).Concat(VegetaBeamTests.Ultimate(forms, powerLevel)).Concat(after).ToArray());

    /// <summary>The time printed on the first line that starts with the text.</summary>
    public static float TimeOf(string output, string lineStart) =>
        float.Parse(Regex.Match(output, Regex.Escape(lineStart) + @"[^\n]*?([\d.]+) s\)?\n").Groups[1].Value, CultureInfo.InvariantCulture);

    [Fact]
    public void BigBangAttackFiresOneExplodingProjectile()
    {
        string output = Cast(1, "13000", new[] { "spawn GolemBody 0 0 20", "spawn LemurianBody 6 0 20" }, "wait 2.5");
        // Cost 60 leaving 440 shows a 500 Ki pool, which matches the "Ki 280/500" line in the next
        // test.
        Assert.Contains("[ki] Big Bang Attack costs 60: 440 left", output);
        float start = TimeOf(output, "[state] VegetaBody(Clone): BigBangAttackSkill");
        // The charge effect lands about 0.75 s after the state begins, the projectile about 1.26 s
        // and the return to GenericCharacterMain about 1.8 s.
        Assert.InRange(TimeOf(output, "[fx] BigBangAttackChargeFX at (0.45, 1.26, -0.05)") - start, 0.73f, 0.78f);
        Assert.Single(output.Split('\n'), l => l.StartsWith("[projectile]"));
        Assert.InRange(TimeOf(output, "[projectile] BigBangAttackProjectile from VegetaBody(Clone): damage 228.8, speed 100") - start, 1.24f, 1.29f);
        Assert.Contains("[explosion] BigBangAttackProjectile(Clone) radius 10", output);
        // Both enemies take the same 228.8: 1000 − 228.8 = 771.2 and 480 − 228.8 = 251.2.
        Assert.Contains("[damage] GolemBody(Clone) -228.8 from VegetaBody(Clone): health 771.2/1000", output);
        Assert.Contains("[damage] LemurianBody(Clone) -228.8 from VegetaBody(Clone): health 251.2/480", output);
        Assert.Contains("[fx] BigBangAttackExplosionFX", output);
        Assert.Contains("[sound] explosion_0 on BigBangAttackProjectile(Clone)", output);
        // The search starts after the skill's own log line, so the GenericCharacterMain entry from
        // before the cast is skipped; TimeOf returns the first match.
        Assert.InRange(TimeOf(output.Substring(output.IndexOf("BigBangAttackSkill at")), "[state] VegetaBody(Clone): GenericCharacterMain") - start, 1.78f, 1.83f);
    }

    [Fact]
    public void FinalExplosionDrainsKiThenHealthAndKills()
    {
        string output = Cast(3, "70000", new[] { "spawn GolemBody 0 0 20" }, "wait 10", "show body", "wait 4", "show body");
        Assert.Contains("[ki] Final Explosion costs 200: 300 left", output);
        Assert.Contains("[buff] VegetaBody(Clone): Cloak for 10 s", output);
        Assert.Contains("[sound] vgt_finalexplosion_speech on VegetaBody(Clone)", output);
        // The explosion comes about 10 s after the state starts, which matches the 10 s Cloak
        // buff.
        Assert.InRange(TimeOf(output, "[fx] FinalExplosionExplodeFX at (0, 0.33, 0)") - TimeOf(output, "[state] VegetaBody(Clone): FinalExplosionSkill"), 9.98f, 10.03f);
        // Ki drops below the 300 left after the cost, showing the skill keeps draining Ki during
        // the charge.
        Assert.Contains("state FinalExplosionSkill Ki 280/500", output);
        Assert.Contains("[damage] GolemBody(Clone) -35.8 from VegetaBody(Clone): health 964.3/1000", output);
        // 160 − 20 = 140 self-damage with no attacker, followed by death.
        Assert.Contains("[damage] VegetaBody(Clone) -20 from nobody: health 140/160", output);
        Assert.Contains("[death] VegetaBody(Clone)", output);
        Assert.Contains("[sound] vgt_death_voices on VegetaBody(Clone)", output);
        Assert.Contains("state GenericCharacterDeath Ki 0/500", output);
    }

    [Fact]
    public void FullPowerFinalExplosionNeverKills()
    {
        string output = Cast(6, "1000000", new[] { "spawn GolemBody 0 0 20" }, "wait 11", "show body");
        Assert.Contains("[ki] Full Power Final Explosion costs 400: 100 left", output);
        Assert.Contains("[buff] VegetaBody(Clone): Cloak for 3 s", output);
        Assert.Contains("[fx] FullPowerFinalExplosionExplodeFX", output);
        Assert.Contains("[damage] GolemBody(Clone) -38.6 from VegetaBody(Clone)", output);
        Assert.Contains("[death] GolemBody(Clone)", output);
        // The body is left at exactly 1 health, so this variant never kills.
        Assert.Contains("[damage] VegetaBody(Clone) -0.3 from nobody: health 1/160", output);
        Assert.DoesNotContain("[death] VegetaBody(Clone)", output);
        // The body ends in the normal state rather than the death state, with Ki emptied.
        Assert.Contains("state GenericCharacterMain Ki 0/500", output);
    }

    [Fact]
    public void NiagraPummelStrikesEnemiesAndSparesAllies()
    {
        // The allied Lemurian stands between the body and the Golem, so it lies in the pummel's
        // path.
        string output = Cast(5, "500000", new[] { "spawn GolemBody 0 0 15", "spawn LemurianBody 0 0 6 ally" }, "wait 0.8", "show body", "wait 5", "show body LemurianBody(Clone)");
        Assert.Contains("[ki] Niagra Pummel costs 300: 200 left", output);
        Assert.Contains("[sound] vgt_niagrapummel_start_voices on VegetaBody(Clone)", output);
        // Armor reads 242 during the pummel, against 22 in Super Saiyan, while damage stays at
        // 14.3.
        Assert.Contains("armor 242 damage 14.3", output);
        Assert.Contains("[sound] vgt_niagrapummel_attack_voice on VegetaBody(Clone)", output);
        Assert.Contains("[damage] GolemBody(Clone) -31.7 from VegetaBody(Clone): health 968.3/1000", output);
        // The heavier hit is searched only in the log after NiagraPummel_Skill_1 appears.
        Assert.Contains("[damage] GolemBody(Clone) -95.2 from VegetaBody(Clone)", output.Substring(output.IndexOf("NiagraPummel_Skill_1")));
        Assert.DoesNotContain("[damage] LemurianBody(Clone)", output);
        // The ally stays at full health after the whole pummel.
        Assert.Contains("LemurianBody(Clone) level 1 health 480/480", output);
    }
}
