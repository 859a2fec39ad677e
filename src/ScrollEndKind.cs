/// <summary>
/// How a scroll came to its end.
/// </summary>
enum ScrollEndKind
{
	Normal,
	Fast
}
