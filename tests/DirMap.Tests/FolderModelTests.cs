/*
 * Checks that the folder model, given a starting path whose tail does not exist, settles on the
 * deepest existing folder, sizes its whole subtree, and links that folder down to its children and
 * up through its parents to the root.
 */
using System.Collections;
using System.IO;
using DirMap;
using Xunit;

public class FolderModelTests
{
    [Fact]
    public void InitialPathStopsAtTheDeepestExistingFolderAndSizesItsTree()
    {
        using (TestApp app = new TestApp())
        {
            app.File("docs/a.txt", 2000);
            app.File("docs/deep/b.txt", 1000);
            app.File("c.txt", 300);
            Repertoires rep = new Repertoires();

            // The two missing levels are dropped, so tree is the test's own folder.
            int tree = rep.SetInitialPath(TestApp.Win(app.Tree) + "missing\\more\\");
            Assert.Equal(TestApp.Win(app.Tree), rep.ComputeFullPath(tree));

            ArrayList subdirs = rep.SubDirs(tree);
            Assert.Single(subdirs);
            int docs = (int)subdirs[0];
            Assert.Equal(TestApp.Win(app.Tree) + "docs\\", rep.ComputeFullPath(docs));
            // 3300 is 2000 + 1000 + 300, every file below tree; docs alone holds 2000 + 1000.
            Assert.Equal(3300, rep.DirSize(tree, false));
            Assert.Equal(3000, rep.DirSize(docs, false));
            Assert.Equal(tree, rep.GoUp(docs));

            // Each folder of the initial path stands once among its parent's folders.
            int parent = rep.GoUp(tree);
            Assert.Equal(new ArrayList { tree }, rep.SubDirs(parent));
            Assert.Equal(subdirs, rep.SubDirs(tree));
            Assert.True(rep.IsRoot(rep.GoUp(rep.GoUp(rep.GoUp(tree)))));
        }
    }
}
