/*
 * Checks the options screen: that it shows the stored settings, that each control writes its
 * setting at once and raises only its own change flag, and that closing it applies unit, font, ROM
 * visibility and the default folder to the rest of the program.
 */
using System;
using System.Windows.Forms;
using DirMap;
using GalleBex;
using Xunit;

public class OptionsTests
{
    static object Control(TestApp app, string name)
    {
        return TestApp.Get(app.Get("panelOptions"), name);
    }

    static int Screen(TestApp app)
    {
        // The panel stack reports 2 while options are open and 1 for the navigation panel, as the
        // asserts below expect.
        return ((MyPanelStack)app.Get("panelStack")).GetAffichageCourant();
    }

    [Fact]
    public void OptionsShowTheSettingsAndEachChangeSetsOnlyItsOwnFlag()
    {
        using (TestApp app = new TestApp())
        {
            Settings settings = new Settings("DirMap");
            settings.Unit("KBytes");
            settings.Cushion(true);
            settings.ColorFolder(3);
            app.Start();
            app.Click(4);
            pOptions options = (pOptions)app.Get("panelOptions");
            Assert.Equal(2, Screen(app));
            Assert.True(options.Visible);
            Assert.Equal(TestApp.Win(app.Tree), ((TextBox)Control(app, "tbDefaultLocation")).Text);
            Assert.Equal("KBytes", ((ComboBox)Control(app, "cbUnit")).Text);
            Assert.True(((CheckBox)Control(app, "cbCushion")).Checked);
            Assert.Equal(3, options.bColorFolder.Value);
            // Just after opening, no recompute, list, map or selection change is pending.
            Assert.Equal(new[] { false, false, false, false }, Flags(options));
            Assert.Equal("DirMap 1.6", ((Label)Control(app, "lbVersion")).Text);

            // Flags are given in the order recompute, list view, map view, selection; both the
            // cushion switch and the image colour count as map changes.
            Change(options, () => TestApp.Tap((CheckBox)Control(app, "cbROM")), true, false, false, false);
            Assert.True(settings.ShowFilesInROM());
            Change(options, () => ((ComboBox)Control(app, "cbFont")).SelectedItem = "Large", false, true, false, false);
            Assert.Equal("Large", settings.Font());
            Change(options, () => TestApp.Tap((CheckBox)Control(app, "cbCushion")), false, false, true, false);
            Assert.False(settings.Cushion());
            Change(options, () => options.bColorImage.Value = 5, false, false, true, false);
            Assert.Equal(5, settings.ColorImage());
            Change(options, () => options.bColorSelected.Value = 9, false, false, false, true);
            Assert.Equal(9, settings.ColorSelected());
        }
    }

    static bool[] Flags(pOptions options)
    {
        return new[] { options.Recompute(), options.ListView(), options.MapView(), options.Selection() };
    }

    static void Change(pOptions options, Action change, params bool[] flags)
    {
        // The settings are read into the panel again before each change, and the flags are then
        // expected to hold that one change alone.
        options.ReadSettings("\\");
        change();
        Assert.Equal(flags, Flags(options));
    }

    [Fact]
    public void CloseAppliesUnitAndFontToTheList()
    {
        using (TestApp app = new TestApp())
        {
            app.File("big.dat", 3000);
            app.Start();
            app.Click(4);
            ((ComboBox)Control(app, "cbUnit")).SelectedItem = "Bytes";
            ((ComboBox)Control(app, "cbFont")).SelectedItem = "Large";
            app.Close();

            Assert.Equal(1, Screen(app));
            Assert.True(app.Nav.Visible);
            // With the unit set to bytes, the 3000-byte file shows as 3000 rather than in KB.
            Assert.Equal(new[] { "big.dat 3000 2" }, app.Rows());
            Assert.Same(app.Form.Font_1125F_Regular, app.List.Font);
        }
    }

    [Fact]
    public void RomFilesShowOnlyWithTheRomOption()
    {
        using (TestApp app = new TestApp())
        {
            app.File("ram.txt", 700);
            // RomFolder mounts a read-only tmpfs, so this test needs the rights to run mount.
            app.RomFolder("rom", 500);
            app.Start();
            // Without the ROM option the ROM folder counts 0 bytes and opens empty; with it, the
            // folder counts its 500-byte file.
            Assert.Equal(new[] { "ram.txt 700 2", "rom\\ 0 0" }, app.Rows());
            app.Select("rom\\");
            Assert.Empty(app.Rows());
            app.Click(2);

            app.Click(4);
            TestApp.Tap((CheckBox)Control(app, "cbROM"));
            app.Close();
            Assert.Equal(new[] { "ram.txt 700 2", "rom\\ 500 0" }, app.Rows());
            app.Select("rom\\");
            Assert.Equal(new[] { "rom.bin 500 2" }, app.Rows());
        }
    }

    [Fact]
    public void UseCurrentFolderIsTheNextStartingFolder()
    {
        using (TestApp app = new TestApp())
        {
            app.File("docs/a.txt", 10);
            app.Start();
            app.Select("docs\\");
            app.Click(4);
            ((Button)Control(app, "bCurrent")).PerformClick();
            Assert.Equal(TestApp.Win(app.Tree) + "docs\\", ((TextBox)Control(app, "tbDefaultLocation")).Text);
            app.Close();
            app.Form.Close();

            // A null folder leaves the stored default untouched, so the form starts in the folder
            // the options stored.
            app.Start(null);
            Assert.Equal(TestApp.Win(app.Tree) + "docs\\", app.Nav.tbCurrentDir.Text);
        }
    }
}
