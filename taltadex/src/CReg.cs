/*
 * Works on one registry root chosen at construction, reading, writing, listing and deleting keys
 * and values below it by relative path. Every method after the constructor catches exceptions and
 * stores a prefixed message in serr, which each failure overwrites and nothing clears. Listings
 * append to the static sarr, which all instances share and nothing here empties, so callers clear
 * it between listings.
 */
using Microsoft.Win32; 
using System; 
using System.Collections.Generic;

public class CReg 
{ 
    public short hive; 
    public RegistryKey ROOT; 
    public RegistryKey RKEY; 
    public RegistryKey SKEY; 
    public RegistryKey TKEY; 
    public string rval = ""; 
    public string serr = ""; 
    public static List<string> sarr = new List<string>();

    /// <summary>
    /// h 0 opens HKEY_LOCAL_MACHINE in the view matching the OS bitness, so a 32-bit process on
    /// 64-bit Windows sees the 64-bit keys; 1 selects HKEY_USERS and 2 HKEY_CURRENT_USER. Any other
    /// h leaves RKEY null, and every later call fails into serr.
    /// </summary>
    public CReg(short h) 
    { 
        hive = h; 
        if (hive == 0 ) 
        { 
            if (Environment.Is64BitOperatingSystem) 
                RKEY = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64); 
            else 
                RKEY = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32); 
        } 
        if (hive == 1) RKEY = Registry.Users; 
        if (hive == 2) RKEY = Registry.CurrentUser; 
    } 
    public void new_skey( string skey) 
    { 
        try 
        { 
            RKEY.CreateSubKey(skey);
        } 
        catch (Exception e) 
        { 
            serr = "CReg::new_skey () " + e.Message; 
        } 
    }

    public void del_skey(string skey) 
    { 
        try 
        { 
            RKEY.DeleteSubKeyTree(skey);
        } 
        catch (Exception e) 
        { 
            serr = "CReg::del_skey () " + e.Message; 
        } 
    } 
    /// <summary>
    /// A missing key returns quietly, but a missing value makes DeleteValue throw, which ends in
    /// serr.
    /// </summary>
    public void del_rval(string skey, string rval) 
    { 
        try 
        { 
            SKEY = RKEY.OpenSubKey(skey, true);
            if (SKEY == null) return;
            SKEY.DeleteValue(rval);
        } 
        catch (Exception e) 
        { 
            serr = "CReg::del_rval () " + skey + " " + rval + " " + e.Message; 
        } 
    } 
    public void enm_skey(string skey) 
    { 
        try 
        { 
            SKEY = RKEY.OpenSubKey(skey, false);
            if (SKEY == null) return;
            string[] subk = SKEY.GetSubKeyNames(); 
            foreach (string s in subk) 
                sarr.Add(s); 
        } 
        catch (Exception e) 
        { 
            serr = "CReg::enm_skey () " + skey + " " + e.Message; 
        } 
    } 
    /// <summary>
    /// With bsub false, adds each child as "skey\child". With bsub true, it recurses once per child
    /// and so adds only grandchildren: for A\B\C it lists "A\B\C" but not "A\B".
    /// </summary>
    public void enm_skey(string skey, bool bsub) 
    { 
        try 
        { 
            SKEY = RKEY.OpenSubKey(skey, false);
            if (SKEY == null) return;
            string[] subk = SKEY.GetSubKeyNames(); 
            if (bsub) 
            { 
                foreach (string s in subk) 
                    enm_skey(skey + @"\" + s, false); 
            } 
            else 
            { 
                foreach (string s in subk) 
                    sarr.Add(skey + @"\" + s); 
            } 
        } 
        catch (Exception e) 
        { 
            serr = "CReg::enm_skey () " + skey + " " + e.Message; 
        } 
    } 
    public void enm_rval(string skey) 
    { 
        try 
        { 
            SKEY = RKEY.OpenSubKey(skey, false);
            if (SKEY == null) return;
            string[] st = SKEY.GetValueNames(); 
            foreach (string s in st) 
                sarr.Add(s); 
        } 
        catch (Exception e) 
        { 
            serr = "CReg::enm_skey () " + skey + " " + e.Message; 
        } 
    } 
    /// <summary>
    /// Returns -1 when the key or value is missing, or when the value is not a DWORD because the
    /// cast throws. A stored -1 therefore reads the same as an absent value.
    /// </summary>
    public int get_dval(string skey, string rvar) 
    { 
        try 
        { 
            SKEY = RKEY.OpenSubKey(skey, false);
            if (SKEY == null) return -1; 
            if (SKEY.GetValue(rvar, null) == null) return -1; 
            return (int)SKEY.GetValue(rvar);
        } 
        catch (Exception e) 
        { 
            serr = "CReg::get_dval () " + skey + " " + rvar + " " + e.Message; 
        } 
        return -1; 
    } 
    /// <summary>
    /// Returns "" when the key or value is missing or when the value is not a string.
    /// </summary>
    public string get_sval(string skey, string rvar) 
    { 
        try 
        { 
            SKEY = RKEY.OpenSubKey(skey, false);
            if (SKEY == null) return ""; 
            if (SKEY.GetValue(rvar, null) == null) return ""; 
            return (string)SKEY.GetValue(rvar, "");
        } 
        catch (Exception e) 
        { 
            serr = "CReg::get_sval () " + skey + " " + rvar + " " + e.Message; 
        } 
        return ""; 
    } 
    /// <summary>
    /// Creates skey if needed; the local SKEY hides the field. The unchecked cast keeps all 32
    /// bits, so 4294967295 is stored as DWORD 0xFFFFFFFF and get_dval reads it back as -1.
    /// </summary>
    public void set_dval( string skey, string rvar, uint dwrd) 
    { 
        try 
        { 
            RegistryKey SKEY = RKEY.CreateSubKey(skey);
            if (SKEY == null) return; 
            SKEY.SetValue(rvar, unchecked((int)dwrd), RegistryValueKind.DWord);
        } 
        catch (Exception e) 
        { 
            serr = "CReg::set_dval () " + skey + " " + rvar + " " + dwrd + " " + e.Message; 
        } 
    } 
    public void set_sval( string skey, string rvar, string rstr) 
    { 
        try 
        { 
            RegistryKey SKEY = RKEY.CreateSubKey(skey);
            if (SKEY == null) return; 
            SKEY.SetValue(rvar, rstr, RegistryValueKind.String);
        } 
        catch (Exception e) 
        { 
            serr = "CReg::set_sval () " + skey + " " + rvar + " " + rstr + " " + e.Message; 
        } 
    } 
}
