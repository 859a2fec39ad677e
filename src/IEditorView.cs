/*
 * Contract for a view that can be drawn onto a supplied Graphics and that exposes appearance and
 * layout values as getter/setter pairs: back color, radius, location, extent and visibility. It
 * also holds range values: minimum, maximum, page size, selection length and scroll position.
 * Callers subscribe to value changes with a plain EventHandler through AddValueChanged and
 * unsubscribe through RemoveValueChanged.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;






interface IEditorView
{
	Color GetBackColor();

	void SetBackColor(Color color);

	int GetRadius();

	void SetRadius(int radius);

	Point GetLocation();

	void SetLocation(Point location);

	Size GetExtent();

	void SetExtent(Size extent);

	bool GetVisible();

	void SetVisible(bool visible);

	void Draw(Graphics graphics);

	int GetPageSize();

	void SetPageSize(int pageSize);

	int GetMaximum();

	void SetMaximum(int maximum);

	int GetMinimum();

	void SetMinimum(int minimum);

	int GetSelectionLength();

	void SetSelectionLength(int length);

	int GetScrollPosition();

	void SetScrollPosition(int position);

	[MethodImpl(MethodImplOptions.Synchronized)]
	void AddValueChanged(EventHandler handler);

	[MethodImpl(MethodImplOptions.Synchronized)]
	void RemoveValueChanged(EventHandler handler);
}
