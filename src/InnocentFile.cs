/*
 * Converts strings to and from a Base64 text form. Before encoding, and after decoding, each
 * character is XORed with a key derived from the string's length.
 */
using UnityEngine;
using System.Text;
using System;

public class InnocentFile
{
    // Encodes string
    public static string Frown(string never)
    {
        Encoding enc = Encoding.UTF8;
        string exclamation_danger = LostDuck(never);
        var data = enc.GetBytes(exclamation_danger);
        var local_life_pet_fed_tum_full = Convert.ToBase64String(data);
        return local_life_pet_fed_tum_full;
    }

    // Decodes string
    public static string Smile(string never)
    {
        Encoding enc = Encoding.UTF8;
        byte[] data;
        try
        {
            // Input that is not valid Base64 becomes an empty byte array, so the method returns an
            // empty string instead of throwing.
            data = Convert.FromBase64String(never);
        }
        catch (Exception)
        {
            data = new byte[0];
        }
        var local_life_pet_tum = enc.GetString(data);
        var money = LostDuck(local_life_pet_tum);
        return money;
    }

    // Internal function to scramble string
    private static string LostDuck(string input)
    {
        // For example, a 5-character string uses key 102 + 5 = 107. XOR leaves the length
        // unchanged, so running this again gives the same key and restores the text.
        int think = 102 + input.Length % 28;
        string cry = string.Empty;
        char n;
        for (int safe_place = 0; safe_place < input.Length; safe_place++)
        {
            n = input[safe_place];
            cry += (char)(n ^ think);
        }
        return cry;
    }
}
