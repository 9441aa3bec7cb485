/*
 * Span search helpers and allocation-free text splitting over ReadOnlySpan<char>. The TryGet...
 * methods turn IndexOf and LastIndexOf results into the try-pattern. GetLine and GetSpanSection
 * peel one piece off the front of a span and hand back the rest. SpanLineEnumerator and
 * SpanSplitEnumerator call them repeatedly, keeping the remaining text and the offset of the
 * current piece, so foreach can walk lines or fields without creating strings.
 */
using System;

public static class SpanHelpers
{
    /// <summary>
    /// On a miss, index is set to 0, which is also a valid hit position, so callers must check the
    /// return value. The seven overloads below follow the same pattern for sub-span searches and
    /// for last occurrences.
    /// </summary>
    public static bool TryGetIndexOf<T>(this Span<T> span, T thing, out int index) where T : IEquatable<T>
    {
        var idx = span.IndexOf(thing);
        if (idx == -1)
        {
            index = 0;
            return false;
        }
        else
        {
            index = idx;
            return true;
        }
    }

    /// <summary>
    /// thing must match as one contiguous run, and index is where that run starts.
    /// </summary>
    public static bool TryGetIndexOf<T>(this Span<T> span, ReadOnlySpan<T> thing, out int index) where T : IEquatable<T>
    {
        var idx = span.IndexOf(thing);
        if (idx == -1)
        {
            index = 0;
            return false;
        }
        else
        {
            index = idx;
            return true;
        }
    }

    public static bool TryGetIndexOf<T>(this ReadOnlySpan<T> span, T thing, out int index) where T : IEquatable<T>
    {
        var idx = span.IndexOf(thing);
        if (idx == -1)
        {
            index = 0;
            return false;
        }
        else
        {
            index = idx;
            return true;
        }
    }

    public static bool TryGetIndexOf<T>(this ReadOnlySpan<T> span, ReadOnlySpan<T> thing, out int index) where T : IEquatable<T>
    {
        var idx = span.IndexOf(thing);
        if (idx == -1)
        {
            index = 0;
            return false;
        }
        else
        {
            index = idx;
            return true;
        }
    }

    /// <summary>
    /// Finds the last occurrence; searching 'a' in "abca" gives index 3.
    /// </summary>
    public static bool TryGetLastIndexOf<T>(this Span<T> span, T thing, out int index) where T : IEquatable<T>
    {
        var idx = span.LastIndexOf(thing);
        if (idx == -1)
        {
            index = 0;
            return false;
        }
        else
        {
            index = idx;
            return true;
        }
    }

    public static bool TryGetLastIndexOf<T>(this Span<T> span, ReadOnlySpan<T> thing, out int index) where T : IEquatable<T>
    {
        var idx = span.LastIndexOf(thing);
        if (idx == -1)
        {
            index = 0;
            return false;
        }
        else
        {
            index = idx;
            return true;
        }
    }

    public static bool TryGetLastIndexOf<T>(this ReadOnlySpan<T> span, T thing, out int index) where T : IEquatable<T>
    {
        var idx = span.LastIndexOf(thing);
        if (idx == -1)
        {
            index = 0;
            return false;
        }
        else
        {
            index = idx;
            return true;
        }
    }

    public static bool TryGetLastIndexOf<T>(this ReadOnlySpan<T> span, ReadOnlySpan<T> thing, out int index) where T : IEquatable<T>
    {
        var idx = span.LastIndexOf(thing);
        if (idx == -1)
        {
            index = 0;
            return false;
        }
        else
        {
            index = idx;
            return true;
        }
    }

    // --- Lines
    public static ReadOnlySpan<char> GetLine(this ReadOnlySpan<char> src, out ReadOnlySpan<char> rest)
        => GetLine(src, out rest, out _);
    /// <summary>
    /// Returns the text before the first '\n' or '\r', where a '\r' directly followed by '\n'
    /// counts as one break. Example: "ab\r\ncd" gives "ab", rest "cd" and length 4. "\n\r" is two
    /// breaks, so the '\r' begins an empty next line. With no break, the whole input is returned,
    /// rest is empty and the length is src.Length.
    /// </summary>
    public static ReadOnlySpan<char> GetLine(this ReadOnlySpan<char> src, out ReadOnlySpan<char> rest, out int lineLenIncludingBreaks)
    {
        var break1Idx = src.IndexOfAny("\n\r");
        if (break1Idx == -1)
        {
            rest = default;
            lineLenIncludingBreaks = src.Length;
            return src;
        }

        var nextIdx = break1Idx + 1;

        var isCrLf = src[break1Idx] == '\r';
        // The length check keeps a trailing lone '\r' from reading past the end.
        if (isCrLf && src.Length != nextIdx && src[nextIdx] == '\n') 
            nextIdx++;

        lineLenIncludingBreaks = nextIdx;
        rest = src.Slice(nextIdx);
        return src.Slice(0, break1Idx);
    }

    public static SpanLineEnumerator GetLineEnumerator(this ReadOnlySpan<char> span) => new SpanLineEnumerator(span);
    /// <summary>
    /// Counts what the enumerator yields: "a\nb" gives 2 and an empty span gives 0. Both "a\n" and
    /// "a\n\n" give 1, because a final empty piece with nothing after it ends the enumeration.
    /// </summary>
    public static int ScanCountingLines(this ReadOnlySpan<char> span)
    {
        var lineEnumerator = span.GetLineEnumerator();
        int count = 0;
        while (lineEnumerator.MoveNext())
        {
            count++;
        }

        return count;
    }
    
    // --- Splitting
    public static ReadOnlySpan<char> GetSpanSection(this ReadOnlySpan<char> src, out ReadOnlySpan<char> rest) => GetLine(src, out rest, out _);
    /// <summary>
    /// Like GetLine, but splits at the first splitChar, and spanLen includes the separator.
    /// Example: "x,y" with ',' gives "x", rest "y" and spanLen 2. The overload above without
    /// splitChar splits at line breaks through GetLine.
    /// </summary>
    public static ReadOnlySpan<char> GetSpanSection(this ReadOnlySpan<char> src, char splitChar, 
                                                    out ReadOnlySpan<char> rest, out int spanLen)
    { 
        var splitCharIdx = src.IndexOf(splitChar);
        if (splitCharIdx == -1)
        {
            rest = default;
            spanLen = src.Length;
            return src;
        }

        var nextIdx = splitCharIdx + 1;
        
        spanLen = nextIdx;
        rest = src.Slice(nextIdx);
        return src.Slice(0, splitCharIdx);
    }
    public static SpanSplitEnumerator GetSplitEnumerator(this ReadOnlySpan<char> span, char splitChar) => new SpanSplitEnumerator(span, splitChar);
}

/// <summary>
/// Walks the lines of a char span. GetEnumerator returns a copy so foreach works on this ref
/// struct; as a result, a foreach advances the copy and leaves the original variable where it was.
/// </summary>
public ref struct SpanLineEnumerator
{
    private ReadOnlySpan<char> _remaining;
    private ReadOnlySpan<char> _current;
    private int _currentLen;
    /// <summary>
    /// Offset of Current within the original span, -1 before the first MoveNext. Each step adds the
    /// previous line's length including its break, so for "ab\r\ncd" the indexes are 0 and 4.
    /// </summary>
    public int CurrentIndex { get; private set; }

    public ReadOnlySpan<char> Remaining => _remaining;
    public ReadOnlySpan<char> Current => _current;

    public SpanLineEnumerator GetEnumerator() => this;

    public SpanLineEnumerator(ReadOnlySpan<char> buffer)
    {
        _remaining = buffer;
        _current = default;
        _currentLen = 0;
        CurrentIndex = -1;
    }
    
    public bool MoveNext()
    {
        CurrentIndex = CurrentIndex == -1 ? 0 : CurrentIndex + _currentLen;
        _current = _remaining.GetLine(out _remaining, out _currentLen);
        // Stops only when both the line and the rest are empty, so an empty line is still yielded
        // when text follows it: "a\n\nb" gives "a", "" and "b".
        return !_current.IsEmpty || !_remaining.IsEmpty;
    }
}

/// <summary>
/// Same walk as SpanLineEnumerator, but splitting at a single character.
/// </summary>
public ref struct SpanSplitEnumerator
{
    private readonly char _splitChar;
    
    private ReadOnlySpan<char> _remaining;
    private ReadOnlySpan<char> _current;
    private int _currentLen;
    public int CurrentIndex { get; private set; }

    public ReadOnlySpan<char> Remaining => _remaining;
    public ReadOnlySpan<char> Current => _current;

    public SpanSplitEnumerator GetEnumerator() => this;

    public SpanSplitEnumerator(ReadOnlySpan<char> buffer, char splitChar)
    {
        _splitChar = splitChar;
        _remaining = buffer;
        _current = default;
        _currentLen = 0;
        CurrentIndex = -1;
    }
    
    public bool MoveNext()
    {
        CurrentIndex = CurrentIndex == -1 ? 0 : CurrentIndex + _currentLen;
        _current = _remaining.GetSpanSection(_splitChar, out _remaining, out _currentLen);
        // For "a,,b" with ',' this yields "a", "" and "b"; for "a," it yields only "a", because
        // the trailing empty field ends the loop.
        return !_current.IsEmpty || !_remaining.IsEmpty;
    }

}
