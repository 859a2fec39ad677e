interface ITextChangeListener
{
	void OnTextChanged();
}
