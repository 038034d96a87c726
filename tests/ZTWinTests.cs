/*
 * Drives the ZTWin window of a fresh Machine through Host. Each test seeds the registry, the share
 * and the folders, starts ztwin.exe on its UI thread, and clicks menus, tool buttons, tree nodes,
 * rows and column headers. It then reads back the tree, the list, the status bar, the message
 * boxes, and the files and log that the program leaves. Package and Share set up ZTSvc package
 * keys and share folders, and Wait polls for changes made by the window's timer or by another
 * program. The expectations fix the list's columns, image indexes, sort orders and status texts
 * for each view.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

public class ZTWinTests
{
    const string ZTSVC = @"SOFTWARE\Dortavan\ZTSvc";
    const string PKGS = ZTSVC + @"\Packages";

    /// <summary>
    /// ztwin.exe writes its log into TEMP, which Machine points at its own tmp folder.
    /// </summary>
    static string Log(Machine m) { return File.ReadAllText(Path.Combine(m.Temp, "ztwin.log")); }

    // Mono's registry keeps key names in lower case
    static void Package(Machine m, string sign, string vers, int code, int ipos = -1)
    {
        // Each package is a key named by its publisher\name signature; icmd is built from the
        // signature and the version, matching the share's folder layout.
        m.Host.Set(0, PKGS + @"\" + sign, "vers", vers);
        m.Host.Set(0, PKGS + @"\" + sign, "icmd", sign + @"\" + vers + @"\Install.cmd");
        m.Host.Set(0, PKGS + @"\" + sign, "code", code);
        // ipos is written only when given; the default -1 leaves it out, and the Packages view
        // then shows the package as available instead of assigned.
        if (ipos >= 0) m.Host.Set(0, PKGS + @"\" + sign, "ipos", ipos);
    }

    // the share's packages: acme\tool 1.0 (installed, assigned) and 1.1, beta\viewer 2.1 (installed), solo 1.0
    static void Share(Machine m)
    {
        // Each folder under pkg gets an Install.cmd; solo has no publisher level between pkg and
        // its version.
        m.Settings();
        foreach (string p in new[] { "acme/tool/1.0", "acme/tool/1.1", "beta/viewer/2.1", "solo/1.0" })
            m.Write("share/pkg/" + p + "/Install.cmd", "setup.exe /quiet");
        Package(m, @"acme\tool", "1.0", 0, 0);
        Package(m, @"beta\viewer", "2.1", 0);
    }

    static void Wait(System.Func<bool> done)
    {
        // Polls up to 50 times at 100 ms, five seconds in all, and returns without failing, so the
        // assertion after it reports a change that never came.
        for (int i = 0; i < 50 && !done(); i++) Thread.Sleep(100);
    }

    [Fact]
    public void Start_builds_the_window_selects_Packages_and_logs_each_part_to_its_close()
    {
        using (Machine m = new Machine())
        {
            m.Host.Start();
            Assert.Equal("ZTWin Console for ZTSvc", m.Host.Title);
            Assert.Equal(new[] { "File: Find Packages on UNC path, Save current Package List",
                                 "View: Show Assignments for this Device, Show ZTask Settings, Show ZTSvc Settings", "?: Info" }, m.Host.Menus());
            Assert.Equal(3, m.Host.Buttons);
            Assert.Equal(new[] { "ZTSvc", @"ZTSvc\Packages", @"ZTSvc\Inventory" }, m.Host.Nodes());
            Assert.StartsWith(" Version: ", m.Host.Status()[1]);
            // 1020 by 640 is the expected size when no size has been stored.
            Assert.Equal(new[] { 1020, 640 }, m.Host.Size);
            Assert.Equal("Packages", m.Host.Selected);
            // Close lets Main end, which writes the "Close" line checked in the log below.
            m.Host.Close();
            Assert.False(m.Host.Running);
            string log = Log(m);
            foreach (string part in new[] { "ImageList", "MenuStrip", "ToolBar  ", "StatusBar", "TreeView ", "ListView ", "Controls ", "Close    " })
                Assert.Contains(part + " OK ...", log);
        }
    }

    [Fact]
    public void Start_takes_the_stored_size_and_lock_1_hides_search_and_save()
    {
        using (Machine m = new Machine())
        {
            // lock 1 under ZTSvc is expected to remove the File menu and two of the three tool
            // buttons.
            m.Host.Set(0, ZTSVC, "lock", 1);
            // The window size is read from hive 2, key ZTWin, values xs and ys.
            m.Host.Set(2, @"SOFTWARE\Dortavan\ZTWin", "xs", 800);
            m.Host.Set(2, @"SOFTWARE\Dortavan\ZTWin", "ys", 500);
            // The finally removes the ZTWin key, and its parent when left empty, even when an
            // assertion fails.
            try
            {
                m.Host.Start();
                Assert.Equal(new[] { 800, 500 }, m.Host.Size);
                Assert.Equal(new[] { "View", "?" }, m.Host.Menus().Select(s => s.Split(':')[0]));
                Assert.Equal(1, m.Host.Buttons);
            }
            finally { m.Host.Delete(2, @"SOFTWARE\Dortavan\ZTWin"); }
        }
    }

    [Fact]
    public void Packages_view_shows_the_registrys_packages_with_their_state()
    {
        using (Machine m = new Machine())
        {
            // ipos 0 and 1 make acme and corp assigned; beta, without ipos, is available.
            Package(m, @"acme\tool", "1.0", 0, 0);
            Package(m, @"beta\viewer", "2.1", 3010);
            Package(m, @"corp\suite", "3.0", 1603, 1);
            m.Host.Start();
            // Assigned rows come first in ipos order, then the available ones; the expected images
            // are 0 for code 0, 4 for code 1603, and 1 for the available package.
            Assert.Equal(new[] { "Publisher|Name|Version|Install Command|Install Date|Typ|Code",
                                 @"0|acme|tool|1.0|acme\tool\1.0\Install.cmd||assigned|0",
                                 @"4|corp|suite|3.0|corp\suite\3.0\Install.cmd||assigned|1603",
                                 @"1|beta|viewer|2.1|beta\viewer\2.1\Install.cmd||available|3010" }, m.Host.Rows());
            Assert.Equal("Count: 3", m.Host.Status()[2]);
        }
    }

    [Fact]
    public void Inventory_lists_the_scans_dat_files_and_shows_one_as_a_table()
    {
        using (Machine m = new Machine())
        {
            m.Write(@"wmi/Win32_Service.dat", "Name|DisplayName|State", "ztsvc|ZTS Service|Running");
            // A real run fills the program folder with tables; the five A files show that any .dat
            // there is listed.
            m.Host.Run("taltadex.exe");
            foreach (string f in new[] { "A1", "A2", "A3", "A4", "A5" }) m.Write("app/" + f + ".dat", "Host|Data");
            m.Host.Start();
            // Substring(16) strips the 16 characters of "ZTSvc\Inventory\"; ZTHosts.dat and
            // ZStatus.dat are not expected among the nodes.
            string[] inv = m.Host.Nodes().Where(n => n.StartsWith(@"ZTSvc\Inventory\")).Select(n => n.Substring(16)).OrderBy(n => n).ToArray();
            Assert.Equal(new[] { "A1.dat", "A2.dat", "A3.dat", "A4.dat", "A5.dat", "Environment.dat", "EventLog.dat", "Hardware.dat", "Network.dat",
                                 "Printers.dat", "Processes.dat", "QuickFix.dat", "Services.dat", "Software.dat", "Users.dat", "Windows.dat", "ZTasks.dat" }, inv);
            m.Host.Node("Services.dat");
            // A table is shown with its header as the columns and image 5 on each row.
            Assert.Equal(new[] { "Host|Status|ServiceName|DisplayName", "5|ZTHOST|Running|ztsvc|ZTS Service" }, m.Host.Rows());
            // The Inventory node itself shows the ZStatus table, with one LastScan row for this
            // host.
            m.Host.Node("Inventory");
            Assert.Equal("Host|LastScan", m.Host.Rows()[0]);
            Assert.StartsWith("5|ZTHOST|20", m.Host.Rows()[1]);
            Assert.Equal("Count: 1", m.Host.Status()[2]);
        }
    }

    [Fact]
    public void Find_Packages_lists_the_shares_scripts_by_publisher_and_sorts_by_a_column()
    {
        using (Machine m = new Machine())
        {
            Share(m);
            m.Host.Start();
            m.Host.Menu("Find Packages on UNC path");
            string[] rows = m.Host.Rows();
            Assert.Equal("Publisher|Name|Version|Script|Order", rows[0]);
            // Rows are expected sorted by publisher without regard to case, and the package
            // directly under pkg shows AOB as its publisher. The images are 0 for the installed
            // and assigned version, 1 for installed only, and 2 for a package that is not
            // installed.
            Assert.Equal(new[] { "0|acme|tool|1.0", "2|acme|tool|1.1", "2|AOB|solo|1.0", "1|beta|viewer|2.1" },
                         rows.Skip(1).Select(r => string.Join("|", r.Split('|').Take(4))));
            // Field 4 (after the image) holds the full script path, and rows[2] is acme tool 1.1.
            Assert.EndsWith(@"pkg\acme\tool\1.1\Install.cmd", rows[2].Split('|')[4]);
            Assert.Equal("Count: 4", m.Host.Status()[2]);

            // Column 2 is Version; in Rows the image comes first, so the version is at split index
            // 3. The first click sorts descending.
            m.Host.Column(2);                                    // each click turns the direction
            Assert.Equal(new[] { "2.1", "1.1", "1.0", "1.0" }, m.Host.Rows().Skip(1).Select(r => r.Split('|')[3]));
            m.Host.Column(2);
            Assert.Equal(new[] { "1.0", "1.0", "1.1", "2.1" }, m.Host.Rows().Skip(1).Select(r => r.Split('|')[3]));
        }
    }

    [Fact]
    public void Find_Packages_reports_a_drive_that_cannot_connect_and_a_bad_password()
    {
        using (Machine m = new Machine())
        {
            m.Settings();
            Directory.Delete(m.Share);
            m.Host.Start();
            // Tool button 1 starts the same search as the Find Packages menu, and the failure
            // appears in the third status panel.
            m.Host.Tool(1);
            Assert.Equal("Could not connect " + m.Drive + " Error: 67", m.Host.Status()[2]);
            // bcry 1 marks pswd as encrypted, and "abc" cannot be decrypted.
            m.Host.Set(0, ZTSVC, "pswd", "abc");
            m.Host.Set(0, ZTSVC, "bcry", 1);
            m.Host.Tool(1);
            Assert.StartsWith(" Error decrypting pswd: ", m.Host.Status()[2]);
            // The prefix " Error decrypting pswd: " has 24 characters, so a longer text shows that
            // a reason follows it.
            Assert.True(m.Host.Status()[2].Length > 24);
        }
    }

    [Fact]
    public void Choosing_a_package_toggles_it_with_the_rows_of_the_same_package()
    {
        using (Machine m = new Machine())
        {
            Share(m);
            // A second acme tool 1.1 under old gives two rows of the same package and version.
            m.Write("share/old/acme/tool/1.1/Install.cmd", "setup.exe");
            m.Host.Start();
            m.Host.Tool(1);
            string[] images = m.Host.Rows().Skip(1).Select(r => r.Split('|')[0] + r.Split('|')[1] + r.Split('|')[3]).ToArray();
            Assert.Equal(new[] { "0acme1.0", "2acme1.1", "2acme1.1", "2AOB1.0", "1beta2.1" }, images);
            // Clicking row 1 turns both acme 1.1 rows from image 2 to 3, while the installed 1.0
            // row keeps 0.
            m.Host.Row(1);
            Assert.Equal("03321", string.Concat(m.Host.Rows().Skip(1).Select(r => r[0])));
            m.Host.Row(1);
            m.Host.Row(0);
            Assert.Equal("02321", string.Concat(m.Host.Rows().Skip(1).Select(r => r[0])));
        }
    }

    [Fact]
    public void Save_writes_the_package_list_shows_the_note_and_closes()
    {
        using (Machine m = new Machine())
        {
            Share(m);
            m.Write("share/pkg/müller/tool/1.0/Install.cmd", "setup.exe /quiet");
            m.Host.Start();
            m.Host.Tool(1);
            m.Host.Row(4);                                       // müller tool: 2 -> 3
            // Tool button 2 saves the list; the window then shows its note and closes, so Wait
            // blocks until Main has ended.
            m.Host.Tool(2);
            Wait(() => !m.Host.Running);
            // the installed beta viewer and the chosen package, in the code page the service reads
            string[] ini = File.ReadAllLines(Path.Combine(m.Public, "ztsvc.ini"), Encoding.GetEncoding(1250));
            // Each section is "[publ name]" followed by publ= and name=; the installed beta viewer
            // comes before the chosen package.
            Assert.Equal(new[] { "[beta viewer]", "publ=beta", "name=viewer" }, ini.Take(3));
            Assert.Contains("publ=müller", ini);
            Assert.Equal(new[] { "[beta viewer]", "[müller tool]" }, ini.Where(l => l.StartsWith("[")));
            // Watch clicked the note away, so the only message box is recorded as caption and
            // text.
            Assert.Equal(new[] { "Info: ZTSvc will start ZTWin automatically if new Packages are installed." }, m.Host.Dialogs());
            Assert.False(m.Host.Running);
            Assert.Contains("SaveINI   OK ...", Log(m));
            Assert.Contains("Close     OK ...", Log(m));
        }
    }

    [Fact]
    public void Look_for_new_Assignments_writes_ztsvc_htm_and_shows_the_Packages_view()
    {
        using (Machine m = new Machine())
        {
            Share(m);
            // Assignment.ini maps the host name to PkgA, which cfg/def/PkgA.ini describes.
            m.Write(@"share/cfg/Assignment.ini", "ZTHOST=PkgA");
            m.Write(@"share/cfg/def/PkgA.ini", "publ=acme", "name=tool", "icmd=tool.cmd", "vers=1.0");
            m.Host.Start();
            m.Host.Node("Inventory");
            // Tool button 0 looks for assignments, writes ztsvc.htm into PUBLIC, and switches from
            // Inventory back to the Packages view.
            m.Host.Tool(0);
            Assert.Contains("<td>PkgA</td>", File.ReadAllText(Path.Combine(m.Public, "ztsvc.htm")));
            Assert.Equal("Packages", m.Host.Selected);
            Assert.Equal("Publisher|Name|Version|Install Command|Install Date|Typ|Code", m.Host.Rows()[0]);
            Assert.Contains("FindPKG   OK ...", Log(m));

            // With no cfg folder and a folder standing where ztsvc.htm goes, the write fails and
            // the status is expected to name the file.
            Directory.Delete(Path.Combine(m.Share, "cfg"), true);
            File.Delete(Path.Combine(m.Public, "ztsvc.htm"));
            Directory.CreateDirectory(Path.Combine(m.Public, "ztsvc.htm"));    // cannot be written
            m.Host.Tool(0);
            Assert.Contains("ztsvc.htm", m.Host.Status()[2]);
        }
    }

    [Fact]
    public void Live_progress_shows_the_install_of_the_services_current_package()
    {
        using (Machine m = new Machine())
        {
            Package(m, @"acme\tool", "1.0", 0, 0);
            Package(m, @"beta\viewer", "2.1", 0, 1);
            m.Host.Start();
            // Values set directly on the Packages key describe the package being installed now;
            // the row with the same publ and name takes their version, command and code.
            m.Host.Set(0, PKGS, "publ", "beta");
            m.Host.Set(0, PKGS, "name", "viewer");
            m.Host.Set(0, PKGS, "icmd", @"beta\viewer\2.2\Install.cmd");
            m.Host.Set(0, PKGS, "vers", "2.2");
            m.Host.Set(0, PKGS, "code", 1);
            // Row 2 is beta viewer, after acme with ipos 0; the window's timer updates it, hence
            // the Wait.
            Wait(() => m.Host.Rows()[2].Contains("currently installing"));
            // The install date column reads "currently installing" followed by zero to three dots,
            // which the regex allows.
            Assert.Matches(@"^0\|beta\|viewer\|2\.2\|beta\\viewer\\2\.2\\Install\.cmd\|currently installing \.{0,3}\|assigned\|1$", m.Host.Rows()[2]);
            Assert.StartsWith("0|acme|tool|1.0|", m.Host.Rows()[1]);
            // Code 0 turns the same row into "successfully installed".
            m.Host.Set(0, PKGS, "code", 0);
            Wait(() => m.Host.Rows()[2].Contains("successfully"));
            Assert.Equal(@"0|beta|viewer|2.2|beta\viewer\2.2\Install.cmd|successfully installed|assigned|0", m.Host.Rows()[2]);
        }
    }

    [Fact]
    public void Live_progress_tells_a_reboot_from_a_failure()
    {
        using (Machine m = new Machine())
        {
            Package(m, @"acme\tool", "1.0", 0, 0);
            m.Host.Start();
            m.Host.Set(0, PKGS, "publ", "acme");
            m.Host.Set(0, PKGS, "name", "tool");
            // No icmd or vers is set, so the row's version and command are expected empty; code
            // 1603 shows as a failure with image 2.
            m.Host.Set(0, PKGS, "code", 1603);
            Wait(() => m.Host.Rows()[1].Contains("failed"));
            Assert.Equal("2|acme|tool|||failed to install: 1603|assigned|1603", m.Host.Rows()[1]);
            // Code 3010 is expected as "reboot required" with image 4.
            m.Host.Set(0, PKGS, "code", 3010);
            Wait(() => m.Host.Rows()[1].Contains("reboot"));
            Assert.Equal("4|acme|tool|||reboot required: 3010|assigned|3010", m.Host.Rows()[1]);
        }
    }

    [Fact]
    public void Settings_start_ztset_from_ztwins_folder_with_their_tab()
    {
        using (Machine m = new Machine())
        {
            string ztset = Path.Combine(m.App, "ztset.exe");          // WPF does not run here: a stand-in records its arguments
            // The script appends its arguments to ztset.exe.args, one line per start.
            File.WriteAllText(ztset, "#!/bin/sh\necho \"$@\" >> \"$0.args\"\n");
            // chmod runs to its end before ZTWin starts, so the script can be executed.
            Process.Start("chmod", "+x " + ztset).WaitForExit();
            m.Host.Start();
            m.Host.Menu("Show ZTask Settings");
            Wait(() => File.Exists(ztset + ".args"));
            m.Host.Menu("Show ZTSvc Settings");
            Wait(() => File.ReadAllLines(ztset + ".args").Length == 2);
            // Each Wait completes before the next click, so the lines follow the click order:
            // tab=1 for ZTask and tab=0 for ZTSvc.
            Assert.Equal(new[] { "tab=1", "tab=0" }, File.ReadAllLines(ztset + ".args"));
        }
    }

    [Fact]
    public void Settings_report_a_missing_ztset()
    {
        using (Machine m = new Machine())
        {
            // Without ztset.exe the menu is expected to show an error box naming the full path,
            // while the window stays open.
            File.Delete(Path.Combine(m.App, "ztset.exe"));
            m.Host.Start();
            m.Host.Menu("Show ZTSvc Settings");
            Wait(() => m.Host.Dialogs().Length > 0);
            Assert.Equal(new[] { "Error: ZTSvc Settings: File not found! " + Path.Combine(m.App, "ztset.exe") }, m.Host.Dialogs());
            Assert.True(m.Host.Running);
        }
    }
}
