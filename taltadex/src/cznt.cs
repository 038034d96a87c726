/*
 * Reads connection settings from a registry key, maps a network drive, and works out which
 * software packages this computer is assigned to. It matches the host name against collection
 * files and an assignment file on that drive. get_mcol fills acol with the collections that list
 * the host, and get_zasm uses acol to build apkg. get_zasm then reads each package definition,
 * writes an HTML report to the public folder and, when bwas is true, records per-package data
 * under RKEY\Packages. get_mpkg reads those registry entries back into mpkg ordered by ipos and
 * may add more from ztsvc.ini. Each method catches its own exceptions and leaves the message in
 * cerr, and the paths depend on ndrv having been read by the constructor.
 */
using System;
using System.IO;
using System.Collections.Generic;
using CREG;
using CNET;
using CDIR;
using CRYP;
using CHTM;
using CLOG;

public class CZnt {

    private CNet mnet;
    private CReg mreg;
    private CRYP mcry;
    /// <summary>
    /// Root key for settings, the Update subkey and the Packages subkeys; get_mpkg strips the same
    /// prefix as a literal, so both must change together.
    /// </summary>
    private string RKEY = @"SOFTWARE\Dortavan\ZTSvc";

    public string HOST;
    public string PUBL;
    public string ndrv;
    public string uncp;
    public List<string> acol = new List<string>();
    public List<string> apkg = new List<string>();
    /// <summary>
    /// acol is filled by get_mcol, apkg by get_zasm (which clears it again at its end), and mpkg by
    /// get_mpkg.
    /// </summary>
    public List<CPkg> mpkg = new List<CPkg>();

    /// <summary>
    /// cerr holds the last error text, code the last drive result, and bv turns progress lines in
    /// the log on.
    /// </summary>
    public string cerr = "";
    public  int code = 0;
    public bool bv = true;

    public CZnt () {

        mnet = new CNet();
        mreg = new CReg(0);
        mcry = new CRYP();

        // If any registry read throws, the fields after it stay unset and only cerr records the
        // failure.
        try {

        HOST = Environment.GetEnvironmentVariable("COMPUTERNAME");
        PUBL = Environment.GetEnvironmentVariable("PUBLIC");

        mnet.pswd = mreg.get_sval(RKEY, "pswd");
        mnet.user = mreg.get_sval(RKEY, "user");

        ndrv = mreg.get_sval(RKEY, "ndrv");
        uncp = mreg.get_sval(RKEY, "uncp");

        // The stored password is decrypted only when it is non-empty and the bcry value is
        // nonzero; a decryption error is copied from mcry into cerr.
        if (mnet.pswd.Length > 0) {
            if (mreg.get_dval(RKEY, "bcry") != 0) {
                mnet.pswd = mcry.decrypt(mnet.pswd);
                cerr = mcry.cerr;
            }
        }

        }
        catch (Exception xe) {
            cerr = xe.Message;
        }
    }

    /// <summary>
    /// Maps ndrv to uncp; a positive result is treated as an error, so 5 gives cerr "Error: 5",
    /// while zero or a negative value leaves cerr as it was.
    /// </summary>
    public int add_zdrv () {

        code = mnet.add_ndrv(ndrv, uncp);
        if (code > 0) cerr = "Error: " + code.ToString();

        return code;
    }
    /// <summary>
    /// Removes the ndrv mapping, with the same error handling as add_zdrv.
    /// </summary>
    public int del_zdrv () {

        code = mnet.del_ndrv(ndrv, true);
        if (code > 0) cerr = "Error: " + code.ToString();

        return code;
    }

    /// <summary>
    /// Each file under ndrv\cfg\col is one collection, named by the text after the last backslash
    /// of its path.
    /// </summary>
    public void get_mcol (StreamWriter lp) {

        CDir mdir = new CDir(lp);
        string path = ndrv + @"\cfg\col";

        try {

        // fnd_file puts the found paths into the static CDir.sarr, which the loop below reads.
        mdir.fnd_file(path, false);

        string scol;
        string spth;
        string sbuf;

        int i, icnt = CDir.sarr.Count;
        // acol is emptied only after fnd_file returns, so if that call throws, acol keeps the
        // previous result.
        acol.Clear();

        for (i = 0; i < icnt; i++) {

            spth = CDir.sarr[i];
            scol = spth.Substring(spth.LastIndexOf('\\') + 1);

            using (StreamReader sr = new StreamReader(spth)) {
                while ((sbuf = sr.ReadLine()) != null) {

                    // A collection is added once for each line whose trimmed text equals HOST
                    // exactly and case-sensitively, so a file listing the host twice adds the
                    // collection twice.
                    if ((sbuf.Length > 0) && (String.Compare(sbuf.Trim(), HOST) == 0))
                        acol.Add(scol);
                }
            }
        }
        }
        catch (Exception xe) {
            cerr = xe.Message;
        }
    }

    public void get_zasm(bool bwas) {

        DateTime tmsi = DateTime.MinValue;
        DateTime tsvc = DateTime.MinValue;

        List<string> arra = new List<string>();
        List<string> arrb = new List<string>();

        string[] scoa = new string[32];

        string spath, sbuf, slin = "";
        string stmp = "", skey = "", ssta = "";

        int i, j, k, ilin, ntmp;

        bool bcol = false, bpkg;

        try {

        cerr = "";

        // With bwas the log goes next to the executable, otherwise to TEMP; bwas also decides
        // below whether the registry is written.
        if (bwas) spath = AppDomain.CurrentDomain.BaseDirectory + "cznt.log";
        else spath = Environment.GetEnvironmentVariable("TEMP") + @"\cznt.log";

        using (StreamWriter lp = new StreamWriter(spath)) {

            if (bv) {
                lp.WriteLine("get_zasm GO ...");
                lp.Flush();
            }

            this.get_mcol(lp);

            spath = ndrv + @"\pkg\Dortavan\ZTSvc\ztsvc.msi";
            // ntmp ends as -1 when no MSI exists on the drive, 1 when the MSI is newer than the
            // local ztsvc.exe, and 0 otherwise.
            ntmp = -1;

            if (File.Exists(spath)) {

                tmsi = File.GetLastWriteTimeUtc(spath);
                spath = AppDomain.CurrentDomain.BaseDirectory + "ztsvc.exe";
                tsvc = File.GetLastWriteTimeUtc(spath);

                // Both times are UTC, so an MSI written at 10:00 and an exe at 09:00 give a
                // positive compare and bupd 1.
                if (DateTime.Compare(tmsi, tsvc) > 0) ntmp = 1;
                else ntmp = 0;

                if (bwas) {
                    stmp = RKEY + @"\Update";
                    if (ntmp == 1) mreg.set_dval(stmp, "bupd", 1);
                    else mreg.set_dval(stmp, "bupd", 0);
                    mreg.set_sval(stmp, "TimeMSI", tmsi.ToString());
                    mreg.set_sval(stmp, "TimeSVC", tsvc.ToString());
                }
            }

            if (bv) {
                lp.WriteLine("  Update=" + ntmp.ToString());
                lp.Flush();
            }

            spath = ndrv + @"\cfg\Assignment.ini";

            if (File.Exists(spath)) {

                using (StreamReader sr = new StreamReader(spath)) {

                    while ((sbuf = sr.ReadLine()) != null) {

                        // bcol is reset on every line, so only a collection header line itself can
                        // match through a collection.
                        bcol = false;
                        if (sbuf.Length > 0) {
                            // A line starting with '<' names a collection up to the first '>', so
                            // "<Lab>=A,B" yields "Lab"; if Lab is in acol, A and B are taken.
                            if ((sbuf.IndexOf('<') == 0) && (sbuf.IndexOf('>') > 0)) {
                                slin = sbuf.Substring(1, sbuf.IndexOf(">") - 1);
                                if (bv) {
                                    lp.WriteLine("  Collections=" + slin);
                                    lp.Flush();
                                }
                                for (k = 0; k < acol.Count; k++) {
                                    if (String.Compare(acol[k], slin) == 0)
                                        bcol = true;
                                }
                            }
                        }

                        // Otherwise a line counts when the text before its first '=', trimmed,
                        // equals HOST.
                        if (((sbuf.Length > 0) && (String.Compare(sbuf.Split('=')[0].Trim(), HOST) == 0)) || bcol) {

                            // A matching line without '=' gives -1, so i becomes 0 and the whole
                            // line is split as the package list.
                            i = sbuf.IndexOf('=');
                            sbuf = sbuf.Substring(i += 1);
                            scoa = sbuf.Split(',');

                            // Names are trimmed and added only if not already in apkg, so packages
                            // named by several lines appear once.
                            for (j = 0; j < scoa.Length; j++) {
                                bpkg = true;
                                scoa[j] = scoa[j].Trim();
                                for (k = 0; k < apkg.Count; k++)
                                    if (String.Compare(apkg[k], scoa[j]) == 0) bpkg = false;
                                if (bpkg) apkg.Add(scoa[j]);
                            }
                        }
                    }
                }
            }
            // Each nonempty line of a package's definition goes into arrb, and each '[' header
            // also pushes the package name onto arra, so the n-th header in arrb pairs with
            // arra[n-1].
            for (k = 0; k < apkg.Count; k++) {
                ntmp = 0;
                spath = ndrv + @"\cfg\def\" + apkg[k] + ".ini";
                if (File.Exists(spath)) {
                    using (StreamReader sr = new StreamReader(spath)) {
                        while ((sbuf = sr.ReadLine()) != null) {
                            if (sbuf.Length > 0) {
                                if (sbuf.IndexOf('[') == 0) {
                                    ntmp++;
                                    arra.Add(apkg[k]);
                                }
                                arrb.Add(sbuf);
                            }
                        }
                    }
                }
            }

            if (bv) {
                // This count assumes each section is a header plus four value lines.
                lp.WriteLine("  Assignments=" + (arrb.Count / 5).ToString());
                lp.Flush();
            }

            spath = PUBL + @"\ztsvc.htm";

            using (StreamWriter sw = new StreamWriter(spath)) {

            CHTM hp = new CHTM();
            hp.fp = sw;

            hp.htm_top();
            hp.htm_sty();

            stmp = "Assignments for Device " + HOST;
            hp.htm_tit(stmp);
            hp.htm_tag(stmp, 2);

            hp.htm_tab();
            hp.tab_col("Group|Publisher|Name|Script|Version", 0);

            ilin = 0;
            ntmp = 0;
            sbuf = "";

            // Each header restarts sbuf with its package name and resets ilin; the following lines
            // append their text after '='.
            for (k = 0; k < arrb.Count; k++) {

                if (arrb[k].IndexOf('[') == 0) {
                    sbuf = arra[ntmp];
                    ilin = 0;
                    ntmp++;
                }
                else {
                    stmp = arrb[k].Substring(arrb[k].IndexOf('=') + 1);

                    sbuf = sbuf + "|" + stmp;
                    // The value lines are taken in order: the first is the publisher and starts
                    // skey, the second adds the name, the third is stored as icmd, and the fourth
                    // is compared with the stored vers, setting code 1 when it differs.
                    if (ilin < 4) {
                        if (ilin == 0) skey = RKEY + @"\Packages\" + stmp;
                        if (ilin == 1) {
                            skey = skey + @"\" + stmp;
                            if (bv) {
                                lp.WriteLine("  " + skey);
                                lp.Flush();
                            }
                        }
                        if (ilin == 2) {
                            if (bwas) {
                                mreg.set_sval(skey, "icmd", stmp);
                                // ipos is the zero-based section index counted across all package
                                // files, and get_mpkg later uses it to order the list.
                                mreg.set_dval(skey, "ipos", (uint)(ntmp-1));
                            }
                        }
                        if (ilin == 3) {
                            if (bwas) {
                                ssta = mreg.get_sval(skey, "vers");
                                mreg.set_sval(skey, "vers", stmp);
                                if (String.Compare(stmp, ssta) != 0)
                                    mreg.set_dval(skey, "code", 1);
                            }
                        }
                    }
                    ilin++;
                }

                // The check comes after the increment, so it fires once per section; for group G
                // and values A, B, s, 1 the row is "G|A|B|s|1", and any extra lines go past 4
                // without adding a row.
                if (ilin == 4) hp.tab_row(sbuf, 0);
            }

            hp.tab_end();
            hp.htm_end();

            } /* sw */

            arra.Clear();
            arrb.Clear();
            // apkg is cleared so that the next call rebuilds the assignment list from scratch.
            apkg.Clear();

            spath = PUBL + @"\ztsvc.ini";

            if (File.Exists(spath)) {
                // ztsvc.ini is read in code page 1250 and then written back with the same lines in
                // the same encoding.
                using (StreamReader sr = new StreamReader(spath, System.Text.Encoding.GetEncoding(1250))) {
                    while ((sbuf = sr.ReadLine()) != null)
                        arrb.Add(sbuf);
                }
            }

            using (StreamWriter sw = new StreamWriter(spath, false, System.Text.Encoding.GetEncoding(1250))) {

                for (k = 0; k < arrb.Count; k++)
                    sw.WriteLine(arrb[k]);

            } /* sw */

            arrb.Clear();

            if (bv) {
                lp.WriteLine("get_zasm OK ...");
                lp.Flush();
            }
        }
        }
        catch (Exception xe) {
            cerr = xe.Message;
        }
    }

    /// <summary>
    /// With bwas true, packages listed in ztsvc.ini that are not yet known are also written to the
    /// registry and added to mpkg.
    /// </summary>
    public void get_mpkg (bool bwas) {

        string[] scoa = new string[4];
        string[] scob = new string[2];

        string spath, sbuf;
        string reg = RKEY + @"\Packages";

        string skey, sval;
        int i, k, kcnt;
        bool bvar = false;

        try {

        cerr = "";

        for (i = 0; i < scoa.Length; i++)
            scoa[i] = "";

        mpkg.Clear();
        // enm_skey puts the full subkey paths into the static CReg.sarr, and that list is cleared
        // once both passes are done.
        mreg.enm_skey(reg, true);
        kcnt = CReg.sarr.Count;

        // For each position k from 0 to kcnt-1 every key is checked for ipos equal to k, so mpkg
        // comes out in ipos order; keys with ipos of kcnt or more are skipped here.
        for (k = 0; k < kcnt; k++) {
            for (i = 0; i < kcnt; i++) {
                skey = CReg.sarr[i];
                if (mreg.get_dval(skey, "ipos") == k) {
                    CPkg pkg = new CPkg();
                    pkg.sign = skey.Substring(@"SOFTWARE\Dortavan\ZTSvc\Packages\".Length);
                    // The sign must have the form "publisher\name"; with no backslash scob[1]
                    // throws, which ends the method with mpkg only partly filled and cerr set.
                    scob = pkg.sign.Split('\\');
                    pkg.publ = scob[0];
                    pkg.name = scob[1];
                    pkg.vers = mreg.get_sval(skey, "vers");
                    pkg.icmd = mreg.get_sval(skey, "icmd");
                    pkg.idat = mreg.get_sval(skey, "idat");
                    pkg.ipos = mreg.get_dval(skey, "ipos");
                    pkg.code = mreg.get_dval(skey, "code");
                    mpkg.Add(pkg);
                }
            }
        }

        // The second pass appends the keys whose ipos is -1 after the ordered ones.
        for (i = 0; i < kcnt; i++) {
            skey = CReg.sarr[i];
            if (mreg.get_dval(skey, "ipos") == -1) {
                CPkg pkg = new CPkg();
                pkg.sign = skey.Substring(@"SOFTWARE\Dortavan\ZTSvc\Packages\".Length);
                scob = pkg.sign.Split('\\');
                pkg.publ = scob[0];
                pkg.name = scob[1];
                pkg.vers = mreg.get_sval(skey, "vers");
                pkg.icmd = mreg.get_sval(skey, "icmd");
                pkg.idat = mreg.get_sval(skey, "idat");
                pkg.ipos = mreg.get_dval(skey, "ipos");
                pkg.code = mreg.get_dval(skey, "code");
                mpkg.Add(pkg);
            }
        }

        CReg.sarr.Clear();
        kcnt = mpkg.Count;

        // The ini file is read only when bwas is true and the lock value is zero.
        if (bwas && (mreg.get_dval(RKEY, "lock") == 0)) {

            spath = Environment.GetEnvironmentVariable("PUBLIC") + @"\ztsvc.ini";

            if (File.Exists(spath)) {
                using (StreamReader sr = new StreamReader(spath,System.Text.Encoding.GetEncoding(1250))) {
                    while ((sbuf = sr.ReadLine()) != null) {
                        if (sbuf.Length > 0) {
                            // A line needs an '=' after at least one character; publ, name, vers
                            // and icmd are collected across lines, and a repeated key overwrites
                            // the earlier value.
                            i = sbuf.IndexOf("=");
                            if (i > 0) {
                                i++;
                                bvar = sbuf.StartsWith("publ=");
                                if (bvar) {
                                    scoa[0] = sbuf.Substring(i, sbuf.Length - i);
                                }
                                bvar = sbuf.StartsWith("name=");
                                if (bvar) scoa[1] = sbuf.Substring(i, sbuf.Length - i);
                                bvar = sbuf.StartsWith("vers=");
                                if (bvar) scoa[2] = sbuf.Substring(i, sbuf.Length - i);
                                bvar = sbuf.StartsWith("icmd=");
                                if (bvar) scoa[3] = sbuf.Substring(i, sbuf.Length - i);

                                // Once all four fields are set, for example publ=A, name=B, vers=2
                                // and icmd=run, the record is checked as "A\B".
                                if (
                                    scoa[0].Length > 0 &&
                                    scoa[1].Length > 0 &&
                                    scoa[2].Length > 0 &&
                                    scoa[3].Length > 0
                                   )
                                {
                                    skey = scoa[0] + "\\" + scoa[1];

                                    bvar = true;
                                    // The record is skipped if its sign is already in mpkg,
                                    // whether it came from the registry or from an earlier record
                                    // in the file.
                                    for (k = 0; bvar && (k < mpkg.Count); k++)
                                        if (String.Compare(skey, mpkg[k].sign) == 0)
                                            bvar = false;

                                    // A new package gets vers and icmd in the registry but no ipos
                                    // there, and joins mpkg with ipos -1 and code 1.
                                    if (bvar) {
                                        sval = reg + "\\" + skey;
                                        mreg.set_sval(sval, "vers", scoa[2]);
                                        mreg.set_sval(sval, "icmd", scoa[3]);
                                        CPkg pkg = new CPkg();
                                        pkg.sign = skey;
                                        pkg.publ = scoa[0];
                                        pkg.name = scoa[1];
                                        pkg.vers = scoa[2];
                                        pkg.icmd = scoa[3];
                                        pkg.idat = "";
                                        pkg.ipos = -1;
                                        pkg.code = 1;
                                        mpkg.Add(pkg);
                                    }
                                    // The fields are reset after every complete record, whether it
                                    // was added or not, so the next record needs all four again.
                                    for (i = 0; i < scoa.Length; i++) scoa[i] = "";
                                }
                            }
                        }
                    }
                }
            }
        }
        }
        catch (Exception xe) {
            cerr = xe.Message;
        }
    }
}
