namespace ObmeLia.Comparison.Equality.Generic;

/// <summary>
/// Determines whether two values of <typeparamref name="T"/> are equal.
/// </summary>
public delegate bool EqualityFunc<in T>(T a, T b);
