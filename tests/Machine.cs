using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

// the tests share the process's environment and current folder
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One start of the programs as on a new machine: an AppDomain of its own (own statics and
/// registry cache), with its own program folder, registry store, TEMP, PUBLIC, share, drive and
/// WMI folder.
/// </summary>
public class Machine : IDisposable
{
    public readonly string Root, App, Temp, Public, Share, Drive, Wmi;
    public readonly Host Host;
    static readonly string Tests = new Uri(typeof(Machine).Assembly.CodeBase).LocalPath;

    // Mono shares a program's image between AppDomains, and looks for its native libraries in the
    // folder it was first loaded from: the folders stay until the next run of the tests.
    static readonly string Runs = Path.Combine(Path.GetTempPath(), "zts-tests");
    readonly AppDomain domain;
    static Machine()
    {
        if (Directory.Exists(Runs)) Directory.Delete(Runs, true);
    }

    public Machine()
    {
        Root = Path.Combine(Runs, Guid.NewGuid().ToString("N"));
        App = Dir("app"); Temp = Dir("tmp"); Public = Dir("pub"); Share = Dir("share"); Wmi = Dir("wmi");
        Drive = Path.Combine(Root, "Z:");
        string bin = Path.GetDirectoryName(Tests);
        foreach (string f in new[] { "taltadex.exe", "ztwin.exe", "ztset.exe", "WinHost.dll", "libmpr.so", "libuser32.so" })
            File.Copy(Path.Combine(bin, f), Path.Combine(App, f));
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Dir("registry"));
        Environment.SetEnvironmentVariable("TEMP", Temp);
        Environment.SetEnvironmentVariable("PUBLIC", Public);
        Environment.SetEnvironmentVariable("COMPUTERNAME", "ZTHOST");
        Environment.SetEnvironmentVariable("ZTS_WMI", Wmi);
        Environment.CurrentDirectory = App;
        domain = AppDomain.CreateDomain(Root, null, new AppDomainSetup { ApplicationBase = App + "/" });
        Host = (Host)domain.CreateInstanceFromAndUnwrap(Tests, typeof(Host).FullName);
    }

    string Dir(string name) { return Directory.CreateDirectory(Path.Combine(Root, name)).FullName; }

    /// <summary>writes a file below the root, creating its folders</summary>
    public void Write(string path, params string[] lines)
    {
        path = Path.Combine(Root, path);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllLines(path, lines);
    }

    /// <summary>the service settings: the share and the drive of this machine, no password</summary>
    public void Settings()
    {
        Host.Set(0, @"SOFTWARE\Dortavan\ZTSvc", "uncp", Share);
        Host.Set(0, @"SOFTWARE\Dortavan\ZTSvc", "ndrv", Drive);
        Host.Set(0, @"SOFTWARE\Dortavan\ZTSvc", "user", "zts");
    }

    public void Dispose()
    {
        Host.Close();
        Environment.CurrentDirectory = Path.GetTempPath();
        AppDomain.Unload(domain);
    }
}

/// <summary>
/// Acts inside the machine's AppDomain: registry values as the service writes them, a program run
/// through its Main, and a user's clicks in the ZTWin window.
/// </summary>
public class Host : MarshalByRefObject
{
    Form form;
    Thread ui;
    readonly List<string> dialogs = new List<string>();

    public void Set(int hive, string key, string name, object value)
    {
        CReg reg = new CReg((short)hive);
        if (value is string) reg.set_sval(key, name, (string)value);
        else reg.set_dval(key, name, Convert.ToUInt32(value));
    }

    public object Get(int hive, string key, string name)
    {
        using (RegistryKey k = new CReg((short)hive).RKEY.OpenSubKey(key))
            return k == null ? null : k.GetValue(name);
    }

    /// <summary>deletes a key and its parent, when that is left empty</summary>
    public void Delete(int hive, string key)
    {
        RegistryKey root = new CReg((short)hive).RKEY;
        root.DeleteSubKeyTree(key, false);
        string parent = key.Substring(0, key.LastIndexOf('\\'));
        using (RegistryKey p = root.OpenSubKey(parent))
            if (p != null && p.SubKeyCount == 0 && p.ValueCount == 0) root.DeleteSubKey(parent);
    }

    public string[] Names(int hive, string key)
    {
        using (RegistryKey k = new CReg((short)hive).RKEY.OpenSubKey(key))
            return k == null ? new string[0] : k.GetValueNames();
    }

    public int Run(string exe, params string[] args)
    {
        return AppDomain.CurrentDomain.ExecuteAssembly(AppDomain.CurrentDomain.BaseDirectory + exe, args);
    }

    // ---- ZtsSync ----

    ZtsSync sync;

    /// <summary>a new ZtsSync, as its callers make one: "user|password|cerr"</summary>
    public string Sync()
    {
        sync = new ZtsSync();
        CNet net = (CNet)typeof(ZtsSync).GetField("mnet", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sync);
        return net.user + "|" + net.Password + "|" + sync.cerr;
    }

    /// <summary>one of its methods: "returned value|cerr"</summary>
    public string Call(string method, params object[] args)
    {
        return typeof(ZtsSync).GetMethod(method).Invoke(sync, args) + "|" + sync.cerr;
    }

    /// <summary>MatchedPackages, "publ|name|vers|icmd|ipos|code" each</summary>
    public string[] Packages()
    {
        return sync.MatchedPackages.ConvertAll(p => String.Join("|", p.publ, p.name, p.vers, p.InstallCommand, p.ipos, p.code)).ToArray();
    }

    public string Encrypt(string s) { return new CRYP().encrypt(s); }

    // ---- ZTWin ----

    /// <summary>starts ztwin.exe's Main and waits for the first timer tick's Packages view</summary>
    public void Start()
    {
        ui = new Thread(() => Run("ztwin.exe"));
        ui.SetApartmentState(ApartmentState.STA);
        ui.IsBackground = true;
        ui.Start();
        for (int i = 0; i < 100 && form == null; i++)
        {
            Thread.Sleep(100);
            foreach (Form f in Application.OpenForms.Cast())
                if (f is ZTWin) form = f;
        }
        new Thread(Watch) { IsBackground = true }.Start();
        for (int i = 0; i < 50 && Selected != "Packages"; i++) Thread.Sleep(100);
    }

    // closes each message box, as a user who reads it and clicks OK, and keeps its caption and text
    void Watch()
    {
        while (ui.IsAlive)
        {
            Thread.Sleep(100);
            foreach (Form f in Application.OpenForms.Cast())
            {
                FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                if (text == null || f.Tag != null) continue;
                f.Tag = "read";
                lock (dialogs) dialogs.Add(f.Text + ": " + text.GetValue(f));
                f.BeginInvoke(new MethodInvoker(f.Close));
            }
        }
    }

    T Do<T>(Func<T> f)
    {
        if (!ui.IsAlive) throw new InvalidOperationException("ztwin has ended");
        return (T)form.Invoke(f);
    }

    void Do(Action a) { Do(() => { a(); return 0; }); }

    T Field<T>(string name)
    {
        return (T)typeof(ZTWin).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
    }

    TreeView Tree() { return Field<TreeView>("mtvw"); }
    ListView List() { return Field<ListView>("mlvw"); }
    ToolBar Bar() { return Field<ToolBar>("mtbr"); }

    static void Raise(Control c, string method, EventArgs e)
    {
        c.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { e });
    }

    public bool Running { get { return ui.IsAlive; } }
    public string Title { get { return Do(() => form.Text); } }
    public int[] Size { get { return Do(() => new[] { form.Width, form.Height }); } }
    public int Buttons { get { return Do(() => Bar().Buttons.Count); } }

    /// <summary>each menu with its items: "File: Find Packages on UNC path, Save current Package List"</summary>
    public string[] Menus()
    {
        return Do(() =>
        {
            List<string> m = new List<string>();
            foreach (ToolStripMenuItem top in form.MainMenuStrip.Items)
            {
                List<string> items = new List<string>();
                foreach (ToolStripItem i in top.DropDownItems) items.Add(i.Text);
                m.Add(top.Text + ": " + String.Join(", ", items));
            }
            return m.ToArray();
        });
    }

    /// <summary>the tree's nodes by their full path</summary>
    public string[] Nodes()
    {
        return Do(() =>
        {
            List<string> n = new List<string>();
            Action<TreeNodeCollection> walk = null;
            walk = c => { foreach (TreeNode t in c) { n.Add(t.FullPath); walk(t.Nodes); } };
            walk(Tree().Nodes);
            return n.ToArray();
        });
    }

    public string Selected { get { return Do(() => Tree().SelectedNode == null ? null : Tree().SelectedNode.Text); } }

    /// <summary>the status bar's text and its two panels</summary>
    public string[] Status()
    {
        return Do(() =>
        {
            StatusBar s = Field<StatusBar>("mstb");
            return new[] { s.Text, s.Panels[0].Text, s.Panels[1].Text };
        });
    }

    /// <summary>the list: the columns, then a line a row: "image|text|text..."</summary>
    public string[] Rows()
    {
        return Do(() =>
        {
            ListView l = List();
            List<string> r = new List<string>();
            List<string> c = new List<string>();
            foreach (ColumnHeader h in l.Columns) c.Add(h.Text);
            r.Add(String.Join("|", c));
            foreach (ListViewItem i in l.Items)
            {
                c.Clear();
                c.Add(i.ImageIndex.ToString());
                foreach (ListViewItem.ListViewSubItem s in i.SubItems) c.Add(s.Text);
                r.Add(String.Join("|", c));
            }
            return r.ToArray();
        });
    }

    /// <summary>the message boxes shown so far, "caption: text"</summary>
    public string[] Dialogs() { lock (dialogs) return dialogs.ToArray(); }

    public void Node(string text)
    {
        Do(() =>
        {
            foreach (TreeNode n in Tree().Nodes[0].Nodes)
            {
                if (n.Text == text) Tree().SelectedNode = n;
                foreach (TreeNode m in n.Nodes)
                    if (m.Text == text) Tree().SelectedNode = m;
            }
        });
    }

    public void Menu(string text)
    {
        Do(() =>
        {
            foreach (ToolStripMenuItem top in form.MainMenuStrip.Items)
                foreach (ToolStripItem i in top.DropDownItems)
                    if (i.Text == text) i.PerformClick();
        });
    }

    public void Tool(int button)
    {
        Do(() => Raise(Bar(), "OnButtonClick", new ToolBarButtonClickEventArgs(Bar().Buttons[button])));
    }

    public void Column(int column)
    {
        Do(() => Raise(List(), "OnColumnClick", new ColumnClickEventArgs(column)));
    }

    public void Row(int row)
    {
        Do(() =>
        {
            List().SelectedIndices.Clear();
            List().Items[row].Selected = true;
            Raise(List(), "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
        });
    }

    /// <summary>closes the window, as its close box does, and waits for Main to end</summary>
    public void Close()
    {
        if (ui == null) return;
        if (ui.IsAlive) form.BeginInvoke(new MethodInvoker(form.Close));
        ui.Join(10000);
    }
}

static class FormsExtension
{
    public static Form[] Cast(this FormCollection forms)
    {
        lock (forms) { Form[] a = new Form[forms.Count]; ((System.Collections.ICollection)forms).CopyTo(a, 0); return a; }
    }
}
