using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace EvreRex.Common.Drawing
{
	public enum SmoothingMode
	{
		None,
		AntiAlias
	}

	public enum GradientFillDirection
	{
		Vertical,
		Horizontal
	}

	/// <summary>
	/// Draws the shapes of the EvreRex controls with one pen and one brush that it keeps.
	/// </summary>
	public class DrawingHelper : IDisposable
	{
		#region Field variables

		private SmoothingMode m_SmoothingMode = SmoothingMode.None;
		private Pen m_Pen = new Pen(Color.Black);
		private SolidBrush m_Brush = new SolidBrush(Color.Black);

		#endregion

		public void SetSmoothingMode(SmoothingMode mode)
		{
			m_SmoothingMode = mode;
		}

		/// <summary>
		/// Fills a rectangle with rounded corners with the colours' gradient and draws its border.
		/// </summary>
		public void FillRoundedRect(Graphics gx, Rectangle rect, float radius, InkColor colors, Color borderColor, float borderWidth, GradientFillDirection direction)
		{
			if (rect.Width <= 0 || rect.Height <= 0)
				return;
			ApplySmoothingMode(gx);
			Color start = colors.Color2.IsEmpty ? colors.Color1 : colors.Color2;
			Color end = colors.Color4.IsEmpty ? colors.Color1 : colors.Color4;
			Rectangle area = rect;
			area.Inflate(1, 1);
			using (GraphicsPath path = RoundedPath(rect, radius))
			{
				using (LinearGradientBrush brush = new LinearGradientBrush(area, start, end,
					direction == GradientFillDirection.Vertical ? LinearGradientMode.Vertical : LinearGradientMode.Horizontal))
				{
					if (!colors.Color3.IsEmpty)
					{
						ColorBlend blend = new ColorBlend(3);
						blend.Colors = new Color[] { start, colors.Color3, end };
						blend.Positions = new float[] { 0f, 0.5f, 1f };
						brush.InterpolationColors = blend;
					}
					gx.FillPath(brush, path);
				}
				if (!borderColor.IsEmpty && borderWidth > 0)
				{
					SetPen(borderColor, borderWidth);
					gx.DrawPath(m_Pen, path);
				}
			}
		}

		public void DrawLine(Graphics gx, Color color, int x1, int y1, int x2, int y2, float width)
		{
			ApplySmoothingMode(gx);
			SetPen(color, width);
			gx.DrawLine(m_Pen, x1, y1, x2, y2);
		}

		public void FillPolygon(Graphics gx, Color color, Point[] points)
		{
			ApplySmoothingMode(gx);
			m_Brush.Color = color;
			gx.FillPolygon(m_Brush, points);
		}

		public void DrawLines(Graphics gx, Point[] points, Color color, float width)
		{
			ApplySmoothingMode(gx);
			SetPen(color, width);
			gx.DrawLines(m_Pen, points);
		}

		public void Dispose()
		{
			m_Pen.Dispose();
			m_Brush.Dispose();
		}

		private void SetPen(Color color, float width)
		{
			m_Pen.Color = color;
			m_Pen.Width = width;
		}

		private void ApplySmoothingMode(Graphics gx)
		{
			gx.SmoothingMode = m_SmoothingMode == SmoothingMode.AntiAlias
				? System.Drawing.Drawing2D.SmoothingMode.AntiAlias : System.Drawing.Drawing2D.SmoothingMode.None;
		}

		/// <summary>
		/// The outline of a rectangle whose corners are quarter circles of that radius.
		/// </summary>
		private static GraphicsPath RoundedPath(Rectangle rect, float radius)
		{
			GraphicsPath path = new GraphicsPath();
			float diameter = Math.Min(2 * radius, Math.Min(rect.Width, rect.Height));
			if (diameter <= 0)
			{
				path.AddRectangle(rect);
				return path;
			}
			path.AddArc(rect.X, rect.Y, diameter, diameter, 180, 90);
			path.AddArc(rect.Right - diameter, rect.Y, diameter, diameter, 270, 90);
			path.AddArc(rect.Right - diameter, rect.Bottom - diameter, diameter, diameter, 0, 90);
			path.AddArc(rect.X, rect.Bottom - diameter, diameter, diameter, 90, 90);
			path.CloseFigure();
			return path;
		}
	}

	/// <summary>
	/// Bitmap drawing that the Compact Framework's Graphics lacks.
	/// </summary>
	public static class BmGraphics
	{
		/// <summary>
		/// Draws the bitmap at (x, y) with that opacity: 255 is opaque.
		/// </summary>
		public static void DrawAlpha(Graphics gx, Bitmap bitmap, byte alpha, int x, int y)
		{
			ColorMatrix matrix = new ColorMatrix();
			matrix.Matrix33 = alpha / 255f;
			using (ImageAttributes attributes = new ImageAttributes())
			{
				attributes.SetColorMatrix(matrix);
				gx.DrawImage(bitmap, new Rectangle(x, y, bitmap.Width, bitmap.Height),
					0, 0, bitmap.Width, bitmap.Height, GraphicsUnit.Pixel, attributes);
			}
		}
	}
}
