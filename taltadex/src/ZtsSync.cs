/*
 * This class keeps this computer's package assignments in step with a network share and the
 * registry. The constructor reads the share credentials, drive letter and UNC path from the
 * registry under RKEY, and decrypts the password when the bcry value is nonzero. add_zdrv and
 * del_zdrv connect and disconnect that drive. get_zasm reads the share's cfg files to list the
 * packages for HOST. When running as a service it writes each package's install position and
 * version under RKEY\Packages, and it also writes an HTML table to the PUBLIC folder. get_mpkg
 * reads those registry keys back in install order, and errors in every method go into cerr instead
 * of being thrown.
 */
using System;
using System.IO;
using System.Collections.Generic;

/// <summary>
/// package assignment handling for the service
/// </summary>
public class ZtsSync
{
   /// <summary>
   /// File names, without their directory, of the cfg\col files that list this host on a line of
   /// their own; icol stores indexes into this list.
   /// </summary>
   public List<String>  ACOL=new List<string>();
   /// <summary>
   /// Parallel to icol: icol[k] is the ACOL index of the collection line that first added
   /// PackageNames[k], or -1 when a line naming HOST added it.
   /// </summary>
   public List<String>  PackageNames=new List<string>();
   /// <summary>
   /// Filled only by get_mpkg: registry packages in install-position order, then packages with ipos
   /// -1, then ztsvc.ini entries not yet in the registry.
   /// </summary>
   public List<PackageInfo>    MatchedPackages=new List<PackageInfo>();
   /// <summary>
   /// One entry per "vers" line read from the cfg\def files; get_zasm's local anam maps each entry
   /// back to its PackageNames index.
   /// </summary>
   public List<PackageInfo>    Assignments=new List<PackageInfo>();
   public List<Int32>   icol=new List<Int32>();

   CNet mnet;
   CReg mreg;
   CRYP mcry;
   /// <summary>
   /// Registry root for the connection settings, the Update flags and the Packages subkeys.
   /// </summary>
   String RKEY="SOFTWARE\\Dortavan\\ZTSvc";

   public String HOST="";
   public String PUBL="";
   public String NetworkDrive;
   public String uncp;
   /// <summary>
   /// Last error message; methods overwrite it but do not always clear it first.
   /// </summary>
   public String cerr="";
   /// <summary>
   /// Result of the last drive connect or disconnect, where 0 means success.
   /// </summary>
   public Int32  code=0;
   public bool   Verbose=true;

   //------------------------------------------------------------------
   /// <summary>
   /// constructor
   /// </summary>
   //------------------------------------------------------------------
   public ZtsSync()
   {

      mnet=new CNet();
      mreg=new CReg(0);
      mcry=new CRYP();

      // Any exception leaves the remaining fields at their defaults and puts the message in cerr.
      try
      {
         HOST=Environment.GetEnvironmentVariable("COMPUTERNAME");
         PUBL=Environment.GetEnvironmentVariable("PUBLIC");
         mnet.Password=mreg.get_sval(RKEY,"pswd");
         mnet.user=mreg.get_sval(RKEY,"user");
         NetworkDrive=mreg.get_sval(RKEY,"ndrv");
         uncp=mreg.get_sval(RKEY,"uncp");
         // Decryption runs only for a non-empty password when bcry is nonzero, and any message
         // from the decryptor replaces cerr.
         if( mnet.Password.Length>0 )
         {
           if( mreg.get_dval(RKEY,"bcry")!=0 )
           {
             mnet.Password=mcry.decrypt(mnet.Password);
             cerr=mcry.cerr;
           }
         }
      }
      catch(Exception ex)
      {
         cerr=ex.Message;
      }
   }

   //------------------------------------------------------------------
   /// <summary>
   /// destructor
   /// </summary>
   //------------------------------------------------------------------
   ~ZtsSync(){ACOL.Clear();PackageNames.Clear();MatchedPackages.Clear();Assignments.Clear();}

   //------------------------------------------------------------------
   /// <summary>
   /// connect the network drive
   /// </summary>
   /// <returns>error code, 0=OK</returns>
   //------------------------------------------------------------------
   public Int32 add_zdrv()
   {
      code=mnet.add_ndrv(NetworkDrive,uncp);
      // Only positive codes set cerr, so a zero or negative result leaves the old message in
      // place.
      if( code>0 )
        cerr="Error: "+code.ToString();
      return code;
   }

   //------------------------------------------------------------------
   /// <summary>
   /// disconnect the network drive
   /// </summary>
   /// <returns>error code, 0=OK</returns>
   //------------------------------------------------------------------
   public Int32 del_zdrv()
   {
      code=mnet.del_ndrv(NetworkDrive,true);
      // As in add_zdrv, cerr changes only for positive codes.
      if( code>0 )
        cerr="Error: "+code.ToString();
      return code;
   }

   //------------------------------------------------------------------
   /// <summary>
   /// search in cfg\col for name matches
   /// </summary>
   /// <param name="lp">log writer</param>
   /// <returns>void</returns>
   //------------------------------------------------------------------
   public void get_mcol(StreamWriter lp)
   {
       CDir mdir=new CDir(lp);
       String spat=NetworkDrive+@"\cfg\col";
       String stmp="";
       String sfil="";
       String sln="";
       Int32  j, i;

      try
      {
       // fnd_file fills the static CDir.sarr list with full file paths, which the loop below reads
       // by index.
       mdir.fnd_file(spat,false);
       i=CDir.sarr.Count;
       ACOL.Clear();
       for( j=0;j<i;j++ )
       {
          sfil=CDir.sarr[j];
          // Keeps the text after the last backslash, so "Z:\cfg\col\Office" gives the collection
          // name "Office".
          stmp=sfil.Substring(sfil.LastIndexOf('\\')+1);
          using (StreamReader sr=new StreamReader(sfil))
               {
                  while( (sln=sr.ReadLine())!=null)
                  {
                    // A line matches only when its trimmed text equals HOST exactly, and a host
                    // listed twice in one file adds that file name twice.
                    if( sln.Length>0 )
                     if( String.Compare(sln.Trim(),HOST)==0 )
                        ACOL.Add(stmp);
                  }
               }
       }
      }
     catch(Exception ex)
     {
        // A read failure stops the scan, and ACOL keeps the names found so far.
        cerr=ex.Message;
     }
   }

   //------------------------------------------------------------------
   /// <summary>
   /// read Assign for host specific stuff
   /// </summary>
   /// <param name="bwas">true=running as service, log beside the exe and write registry; false=log in TEMP</param>
   /// <returns>void</returns>
   //------------------------------------------------------------------
   public void get_zasm(bool bwas)
   {
     DateTime msid;
     DateTime mexe;
     List<String> ainf=new List<string>();
     List<Int32>  anam=new List<Int32>();
     String[] sarr=new String[32];
     String sibl="";
     String spath="";
     String spac="";
     String scfg="";
     String scmd="";
     String spub="";
     String sver="";
     String sold="";
     String spat="";
     String slog="";
     Int32  i, j, nt=0, nz;
     bool pu=false;
     bool px=false;
     try
     {
      if( bwas )
        slog=AppDomain.CurrentDomain.BaseDirectory+"czts.log";
      else
        slog=Environment.GetEnvironmentVariable("TEMP")+"\\czts.log";

      // The log is overwritten on each call and is closed when the block ends, even after an
      // exception.
      using( StreamWriter lp=new StreamWriter(slog))
      {
        cerr="";
        if( Verbose )
        {
         lp.WriteLine("get_zasm GO ...");
         lp.Flush();
        }

        // compare MSI and service times, set update flag
        spath=NetworkDrive+@"\pkg\Dortavan\ZTSvc\ztsvc.msi";
        // i ends as -1 when the MSI is missing, 1 when the MSI was written after ztsvc.exe, and 0
        // otherwise; the registry is written only when bwas is true.
        i=-1;
        if(File.Exists(spath) )
        {
          msid=File.GetLastWriteTimeUtc(spath);
          spath=AppDomain.CurrentDomain.BaseDirectory+"ztsvc.exe";
          mexe=File.GetLastWriteTimeUtc(spath);
          if( DateTime.Compare(msid,mexe)>0 )
            i=1;
          else
            i=0;
          if( bwas )
          {
            spath=RKEY+@"\Update";
            if( i==1 )
              mreg.set_dval(spath,"bupd",1);
            else
              mreg.set_dval(spath,"bupd",0);
            // The timestamps are UTC values stored in the current culture's text form.
            mreg.set_sval(spath,"TimeMSI",msid.ToString());
            mreg.set_sval(spath,"TimeSVC",mexe.ToString());
          }
        }

        if( Verbose )
        {
        lp.WriteLine("  Update="+i.ToString());
        lp.Flush();
        }

        // search group affiliations
        get_mcol(lp);

        // Assignment.ini
        spath=NetworkDrive+@"\cfg\Assignment.ini";
        if(File.Exists(spath) )
        {
         using(StreamReader sr=new StreamReader(spath))
               {
               while( (sibl=sr.ReadLine())!=null)
               {
                 // pu is reset for every line, so a collection's packages must be on its header
                 // line, for example "<Office>=pkgA,pkgB".
                 pu=false;
                 if(sibl.Length>0 )
                 {
                   if( sibl.IndexOf('<')==0 && sibl.IndexOf('>')>0 )
                   {
                     // Takes the text between the leading '<' and the first '>', so
                     // "<Office>=pkgA" gives "Office".
                     scfg=sibl.Substring(1,sibl.IndexOf(">")-1);
                     if( Verbose)
                     {
                     lp.WriteLine("  Collections="+scfg);
                     lp.Flush();
                     }
                     // The loop does not stop at a match, so the last matching ACOL index is kept
                     // in nt.
                     for( i=0;i<ACOL.Count;i++ )
                     {
                       if( String.Compare(ACOL[i],scfg)==0 )
                       {
                         nt=i;
                         pu=true;
                       }
                     }
                   }
                   if( sibl.Length>0 )
                   if( String.Compare(sibl.Split('=')[0].Trim(),HOST)==0 || pu )
                   {
                     // A matched line without '=' gives j of -1, and Substring(0) then keeps the
                     // whole line as the package list.
                     j=sibl.IndexOf('=');
                     sibl=sibl.Substring(j=j+1);
                     sarr=sibl.Split(',');

                     for( j=0;j<sarr.Length;j++ )
                       {
                         px=true;
                         sarr[j]=sarr[j].Trim();
                         // A name that is already listed is skipped, so the first line that names
                         // a package decides its collection in icol.
                         for( i=0;i<PackageNames.Count;i++ )
                         if( String.Compare(PackageNames[i],sarr[j])==0 )
                           px=false;

                         if( px )
                         {
                           PackageNames.Add(sarr[j]);
                           // icol grows only together with PackageNames, which keeps the two lists
                           // at the same length and index.
                           icol.Add(pu ? nt : -1);
                         }
                       }

                   }
                 }

               }
               }
               }

               // loop down assignment list, nz counts the install position (ipos)
        nz=0;
        // nz counts "vers" lines across all def files, so the install positions run 0, 1, 2 in the
        // order of the package list, even when one file defines several versions.
        for( i=0;i<PackageNames.Count;i++ )
        {
          spath=NetworkDrive+@"\cfg\def\"+PackageNames[i]+".ini";
          // keys: publ, name, icmd, vers (package specific options)
          if(File.Exists(spath) )
          {
           using(StreamReader sr=new StreamReader(spath))
           {
               while( (sibl=sr.ReadLine())!=null)
               {

                 if(sibl.Length>0 )
                 {
                   sarr=sibl.Split('=');
                   // Only lines with exactly one '=' are used, so a value that contains '=' is
                   // ignored.
                   if( sarr.Length==2)
                   {
                     if( String.Compare(sarr[0],"publ")==0 )
                       spub=sarr[1];
                     if( String.Compare(sarr[0],"name")==0 )
                       spac=sarr[1];
                     if( String.Compare(sarr[0],"icmd")==0 )
                       scmd=sarr[1];
                     // A "vers" line closes a record using the most recent publ, name and icmd
                     // values. These are not reset between files, so a def file without "publ"
                     // inherits the publisher of the previous file.
                     if( String.Compare(sarr[0],"vers")==0 )
                     {
                        sver=sarr[1];
                        // short tmp infos for the HTML overview
                        PackageInfo p=new PackageInfo();
                        p.publ=spub;
                        p.name=spac;

                        p.InstallCommand=scmd;
                        p.vers=sver;
                        Assignments.Add(p);
                        // Records which PackageNames entry produced this assignment, for the
                        // collection column of the HTML report.
                        anam.Add(i);
                        // write package keys, if vers changes set code for reinstall
                        spat=RKEY+@"\Packages\"+spub+@"\"+spac;
                        if( Verbose)
                        {
                        lp.WriteLine("  "+spat);
                        lp.Flush();
                        }
                        if( bwas )
                        {
                        mreg.set_sval(spat,"icmd",scmd);
                        mreg.set_dval(spat,"ipos",(UInt32)nz);
                        sold=mreg.get_sval(spat,"vers");
                        mreg.set_sval(spat,"vers",sver);
                        // A stored version that differs from the new one sets code to 1, so a
                        // changed version is flagged for reinstall; an unchanged version leaves
                        // code as it was.
                        if( String.Compare(sold,sver)!=0 )
                          mreg.set_dval(spat,"code",1);
                        }
                        nz++;
                     }
                   }
                 }

               }
            }
          }
        }

        if( Verbose )
        {
          lp.WriteLine("  Assignments="+Assignments.Count);
          lp.Flush();
        }

        // write HTM end
        spath=PUBL+@"\ztsvc.htm";
        // ztsvc.htm in PUBLIC is overwritten on every run.
        using (StreamWriter lx=new StreamWriter(spath))
        {
          HtmlWriter sHTM=new HtmlWriter();
          sHTM.Writer=lx;
          sHTM.htm_top();
          sHTM.WriteStyleSheet();
          spub="Assignments for Device "+HOST;
          sHTM.WriteTitle(spub);
          sHTM.htm_tag(spub,2);
          sHTM.htm_tab();
          // Cells are separated with '|', so a value that contains '|' would shift the columns of
          // its row.
          sHTM.tab_col("Collection|Package|Publisher|Name|Script|Version",0);
          for( nz=0;nz<Assignments.Count;nz++ )
          {
             // "Collection|Package|Publisher|Name|Script|Version"
             if( icol[anam[nz]]>=0 )
               sibl=ACOL[icol[anam[nz]]];
             else
               sibl="direct";

             sibl=sibl+"|"+PackageNames[anam[nz]]+"|"+Assignments[nz].publ+"|"+Assignments[nz].name+
                  "|"+Assignments[nz].InstallCommand+"|"+Assignments[nz].vers;

             sHTM.tab_row(sibl,0);
          }
          sHTM.tab_end();
          sHTM.htm_end();
         }
         // The lists are emptied only on success; after an exception they keep their contents, and
         // the next call then treats those package names as duplicates.
         ACOL.Clear();
         PackageNames.Clear();
         MatchedPackages.Clear();
         Assignments.Clear();
         icol.Clear();

        // ztsvc.ini for the service
        spath=PUBL+@"\ztsvc.ini";
        // ztsvc.ini is read and written back line for line in code page 1250, and an empty file is
        // created when none exists.
        if(File.Exists(spath) )
        {
         using(StreamReader sr=new StreamReader(spath,System.Text.Encoding.GetEncoding(1250)))
         {
         while( (sibl=sr.ReadLine())!=null)
         {
             ainf.Add(sibl);
         }
         }
        }
       
        using (StreamWriter lx=new StreamWriter(spath,false,System.Text.Encoding.GetEncoding(1250)))
        {
               for( nz=0;nz<ainf.Count;nz++ )
                  lx.WriteLine(ainf[nz]);
        }
        ainf.Clear();
        if( Verbose )
        {
        lp.WriteLine("get_zasm OK ...");
        lp.Flush();
        }
       }
       }
       catch(Exception ex)
       {
          // Any failure ends the method with only the message in cerr, and the file writers are
          // closed by their using blocks.
          cerr=ex.Message;
       }



   }

   //------------------------------------------------------------------
   /// <summary>
   /// enum subkeys in registry
   /// </summary>
   /// <param name="bwas">true=also add missing packages from ztsvc.ini to registry, false=registry only</param>
   /// <returns>void</returns>
   //------------------------------------------------------------------
   public void get_mpkg(bool bwas)
   {
     String[] sarr=new String[4];
     String spac="";
     String spat="";
     String skey=RKEY+@"\Packages";

     String sver="";
     String sini="";
     String spub="";
     String scmd="";

     int    i,j,nz;
     bool pu=false;
     try
     {
       cerr="";
       for(i=0;i<sarr.Length;i++)
       sarr[i]="";

       MatchedPackages.Clear();
       // enm_skey fills the static CReg.sarr with full subkey paths, and that list is cleared once
       // both loops are done.
       mreg.enm_skey(skey,true);
       nz=CReg.sarr.Count;
       // read in old settings ...
       for(j=0;j<nz;j++ )
       {
         // For each position j from 0 to nz-1, every key whose ipos equals j is added, which sorts
         // the output by install position. For example, keys with ipos 2, 0 and -1 give the order
         // second, first; the third key is added by the next loop, and keys with ipos of nz or
         // more are not added.
         for(i=0;i<nz;i++)
         {
            spat=CReg.sarr[i];
            if( mreg.get_dval(spat,"ipos")==j )
            {
              PackageInfo p=new PackageInfo();
              // The sign is the path under Packages, so "Acme\Tool" gives the publisher "Acme" and
              // the name "Tool".
              p.sign=spat.Substring(skey.Length+1);
              sarr=p.sign.Split('\\');
              p.publ=sarr[0];
              p.name=sarr[1];
              p.vers=mreg.get_sval(spat,"vers");
              p.InstallCommand=mreg.get_sval(spat,"icmd");
              p.idat=mreg.get_sval(spat,"idat");
              p.ipos=mreg.get_dval(spat,"ipos");
              p.code=mreg.get_dval(spat,"code");
              MatchedPackages.Add(p);
            }
         }
       }

       // handle the possible missing parts, not represented in Assignment.ini
       for( i=0;i<nz;i++ )
       {
         spat=CReg.sarr[i];
         // Keys with ipos -1 are added after the ordered ones.
         if( mreg.get_dval(spat,"ipos")==-1 )
         {
            PackageInfo p=new PackageInfo();
            p.sign=spat.Substring(skey.Length+1);
            sarr=p.sign.Split('\\');
            p.publ=sarr[0];
            p.name=sarr[1];
            p.vers=mreg.get_sval(spat,"vers");
            p.InstallCommand=mreg.get_sval(spat,"icmd");
            p.idat=mreg.get_sval(spat,"idat");
            p.ipos=mreg.get_dval(spat,"ipos");
            p.code=mreg.get_dval(spat,"code");
            MatchedPackages.Add(p);
         }
       }
       CReg.sarr.Clear();

       // ztsvc.ini is added only when running as a service and the lock value is 0.
       if( bwas )
       if( mreg.get_dval(RKEY,"lock")==0)
       {
        // scmd first holds the ini path and is then reused for the icmd values.
        scmd=Environment.GetEnvironmentVariable("PUBLIC")+@"\ztsvc.ini";
        if(File.Exists(scmd) )
        {
         using(StreamReader sr=new StreamReader(scmd,System.Text.Encoding.GetEncoding(1250)))
         {
             while( (sini=sr.ReadLine())!=null)
             {
               if( sini.Length>0 )
               {
                  sarr=sini.Split('=');
                  if( sarr.Length==2)
                  {
                    if( String.Compare(sarr[0],"publ")==0 )
                       spub=sarr[1];
                    if( String.Compare(sarr[0],"name")==0 )
                       spac=sarr[1];
                    if( String.Compare(sarr[0],"icmd")==0 )
                       scmd=sarr[1];
                    // Uses the same rule as the def files: a "vers" line closes a record built
                    // from the publ, name and icmd values seen before it.
                    if( String.Compare(sarr[0],"vers")==0 )
                    {
                        sver=sarr[1];
                        PackageInfo p=new PackageInfo();
                        p.publ=spub;
                        p.name=spac;
                        p.InstallCommand=scmd;
                        p.vers=sver;
                        p.sign=spub+"\\"+spac;

                        pu=true;
                        // The search stops at the first package whose sign matches, and only
                        // unmatched packages are stored.
                        for( i=0;pu && i<MatchedPackages.Count;i++ )
                          if( String.Compare(p.sign,MatchedPackages[i].sign)==0 )
                            pu=false;

                        if( pu )
                        {
                        // Only vers and icmd are written to the registry; the ipos of -1 and the
                        // code of 1 exist only in the list entry.
                        spat=skey+"\\"+ p.sign;
                        mreg.set_sval(spat,"vers",sver);
                        mreg.set_sval(spat,"icmd",scmd);
                        p.idat="";
                        p.ipos=-1;
                        p.code=1;
                        MatchedPackages.Add(p);
                        }
                    }
                  }
               }
             }
         }
        }
       }
       }
       catch(Exception ex)
       {
          // A failure keeps the MatchedPackages entries built so far, and the message goes into
          // cerr.
          cerr=ex.Message;
       }

   }
   //------------------------------------------------------------------

}
