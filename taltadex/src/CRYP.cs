/*
 * Reversibly turns a string into swapped hex digits and back, keeping any exception text in cerr
 * and returning the partial result.
 */
using System; 
using System.Text; 

public class CRYP { 
    public string cerr = ""; 
    
    /// <summary>
    /// Each char keeps only its low byte. BitConverter.ToString gives "41-42", and the loop emits
    /// each group's two digits swapped while dropping dashes, so "AB" becomes "1424".
    /// </summary>
    public string encrypt(string s) 
    { 
        StringBuilder sb0 = new StringBuilder(s, s.Length); 
        StringBuilder sb1; 
        byte[] u8  = new byte[s.Length]; 
        try 
        {     
        for (int i=0; i< s.Length; i++) 
            u8[i] = (byte)sb0[i]; 
        s = BitConverter.ToString(u8);
        sb1 = new StringBuilder(s, s.Length); 
        s = ""; 
        for (int i=0; i< sb1.Length; i++) 
        { 
            if (i%3 == 0 ) s = s + sb1[i+1]; 
            if (i%3 == 1 ) s = s + sb1[i-1]; 
        } 
        } 
        catch (Exception e ) 
        { 
            cerr = e.Message; 
        } 
        return s; 

    } 
    //dekrypt 
    public string decrypt(string s) 
    { 
        StringBuilder sb0 = new StringBuilder(s, s.Length); 
        StringBuilder sb1; 
        try 
        { 
        s = ""; 
        for (int i=0; i< sb0.Length; i++) 
        { 
            if (i%2 == 0) s = s + sb0[i+1]; 
            if (i%2 == 1) s = s + sb0[i-1]; 
        } 
        sb1 = new StringBuilder(s, s.Length); 
        s = ""; 
        for (int i=0; i< sb1.Length; i++) 
        { 
            if (i%2 == 0) 
            { 
                s = s + (char)(Convert.ToInt16(new String(sb1[i],1),16)*16 + 
                    Convert.ToInt16(new String(sb1[i+1],1),16)); 
            } 
        } 
        } 
        catch (Exception e ) 
        { 
            cerr = e.Message; 
        } 
        return s; 
    } 
}
