/*
 * Writes an HTML page piece by piece into the caller-assigned Writer, which every method except
 * htm_css needs to be set first. The page is exactly the sequence of calls the caller makes:
 * htm_top opens html and body, and htm_end closes them and flushes. No method tracks open
 * elements, so the caller pairs openings with closings. A table runs htm_tab, a header row from
 * tab_col, rows from tab_row, then tab_end, and RowCounter and ShowRowNumbers are shared across
 * those calls. Most methods catch exceptions and print them to the console rather than throwing.
 */
using System; 
using System.IO; 
using System.Collections.Generic; 

public class HtmlWriter
{
    public StreamWriter Writer = null; 
    /// <summary>
    /// Numbers data rows. htm_tab resets it to 0, and it is incremented only while ShowRowNumbers
    /// is true, so the first numbered row shows 1.
    /// </summary>
    public uint RowCounter = 0; 
    /// <summary>
    /// Adds a leading Nr column to headers and rows; keep it unchanged between tab_col and the
    /// tab_row calls of one table, or the columns shift.
    /// </summary>
    public bool ShowRowNumbers = false; 
    public HtmlWriter() 
    { 
        Console.WriteLine("CHTM ()"); 
    } 

    /// <summary>
    /// Writes base.css into the current working directory, independent of Writer; its rules match
    /// WriteAlternateStyleSheet. The StreamWriter is created outside the try, so failing to create
    /// the file throws to the caller, while write errors are only printed.
    /// </summary>
    public void htm_css() 
    { 
        StreamWriter fp = new StreamWriter("base.css"); 
        try 
        { 
            fp.WriteLine("/* base.css */");     
            fp.WriteLine();
            fp.WriteLine("body {color:#000000; font-family:Verdana, Arial, Helvetica; font-size: 80%;}");
            fp.WriteLine(" .h2 {color:#999999; font-family:Verdana, Arial, Helvetica; font-size:200%; padding-top:20px; padding-bottom:20px;}");            
            fp.WriteLine(" .h3 {color:#999999; font-family:Verdana, Arial, Helvetica; font-size:150%; padding-top:10px; padding-bottom:10px;}");            
            fp.WriteLine(" .h4 {color:#999999; font-family:Verdana, Arial, Helvetica; font-size:120%; padding-top:10px; padding-bottom:10px;}");            
            fp.WriteLine("  th {color:#000000; font-family:Verdana, Arial, Helvetica; font-size: 60%;}");
            fp.WriteLine("  td {color:#000000; font-family:Verdana, Arial, Helvetica; font-size: 60%;}");
            fp.Close(); 
        } 
        catch (Exception e) 
        { 
            Console.WriteLine("CHTM::htm_css () " + e.Message); 
        } 
    }

    /// <summary>
    /// Embeds styles in the page. Unlike WriteAlternateStyleSheet, the body text is 60% and the .h3
    /// and .h4 headings are blue (#3333cc) rather than grey.
    /// </summary>
    public void WriteStyleSheet() 
    { 
        try 
        { 
            Writer.WriteLine("<style>"); 
            Writer.WriteLine("<!--"); 
            Writer.WriteLine("  body {color:#000000; font-family:Verdana, Arial, Helvetica; font-size: 60%;}");
            Writer.WriteLine("   .h2 {color:#999999; font-family:Verdana, Arial, Helvetica; font-size:200%; padding-top:20px; padding-bottom:20px;}");            
            Writer.WriteLine("   .h3 {color:#3333cc; font-family:Verdana, Arial, Helvetica; font-size:150%; padding-top:10px; padding-bottom:10px;}");            
            Writer.WriteLine("   .h4 {color:#3333cc; font-family:Verdana, Arial, Helvetica; font-size:120%; padding-top:10px; padding-bottom:10px;}");            
            Writer.WriteLine("    th {color:#000000; font-family:Verdana, Arial, Helvetica; font-size: 60%;}");
            Writer.WriteLine("    td {color:#000000; font-family:Verdana, Arial, Helvetica; font-size: 60%;}");
            Writer.WriteLine("-->"); 
            Writer.WriteLine("</style>"); 
            Writer.WriteLine("");
        } 
        catch (Exception e) 
        { 
            Console.WriteLine("CHTM::htm_sty () " + e.Message); 
        } 
    }

    public void WriteAlternateStyleSheet() 
    { 
        try 
        { 
            Writer.WriteLine("<style>"); 
            Writer.WriteLine("<!--"); 
            Writer.WriteLine("  body {color:#000000; font-family:Verdana, Arial, Helvetica; font-size: 80%;}");
            Writer.WriteLine("   .h2 {color:#999999; font-family:Verdana, Arial, Helvetica; font-size:200%; padding-top:20px; padding-bottom:20px;}");            
            Writer.WriteLine("   .h3 {color:#999999; font-family:Verdana, Arial, Helvetica; font-size:150%; padding-top:10px; padding-bottom:10px;}");            
            Writer.WriteLine("   .h4 {color:#999999; font-family:Verdana, Arial, Helvetica; font-size:120%; padding-top:10px; padding-bottom:10px;}");            
            Writer.WriteLine("    th {color:#000000; font-family:Verdana, Arial, Helvetica; font-size: 60%;}");
            Writer.WriteLine("    td {color:#000000; font-family:Verdana, Arial, Helvetica; font-size: 60%;}");
            Writer.WriteLine("-->"); 
            Writer.WriteLine("</style>"); 
            Writer.WriteLine("");
        } 
        catch (Exception e) 
        { 
            Console.WriteLine("CHTM::htm_sty () " + e.Message); 
        } 
    }

    /// <summary>
    /// The meta tag comes before &lt;html&gt;, and WriteTitle adds its head element wherever it is
    /// called, so element order is entirely the caller's.
    /// </summary>
    public void htm_top() 
    { 
        try 
        { 
            Writer.WriteLine("<meta http-equiv='Content-Type' content='text/html; charset=UTF-8'>");
            Writer.WriteLine("");
            
            Writer.WriteLine("<html>");
            Writer.WriteLine("<body>");
            Writer.WriteLine(""); 
        } 
        catch (Exception e) 
        { 
            Console.WriteLine("CHTM::htm_top () " + e.Message); 
        } 
    }

    public void WriteTitle(string s) 
    { 
        try 
        { 
            Writer.WriteLine("<head><title>" + s + "</title></head>");
            Writer.WriteLine(""); 
        } 
        catch (Exception e) 
        { 
            Console.WriteLine("CHTM::htm_tit () " + e.Message); 
        } 
    }

    public void WriteLink(string u, string s) 
    { 
        try 
        { 
            Writer.WriteLine("<a href= '{0}'>{1}</a>", u, s);
            Writer.WriteLine(); 
        } 
        catch (Exception e) 
        { 
            Console.WriteLine("CHTM::htm_lnk () " + e.Message); 
        } 
    }
    public void htm_img(string s, string a) 
    { 
        try 
        { 
            Writer.WriteLine("<img src='{0}' alt='{1}'/>", s, a);
            Writer.WriteLine(""); 
        } 
        catch (Exception e) 
        { 
            Console.WriteLine("CHTM::htm_tag () " + e.Message); 
        } 
    }
    /// <summary>
    /// i picks the wrapper: 0 a line break, 1 a paragraph start, 2 to 4 the heading classes from
    /// the style sheets, 5 code. Any other i writes only the blank line.
    /// </summary>
    public void htm_tag(string s, int i) 
    { 
        try 
        { 
            switch (i) 
            { 
                case 0: Writer.WriteLine("{0}<br>",s); break; 
                case 1: Writer.WriteLine("<p>{0}",s); break; 
                case 2: Writer.WriteLine("<div class='h2'>{0}</div>",s); break; 
                case 3: Writer.WriteLine("<div class='h3'>{0}</div>",s); break; 
                case 4: Writer.WriteLine("<div class='h4'>{0}</div>",s); break; 
                case 5: Writer.WriteLine("<code>{0}</code>",s); break; 
            } 
            Writer.WriteLine(""); 
        } 
        catch (Exception e) 
        { 
            Console.WriteLine("CHTM::htm_tag () " + e.Message); 
        } 
    }
    /// <summary>
    /// Writes an anchor named l before a heading of class h2, h3 or h4, so a WriteLink whose u is
    /// "#" plus l jumps to it. An i outside 2 to 4 writes only the blank line.
    /// </summary>
    public void WriteAnchorHeading(string l, string s, int i) 
    { 
        try 
        { 
            switch (i) 
            { 
                case 2: 
                    Writer.WriteLine("<a name='{0}'></a><div class='h2'>{1}</div>", l, s); 
                    break; 
                case 3: 
                    Writer.WriteLine("<a name='{0}'></a><div class='h3'>{1}</div>", l, s); 
                    break; 
                case 4: 
                    Writer.WriteLine("<a name='{0}'></a><div class='h4'>{1}</div>", l, s); 
                    break; 
            } 
            Writer.WriteLine(""); 
        } 
        catch (Exception e) 
        { 
            Console.WriteLine("CHTM::htm_stg () " + e.Message); 
        } 
    } 
    /// <summary>
    /// i selects one step of a list: 0 and 1 open ordered and unordered lists, 2 adds an item, and
    /// 3 and 4 close them. 5 and 6 add an item linking s with ".htm" or ".php" appended, so "index"
    /// links to "index.htm".
    /// </summary>
    public void WriteListItem(string s, int i) 
    { 
        try 
        { 
            switch (i) 
            { 
                case 0: Writer.WriteLine("<ol>"); break; 
                case 1: Writer.WriteLine("<ul>"); break; 
                case 2: Writer.WriteLine("  <li>{0}</li>", s); break; 
                case 3: Writer.WriteLine("</ol>"); Writer.WriteLine(""); break; 
                case 4: Writer.WriteLine("</ul>"); Writer.WriteLine(""); break; 
                case 5: Writer.WriteLine("  <li><a href= '{0}'>{1}</a></li>", (s + ".htm"), s); break; 
                case 6: Writer.WriteLine("  <li><a href= '{0}'>{1}</a></li>", (s + ".php"), s); break; 
            } 
        } 
        catch (Exception e) 
        { 
            Console.WriteLine("CHTM::htm_lst () " + e.Message); 
        } 
    } 
    /// <summary>
    /// Opens a table and restarts row numbering; call it before tab_col and tab_row.
    /// </summary>
    public void htm_tab() 
    { 
        try 
        { 
            Writer.WriteLine("<table border=1 cellspacing=0 cellpadding=3 style='border-collapse: collapse' bordercolor='#808080'>"); 
            RowCounter = 0; 
        } 
        catch (Exception e) 
        { 
            Console.WriteLine("CHTM::htm_tab () " + e.Message); 
        } 
    } 
    /// <summary>
    /// typ 0 splits col on '|' and 1 on tab, so "Host|Idx|Name|Data" yields four header cells. Any
    /// other typ keeps the two empty strings fld starts with, giving two empty cells.
    /// </summary>
    public void tab_col(string col, int typ) 
    { 
        string[] fld = {"",""}; 
        try 
        { 
            Writer.WriteLine("<tr>"); 
            if (typ == 0) fld = col.Split('|'); 
            if (typ == 1) fld = col.Split('\t'); 
            if (ShowRowNumbers) Writer.WriteLine("  <th bgcolor='#e0e0e0'>Nr</th>"); 
            foreach (string f in fld) 
            { 
                Writer.WriteLine("  <th bgcolor='#e0e0e0'>" + f + "</th>"); 
            } 
            Writer.WriteLine("</tr>"); 
            Writer.Flush(); 
        } 
        catch (Exception e) 
        { 
            Console.WriteLine("CHTM::tab_typ () " + e.Message); 
        } 
    } 
    /// <summary>
    /// Writes one th per list entry, so an empty list gives a row holding only the optional Nr
    /// cell.
    /// </summary>
    public void tab_col(List<string> col) 
    { 
        try 
        { 
            Writer.WriteLine("<tr>"); 
            if (ShowRowNumbers) Writer.WriteLine("  <th bgcolor='#e0e0e0'>Nr</th>"); 
            foreach (string f in col) 
            { 
                Writer.WriteLine("  <th bgcolor='#e0e0e0'>" + f + "</th>"); 
            } 
            Writer.WriteLine("</tr>"); 
            Writer.Flush(); 
        } 
        catch (Exception e) 
        { 
            Console.WriteLine("CHTM::tab_col () " + e.Message); 
        } 
    } 
    /// <summary>
    /// Splits like tab_col, so a row needs the same typ and field count as its header to line up; a
    /// line from CNet.get_info fits typ 0. Unlike tab_col, it does not flush: rows reach the stream
    /// at tab_end or htm_end.
    /// </summary>
    public void tab_row(string row, int typ) 
    { 
        string[] fld = {"",""}; 
        try 
        { 
            if (typ == 0) fld = row.Split('|'); 
            if (typ == 1) fld = row.Split('\t'); 
            Writer.WriteLine("<tr>"); 
            if (ShowRowNumbers) 
            { 
                RowCounter++; 
                Writer.WriteLine("  <td align = 'right'>" + RowCounter.ToString() + "</td>"); 
            } 
            foreach (string f in fld) 
                Writer.WriteLine("  <td>" + f + "</td>"); 
            Writer.WriteLine("</tr>"); 
        } 
        catch (Exception e) 
        { 
            Console.WriteLine("CHTM::tab_row () " + e.Message); 
        } 
    } 
    public void tab_row(List<string> row) 
    { 
        try 
        { 
            Writer.WriteLine("<tr>"); 
            if (ShowRowNumbers) 
            { 
                RowCounter++; 
                Writer.WriteLine("  <td align = 'right'>" + RowCounter.ToString() + "</td>"); 
            } 
            foreach (string f in row) 
                Writer.WriteLine("  <td>" + f + "</td>"); 
            Writer.WriteLine("</tr>"); 
        } 
        catch (Exception e) 
        { 
            Console.WriteLine("CHTM::tab_row () " + e.Message); 
        } 
    } 
    /// <summary>
    /// Not wrapped in try, so a null Writer or a write failure throws to the caller. It flushes any
    /// buffered rows.
    /// </summary>
    public void tab_end() 
    { 
        Writer.WriteLine("</table>");
        Writer.WriteLine(""); 
        Writer.Flush(); 
    } 
    /// <summary>
    /// Splits text on any char in c and pads each label with spaces to the longest label, at least
    /// 4: for "id|name", "id" becomes "id  ". The submit button is indented by that width plus two.
    /// Each unpadded label also becomes its input's name.
    /// </summary>
    public void WriteSearchForm(string text, char[] c) 
    { 
        int slen = 4; 
        string f, s; 
        string[] flds; 
        try 
        { 
            Writer.WriteLine("<form method='post'>"); 
            flds = text.Split(c); 
            foreach (string fld in flds) 
            { 
                if (fld.Length > slen) 
                    slen = fld.Length; 
            } 
            foreach (string fld in flds) 
            { 
                s = fld; 
                while (s.Length < slen) s = s + " ";
                f = "  " + s + ": <input type='text' name='" + fld + "' size='10'>"; 
                Writer.WriteLine(f); 
            } 
            s = "";
            while (s.Length < slen) s = s + " ";
            Writer.WriteLine("  " + s + "  <input type='submit' value='Find'>"); 
            Writer.WriteLine("</form>"); 
            Writer.WriteLine(); 
        } 
        catch (Exception e) 
        { 
            Console.WriteLine("CHTM::frm_typ () " + e.Message); 
        } 
    } 
    /// <summary>
    /// A one-field form: text is the label and name the posted field name.
    /// </summary>
    public void WriteField(string text, string name) 
    { 
        try 
        { 
            Writer.WriteLine("<form method='post'>"); 
            Writer.WriteLine("  " + text + ":");
            Writer.WriteLine("  <input type='text' name='" + name + "' size='100'>"); 
            Writer.WriteLine("  <input type='submit' value='Find'>"); 
            Writer.WriteLine("</form>"); 
        } 
        catch (Exception e) 
        { 
            Console.WriteLine("CHTM::htm_fld () " + e.Message); 
        } 
    } 
    /// <summary>
    /// Closes body and html and flushes; Writer itself stays open for the caller to close.
    /// </summary>
    public void htm_end() 
    { 
        try 
        { 
            Writer.WriteLine("</body>"); 
            Writer.WriteLine("</html>"); 
            Writer.Flush(); 
        } 
        catch (Exception e) 
        { 
            Console.WriteLine("CHTM::htm_end () " + e.Message); 
        } 
    }
    /// <summary>
    /// Runs whenever the garbage collector finalizes the object, not at a predictable point, and
    /// only logs to the console.
    /// </summary>
    ~HtmlWriter() 
    { 
        Console.WriteLine("~CHTM ()"); 
    } 
}
