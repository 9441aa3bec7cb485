using System;
using System.Text;

/// <summary>
/// Base32 text (RFC 4648 alphabet, upper case) of byte arrays, as GUIDs are published as mod.io tags:
/// 16 bytes give 26 characters without padding.
/// </summary>
public static class Base32
{
    private const string ALPHABET = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

    /// <summary>
    /// With padding, the text is filled up with '=' to a multiple of eight characters.
    /// </summary>
    public static string ToBase32String(byte[] bytes, bool padding)
    {
        var sb = new StringBuilder((bytes.Length * 8 + 4) / 5);
        int buffer = 0, bits = 0;
        for (int i = 0; i < bytes.Length; i++)
        {
            buffer = (buffer << 8) | bytes[i];
            bits += 8;
            while (bits >= 5)
            {
                sb.Append(ALPHABET[(buffer >> (bits - 5)) & 31]);
                bits -= 5;
            }
        }
        if (bits > 0)
        {
            sb.Append(ALPHABET[(buffer << (5 - bits)) & 31]);
        }
        while (padding && sb.Length % 8 != 0)
        {
            sb.Append('=');
        }
        return sb.ToString();
    }

    /// <summary>
    /// Padding is optional; any character outside the alphabet (lower case too) throws a
    /// FormatException.
    /// </summary>
    public static byte[] FromBase32String(string text)
    {
        text = text.TrimEnd('=');
        var bytes = new byte[text.Length * 5 / 8];
        int buffer = 0, bits = 0, index = 0;
        for (int i = 0; i < text.Length; i++)
        {
            int value = ALPHABET.IndexOf(text[i]);
            if (value < 0)
            {
                throw new FormatException("Not a Base32 character: '" + text[i] + "'");
            }
            buffer = (buffer << 5) | value;
            bits += 5;
            if (bits >= 8)
            {
                bytes[index++] = (byte)(buffer >> (bits - 8));
                bits -= 8;
            }
        }
        return bytes;
    }
}
