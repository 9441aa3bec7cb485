/*
 * Converts between bytes and uppercase hexadecimal text. HexEncodeBytes writes two characters per
 * byte, high nibble first, into a caller span, and BytesToHexString builds a string on top of it.
 * TryParseHexStringToByteSpan decodes into a caller buffer and reports length problems through
 * ParseResult instead of throwing.
 */
using System;

public static class HexUtils
{
    public enum ParseResult
    {
        Success,
        MismatchedLengths,
        DestinationTooSmall,
    }

    private const int MAX_STACK_ALLOC_CHARS= 2048;

    private static ReadOnlySpan<byte> HexAlphabetBytes
    {
        get
        {
            return new byte[]
            {
                (byte)'0', (byte)'1', (byte)'2', (byte)'3', (byte)'4', (byte)'5', (byte)'6', (byte)'7',
                (byte)'8', (byte)'9', (byte)'A', (byte)'B', (byte)'C', (byte)'D', (byte)'E', (byte)'F'
            };
        }
    }

    public static void HexEncodeBytes(ReadOnlySpan<byte> inputBytes, Span<char> hexEncodedChars)
    {
        for (int i= 0; i < inputBytes.Length; i++)
        {
            // For 0xAF, 0xAF >> 4 = 10 gives 'A' and 0xAF & 0xF = 15 gives 'F'. hexEncodedChars
            // must hold twice inputBytes.Length characters.
            hexEncodedChars[i * 2]     = (char)HexAlphabetBytes[inputBytes[i] >> 4];
            hexEncodedChars[i * 2 + 1] = (char)HexAlphabetBytes[inputBytes[i] & 0xF];
        }
    }

    public static string BytesToHexString(ReadOnlySpan<byte> inputBytes)
    {
        int charCount= inputBytes.Length * 2;
        // Below 2048 characters the buffer lives on the stack, otherwise on the heap. For example,
        // 1000 bytes need 2000 chars (stack), while 1024 bytes need exactly 2048 (heap).
        Span<char> chars= charCount < MAX_STACK_ALLOC_CHARS ? stackalloc char[charCount] : new char[charCount];
        HexEncodeBytes(inputBytes, chars);
        return new string(chars);
    }

    public static ParseResult TryParseHexStringToByteSpan(ReadOnlySpan<char> inputChars, Span<byte> decodedBytesBuffer, out Span<byte> resultSpan)
    {
        // Each byte takes two characters, so an odd length is rejected before anything is written
        // to decodedBytesBuffer.
        if (inputChars.Length % 2 != 0)
        {
            resultSpan= default;
            return ParseResult.MismatchedLengths;
        }

        int byteCount= inputChars.Length / 2;
        if (decodedBytesBuffer.Length < byteCount)
        {
            resultSpan= default;
            return ParseResult.DestinationTooSmall;
        }

        for (int byteIndex= 0, charIndex= 0; byteIndex < byteCount; byteIndex++, charIndex+= 2)
        {
            decodedBytesBuffer[byteIndex]= (byte)((HexCharToNibble(inputChars[charIndex]) << 4) | (byte)HexCharToNibble(inputChars[charIndex + 1]));
        }

        resultSpan= decodedBytesBuffer.Slice(0, byteCount);
        return ParseResult.Success;
    }

    private static int HexCharToNibble(char c)
    {
        // Compares against '9' and then 'Z' to map '0'-'9', 'A'-'F' and 'a'-'f'. For example, '7'
        // gives 7, 'B' gives 11, and 'f' gives 'f' - 'a' + 10 = 15.
        return c > '9' ? (c > 'Z' ? c - 'a' + 10 : c - 'A' + 10) : c - '0';
    }
}
