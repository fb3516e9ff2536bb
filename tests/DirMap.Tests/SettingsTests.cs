/*
 * Checks that settings survive into a new Settings object and that absent or unknown stored values
 * fall back to defaults; each TestApp points the registry at a file of its own, so every test
 * starts empty.
 */
using System.IO;
using DirMap;
using Xunit;

public class SettingsTests
{
    [Fact]
    public void SettingsAreKeptAcrossANewSettingsObject()
    {
        using (TestApp app = new TestApp())
        {
            Settings settings = new Settings("DirMap");
            settings.DefaultLocation("\\data");
            settings.ShowFilesInROM(true);
            settings.ColorFolder(3);
            settings.Unit("Bytes");

            Settings again = new Settings("DirMap");
            // A trailing backslash is added to the stored folder.
            Assert.Equal("\\data\\", again.DefaultLocation());
            Assert.True(again.ShowFilesInROM());
            Assert.Equal(3, again.ColorFolder());
            Assert.Equal("Bytes", again.Unit());
        }
    }

    [Fact]
    public void MissingOrUnknownValuesGiveTheDefaults()
    {
        using (TestApp app = new TestApp())
        {
            Settings settings = new Settings("DirMap");
            Assert.Equal("\\My Documents\\", settings.DefaultLocation());
            Assert.False(settings.ShowFilesInCards());
            Assert.Equal("Medium", settings.Font());
            Assert.Equal(8, settings.ColorFolder());

            settings.ColorFolder(42);
            settings.Font("Huge");
            // Raw entries are appended to the registry file behind the Settings object, giving
            // values that no setter call here writes.
            File.AppendAllText(app.RegistryFile, "Cushion=sz:yes\nUnit=sz:Pages\n");
            // Neither colour 42 nor the font Huge is kept; both read back as their defaults, as do
            // yes for the cushion and Pages for the unit.
            Assert.Equal(8, settings.ColorFolder());
            Assert.Equal("Medium", settings.Font());
            Assert.False(settings.Cushion());
            Assert.Equal("Auto", settings.Unit());
        }
    }
}
