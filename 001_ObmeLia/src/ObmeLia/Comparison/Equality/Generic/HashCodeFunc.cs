namespace ObmeLia.Comparison.Equality.Generic;

/// <summary>
/// Returns a hash code for a value of <typeparamref name="T"/>.
/// </summary>
public delegate int HashCodeFunc<in T>(T a);
