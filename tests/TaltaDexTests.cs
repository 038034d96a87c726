/*
 * Runs taltadex.exe inside a fresh Machine and checks what it leaves behind: the log, one .dat
 * table per inventory part, the SQL scripts, the copy to the share, and the registry counters
 * written for the counters argument. Each test seeds the WMI folder and the registry with a few
 * instances, starts the program through Host.Run and reads the results back with Dat. The
 * expectations show how raw values become table rows. Backslashes become slashes, quotes and tabs
 * are cleaned, duplicate events merge, and some entries are filtered out.
 */
using System.IO;
using System.Linq;
using Xunit;

public class TaltaDexTests
{
    const string ZTSVC = @"SOFTWARE\Dortavan\ZTSvc";

    /// <summary>
    /// Reads a table that the run left in the program folder; element 0 is the header line, so data
    /// rows start at index 1.
    /// </summary>
    static string[] Dat(Machine m, string name) { return File.ReadAllLines(Path.Combine(m.App, name)); }

    [Fact]
    public void Full_inventory_writes_the_log_and_each_table_from_the_machine()
    {
        using (Machine m = new Machine())
        {
            // Only the Path variable of the <SYSTEM> user is expected in Environment.dat, with its
            // backslash turned into a slash; the user's own variable is left out.
            m.Write(@"wmi/Win32_Environment.dat", "Name|UserName|VariableValue", @"Path|<SYSTEM>|C:\Windows", "Mine|bob|x");
            // The two identical errors are expected to merge into one row, with the quotes dropped
            // and the tab made a space; the event of type 2 is not expected at all.
            m.Write(@"wmi/Win32_NTLogEvent.dat", "Logfile|EventType|Message",
                    "System|1|Disk \"C:\" failed\tbadly", "System|1|Disk \"C:\" failed\tbadly", "System|2|a warning");
            // The 8482025472 bytes of memory are expected in Hardware.dat as "8 GB".
            m.Write(@"wmi/Win32_ComputerSystem.dat", "Name|TotalPhysicalMemory", "ZTHOST|8482025472");
            // Only the fix that has an InstalledOn value is expected in QuickFix.dat, with its
            // month/day/year value reordered as year.month.day and two-digit parts.
            m.Write(@"wmi/Win32_QuickFixEngineering.dat", "HotFixId|Description|InstalledOn", "KB100|Update|", "KB500|Security Update|7/8/2009");
            // Services.dat is expected to keep the order of the instances and the State as read.
            m.Write(@"wmi/Win32_Service.dat", "Name|DisplayName|State", "ztsvc|ZTS Service|Running", "spooler|Print Spooler|Stopped");
            // Windows.dat is expected to end with NetFx3, the feature whose InstallState is 1.
            m.Write(@"wmi/Win32_OptionalFeature.dat", "Name|InstallState", "NetFx3|1", "Telnet|2");
            m.Host.Set(0, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\App1", "DisplayName", "App One");
            m.Host.Set(0, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\App1", "Publisher", "Acme");
            // An Uninstall entry whose DisplayName carries a KB number is not expected in
            // Software.dat; App One appears with an empty DisplayVersion because none is set.
            m.Host.Set(0, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\KB1", "DisplayName", "Fix (KB1)");
            m.Host.Set(0, @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Print\Printers\P1", "Name", "Laser");
            m.Host.Set(0, @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Print\Printers\P1", "Port", "LPT1:");
            // Only the ordinary user's profile is expected in Users.dat, with slashes; the
            // well-known system SIDs S-1-5-18 and S-1-5-19 are left out.
            m.Host.Set(0, @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList\S-1-5-21-1004336348-1177238915-682003330-1001", "ProfileImagePath", @"C:\Users\bob");
            m.Host.Set(0, @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList\S-1-5-18", "ProfileImagePath", @"C:\Windows\system32");
            m.Host.Set(0, @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList\S-1-5-19", "ProfileImagePath", @"%systemroot%\ServiceProfiles\LocalService");

            // With no ZTSvc settings in the registry, the run is still expected to return 0.
            Assert.Equal(0, m.Host.Run("taltadex.exe"));

            string log = File.ReadAllText(Path.Combine(m.App, "taltadex.log"));
            // Each part name is padded to eight characters before "OK", hence the trailing spaces
            // in the shorter names; there are 14 parts in all.
            foreach (string part in new[] { "ZTHosts ", "GetEnvrm", "GetEvLog", "Hardware", "Network ", "Printers", "Process ",
                                            "QuickFix", "Services", "Software", "Users   ", "Windows ", "ZStatus ", "ZTasks  " })
                Assert.Contains(part + " OK ...", log);
            Assert.Equal(new[] { "Host|Name|Data", "ZTHOST|Path|C:/Windows" }, Dat(m, "Environment.dat"));
            Assert.Equal(new[] { "Host|Typ|Data", "ZTHOST|System|Disk C: failed badly" }, Dat(m, "EventLog.dat"));
            Assert.Contains("ZTHOST|Memory|Size|8 GB", Dat(m, "Hardware.dat"));
            Assert.Equal("Host|Idx|Name|Data", Dat(m, "Network.dat")[0]);
            Assert.Equal(new[] { "Host|Idx|Name|Port", "ZTHOST|0|Laser|LPT1:" }, Dat(m, "Printers.dat"));
            Assert.Equal(new[] { "Host|Idx|Description|InstalledOn", "ZTHOST|KB500|Security Update|2009.07.08" }, Dat(m, "QuickFix.dat"));
            Assert.Equal(new[] { "Host|Status|ServiceName|DisplayName", "ZTHOST|Running|ztsvc|ZTS Service", "ZTHOST|Stopped|spooler|Print Spooler" },
                         Dat(m, "Services.dat"));
            Assert.Equal(new[] { "Host|DisplayName|Publisher|DisplayVersion", "ZTHOST|App One|Acme|" }, Dat(m, "Software.dat"));
            Assert.Equal(new[] { "Host|Idx|Data", "ZTHOST|0|C:/Users/bob" }, Dat(m, "Users.dat"));
            Assert.Equal("ZTHOST|Feature|NetFx3", Dat(m, "Windows.dat").Last());
            Assert.Equal("Host|FirstScan", Dat(m, "ZTHosts.dat")[0]);
            Assert.Equal("Host|LastScan", Dat(m, "ZStatus.dat")[0]);
            // LastScan is a timestamp expected to start with the year, so only its first two
            // digits are checked.
            Assert.StartsWith("ZTHOST|20", Dat(m, "ZStatus.dat")[1]);
        }
    }

    [Fact]
    public void ZTasks_lists_the_weekdays_of_the_bit_mask()
    {
        using (Machine m = new Machine())
        {
            // tday is a weekday bit mask with Monday as bit 0: 1 gives "Mo", 5 = 1 + 4 gives "Mo
            // We", and 96 = 32 + 64 gives "Sa So".
            foreach (var t in new[] { new { time = "08:00", tday = 1 }, new { time = "09:00", tday = 5 }, new { time = "10:00", tday = 96 } })
            {
                // Each time of day is its own key under ZTasks; the int values go through
                // Host.Set's non-string branch and are stored as DWORDs.
                m.Host.Set(0, ZTSVC + @"\ZTasks\" + t.time, "tday", t.tday);
                m.Host.Set(0, ZTSVC + @"\ZTasks\" + t.time, "tcmd", @"C:\Windows\notepad.exe");
                m.Host.Set(0, ZTSVC + @"\ZTasks\" + t.time, "trp", 0);
                m.Host.Set(0, ZTSVC + @"\ZTasks\" + t.time, "typ", 1);
                m.Host.Set(0, ZTSVC + @"\ZTasks\" + t.time, "bsw", 1);
            }
            m.Host.Run("taltadex.exe");
            // The header is skipped and the rows are sorted, so the check does not depend on the
            // order in which the keys are read.
            string[] tasks = Dat(m, "ZTasks.dat").Skip(1).OrderBy(l => l).ToArray();
            // Each row holds the time, the day names each followed by a space, the three flags
            // (typ 1, trp 0, bsw 1 here) and the command with slashes.
            Assert.Equal(new[] { "ZTHOST|08:00|Mo |1|0|1|C:/Windows/notepad.exe",
                                 "ZTHOST|09:00|Mo We |1|0|1|C:/Windows/notepad.exe",
                                 "ZTHOST|10:00|Sa So |1|0|1|C:/Windows/notepad.exe" }, tasks);
        }
    }

    [Fact]
    public void Sql_scripts_load_each_table_after_ZTHosts_and_create_them()
    {
        using (Machine m = new Machine())
        {
            // An empty machine is enough: the scripts are expected even with no WMI instances.
            m.Host.Run("taltadex.exe");
            string[] sql = Dat(m, "_SQL.txt");
            // ZTHosts is loaded first because the Host column of the other tables references it,
            // as the CREATE TABLE checked below shows.
            Assert.StartsWith("LOAD DATA LOCAL INFILE 'P:/inv/ZTHOST/ZTHosts.dat'", sql[0]);
            Assert.Contains("DELETE FROM ZTasks      WHERE Host='ZTHOST';", sql);
            // There is one LOAD statement per table, 14 in all, each skipping the header line.
            Assert.Equal(14, sql.Count(l => l.StartsWith("LOAD DATA LOCAL INFILE") && l.EndsWith("IGNORE 1 LINES;")));
            // The DELETE statements that clear this host's old rows must come before the first
            // table is loaded.
            Assert.True(System.Array.FindIndex(sql, l => l.StartsWith("DELETE")) < System.Array.FindIndex(sql, l => l.Contains("Environment.dat")));
            string[] pgs = Dat(m, "_PGS.txt");
            Assert.Equal("COPY ZTHosts (Host,FirstScan) FROM 'D:/ZTS/inv/ZTHOST/ZTHosts.dat' DELIMITER '|' CSV HEADER ENCODING 'UTF8';", pgs[0]);
            Assert.Contains(pgs, l => l.StartsWith("COPY Processes") && l.Contains("(Host,Name,Owner,Domain,Path,Version,Count) FROM"));
            string cdb = File.ReadAllText(Path.Combine(m.App, "_CDB.txt"));
            // The \r is removed so the check holds whichever line ends the file uses; the columns
            // are CHAR (32) and Host references ZTHosts.
            Assert.Contains("CREATE TABLE ZTasks (\n  Host CHAR (32) REFERENCES ZTHosts (Host),\n  Time CHAR (32),\n  TDay CHAR (32),", cdb.Replace("\r", ""));
            Assert.Contains("  Typ  CHAR (32),", cdb);
            Assert.Equal(14, cdb.Split('\n').Count(l => l.StartsWith("CREATE TABLE")));
        }
    }

    [Fact]
    public void Scan_is_copied_to_the_store_through_the_drive()
    {
        using (Machine m = new Machine())
        {
            // Settings point uncp at the share and ndrv at the drive path, so the run is expected
            // to map the drive, copy to inv\ZTHOST and disconnect.
            m.Settings();
            // SWInst.log in the program folder is expected to be copied along with the scan.
            File.WriteAllText(Path.Combine(m.App, "SWInst.log"), "installed");
            m.Host.Run("taltadex.exe");
            string store = Path.Combine(m.Share, "inv", "ZTHOST");
            foreach (string f in new[] { "ZTHosts.dat", "Services.dat", "ZTasks.dat", "_SQL.txt", "_PGS.txt", "_CDB.txt", "SWInst.log" })
                Assert.Equal(File.ReadAllText(Path.Combine(m.App, f)), File.ReadAllText(Path.Combine(store, f)));
            // 14 tables, 3 scripts and SWInst.log make 18 files; taltadex.log is not among them.
            Assert.Equal(18, Directory.GetFiles(store).Length);
            Assert.Contains("Copy DAT OK ...", File.ReadAllText(Path.Combine(m.App, "taltadex.log")));
            // After the run the drive path is neither a file nor a folder.
            Assert.False(File.Exists(m.Drive) || Directory.Exists(m.Drive));   // disconnected again
        }
    }

    [Fact]
    public void Scan_is_not_copied_when_the_share_does_not_exist()
    {
        using (Machine m = new Machine())
        {
            m.Settings();
            // Without the share, mapping the drive fails; the run is expected to log error 67 and
            // leave no drive behind.
            Directory.Delete(m.Share);
            m.Host.Run("taltadex.exe");
            Assert.Contains("add_zdrv () failed ... Error: 67", File.ReadAllText(Path.Combine(m.App, "taltadex.log")));
            Assert.False(Directory.Exists(m.Drive));
        }
    }

    [Fact]
    public void Argument_counts_each_process_line_once_a_run_and_writes_nothing()
    {
        using (Machine m = new Machine())
        {
            // bash appears twice in one run but is expected to count once; the svchost line and
            // the idle line with an empty path are not expected to be counted.
            m.Write(@"wmi/Win32_Process.dat", "Caption|ExecutablePath|User|Domain",
                    "bash|/bin/bash|bob|WORK", "bash|/bin/bash|bob|WORK", "sh|/bin/sh|alice|WORK",
                    @"svchost.exe|C:\Windows\svchost.exe|SYSTEM|NT-AUTORITÄT", "idle||bob|WORK");
            string key = @"SOFTWARE\Dortavan\TaltaDex\Processes";
            Assert.Equal(0, m.Host.Run("taltadex.exe", "counters"));
            // The second run sees only bash, so its count grows to 2 while sh stays at 1.
            m.Write(@"wmi/Win32_Process.dat", "Caption|ExecutablePath|User|Domain", "bash|/bin/bash|bob|WORK");
            Assert.Equal(0, m.Host.Run("taltadex.exe", "counters"));

            // Each value name is caption|user|domain|path with a trailing bar, and the DWORD count
            // comes back as an int.
            Assert.Equal(2, m.Host.Get(0, key, "bash|bob|WORK|/bin/bash|"));
            Assert.Equal(1, m.Host.Get(0, key, "sh|alice|WORK|/bin/sh|"));
            // The empty name is expected among the value names, beside the two counters.
            Assert.Equal(new[] { "", "bash|bob|WORK|/bin/bash|", "sh|alice|WORK|/bin/sh|" }, m.Host.Names(0, key).OrderBy(n => n).ToArray());
            // Only the program itself matches taltadex.*: a counters run writes no log and no
            // tables.
            Assert.Equal(new[] { "taltadex.exe" }, Directory.GetFiles(m.App, "taltadex.*").Select(Path.GetFileName).ToArray());
            Assert.Empty(Directory.GetFiles(m.App, "*.dat"));
        }
    }
}
