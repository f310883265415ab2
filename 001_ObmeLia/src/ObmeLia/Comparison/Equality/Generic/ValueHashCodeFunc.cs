namespace ObmeLia.Comparison.Equality.Generic;

/// <summary>
/// Returns a hash code for a value of <typeparamref name="T"/> passed as a readonly reference.
/// </summary>
public delegate int ValueHashCodeFunc<T>(in T a);
