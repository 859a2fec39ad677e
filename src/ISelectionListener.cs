/// <summary>
/// Callback contract notified, without arguments, when a selection changes.
/// </summary>
interface ISelectionListener
{
	void OnSelectionChanged();
}
