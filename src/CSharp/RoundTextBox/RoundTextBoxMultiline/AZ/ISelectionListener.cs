interface ISelectionListener
{
	void OnSelectionChanged();
}
