using System.Drawing;
using System.Windows.Forms;

using EvreRex.Common.Drawing;

namespace EvreRex.Common
{
	/// <summary>
	/// The common base of the EvreRex controls: paints through two off-screen bitmaps.
	/// m_BmpBackground holds what DrawBackGround draws, m_BmpForeground holds that background
	/// with what Draw draws on top, and the screen shows m_BmpForeground.
	/// </summary>
	public abstract class DoubleBufferingControl : ContainerControl
	{
		#region Field variables

		protected Bitmap m_BmpBackground;
		protected Bitmap m_BmpForeground;
		private int m_OpacityPercent = 100;

		#endregion

		/// <summary>
		/// Initializes a new instance of the DoubleBufferingControl class, scaled by the screen's DPI.
		/// </summary>
		protected DoubleBufferingControl()
		{
			AutoScaleMode = AutoScaleMode.Dpi;
		}

		/// <summary>
		/// How opaque the background is laid over the parent's BackColor: 100 is opaque.
		/// </summary>
		public int OpacityPercent
		{
			get
			{
				return m_OpacityPercent;
			}
			set
			{
				if (m_OpacityPercent != value)
				{
					m_OpacityPercent = value;
					RedrawBackground();
				}
			}
		}

		#region Drawing

		/// <summary>
		/// Draws the background: kept in m_BmpBackground.
		/// </summary>
		protected abstract void DrawBackGround(Graphics gxOff);

		/// <summary>
		/// Draws the foreground over the background: kept in m_BmpForeground.
		/// </summary>
		protected abstract void Draw(Graphics gxOff);

		/// <summary>
		/// Draws the background anew, then the foreground, and repaints.
		/// Until the first paint nothing is drawn: the subclass may not be ready yet, and the first paint draws.
		/// </summary>
		protected void RedrawBackground()
		{
			if (m_BmpForeground != null)
				DrawBitmaps(true);
			Invalidate();
		}

		/// <summary>
		/// Draws the foreground anew over the background, and repaints.
		/// </summary>
		protected void RedrawForeground()
		{
			if (m_BmpForeground != null)
				DrawBitmaps(false);
			Invalidate();
		}

		private void DrawBitmaps(bool background)
		{
			if (Width <= 0 || Height <= 0)
				return;
			if (background || m_BmpBackground == null || m_BmpBackground.Size != Size)
			{
				m_BmpBackground = FitBitmap(m_BmpBackground);
				using (Bitmap layer = new Bitmap(Width, Height))
				{
					using (Graphics gx = Graphics.FromImage(layer))
					{
						DrawBackGround(gx);
					}
					using (Graphics gx = Graphics.FromImage(m_BmpBackground))
					{
						gx.Clear(Parent != null ? Parent.BackColor : BackColor);
						BmGraphics.DrawAlpha(gx, layer, (byte)(m_OpacityPercent * 255 / 100), 0, 0);
					}
				}
			}
			m_BmpForeground = FitBitmap(m_BmpForeground);
			using (Graphics gx = Graphics.FromImage(m_BmpForeground))
			{
				gx.DrawImage(m_BmpBackground, 0, 0);
				Draw(gx);
			}
		}

		private Bitmap FitBitmap(Bitmap bitmap)
		{
			if (bitmap != null && bitmap.Size == Size)
				return bitmap;
			if (bitmap != null)
				bitmap.Dispose();
			return new Bitmap(Width, Height);
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			if (m_BmpForeground == null || m_BmpForeground.Size != Size)
				DrawBitmaps(true);
			if (m_BmpForeground != null)
				e.Graphics.DrawImage(m_BmpForeground, 0, 0);
			base.OnPaint(e);
		}

		#endregion

		/// <summary>
		/// The Compact Framework hands the arrow and paging keys to the control: so does this.
		/// </summary>
		protected override bool IsInputKey(Keys keyData)
		{
			switch (keyData & Keys.KeyCode)
			{
				case Keys.Left:
				case Keys.Right:
				case Keys.Up:
				case Keys.Down:
				case Keys.Home:
				case Keys.End:
				case Keys.PageUp:
				case Keys.PageDown:
					return true;
			}
			return base.IsInputKey(keyData);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (m_BmpBackground != null)
					m_BmpBackground.Dispose();
				if (m_BmpForeground != null)
					m_BmpForeground.Dispose();
				m_BmpBackground = null;
				m_BmpForeground = null;
			}
			base.Dispose(disposing);
		}
	}

	/// <summary>
	/// The device's parameters, shared by the EvreRex controls.
	/// </summary>
	public static class HardwareParameters
	{
		public static class ScaleFactor
		{
			/// <summary>
			/// The screen's scale against 96 dpi, set by the control that measured it.
			/// </summary>
			public static SizeF ScaleDimensions;
		}
	}

	/// <summary>
	/// The way a control scrolls by itself.
	/// </summary>
	public enum AutoScrollDirection
	{
		None,
		Up,
		Down
	}
}
