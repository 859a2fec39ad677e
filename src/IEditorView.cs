using System;
using System.Drawing;
using System.Runtime.CompilerServices;






interface IEditorView
{
	Color GetBackColor();

	void SetBackColor(Color color);

	int GetLevel();

	void SetLevel(int level);

	Point GetLocation();

	void SetLocation(Point location);

	Size GetExtent();

	void SetExtent(Size extent);

	bool GetVisible();

	void SetVisible(bool visible);

	void Draw(Graphics graphics);

	int GetPageSize();

	void SetPageSize(int pageSize);

	int GetColumn();

	void SetColumn(int column);

	int GetSelectionStart();

	void SetSelectionStart(int start);

	int GetSelectionLength();

	void SetSelectionLength(int length);

	int GetScrollPosition();

	void SetScrollPosition(int position);

	[MethodImpl(MethodImplOptions.Synchronized)]
	void AddSelectionChanged(EventHandler handler);

	[MethodImpl(MethodImplOptions.Synchronized)]
	void RemoveSelectionChanged(EventHandler handler);
}
