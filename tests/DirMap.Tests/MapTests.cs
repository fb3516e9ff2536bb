/*
 * Drives the map view on a five-entry tree of 10000 bytes and checks the result pixel by pixel:
 * tiles must cover the panel without overlap, in areas proportional to size and coloured by kind;
 * taps must select tiles and work the two on-map icons; and the cushion rendering must write its
 * tiles into the 24-bit buffer at the same places.
 */
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using DirMap;
using GalleBex;
using Xunit;

public class MapTests
{
    /// <summary>
    /// The cushion setting is written before Start so the form reads it when it starts, then button
    /// 1 switches to the map.
    /// </summary>
    static TestApp StartOnMap(bool cushion)
    {
        TestApp app = new TestApp();
        app.File("docs/a.txt", 5000);
        app.File("song.mp3", 3000);
        app.File("tool.exe", 1500);
        app.File("note.txt", 400);
        app.File("misc.dat", 100);
        new Settings("DirMap").Cushion(cushion);
        app.Start();
        app.Click(1);
        return app;
    }

    [Fact]
    public void MapTilesFollowTheSizesAndCoverTheMap()
    {
        using (TestApp app = StartOnMap(false))
        {
            Assert.True(app.Nav.pMap.Visible);
            Assert.False(app.Nav.pList.Visible);
            Bitmap bm = app.Form.bm;
            // The drawable area is one pixel short of the client size on each axis, and each tile
            // plus its one-pixel black border on the left and top must fit inside it.
            int width = app.Nav.pMap.ClientSize.Width - 1, height = app.Nav.pMap.ClientSize.Height - 1;
            long total = 0, covered = 0;
            foreach (item itm in app.Items)
                total += itm._size;
            foreach (item itm in app.Items)
            {
                Assert.True(itm._rectangle_displayed);
                Rectangle cell = new Rectangle(itm._X - 1, itm._Y - 1, itm._L + 1, itm._H + 1);
                Assert.True(new Rectangle(0, 0, width, height).Contains(cell));
                foreach (item other in app.Items)
                    Assert.True(other == itm || !cell.IntersectsWith(new Rectangle(other._X - 1, other._Y - 1, other._L + 1, other._H + 1)));
                long area = (long)cell.Width * cell.Height;
                covered += area;
                // A tile's share is its size over the 10000-byte total, so docs at 5000 should get
                // half the area; the slack of twice the cell's width plus height absorbs rounding
                // to whole pixels.
                Assert.InRange(area, (double)itm._size * width * height / total - 2 * (cell.Width + cell.Height),
                    (double)itm._size * width * height / total + 2 * (cell.Width + cell.Height));
                // Drawn in the colour of its kind, on black gaps.
                Assert.Equal(AvailableColors.m_lColor[Expected(itm)].ToArgb(), bm.GetPixel(itm._X + itm._L / 2, itm._Y + itm._H / 2).ToArgb());
                Assert.Equal(Color.Black.ToArgb(), bm.GetPixel(itm._X - 1, itm._Y - 1).ToArgb());
            }
            // Bordered tiles that never overlap and add up to the whole area cover it with no
            // hole.
            Assert.Equal((long)width * height, covered);

            app.Click(0);
            Assert.True(app.Nav.pList.Visible);
            Assert.False(app.Nav.pMap.Visible);
        }
    }

    /// <summary>
    /// Folders have an empty extension; the colour index comes from the same settings the program
    /// reads.
    /// </summary>
    static int Expected(item itm)
    {
        Settings settings = new Settings("DirMap");
        switch (itm._extension)
        {
            case "": return settings.ColorFolder();
            case ".mp3": return settings.ColorMultimedia();
            case ".exe": return settings.ColorApplication();
            case ".txt": return settings.ColorOffice();
            default: return settings.ColorOther();
        }
    }

    static item Tile(TestApp app, string name)
    {
        foreach (item itm in app.Items)
            if (itm._name == name)
                return itm;
        return null;
    }

    static void Tap(TestApp app, int x, int y)
    {
        // The handler is called directly with the point, then Refresh and DoEvents let the repaint
        // finish before the caller checks state.
        app.Form.pMap_MouseDown(app.Nav.pMap, new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
        app.Nav.pMap.Refresh();
        Application.DoEvents();
    }

    [Fact]
    public void TapSelectsATileAndTheGoInIconOpensTheFolder()
    {
        using (TestApp app = StartOnMap(false))
        {
            item song = Tile(app, "song.mp3");
            Tap(app, song._X + song._L / 2, song._Y + song._H / 2);
            // The selection is stored as the tile's index in al, and a file tile enables the file
            // info button.
            Assert.Equal(app.Items.IndexOf(song), (int)app.Get("al_selected_item"));
            Assert.True(app.Button(3).Enabled);

            // The menu icon's place is read from the form's fields; a tap just inside it drops the
            // selection back to -1.
            Tap(app, (int)app.Get("menuX") + 2, (int)app.Get("menuY") + 2);
            Assert.Equal(-1, (int)app.Get("al_selected_item"));
            Assert.False(app.Button(3).Enabled);

            item docs = Tile(app, "docs\\");
            Tap(app, docs._X + docs._L / 2, docs._Y + docs._H / 2);
            // A folder tile does not enable file info; its go-in icon opens the folder instead,
            // leaving only a.txt on the map.
            Assert.False(app.Button(3).Enabled);
            Tap(app, (int)app.Get("GoInX") + 1, (int)app.Get("GoInY") + 1);
            Assert.Equal(TestApp.Win(app.Tree) + "docs\\", app.Nav.tbCurrentDir.Text);
            Assert.Single(app.Items);
        }
    }

    [Fact]
    public void CushionWritesItsTilesWhereThePlainMapHasThem()
    {
        using (TestApp app = StartOnMap(true))
        {
            OpenNETCF.Drawing.BitmapEx bmEx = app.Form.bmEx;
            // The buffer stays pinned until UnlockBits in the finally block, which frees the pin
            // even when an assertion fails.
            OpenNETCF.Drawing.BitmapData bd = bmEx.LockBits(app.Form.Rectangle_bmEx, 0, OpenNETCF.Drawing.PixelFormat.Format24bppRgb);
            try
            {
                foreach (item itm in app.Items)
                {
                    Assert.True(itm._rectangle_displayed);
                    for (int y = itm._Y; y < itm._Y + itm._H; y++)
                        for (int x = itm._X; x < itm._X + itm._L; x++)
                            Assert.True(Pixel(bd, x, y).R >= 40);
                    Assert.Equal(Color.Black.ToArgb(), Pixel(bd, itm._X - 1, itm._Y - 1).ToArgb());
                }
                // The far corner of the first tile, at the top left, has the tile's own colour.
                item first = (item)app.Items[0];
                Color folder = AvailableColors.m_lColor[new Settings("DirMap").ColorFolder()];
                // The expected colour keeps the folder palette entry's red and green and sets blue
                // to 40.
                Assert.Equal(Color.FromArgb(folder.R, folder.G, 40).ToArgb(), Pixel(bd, first._X, first._Y).ToArgb());
            }
            finally
            {
                bmEx.UnlockBits(bd);
            }
        }
    }

    /// <summary>A pixel of the bottom-up 24-bit buffer, counted from the top of the picture.</summary>
    static Color Pixel(OpenNETCF.Drawing.BitmapData bd, int x, int y)
    {
        // Rows are stored bottom-up, so y counts back from the last row; with Height 100 and
        // Stride 300, pixel (2, 0) starts at 99 * 300 + 6 = 29706.
        int pos = (bd.Height - 1 - y) * bd.Stride + x * 3;
        // Each pixel is stored blue, green, red, so red is two bytes past pos.
        return Color.FromArgb(System.Runtime.InteropServices.Marshal.ReadByte(bd.Scan0, pos + 2),
            System.Runtime.InteropServices.Marshal.ReadByte(bd.Scan0, pos + 1),
            System.Runtime.InteropServices.Marshal.ReadByte(bd.Scan0, pos));
    }
}
