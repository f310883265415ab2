namespace ObmeLia.Comparison.Equality.Generic;

/// <summary>
/// Determines whether two values of <typeparamref name="T"/>, passed as readonly references, are equal.
/// </summary>
public delegate bool ValueEquality<T>(in T a, in T b);
