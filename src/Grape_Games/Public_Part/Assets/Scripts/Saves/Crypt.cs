using System;

//--------------------------------------
//
// hides the numbers that Saves keeps as strings: the value xor a key, in base 36, reversed
//
//----------------------------------------
public static class Crypt
{
    const long key = 0x2F3A5C1B7D4E;
    const string digits = "0123456789abcdefghijklmnopqrstuvwxyz";

    public static string EncodeL(long v)
    {
        ulong x = (ulong)(v ^ key);
        string s = string.Empty;
        do
        {
            s += digits[(int)(x % 36)];
            x /= 36;
        } while (x > 0);
        return s;
    }

    public static long DecodeL(string s)
    {
        ulong x = 0;
        for (int i = s.Length - 1; i >= 0; i--)
        {
            x = x * 36 + (ulong)digits.IndexOf(s[i]);
        }
        return (long)x ^ key;
    }
}
