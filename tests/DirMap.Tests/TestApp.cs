using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using DirMap;

/// <summary>
/// A folder tree and a registry file of a test's own, and DirMap started on that tree as Main
/// starts it. The program names folders with backslashes, which MONO_IOMAP maps.
/// </summary>
sealed class TestApp : IDisposable
{
    const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

    public readonly string Tree;
    public readonly string RegistryFile;
    public Form1 Form;
    readonly string top;
    readonly System.Collections.Generic.List<string> mounts = new System.Collections.Generic.List<string>();

    public TestApp()
    {
        top = Path.Combine(Path.GetTempPath(), "dirmap-" + Guid.NewGuid().ToString("N"));
        Tree = Path.Combine(top, "tree");
        Directory.CreateDirectory(Tree);
        RegistryFile = Path.Combine(top, "registry");
        Environment.SetEnvironmentVariable("COREDLL_REGISTRY", RegistryFile);
    }

    /// <summary>A file of the given size under the tree, its folders made as needed.</summary>
    public string File(string relative, int size)
    {
        string path = Path.Combine(Tree, relative);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        System.IO.File.WriteAllBytes(path, new byte[size]);
        return path;
    }

    /// <summary>
    /// A folder on a read-only tmpfs, which is ROM to the coredll stand-in, holding one file.
    /// </summary>
    public string RomFolder(string relative, int fileSize)
    {
        string path = Path.Combine(Tree, relative);
        Directory.CreateDirectory(path);
        Run("mount", "-t tmpfs -o size=1m tmpfs " + path);
        mounts.Add(path);
        System.IO.File.WriteAllBytes(Path.Combine(path, "rom.bin"), new byte[fileSize]);
        Run("mount", "-o remount,ro " + path);
        return path;
    }

    static void Run(string command, string arguments)
    {
        using (Process p = Process.Start(new ProcessStartInfo(command, arguments) { UseShellExecute = false }))
        {
            p.WaitForExit();
            if (p.ExitCode != 0)
                throw new InvalidOperationException(command + " " + arguments + " failed");
        }
    }

    /// <summary>The program's form of a folder: backslashes, one at the end.</summary>
    public static string Win(string path)
    {
        return path.Replace('/', '\\').TrimEnd('\\') + "\\";
    }

    public Form1 Start()
    {
        return Start(Tree);
    }

    /// <summary>Starts on the folder given, or where the settings say when it is null.</summary>
    public Form1 Start(string folder)
    {
        if (folder != null)
            new Settings("DirMap").DefaultLocation(Win(folder));
        if (Form != null)
            Form.Dispose();
        Form = new Form1();
        Form.Show();
        Application.DoEvents();
        return Form;
    }

    public object Get(string name)
    {
        return Get(Form, name);
    }

    public static object Get(object target, string name)
    {
        return target.GetType().GetField(name, Any).GetValue(target);
    }

    public static object Call(object target, string name, params object[] args)
    {
        return target.GetType().GetMethod(name, Any).Invoke(target, args);
    }

    public pNav Nav { get { return (pNav)Get("panelNav"); } }

    public ListView List { get { return Nav.lvDirContent; } }

    public System.Collections.ArrayList Items { get { return (System.Collections.ArrayList)Get("al"); } }

    /// <summary>A toolbar button, by its place: 0 list, 1 map, 2 up, 3 file info, 4 options.</summary>
    public ToolBarButton Button(int index)
    {
        return ((ToolBar)Get("tb")).Buttons[index];
    }

    public void Click(int button)
    {
        Call(Form, "tb_ButtonClick", Form, new ToolBarButtonClickEventArgs(Button(button)));
        Application.DoEvents();
    }

    /// <summary>A tap on a control, such as a check box.</summary>
    public static void Tap(Control control)
    {
        Call(control, "OnClick", EventArgs.Empty);
        Application.DoEvents();
    }

    /// <summary>The window's close button, which raises Form1_Closing.</summary>
    public void Close()
    {
        Form.Close();
        Application.DoEvents();
    }

    public void Select(string name)
    {
        foreach (ListViewItem row in List.Items)
            if (row.Text == name)
                row.Selected = true;
        Application.DoEvents();
    }

    public string[] Rows()
    {
        string[] rows = new string[List.Items.Count];
        for (int i = 0; i < rows.Length; i++)
            rows[i] = List.Items[i].Text + " " + List.Items[i].SubItems[1].Text + " " + List.Items[i].ImageIndex;
        return rows;
    }

    public void Dispose()
    {
        if (Form != null)
            Form.Dispose();
        foreach (string path in mounts)
            Run("umount", path);
        Directory.Delete(top, true);
    }
}
