/*
 * Fires Vegeta's beam skills through VegetaTests.Play and checks the Ki cost, stats while
 * charging, beam geometry, damage ticks and camera positions printed along the way. Tap and
 * Ultimate are public helpers that build script lines; Ultimate raises the power level, taps F
 * once per form and then taps V for that form's ultimate. Enemies are placed on or beside the path
 * the beam fires along, so each test can check who is hit and who is not.
 */
using System.Linq;
using Xunit;

public class VegetaBeamTests
{
    /// <summary>Taps the key n times, a frame apart.</summary>
    public static string[] Tap(string key, int n = 1) => Enumerable.Repeat(new[] { "press " + key, "wait 0.1", "release " + key }, n).SelectMany(x => x).ToArray();

    /// <summary>Transforms n forms up at the power level, then casts the form's ultimate.</summary>
    public static string[] Ultimate(int forms, string powerLevel) => new[] { "power " + powerLevel }.Concat(Tap("F", forms)).Concat(Tap("V")).ToArray();

    [Fact]
    public void GalickGunChargesThenFiresOnRelease()
    {
        string output = VegetaTests.Play("spawn GolemBody 0 0 20", "wait 0.1", "press special", "wait 1", "show body", "wait 1", "release special", "wait 2.5", "show body");
        // 500 Ki less the 40 cost leaves 460.
        Assert.Contains("[ki] Galick Gun costs 40: 460 left", output);
        // While charging, armor is 55 and speed 4.5, against 20 and 9 once the beam is over.
        Assert.Contains("armor 55 damage 13 speed 4.5", output);
        Assert.Contains("state GalickGunSkill Ki 430.5/500", output);
        Assert.Contains("[sound] vgt_galickgun_voices on VegetaBody(Clone)", output);
        Assert.Contains("[beam] GalickGunSkill fires after 2 s (charge 2): direction (0, 0, 1), range 115, radius 2.06, 403 damage per second for 2 s", output);
        Assert.Contains("[sound] vgt_galickgun_fire on VegetaBody(Clone)", output);
        // 403 damage per second lands in ticks of 40.3, a tenth of it; 20 ticks over the 2 s take
        // the golem from 1000 to 194, as 20 × 40.3 = 806.
        Assert.Contains("[damage] GolemBody(Clone) -40.3 from VegetaBody(Clone): health 959.7/1000", output);
        Assert.Contains("[damage] GolemBody(Clone) -40.3 from VegetaBody(Clone): health 194/1000", output);
        Assert.Contains("armor 20 damage 13 speed 9", output);
    }

    [Fact]
    public void BeamWaitsForTheMinimumChargeAndGrowsWithCharge()
    {
        string quick = VegetaTests.Play("press special", "wait 0.5", "release special", "wait 2");
        // Released at 0.5 s, the beam still waits until 1.52 s, the least charge it fires with.
        Assert.Contains("[beam] GalickGunSkill fires after 1.52 s (charge 1.52): direction (0, 0, 1), range 105.3, radius 1.9, 352.7 damage per second", quick);
        string longer = VegetaTests.Play("press special", "wait 3", "release special", "wait 2");
        // From 2 s to 3 s of charge, range grows from 115 to 135, radius from 2.06 to 2.39 and
        // damage from 403 to 507 per second.
        Assert.Contains("[beam] GalickGunSkill fires after 3 s (charge 3): direction (0, 0, 1), range 135, radius 2.39, 507 damage per second", longer);
    }

    [Fact]
    public void EnemyOutsideTheBeamIsUntouched()
    {
        string output = VegetaTests.Play("spawn LemurianBody 0 0 20", "spawn GolemBody 5 0 20", "wait 0.1", "press special", "wait 1.5", "release special", "wait 2.5");
        Assert.Contains("[damage] LemurianBody(Clone)", output);
        // The golem sits 5 units off the beam line, farther than the radius of about 1.9 that the
        // shortest charge gives.
        Assert.DoesNotContain("[damage] GolemBody(Clone)", output);
    }

    [Fact]
    public void GalaxyBreakerFiresUpwardsWithTheCameraPulledBack()
    {
        string output = VegetaTests.Play("spawn GolemBody 3 0 0", "spawn LemurianBody 0 0 20", "wait 0.1", "loadout special 1", "press special", "wait 1", "show body", "show camera",
            "wait 1.5", "release special", "wait 0.5", "show camera", "wait 2", "show camera");
        Assert.Contains("[ki] Galaxy Breaker costs 100: 400 left", output);
        Assert.Contains("armor 420 damage 13 speed 9", output);
        Assert.Contains("camera at (0, 0, -32.", output);
        // Galaxy Breaker fires straight up with radius 12.25, so the golem 3 units beside Vegeta
        // is hit and the lemurian 20 units ahead is not.
        Assert.Contains("[beam] GalaxyBreakerSkill fires after 2.5 s (charge 2.5): direction (0, 1, 0), range 100, radius 12.25, 988 damage per second for 1.8 s", output);
        Assert.Contains("[damage] GolemBody(Clone) -98.8 from VegetaBody(Clone)", output);
        Assert.DoesNotContain("[damage] LemurianBody(Clone)", output);
        // The camera sits near -32 while charging, at -45 while firing and at -12 once the skill
        // is over.
        Assert.Contains("camera at (0, 0, -45)", output);
        Assert.Contains("camera at (0, 0, -12)", output);
    }

    [Fact]
    public void FinalFlashFromAscendedSuperSaiyan()
    {
        string output = VegetaTests.Play(new[] { "spawn GolemBody 0 0 30", "wait 0.1" }.Concat(Ultimate(2, "40000")).Concat(new[] { "wait 6" }).ToArray());
        Assert.Contains("[ki] Final Flash costs 120: 380 left", output);
        Assert.Contains("[buff] VegetaBody(Clone): Cloak for 5.75 s", output);
        Assert.Contains("[sound] vgt_final_flash_voices_start on VegetaBody(Clone)", output);
        Assert.Contains("[sound] vgt_final_flash_voices on VegetaBody(Clone)", output);
        // Charge 0 on the ultimates shows that they fire after a fixed delay rather than a held
        // charge.
        Assert.Contains("[beam] FinalFlashSkill fires after 2.77 s (charge 0): direction (0, 0, 1), range 200, radius 2.33, 429 damage per second for 3 s", output);
        Assert.Contains("[damage] GolemBody(Clone) -42.9 from VegetaBody(Clone): health 957.1/1000", output);
    }

    [Fact]
    public void ProminenceFlashFromSuperSaiyanGod()
    {
        string output = VegetaTests.Play(new[] { "spawn GolemBody 0 0 30", "wait 0.1" }.Concat(Ultimate(4, "250000")).Concat(new[] { "wait 4" }).ToArray());
        Assert.Contains("[ki] Prominence Flash costs 200: 300 left", output);
        Assert.Contains("[sound] vgt_prominenceflash_charge_voice on VegetaBody(Clone)", output);
        // Prominence Flash uses its own charge voice, not the Final Flash start voice.
        Assert.DoesNotContain("vgt_final_flash_voices_start", output);
        Assert.Contains("[buff] VegetaBody(Clone): Cloak for 3.25 s", output);
        Assert.Contains("[beam] ProminenceFlashSkill fires after 1.27 s (charge 0): direction (0, 0, 1), range 200, radius 2.1, 572 damage per second for 2 s", output);
        Assert.Contains("[sound] vgt_prominenceflash_fire_voice on VegetaBody(Clone)", output);
        Assert.Contains("[damage] GolemBody(Clone) -57.2 from VegetaBody(Clone)", output);
    }

    [Fact]
    public void FinalShineAttackFromSuperSaiyan4()
    {
        string output = VegetaTests.Play(new[] { "spawn GolemBody 0 0 30", "wait 0.1", "choose Super Saiyan 4" }.Concat(Ultimate(7, "2500000")).Concat(new[] { "wait 1", "show body", "wait 3" }).ToArray());
        Assert.Contains("[ki] Final Shine Attack costs 80: 420 left", output);
        Assert.Contains("[sound] vgt_finalshineattack_charge_voice on VegetaBody(Clone)", output);
        Assert.Contains("armor 71.5 damage 14.3 speed 4.5", output);
        Assert.Contains("[beam] FinalShineAttackSkill fires after 1.52 s (charge 0): direction (0, 0, 1), range 100, radius 1.4, 514.8 damage per second for 2 s", output);
        Assert.Contains("[sound] vgt_finalshineattack_fire_voice on VegetaBody(Clone)", output);
        // 514.8 per second in tenth-second ticks gives 51.48, printed rounded as 51.5.
        Assert.Contains("[damage] GolemBody(Clone) -51.5 from VegetaBody(Clone)", output);
    }

    [Fact]
    public void DuoFinalKamehamehaChargeEffectsFollowTheHands()
    {
        string output = VegetaTests.Play(new[] { "spawn VegetaBody 4 0 0 partner", "wait 0.1" }.Concat(Tap("T")).Concat(new[] { "wait 1.9", "show fx", "partner request", "wait 2.2", "show fx", "wait 4", "show fx" }).ToArray());
        Assert.Contains("[duo] VegetaBody(Clone) requests DuoFinalKamehamehaSkill", output);
        Assert.Equal(2, output.Split("[sound] vgt_request_voices on VegetaBody(Clone)").Length - 1);
        Assert.Equal(2, output.Split("DuoFinalKamehamehaSkill_Vegeta at").Length - 1);
        // The partner stands at x = 4, so its hands at -0.35 and 0.35 shifted by 4 put its effects
        // at 3.65 and 4.35, after the two at this body's hands.
        Assert.Contains("hands at (-0.35, 1.2, 0.3) and (0.35, 1.2, 0.3)\n  FinalFlashChargeFX(Clone) at (-0.35, 1.2, 0.3)\n  FinalFlashChargeFX(Clone) at (0.35, 1.2, 0.3)\n  FinalFlashChargeFX(Clone) at (3.65, 1.2, 0.3)\n  FinalFlashChargeFX(Clone) at (4.35, 1.2, 0.3)\n", output);
        // After 4 more seconds the last fx listing shows the hands with no effects left.
        Assert.EndsWith("hands at (-0.35, 1.2, 0.3) and (0.35, 1.2, 0.3)\n", output);
        // Before the partner answers, the listing must show no charge effects.
        Assert.DoesNotContain("hands at (-0.35, 1.2, 0.3) and (0.35, 1.2, 0.3)\n  Final", output.Substring(0, output.IndexOf("partner request")));
    }
}
