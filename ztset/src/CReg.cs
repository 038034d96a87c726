using System;
using System.Collections.Generic;
using Microsoft.Win32;

/// <summary>
/// Windows Registy Access - Create, Read, EDIT, Write, Delete HKEY_LOCAL_MACHINE HKEY_CURRENT_USER
/// </summary>
public class CReg
{
    public static List<string>  sarr = new List<string>();
    public short                   hive;     // handle keys
    public RegistryKey           ROOT;
    public RegistryKey           RKEY;
    public RegistryKey           SKEY;
    public RegistryKey           TKEY;

    public string rval = "",     // return value
                  serr = "";     // error string

    /// <summary>
    /// CReg (h) constructor h = HIVE 0=MACHINE 1=USERS 2=CURUSER
    /// </summary>
    /// <param name="h"></param>
    public CReg(short h) 
    {
        hive = h;
        if (hive == 0) { if (Environment.Is64BitOperatingSystem)
                         { RKEY = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,
                                                          RegistryView.Registry64);
                         }
                         else
                         { RKEY = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,
                                                          RegistryView.Registry32);
                         }
                       }
        if (hive == 1) RKEY = Registry.Users;
        if (hive == 2) RKEY = Registry.CurrentUser;
    }//CReg

    /// <summary>
    /// new_skey (skey) Create new SubKey like SOFTWARE\Vendor\Test
    /// </summary>
    /// <param name="skey"></param>
    public void new_skey(string skey)
    {   try
        {   RKEY.CreateSubKey(skey);
        } 
        catch (Exception e) { serr = "CReg::new_skey () " + e.Message; }
    }
    
    /// <summary>
    /// del_skey (skey) Delete SubKey like SOFTWARE\Vendor\Test
    /// </summary>
    /// <param name="skey"></param>
    public void del_skey(string skey)
    {   try { RKEY.DeleteSubKeyTree(skey); }
        catch (Exception e) { serr = "CReg::del_skey () " + e.Message;}
    }
    
    /// <summary>
    /// del_rval (skey, rval) Delete Registry Value in SubKey {skey}
    /// </summary>
    /// <param name="skey"></param>
    /// <param name="rval"></param>
    public void del_rval(string skey, string rval)
    {   try 
        {   SKEY = RKEY.OpenSubKey(skey, true);
            if (SKEY == null) return;
            SKEY.DeleteValue(rval); 
        }
        catch (Exception e) { serr = "CReg::del_rval () " + skey + " " + rval + " " + e.Message; }
    }
    ///enm_
    
    /// <summary>
    /// enm_skey (skey) Enumerate SubKeys, write SubKeys to list CReg.sarr
    /// </summary>
    /// <param name="skey"></param>
    public void enm_skey(string skey) 
    {   try {   SKEY  = RKEY.OpenSubKey(skey, false);
                if (SKEY == null) return; 
                string[] skeys = SKEY.GetSubKeyNames();
                foreach (string subK in skeys) sarr.Add(subK);
            }
            catch (Exception e) { serr = "CReg::enm_skey () " + skey + " " + e.Message; }
    }

    /// <summary>
    /// enm_skey (skey, bsub) Enumerate SubKeys, add bsub==false SubKeys to list or
    /// enumerate recursive to all branches SubKeys bsub==true
    /// </summary>
    /// <param name="skey"></param>
    public void enm_skey(string skey, bool bsub)
    {   try {   SKEY  = RKEY.OpenSubKey(skey, false);
                if (SKEY == null) return; 
                string[] skeys = SKEY.GetSubKeyNames();
                if (bsub) { foreach (string subK in skeys) enm_skey(skey + @"\" + subK, false);}
                else      { foreach (string subK in skeys) sarr.Add(skey + @"\" + subK); }
            }
            catch (Exception e) { serr = "CReg::enm_skey () " + skey + " " + e.Message; }
    }

    /// <summary>
    /// enm_rval (skey) Enumerate Values writte in SubKey skey to list CReg.sarr
    /// </summary>
    /// <param name="skey"></param>
    public void enm_rval(string skey)
    {   try {   SKEY  = RKEY.OpenSubKey(skey, false);
                if (SKEY == null) return; 
                string[] rvals = SKEY.GetValueNames();
                foreach (string rval in rvals) sarr.Add(rval);
            }
            catch (Exception e) { serr = "CReg::enm_skey () " + skey + " " + e.Message; }
    }
    ///get_

    /// <summary>
    /// get_dval (skey, rvar) return UInt32 value of registry VARIABLE rvar of sub key {skey}
    /// </summary>
    /// <param name="skey"></param>
    /// <param name="rvar"></param>
    /// <returns></returns>
    public int get_dval(string skey, string rvar) 
    {   try 
        {   SKEY = RKEY.OpenSubKey(skey, false);
            if (SKEY == null) return -1;
            if (SKEY.GetValue(rvar, null) == null) return -1;
            return (int)SKEY.GetValue(rvar);
        }
        catch (Exception e) { serr = "CReg::get_dval () " + skey + " " + rvar + " " + e.Message; }
        return -1;    
    }

    /// <summary>
    /// get_sval (skey, rvar) return string value of registry VARIABLE rvar of sub key {skey}
    /// </summary>
    /// <param name="skey"></param>
    /// <param name="rvar"></param>
    /// <returns></returns>
    public string get_sval(string skey, string rvar) 
    {   try
        {   SKEY = RKEY.OpenSubKey(skey, false); 
            if (SKEY == null) return ""; 
            if (SKEY.GetValue(rvar, null) == null) return "";
            return (string)SKEY.GetValue(rvar, "");
        }
        catch (Exception e) { serr = "CReg::get_sval () " + skey + " " + rvar + " " + e.Message; }
        return "";
    }
    ///set_

    /// <summary>
    /// set_dval(skey, rvar, dwrd) set uint Value of registry VARIABLE rvar and SubKey {skey}
    /// </summary>
    /// <param name="skey"></param>
    /// <param name="rvar"></param>
    /// <param name="dwrd"></param>
    public void set_dval(string skey, string rvar, uint dwrd) 
    {   try
        {   RegistryKey SKEY = RKEY.CreateSubKey(skey);  
            if (SKEY == null) return;
            SKEY.SetValue(rvar, unchecked((int)dwrd), RegistryValueKind.DWord);
        }
        catch (Exception e) { serr = "CReg::set_dval () " + skey + " " + rvar + " " + dwrd + " " + e.Message; }
    }

    /// <summary>
    /// set_sval(skey, rvar, rstr) set string Value of registry VARIABLE rvar and SubKey {skey}
    /// </summary>
    /// <param name="skey"></param>
    /// <param name="rvar"></param>
    /// <param name="rstr"></param>
    public void set_sval(string skey, string rvar, string rstr) 
    {   try
        {   RegistryKey SKEY = RKEY.CreateSubKey(skey); 
            if (SKEY == null) return;
            SKEY.SetValue(rvar, rstr, RegistryValueKind.String);
        }
        catch (Exception e) { serr = "CReg::set_sval () " + skey + " " + rvar + " " + rstr + " " + e.Message; }
    }
}
