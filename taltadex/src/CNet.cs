/*
 * Maps and unmaps Windows network drives through the mpr.dll connection API, and writes a
 * pipe-separated report of the active network adapters. add_ndrv and del_ndrv return the native
 * result unchanged, and add_ndrv reads Password, user and ctyp from the public fields at call
 * time. get_info stands alone and records any exception text in serr instead of throwing.
 */
using System; 
using System.Net.NetworkInformation; 
using System.Net.Sockets; 
using System.Runtime.InteropServices; 
using System.IO; 

public class CNet
{ 
    public string Password = ""; 
    public string serr = ""; 
    public string user = ""; 
    public int ctyp = 1; 
    /// <summary>
    /// Passed by reference to WNetAddConnection2, so its field order and the int-sized enums must
    /// stay as they are for the native layout to match. add_ndrv sets only the type and both names,
    /// leaving the rest zero or null.
    /// </summary>
    private struct NETRESOURCE
    { 
        public RES_SCP oRES_SCP;
        public RES_TYP oRES_TYP;
        public RES_DYP oRes_DYP;
        public RES_USE oRES_USE;
        public string locName;
        public string rmtName;
        public string comt;
        public string prov;
    }            
    private enum RES_SCP : int
    { 
        RESOURCE_CONNECTED  = 0x0001, 
        RESOURCE_GLOBALNET  = 0x0002, 
        RESOURCE_REMEMBERED = 0x0003, 
        RESOURCE_RECENT     = 0x0004, 
        RESOURCE_CONTEXT    = 0x0005, 
    } 
    private enum RES_TYP : int //Type of resource           
    { 
        RESOURCETYPE_ANY      = 0x0000, 
        RESOURCETYPE_DISK     = 0x0001, 
        RESOURCETYPE_PRINT    = 0x0002, 
        RESOURCETYPE_RESERVED = 0x0003, 
    }            
    private enum RES_DYP : int 
    { 
        RESOURCEDISPLAYTYPE_GENERIC   =  0x0000, 
		RESOURCEDISPLAYTYPE_DOMAIN    =  0x0001, 
		RESOURCEDISPLAYTYPE_SERVER    =  0x0002, 
		RESOURCEDISPLAYTYPE_SHARE     =  0x0003, 
		RESOURCEDISPLAYTYPE_FILE      =  0x0004, 
		RESOURCEDISPLAYTYPE_GROUP     =  0x0005, 
		RESOURCEDISPLAYTYPE_NETWORK   =  0x0006, 
		RESOURCEDISPLAYTYPE_ROOT      =  0x0007, 
		RESOURCEDISPLAYTYPE_SHAREADMIN=  0x0008, 
		RESOURCEDISPLAYTYPE_DIRECTORY =  0x0009, 
		RESOURCEDISPLAYTYPE_TREE      =  0x000a, 
		RESOURCEDISPLAYTYPE_NDSCONTAINER   =0x000b, 
    } 
    private enum RES_USE : int 
    { 
        RESOURCEUSAGE_CONNECTABLE   = 0x0001, 
		RESOURCEUSAGE_CONTAINER     = 0x0002, 
		RESOURCEUSAGE_NOLOCALDEVICE = 0x0004, 
		RESOURCEUSAGE_SIBLING       = 0x0008, 
		RESOURCEUSAGE_ATTACHED      = 0x0010, 
    }

    [DllImport("mpr.dll")] 
    private static extern int WNetAddConnection2(ref NETRESOURCE NRES, 
            string p, string u, int i); 
    /// <summary>
    /// Returns 0 without connecting when ndrv is already a logical drive; otherwise returns the
    /// native result. ndrv is a bare name such as "Z:", because is_used appends the backslash.
    /// </summary>
    public int add_ndrv( string ndrv, string uncp) 
    { 
        NETRESOURCE NRES = new NETRESOURCE();
        NRES.oRES_TYP = CNet.RES_TYP.RESOURCETYPE_DISK; 
        NRES.locName  = ndrv; 
        NRES.rmtName = uncp; 
        if ( is_used(ndrv) ) return 0; 
        // Password and user go to the native call in that order, and ctyp is passed as its flags
        // argument.
        return WNetAddConnection2(ref NRES, Password, user, ctyp); 
    } 
    [DllImport("mpr.dll")] 
    private static extern int WNetCancelConnection2(string locName, uint u, int i); 
    /// <summary>
    /// bfrc becomes the native force argument as 1 or 0; the flags argument is always 0.
    /// </summary>
    public int del_ndrv( string ndrv, bool bfrc) 
    { 
        if ( bfrc ) 
            return WNetCancelConnection2(ndrv, 0, 1); 
        return WNetCancelConnection2(ndrv, 0, 0); 
    } 
    /// <summary>
    /// Compares ndrv plus a trailing backslash, ignoring case, with each entry from
    /// GetLogicalDrives: "z:" becomes "z:\" and matches "Z:\".
    /// </summary>
    public bool is_used( string ndrv) 
    { 
    string[] ds = Environment.GetLogicalDrives(); 
        for (int i=0; i<ds.Length; i++) 
        { 
            if (string.Compare(ndrv+@"\", ds[i], true) == 0) 
                return true; 
        }          
        return false; 
    } 
    /// <summary>
    /// Overwrites file with a header row, then writes one Host|Idx|Name|Data line per property of
    /// each adapter that is up and not loopback. Idx counts only those adapters, starting from 0,
    /// so indexes stay contiguous when others are skipped.
    /// </summary>
    public void get_info(string file) 
    { 
    string MyCompName = Environment.GetEnvironmentVariable("COMPUTERNAME"); 
    StreamWriter sw;         
    string MAC = ""; 
    string pre=""; 
    int cnt = 0; 
    try 
    { 
        using (sw = new StreamWriter(file)) 
        { 
            sw.WriteLine( "Host|Idx|Name|Data"); 
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces()) 
            { 
                if (nic.OperationalStatus==OperationalStatus.Up && nic.NetworkInterfaceType!=NetworkInterfaceType.Loopback) 
                { 
                    pre = MyCompName + "|" + cnt.ToString() + "|"; 
                    sw.WriteLine( pre + "Type|" + nic.NetworkInterfaceType); 
                    sw.WriteLine( pre + "Description|" + nic.Description ); 
                    // Speed is in bits per second and integer division drops the remainder:
                    // 100000000 prints as "100 MBit/s" and 54000000 as "54 MBit/s".
                    sw.WriteLine( pre + "Speed|" + (nic.Speed / 1000000).ToString() + " MBit/s" ); 
                    sw.Flush(); 
                    MAC = nic.GetPhysicalAddress().ToString(); 
                    sw.WriteLine( pre + "MAC Address|" + MAC); 
                    sw.Flush(); 
                    if(nic.Supports(NetworkInterfaceComponent.IPv4)) 
                    { 
                        IPInterfaceProperties ip = nic.GetIPProperties(); 
                        IPv4InterfaceProperties ipv4 = ip.GetIPv4Properties(); 
                        GatewayIPAddressInformationCollection addresses = ip.GatewayAddresses; 
                        sw.WriteLine( pre + "DhcpEnabled|" + ipv4.IsDhcpEnabled); 
                        sw.WriteLine( pre + "DNS Suffix|" + ip.DnsSuffix ); 
                        foreach (UnicastIPAddressInformation uip in nic.GetIPProperties().UnicastAddresses) 
                        { 
                            if (uip.Address.AddressFamily == AddressFamily.InterNetwork) 
                                sw.WriteLine( pre + "IP Address|" + uip.Address.ToString()); 
                        } 
                        foreach (GatewayIPAddressInformation d in addresses) 
                            sw.WriteLine( pre + "IP Gateway|" + d.Address.ToString()); 
                        sw.WriteLine( pre + "UsesWins|" + ipv4.UsesWins); 
                        sw.Flush(); 
                    }  
                    cnt++;
                } 
            } 
        } 
    } 
    catch (Exception ex) 
    { 
        // The message replaces serr. Lines written before the failure stay in the file, which the
        // using block closes.
        serr = ex.Message; 
    } 
    } 
} 
