/// <summary>
/// Callback contract notified, without arguments, when text changes.
/// </summary>
interface ITextChangeListener
{
	void OnTextChanged();
}
