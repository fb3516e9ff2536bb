/*
 * Checks the list view on a small tree: the starting folder's rows sorted by size, then going into
 * a folder and back up with the toolbar.
 */
using System.IO;
using System.Windows.Forms;
using DirMap;
using Xunit;

public class NavigationTests
{
    [Fact]
    public void StartListsTheStartingFolderLargestFirst()
    {
        using (TestApp app = new TestApp())
        {
            app.File("docs/a.txt", 2000);
            app.File("docs/deep/b.txt", 1000);
            app.File("big.exe", 2500);
            app.File("small.dat", 100);
            app.Start();

            Assert.Equal(TestApp.Win(app.Tree), app.Nav.tbCurrentDir.Text);
            // Rows read name, size text and icon index: docs holds 3000 bytes, shown as 2.9 KB,
            // big.exe 2500 as 2.4 KB, and 100 bytes stays in plain bytes; folders use icon 0 and
            // files icon 2.
            Assert.Equal(new[] { "docs\\ 2.9 KB 0", "big.exe 2.4 KB 2", "small.dat 100 2" }, app.Rows());
        }
    }

    [Fact]
    public void SelectingAFolderOpensItAndUpGoesBack()
    {
        using (TestApp app = new TestApp())
        {
            app.File("docs/a.txt", 2000);
            app.File("small.dat", 100);
            app.Start();

            app.Select("docs\\");
            Assert.Equal(TestApp.Win(app.Tree) + "docs\\", app.Nav.tbCurrentDir.Text);
            Assert.Equal(new[] { "a.txt 2.0 KB 2" }, app.Rows());
            // File info stays off until a file row is selected.
            Assert.False(app.Button(3).Enabled);

            app.Select("a.txt");
            Assert.True(app.Button(3).Enabled);

            app.Click(2);
            Assert.Equal(TestApp.Win(app.Tree), app.Nav.tbCurrentDir.Text);
            // Back at the top, docs holds only 2000 bytes, shown as 2.0 KB.
            Assert.Equal(new[] { "docs\\ 2.0 KB 0", "small.dat 100 2" }, app.Rows());
            Assert.True(app.Button(2).Enabled);
        }
    }
}
