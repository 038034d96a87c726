/*
 * Turns a string into hex-digit text and back again. encrypt writes the low byte of each character
 * as two hex digits and swaps the two digits. decrypt swaps each pair back and parses it as one
 * character. Both methods catch any exception, keep its message in cerr and return the string
 * built up to that point.
 */
using System;
using System.Text;

public class CRYP
{
    public   string cerr = "";
    
    public   string encrypt(string s) 
    {
        StringBuilder sb1 = new StringBuilder(s, s.Length);
        try
        {   byte[] byt = new byte[s.Length];
            for (int x = 0; x < s.Length; x++) { byt[x] = (byte)sb1[x]; }
            s = BitConverter.ToString(byt);
            // For example, "AB" gives the bytes 41 42, which BitConverter shows as "41-42". This
            // loop skips every third character (the dash) and swaps each pair, giving "1424".
            StringBuilder sb2 = new StringBuilder(s, s.Length); s = ""; 
            for (int x = 0; x < sb2.Length; x++) 
            { if ((x % 3) == 0) { s+=sb2[x+1]; } if ((x % 3) == 1) {s+=sb2[x-1];}}
        }
        catch (Exception e) {cerr = e.Message;}
        return s; 
    }
    public   string decrypt(string s) 
    {
        StringBuilder sb1 = new StringBuilder(s, s.Length); s = "";
        try
        {   for (int x = 0; x < sb1.Length; x++) 
            { if ((x % 2) == 0) { s+=sb1[x+1]; } if ((x % 2) == 1) {s+=sb1[x-1];}}
            StringBuilder sb2 = new StringBuilder(s, s.Length); s = "";
            for (int x = 0; x < sb2.Length; x++) 
            { if ((x % 2) == 0) 
                { s += (char)(Convert.ToInt16(new string(sb2[x],1),16) * 16 + 
                     (Convert.ToInt16(new string(sb2[x+1],1),16)));
                }
            }
        }
        catch (Exception e) {cerr = e.Message;}
        return s;
    }
}
