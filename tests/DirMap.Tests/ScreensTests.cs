/*
 * Checks two secondary screens: the colour palettes on the options panel, which open one at a time
 * and pick a colour only when a press and its release land on the same cell, and the file info
 * panel, which shows a file's name, registered type, folder, size, date and attributes.
 */
using System;
using System.IO;
using System.Windows.Forms;
using DirMap;
using GalleBex;
using Xunit;

public class ScreensTests
{
    /// <summary>
    /// A single left-button press or release at the given point, for calling the controls' mouse
    /// handlers directly.
    /// </summary>
    static MouseEventArgs At(int x, int y)
    {
        return new MouseEventArgs(MouseButtons.Left, 1, x, y, 0);
    }

    [Fact]
    public void PaletteCellPicksItsColourAndOnlyOnePaletteIsOpen()
    {
        using (TestApp app = new TestApp())
        {
            app.Start();
            app.Click(4);
            pOptions options = (pOptions)app.Get("panelOptions");
            int picked = -1;
            // picked stays -1 until the image colour raises ValueChanged.
            options.bColorImage.ValueChanged += delegate { picked = options.bColorImage.Value; };
            Control folderPalette = (Control)TestApp.Get(options.bColorFolder, "m_ColorPalette");
            Control imagePalette = (Control)TestApp.Get(options.bColorImage, "m_ColorPalette");

            TestApp.Call(options.bColorFolder, "OnMouseDown", At(1, 1));
            Assert.True(folderPalette.Visible);
            // Opening the image palette hides the folder palette.
            TestApp.Call(options.bColorImage, "OnMouseDown", At(1, 1));
            Assert.True(imagePalette.Visible);
            Assert.False(folderPalette.Visible);

            // Pressed on cell 9 (row 1, column 2), released in the gap beside it: nothing picked.
            TestApp.Call(imagePalette, "OnMouseDown", At(51, 59));
            TestApp.Call(imagePalette, "OnMouseUp", At(62, 59));
            Assert.Equal(-1, picked);
            Assert.True(imagePalette.Visible);

            TestApp.Call(imagePalette, "OnMouseDown", At(51, 59));
            TestApp.Call(imagePalette, "OnMouseUp", At(51, 59));
            // Pressing and releasing on the same cell picks it, stores it in the settings at once
            // and closes the palette.
            Assert.Equal(9, picked);
            Assert.Equal(9, new Settings("DirMap").ColorImage());
            Assert.False(imagePalette.Visible);

            TestApp.Call(options.bColorImage, "OnMouseDown", At(1, 1));
            ((TabControl)TestApp.Get(options, "tcOptions")).SelectedIndex = 3;
            Assert.False(imagePalette.Visible);
        }
    }

    [Fact]
    public void FileInfoShowsTheFileAndCloseGoesBack()
    {
        using (TestApp app = new TestApp())
        {
            string path = app.File("notes.txt", 1536);
            File.SetAttributes(path, FileAttributes.ReadOnly);
            // The type label follows the registry: the extension's default value names a class
            // whose default value is the display text.
            uint key = Registry.CreateKey(Registry.RootKey.ClassesRoot, ".txt");
            Registry.WriteString(key, "", "txtfile");
            Registry.CloseKey(key);
            key = Registry.CreateKey(Registry.RootKey.ClassesRoot, "txtfile");
            Registry.WriteString(key, "", "Text Document");
            Registry.CloseKey(key);
            app.Start();
            app.Select("notes.txt");
            app.Click(3);

            pFileInfo info = (pFileInfo)app.Get("panelFileInfo");
            Func<string, string> text = name => ((Label)TestApp.Get(info, name)).Text;
            Func<string, bool> box = name => ((CheckBox)TestApp.Get(info, name)).Checked;
            Assert.True(info.Visible);
            Assert.Equal("notes.txt", text("lblValFileName"));
            Assert.Equal("Text Document", text("lblValType"));
            // A long folder loses its end to fit the label.
            Assert.StartsWith(text("lblValPath"), app.Tree);
            // 1536 bytes is exactly 1.5 KB at 1024 bytes to the KB; the exact count follows in
            // brackets.
            Assert.Equal("1.5 KB (1536 bytes)", text("lblValSize"));
            // The date is expected in Convert.ToString's form of the last write time, so it
            // follows the current culture.
            Assert.Equal(Convert.ToString(File.GetLastWriteTime(path)), text("lblValModified"));
            Assert.Equal(new[] { true, false, false, false }, new[] { box("cbReadOnly"), box("cbROM"), box("cbHidden"), box("cbSystem") });

            app.Close();
            Assert.False(info.Visible);
            Assert.True(app.Nav.Visible);
            // Returning from file info leaves its button enabled.
            Assert.True(app.Button(3).Enabled);
        }
    }
}
