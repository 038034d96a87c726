/*
 * A window that edits a service's settings and its scheduled tasks in the local machine registry.
 * Tab 0 holds the service values under RKEY. Tab 1 shows one task at a time, where each task is a
 * subkey of RTSK named by its hh:mm run time. The constructor and Read_ZTasks load values into the
 * controls, Next_Click steps the shared index j, SNew_Click fills in hint defaults, and Save_Click
 * checks the selected tab and writes it back. Read_ZTasks and Next_Click share the static
 * CReg.sarr list and the fields j, n and skey.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZTS
{  
    /// <summary>
    /// Interaction logic for ztset.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Hive 0 opens HKEY_LOCAL_MACHINE, using the 64-bit registry view on a 64-bit OS.
        /// </summary>
        private CReg mreg = new CReg(0);
        private string RKEY = @"SOFTWARE\Dortavan\ZTSvc";         // REG SERVICE KEY
        private string RTSK = @"SOFTWARE\Dortavan\ZTSvc\ZTasks";  // REG TASKS KEY
        /// <summary>
        /// The full path of the task that is shown or being saved. Read_ZTasks, Next_Click and
        /// Save_Click each set it.
        /// </summary>
        private string skey = "";                                 // REG SUB   KEY
        /// <summary>
        /// The starting window height. Save_Click returns to it and then adds 40 to 120 pixels to
        /// show error text.
        /// </summary>
        private int YS = 0;    // INFO ZOS
        /// <summary>
        /// j is the index in CReg.sarr of the task on screen. It starts at 0.
        /// </summary>
        private int i, j;
        /// <summary>
        /// l is the password length, n the task count, th and tm are hours and minutes, and tr is
        /// the repeat time in minutes.
        /// </summary>
        private int l, n, th, tm, tr;

        public MainWindow()
        {
            // args[0] is the program path, so the first user argument is args[1]. Any argument
            // that contains "tab=1" opens the tasks tab.
            string[] args = Environment.GetCommandLineArgs();
            int     istab = 0;
            if (args.Length > 1) { if (args[1].Contains("tab=1")) istab = 1; }//=1 TASKS

            try
            {   int      k = mreg.get_dval(RKEY, "lock");
                int    tprc = mreg.get_dval(RKEY, "tprc");
                int   sday  = mreg.get_dval(RKEY, "sday");
                int    tmax = mreg.get_dval(RKEY, "tmax");
                int    trst = mreg.get_dval(RKEY, "trst");                
                    
                // Named controls can be used only after InitializeComponent. The registry reads
                // above don't need them.
                this.InitializeComponent();
                YS = (int)Application.Current.MainWindow.Height;
                
                uncp.Text = mreg.get_sval(RKEY, "uncp");
                ndrv.Text = mreg.get_sval(RKEY, "ndrv");
                user.Text = mreg.get_sval(RKEY, "user");               
                // Only the length of the stored password is read. The box shows that many
                // asterisks, so the stored text, plain or encrypted, never appears on screen.
                l = mreg.get_sval(RKEY, "pswd").Length;
                for (i = 0; i < l; i++) pswd.Text += '*';
                
                // A value of 0 or -1 shows a green hint instead. Save_Click finds the hint by its
                // words and does not write it.
                if (tmax > 0) { timi.Text = tmax.ToString(); }
                else          { timi.Foreground = Brushes.Green;
                                timi.Text = "Maximum Install Time [min]";}
                
                if (trst > -1)
                { th = trst / 100; tm = trst % 100;
                    if (tm < 10) timr.Text = th.ToString() + ":0" + tm.ToString();
                    else         timr.Text = th.ToString() + ":"  + tm.ToString();
                }
                else
                { timr.Foreground = Brushes.Green;
                  timr.Text     = "Reboot/Shutdown Time [hh:mm]";
                }

                if (sday > 0)
                {     if ((sday &  1) > 0) sdmo.IsChecked = true;
                      if ((sday &  2) > 0) sdtu.IsChecked = true;
                      if ((sday &  4) > 0) sdwe.IsChecked = true;
                      if ((sday &  8) > 0) sdth.IsChecked = true;
                      if ((sday & 16) > 0) sdfr.IsChecked = true;
                      if ((sday & 32) > 0) sdsa.IsChecked = true;
                      if ((sday & 64) > 0) sdso.IsChecked = true;
                }
                if (k == 1) clok.IsChecked = true;
                // A missing value is shown as "-1".
                mprc.Text = tprc.ToString();
                
                Read_ZTasks();
                mtab.SelectedIndex = istab;
            }
            catch (Exception e) { MessageBox.Show(e.Message); }
        }

        /// <summary>
        /// Read_ZTasks ()
        /// </summary>
        public void Read_ZTasks()
        {
            // tday stays 0 when no task is shown, so every weekday box ends up cleared.
            int  tday = 0;
            try
            { CReg.sarr.Clear();
              // If RTSK does not exist, enm_skey returns without adding anything, and n is 0.
              mreg.enm_skey(RTSK); n = CReg.sarr.Count;  
                
              // When j is not below n, the task fields keep their old text and only the user-type
              // box is checked.
              if (j < n)
              { tsks.Text  = "ZTasks (1 from " + n.ToString() + ")";
                // The subkey name is the task's time text, so it is shown in timf.
                skey       = RTSK + "\\" + CReg.sarr[j];                
                timf.Text  = CReg.sarr[j];
                tcmd.Text  = mreg.get_sval(skey, "tcmd");
                tday       = mreg.get_dval(skey, "tday");
                timt.Text  = mreg.get_dval(skey, "trp").ToString();
                // typ 0 checks the system box and typ 1 the user box. Any other value leaves both
                // boxes as they were.
                if (mreg.get_dval(skey, "typ") == 0) csys.IsChecked = true;
                if (mreg.get_dval(skey, "typ") == 1) cusr.IsChecked = true;
              }
              else cusr.IsChecked = true;
                
              // The boxes are cleared first, so days from the task shown before don't carry over.
              tdmo.IsChecked = tdtu.IsChecked = tdwe.IsChecked = tdth.IsChecked = tdfr.IsChecked = tdsa.IsChecked = tdso.IsChecked = false;
              if (tday > 0)
              {     if ((tday &  1) > 0) tdmo.IsChecked = true;
                    if ((tday &  2) > 0) tdtu.IsChecked = true;
                    if ((tday &  4) > 0) tdwe.IsChecked = true;
                    if ((tday &  8) > 0) tdth.IsChecked = true;
                    if ((tday & 16) > 0) tdfr.IsChecked = true;
                    if ((tday & 32) > 0) tdsa.IsChecked = true;
                    if ((tday & 64) > 0) tdso.IsChecked = true;
              }//tday
            }
            catch (Exception e) { MessageBox.Show(e.Message); }
        }//Read_ZTasks

        /// <summary>
        /// Next_Click ()
        /// </summary>
        /// <param name="o"></param>
        /// <param name="a"></param>
        public void Next_Click(object o, RoutedEventArgs a)
        {
            try
            { j++;
              // j wraps around. With n = 3 it goes 0, 1, 2, 0. With n = 0 it stays 0.
              if (j >= n) j = 0;
              Read_ZTasks();                                      // the task's weekdays too
              if (j <  n)
              { tsks.Text  = "ZTask (" + (j + 1).ToString() + " from " + n.ToString() + ")";
                skey       = RTSK + "\\" + CReg.sarr[j];
                timf.Text  = CReg.sarr[j];
                tcmd.Text  = mreg.get_sval(skey, "tcmd");
                timt.Text  = mreg.get_dval(skey, "trp").ToString();
                if (mreg.get_dval(skey, "typ") == 0) csys.IsChecked = true;
                if (mreg.get_dval(skey, "typ") == 1) cusr.IsChecked = true;
              }
            }
            catch (Exception e) { MessageBox.Show(e.Message); }
        }//Next_Click

        /// <summary>
        /// SNew_Click ()
        /// </summary>
        /// <param name="o"></param>
        /// <param name="a"></param>
        public void SNew_Click(object o, RoutedEventArgs a)
        {
            try 
            { timf.Foreground = Brushes.Green;
              timf.Text       = "ZTask Time to run [hh:mm]";
              timt.Foreground = Brushes.Green;
              timt.Text       = "ZTask Repeat Time [mm] (0 ... no repeat)";
              tcmd.Foreground = Brushes.Green;
              tcmd.Text       = "ZTask Command C:\\Windows\\Notepad.exe";
              // A new task defaults to user type and Monday to Friday.
              cusr.IsChecked  = true; tdmo.IsChecked = true; tdtu.IsChecked = true;
              tdwe.IsChecked  = true; tdth.IsChecked = true; tdfr.IsChecked = true;
              tdsa.IsChecked  = false; tdso.IsChecked = false;
            }
            catch (Exception e) { MessageBox.Show(e.Message);  }
        }

        /// <summary>
        /// Save_Click ()
        /// </summary>
        /// <param name="o"></param>
        /// <param name="a"></param>
        public void Save_Click(object o, RoutedEventArgs a)
        {
            // A fresh CReg starts with an empty serr, so the check after the writes sees only
            // errors from this save.
            CReg  creg = new CReg(0);
            CRYP  cryp = new CRYP();
            string[] s = { "", "" };
            string  str = "";
            int    tday = 0, sday = 0, trst = 0;
            // 0 is the service tab and 1 the tasks tab. The index decides which fields are saved
            // and which text block shows errors.
            int    cnf  = mtab.SelectedIndex;
        
            try
            { Application.Current.MainWindow.Height = YS;
            
              switch(cnf)
              {
                case 0:
                     // Each field is written as soon as it is found filled in, so earlier fields
                     // are saved even when a later one is empty. str keeps only the last
                     // missing-field message.
                     if (uncp.Text.Length > 0) creg.set_sval(RKEY, "uncp", uncp.Text);
                     else str = "Fill in UNC Path ...";
                     if (ndrv.Text.Length > 0) creg.set_sval(RKEY, "ndrv", ndrv.Text);
                     else str = "Fill in Drive ...";
                     if (user.Text.Length > 0) creg.set_sval(RKEY, "user", user.Text);  
                     else str = "Fill in User ...";
                     if (pswd.Text.Length > 0) {
                         // Text that contains '*' is taken as the unchanged mask and is not
                         // written.
                         if (!pswd.Text.Contains("*")) {
                             // Only bcry = 0 stores plain text. A missing bcry reads as -1, so the
                             // password is encrypted.
                             if (creg.get_dval(RKEY, "bcry") == 0) {
                                    creg.set_sval(RKEY, "pswd", pswd.Text);
                             }
                             else { creg.set_sval(RKEY, "pswd", cryp.encrypt(pswd.Text)); }
                         }
                     }
                     else str = "Fill in Password ...";
                     if (str.Length > 0)  
                     {  Application.Current.MainWindow.Height = YS + 60; zser.Text = str;  return; }
                
                     // For example, Monday + Wednesday + Friday gives 1 + 4 + 16 = 21. A mask of 0
                     // is not written, which keeps the stored days.
                     if (sdmo.IsChecked == true) sday++;
                     if (sdtu.IsChecked == true) sday += 2;
                     if (sdwe.IsChecked == true) sday += 4;
                     if (sdth.IsChecked == true) sday += 8;
                     if (sdfr.IsChecked == true) sday += 16;
                     if (sdsa.IsChecked == true) sday += 32;
                     if (sdso.IsChecked == true) sday += 64;
                     if (sday > 0 && sday < 128) creg.set_dval(RKEY, "sday", (uint)sday); 
                     if (clok.IsChecked == true) creg.set_dval(RKEY, "lock", 1);
                     else                        creg.set_dval(RKEY, "lock", 0);
                     // Text that is not a number makes Convert throw, and the catch shows the
                     // message in zser.
                     if (mprc.Text.Length > 0) creg.set_dval(RKEY, "tprc", (uint)Convert.ToInt32(mprc.Text));  
                     else                      creg.set_dval(RKEY, "tprc", 0);
                     if (timi.Text.Length > 0 && !timi.Text.Contains("Maximum Install Time")) creg.set_dval(RKEY, "tmax", (uint)Convert.ToInt32(timi.Text));
                     if (timr.Text.Length > 0 && !timr.Text.Contains("Reboot/Shutdown Time"))
                     { s = timr.Text.Split(':');
                       if (s.Length == 2)
                       {   th = Convert.ToInt32(s[0]);
                           tm = Convert.ToInt32(s[1]);
                         if (th >= 0 && th < 24 && tm >= 0 && tm < 60)
                         {  trst = th * 100 + tm;
                            creg.set_dval(RKEY, "trst", (uint)trst);
                         }
                       }
                     }
                     // serr holds the message of the last failed write. Only when no write failed
                     // does the application close.
                     if (creg.serr.Length > 0)
                     {  Application.Current.MainWindow.Height = YS + 110;
                        zser.Text = "Tip: Try to run ztset.exe as Administrator!\n" + creg.serr;
                     }
                     else Application.Current.Shutdown();
                break;
              
                case 1:
                     // str starts as the error message and is cleared only when the value passes.
                     // Each later field follows the same pattern.
                     str = "For Time use hh:mm and no spaces ...";
                     if (timf.Text.Length > 0)
                     { s = timf.Text.Split(':');
                       if (s.Length == 2)
                       {   th = Convert.ToInt32(s[0]);
                           tm = Convert.ToInt32(s[1]);
                           if (th >= 0 && th < 24 && tm >= 0 && tm < 60) 
                           { skey = RTSK + "\\" + timf.Text; str = ""; }
                       }
                     }
                     if (str.Length > 0)
                     {  Application.Current.MainWindow.Height = YS + 40; zter.Text = str;  return; }
                
                     str = "Fill in Repeat Time greater or equal 0 min and less then 1440 minutes ...";
                     if (timt.Text.Length > 0)
                     { 
                         // The hint becomes "0", but str is not cleared, so this save stops with
                         // the message and the next Save stores 0.
                         if (timt.Text.Contains("ZTask Repeat Time ")) timt.Text = "0";
                         else
                         { 
                             tr = Convert.ToInt32(timt.Text);
                             // The allowed range is 0 to 1439 minutes, less than one day.
                             if (tr >= 0 && tr < 1440) { creg.set_dval(skey, "trp", (uint)tr); str = ""; }
                         }
                     }
                     if (str.Length > 0)
                     { Application.Current.MainWindow.Height = YS + 60; zter.Text = str; return; }

                     str = "Fill in Command ...";
                     if (tcmd.Text.Length > 0) { creg.set_sval(skey, "tcmd", tcmd.Text); str = ""; }
                     if (str.Length > 0)
                     {  Application.Current.MainWindow.Height = YS + 40; zter.Text = str;  return; }

                     if (csys.IsChecked == true) { creg.set_dval(skey, "bsw", 0); creg.set_dval(skey, "typ", 0); }
                     if (cusr.IsChecked == true) { creg.set_dval(skey, "bsw", 1); creg.set_dval(skey, "typ", 1); }
                     
                     if (tdmo.IsChecked == true) tday++;
                     if (tdtu.IsChecked == true) tday += 2;
                     if (tdwe.IsChecked == true) tday += 4;
                     if (tdth.IsChecked == true) tday += 8;
                     if (tdfr.IsChecked == true) tday += 16;
                     if (tdsa.IsChecked == true) tday += 32;
                     if (tdso.IsChecked == true) tday += 64;
                     // An empty day mask is not written, so a new task can have no tday value.
                     if (tday > 0 && tday < 128) creg.set_dval(skey, "tday", (uint)tday);
                     if (creg.serr.Length > 0)
                     { Application.Current.MainWindow.Height = YS + 120;
                        zter.Text = "Tip: Try to run ztset.exe as Administrator!\n" + creg.serr;
                     }
                     else { j = 0; Read_ZTasks(); }
                break;   
              }
            }
            catch (Exception e)
            {  switch(cnf) {
                  // This catches errors such as a FormatException from Convert. The message goes
                  // to the text block of the tab being saved.
                  case 0:  Application.Current.MainWindow.Height = YS + 60;  zser.Text = e.Message; break;
                  case 1:  Application.Current.MainWindow.Height = YS + 60;  zter.Text = e.Message; break;   
               }
            }
        }
    }
}
