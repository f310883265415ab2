using System.Collections;

/// <summary>
/// An enumerator over the rows of one metadata table, walked by row id.
/// </summary>
internal interface IMDTableEnumerator : IEnumerator
{
}
