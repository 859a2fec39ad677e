/// <summary>
/// Callback contract for code that must react when a cursor changes; the callback receives no
/// arguments.
/// </summary>
interface ICursorListener
{
	void OnCursorChanged();
}
