/*
 * Lists file paths into a shared list and deletes directory trees, logging each failure with a
 * timestamp. The constructor must run first: it empties sarr and sets LogWriter. Both are static,
 * so every instance shares them, and constructing a new instance discards the paths gathered so
 * far.
 */
using System; 
using System.IO; 
using System.Collections.Generic; 

public class CDir 
{ 
    public string  name = "*.*"; 
    public static StreamWriter LogWriter; 
    public static List<string> sarr = new List<string>();
    public CDir(StreamWriter fp) 
    { 
        sarr.Clear(); 
        LogWriter = fp; 
    } 
    /// <summary>
    /// Adds each file under path that matches name to sarr, and recurses depth-first into
    /// subdirectories when b is true. Each recursive call has its own try, so an unreadable
    /// subdirectory is logged and its siblings are still searched.
    /// </summary>
    public void fnd_file(string path, bool b) 
    { 
        try 
        { 
            string[] f = Directory.GetFiles(path, name); 
            foreach (string s in f) 
            sarr.Add(s[0] + s.Substring(1).Replace('/', '\\')); // Mono lists "<path>/<name>": callers split on '\\'
            if (b) 
            { 
                f = Directory.GetDirectories(path); 
                foreach (string s in f) 
                    fnd_file(s, b); 
            } 
        } 
        catch (Exception ex) 
        { 
            LogWriter.WriteLine("{0:u} CDir::fnd_file () {1}", DateTime.Now, ex.Message); 
            LogWriter.Flush(); 
        } 
    } 
    /// <summary>
    /// Returns 0 once path is deleted or if it did not exist. Returns 1 when a file or reparse
    /// point cannot be deleted, stopping at once, and 2 when path itself cannot be removed. A
    /// failed attribute reset is only logged.
    /// </summary>
    public int del_sdir(string path) 
    { 
        if ( Directory.Exists(path) ) 
        { 
            DirectoryInfo di = new DirectoryInfo(path);
            FileInfo[] fia = di.GetFiles(); 
            foreach (FileInfo fi in fia) 
            { 
                try 
                { 
                    fi.Attributes = FileAttributes.Normal; 
                } 
                catch 
                { 
                    LogWriter.WriteLine("{0:u} CDir::del_sdir () ERROR FILE.Attributes {1} {2}", DateTime.Now, fi.FullName, fi.Attributes); 
                    LogWriter.Flush(); 
                } 
                try 
                { 
                    fi.Delete(); 
                } 
                catch (Exception ex) 
                { 
                    LogWriter.WriteLine("{0:u} CDir::del_sdir () ERROR FILE {1} {2}", DateTime.Now, fi.FullName, ex.Message); 
                    LogWriter.Flush(); 
                    return 1; 
                } 
            }           
            DirectoryInfo[] dia = di.GetDirectories(); 
            foreach (DirectoryInfo dix in dia) 
            { 
                try 
                { 
                    dix.Attributes = FileAttributes.Normal;
                } 
                catch 
                { 
                    LogWriter.WriteLine("{0:u} CDir::del_sdir () ERROR SDIR.Attributes {1} {2}", DateTime.Now, dix.FullName, dix.Attributes); 
                    LogWriter.Flush(); 
                } 
                // A reparse-point directory is deleted as an entry without descending into it.
                // Other subdirectories are emptied recursively, but that call's return value goes
                // unused; a subdirectory it could not empty makes Directory.Delete below fail,
                // which returns 2.
                if ((dix.Attributes & FileAttributes.ReparsePoint) != 0) 
                { 
                    try 
                    { 
                        dix.Delete(); 
                    } 
                    catch (Exception ex) 
                    { 
                        LogWriter.WriteLine("{0:u} CDir::del_sdir () ERROR DELETE REPARSE POINT {1} {2}", DateTime.Now, dix.FullName, ex.Message); 
                        LogWriter.Flush(); 
                        return 1; 
                    } 
                } 
                else del_sdir(dix.FullName); 
            } 
            try 
            { 
                Directory.Delete(path); 
            } 
            catch (Exception ex) 
            { 
                LogWriter.WriteLine("{0:u} CDir::del_sdir () ERROR PATH {1} {2}", DateTime.Now, path, ex.Message); 
                LogWriter.Flush(); 
                return 2; 
            } 
        } 
        return 0; 
    } 
}
