/// <summary>
/// Plain holder of package fields with no behavior; every field starts null or 0.
/// </summary>
public class PackageInfo
{ 
	public string sign; 
	public string publ; 
	public string name; 
	public string vers;  
	public string InstallCommand; 
	public string idat;  
	public int ipos; 
    public int code;
	public PackageInfo() 
	{ 
	} 
}
