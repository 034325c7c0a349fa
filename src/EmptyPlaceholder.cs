/// <summary>
/// Internal class with no members, holding no state or behaviour.
/// </summary>
internal class EmptyPlaceholder {
}
