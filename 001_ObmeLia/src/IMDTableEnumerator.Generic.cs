using System.Collections.Generic;

/// <summary>
/// An enumerator over the rows of one metadata table, walked by row id, that yields each row as
/// <typeparamref name="T"/>.
/// </summary>
internal interface IMDTableEnumerator<T> : IEnumerator<T>
{
}
