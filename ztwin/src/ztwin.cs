/*
 * Runs a Windows Forms console with a tree of views on the left and one shared ListView on the
 * right. Selecting a tree node refills the list through ReadPKG (a 7-column package view), ReadDAT
 * (pipe-separated inventory files) or FindCMD (a 5-column search for Install.cmd). Static fields
 * carry state between the handlers: the column layout mode, the sort direction and column count
 * used by the comparer, and the search and first-tick flags. A one-second timer reads the current
 * install state from the registry into the package rows. SaveINI writes the marked rows to
 * ztsvc.ini and closes the window.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Resources;
using System.IO;
using System.Diagnostics;
using System.Security.Principal;
using System.Reflection;
using System.Collections;
public class ZTWin: Form
{
 /// <summary>
 /// Log writer opened in Main before the form is built. Init and the handlers write a timestamped
 /// line after each step, so it must exist before ZTWin is constructed.
 /// </summary>
 static     StreamWriter lp   = null;
 /// <summary>
 /// Supplies the date and time text on each log line. Through get_timn it also gives the value
 /// whose remainder by four sets how many dots the status animations show.
 /// </summary>
 static     DateTimeHelper mdat = new DateTimeHelper();
 static     CWin         mwin = new CWin();

 static     Icon         mico;

 /// <summary>
 /// Array sizes must match the resource names loaded in Init (IMMN_0 to IMMN_4 and so on). The list
 /// images are used by index: 0 and 1 for matching packages, 2 for unmatched or failed, 3 for rows
 /// marked by a click, 4 for error or reboot, 5 for inventory rows.
 /// </summary>
 static     Bitmap[]     bmMN = new Bitmap[5];
 static     Bitmap[]     bmTB = new Bitmap[3];
 static     Bitmap[]     bmTV = new Bitmap[3];
 static     Bitmap[]     bmLV = new Bitmap[6];

 /// <summary>
 /// Menu items are built in the same order as mbtx and mbtp. Menu_Click finds an item's index by
 /// comparing its text with mbtx, so the texts must stay unique. Indexes 0 and 1 go to the File
 /// menu, the rest to View.
 /// </summary>
 static     ToolStripMenuItem[] mitm = new ToolStripMenuItem[5];
 static     ToolBarButton  [] tbbn   = new ToolBarButton[3];
 static     String[] mbtx = {"Find Packages on UNC path",
                             "Save current Package List",
                             "Show Assignments for this Device",
                             "Show ZTask Settings",
                             "Show ZTSvc Settings" };

 static     String[] mbtp = {"Searches all Packages (Install.cmd) on UNC Path",
                             "Save selected Packages and wait for automatic Install",
                             "Shows Package Assignment for this Device",
                             "Shows ZTasks or create new ZTask",
                             "Shows Settings for ZTSvc like UNC Path, User and Password"};

 /// <summary>
 /// Tooltip order matches Tool_Click's cases: button 0 runs FindPKG, 1 runs FindCMD and 2 runs
 /// SaveINI.
 /// </summary>
 static     String[] tbtp = {"Look for new Assignments (Assignment.ini)",
                             "Find Packages (Install.cmd) on UNC Path",
                             "Save changes to ztsvc.ini"};

         ImageList    ilTB;
         ImageList    ilTV;
         ImageList    ilLV;

 public  MenuStrip    menu;
         ToolBar      mtbr;
         StatusBar    mstb;
         StatusBarPanel pnl1;
         StatusBarPanel pnl2;

         TreeView     mtvw;
         ListView     mlvw;
  /// <summary>
  /// Tree_Click tells the nodes apart by their text. "Packages" and "Inventory" are fixed. Every
  /// other child of Inventory is the name of a .dat file, added by FindDAT, which also replaces the
  /// node array.
  /// </summary>
  static TreeNode     ntop = new TreeNode("ZTSvc"   , 0, 0);
  static TreeNode     npkg = new TreeNode("Packages", 1, 1);
  static TreeNode     ninv = new TreeNode("Inventory", 2, 2);
  static TreeNode[]   node = new TreeNode[16];

  static String       RKEY = "SOFTWARE\\Dortavan\\ZTSvc";

  /// <summary>
  /// Layout mode read by Form_Size. 0 gives the fixed column proportions for the 5- and 7-column
  /// views. 1, set by ReadDAT, gives all columns equal width.
  /// </summary>
  static int          mode = 0;

  /// <summary>
  /// ncol is the column count the comparer concatenates up to, and Clmn_Click sets it before each
  /// sort. bfnd is raised while FindCMD searches so the timer animates the status text. bint makes
  /// the first timer tick select the Packages node. bsrt is the sort direction.
  /// </summary>
  static int          ncol = 0;
  static bool         bfnd = false;
  static bool         bint = true;
  static bool         bsrt = true;
  /// <summary>
  /// Sorts rows by joining the text of the clicked column and every later column, so ties in the
  /// clicked column are settled by the columns after it. For example, clicking column 1 in the
  /// 5-column view compares name, version, script and order together. The comparison is reversed
  /// when bsrt is false.
  /// </summary>
  private class ListViewItemComparer : IComparer
  {
    private int icol = 0;
    public ListViewItemComparer(int c)
    {
        icol = c;
    }
    public int Compare(object x, object y)
    {
      string ax = "";
      string ay = "";

      for(int j=icol;j<ncol;j++)
      {
        ax += ((ListViewItem)x).SubItems[j].Text;
        ay += ((ListViewItem)y).SubItems[j].Text;
      }

      if(bsrt)
        return String.Compare(ax, ay);
      else
        return String.Compare(ay, ax);
      }
    }

    public static void Main()
    {
        // If TEMP is unset, the concatenation leaves just "\ztwin.log".
        String file = System.Environment.GetEnvironmentVariable("TEMP") + "\\ztwin.log";
        try
        {
          lp = new StreamWriter(file);
          lp.WriteLine("{0} {1} Logfile   {2}\\ztwin.log", mdat.get_date(0), mdat.get_time(2), System.Environment.GetEnvironmentVariable("TEMP"));
          lp.Flush();

          // Run blocks until the form closes. An exception thrown while the form is constructed,
          // or escaping a handler, ends up in the catch below as a message box.
          Application.Run(new ZTWin());
        }
        catch(Exception e)
        {
          MessageBox.Show(e.Message
                         , "Error: ZTWin"
                         , MessageBoxButtons.OK
                         , MessageBoxIcon.Error); 
        }
    }

    /// <summary>
    /// Ticks once a second after Init enables it, driving Form_Timr.
    /// </summary>
    static     Timer        timr = new Timer();

    public ZTWin()
    {
      Application.EnableVisualStyles();

      mwin.mini_all();

      Init();
    }

    private void Init()
    {
        // Two registry readers built with different arguments. mreg reads the service key RKEY
        // (the "lock" value), and wreg reads the stored window size under the ZTWin key.
        CReg     mreg = new CReg(0);
        CReg     wreg = new CReg(2);
        String   rkey = @"SOFTWARE\Dortavan\ZTWin";

        int      xs = wreg.get_dval(rkey, "xs");
        int      ys = wreg.get_dval(rkey, "ys");

        // A stored size of zero or below falls back to the 1020 x 640 default.
        if(xs <= 0)
          xs = 1020;
        if(ys <= 0)
          ys = 640;

        Text            = "ZTWin Console for ZTSvc";
        MaximizeBox     = true;
        MinimizeBox     = true;
        Size            = new System.Drawing.Size(xs,ys);
        StartPosition   = FormStartPosition.CenterScreen;

        try
        {
          // Icons and bitmaps come from the "ztwin" resource set in this assembly. If any lookup
          // fails, Exit is requested and the error is shown, and the rest of Init still runs.
          ResourceManager manager = new ResourceManager("ztwin", this.GetType().Assembly);

          mico              = (Icon)manager.GetObject("BASE");

          ilTB              = new ImageList();
          ilTV              = new ImageList();
          ilLV              = new ImageList();

          ilTB.ColorDepth   = ColorDepth.Depth16Bit;
          ilTV.ColorDepth   = ColorDepth.Depth16Bit;
          ilLV.ColorDepth   = ColorDepth.Depth16Bit;

          // Menu bitmaps go straight to the menu items, so they are not added to an image list.
          for(int j=0;j<bmMN.Length;j++)
          {
            bmMN[j]      = (Bitmap)manager.GetObject("IMMN_" + j);
          }

          for(int j=0;j<bmTB.Length;j++)
          {
            bmTB[j]      = (Bitmap)manager.GetObject("IMTB_" + j);
            ilTB.Images.Add(bmTB[j]);
          }

          for(int j=0;j<bmTV.Length;j++)
          {
            bmTV[j]      = (Bitmap)manager.GetObject("IMTV_" + j);
            ilTV.Images.Add(bmTV[j]);
          }

          for(int j=0;j<bmLV.Length;j++)
          {
            bmLV[j]      = (Bitmap)manager.GetObject("IMLV_" + j);
            ilLV.Images.Add(bmLV[j]);
          }

          Icon = mico;

          lp.WriteLine("{0} {1} ImageList OK ...", mdat.get_date(0), mdat.get_time(2));
          lp.Flush();
        }
        catch(Exception e)
        {
          Application.Exit();

          MessageBox.Show(e.Message
                         , "Exception ImageList"
                         , MessageBoxButtons.OK
                         , MessageBoxIcon.Error); 
        }

        try
        {
          menu       = new MenuStrip();
          MainMenuStrip = menu;

          ToolStripMenuItem msgm = new ToolStripMenuItem("File");
          ToolStripMenuItem msgv = new ToolStripMenuItem("View");
          ToolStripMenuItem msgi = new ToolStripMenuItem("?");

          for(int j=0;j<mitm.Length;j++)
          {
            mitm[j]              = new ToolStripMenuItem(mbtx[j], bmMN[j]);
            mitm[j].ToolTipText  = mbtp[j];
            mitm[j].Click       += new EventHandler(Menu_Click);
          }

          ToolStripMenuItem msii = new ToolStripMenuItem("Info");

          msii.Click += new EventHandler(Info_Click);

          for(int j=0;j<mitm.Length;j++)
          {
            if(j < 2)
              msgm.DropDownItems.Add(mitm[j]);
            else
              msgv.DropDownItems.Add(mitm[j]);
           }

           msgi.DropDownItems.Add(msii);

           // When "lock" equals 1 the File menu, which holds search and save, is left out. The
           // toolbar below keeps only its first button in the same case.
           if(mreg.get_dval(RKEY, "lock") != 1)
             menu.Items.Add(msgm);

           menu.Items.Add(msgv);
           menu.Items.Add(msgi);

          lp.WriteLine("{0} {1} MenuStrip OK ...", mdat.get_date(0), mdat.get_time(2));
          lp.Flush();
      }
      catch(Exception e)
      {
          MessageBox.Show(e.Message
                         , "Exception MenuStrip"
                         , MessageBoxButtons.OK
                         , MessageBoxIcon.Error); 
      }

      try
      {
        mtbr                    = new ToolBar();

        mtbr.Appearance         = ToolBarAppearance.Flat;
        mtbr.ImageList          = ilTB;
        // The toolbar's ImageList already has the IMTB bitmaps in button order, so ImageIndex j
        // shows the j-th toolbar bitmap.
        mtbr.ButtonSize         = new System.Drawing.Size(16, 6);

        for(int j=0;j<tbbn.Length;j++)
        {
          tbbn[j]               = new ToolBarButton();
          tbbn[j].ImageIndex    = j;
          tbbn[j].ToolTipText   = tbtp[j];
        }

        if(mreg.get_dval(RKEY, "lock") == 1)
          mtbr.Buttons.Add(tbbn[0]);
        else
        {
          for(int j=0;j<tbbn.Length;j++) 
            mtbr.Buttons.Add(tbbn[j]);
        }

        mtbr.ButtonClick       += new ToolBarButtonClickEventHandler(Tool_Click);

        lp.WriteLine("{0} {1} ToolBar   OK ...", mdat.get_date(0), mdat.get_time(2));
        lp.Flush();
        }
        catch(Exception e)
        {
          MessageBox.Show(e.Message
                         , "Exception ToolBar"
                         , MessageBoxButtons.OK
                         , MessageBoxIcon.Error); 
       }

       try
       {
         mstb               = new StatusBar();

         pnl1               = new StatusBarPanel();
         pnl2               = new StatusBarPanel();

         // pnl1 stretches to fill the bar and shows the version. pnl2 grows to fit its text, which
         // the view methods set to the row count or an error.
         pnl1.AutoSize      = StatusBarPanelAutoSize.Spring;
         pnl1.BorderStyle   = StatusBarPanelBorderStyle.Sunken;
         pnl2.AutoSize      = StatusBarPanelAutoSize.Contents;
         pnl2.BorderStyle   = StatusBarPanelBorderStyle.Raised;

         mstb.ShowPanels    = true;

         mstb.Panels.Add(pnl1);
         mstb.Panels.Add(pnl2);

         pnl1.Text          = " Version: " + Assembly.GetEntryAssembly().GetName().Version;
         pnl1.ToolTipText   = DateTime.Today.ToShortDateString() + " started: " + DateTime.Now.ToShortTimeString();

         lp.WriteLine("{0} {1} StatusBar OK ...", mdat.get_date(0), mdat.get_time(2));
         lp.Flush();
      }
      catch(Exception e)
      {
        MessageBox.Show(e.Message
                       , "Exception StatusBar"
                       , MessageBoxButtons.OK
                       , MessageBoxIcon.Error); 
      }

      try
      {
        mtvw			     = new TreeView();

        mtvw.ImageList       = ilTV;

        // Nodes that set no image of their own, which are the inventory file nodes from FindDAT,
        // show tree image 2.
        mtvw.ImageIndex      = 2;
        mtvw.SelectedImageIndex = 2;

        mtvw.Nodes.Add(ntop);
        ntop.Nodes.Add(npkg);
        ntop.Nodes.Add(ninv);

        // The Inventory children are filled before AfterSelect is hooked, so adding them does not
        // run Tree_Click.
        FindDAT();

        mtvw.AfterSelect   += new TreeViewEventHandler(Tree_Click);

        lp.WriteLine("{0} {1} TreeView  OK ...", mdat.get_date(0), mdat.get_time(2));
        lp.Flush();
      }
      catch(Exception e)
      {
        MessageBox.Show(e.Message
                       , "Exception TreeView"
                       , MessageBoxButtons.OK
                       , MessageBoxIcon.Error); 
      }

      try
      {
        mlvw      = new ListView();

        mlvw.SmallImageList = ilLV;

        mlvw.View      = View.Details;
        mlvw.GridLines = true;
        mlvw.FullRowSelect = true;
        mlvw.MultiSelect = false;
        mlvw.HideSelection = true;

        mlvw.ColumnClick        += new ColumnClickEventHandler(Clmn_Click);
        mlvw.MouseUp            += new MouseEventHandler(List_Click);

        lp.WriteLine("{0} {1} ListView  OK ...", mdat.get_date(0), mdat.get_time(2));
        lp.Flush();
      }
      catch(Exception e)
      {
        MessageBox.Show(e.Message
                       , "Exception ListView"
                       , MessageBoxButtons.OK
                       , MessageBoxIcon.Error); 
      }

      // No control is docked. Form_Size places the tree and list by hand, and it runs from Resize
      // and from every view method.
      Controls.AddRange(new Control[] {mtbr, menu, mtvw, mlvw, mstb});

      this.FormClosing += new FormClosingEventHandler(Form_Close);

      this.Resize  += new EventHandler(Form_Size);

      // The first tick selects the Packages node through bint. That runs Tree_Click and so
      // ReadPKG, which fills the initial view.
      timr.Tick     += new EventHandler(Form_Timr);

      timr.Interval  = 1000;
      timr.Enabled   = true;

      lp.WriteLine("{0} {1} Controls  OK ...", mdat.get_date(0), mdat.get_time(2));
      lp.Flush();
  }
  /// <summary>
  /// Builds the 7-column package view from ZtsSync's MatchedPackages. A package is "assigned" when
  /// its ipos is 0 or more, otherwise "available". Codes 0, 1641 and 3010 get image 0 if assigned
  /// and image 1 if not, and any other code gets image 4. For example, code 3010 unassigned gives
  /// image 1, and code 5 gives image 4. Column widths start at 0 and are set by Form_Size at the
  /// end.
  /// </summary>
  public void ReadPKG()
  {
    ZtsSync myztsvc = new ZtsSync();

    mlvw.Columns.Clear();
    mlvw.Items.Clear();

    // Clearing the sorter keeps rows in load order, so an earlier comparer built for another
    // column count is not applied.
    mlvw.ListViewItemSorter = null;

    mlvw.Columns.Add("Publisher"     , 0);
    mlvw.Columns.Add("Name"          , 0);
    mlvw.Columns.Add("Version"       , 0);
    mlvw.Columns.Add("Install Command", 0);
    mlvw.Columns.Add("Install Date"  , 0);
    mlvw.Columns.Add("Typ"           , 0);
    mlvw.Columns.Add("Code"          , 0, HorizontalAlignment.Right);

    String[]     item = new String[7];
    ListViewItem list;

    try
    {
      lp.WriteLine("{0} {1} ReadPKG   GO ...", mdat.get_date(0), mdat.get_time(2));
      lp.Flush();

      for(int j=0;j<item.Length;j++)
        item[j] = "";

      bool bass    = false;

      myztsvc.get_mpkg(false);

      int MaxNum = myztsvc.MatchedPackages.Count;

      mlvw.BeginUpdate();

      for(int j=0;j<MaxNum;j++)
      {
        item[0] = myztsvc.MatchedPackages[j].publ;
        item[1] = myztsvc.MatchedPackages[j].name;
        item[2] = myztsvc.MatchedPackages[j].vers;
        item[3] = myztsvc.MatchedPackages[j].InstallCommand;
        item[4] = myztsvc.MatchedPackages[j].idat;

        if(myztsvc.MatchedPackages[j].ipos >= 0)
        {
          item[5] = "assigned";
          bass    = true;
        }
        else
        {
          item[5] = "available";
          bass    = false;
        }
        item[6] = myztsvc.MatchedPackages[j].code.ToString();

        list = new ListViewItem(item);

        switch(myztsvc.MatchedPackages[j].code)
        {
          case 0    :
          case 1641 :
          case 3010 :
          {
            if(bass == true)
              list.ImageIndex = 0;
            else
              list.ImageIndex = 1;
            
            break;
          }
          default      :
          {
            list.ImageIndex = 4;
            break;
          }
        }

        mlvw.Items.Add(list);
      }

      mlvw.EndUpdate();

      pnl2.Text = "Count: " + mlvw.Items.Count;

      lp.WriteLine("{0} {1} ReadPKG   OK ...", mdat.get_date(0), mdat.get_time(2));
      lp.Flush();
    }
    catch(Exception e)
    {
      MessageBox.Show(e.Message
                     , "Error: ReadPKG"
                     , MessageBoxButtons.OK
                     , MessageBoxIcon.Error); 
    }

    // Runs even after an error, so the layout is always recalculated for the package view.
    mode     = 0;

    Form_Size(null, null);
  }

  /// <summary>
  /// Lists *.dat files in the working directory under Inventory, skipping ZTHosts.dat and
  /// ZStatus.dat. The node array is sized to every match, while n counts only the names that are
  /// kept.
  /// </summary>
  public void FindDAT()
  {
    CDir  mdir = new CDir(lp);

    try
    {
      mdir.name     = "*.dat";

      mdir.fnd_file(@".", false);

      int j;

      int max   = CDir.sarr.Count;
      int n     = 0;

      node      = new TreeNode[max];

      for(j=0;j<max;j++)
      {
        if(!CDir.sarr[j].Contains("ZTHosts.dat") && !CDir.sarr[j].Contains("ZStatus.dat"))
        {
          // Drops the first two characters of each result. A path like ".\PC01.dat" becomes the
          // node text "PC01.dat", and ReadDAT later opens that text as the file name.
          node[n] = new TreeNode(CDir.sarr[j].Substring(2));
          ninv.Nodes.Add(node[n]);

          n++;
        }
      }
    }
    catch(Exception e)
    {
      MessageBox.Show(e.Message
                     , "Error: FindDAT"
                     , MessageBoxButtons.OK
                     , MessageBoxIcon.Error); 
    }

    mtvw.ExpandAll();
  }

  /// <summary>
  /// Loads a pipe-separated file. The first non-empty line gives the column headers and each later
  /// non-empty line becomes a row with image 5. Empty lines are skipped and do not count toward n.
  /// For example, "Name|Size" then "abc|12" gives two columns and one row. A missing file leaves
  /// the list cleared.
  /// </summary>
  public void ReadDAT(String file)
  {
    ListViewItem list;
    String[]     temp;
    String       line;
    char[]       chsp   = {'|'};
    int          j      = 0;
    int          n      = 0;

    mlvw.Columns.Clear();
    mlvw.Items.Clear();

    mlvw.ListViewItemSorter = null;

    try
    {
      if(File.Exists(file))
      {
        using(StreamReader fp = new StreamReader(file))
        {
        mlvw.BeginUpdate();

        do
        {
          line   = fp.ReadLine();

          if(line != null)
          {
            if(line.Length > 0)
            {
              temp   = line.Split(chsp);

              if(n == 0)
              {
                for(j=0;j<temp.Length;j++)
                  mlvw.Columns.Add(temp[j]);
              }
            else
            {
                list    = new ListViewItem(temp);

                list.ImageIndex = 5;

                mlvw.Items.Add(list);
            }

            n++;
          }
        }
      }
      while(line != null);
      }

      mlvw.EndUpdate();

      pnl2.Text = "Count: " + mlvw.Items.Count;

      lp.WriteLine("{0} {1} ReadDAT   OK ...", mdat.get_date(0), mdat.get_time(2));
      lp.Flush();
    }
 }
 catch(Exception e)
 {
    MessageBox.Show(e.Message
                   , "Error: ReadDAT"
                   , MessageBoxButtons.OK
                   , MessageBoxIcon.Error); 
  }

  // Mode 1 makes Form_Size give every column the same width, since these files can have any number
  // of columns.
  mode     = 1;

  Form_Size(null, null);
}

/// <summary>
/// Searches the network drive for Install.cmd files. It builds publisher, name and version from the
/// three folders above each file, the full path, and a search-order number. Each row is then
/// checked against the registry record for that publisher and name.
/// </summary>
public void FindCMD()
{
  CDir       mdir = new CDir(lp);
  CReg       myreg   = new CReg(0);
  ZtsSync    myztsvc = new ZtsSync();
  ListViewItem list;

  // atmp is made anew for every row. When a path is too short to reach a level, that slot stays
  // empty.
  String[]   atmp;
  String     line = "";
  String     rkey = "";
  String     vers = "";

  try
  {
    // A non-empty cerr right after ZtsSync is created ends the search before any connection
    // attempt and shows the error in pnl2.
    if(myztsvc.cerr.Length > 0)
    {
      pnl2.Text =  " Error decrypting pswd: " + myztsvc.cerr;
      return;
    }

    // A return value of 0 from add_zdrv is the only case that leads to a search. Any other value
    // shows the connect error.
    if(myztsvc.add_zdrv() == 0)
    {
      Cursor.Current = Cursors.WaitCursor;
      mstb.Text      = " Searching Packages ...";
      mstb.Update();

      mdir.name           = "Install.cmd";
      // bfnd stays raised only while fnd_file runs. Form_Timr reads it to animate " Searching
      // Packages ".
      bfnd                = true;

      mdir.fnd_file(myztsvc.NetworkDrive + @"\", true);

      bfnd                = false;

      mlvw.Columns.Clear();
      mlvw.Items.Clear();

      mlvw.ListViewItemSorter = null;

      mlvw.Columns.Add("Publisher", 0);
      mlvw.Columns.Add("Name"     , 0);
      mlvw.Columns.Add("Version"  , 0);
      mlvw.Columns.Add("Script"   , 0);
      mlvw.Columns.Add("Order"    , 0);

      mlvw.BeginUpdate();

      for(int j=0;j<CDir.sarr.Count;j++)
      {
        line        = CDir.sarr[j];
        atmp        = new String[5];

        // For a path like X:\pkg\Pub\Name\1.0\Install.cmd this gives version "1.0", name "Name"
        // and publisher "Pub". For X:\pkg\Name\1.0\Install.cmd the publisher slot would get "pkg",
        // which is replaced with "AOB".
        int pos     = line.LastIndexOf('\\');
        if(pos > 0)
        {
        line        = line.Substring(0,pos);
        pos         = line.LastIndexOf('\\');
        if(pos > 0)
        {
          atmp[2]   = line.Substring(pos+1).Trim();
          line      = line.Substring(0,pos);
          pos       = line.LastIndexOf('\\');
          if(pos > 0)
          {
            atmp[1] = line.Substring(pos+1).Trim();
            line    = line.Substring(0,pos);
            pos     = line.LastIndexOf('\\');
            if(pos > 0)
            {
              atmp[0] = line.Substring(pos+1).Trim();
              if(atmp[0].Contains("pkg") || atmp[0].Length == 0)
                atmp[0] = "AOB";
            }
          }
        }
      }

      atmp[3]   = CDir.sarr[j];
      // The zero-padded index keeps the original search order sortable as text. Index 7 becomes
      // "007".
      atmp[4]   = String.Format("{0:D3}", j);

      list      = new ListViewItem(atmp);

      rkey      = RKEY + @"\Packages\" +  atmp[0] + @"\" + atmp[1];

      int code  = myreg.get_dval(rkey, "code");
      int ipos  = myreg.get_dval(rkey, "ipos");

      vers      = myreg.get_sval(rkey, "vers");

      // Image 0 or 1 means the registered version equals this folder's version and the recorded
      // code is 0. Image 0 is used when ipos is 0 or more. Any other version or code gives image
      // 2, which List_Click can mark as chosen.
      if(String.Compare(atmp[2], vers) == 0 && code == 0)
      {
        if(ipos >= 0)
          list.ImageIndex = 0;
        else
          list.ImageIndex = 1;
      }
      else
        list.ImageIndex = 2;

      mlvw.Items.Add(list);
    }

    ColumnClickEventArgs a = new ColumnClickEventArgs(0);

    // Clmn_Click flips bsrt first, so setting it false here makes the list end up in ascending
    // order by publisher and the columns after it.
    bsrt = false;

    Clmn_Click(null, a);

    pnl2.Text = "Count: " + mlvw.Items.Count;

    lp.WriteLine("{0} {1} FindCMD   OK ...", mdat.get_date(0), mdat.get_time(2));
    lp.Flush();

    }
    else
    {
     pnl2.Text =  "Could not connect " + myztsvc.NetworkDrive + " " + myztsvc.cerr;
    }
  }
  catch(Exception e)
  {
    MessageBox.Show(e.Message
                   , "Error: FindCMD"
                   , MessageBoxButtons.OK
                   , MessageBoxIcon.Error); 
  }

  mlvw.EndUpdate();

  mode     = 0;

  Form_Size(null, null);

  Cursor.Current = Cursors.Default;
  mstb.Text      = " OK";
  mstb.Update();
}

/// <summary>
/// Connects the drive and calls get_zasm. It then selects the Packages node, so the tree's
/// AfterSelect handler can reload the package view. An error from get_zasm is shown in pnl2.
/// </summary>
public void FindPKG()
{
  ZtsSync    myztsvc = new ZtsSync();

  try
  {
    if(myztsvc.cerr.Length > 0)
    {
      pnl2.Text =  " Error decrypting pswd: " + myztsvc.cerr;
      return;
    }

    Cursor.Current = Cursors.WaitCursor;

    if(myztsvc.add_zdrv() == 0)
    {
      myztsvc.get_zasm(false);

      if(myztsvc.cerr.Length > 0)
      {
        pnl2.Text  = myztsvc.cerr;
      }
    }
    else
      pnl2.Text =  "Could not connect " + myztsvc.NetworkDrive + " " + myztsvc.cerr;

    mtvw.SelectedNode  = npkg;

    Form_Size(null, null);

    Cursor.Current = Cursors.Default;
    }
    catch(Exception e)
    {
      MessageBox.Show(e.Message
                     , "Error: FindPKG"
                     , MessageBoxButtons.OK
                     , MessageBoxIcon.Error); 
    }

  lp.WriteLine("{0} {1} FindPKG   OK ...", mdat.get_date(0), mdat.get_time(2));
  lp.Flush();

}

public void SaveINI()
{
  try
  {
    int      imgx;
    String   file;
    String   icmd;
    String   name;
    String   publ;
    String   vers;

    int      maxc   = mlvw.Columns.Count;

    // The file is written in the PUBLIC folder with code page 1250. Earlier content is replaced,
    // not appended.
    file = System.Environment.GetEnvironmentVariable("PUBLIC") + "\\ztsvc.ini";

    using(StreamWriter fp = new StreamWriter(file, false, System.Text.Encoding.GetEncoding(1250)))
    {
    for(int j=0;j<mlvw.Items.Count;j++)
    {
      imgx  = mlvw.Items[j].ImageIndex;

      publ  = mlvw.Items[j].SubItems[0].Text;
      name  = mlvw.Items[j].SubItems[1].Text;
      vers  = mlvw.Items[j].SubItems[2].Text;
      icmd  = mlvw.Items[j].SubItems[3].Text;

      // Which rows get saved depends on the view that is showing. In the 5-column search view,
      // images 1 and 3 are saved, i.e. available and chosen packages. In the 7-column package
      // view, image 0 rows are saved only when their type says "available". Rows shown in the
      // inventory views are never written.
      if((maxc ==  5 && imgx == 1) ||
         (maxc ==  5 && imgx == 3) ||
         (maxc ==  7 && imgx == 0 && mlvw.Items[j].SubItems[5].Text.Contains("available")))
      {
        // Each saved row becomes one section, for example "[Pub Name]" followed by publ, name,
        // icmd and vers lines and a blank line.
        fp.WriteLine("[{0} {1}]", publ, name);
        fp.WriteLine("publ={0}", publ);
        fp.WriteLine("name={0}", name);
        fp.WriteLine("icmd={0}", icmd);
        fp.WriteLine("vers={0}", vers);
        fp.WriteLine();
      }
    }
    }

    lp.WriteLine("{0} {1} SaveINI   OK ...", mdat.get_date(0), mdat.get_time(2));
    lp.Flush();

    MessageBox.Show("ZTSvc will start ZTWin automatically if new Packages are installed."
                   ,"Info"
                   , MessageBoxButtons.OK
                   , MessageBoxIcon.Information);
    }
    catch(Exception e)
    {
      MessageBox.Show(e.Message
                     , "Error: SaveINI"
                     , MessageBoxButtons.OK
                     , MessageBoxIcon.Error); 
    }

    // The window closes whether the save worked or failed.
    this.Close();
  }

  /// <summary>
  /// Runs every second. On the first tick it selects the Packages node. While the 7-column view is
  /// showing, it updates the rows that match the package recorded under RKEY\Packages. While a
  /// search runs, it animates the status text.
  /// </summary>
  private void Form_Timr(Object sn, EventArgs ea)
  {
    CReg       myreg = new CReg(0);
    String     rkey = RKEY + @"\Packages";
    String     publ;
    String     name;
    String     icmd;
    String     vers;
    String     line  = "";
    String     text  = "";
    String     xtxt  = "";
    int        code;

    try
    {
      int maxi = mlvw.Items.Count;
      int maxc = mlvw.Columns.Count;

      if(bint == true)
      {
        mtvw.SelectedNode  = npkg;
        bint  = false;
      }

      if(maxi > 0 && maxc == 7)
      {
        publ    = myreg.get_sval(rkey, "publ");
        name    = myreg.get_sval(rkey, "name");
        icmd    = myreg.get_sval(rkey, "icmd");
        vers    = myreg.get_sval(rkey, "vers");
        code    = myreg.get_dval(rkey, "code");

        // The registry holds one current package. Its rows are matched by publisher plus name, and
        // the window is kept in front while an install runs (code 1), and let go after it.
        if(publ.Length > 0 && name.Length > 0)
        {
          for(int j=0;j<maxi;j++)
          {
            text = mlvw.Items[j].SubItems[0].Text;
            xtxt = mlvw.Items[j].SubItems[1].Text;
            if(text.Equals(publ) && xtxt.Equals(name))
            
            {
              this.StartPosition = FormStartPosition.CenterScreen;
              this.TopMost       = (code == 1);
              this.Show();

              if(code == 0)
              {
                line = "successfully installed";
                mlvw.Items[j].ImageIndex = 0;
              }

              if(code == 1)
              {
                line = "currently installing ";

                // The remainder of the tick value by four adds zero to three dots, so the text
                // cycles "installing", ".", "..", "...".
                switch(mdat.get_timn(1)%4)
                {
                  case 1  :
                    line += ".";
                    break;
                  case 2  :
                    line += "..";
                    break;
                  case 3  :
                    line += "...";
                    break;
                }
              }

              if(code > 1)
              {
                line = "failed to install: " + code;
                mlvw.Items[j].ImageIndex = 2;
              }

              // This check comes after the code > 1 case, so codes 1641 and 3010 first get the
              // failure text and then the reboot text with image 4.
              if(code == 1641 || code == 3010)
              {
                line = "reboot required: " + code;
                mlvw.Items[j].ImageIndex = 4;
              }

              // Columns 2, 3, 4 and 6 of the matched rows are overwritten with the registry's
              // version, command, status text and code.
              mlvw.Items[j].SubItems[2].Text = vers;
              mlvw.Items[j].SubItems[3].Text = icmd;
              mlvw.Items[j].SubItems[4].Text = line;
              mlvw.Items[j].SubItems[6].Text = code.ToString();
            }
          }
        }
      }

      if(bfnd == true)
      {
          line  = " Searching Packages ";

          switch(mdat.get_timn(1)%4)
          {
              case 1  :
                line += ".";
                break;
              case 2  :
                line += "..";
                break;
              case 3  :
                line += "...";
                break;
          }

         mstb.Text = line;
         mstb.Update();
      }
    }
    catch(Exception e)
    {
      MessageBox.Show(e.Message
                     , "Error: Form_Timer"
                     , MessageBoxButtons.OK
                     , MessageBoxIcon.Error); 
    }
  }

  /// <summary>
  /// Places the tree at x 3 with width 194, and the list from x 200 to 8 pixels short of the right
  /// edge. Both are 75 pixels shorter than the client area. Column widths share the client width
  /// minus 225. For a width of 1004, col is 155 with 5 columns (155, 155, 77, 310, 77) and 111 with
  /// 7 columns (111, 111, 55, 277, 111, 55, 55).
  /// </summary>
  private void Form_Size(Object sn, EventArgs ea)
  {
      mtvw.Location = new System.Drawing.Point(3, 54);
      mtvw.Size		 = new System.Drawing.Size(194, this.ClientRectangle.Height - 75);

      mlvw.Location = new System.Drawing.Point(200, 54);
      mlvw.Size      = new System.Drawing.Size(this.ClientRectangle.Width - 208, this.ClientRectangle.Height - 75);

      int maxc = mlvw.Columns.Count;

      if(maxc > 0)
      {
        int  wid = this.ClientRectangle.Width - 225;
        int  col = wid / maxc;

        if(mode == 0)
        {
          if(maxc == 5)
          {
            mlvw.Columns[0].Width  = col;
            mlvw.Columns[1].Width  = col;
            mlvw.Columns[2].Width  = col / 2;
            mlvw.Columns[3].Width  = col * 2;
            mlvw.Columns[4].Width  = col / 2;
          }

          if(maxc == 7)
          {
            mlvw.Columns[0].Width  = col;
            mlvw.Columns[1].Width  = col;
            mlvw.Columns[2].Width  = col / 2;
            mlvw.Columns[3].Width  = col * 5 / 2;
            mlvw.Columns[4].Width  = col;
            mlvw.Columns[5].Width  = col / 2;
            mlvw.Columns[6].Width  = col / 2;
          }
        }
        else
        {
          for(int j=0;j<maxc;j++)
            mlvw.Columns[j].Width   = col;
        }
      }
  }

  /// <summary>
  /// The local mitm hides the static array. The clicked item's string form is matched against mbtx,
  /// and if nothing matches, item stays 0 and FindCMD runs. Cases 3 and 4 start ztset.exe from the
  /// program folder with tab=1 or tab=0. The admin warning is only informational, and the tool
  /// still starts.
  /// </summary>
  private void Menu_Click(Object sn, EventArgs ea)
  {
      ToolStripMenuItem mitm = (ToolStripMenuItem)sn;

      String text = AppDomain.CurrentDomain.BaseDirectory + "ztset.exe";
      int    item = 0;

      for(int j=0;j<mbtx.Length;j++)
          if(String.Compare(mbtx[j], mitm.ToString()) == 0) 
              item = j;

    switch(item)
    {
      case 0    :
          FindCMD();
          break;
      case 1    :
          SaveINI();
          break;
      case 2    :
          // Opens the assignments page from the PUBLIC folder through the shell, and only if the
          // file exists.
          text = System.Environment.GetEnvironmentVariable("PUBLIC") + "\\ztsvc.htm";
          if(File.Exists(text))
              Process.Start(text);
          break;
      case 3    :
          if(File.Exists(text))
          {
            if(!IsElAd())
              MessageBox.Show("ZTWin has not been elevated with Admin rights!\nYou can not create a new ZTask!"
                             ,"Info: Create new ZTask"
                             , MessageBoxButtons.OK
                             , MessageBoxIcon.Information);

            using(Process PR = new Process())
            {
              PR.StartInfo.Arguments = "tab=1";
              PR.StartInfo.FileName  = text;
              PR.Start();
            }
          }
          else
            MessageBox.Show("File not found! " + text
                           ,"Error: ZTask"
                           , MessageBoxButtons.OK
                           , MessageBoxIcon.Error);
          break;

      case 4    :
          if(File.Exists(text))
          {
            if(!IsElAd())
              MessageBox.Show("ZTWin has not been elevated with Admin rights!\nChanges to ZTSvc Settings will not be saved!"
                             ,"Info: ZTSvc Settings"
                             , MessageBoxButtons.OK
                             , MessageBoxIcon.Information);

            using(Process PR = new Process())
            {
              PR.StartInfo.Arguments = "tab=0";
              PR.StartInfo.FileName  = text;
              PR.Start();
            }
          }
          else
            MessageBox.Show("File not found! " + text
                           ,"Error: ZTSvc Settings"
                           , MessageBoxButtons.OK
                           , MessageBoxIcon.Error);
          break;
    }
  }

  private void Tool_Click(Object sn, ToolBarButtonClickEventArgs ea)
  {
    // Uses the button's position in the toolbar. When locked only button 0 is present, so only
    // FindPKG can be reached.
    switch(mtbr.Buttons.IndexOf(ea.Button))
    {
      case 0    :
        FindPKG();
        break;
      case 1    :
        FindCMD();
        break;
      case 2    :
        SaveINI();
        break;
    }
  }

  private void Info_Click(Object sn, EventArgs ea)
  {
    // Opens the help page through the shell's default handler for web addresses.
    String url = "https://www.dortavan.example/_ztsvc.htm";
    Process.Start(url);
  }

  private void Tree_Click(Object sn, TreeViewEventArgs a)
  {
      // Three nodes means only ZTSvc, Packages and Inventory are present, so the .dat search is
      // run again until inventory files show up.
      if(mtvw.GetNodeCount(true) < 4)
        FindDAT();

      String  temp;
      // The root's FullPath has no backslash, so selecting ZTSvc leaves the list unchanged. Any
      // other node loads the package view, the ZStatus.dat inventory, or the .dat file named by
      // the node.
      int pos  = mtvw.SelectedNode.FullPath.LastIndexOf('\\');
      if(pos > 0)
      {
        pos++;

        temp = mtvw.SelectedNode.Text;

        if(String.Compare(temp, "Packages") == 0)
          ReadPKG();
        else if(String.Compare(temp, "Inventory") == 0)
          ReadDAT(@"ZStatus.dat");
          else
          {
              mstb.Text = " Show Inventory ...";
              mstb.Update();
              System.Threading.Thread.Sleep(200);         
              ReadDAT(temp);
          }

      }

      mstb.Text = " OK";
      mstb.Update();

      Form_Size(null, null);
  }

  /// <summary>
  /// Runs on mouse-up and toggles the clicked row between image 2 and image 3. Images 0 and 1 stay
  /// as they are. Marking a row also marks every other image-2 row with the same publisher and
  /// name, for example several versions found by one search. Unmarking changes only the clicked
  /// row.
  /// </summary>
  public void List_Click(Object sn, EventArgs ea)
  {
          string pkg;
          string dev;

          System.Windows.Forms.ListView.SelectedIndexCollection indices = mlvw.SelectedIndices;

          foreach (int index in indices)
          {
            pkg = mlvw.Items[index].SubItems[1].Text;
            dev = mlvw.Items[index].SubItems[0].Text;

            switch(mlvw.Items[index].ImageIndex)
            {
              case 0    :
                mlvw.Items[index].ImageIndex = 0;
                break;
              case 1    :
                mlvw.Items[index].ImageIndex = 1;
                break;
              case 2    :
                mlvw.Items[index].ImageIndex = 3;

                for(int j=0;j<mlvw.Items.Count;j++)
                {
                  if(mlvw.Items[j].SubItems[1].Text == pkg &&
                     mlvw.Items[j].SubItems[0].Text == dev &&
                     mlvw.Items[j].ImageIndex       == 2   && j != index)
                    mlvw.Items[j].ImageIndex    = 3;
                }
               break;
              case 3    :
                mlvw.Items[index].ImageIndex = 2;
               break;
          }
      }
  }

  /// <summary>
  /// Assigning a new sorter sorts the list straight away. Because bsrt flips on each click,
  /// clicking the same header twice reverses the order.
  /// </summary>
  private void Clmn_Click(Object sn, ColumnClickEventArgs a)
  {
    bsrt = !bsrt;
    ncol = mlvw.Columns.Count;

    this.mlvw.ListViewItemSorter = new ListViewItemComparer(a.Column);
  }

  public bool IsElAd()
  {
    // Checks the current process token. A process that is not elevated therefore reports false
    // here even for an administrator account under UAC.
    WindowsPrincipal principal  = new WindowsPrincipal(WindowsIdentity.GetCurrent());

    return principal.IsInRole(WindowsBuiltInRole.Administrator);
  }

  private void Form_Close(Object sn, FormClosingEventArgs a)
  {
    // Writes the close entry so the log shows the session ended.
    lp.WriteLine("{0} {1} Close     OK ...", mdat.get_date(0), mdat.get_time(2));
    lp.Flush();
  }
}
