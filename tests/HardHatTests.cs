/*
 * Loads a skin plugin, runs init and checks the printed skin lists, display-name tokens and
 * failure paths. Each test passes a script to Host.Play, which runs it in a newly started game
 * process and returns the printed text that the asserts search.
 */
using Xunit;

public class HardHatTests
{
    /// <summary>
    /// Names R2API ahead of the plugin; the last test loads the plugin alone to see it refused.
    /// </summary>
    const string Load = "load R2API TeamFortress2_Engineer_Engineer_Skin";

    [Fact]
    public void SkinsAreAppendedWithMaterialMeshAndMinion()
    {
        // Both new skins print as skin 2, after the two skins each body already has, which the
        // catalog lists lines name.
        string output = Host.Play(Load, "init", "show skins EngiTurretBody", "show skins EngiBody");
        Assert.Contains("skin 2 TF2SentrySkin token ALRIVIA_SKIN_TF2SENTRYSKIN_NAME icon Assets\\SkinMods\\TeamFortress2_Engineer_Engineer_Skin\\Icons\\TF2SentrySkinIcon.png", output);
        Assert.Contains("  material Assets/engitf2/matSentry.mat shader Hopoo Games/Deferred/Standard on renderer 0", output);
        Assert.Contains("  mesh Assets/engitf2/EngiTurretMesh.mesh on renderer 0", output);
        Assert.Contains("catalog lists: skinEngiTurretDefault, skinEngiTurretAlt, TF2SentrySkin", output);
        Assert.Contains("skin 2 TF2EngiSkin token ALRIVIA_SKIN_TF2ENGISKIN_NAME", output);
        Assert.Contains("  material Assets/engitf2/matEngi.mat shader Hopoo Games/Deferred/Standard on renderer 4", output);
        Assert.Contains("  mesh Assets/engitf2/EngiMesh.mesh on renderer 4", output);
        // The engineer skin carries a minion entry that dresses the turret body in the sentry
        // skin.
        Assert.Contains("  minion EngiTurretBody wears TF2SentrySkin", output);
        Assert.Contains("catalog lists: skinEngiDefault, skinEngiAlt, TF2EngiSkin", output);
    }

    [Fact]
    public void TokensReadHardHatInDefaultAndEnglish()
    {
        string output = Host.Play(Load, "init", "show token ALRIVIA_SKIN_TF2SENTRYSKIN_NAME", "show token ALRIVIA_SKIN_TF2SENTRYSKIN_NAME en",
            "show token ALRIVIA_SKIN_TF2ENGISKIN_NAME", "show token ALRIVIA_SKIN_TF2ENGISKIN_NAME en");
        Assert.Contains("ALRIVIA_SKIN_TF2SENTRYSKIN_NAME (default): Hard Hat", output);
        Assert.Contains("ALRIVIA_SKIN_TF2SENTRYSKIN_NAME (en): Hard Hat", output);
        Assert.Contains("ALRIVIA_SKIN_TF2ENGISKIN_NAME (default): Hard Hat", output);
        Assert.Contains("ALRIVIA_SKIN_TF2ENGISKIN_NAME (en): Hard Hat", output);
    }

    [Fact]
    public void WithoutTurretBodyBothSkinsFailAndTheGameGoesOn()
    {
        // Removing the turret body before init makes both skins fail with warnings and an
        // InvalidOperationException in the output, yet the script still goes on to show skins.
        string output = Host.Play(Load, "without EngiTurretBody", "init", "show skins EngiBody");
        Assert.Contains("[Warning] Failed to add \"TF2SentrySkin\" skin to \"EngiTurretBody\"", output);
        Assert.Contains("[Warning] Failed to add \"TF2EngiSkin\" skin to \"EngiBody\"", output);
        Assert.Contains("InvalidOperationException", output);
        // The \n right after skinEngiAlt checks that nothing was appended to the list.
        Assert.Contains("catalog lists: skinEngiDefault, skinEngiAlt\n", output);
    }

    [Fact]
    public void PluginIsRefusedWithoutR2API()
    {
        string output = Host.Play("load TeamFortress2_Engineer_Engineer_Skin");
        Assert.Contains("[Error] Could not load [TeamFortress2_Engineer_Engineer_Skin 1.0.1] because it has missing dependencies: com.bepis.r2api", output);
        // No loading line may appear once the dependency check rejects the plugin.
        Assert.DoesNotContain("Loading [TeamFortress2_Engineer_Engineer_Skin", output);
    }
}
