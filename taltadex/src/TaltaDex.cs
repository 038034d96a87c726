/*
 * Collects an inventory of the local Windows machine into pipe-separated .dat files, one per table
 * in NAME, then writes SQL load and create-table scripts and copies everything to a per-host
 * folder. Main opens the log lp and runs set_host, the get_* collectors in table order, sql_in and
 * CopyDataFiles. Each step catches its own exceptions and logs OK or failed, so one failing step
 * does not stop the rest. Collector t writes WDIR + NAME[t] + ".dat" with TABS[t] as header
 * through the shared static writer fp, so NAME, TABS and COLS must stay aligned by index. Data
 * comes from WMI through the shared scope root and searcher WMI, from the registry through CReg,
 * and from ServiceController; any command-line argument runs only the process counter update in
 * get_ps.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;                            // für System.IO.StreamWriter
using System.Management;                    // für ManagementObject, SelectQuery, ManagementObjectSearcher

public class TaltaDex 
{
    /// <summary>
    /// Shared writer for every .dat and script file. Each method reassigns it inside its own using
    /// block, so only one file is open through it at a time and writer methods must not call each
    /// other while writing.
    /// </summary>
    static StreamWriter fp;
    /// <summary>
    /// Run log, opened only by a full run in Main. Every step writes an OK or failed line and
    /// flushes at once, so the log shows how far a run got even if the process ends early.
    /// </summary>
    static StreamWriter lp;
    static DateTimeHelper      mdat = new DateTimeHelper();
    /// <summary>
    /// WMI scope for the cimv2 namespace on the local machine ("." as host), shared by every WMI
    /// query here.
    /// </summary>
    static ManagementScope root = new ManagementScope("\\\\.\\root\\cimv2");
    
    /// <summary>
    /// Reassigned by each WMI-based collector before it calls Get(), so its value belongs to
    /// whichever collector ran last.
    /// </summary>
    static ManagementObjectSearcher WMI;
    
    /// <summary>
    /// Logs queried by get_el, in this order; each name also becomes the Typ column of its EventLog
    /// rows.
    /// </summary>
    static string [] ELOG = new string [] {"Application", "Installation", "Security", "System"};
    /*
       Table             Type                          
       --------------------------------------------------------------
      ZTHosts            Zscan zentral control table   {Host FirstScan}     
      Environment        string  name data             {Host Name Data}
      EventLog           error   name text             {Host Typ Data}
      HardWare           string  board system info     {Host Typ Name Data}
      Network            netzwerk ip4 ip6 mac          {Host Idx Name Data}
      Printers           string  PrintServer and Ports {Host Idx Name Port}
      Processes          process name user domain      {Host Name Owner Domain Path Version Count} 
      QuickFix           quick fix on target           {Host Idx Description InstalledOn}
      Services           service name service state   {Host Status ServiceName DisplayName}
      Software           install in ... software       {Host DisplayName Publisher DisplayVersion}
      Users              name and home         Profil  {Host Idx Data}
      Windows            OsVersion             SysInfo {Host Name Data}
      ZStatus            scan info             Zscan   {Host LastScan}
      ZTasks             Tasks to run          ZTasks  {Host Time TDay ShwTsk RepTsk Typ Tcmd}
    */
    static string [] NAME = new string [] {"ZTHosts",  "Environment" , "EventLog"   , "Hardware" ,
                                           "Network",  "Printers"    , "Processes"  , "QuickFix" , 
                                           "Services", "Software"    , "Users"      , "Windows"  ,
                                           "ZStatus" , "ZTasks"
                                          };
    /// <summary>
    /// Header lines of the .dat files, indexed like NAME: entry t is the first line of NAME[t].dat
    /// and the column list sql_in uses for COPY and CREATE TABLE. Example: index 10 (Users) gives
    /// Host|Idx|Data, and each row of get_us carries exactly those three fields.
    /// </summary>
    static string [] TABS = new string [] { "Host|FirstScan" ,      "Host|Name|Data" ,         "Host|Typ|Data"      , "Host|Typ|Name|Data"           ,
                                            "Host|Idx|Name|Data" ,  "Host|Idx|Name|Port" ,     "Host|Name|Owner|Domain|Path|Version|Count", "Host|Idx|Description|InstalledOn" ,
                                            "Host|Status|ServiceName|DisplayName" ,      "Host|DisplayName|Publisher|DisplayVersion"    ,
                                            "Host|Idx|Data" ,       "Host|Name|Data" ,         "Host|LastScan" , "Host|Time|TDay|ShwTsk|RepTsk|Typ|Tcmd"
                                           };
    /// <summary>
    /// SQL column types, paired by position with the fields of the TABS entry at the same index.
    /// sql_in splits both on '|' and zips them, so every entry needs as many fields as its TABS
    /// entry (Users: three names, three types). The Host type listed here is not used, because
    /// CREATE TABLE always writes Host with a reference to ZTHosts.
    /// </summary>
    static string [] COLS = new string [] { "CHAR (32)|CHAR (32)", "CHAR (32)|CHAR (32)|CHAR(512)" ,"CHAR (32)|CHAR (32)|CHAR(256)", "CHAR (32)|CHAR (32)|CHAR (32)|CHAR(256)",
                                            "CHAR (32)|CHAR (32)|CHAR (32)|CHAR(256)", "CHAR (32)|CHAR (32)|CHAR(256)|CHAR(256)", "CHAR (32)|CHAR (32)|CHAR (32)|CHAR (32)|CHAR (256)|CHAR (32)|CHAR (32)", "CHAR (32)|CHAR (32)|CHAR(256)|CHAR (32)" , 
                                            "CHAR (32)|CHAR (32)|CHAR(256)|CHAR(256)", "CHAR (32)|CHAR(256)|CHAR(256)|CHAR (32)",
                                            "CHAR (32)|CHAR (32)|CHAR(256)", "CHAR (32)|CHAR (32)|CHAR(256)", "CHAR (32)|CHAR (32)", "CHAR (32)|CHAR (32)|CHAR (32)|CHAR (2)|CHAR (2)|CHAR (32)|CHAR (256)"                                                                                                                                                                                     
                                              }; 
    /// <summary>
    /// Taken from the COMPUTERNAME environment variable; it leads every data row and names the
    /// per-host folders in the scripts and on the target drive.
    /// </summary>
    static string HOST = Environment.GetEnvironmentVariable("COMPUTERNAME");
    /// <summary>
    /// Folder of the executable. All .dat, log and script files are written here and read back from
    /// here by CopyDataFiles.
    /// </summary>
    static string WDIR = AppDomain.CurrentDomain.BaseDirectory;
    
    /// <summary>
    /// Only the year check below returns 1; every other path, including an exception caught here,
    /// returns 0.
    /// </summary>
    public static int Main(string[] args)
    {
        string lfil = WDIR + "taltadex.log";
        try
        {
        // Any argument selects the quiet branch: only get_ps runs, with w false. It updates the
        // process counters in the registry, writes no .dat file and never touches lp, which stays
        // unopened in that mode.
        if (args.Length == 0)
        {
           // StreamWriter(path) overwrites an existing file, so the log holds only the current
           // run.
           lp = new StreamWriter(lfil);
           lp.WriteLine("{0} {1} Logfile  OK ...",mdat.get_date(0),mdat.get_time(2));   lp.Flush();
           // When mdat reports a year above the fixed limit, the run ends with exit code 1 after
           // logging, before any collector runs.
           if (mdat.get_year() > 2030)
           {
               lp.WriteLine("  TaltaDex is out of License!\n  Get a new Version from http://www.inventory-updates.example/"); 
               lp.Flush();
               return 1;
           }
           // ZTHosts.dat is the parent table: in the generated schema every other table's Host
           // references it.
           set_host();
           // Each collector receives the index of its table in NAME and TABS, so these numbers
           // must match those arrays.
           get_ev(1);                       // Environment
           get_el(2);                       // Eventlog
           get_hw(3);                       // Hardware
           get_nw(4);                       // Network
           get_pn(5);                       // Printers
           // true makes get_ps export Processes.dat and log its result. The counts it exports
           // accumulate over all runs on this machine, quiet runs included.
           get_ps(6 ,true);                 // Processes
           get_qf(7);                       // QuickFix
           get_sc(8);                       // Services 
           get_sw(9);                       // Software
           get_us(10);                      // Users
           get_ws(11);                      // Windows
           get_zs(12);                      // ZStatus
           get_zt(13);                      // ZTasks
           // Must run before CopyDataFiles, which copies the three script files written here.
           sql_in();
           CopyDataFiles();
           // Close also flushes lines that were written without a Flush, such as the add_zdrv
           // failure line in CopyDataFiles.
           lp.Close();
        }
        else get_ps(6 ,false);              // Processes
      }
      catch (Exception ex)
      {
            // Errors that escape every step, such as failing to create the log, can only go to the
            // console, since lp may not exist.
            Console.WriteLine(ex.Message);
      }

      // A full run returns 0 even when some collectors failed. Those failures appear only in
      // taltadex.log.
      return 0;
    }
    /// <summary>
    /// Writes ZTHosts.dat: the header and one row with the host and the current date and time
    /// (get_time(1)), loaded as FirstScan. Each full run writes a new time; get_zs uses the same
    /// format for LastScan.
    /// </summary>
    public static void set_host()
    {
        string file = WDIR + NAME[0] + ".dat";
        string resp;
        try
        {
            using (fp = new StreamWriter(file))
            {
                 fp.WriteLine(TABS[0])    ;    fp.Flush();      // Header
                 resp = HOST + "|" + mdat.get_date(0) + " " + mdat.get_time(1);  
                fp.WriteLine(resp)   ;    fp.Flush();      // content
            }         
            lp.WriteLine("{0} {1} ZTHosts  OK ...",mdat.get_date(0),mdat.get_time(2));    lp.Flush();
         }
         catch (Exception ex)
            {
               lp.WriteLine("{0} {1} {2} ZTHost failed ...",mdat.get_date(0),mdat.get_time(2),ex.Message);  lp.Flush();
            }

    }
    /// <summary>
    /// Exports the system-wide environment variables, those WMI lists under UserName
    /// '&lt;SYSTEM&gt;', as Host|Name|Data rows.
    /// </summary>
    public static void get_ev(int t)                    // Environment
    {
        WMI = new ManagementObjectSearcher(root, new ObjectQuery("SELECT * FROM Win32_Environment WHERE UserName = '<SYSTEM>'"));
        string file = WDIR + NAME[t] + ".dat";
        string resp;
        try
        {       
             using (fp = new StreamWriter(file))
             {
                 fp.WriteLine(TABS[t])    ;    fp.Flush();      // Header
                 foreach (ManagementObject obj in WMI.Get())
                 {
                     resp = HOST + "|" + obj["Name"]+ "|" + obj["VariableValue"]; 
                     // Backslashes become forward slashes, as in the other collectors that export
                     // paths. Example: C:\Windows is written as C:/Windows.
                     resp = resp.Replace('\\' , '/');
                     fp.WriteLine(resp)   ;         // content
                 }
             }
             lp.WriteLine("{0} {1} GetEnvrm OK ...",mdat.get_date(0),mdat.get_time(2));   lp.Flush();
         }
         catch (Exception ex)
         {
            lp.WriteLine("{0} {1} {2} GetEnvrm failed ...",mdat.get_date(0),mdat.get_time(2),ex.Message);  lp.Flush();
         }
    }           
    /// <summary>
    /// For each log in ELOG, queries only error events (EventType 1) and writes one row per
    /// distinct message text, with the log name in Typ.
    /// </summary>
    public static void get_el(int t)                    // EventLog
    {
        List<string> lins = new List<string>();
        string file = WDIR + NAME[t] + ".dat";
        string resp;
        string emsg;
        int i;
        int k;
        bool isnew = true;
        try
        {       
             using (fp = new StreamWriter(file))
             {
                 fp.WriteLine(TABS[t]);      fp.Flush();      // Header
                 for (i = 0; i < ELOG.Length; i++)
                 {
                     WMI = new ManagementObjectSearcher(root, 
                                                        new SelectQuery("SELECT Message FROM Win32_NTLogEvent WHERE Logfile = '" + ELOG[i] + "' AND EventType='1'"));
                     foreach (ManagementObject obj in WMI.Get())
                     {
                         if (obj["Message"] != null)
                         {
                             isnew = true;
                             emsg = obj["Message"].ToString();
                             // Quotes are removed, CR is dropped, and LF and tab become spaces, so
                             // each message fits on one line of the .dat file; pipes inside the
                             // text are kept.
                             emsg = emsg.Replace("\"" , "");
                             emsg = emsg.Replace("\r" , "");
                             emsg = emsg.Replace("\n" , " ");
                             emsg = emsg.Replace("\t" , " ");
                             // Each message is compared with every earlier kept message of the
                             // same log, so the work grows with the square of the number of
                             // distinct messages.
                             for (k = 0; k < lins.Count; k++)
                             {
                                 if (String.Compare(emsg , lins[k]) == 0) isnew = false;
                             }
                             if (isnew)
                             {
                                 lins.Add(emsg);
                                 // The duplicate test above compares the full text; only the
                                 // written copy is cut to 200 characters.
                                 if (emsg.Length >= 200) emsg = emsg.Substring(0 , 200);
                                 resp = HOST + "|" + ELOG[i] + "|" + emsg; 
                                 fp.WriteLine(resp)   ;        // content
                             }
                         }
                     }
                     // lins is cleared per log, so a message that appears in two logs is written
                     // once under each.
                     lins.Clear();
                 }
             }
             lp.WriteLine("{0} {1} GetEvLog OK ...",mdat.get_date(0),mdat.get_time(2));   lp.Flush();
         }
         catch (Exception ex)
         {
            lp.WriteLine("{0} {1} {2} GetEvLog failed ...",mdat.get_date(0),mdat.get_time(2),ex.Message);  lp.Flush();
         }
    }           
    /// <summary>
    /// Writes Host|Typ|Name|Data rows for board, BIOS, CPU, memory, system and video. Values come
    /// from registry keys under HARDWARE, except the memory size, which comes from
    /// Win32_ComputerSystem.
    /// </summary>
    public static void get_hw(int t)                    // Hardware
    {
        WMI = new ManagementObjectSearcher(root, new ObjectQuery("SELECT * FROM Win32_ComputerSystem"));
        CReg creg = new CReg(0);                        // HKLM
        double msz = 0;
        string file = WDIR + NAME[t] + ".dat";
        string resp;    
        string hkey;
        string prsk;
        int cpos;
        try
        {
             using (fp = new StreamWriter(file))
             {
                 fp.WriteLine(TABS[t])    ;    fp.Flush();      // Header
                 hkey = "HARDWARE\\DESCRIPTION\\System\\BIOS";
                 resp = HOST + "|Board|Manufacturer|" + creg.get_sval(hkey , "BaseBoardManufacturer");   fp.WriteLine(resp)   ;          // content
                 resp = HOST + "|Board|Product|"      + creg.get_sval(hkey , "BaseBoardProduct");        fp.WriteLine(resp)   ;          // content
                 resp = HOST + "|Board|Version|"      + creg.get_sval(hkey , "BaseBoardVersion");        fp.WriteLine(resp)   ;          // content
                 resp = HOST + "|BIOS|ReleaseDate|"   + creg.get_sval(hkey , "BIOSReleaseDate");         fp.WriteLine(resp)   ;          // content
                 resp = HOST + "|BIOS|SystemVersion|" + creg.get_sval(hkey , "SystemVersion");           fp.WriteLine(resp)   ;          // content
                 resp = HOST + "|BIOS|Vendor|"        + creg.get_sval(hkey , "BIOSVendor");              fp.WriteLine(resp)   ;          // content
                 resp = HOST + "|BIOS|Version|"       + creg.get_sval(hkey , "BIOSVersion");             fp.WriteLine(resp)   ;          // content
                 hkey = "HARDWARE\\DESCRIPTION\\System\\CentralProcessor\\0";                                                                 
                 prsk = creg.get_sval(hkey , "ProcessorNameString");
                 // Both CPU rows are written only when ProcessorNameString is non-empty; the name
                 // is trimmed of surrounding spaces first.
                 if (prsk.Length > 0)
                 {
                     prsk = prsk.Trim();
                     resp = HOST + "|CPU|ProcessorNameString|" + prsk;                  fp.WriteLine(resp)   ;          // content
                     resp = HOST + "|CPU|VendorIdentifier|" + creg.get_sval(hkey , "VendorIdentifier");  fp.WriteLine(resp)   ;        // content
                 }
                 // Each instance overwrites msz, so with several instances the last one counts.
                 foreach (ManagementObject obj in WMI.Get())
                   msz=System.Convert.ToDouble(obj["TotalPhysicalMemory"]);
                 // Bytes are divided by 2^30, and the integer part of the result plus one is
                 // written. Example: 17,079,869,440 bytes is about 15.9, plus one is 16.9, which
                 // is written as 16 GB.
                 msz = msz / 1073741824.0;
                 resp = HOST + "|Memory|Size|" + ((int)(msz + 1)).ToString() + " GB";   fp.WriteLine(resp)   ;          // content
                 hkey = "HARDWARE\\DESCRIPTION\\System\\BIOS";
                 resp = HOST + "|System|Manufacturer|" + creg.get_sval(hkey , "SystemManufacturer");   fp.WriteLine(resp)   ;          // content
                 resp = HOST + "|System|ProductName|"  + creg.get_sval(hkey , "SystemProductName");   fp.WriteLine(resp)   ;          // content
                 hkey = "HARDWARE\\DEVICEMAP\\VIDEO";                                                
                 prsk = creg.get_sval(hkey , "\\Device\\Video0");
                 if (prsk.Length > 0)
                 {
                     // The value of \Device\Video0 is taken as a registry path, and the part from
                     // System onward is read as a key below the hive of creg. If System does not
                     // occur, IndexOf gives -1 and Substring throws. The step is then logged as
                     // failed, with the rows before this point already written.
                     cpos = prsk.IndexOf("System");
                     hkey = prsk.Substring(cpos);
                     resp = HOST + "|Video|Driver Description|" + creg.get_sval(hkey , "DriverDesc");       fp.WriteLine(resp)   ;          // content
                     resp = HOST + "|Video|Driver Version|"     + creg.get_sval(hkey , "DriverVersion");    fp.WriteLine(resp)   ;          // content
                } 
             }
             lp.WriteLine("{0} {1} Hardware OK ...",mdat.get_date(0),mdat.get_time(2));  
             lp.Flush();
         }
         catch (Exception ex)
         {
            lp.WriteLine("{0} {1} {2} Hardware failed ...",mdat.get_date(0),mdat.get_time(2),ex.Message); 
            lp.Flush();
         }
    }           
    /// <summary>
    /// Leaves writing Network.dat to CNet.get_info. A non-empty cnet.serr afterwards is logged as a
    /// network error instead of OK, while an exception is logged as failed.
    /// </summary>
    public static void get_nw(int t)                    // Network
    {
        CNet   cnet = new CNet();
        string file   = WDIR + NAME[t] + ".dat";
        try
        {
            cnet.get_info(file);
            if (cnet.serr.Length == 0)  lp.WriteLine("{0} {1} Network  OK ...",mdat.get_date(0),mdat.get_time(2));  
            else                        lp.WriteLine("{0} {1} Network Error {2}",mdat.get_date(0),mdat.get_time(2), cnet.serr);  
             lp.Flush();
        }
        catch (Exception ex)
        {
            lp.WriteLine("{0} {1} {2} Network failed ...",mdat.get_date(0),mdat.get_time(2),ex.Message);  
            lp.Flush();
        }
    }        
    /// <summary>
    /// Lists the subkeys of the Print\Printers key and writes Host|Idx|Name|Port rows from each
    /// subkey's Name and Port values, sorted.
    /// </summary>
    public static void get_pn(int t)                    // Printers
    {
        CReg   creg = new CReg(0);                        // HKLM
        string file = WDIR + NAME[t] + ".dat";
        string hkey;
        string subk;
        string pnam;
        string port;
        List<string> lins = new List<string>();
        int i = 0;
        try
        {
             hkey = "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\Print\\Printers";
             using (fp = new StreamWriter(file))
             {
                 fp.WriteLine(TABS[t])    ;    fp.Flush();      // Header
                 // enm_skey fills CReg.sarr with the subkey names. The list is static and shared
                 // by all CReg objects, so it is cleared once it has been read.
                 creg.enm_skey(hkey);
                 for (int k = 0; k < CReg.sarr.Count; k++)
                 {
                     subk = hkey  + "\\" +  CReg.sarr[k];
                     pnam = creg.get_sval(subk , "Name");  
                     port = creg.get_sval(subk , "Port");
 					 // Idx follows the enumeration order and is set before sorting. The sort
 					 // compares whole rows as text, so with eleven printers Idx 10 sorts before
 					 // Idx 2.
 					 lins.Add(HOST + "|" + i.ToString() + "|" + pnam + "|" + port);
					 i++;
                 }
                 CReg.sarr.Clear();
                 lins.Sort();
                 foreach (string pstr in lins) fp.WriteLine(pstr); 
            }
            lp.WriteLine("{0} {1} Printers OK ...",mdat.get_date(0),mdat.get_time(2));    lp.Flush();
         }
         catch (Exception ex)
         {
            lp.WriteLine("{0} {1} {2} Printers failed ...",mdat.get_date(0),mdat.get_time(2),ex.Message);  lp.Flush();
         }
    }        
    /// <summary>
    /// Counts, across runs, how often each distinct process line was seen. The counters are numeric
    /// registry values under hkey whose names are the lines themselves. Each call adds at most one
    /// per line, however many instances run, and with w true the counters are then exported to
    /// Processes.dat.
    /// </summary>
    public static void get_ps(int t , bool w)           // Processes
    {
        CReg creg = new CReg(0);
        // GetOwner returns the owner's user and domain through this two-element array, which
        // InvokeMethod fills in place.
        string[] param = new string[]{"" , ""};
        string file = WDIR + NAME[t] + ".dat";
        string resp = "";
        string ppth;
	    string hkey = "SOFTWARE\\Dortavan\\TaltaDex\\Processes";
		int cint;
	    FileVersionInfo      pVersionInfo;
		List<string>         lins = new List<string>();
		int i;
		bool isnew = true;
        try
        {
          WMI = new ManagementObjectSearcher(root, new ObjectQuery("SELECT * FROM Win32_Process"));
          // The default value of the key (empty name) receives the time of this run.
          creg.set_sval(hkey , "" , mdat.get_date(0) + " - " + mdat.get_time(2));
          foreach(ManagementObject obj in WMI.Get()) 
          {
               obj.InvokeMethod("GetOwner" , param);
               if (param.Length == 2)
               {
                 if (obj["ExecutablePath"] != null)
                 {
                    ppth = obj["ExecutablePath"].ToString();
                    if (File.Exists(ppth))
                    {
                       pVersionInfo = FileVersionInfo.GetVersionInfo(ppth);
                       resp = "";
                       if (pVersionInfo.FileVersion != null)
                       {
                          resp = pVersionInfo.FileVersion;
                          // The version is cut before an opening parenthesis, which also drops the
                          // space in front of it. Example: in 10.0.1 (build) the '(' is at 7, so
                          // Substring(0, 6) keeps 10.0.1.
                          if (resp.IndexOf('(') > 0) resp = resp.Substring(0 , resp.IndexOf('(') - 1);
                       }
                       // The line Caption|user|domain|path|version becomes a registry value name;
                       // the export adds Host in front and the count behind, filling the seven
                       // Processes columns.
                       resp = obj["Caption"].ToString() +"|"+ param[0] +"|"+ param[1] +"|"+ ppth + "|" + resp;
                    }
                    else
                    {
                       // For a path whose file does not exist, the row keeps the path and leaves
                       // the version empty.
                       resp = obj["Caption"].ToString() +"|"+ param[0] +"|"+ param[1] +"|"+ ppth + "|";
                    }
					// Lines containing any of these texts are dropped. Because the user and domain
					// fields are enclosed by pipes, this also drops every process whose user or
					// domain is exactly SYSTEM.
					if (resp.IndexOf("|Font Driver Host") < 0 && 
					    resp.IndexOf("|NT-AUTO")          < 0 &&  
						resp.IndexOf("|SYSTEM|")          < 0 && 
						resp.IndexOf("|Window Manager")   < 0)
					{
					   isnew = true;
					   // The search stops at the first match, so each distinct line is kept once
					   // per run.
					   for (i = 0 ; isnew && i < lins.Count ; i++)
					   {
						   if (String.Compare(lins[i] , resp) == 0) isnew = false;
					   }
                       if (isnew) lins.Add(resp);
					}
                 }
               }             
          }
		       // A get_dval result of -1 is taken as no value yet, and the counter starts at 1. A
		       // positive counter grows by one and wraps back to 1 after 1,000,000. A stored 0 is
		       // left unchanged and is never exported.
		       lins.Sort();
		       for (i = 0 ; i < lins.Count ; i++)
		       {
		          cint = creg.get_dval(hkey , lins[i]);
		          if (cint == -1)
		          {
		             creg.set_dval(hkey , lins[i] , 1);
		          }
		          if (cint > 0)
		          {
		             cint++;
                     if (cint > 1000000) cint = 1;
		             creg.set_dval(hkey , lins[i] , (uint)cint);
		          }
		       }
               lins.Clear();
          // Quiet runs stop here, with the counters updated but no file and no log line.
          if (w)
          {
             using (fp = new StreamWriter(file))
             {
                fp.WriteLine(TABS[t])    ;    fp.Flush();      // Header
                // enm_rval fills CReg.sarr with the value names under hkey; only names whose
                // get_dval is positive are written.
                creg.enm_rval(hkey);
                for (i = 0; i < CReg.sarr.Count; i++)
                {
                   cint = creg.get_dval(hkey , CReg.sarr[i]);
                   if (cint > 0)
                   {
                      fp.WriteLine(HOST + "|" + CReg.sarr[i] + "|" + cint.ToString())  ;          // content
                   }
                }
             }
             lp.WriteLine("{0} {1} Process  OK ...",mdat.get_date(0),mdat.get_time(2));    
             lp.Flush();
          }
        }
        catch (Exception ex)
        {
            // Logged only when w is true, because in a quiet run lp was never opened.
            if (w)
            {
             lp.WriteLine("{0} {1} {2} Process  failed ...",mdat.get_date(0),mdat.get_time(2),ex.Message);    
             lp.Flush();
            }
        }
    }        
    /// <summary>
    /// Writes installed hotfixes as Host|Idx|Description|InstalledOn, with the HotFixId in the Idx
    /// column.
    /// </summary>
    public static void get_qf(int t)                    // QuickFix
    {
        WMI = new ManagementObjectSearcher(root, new ObjectQuery("SELECT * FROM Win32_QuickFixEngineering"));
        string[] q;
        string file = WDIR + NAME[t] + ".dat";
        string resi;
        string resd;
        char[] sep ={'/'};
    //  Zeitstempel wird zu 7/8/2009 und ist so nicht physisch aufsteig sortierbar
        try
        {
            using (fp = new StreamWriter(file))
           {
              fp.WriteLine(TABS[t])    ;    fp.Flush();      // Header
              foreach(ManagementObject qobj in WMI.Get()) 
              {
                 // A missing InstalledOn reads as empty, so the length test below skips only
                 // that entry.
                 resi = (string)qobj["InstalledOn"] ?? "";
                 q = resi.Split(sep);
                 // A value of three slash-separated parts (month, day, year) becomes year.MM.DD,
                 // with month and day padded to two digits, so the column sorts as text in date
                 // order. Example: parts 3 and 14 with a four-digit year give year.03.14. A part
                 // that is not a number makes Convert throw, and the whole step is logged as
                 // failed.
                 if (q.Length == 3) resi = string.Format("{0,4}.{1,2:00}.{2,2:00}" , q[2] , Convert.ToInt32(q[0]) , Convert.ToInt32(q[1]));
                 // Only values of exactly ten characters are written, which drops entries of any
                 // other shape, such as a year that is not four digits.
                 if (resi.Length == 10)
                 {
                    resd = HOST + "|" + qobj["HotFixId"]+ "|" + qobj["Description"]+ "|" + resi;
                    fp.WriteLine(resd)   ;         // content
                 }
              }   
           }                     
           lp.WriteLine("{0} {1} QuickFix OK ...",mdat.get_date(0),mdat.get_time(2));    lp.Flush();
        }
         catch (Exception ex)
         {
            lp.WriteLine("{0} {1} {2} QuickFix failed ...",mdat.get_date(0),mdat.get_time(2),ex.Message);  lp.Flush();
         }
    }        
    /// <summary>
    /// Writes every service with its status, service name and display name, in the order
    /// GetServices returns them. Status is written as the enum name, such as Running or Stopped.
    /// </summary>
    public static void get_sc(int t)                    // Services
    {
        string file = WDIR + NAME[t] + ".dat";
        string resi;
        try
        {   
            System.ServiceProcess.ServiceController [] services = System.ServiceProcess.ServiceController.GetServices(); 
           using (fp = new StreamWriter(file))
           {
               fp.WriteLine(TABS[t])    ;    fp.Flush();      // Header
           foreach(System.ServiceProcess.ServiceController dienst in services)
           {
               resi = HOST + "|" + dienst.Status + "|" + dienst.ServiceName + "|" + dienst.DisplayName;
               fp.WriteLine(resi)   ;   
           }
           }
           lp.WriteLine("{0} {1} Services OK ...",mdat.get_date(0),mdat.get_time(2));    lp.Flush();
       }
         catch (Exception ex)
         {
            lp.WriteLine("{0} {1} {2} Services failed ...",mdat.get_date(0),mdat.get_time(2),ex.Message);  lp.Flush();
         }
    }          
    /// <summary>
    /// Lists installed programs from the Uninstall key, and on a 64-bit OS also from its
    /// WOW6432Node twin. Both are merged into one sorted list of
    /// Host|DisplayName|Publisher|DisplayVersion.
    /// </summary>
    public static void get_sw(int t)                    // Software
    {
        CReg   creg = new CReg(0);                        
        string file = WDIR + NAME[t] + ".dat";
        string hkey;
        string subk;
        string DisN;
        string Publ;
        string DisV;
        List<string> lins = new List<string>();
        int            k;
        int            keyt = 1;    
        int h;
        try
        {
             hkey = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
             using (fp = new StreamWriter(file))
             {
                fp.WriteLine(TABS[t])    ;    fp.Flush();      // Header
                // keyt is the number of keys to scan: h 0 uses the native key and h 1 the
                // WOW6432Node key. hkey is switched at the top of the loop, so it names the right
                // key when enm_skey runs.
                if (Environment.Is64BitOperatingSystem) keyt = 2;
                for (h = 0 ; h < keyt ; h++)
                {
                if (h == 1) hkey = "SOFTWARE\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
                creg.enm_skey(hkey);
                // An enumeration error is logged, and the loop still goes on with whatever
                // CReg.sarr holds.
                if (creg.serr.Length > 0) 
                {
                    lp.WriteLine("{0} {1} {2}",mdat.get_date(0), mdat.get_time(2), creg.serr);    
                    lp.Flush();
                }
                for (k = 0; k < CReg.sarr.Count; k++)
                {
                     subk = hkey  + "\\" +  CReg.sarr[k];
                     // Only entries without a SystemComponent value (get_dval -1) are listed.
                     // Names that are empty or contain (KB are skipped too. A program registered
                     // in both keys yields two identical rows.
                     if (creg.get_dval(subk , "SystemComponent") == -1)
                     {
                         DisN = creg.get_sval(subk , "DisplayName");    
                         Publ = creg.get_sval(subk , "Publisher");     
                         DisV = creg.get_sval(subk , "DisplayVersion"); 
                         if (DisN.Length > 0 && !DisN.Contains("(KB")) lins.Add(HOST + "|" + DisN + "|" + Publ + "|" +  DisV);
                     }
                }
                CReg.sarr.Clear();
                }
                lins.Sort();
                foreach (string pstr in lins) fp.WriteLine(pstr); 
               }
               lp.WriteLine("{0} {1} Software OK ...",mdat.get_date(0),mdat.get_time(2));   lp.Flush();
         }
         catch (Exception ex)
         {
            lp.WriteLine("{0} {1} {2} Software failed ...",mdat.get_date(0),mdat.get_time(2),ex.Message);  lp.Flush();
         }
    }        
    /// <summary>
    /// Writes the profile image paths from ProfileList as Host|Idx|Data rows, with forward slashes.
    /// </summary>
    public static void get_us(int t)                    // Users
    {
        CReg   creg = new CReg(0);                     
        List<string> lins = new List<string>();
        string file = WDIR + NAME[t] + ".dat";
        string hkey;
        string subk;
        string resp;
        int            i;
        int            k = 0;
        try
        {
           using (fp = new StreamWriter(file))
           {
               fp.WriteLine(TABS[t])    ;    fp.Flush();      // Header
               hkey= "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\ProfileList";
               creg.enm_skey(hkey);
               for (i = 0; i < CReg.sarr.Count; i++)
               {
                     subk = hkey  + "\\" +  CReg.sarr[i];
                     resp = creg.get_sval(subk , "ProfileImagePath");    
                     // The built-in system accounts (SIDs of 8 characters, S-1-5-18 to S-1-5-20)
                     // and profiles whose image path contains \WINDOWS or \Windows are excluded.
                     // k counts only the profiles that are kept, so Idx has no gaps.
                     if (CReg.sarr[i].Length > 8 && !(resp.Contains("\\WINDOWS")) && !(resp.Contains("\\Windows"))) lins.Add(HOST + "|" + k++ + "|" + resp.Replace('\\' , '/'));
               }
               CReg.sarr.Clear();
               // Idx reflects the enumeration order, not the sorted order; the sort compares whole
               // rows as text.
               lins.Sort();
               foreach (string pstr in lins) fp.WriteLine(pstr); 
           }
            lp.WriteLine("{0} {1} Users    OK ...",mdat.get_date(0),mdat.get_time(2));   lp.Flush();
         }
         catch (Exception ex)
         {
            lp.WriteLine("{0} {1} {2} Users failed ...",mdat.get_date(0),mdat.get_time(2),ex.Message);  lp.Flush();
         }
    }          
    /// <summary>
    /// Writes version values from CurrentVersion, the OS bitness and every enabled optional feature
    /// (InstallState 1) as Host|Name|Data rows. Features are sorted by name and written under the
    /// name Feature.
    /// </summary>
    public static void get_ws(int t)                    // Windows
    {
        WMI = new ManagementObjectSearcher(root, new ObjectQuery("SELECT Name FROM Win32_OptionalFeature WHERE InstallState = 1"));
        CReg        creg = new CReg(0);                        // HKLM
        List<string> lins = new List<string>();
        string file = WDIR + NAME[t] + ".dat";
        string resp;    
        string hkey;
        try
        {
            using (fp = new StreamWriter(file))
            {
                fp.WriteLine(TABS[t])    ;    fp.Flush();      // Header
                hkey = "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion";
                // On a 64-bit OS creg.hive is set to 3 before the CurrentVersion values are read;
                // otherwise the hive chosen by new CReg(0) stays.
                if (Environment.Is64BitOperatingSystem) creg.hive = 3;
                resp = HOST + "|ProductId|" + creg.get_sval(hkey , "ProductId");        fp.WriteLine(resp)   ;          // content
                resp = HOST + "|ProductKey|" + creg.get_sval(hkey , "ProductKey");      fp.WriteLine(resp)   ;          // content
                resp = HOST + "|ProductName|" + creg.get_sval(hkey , "ProductName");    fp.WriteLine(resp)   ;          // content
                resp = HOST + "|ReleaseId|" + creg.get_sval(hkey , "ReleaseId");        fp.WriteLine(resp)   ;          // content
                resp = HOST + "|CurrentBuild|" + creg.get_sval(hkey , "CurrentBuild");  fp.WriteLine(resp)   ;          // content
                resp = HOST + "|SystemRoot|" + creg.get_sval(hkey , "SystemRoot");      fp.WriteLine(resp)   ;          // content
                if (Environment.Is64BitOperatingSystem)      resp = HOST + "|SystemTyp|64 Bit"; 
                else                                         resp = HOST + "|SystemTyp|32 Bit";  
                fp.WriteLine(resp)   ;          // content
                foreach (ManagementObject fobj in WMI.Get()) lins.Add((string)fobj["Name"]);
                lins.Sort();
                for (int i = 0; i < lins.Count; i++)
                {
                    resp = HOST + "|Feature|" + lins[i];
                    fp.WriteLine(resp) ;
                }  
            }
            lp.WriteLine("{0} {1} Windows  OK ...",mdat.get_date(0),mdat.get_time(2));    lp.Flush();
        }
          catch (Exception ex)
         {
            lp.WriteLine("{0} {1} {2} Windows failed ...",mdat.get_date(0),mdat.get_time(2),ex.Message);   
            lp.Flush();
         }
    }          
    /// <summary>
    /// Writes ZStatus.dat with one row holding the time of this scan as LastScan, in the same
    /// format as FirstScan in ZTHosts.
    /// </summary>
    public static void get_zs(int t)                       // ZStatus 
    {
        CReg        creg = new CReg(0);                        // HKLM
        string file = WDIR + NAME[t] + ".dat";
        string resp;    
        try
        {
            using (fp = new StreamWriter(file))
            {
                  fp.WriteLine(TABS[t])    ;    fp.Flush();      // Header
                  resp = HOST + "|" + mdat.get_date(0) + " " + mdat.get_time(1);  
                  fp.WriteLine(resp)   ;    
           }         
           lp.WriteLine("{0} {1} ZStatus  OK ...",mdat.get_date(0),mdat.get_time(2));    
           lp.Flush();
        }
          catch (Exception ex)
         {
            lp.WriteLine("{0} {1} {2} ZStatus failed ...",mdat.get_date(0),mdat.get_time(2),ex.Message);  
            lp.Flush();
         }
    }    
    
    /// <summary>
    /// Exports each task subkey of the ZTasks key as one row. The subkey name fills the Time column
    /// and the weekdays decoded from tday fill TDay. The numbers bsw, trp and typ fill ShwTsk,
    /// RepTsk and Typ, and tcmd follows with forward slashes.
    /// </summary>
    public static void get_zt(int t)                       // ZTasks 
    {
        CReg        creg = new CReg(0);                        // HKLM
        string file = WDIR + NAME[t] + ".dat";
        string resp;    
        string resh;
        string subk;
        string days;
        string cmdl;
        int    i;
        int    j;
        int    peri;
        int    forw;
        int    rept;
        int    typ;
        try
        {
            using (fp = new StreamWriter(file))
            {
                  fp.WriteLine(TABS[t])    ;    fp.Flush();      // Header
                  resh = "SOFTWARE\\Dortavan\\ZTSvc\\ZTasks";
                  creg.enm_skey(resh);
                  for (j = 0 ; j < CReg.sarr.Count ; j++)
                  {
                     subk = resh + "\\" + CReg.sarr[j];
                     forw = creg.get_dval(subk , "bsw");
                     cmdl = creg.get_sval(subk , "tcmd");
                     peri = creg.get_dval(subk , "tday");
                     rept = creg.get_dval(subk , "trp");
                     typ  = creg.get_dval(subk , "typ");
                     days = "";
                     // tday is a weekday bit mask (Mo 1, Tu 2, We 4 ... Su 64): a weekday is
                     // appended when its bit i is set. Example: tday 5 lists Mo and We.
                     for (i = 0; i < 7; i++) if (peri > 0 && (peri & (1 << i)) != 0) days = days + mdat.get_wday(i) + " "; 
                     // Each weekday in days is followed by a space, so a non-empty field ends with
                     // a space; a tday of zero or below leaves the field empty.
                     resp = HOST + "|" + CReg.sarr[j] + "|" + days + "|" + forw +
                                                           "|" + rept +
                                                           "|" + typ  +
                                                           "|" + cmdl.Replace('\\' , '/');
                     fp.WriteLine(resp);    
                  }
                  CReg.sarr.Clear();
           }         
           lp.WriteLine("{0} {1} ZTasks   OK ...",mdat.get_date(0),mdat.get_time(2));    
           lp.Flush();
        }
         catch (Exception ex)
         {
            lp.WriteLine("{0} {1} {2} ZTasks failed ...",mdat.get_date(0),mdat.get_time(2),ex.Message);  
            lp.Flush();
         }
    }    
    // ***
    // *** Write SQL input .bat and SQL create table script -- single host scan only --
    // ***
    public static void sql_in()                         // SQL Preparation
    {
        // Writes three scripts into the base folder: _SQL.txt with LOAD DATA statements, _PGS.txt
        // with COPY statements, and _CDB.txt, which drops and recreates all tables. Both load
        // scripts load ZTHosts first, then delete this host's rows from every other table, then
        // load those tables from the per-host .dat files. A rerun therefore replaces the host's
        // rows instead of adding to them.
        string[] p = new string[7];
        string[] q = new string[7];
        string       file  = AppDomain.CurrentDomain.BaseDirectory;
        string       resp;    
        string       resh;    
        // Matches the .dat layout: fields are split by '|', lines end with CRLF as WriteLine
        // writes them on Windows, and IGNORE 1 LINES skips the TABS header each file starts with.
        string       resfix = "FIELDS TERMINATED BY '|' LINES TERMINATED BY '\\r\\n' IGNORE 1 LINES;";
        int          j;
        try
        {
            using (fp = new StreamWriter(file + "_SQL.txt"))
            {
              int cnt =          0;
              foreach (string tit in NAME)
              {
                  if (cnt == 0)
                  {
                      // The closing quote is part of resh, so the padding falls after it and the
                      // INTO TABLE parts line up. Example: Users.dat' has 10 characters and gets
                      // six spaces.
                      resh = tit + ".dat'";
                      while (resh.Length < 16) resh = resh + " ";
                      resp = String.Format("LOAD DATA LOCAL INFILE 'P:/inv/{0}/{1,-16} INTO TABLE {2,-11} " , HOST , resh , tit);
                      resp = resp + resfix;
                      fp.WriteLine(resp);  
                      fp.WriteLine("");  
                  }
                  else
                  {
                      resp = String.Format("DELETE FROM {0,-11} WHERE Host='{1}';" , tit , HOST);
                      fp.WriteLine(resp);  
                  } 
                  cnt++; 
              }
              fp.WriteLine("");  
              fp.Flush();  
              cnt = 0;
              foreach (string tit in NAME)
              {
                  if (cnt > 0)
                  {
                      resh = tit + ".dat'"; 
                      while (resh.Length < 16) resh = resh + " ";
                      resp = String.Format("LOAD DATA LOCAL INFILE 'P:/inv/{0}/{1,-16} INTO TABLE {2,-11} " , HOST , resh , tit);
                      resp = resp + resfix;
                      fp.WriteLine(resp);  
                  }
                  cnt++; 
              }  
            }
            lp.WriteLine("{0} {1} _SQL.txt OK ...",mdat.get_date(0),mdat.get_time(2));    lp.Flush();  
            using (fp = new StreamWriter(file + "_PGS.txt"))
            {
              int cnt =          0;
              foreach (string tit in NAME)
              {
                  if (cnt == 0)
                  {
                      resh = tit + ".dat'";
                      // Commas replace the pipes so that TABS[cnt] serves as the COPY column list,
                      // and CSV HEADER skips the header line. Example: Users gives
                      // (Host,Idx,Data).
                      resp = TABS[cnt];  resp = resp.Replace('|' , ',');
                      resp = String.Format("COPY {0} ({1}) FROM 'D:/ZTS/inv/{2}/{3} DELIMITER '|' CSV HEADER ENCODING 'UTF8';" , tit , resp , HOST , resh);
                      fp.WriteLine(resp);  
                      fp.WriteLine("");  
                  }
                  else
                  {
                      resp = String.Format("DELETE FROM {0,-11} WHERE Host='{1}';" , tit , HOST);
                      fp.WriteLine(resp);  
                  } 
                  cnt++; 
              }
              fp.WriteLine("");  
              fp.Flush();  
              cnt = 0;
              foreach (string tit in NAME)
              {
                  if (cnt > 0)
                  {
                      resh = tit + ".dat'"; 
                      while (resh.Length < 16) resh = resh + " ";
                      resp = TABS[cnt];  resp = resp.Replace('|' , ',');
                      // Same statement as for ZTHosts, with fields padded so the statements line
                      // up.
                      resp = String.Format("COPY {0, -11} ({1, -41}) FROM 'D:/ZTS/inv/{2}/{3,-16} DELIMITER '|' CSV HEADER ENCODING 'UTF8';" , tit , resp , HOST , resh);
                      fp.WriteLine(resp);  
                  } 
                  cnt++; 
              }  
            }
            lp.WriteLine("{0} {1} _PGS.txt OK ...",mdat.get_date(0),mdat.get_time(2));    lp.Flush();
            using (fp = new StreamWriter(file + "_CDB.txt"))
            {
               fp.WriteLine("/*");
               fp.WriteLine("# SQL Script to create the ZTS Database");
               fp.WriteLine("# use PostgreSQL or other SQL Databases");
               fp.WriteLine("");
               fp.WriteLine("  C:\\Program Files\\PostgreSQL\\15\\bin\\psql.exe -U postgres (Password postgres)");
               fp.WriteLine("  CREATE DATABASE ZTS;");
               fp.WriteLine("# exit with \\q and relogon to use new Database ZTS");
               fp.WriteLine("  C:\\Program Files\\PostgreSQL\\15\\bin\\psql.exe -U postgres -d zts");
               fp.WriteLine("# now use this script to create tables");
               fp.WriteLine("  \\i D:/ZTS/_CDB.txt");
               fp.WriteLine("*/");
               fp.WriteLine("");
               int cnt =          0;
               // Tables that reference ZTHosts (Host) are dropped first, and ZTHosts itself last.
               foreach (string tit in NAME)
               {
                 if (cnt > 0)
                 {
                      resp = "DROP TABLE " + tit + ";";
                      fp.WriteLine(resp);  
                 }
                   cnt++;
               }
               fp.WriteLine("DROP TABLE ZTHosts;");
               fp.WriteLine("");
               fp.WriteLine("CREATE TABLE ZTHosts (");
               fp.WriteLine("  Host      CHAR (32) PRIMARY KEY NOT NULL,");
               fp.WriteLine("  FirstScan CHAR (32)");
               fp.WriteLine(");");
               fp.WriteLine("");
               fp.Flush();  
               cnt = 0;
               foreach (string tit in NAME)
               {
                 if (cnt > 0)
                 {
                      resp = "CREATE TABLE " + tit + " (";
                      fp.WriteLine(resp);  
                   // p holds the column names and q the matching types. The loop writes every
                   // column but the last with a trailing comma, and the last is written after the
                   // loop without one. Example for Users: the Host line, then Idx with two spaces
                   // and CHAR (32) plus a comma, then Data with CHAR(256).
                   p = TABS[cnt].Split('|');
                   q = COLS[cnt].Split('|');
                   for (j = 0; j < p.Length-1 ; j++)
                   {
                       if (j == 0) fp.WriteLine("  Host CHAR (32) REFERENCES ZTHosts (Host),");
                       else
                       {
                           // Names of three letters get one extra space, so their types line up
                           // with four-letter names such as Data.
                           if (p[j].Length == 3) resp = "  " + p[j] + "  " + q[j] + ",";
                           else                  resp = "  " + p[j] + " " + q[j] + ",";
                           fp.WriteLine(resp);  
                       }
                   }
                     // After the loop, j equals p.Length - 1, the index of the last column.
                     resp = "  " + p[j] + " " + q[j];
                     fp.WriteLine(resp);  
                     fp.WriteLine(");");  
                     fp.WriteLine(""); 
                 }
                 cnt++;
               }
               fp.WriteLine("CREATE USER read;");   
               fp.WriteLine("ALTER  USER read WITH PASSWORD 'read';");  
               fp.Flush();
            }
            lp.WriteLine("{0} {1} _CDB.txt OK ...",mdat.get_date(0),mdat.get_time(2));    lp.Flush();  
         }
         catch (Exception ex)
         {
            lp.WriteLine("{0} {1} {2} sql_in () failed ...",mdat.get_date(0),mdat.get_time(2),ex.Message);  lp.Flush();
         }
    }                 
    /// <summary>
    /// Calls czts.add_zdrv and, when it returns 0, copies the NAME .dat files, the three scripts
    /// and SWInst.log from the base folder to NetworkDrive\inv\HOST\. Files already there are
    /// overwritten, and only source files that exist are copied.
    /// </summary>
    public static void CopyDataFiles()                         // Copy .dat to ZTS store
    {
        ZtsSync    czts = new ZtsSync();
        string  fon;
        string  fto;
        try
        {
            int err = czts.add_zdrv();
            // Any other result is logged together with czts.cerr, and nothing is copied.
            if (err == 0)
            {                 
                string dirf = czts.NetworkDrive + "\\" + "inv" + "\\" + HOST + "\\";
                // CreateDirectory also creates missing parent folders, so the first scan of a host
                // needs no prepared folder.
                if (!Directory.Exists(dirf)) Directory.CreateDirectory(dirf);
                foreach (string tit in NAME)
                {
                    fon = AppDomain.CurrentDomain.BaseDirectory + tit + ".dat";
                    // Each source path is echoed to the console, whether or not the file exists.
                    Console.WriteLine(fon);
                    fto = dirf + tit + ".dat";
                    if (File.Exists(fon))
                    {
                       File.Copy(fon , fto , true);
                    }
                }
                fon = AppDomain.CurrentDomain.BaseDirectory + "_CDB.txt";
                fto = dirf + "_CDB.txt";
                if (File.Exists(fon)) File.Copy(fon , fto , true);
                fon = AppDomain.CurrentDomain.BaseDirectory + "_PGS.txt";
                fto = dirf + "_PGS.txt";
                if (File.Exists(fon)) File.Copy(fon , fto , true);
                fon = AppDomain.CurrentDomain.BaseDirectory + "_SQL.txt";
                fto = dirf + "_SQL.txt";
                if (File.Exists(fon)) File.Copy(fon , fto , true);
                fon = AppDomain.CurrentDomain.BaseDirectory + "SWInst.log";
                fto = dirf + "SWInst.log";
                if (File.Exists(fon)) File.Copy(fon , fto , true);
               lp.WriteLine("{0} {1} Copy DAT OK ...",mdat.get_date(0),mdat.get_time(2));    lp.Flush();
                // Reached after all copies have succeeded; a failed copy disconnects in the catch.
                czts.del_zdrv();
            }
            else
               lp.WriteLine("{0} {1} add_zdrv () failed ... {2}",mdat.get_date(0),mdat.get_time(2),czts.cerr);
         }
         catch (Exception ex)
         {
            lp.WriteLine("{0} {1} {2} Copy DAT failed ...",mdat.get_date(0),mdat.get_time(2),ex.Message);  lp.Flush();
            czts.del_zdrv();
         }
    }          
}
