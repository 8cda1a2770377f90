/*
 * Pins down Lang's language detection, the range of Set and its Changed event, the culture T
 * formats with, and the region labels LauncherConfig builds from Lang texts. Every test that
 * changes the language sets it back to index 0, because Lang is static and shared.
 */
using System.Globalization;

namespace LorneTor.Tests;

public class LangTests
{
    [Fact]
    public void Detect_ignores_case_and_falls_back_to_English()
    {
        // Detection ignores case: PT-br and zh-tw give indexes 1 and 11, while an unknown or empty
        // tag gives 0.
        Assert.Equal(1, Lang.Detect("PT-br"));
        Assert.Equal(11, Lang.Detect("zh-tw"));
        Assert.Equal(0, Lang.Detect("xx"));
        Assert.Equal(0, Lang.Detect(""));
    }

    [Fact]
    public void Set_clamps_out_of_range_to_English_and_raises_Changed()
    {
        int raised = 0;
        Action count = () => raised++;
        Lang.Changed += count;
        try
        {
            Lang.Set(12);
            Assert.True(Lang.Rtl);
            Lang.Set(Lang.All.Length);
            Assert.Equal(0, Lang.Index);
            Lang.Set(-1);
            Assert.Equal("en", Lang.Code);
            // Changed fires once per Set call even when the index is clamped, so the three calls
            // count 3.
            Assert.Equal(3, raised);
        }
        finally { Lang.Changed -= count; Lang.Set(0); }
    }

    [Fact]
    public void T_formats_with_the_invariant_culture_and_returns_an_unknown_key()
    {
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            Lang.Set(Lang.Detect("de"));
            // Under de-DE the current culture would write 1,5; the expected 1.5 shows that T
            // formats with the invariant culture.
            Assert.Equal("Aktualisierung fehlgeschlagen: 1.5", Lang.T("g_failed", 1.5));
            Assert.Equal("no_such_key", Lang.T("no_such_key"));
        }
        finally { CultureInfo.CurrentCulture = culture; Lang.Set(0); }
    }

    [Fact]
    public void Region_labels_follow_the_saved_region_the_auto_region_and_the_host()
    {
        Lang.Set(0);
        Assert.Equal("Europe", LauncherConfig.RegionLabel("eu", "Europe"));
        Assert.Equal("eu", LauncherConfig.RegionLabel("eu"));

        var cfg = new LauncherConfig { Region = "us" };
        Assert.Equal(Lang.T("c_region_north_america"), cfg.RegionDisplay);
        cfg.Region = "auto";
        // With Region set to auto and no AutoRegion known yet, the label is the server's
        // DisplayName.
        Assert.Equal(cfg.DisplayName, cfg.RegionDisplay);
        cfg.AutoRegion = "sa";
        Assert.Equal(Lang.T("c_region_south_america") + " (" + Lang.T("c_region_auto") + ")",
            cfg.RegionDisplay);

        cfg.Server = "http://localhost:5080";
        cfg.Region = "us";
        // A localhost server shows the test label whatever region is saved.
        Assert.Equal(Lang.T("c_region_test"), cfg.RegionDisplay);
    }
}
