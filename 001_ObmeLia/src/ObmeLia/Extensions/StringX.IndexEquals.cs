namespace ObmeLia.Extensions;

public static partial class StringX
{
    /// <summary>
    /// Compares count chars of value, starting at valueIndex, with the first count chars of
    /// comparand. Null strings throw, and so does a range outside either string.
    /// </summary>
    public static bool Equals(int count, string? value, int valueIndex, string? comparand)
    {
        if (value == null || comparand == null)
        {
            Throw.ArgumentNullException((value == null) ? ThrowArg.value : ThrowArg.comparand);
        }
        return value.AsSpan(valueIndex, count).SequenceEqual(comparand.AsSpan(0, count));
    }

    /// <summary>
    /// Compares the first count chars of value with count chars of comparand, starting at
    /// comparandIndex.
    /// </summary>
    public static bool Equals(int count, string? value, string? comparand, int comparandIndex)
        => Equals(count, comparand, comparandIndex, value);
}
