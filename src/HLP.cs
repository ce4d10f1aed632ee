/*
 * Computes a string hash from fixed seeds and integer arithmetic alone, so equal strings always
 * give equal values.
 */
namespace MauiTest;

public class HLP
{
    // hash that stays the same across runs and processes
    public static int GetDeterministicHashCode(string str)
    {
        unchecked
        {
            int hash1 = 352654597;
            int hash2 = hash1;

            // Characters at even indexes feed hash1 and odd ones feed hash2; the break stops an
            // odd-length string before reading past its end.
            for (int i = 0; i < str.Length; i += 2)
            {
                hash1 = ((hash1 << 5) + hash1) ^ str[i];
                if (i == str.Length - 1)
                    break;
                hash2 = ((hash2 << 5) + hash2) ^ str[i + 1];
            }

            return hash1 + (hash2 * 1566083941);
        }
    }
};
