interface ICursorListener
{
	void OnCursorChanged();
}
