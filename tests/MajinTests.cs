/*
 * Scripts the Majin offer through VegetaTests.Play: a power level inside a window brings up a
 * popup, holding F for 3 seconds accepts it, and rising power then leads through suffering to a
 * breakout. The tests read the popups, sounds, animations, body stats and HUD lines printed along
 * the way, including that a new run starts the offer over.
 */
using System.Linq;
using Xunit;

public class MajinTests
{
    /// <summary>
    /// Shared opening: power 200000 lies in the offer window, and F is held 3.5 s, past the 3 s the
    /// popup asks for.
    /// </summary>
    static readonly string[] Accept = { "power 200000", "wait 0.1", "press F", "wait 3.5", "release F" };

    [Fact]
    public void MajinModeIsOfferedAcceptedSufferedAndBrokenOutOf()
    {
        string output = VegetaTests.Play(Accept.Concat(new[] { "wait 0.2", "show body", "show object VEGETA_SKIN_0_MAJIN_MARK", "wait 2", "show overlay", "wait 40",
            "power 1100000", "wait 40", "power 2100000", "wait 60", "show body" }).ToArray());
        Assert.Contains("[popup] An evil power tries to control you\n[popup] Hold F for 3 seconds to accept it", output);
        Assert.Contains("[sound] vgt_babidi_laugh on VegetaBody(Clone)", output);
        Assert.Contains("[anim] VegetaBody(Clone): Majin_Transform_0 (layer 0)", output);
        // Speed 14.04 in Majin mode is 1.3 times the 10.8 checked after breakout, while armor,
        // damage and attack speed stay the same.
        Assert.Contains("armor 32 damage 20.8 speed 14.04 attack speed 1.2", output);
        Assert.Contains("VEGETA_SKIN_0_MAJIN_MARK shown True", output);
        Assert.Contains("[fx] Aura_Majin_FX", output);
        // Two seconds after acceptance the overlay is mid-fade, so the pattern accepts alphas from
        // 0.1 to 0.29.
        Assert.Matches(@"overlay: Black_Background alpha 0\.[12]\d?, Babidi_Scare alpha 0\.[12]", output);
        Assert.Contains("[popup] Majin power gained...\n[popup] But at a price...", output);
        Assert.Contains("[sound] vgt_majin_pains on VegetaBody(Clone)\n[sound] stop #7\n[sound] vgt_babidi_commands on VegetaBody(Clone)", output);
        Assert.Contains("[anim] VegetaBody(Clone): Majin_Suffer_0 (layer 0)", output);
        Assert.Contains("[sound] vgt_majin_reject_0 on VegetaBody(Clone)", output);
        Assert.Contains("[sound] vgt_majin_reject_FINAL on VegetaBody(Clone)", output);
        Assert.Contains("[anim] VegetaBody(Clone): Majin_Breakout_0 (layer 0)", output);
        Assert.Contains("[popup] The evil vanishes, but the power remains...", output);
        // Suffering must stop once the breakout animation has played.
        Assert.DoesNotContain("Majin_Suffer_0", output.Substring(output.IndexOf("Majin_Breakout_0")));
        Assert.Contains("armor 32 damage 20.8 speed 10.8 attack speed 1.2", output);
    }

    [Fact]
    public void MajinHudElementShowsOnlyInMajinModeAndPulsesUntilBreakout()
    {
        string output = VegetaTests.Play(new[] { "show hud" }.Concat(Accept).Concat(new[] { "show hud", "wait 1", "show hud", "power 2100000", "wait 60", "show hud" }).ToArray());
        // Collects the HUD lines in order: before the offer, just after accepting, one second
        // later, and after breakout.
        string[] hud = output.Split('\n').Where(l => l.StartsWith("UI_Majin in BottomLeftCluster")).ToArray();
        Assert.Equal("UI_Majin in BottomLeftCluster: shown False, image RGBA(0, 0, 0, 1)", hud[0]);
        Assert.StartsWith("UI_Majin in BottomLeftCluster: shown True, image RGBA(0.", hud[1]);
        Assert.StartsWith("UI_Majin in BottomLeftCluster: shown True, image RGBA(0.", hud[2]);
        // The image colour differs between the two Majin readings, which is the pulse.
        Assert.NotEqual(hud[1], hud[2]);
        // After breakout the element stays shown but its image is back to black.
        Assert.Equal("UI_Majin in BottomLeftCluster: shown True, image RGBA(0, 0, 0, 1)", hud[3]);
    }

    [Fact]
    public void NoOfferOutsideThePowerWindowAndItFadesPastIt()
    {
        string below = VegetaTests.Play("power 100000", "wait 0.5");
        Assert.DoesNotContain("[popup]", below);
        // Raising power to 500000 after the offer ends it, so the later hold of F transforms
        // nothing.
        string passed = VegetaTests.Play("power 200000", "wait 0.1", "power 500000", "wait 0.1", "press F", "wait 3.5");
        Assert.Contains("[popup] The evil power fades away...", passed);
        Assert.DoesNotContain("Majin_Transform_0", passed);
    }

    [Fact]
    public void ReleasingBeforeThreeSecondsDoesNotAccept()
    {
        // Two 2.5 s holds with a release between them do not add up to the 3 s hold.
        string output = VegetaTests.Play("power 200000", "wait 0.1", "press F", "wait 2.5", "release F", "wait 0.1", "press F", "wait 2.5", "release F", "show hud");
        Assert.DoesNotContain("Majin_Transform_0", output);
        Assert.Contains("UI_Majin in BottomLeftCluster: shown False", output);
    }

    [Fact]
    public void EachRefusalVoiceOnlyOnceAndANewRunResetsAll()
    {
        string output = VegetaTests.Play(Accept.Concat(new[] { "power 1900000", "wait 120", "run", "survivor VegetaBody", "wait 0.1" }).Concat(Accept).ToArray());
        // Split gives one more piece than there are matches, so Length - 1 counts each voice line;
        // each refusal voice must appear once despite 120 s at power 1900000.
        foreach (string voice in new[] { "vgt_majin_reject_2", "vgt_majin_reject_1", "vgt_majin_reject_0" }) Assert.Equal(1, output.Split(voice).Length - 1);
        Assert.True(output.Split("vgt_majin_pains").Length - 1 >= 5);
        // The run and survivor commands reset the state, so the second Accept brings a second
        // offer and a second transformation.
        Assert.Equal(2, output.Split("[popup] An evil power tries to control you").Length - 1);
        Assert.Equal(2, output.Split("[anim] VegetaBody(Clone): Majin_Transform_0").Length - 1);
    }
}
