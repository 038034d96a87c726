/*
 * Tests the sync host end to end on a throwaway Machine. Helpers either lay out a share
 * (assignment list, collection member files, package definitions and an installer) or seed package
 * registry keys and a code-page-1250 ztsvc.ini. Each test then calls Sync, invokes get_zasm or
 * get_mpkg through Call in user or service mode, and checks the generated ztsvc.htm cells, the
 * registry values under ZTSVC and where the log lands. Sync is called again after settings or
 * definitions change, before the calls that should see them.
 */
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

public class ZtsSyncTests
{
    const string ZTSVC = @"SOFTWARE\Dortavan\ZTSvc";
    /// <summary>
    /// The trailing backslash lets a test append "Publisher\Name" to address one package's key.
    /// </summary>
    const string PKGS = ZTSVC + @"\Packages\";

    // collections Office (names this host) and Lab (names ZTHOST2), packages C for Office, A and B direct
    static void Share(Machine m)
    {
        m.Settings();
        // Angle-bracketed names are collections and bare names are hosts. ZTHOST receives PkgA and
        // PkgB directly, so the ZTHOST2 line must not reach it.
        m.Write(@"share/cfg/Assignment.ini", "<Office>=PkgC", "<Lab>=PkgD", "ZTHOST2=PkgX", "ZTHOST=PkgA, PkgB");
        m.Write(@"share/cfg/col/Office", "PC7", "ZTHOST");
        m.Write(@"share/cfg/col/Lab", "ZTHOST2");
        m.Write(@"share/cfg/def/PkgA.ini", "[PkgA]", "publ=Acme", "name=Tool", @"icmd=Acme\Tool\1.0\Install.cmd", "vers=1.0");
        m.Write(@"share/cfg/def/PkgB.ini", "[PkgB]", "publ=Beta", "name=Viewer", @"icmd=Beta\Viewer\2.1\Install.cmd", "vers=2.1");
        m.Write(@"share/cfg/def/PkgC.ini", "[PkgC]", "publ=Corp", "name=Suite", @"icmd=Corp\Suite\3.0\Install.cmd", "vers=3.0");
        m.Write(@"share/cfg/def/PkgD.ini", "[PkgD]", "publ=Lab", "name=Kit", @"icmd=Lab\Kit\1\Install.cmd", "vers=1");
        m.Write(@"share/pkg/Dortavan/ZTSvc/ztsvc.msi", "msi");
    }

    static string[] Cells(Machine m)
    {
        // Keeps only lines indented exactly as table cells and strips the td tags, so each htm row
        // becomes six consecutive strings.
        return File.ReadAllLines(Path.Combine(m.Public, "ztsvc.htm")).Where(l => l.StartsWith("  <td>"))
                   .Select(l => l.Trim().Replace("<td>", "").Replace("</td>", "")).ToArray();
    }

    [Fact]
    public void get_zasm_as_service_writes_the_devices_assignments_and_their_keys()
    {
        using (Machine m = new Machine())
        {
            Share(m);
            string ini = Path.Combine(m.Public, "ztsvc.ini");
            // A non-ASCII section written in code page 1250 lets the check below catch any rewrite
            // or re-encoding of this file by get_zasm.
            File.WriteAllText(ini, "[Dvořák Player]\npubl=Dvořák\n", Encoding.GetEncoding(1250));
            m.Host.Sync();
            Assert.Equal("0|", m.Host.Call("add_zdrv"));
            Assert.Equal("|", m.Host.Call("get_zasm", true));

            Assert.Equal("[Dvořák Player]\npubl=Dvořák\n", File.ReadAllText(ini, Encoding.GetEncoding(1250)));
            string htm = File.ReadAllText(Path.Combine(m.Public, "ztsvc.htm"));
            Assert.Contains("<head><title>Assignments for Device ZTHOST</title></head>", htm);
            string[] cells = Cells(m);
            // Each row gives its source (the collection name or "direct"), package, publ, name,
            // icmd and vers. The collection row comes first, and ipos 0, 1 and 2 below follow the
            // same order.
            Assert.Equal(new[] { "Office", "PkgC", "Corp", "Suite", @"Corp\Suite\3.0\Install.cmd", "3.0",
                                 "direct", "PkgA", "Acme", "Tool", @"Acme\Tool\1.0\Install.cmd", "1.0",
                                 "direct", "PkgB", "Beta", "Viewer", @"Beta\Viewer\2.1\Install.cmd", "2.1" }, cells);

            // A package recorded for the first time gets code 1.
            Assert.Equal(new object[] { @"Corp\Suite\3.0\Install.cmd", 0, "3.0", 1 },
                         new[] { "icmd", "ipos", "vers", "code" }.Select(n => m.Host.Get(0, PKGS + @"Corp\Suite", n)));
            Assert.Equal(1, m.Host.Get(0, PKGS + @"Acme\Tool", "ipos"));
            Assert.Equal(2, m.Host.Get(0, PKGS + @"Beta\Viewer", "ipos"));
            // PkgD is assigned only through Lab, whose member list lacks ZTHOST, so no key is
            // written for it.
            Assert.Null(m.Host.Get(0, PKGS + @"Lab\Kit", "vers"));
            // ztsvc.msi on the drive is newer than a missing ztsvc.exe
            Assert.Equal(1, m.Host.Get(0, ZTSVC + @"\Update", "bupd"));
            Assert.NotNull(m.Host.Get(0, ZTSVC + @"\Update", "TimeMSI"));
            // In service mode the log goes to m.App; the user-mode run in the next test finds it
            // in m.Temp instead.
            Assert.True(File.Exists(Path.Combine(m.App, "czts.log")));

            // the service's next run, after Office's line is gone
            m.Write(@"share/cfg/Assignment.ini", "ZTHOST=PkgA, PkgB");
            m.Host.Call("get_zasm", true);
            // Skip(6) drops exactly the Office row, so the two direct rows must come back
            // unchanged and in the same order.
            Assert.Equal(cells.Skip(6), Cells(m));
        }
    }

    [Fact]
    public void get_zasm_sets_code_1_only_for_a_changed_version_and_only_as_service()
    {
        using (Machine m = new Machine())
        {
            Share(m);
            m.Host.Sync();
            m.Host.Call("add_zdrv");
            // In user mode the htm and the log are still written, but no package keys and no
            // update flag.
            m.Host.Call("get_zasm", false);
            Assert.True(File.Exists(Path.Combine(m.Public, "ztsvc.htm")));
            Assert.True(File.Exists(Path.Combine(m.Temp, "czts.log")));
            Assert.Null(m.Host.Get(0, PKGS + @"Acme\Tool", "vers"));
            Assert.Null(m.Host.Get(0, ZTSVC + @"\Update", "bupd"));

            m.Host.Call("get_zasm", true);
            m.Host.Set(0, PKGS + @"Acme\Tool", "code", 0);      // installed by the service
            m.Host.Set(0, PKGS + @"Beta\Viewer", "code", 0);
            m.Write(@"share/cfg/def/PkgB.ini", "publ=Beta", "name=Viewer", @"icmd=Beta\Viewer\2.2\Install.cmd", "vers=2.2");
            m.Host.Sync();
            m.Host.Call("get_zasm", true);
            // Tool's version did not change, so the code 0 set above survives, while Viewer's new
            // version resets code to 1 and stores 2.2.
            Assert.Equal(0, m.Host.Get(0, PKGS + @"Acme\Tool", "code"));
            Assert.Equal(1, m.Host.Get(0, PKGS + @"Beta\Viewer", "code"));
            Assert.Equal("2.2", m.Host.Get(0, PKGS + @"Beta\Viewer", "vers"));
        }
    }

    // Mono's registry keeps key names in lower case
    static void Registry(Machine m)
    {
        // Seeds three shapes of entry: beta with ipos 0, icmd and a non-zero code; acme with ipos
        // 1 but no icmd; and corp\old with only vers.
        m.Host.Set(0, PKGS + @"acme\tool", "vers", "1.0");
        m.Host.Set(0, PKGS + @"acme\tool", "ipos", 1);
        m.Host.Set(0, PKGS + @"acme\tool", "code", 0);
        m.Host.Set(0, PKGS + @"beta\viewer", "vers", "2.1");
        m.Host.Set(0, PKGS + @"beta\viewer", "icmd", "viewer.cmd");
        m.Host.Set(0, PKGS + @"beta\viewer", "ipos", 0);
        m.Host.Set(0, PKGS + @"beta\viewer", "code", 3010);
        m.Host.Set(0, PKGS + @"corp\old", "vers", "0.9");
        // The acme tool section matches an existing key but carries another version, while the
        // Dvořák section has no key yet.
        File.WriteAllText(Path.Combine(m.Public, "ztsvc.ini"),
                          "[acme tool]\r\npubl=acme\r\nname=tool\r\nicmd=tool.cmd\r\nvers=1.1\r\n\r\n" +
                          "[Dvořák Player]\r\npubl=Dvořák\r\nname=Player\r\nicmd=player.cmd\r\nvers=5\r\n", Encoding.GetEncoding(1250));
    }

    [Fact]
    public void get_mpkg_lists_by_ipos_then_unassigned_and_as_service_adds_ztsvc_ini()
    {
        using (Machine m = new Machine())
        {
            Registry(m);
            m.Host.Set(0, ZTSVC, "lock", 0);
            m.Host.Sync();
            m.Host.Call("get_mpkg", false);
            // Rows read publ|name|vers|icmd|ipos|code, ordered by ipos ascending, followed by keys
            // without ipos. A missing icmd prints empty, and a missing ipos or code prints -1.
            Assert.Equal(new[] { "beta|viewer|2.1|viewer.cmd|0|3010", "acme|tool|1.0||1|0", "corp|old|0.9||-1|-1" }, m.Host.Packages());
            Assert.Null(m.Host.Get(0, PKGS + @"Dvořák\Player", "vers"));

            m.Host.Call("get_mpkg", true);
            // With lock 0, service mode turns the ini-only section into a new key, listed last
            // with ipos -1 and code 1. Acme tool keeps its registry vers 1.0, so the ini does not
            // override existing keys.
            Assert.Equal("Dvořák|Player|5|player.cmd|-1|1", m.Host.Packages().Last());
            Assert.Equal(4, m.Host.Packages().Length);
            Assert.Equal("player.cmd", m.Host.Get(0, PKGS + @"Dvořák\Player", "icmd"));
            Assert.Equal("1.0", m.Host.Get(0, PKGS + @"acme\tool", "vers"));
        }
    }

    [Fact]
    public void get_mpkg_as_service_leaves_ztsvc_ini_alone_when_locked()
    {
        using (Machine m = new Machine())
        {
            Registry(m);
            // With lock 1 the ini is skipped entirely, so only the three seeded keys are listed.
            m.Host.Set(0, ZTSVC, "lock", 1);
            m.Host.Sync();
            m.Host.Call("get_mpkg", true);
            Assert.Equal(3, m.Host.Packages().Length);
            Assert.Null(m.Host.Get(0, PKGS + @"Dvořák\Player", "vers"));
        }
    }

    [Fact]
    public void Constructor_reads_the_settings_and_decrypts_the_password()
    {
        using (Machine m = new Machine())
        {
            m.Settings();
            m.Host.Set(0, ZTSVC, "pswd", m.Host.Encrypt("Geheim1"));
            m.Host.Set(0, ZTSVC, "bcry", 1);
            // Sync returns three bar-separated fields. With bcry 1 the second field is the
            // decrypted password and the empty third field means no error.
            Assert.Equal("zts|Geheim1|", m.Host.Sync());
            m.Host.Set(0, ZTSVC, "bcry", 0);
            // With bcry 0 the stored value is passed through without decrypting.
            Assert.Equal("zts|" + m.Host.Encrypt("Geheim1") + "|", m.Host.Sync());
        }
    }

    [Fact]
    public void Constructor_reports_a_password_that_cannot_be_decrypted()
    {
        using (Machine m = new Machine())
        {
            m.Settings();
            m.Host.Set(0, ZTSVC, "pswd", "abc");
            m.Host.Set(0, ZTSVC, "bcry", 1);
            // A pswd that Encrypt did not produce fails to decrypt, and that shows up as a
            // non-empty third field rather than an exception.
            Assert.NotEqual("", m.Host.Sync().Split('|')[2]);
        }
    }
}
