using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using EvreRex.Common;
using EvreRex.Common.Drawing;
using EvreRex.Common.Layout;

namespace EvreRex.RoundTextBoxMultiline
{
	public class RoundTextBoxMultiline : DoubleBufferingControl, ITextChangeListener, ICursorListener, ISelectionListener, IScrollListener
	{

		#region Field variables

		#region Primary Variables

		private bool m_ReadOnly = false;
		//if this is true, we don't accept inputs from the keyboard
		private bool m_NumericInputOnly = false;
		//if this is true, we only accept numbers.
		private int m_Radius;

		private bool m_ScrollingEnabled = true;
		private Margins m_Layout;

		#endregion

		#region Cursor Variables

		private Color m_CursorColor = Color.Black;

		#endregion

		#region Selection Color

		private Color m_DefaultSelectionColor = Color.FromArgb(128, 192, 255);
		private Color m_DefaultSelectionBoundColor = Color.DarkBlue;
		private Color m_SelectionColor;
		private Color m_SelectionBoundColor;

		#endregion

		#region Scrollbar variables

		private Color m_DefaultScrollBarColor = Color.FromArgb(64, 64, 64);
		private Color m_ScrollBarColor;
		private int m_ScrollBarWidth;
		private int m_ScrollBarRadius;

		#endregion

		#region General layout variables

		private int m_DefaultMarginTop = 10;
		private int m_DefaultMarginBottom = 10;
		private int m_DefaultMarginLeft = 10;
		private int m_DefaultMarginRight = 10;

		#endregion

		#region General Color Variables

		private Color m_DefaultForeColor = Color.Black;
		private Color m_DefaultBorderColor = Color.FromArgb(64, 64, 64);
		private Color m_BorderColor = Color.Empty;
		private Color m_BackColor = Color.White;
		private Color m_GradientStartColor = Color.Empty;
		private Color m_GradientMiddleColor = Color.Empty;
		private Color m_GradientEndColor = Color.LightGray;
		private InkColor m_GradientBackground;

		#endregion

		#region String rendering variables

		private Font m_Font = new Font(ResourceStrings.GetString(-1958817202), 9f, FontStyle.Regular);
		private char[] m_SplitAt = new char[] { '\r', '\n' };
		private StringFormat m_StringFormat;
		private Size m_FrameSize = new Size(200, 60);
		private float m_RowHeightScale = 1.2f;
		private int m_DefaultRadius = 16;

		#endregion

		#region Drawing variables

		private SizeF m_ScaleFactor;

		#endregion

		#region Inertia variables

		private Timer m_InertiaTimer;
		private Point m_DragPoint;
		private AutoScrollDirection m_InertionDirection = AutoScrollDirection.None;
		private ScrollAnimator m_ScrollAnimator;

		#endregion

		//Text/Row Interactions
		private bool m_AccessedViaScrollEvent;
		private bool m_GoingPageUp;
		private bool m_GoingPageDown;
		private CursorController m_TextProcessor;
		private WrappedDocument m_Document;
		private TextSelection m_TextSelection;
		private CaretHandles m_CaretHandles;

		//Blink variables
		private Timer m_BlinkTimer;
		private bool m_ShowTextCursor = true;

		//Inertia variables
		private Timer m_ChangeBitmapTimer;

		//Scroll variables
		private IEditorView m_Scrollbar;
		private int m_Scroll;
		private DrawingHelper drawer;
		private int m_RowHeight;
		private Graphics m_Graphics;

		//Scroll variables
		private bool m_MouseReleased;

		//Mouse variables
		private bool m_MouseDown;

		private bool m_IsDisposed;

		//Selection variables
		private bool m_Selection;
		private int m_MaxLength;
		private bool m_AcceptReturn;

		#endregion

		/// <summary>
		/// Initializes a new instance of the RoundTextBoxMultiline class.
		/// </summary>
		public RoundTextBoxMultiline()
		{
			m_IsDisposed = false;
			m_AcceptReturn = true;

			m_ReadOnly = false;
			OpacityPercent = 80;
			this.ForeColor = m_DefaultForeColor;
			m_NumericInputOnly = false;
			m_CursorColor = Color.Black;
			m_SelectionColor = m_DefaultSelectionColor;
			m_SelectionBoundColor = m_DefaultSelectionBoundColor;
			m_Scrollbar = new ScrollThumb();
			m_ScrollBarColor = m_DefaultScrollBarColor;
			m_ScrollBarRadius = 2;
			m_ScrollBarWidth = 4;
			m_Graphics = CreateGraphics();
			BorderColor = m_DefaultBorderColor;
			m_Layout = new Margins(m_DefaultMarginLeft, m_DefaultMarginTop, m_DefaultMarginRight, m_DefaultMarginBottom);
		  m_Layout.PropertyChanged += Layout_PropertyChanged;
			ResetMargins();

			m_Document = new WrappedDocument(this, string.Empty, Width - Margins.Left - Margins.Right, m_Graphics, Font);
			m_TextProcessor = new CursorController(this, m_Document, new TextPosition(0, 0));
			m_TextSelection = new TextSelection(this, m_TextProcessor, new TextPosition(), new TextPosition());
			m_CaretHandles = new CaretHandles();
			ScrollPosition = 0;
			Font = m_Font;
			m_BlinkTimer = new Timer();
			m_BlinkTimer.Tick += new EventHandler(BlinkTimer_Tick);
			m_BlinkTimer.Interval = 500;
			m_BlinkTimer.Enabled = false;
			m_ChangeBitmapTimer = new Timer();
			m_ChangeBitmapTimer.Tick += new EventHandler(ChangeBitmap);
			m_ChangeBitmapTimer.Interval = 200;
			m_ChangeBitmapTimer.Enabled = false;
			m_RowHeight = GetRowHeight(m_Graphics);
			m_CaretHandles.SetLineHeight(m_RowHeight);
			m_ScaleFactor = GetScaleFactor();

			HardwareParameters.ScaleFactor.ScaleDimensions = m_ScaleFactor;

			m_GradientBackground = new InkColor(m_BackColor, m_GradientStartColor, m_GradientMiddleColor, m_GradientEndColor);
			m_GradientBackground.SetDefaultValues(m_BackColor, m_GradientStartColor, m_GradientMiddleColor, m_GradientEndColor);
 		  m_GradientBackground.PropertyChanged += GradientBackground_PropertyChanged;

			m_StringFormat = new StringFormat(StringFormatFlags.NoWrap);
			m_StringFormat.Alignment = StringAlignment.Near;
			m_StringFormat.LineAlignment = StringAlignment.Center;
			drawer = new DrawingHelper();
			m_ScrollAnimator = new ScrollAnimator(this);

			LayoutScrollBar();
			m_Scrollbar.SetScrollPosition(0);

			m_InertiaTimer = new Timer();
			m_InertiaTimer.Tick += new EventHandler(InertiaTimer_Tick);
			m_InertiaTimer.Interval = 200;
			m_InertiaTimer.Enabled = false;

			Size = m_FrameSize;
			Radius = m_DefaultRadius;
			RowHeightScale = 1.2f;
		}

		#region Events

		/// <summary>
		/// Standart "Enter" pressed event.
		/// </summary>
		public event EventHandler EnterPressed;
		#endregion

		/// <summary>
		/// Implements the control layout event handler.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void Layout_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
		  ResetMarginsOnLayoutChanged();
		  if (m_Document != null && Margins != null)
		    m_Document.SetWrapWidth(Width - Margins.Left - Margins.Right);
		  if (m_CaretHandles != null && Margins != null)
		    m_CaretHandles.SetBounds(new Rectangle(
		      m_Layout.Left, m_Layout.Top, Width - m_Layout.Left - m_Layout.Right,
		      Height - m_Layout.Top - m_Layout.Bottom));

		  RedrawForeground();
		}

		/// <summary>
		/// Implements the gradient background event handler.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void GradientBackground_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
		  RedrawBackground();
		}

		/// <summary>
		/// The current scroll offset; keeps the scroll bar and the selection handles in step.
		/// </summary>
		private int ScrollPosition
		{
			get
			{
				return m_Scroll;
			}
			set
			{
				if (m_Scroll != value)
				{
					m_Scroll = value;
					m_Scrollbar.SetScrollPosition(ScrollPosition / m_RowHeight);
					m_CaretHandles.SetScrollOffset(value);
				}
			}
		}

		#region Color options

		/// <summary>
		/// The color of the cursor - black by default
		/// </summary>
		public Color CursorColor
		{
			get
			{
				return m_CursorColor;
			}
			set
			{
				if (m_CursorColor != value)
				{
					m_CursorColor = value;
					if (m_ShowTextCursor)
						RedrawForeground();
				}
			}
		}

		/// <summary>
		/// Background color of the selected text
		/// </summary>
		public Color SelectionColor
		{
			get
			{
				return m_SelectionColor;
			}
			set
			{
				if (m_SelectionColor != value)
				{
					m_SelectionColor = value;
					if (m_TextSelection != null && m_TextSelection.GetSelectionStart() < m_TextSelection.GetSelectionEnd())
						RedrawForeground();
				}
			}
		}

		public Color SelectionBoundColor
		{
			get
			{
				return m_SelectionBoundColor;
			}
			set
			{
				if (m_SelectionBoundColor != value)
				{
					m_SelectionBoundColor = value;
					if (m_TextSelection != null && m_TextSelection.GetSelectionStart() < m_TextSelection.GetSelectionEnd())
						RedrawForeground();
				}
			}
		}
		#endregion

		#region Text Input Options

		/// <summary>
		/// Read-only flag
		/// </summary>
		public bool ReadOnly
		{
			get
			{
				return m_ReadOnly;
			}
			set
			{
				if (m_ReadOnly != value)
				{
					m_ReadOnly = value;
				}
			}
		}


		/// <summary>
		/// Input of only numeric values (0-9)
		/// </summary>
		public bool NumericInputOnly
		{
			get
			{
				return m_NumericInputOnly;
			}
			set
			{
				if (m_NumericInputOnly != value)
				{
					m_NumericInputOnly = value;
				}
			}
		}

		#endregion

		//text variables
		public int SelectionStart
		{
			get
			{
				return m_Document.GetOffset(m_TextSelection.GetSelectionStart());
			}
			set
			{
				Select(value, this.SelectionLength);
			}
		}

		public int SelectionLength
		{
			get
			{
				return m_Document.GetOffset(m_TextSelection.GetSelectionEnd()) -
					m_Document.GetOffset(m_TextSelection.GetSelectionStart());
			}
			set
			{
				Select(this.SelectionStart, value);
			}
		}

		#region Border Options

		/// <summary>
		/// Border radius
		/// </summary>
		public int Radius
		{
			get
			{
				return m_Radius;
			}
			set
			{
				if (m_Radius != value)
				{
					m_Radius = value;
					if (m_Radius < 0)
						m_Radius = 0;

					ResetMarginsOnLayoutChanged();
					LayoutScrollBar();
					RedrawBackground();
				}
			}
		}
		protected virtual bool ShouldSerializeRadius()
		{
			return Radius != m_DefaultRadius;
		}

		/// <summary>
		/// Resetting the property to default value.
		/// </summary>
		protected virtual void ResetRadius()
		{
			Radius = m_DefaultRadius;
		}

		/// <summary>
		///  Control border color
		/// </summary>
		public Color BorderColor
		{
			get
			{
				return m_BorderColor;
			}
			set
			{
				if (m_BorderColor != value)
				{
					m_BorderColor = value;
					RedrawBackground();
				}
			}
		}

		#endregion

		/// <summary>
		/// Return the selected text.
		/// </summary>
		public string SelectedText
		{
			get
			{
				return this.Text.Substring(this.SelectionStart, this.SelectionLength);
			}
		}

		/// <summary>
		/// Margins from the sides.
		/// </summary>
		public Margins Margins
		{
			get
			{
				return m_Layout;
			}
			set
			{
				if (m_Layout != value)
				{
					m_Layout.PropertyChanged -= Layout_PropertyChanged;
					m_Layout = value;
					m_Layout.PropertyChanged += Layout_PropertyChanged;
					ResetMarginsOnLayoutChanged();
					if (m_Document != null)
						m_Document.SetWrapWidth(Width - m_Layout.Left - m_Layout.Right);
					if (m_CaretHandles != null)
						m_CaretHandles.SetBounds(new Rectangle(
							m_Layout.Left, m_Layout.Top, Width - m_Layout.Left - m_Layout.Right,
							Height - m_Layout.Top - m_Layout.Bottom));
					LayoutScrollBar();
					RedrawForeground();
				}
			}
		}

		protected virtual bool ShouldSerializeMargins()
		{
			return Margins.Top != m_DefaultMarginTop ||
				Margins.Bottom != m_DefaultMarginBottom || Margins.Left != m_DefaultMarginLeft ||
				Margins.Right != m_DefaultMarginRight;
		}

		protected virtual void ResetMargins()
		{
			Margins.Top = m_DefaultMarginTop;
			Margins.Bottom = m_DefaultMarginBottom;
			Margins.Left = m_DefaultMarginLeft;
			Margins.Right = m_DefaultMarginRight;
		}

		public InkColor GradientBackground
		{
			get
			{
				return m_GradientBackground;
			}
		}
		protected virtual void ResetGradientBackground()
		{
			GradientBackground.Color1 = m_BackColor;
			GradientBackground.Color2 = m_GradientStartColor;
			GradientBackground.Color3 = m_GradientMiddleColor;
			GradientBackground.Color4 = m_GradientEndColor;
		}
		#region ScrollOptions
		/// <summary>
		/// If this flag is true, you can scroll with all possible methods (mouse, keyboard).
		/// If false, it doesn't accept these events.
		/// </summary>
		public bool ScrollingEnabled
		{
			get
			{
				return m_ScrollingEnabled;
			}
			set
			{
				if (m_ScrollingEnabled != value)
				{
					m_ScrollingEnabled = value;
				}
			}
		}

		/// <summary>
		/// The scrollbar color.
		/// </summary>
		public Color ScrollBarColor
		{
			get
			{
				return m_ScrollBarColor;
			}
			set
			{
				if (m_ScrollBarColor != value)
				{
					m_ScrollBarColor = value;
					m_Scrollbar.SetBackColor(m_ScrollBarColor);
					RedrawForeground();
				}
			}
		}

		/// <summary>
		/// The width of the scroll bar.
		/// </summary>
		public int ScrollBarWidth
		{
			get
			{
				return m_ScrollBarWidth;
			}
			set
			{
				if (m_ScrollBarWidth != value && value > 0)
				{
					m_ScrollBarWidth = value;
					Margins.Right = value + 3;
					LayoutScrollBar();
					RedrawForeground();
				}
			}
		}

		/// <summary>
		/// The radius of the scroll bar, scaled to the screen.
		/// </summary>
		public int ScrollBarRadius
		{
			get
			{
				return (int)(m_ScrollBarRadius * m_ScaleFactor.Height);
			}
			set
			{
				if (m_ScrollBarRadius != value && value > -1)
				{
					m_ScrollBarRadius = value;
					LayoutScrollBar();
					RedrawForeground();
				}
			}
		}

		#endregion

		#region OverridedWinControlProperties

		/// <summary>
		/// Gets the or sets the text from TextBox
		/// </summary>
		public override string Text
		{
			get
			{
				return m_Document.GetText();
			}
			set
			{
				if (MaxLength != 0 && value.Length > MaxLength)
					m_Document.SetText(value.Substring(0, MaxLength));
				else
					m_Document.SetText(value);
				if (m_Document.GetText().Length != 0)
					Select(0, 0);
				Select(m_Document.GetText().Length, 0);
			}
		}

		/// <summary>
		/// Gets and sets the font
		/// </summary>
		public override Font Font
		{
			get
			{
				return base.Font;
			}
			set
			{
				if (value != Font)
				{
					base.Font = value;
					m_Document.SetFont(Font);
					m_RowHeight = GetRowHeight(m_Graphics);
					m_CaretHandles.SetLineHeight(m_RowHeight);
					LayoutScrollBar();
				}
			}
		}

		protected virtual bool ShouldSerializeFont()
		{
			return Font.Name != m_Font.Name ||
				Font.Size != m_Font.Size || Font.Style != m_Font.Style;
		}

		protected virtual void ResetFont()
		{
			this.Font = m_Font;
		}

		public float RowHeightScale
		{
			get
			{
				return m_RowHeightScale;
			}
			set
			{
				if (value != m_RowHeightScale)
				{
					m_RowHeightScale = value;
					m_RowHeight = GetRowHeight(m_Graphics);
					m_CaretHandles.SetLineHeight(m_RowHeight);
					LayoutScrollBar();
					RedrawForeground();
				}
			}
		}
		protected virtual bool ShouldSerializeRowHeightScale()
		{
			return RowHeightScale != 1.2F;
		}

		protected virtual void ResetRowHeightScale()
		{
			RowHeightScale = 1.2F;
		}
		/// <summary>
		/// Form's Select mehtod for the TextBox.
		/// </summary>
		/// <param name="aStart">Start position</param>
		/// <param name="aLength">Selection's length</param>
		public void Select(int aStart, int aLength)
		{
			if (aLength < 0 || (aLength + aStart) < 0 || aStart > this.Text.Length)
				throw new ArgumentOutOfRangeException();
			m_Selection = true;
			int iStart = aStart;
			int iLength = aLength;
			if (aStart < 0)
			{
				iStart = 0;
				iLength = iLength + aStart;
			}
			if ((iStart + iLength) > this.Text.Length)
				iLength = Text.Length - iStart;
			TextPosition startSelectionPosition = m_Document.GetPositionByOffset(iStart);
			m_TextSelection.SelectWithLength(m_Document, startSelectionPosition, iLength);

			m_TextProcessor.SetPosition(m_TextSelection.GetSelectionStart());
			RedrawForeground();
		}

		/// <summary>
		/// Select all text
		/// </summary>
		public void SelectAll()
		{
			m_Selection = true;
			m_TextSelection.SetSelectionStart(new TextPosition(0, 0));
			m_TextSelection.SetSelectionEnd(new TextPosition(m_Document.GetLines().Count - 1, m_Document.GetLines()[m_Document.GetLines().Count - 1].GetCachedText().Length));
		}
		#endregion

		#region IScrollListener implementation
		void IScrollListener.ScrollX(int delta)
		{
		}

		void IScrollListener.ScrollY(int delta)
		{
			if (m_AccessedViaScrollEvent)
				return;
			m_Scrollbar.SetVisible(true);
			ScrollPosition = m_Scroll + delta;
			Rectangle visibleArea = new Rectangle(Margins.Left, Margins.Top, Width - Margins.Left - Margins.Right, Height - Margins.Top - Margins.Bottom);
			//Firstly we want to see if we go beyond boundaries
			if (delta < 0)
			{
				if (m_Scroll < -visibleArea.Height / 3)
				{
					ScrollPosition = -visibleArea.Height / 3;
					if (m_MouseReleased)
						FixBounceEffect();
					m_AccessedViaScrollEvent = true;
				}
			}
			else if (delta > 0)
			{
				if (m_Document.GetLines().Count * m_RowHeight < visibleArea.Height * 2 / 3)
				{
					ScrollPosition = 0;
				}
				else if (m_Document.GetLines().Count * m_RowHeight <
					 m_Scroll + visibleArea.Height * 2 / 3)
				{
					ScrollPosition = m_Document.GetLines().Count * m_RowHeight -
						 visibleArea.Height * 2 / 3;
					if (m_MouseReleased)
						FixBounceEffect2();
					m_AccessedViaScrollEvent = true;
				}
			}
			else
				return;

			m_Scrollbar.SetScrollPosition(m_Scroll / m_RowHeight);
			RedrawForeground();
		}

		/// <summary>
		/// Implements the IScrollListener interface method
		/// </summary>
		/// <param name="scroller"></param>
		void IScrollListener.ScrollFinished(ScrollEndKind kind)
		{
			FindAutoscrollStepCount();
			DrawAlphaFade();
			RedrawForeground();
		}
		/// <summary>
		/// Implements the IScrollListener interface method
		/// </summary>
		public void TuneFinished()
		{
		}

		SizeF IScrollListener.ScaleFactor
		{
			get { return m_ScaleFactor; }
		}
		#endregion

		#region Overrided methods

		protected override void DrawBackGround(System.Drawing.Graphics gxOff)
		{
			drawer.FillRoundedRect(gxOff, new Rectangle(0, 0, Width - (int)m_ScaleFactor.Height, Height - (int)m_ScaleFactor.Height),
				Radius * m_ScaleFactor.Height, GradientBackground, BorderColor, 1 * m_ScaleFactor.Height, GradientFillDirection.Vertical);
		}

		protected override void OnClick(EventArgs e)
		{
			base.OnClick(e);
			this.Focus();
			m_BlinkTimer.Enabled = true;
		}
		/// <summary>
		/// Method to make region
		/// </summary>
		/// <param name="aRadius"></param>
		/// <param name="r"></param>
		/// <returns></returns>
		private Region RoundRegion(Rectangle r, int aRadius) {
		  Rectangle clientRectangleOff = new Rectangle(
		    r.X, r.Y + aRadius, r.Width,
		    r.Height - aRadius * 2);
			Region cornerRegion = new Region(clientRectangleOff);
			List<int> aRadiuses = new List<int>();
			for (int i = 0; i < aRadius; i++)
			{
				int radX = (int)Math.Round(aRadius - Math.Sqrt(2f * aRadius * i - i * i));
				aRadiuses.Add(radX);
				Rectangle temp = new Rectangle(r.X + radX, r.Y + i, r.Width - 2 * radX, 1);
				cornerRegion.Union(temp);
			}
			for (int i = 0; i < aRadius; i++)
			{
				int radX = aRadiuses[i];
				Rectangle temp = new Rectangle(r.X + radX, r.Bottom - 1 - i, r.Width - 2 * radX, 1);
				cornerRegion.Union(temp);
			}
			return cornerRegion;
		}
		protected override void Draw(Graphics gxOff)
		{
			#region Draw Foreground

			int rectLeftOffset = m_RowHeight / 4;
			Rectangle rect1 = new Rectangle(Margins.Left - rectLeftOffset, Margins.Top,
				Width - Margins.Left - Margins.Right + m_RowHeight, Height - Margins.Top - Margins.Bottom + m_RowHeight / 2);

			using (Region regN = RoundRegion(ClientRectangle, Radius))
			{
				regN.Intersect(rect1);
				gxOff.Clip = regN;
				if (m_Selection)
					DrawSelection(gxOff);
				gxOff.ResetClip();
			}
			Rectangle rect2 = new Rectangle(Margins.Left, Margins.Top,
				Width - Margins.Left - Margins.Right, Height - Margins.Top - Margins.Bottom);

			using (Region regN = RoundRegion(ClientRectangle, Radius))
			{
				regN.Intersect(rect2);
				gxOff.Clip = regN;
				DrawStrings(gxOff, rect2, m_Scroll);

				gxOff.ResetClip();

			}
			#endregion
			if (Environment.OSVersion.Platform != PlatformID.WinCE)
				m_Scrollbar.SetVisible(true);
			m_Scrollbar.Draw(gxOff);
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			if (m_Document != null && Margins != null)
			{
				m_Document.SetWrapWidth(Width - Margins.Left - Margins.Right);
				if (m_CaretHandles != null)
					m_CaretHandles.SetBounds(new Rectangle(
						Margins.Left, Margins.Top, Width - Margins.Left - Margins.Right,
						Height - Margins.Top - Margins.Bottom));
			}
			LayoutScrollBar();
			RedrawBackground();
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (this.ReadOnly != true)
			{
				switch (e.KeyCode)
				{
					case Keys.Delete:
						DeleteKeyPressed();
						e.Handled = true;
						break;
					case Keys.Left:
						LeftKeyPressed(e);
						e.Handled = true;
						break;
					case Keys.Right:
						RightKeyPressed(e);
						e.Handled = true;
						break;
					case Keys.Up:
						UpKeyPressed(e);
						m_Scrollbar.SetVisible(true);
						m_Scrollbar.SetScrollPosition(m_Scroll / m_RowHeight);
						RedrawForeground();
						e.Handled = true;
						break;
					case Keys.Down:
						DownKeyPressed(e);
						m_Scrollbar.SetVisible(true);
						m_Scrollbar.SetScrollPosition(m_Scroll / m_RowHeight);
						RedrawForeground();
						e.Handled = true;
						break;
					case Keys.Back:
						BackspaceKeyPressed();
						e.Handled = true;
						break;
					case Keys.Home:
						HomeKeyPressed(e);
						return;
					case Keys.End:
						EndKeyPressed(e);
						return;
					case Keys.PageUp:
						m_GoingPageUp = true;
						PageUpKeyPressed(e);
						m_Scrollbar.SetVisible(true);
						m_Scrollbar.SetScrollPosition(m_Scroll / m_RowHeight);
						RedrawForeground();
						m_GoingPageUp = false;
						return;
					case Keys.PageDown:
						m_GoingPageDown = true;
						PageDownKeyPressed(e);
						m_Scrollbar.SetVisible(true);
						m_Scrollbar.SetScrollPosition(m_Scroll / m_RowHeight);
						RedrawForeground();
						m_GoingPageDown = false;
						return;
					case Keys.Enter:
						OnEnterPressed(new EventArgs());
						return;
				}
				e.Handled = true;
			}
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			base.OnKeyUp(e);
			if (m_Scrollbar.GetVisible())
				m_ChangeBitmapTimer.Enabled = true;
		}

		protected virtual void OnEnterPressed(EventArgs e)
		{
			if (EnterPressed != null)
				EnterPressed(this, e);
		}

		protected override void OnTextChanged(EventArgs e)
		{
			LayoutScrollBar();
			base.OnTextChanged(e);
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			base.OnKeyPress(e);
			if (MaxLength == 0 || this.Text.Length < MaxLength)
			{
				if (CharacterAllowed(e.KeyChar) && !ReadOnly)
					CharacterKeyPressed(e.KeyChar);
			}
			if (MaxLength == 0 || this.Text.Length < MaxLength-1)
			{
				if ((e.KeyChar == 13) && !ReadOnly && AcceptReturn)
				{
					m_Selection = false;
					TextPosition textPosition = m_Document.InsertLineBreak(m_TextProcessor.GetPosition());
					textPosition.SetRow(textPosition.GetRow() + 1);
					textPosition.SetColumn(0);
					m_TextProcessor.SetPosition(textPosition);
				}
			}
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			m_BlinkTimer.Enabled = true;
		}

		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus(e);
			m_BlinkTimer.Enabled = false;
			RedrawForeground();
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			if (!m_ScrollingEnabled || e.Button != MouseButtons.Left)
				return;
			m_MouseDown = true;
			if (m_Selection)
			{
				m_CaretHandles.SetScrollOffset(m_Scroll);

				if (!m_CaretHandles.TryHitHandle(m_TextSelection, m_Document, new Point(e.X, e.Y)))
				{
					m_Selection = false;
				}
				else
				{
					return;
				}
			}

			int position = (m_Scroll + e.Y - Margins.Top) / m_RowHeight;
			if (position >= m_Document.GetLines().Count)
				m_TextProcessor.SetPosition(
					new TextPosition(m_Document.GetLines().Count - 1, m_Document.GetLines()[m_Document.GetLines().Count - 1].GetCachedText().Length));
			else if (position < 0)
				m_TextProcessor.SetPosition(new TextPosition(0, 0));
			else
			{
				TextPosition rowColumnPosition;
				rowColumnPosition = new TextPosition();
				rowColumnPosition.SetRow(position);
				rowColumnPosition.SetColumn(m_Document.GetPositionAtX(e.X - Margins.Left, position));
				m_TextProcessor.SetPosition(rowColumnPosition);
			}
			m_MouseReleased = false;
			m_AccessedViaScrollEvent = false;
			m_ScrollAnimator.OnMouseDown(e.X, e.Y);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			if (!m_ScrollingEnabled || e.Button != MouseButtons.Left)
			{
				base.OnMouseUp(e);
				return;
			}
			m_MouseDown = false;
			m_InertiaTimer.Enabled = false;
			m_Scrollbar.SetVisible(false);
			m_MouseReleased = true;
			m_ScrollAnimator.OnMouseUp(e.X, e.Y);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (!m_ScrollingEnabled || !m_MouseDown || e.Button != MouseButtons.Left)
			{
				base.OnMouseMove(e);
				return;
			}
			if (m_Selection)
			{
				m_DragPoint = new Point(e.X, e.Y);
				if (e.Y >= Height - Margins.Bottom - 5)
				{
					if (m_InertiaTimer.Enabled)
						return;
					m_Scrollbar.SetVisible(true);
					m_Scrollbar.SetScrollPosition(m_Scroll / m_RowHeight);
					RedrawForeground();
					m_InertionDirection = AutoScrollDirection.Down;
					m_InertiaTimer.Enabled = true;
					return;
				}
				else if (e.Y < Margins.Top + 5 && m_Scroll != 0)
				{
					if (m_InertiaTimer.Enabled)
						return;
					m_Scrollbar.SetVisible(true);
					m_Scrollbar.SetScrollPosition(m_Scroll / m_RowHeight);
					RedrawForeground();
					m_InertionDirection = AutoScrollDirection.Up;
					m_InertiaTimer.Enabled = true;
					return;
				}
				m_Scrollbar.SetVisible(false);
				m_InertiaTimer.Enabled = false;
				m_CaretHandles.DragHandle(m_TextSelection, m_Document, m_DragPoint);
			}
			else
			{
				m_ScrollAnimator.OnMouseMove(e.X, e.Y);
			}
		}

		protected override void OnDoubleClick(EventArgs e)
		{
			base.OnDoubleClick(e);
			m_Selection = true;
			m_BlinkTimer.Enabled = false;
			drawer.SetSmoothingMode(SmoothingMode.None);
			LineCollection line = m_Document.GetLines()[m_TextProcessor.GetPosition().GetRow()];
			TextPosition pos = line.GetPosition(m_TextProcessor.GetPosition().GetColumn());
			int charNum = 0;
			int i;
			for (i = 0; i < pos.GetRow(); i++)
				charNum += line.GetLine(i).GetText().Length;
			TextPosition pos2 = new TextPosition(m_TextProcessor.GetPosition().GetRow(), charNum);
			m_TextSelection.SelectWithLength(m_Document, pos2, line.GetLine(pos.GetRow()).GetText().Length);
			m_TextProcessor.SetPosition(m_TextSelection.GetSelectionStart());
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (!m_IsDisposed)
			{
				if (m_Document != null)
					m_Document.GetLines().Clear();
				if (drawer != null)
				{
					drawer.Dispose();
					drawer = null;
				}
				if (m_BlinkTimer != null)
				{
					m_BlinkTimer.Tick -= BlinkTimer_Tick;
					m_BlinkTimer.Dispose();
					m_BlinkTimer = null;
				}
				if (m_Graphics != null)
				{
					m_Graphics.Dispose();
					m_Graphics = null;
				}
        if (m_GradientBackground != null)
        {
          m_GradientBackground.PropertyChanged -= GradientBackground_PropertyChanged;
        }
        if (m_Layout != null)
        {
          m_Layout.PropertyChanged -= Layout_PropertyChanged;
        }

        if (m_ChangeBitmapTimer != null)
				{
					m_ChangeBitmapTimer.Tick -= ChangeBitmap;
					m_ChangeBitmapTimer.Dispose();
					m_ChangeBitmapTimer = null;
				}
				if (m_InertiaTimer != null)
				{
					m_InertiaTimer.Tick -= InertiaTimer_Tick;
					m_InertiaTimer.Dispose();
					m_InertiaTimer = null;
				}
				m_IsDisposed = true;
			}
		}
		#endregion

		#region Drawing methods
		private void DrawLeftSelectionMark(Graphics gx, int x, int y, int aHeight)
		{
			if (Color.Transparent.Equals(SelectionBoundColor))
			{
				return;
			}
			drawer.DrawLine(gx, SelectionBoundColor, x, y, x, y + aHeight, 1f);
			Point[] arrPoints = new Point[3];
			arrPoints[0] = new Point(x, aHeight + y);
			arrPoints[1] = new Point(x, aHeight + y + aHeight / 2);
			arrPoints[2] = new Point(x - aHeight / 4, aHeight + y + aHeight / 4);
			drawer.FillPolygon(gx, SelectionBoundColor, arrPoints);
			drawer.DrawLines(gx, arrPoints, SelectionBoundColor, 1f);
		}

		private void DrawRightSelectionMark(Graphics gx, int x, int y, int aHeight)
		{
			if (Color.Transparent.Equals(SelectionBoundColor))
			{
				return;
			}
			drawer.DrawLine(gx, SelectionBoundColor, x, y, x, y + aHeight, 1f);
			Point[] arrPoints = new Point[3];
			arrPoints[0] = new Point(x, aHeight + y - 1);
			arrPoints[1] = new Point(x, aHeight + y + aHeight / 2);
			arrPoints[2] = new Point(x + aHeight / 4, aHeight + y + aHeight / 4);
			drawer.FillPolygon(gx, SelectionBoundColor, arrPoints);
			drawer.DrawLines(gx, arrPoints, SelectionBoundColor, 1f);
		}

		private bool ValidPosition(TextPosition position)
		{
			if (position.GetRow() < 0 || position.GetColumn() < 0)
				return false;
			if (position.GetRow() >= m_Document.GetLines().Count)
				return false;
			if (m_Document.GetLines()[position.GetRow()].GetCachedText().Length < position.GetColumn())
				return false;
			return true;
		}

		private void DrawSelection(Graphics gx)
		{
			if (m_TextSelection.GetSelectionStart() < m_TextSelection.GetSelectionEnd() &&
				ValidPosition(m_TextSelection.GetSelectionStart()) && ValidPosition(m_TextSelection.GetSelectionEnd()))
			{
				Point startMark = new Point(m_Document.MeasureOffsetX(m_TextSelection.GetSelectionStart()) + Margins.Left,
					(m_TextSelection.GetSelectionStart().GetRow()) * m_RowHeight - m_Scroll + Margins.Top);
				Point endMark = new Point(m_Document.MeasureOffsetX(m_TextSelection.GetSelectionEnd()) + Margins.Left,
					(m_TextSelection.GetSelectionEnd().GetRow()) * m_RowHeight - m_Scroll + Margins.Top);
				if (!Color.Transparent.Equals(m_SelectionColor))
				{
					SolidBrush bSelection = new SolidBrush(m_SelectionColor);
					try
					{
						Rectangle pos = new Rectangle(startMark.X, startMark.Y, 0, m_RowHeight);
						if (m_TextSelection.GetSelectionStart().GetRow() == m_TextSelection.GetSelectionEnd().GetRow())
							pos.Width = endMark.X - startMark.X;
						else
							pos.Width = (int)(m_Document.GetLines()[m_TextSelection.GetSelectionStart().GetRow()].GetTotalWidth()
								 - startMark.X + Margins.Left);
						gx.FillRectangle(bSelection, pos);
						pos.X = Margins.Left;
						for (int i = m_TextSelection.GetSelectionStart().GetRow() + 1;
							i < m_TextSelection.GetSelectionEnd().GetRow(); i++)
						{
							pos.Y = pos.Y + m_RowHeight;
							pos.Width = (int)(m_Document.GetLines()[i].GetTotalWidth());
							gx.FillRectangle(bSelection, pos);
						}
						if (m_TextSelection.GetSelectionStart().GetRow() < m_TextSelection.GetSelectionEnd().GetRow())
						{
							pos.Width = endMark.X - Margins.Left;
							pos.Y = pos.Y + m_RowHeight;
							gx.FillRectangle(bSelection, pos);
						}
					}
					finally
					{
						if (bSelection != null)
							bSelection.Dispose();
					}
				}
				DrawLeftSelectionMark(gx, startMark.X, startMark.Y, m_RowHeight);
				DrawRightSelectionMark(gx, endMark.X, endMark.Y, m_RowHeight);
			}
		}

		private SizeF GetScaleFactor()
		{
			SizeF current = CurrentAutoScaleDimensions;
			return new SizeF(current.Width / 96f, current.Height / 96f);
		}

		private int GetRowHeight(Graphics aGraphics)
		{
			return (int)(aGraphics.MeasureString(ResourceStrings.GetString(-1958817157), Font).Height * m_RowHeightScale);
		}

		private void DownKeyPressed(KeyEventArgs e)
		{
			if (e.Shift)
			{
				m_Selection = true;
				m_TextSelection.ExtendForward();
				m_BlinkTimer.Enabled = false;
			}
			else
			{
				m_Selection = false;
				m_TextProcessor.MoveDown();
				m_BlinkTimer.Enabled = true;
			}
		}

		private void UpKeyPressed(KeyEventArgs e)
		{
			if (e.Shift)
			{
				m_Selection = true;
				m_TextSelection.ExtendBackward();
				m_BlinkTimer.Enabled = false;
			}
			else
			{
				m_Selection = false;
				m_TextProcessor.MoveUp();
				m_BlinkTimer.Enabled = true;
			}
		}

		private void PageDownKeyPressed(KeyEventArgs e)
		{
			int rowsOnScreen = (Height - Margins.Top - Margins.Bottom) / m_RowHeight;
			if (e.Shift)
			{
				m_Selection = true;
				m_TextSelection.ExtendDownBy(rowsOnScreen);
				m_BlinkTimer.Enabled = false;
			}
			else
			{
				m_Selection = false;
				m_TextProcessor.MoveDownLines(rowsOnScreen);
				m_BlinkTimer.Enabled = true;
			}
		}

		private void PageUpKeyPressed(KeyEventArgs e)
		{
			int rowsOnScreen = (Height - Margins.Top - Margins.Bottom) / m_RowHeight;
			if (e.Shift)
			{
				m_Selection = true;
				m_TextSelection.ExtendUpBy(rowsOnScreen);
				m_BlinkTimer.Enabled = false;
			}
			else
			{
				m_Selection = false;
				m_TextProcessor.MoveUpLines(rowsOnScreen);
				m_BlinkTimer.Enabled = true;
			}
		}

		private void EndKeyPressed(KeyEventArgs e)
		{
			if (e.Shift)
			{
				m_Selection = true;
				m_TextSelection.ExtendToLineEnd();
				m_BlinkTimer.Enabled = false;
			}
			else
			{
				m_Selection = false;
				m_TextProcessor.MoveLineEnd();
				m_BlinkTimer.Enabled = true;
			}
		}

		private void HomeKeyPressed(KeyEventArgs e)
		{
			if (e.Shift)
			{
				m_Selection = true;
				m_TextSelection.ExtendToLineStart();
				m_BlinkTimer.Enabled = false;
			}
			else
			{
				m_Selection = false;
				m_TextProcessor.MoveLineStart();
				m_BlinkTimer.Enabled = true;
			}
		}

		private void BackspaceKeyPressed()
		{
			m_Selection = false;
			if (m_TextSelection.GetSelectionStart() == m_TextSelection.GetSelectionEnd())
			{
				TextPosition pos = m_TextProcessor.GetPosition();
				if (pos.GetRow() != 0 ||
					m_TextProcessor.GetPosition().GetColumn() != 0)
				{
					m_TextProcessor.MoveLeft();
					m_TextProcessor.SetPosition(m_Document.DeleteNext(m_TextProcessor.GetPosition()));
				}

				m_TextSelection.SetSelectionStart(m_TextProcessor.GetPosition());
				m_TextSelection.SetSelectionEnd(m_TextProcessor.GetPosition());
			}
			else
			{
				m_TextProcessor.SetPosition(m_Document.DeleteRange(m_TextSelection.GetSelectionStart(),
										m_TextSelection.GetSelectionEnd()));
				m_TextSelection.SetSelectionStart(m_TextProcessor.GetPosition());
				m_TextSelection.SetSelectionEnd(m_TextProcessor.GetPosition());
			}
			m_BlinkTimer.Enabled = true;
		}

		private void DeleteKeyPressed()
		{
			m_Selection = false;
			if (m_TextSelection.GetSelectionStart() == m_TextSelection.GetSelectionEnd())
			{
				m_TextProcessor.SetPosition(m_Document.DeleteNext(m_TextProcessor.GetPosition()));
				m_TextSelection.SetSelectionStart(m_TextProcessor.GetPosition());
				m_TextSelection.SetSelectionEnd(m_TextProcessor.GetPosition());
			}
			else
			{
				m_TextProcessor.SetPosition(m_Document.DeleteRange(m_TextSelection.GetSelectionStart(), m_TextSelection.GetSelectionEnd()));
				m_TextSelection.SetSelectionStart(m_TextProcessor.GetPosition());
				m_TextSelection.SetSelectionEnd(m_TextProcessor.GetPosition());
			}
			m_BlinkTimer.Enabled = true;
		}

		private void RightKeyPressed(KeyEventArgs e)
		{
			if (e.Shift)
			{
				m_Selection = true;
				m_TextSelection.ExtendRight();
				m_BlinkTimer.Enabled = false;
			}
			else
			{
				m_Selection = false;
				m_TextProcessor.MoveRight();
				m_BlinkTimer.Enabled = true;
			}

		}

		private void LeftKeyPressed(KeyEventArgs e)
		{
			if (e.Shift)
			{
				m_Selection = true;
				m_TextSelection.ExtendLeft();
				m_BlinkTimer.Enabled = false;
			}
			else
			{
				m_Selection = false;
				m_TextProcessor.MoveLeft();
				m_BlinkTimer.Enabled = true;
			}
		}

		private bool CharacterAllowed(char c)
		{
			if (Char.IsControl(c))
				return false;
			return true;
		}

		private void CharacterKeyPressed(char pressed)
		{
			if (NumericInputOnly && !Char.IsDigit(pressed))
				return;
			m_Selection = false;
			//If we have any selection we must delete it before inserting the character.
			TextPosition RowColumnPosition = m_Document.DeleteRange(m_TextSelection.GetSelectionStart(),
				m_TextSelection.GetSelectionEnd());

			RowColumnPosition = m_Document.InsertChar(pressed, RowColumnPosition);

			m_TextProcessor.SetPosition(RowColumnPosition);
			m_TextProcessor.MoveRight();
		}

		private void DrawStrings(Graphics gx, Rectangle visibleArea, int scrollValue)
		{
			if (m_Document.GetLines() == null || m_Document.GetLines().Count == 0)
				return;

			Rectangle rect = new Rectangle(visibleArea.X,
				-(scrollValue % m_RowHeight) + visibleArea.Y, visibleArea.Width, m_RowHeight);
			int currentRow = scrollValue / m_RowHeight;
			using (SolidBrush brush = new SolidBrush(ForeColor))
			{
				while ((rect.Y - visibleArea.Y < visibleArea.Height) &&
					currentRow < m_Document.GetLines().Count)
				{
					if (currentRow >= 0 && currentRow < m_Document.GetLines().Count)
					{
						string temp = m_Document.GetLines()[currentRow].ToString().TrimEnd(m_SplitAt);
						gx.DrawString(temp, Font, brush, rect, m_StringFormat);
					}
					rect.Y += m_RowHeight;
					currentRow++;
				}
			}
		}
		private void DrawCursor(Graphics gx)
		{
			if (!m_ShowTextCursor || ReadOnly)
				return;
			if (Color.Transparent.Equals(m_CursorColor))
				return;
			Rectangle visibleArea = new Rectangle(m_Layout.Left, m_Layout.Top,
				Width - m_Layout.Left - m_Layout.Right, Height - m_Layout.Top - m_Layout.Bottom);
			using (Region reg = RoundRegion(ClientRectangle, Radius))
			{
				reg.Intersect(visibleArea);
				gx.Clip = reg;
				drawer.SetSmoothingMode(SmoothingMode.AntiAlias);
				var lineTop = m_TextProcessor.GetPosition().GetRow() * m_RowHeight - m_Scroll + Margins.Top;
				drawer.DrawLine(gx, m_CursorColor, Margins.Left + m_TextProcessor.GetCaretX(),
					lineTop,
					Margins.Left + m_TextProcessor.GetCaretX(), lineTop + m_RowHeight,
				  m_ScaleFactor.Width * 1f);
				gx.ResetClip();
			}
		}
		#endregion

		#region Auxiliary methods and event handlers
		private void InertiaTimer_Tick(object sender, EventArgs e)
		{
			switch (m_InertionDirection)
			{
				case AutoScrollDirection.Up:
					UpInertia();
					break;
				case AutoScrollDirection.Down:
					DownInertia();
					break;
				case AutoScrollDirection.None:
					break;
			}
		}

		private void UpInertia()
		{
			if (m_Scroll > 0)
			{
				ScrollPosition = m_Scroll - m_RowHeight;
				m_CaretHandles.UpdateScroll(m_TextSelection, m_Document, m_Scroll, m_DragPoint);
				RedrawForeground();
			}
		}

		private void DownInertia()
		{
			if (m_Scroll < m_Document.GetLines().Count * m_RowHeight -
				((Height - Margins.Top - Margins.Bottom) / m_RowHeight) * m_RowHeight)
			{
				ScrollPosition = m_Scroll + m_RowHeight;
				m_CaretHandles.UpdateScroll(m_TextSelection, m_Document, m_Scroll, m_DragPoint);
				RedrawForeground();
			}
		}

		private void ChangeBitmap(Object sender, EventArgs e)
		{
			DrawAlphaFade();
			RedrawForeground();
			m_ChangeBitmapTimer.Enabled = false;
		}
		#endregion


		#region TextWrapping

		public int MaxLength
		{
			get
			{
				return m_MaxLength;
			}
			set
			{
				if (m_MaxLength != value && value >= 0)
				{
					m_MaxLength = value;
					if (Text.Length > m_MaxLength && m_MaxLength > 0)
						Text = Text.Substring(0, m_MaxLength);
				}
			}
		}

		/// <summary>Gets or sets a value indicating whether pressing the ENTER key adds a new line of text in the control.</summary>
		/// <returns>true if a new line character can be entered in the text box using the ENTER key; otherwise, false.</returns>
		public bool AcceptReturn
		{
			get
			{
				return m_AcceptReturn;
			}
			set
			{
				if (m_AcceptReturn != value)
					m_AcceptReturn = value;
			}
		}

		/// <summary>
		/// Implements scrolling a control's content to the caret. 
		/// </summary>
		public void ScrollToCaret()
		{
			if (m_Scroll > m_TextProcessor.GetPosition().GetRow() * m_RowHeight)
			{
				ScrollPosition = m_TextProcessor.GetPosition().GetRow() * m_RowHeight;
			}
			else if (m_Scroll + Height - Margins.Top - Margins.Bottom <
				(m_TextProcessor.GetPosition().GetRow() + 1) * m_RowHeight)
			{
				ScrollPosition = (m_TextProcessor.GetPosition().GetRow() + 1) * m_RowHeight - Height + Margins.Top + Margins.Bottom;
			}
			if (m_Scroll > m_Document.GetLines().Count * m_RowHeight -
				((Height - Margins.Top - Margins.Bottom) / m_RowHeight) * m_RowHeight)
			{
				ScrollPosition = m_Document.GetLines().Count * m_RowHeight -
						(Height - Margins.Top - Margins.Bottom);
			}
			if (m_Scroll < 0)
				ScrollPosition = 0;
			RedrawForeground();
		}
		#endregion

		#region ITextChangeListener
		void ITextChangeListener.OnTextChanged()
		{
			OnTextChanged(EventArgs.Empty);
			m_TextSelection.ClampSelection(m_Document);
			RedrawForeground();
		}
		#endregion

		#region ISelectionListener
		void ISelectionListener.OnSelectionChanged()
		{
			RedrawForeground();
		}
		#endregion

		#region ICursorListener
		void ICursorListener.OnCursorChanged()
		{
			//Calculating area of displaying
			if (!m_Selection)
			{
				m_TextSelection.SelectWithLength(m_Document, m_TextProcessor.GetPosition(), 0);
			}
			if (m_GoingPageDown)
			{
				ScrollPosition = m_Scroll + ((Height - Margins.Top - Margins.Bottom) / m_RowHeight) * m_RowHeight;
			}
			else if (m_GoingPageUp)
			{
				ScrollPosition = m_Scroll - ((Height - Margins.Top - Margins.Bottom) / m_RowHeight) * m_RowHeight;
			}
			else
			{
				if (m_Scroll > m_TextProcessor.GetPosition().GetRow() * m_RowHeight)
				{
					ScrollPosition = m_TextProcessor.GetPosition().GetRow() * m_RowHeight;
				}
				else if (m_Scroll + Height - Margins.Top - Margins.Bottom <
							 (m_TextProcessor.GetPosition().GetRow() + 1) * m_RowHeight)
				{
					ScrollPosition = (m_TextProcessor.GetPosition().GetRow() + 1) * m_RowHeight - Height + Margins.Top + Margins.Bottom;
				}

			}
			if (m_Scroll > m_Document.GetLines().Count * m_RowHeight -
				((Height - Margins.Top - Margins.Bottom) / m_RowHeight) * m_RowHeight)
			{
				ScrollPosition = m_Document.GetLines().Count * m_RowHeight -
						(Height - Margins.Top - Margins.Bottom);
			}
			if (m_Scroll < 0)
				ScrollPosition = 0;
			RedrawForeground();
		}
		#endregion

	  /// <summary>
	  /// Resets the margins at the correct layout changed.
	  /// </summary>
		private void ResetMarginsOnLayoutChanged()
		{
			const int minMargin = 0;
			if (Margins.Top < minMargin)
				Margins.Top = minMargin;
			if (Margins.Right < minMargin)
				Margins.Right = minMargin;
			if (Margins.Bottom < minMargin)
				Margins.Bottom = minMargin;
			if (Margins.Left < minMargin)
				Margins.Left = minMargin;
		}

		private void BlinkTimer_Tick(object sender, EventArgs e)
		{
			if (Environment.OSVersion.Platform == PlatformID.WinCE && m_BmpForeground != null)
			{
				m_ShowTextCursor = !m_ShowTextCursor;
				if (m_Graphics != null)
				{
					if (m_ShowTextCursor)
					{
						using (Bitmap temp = (Bitmap)m_BmpForeground.Clone())
						{
							using (Graphics gx = Graphics.FromImage(temp))
							{
								DrawCursor(gx);
							}
							m_Graphics.DrawImage(temp, 0, 0);
						}
					}
					else
					{
						m_Graphics.DrawImage(m_BmpForeground, 0, 0);
					}
				}
			}
		}

		private void FindAutoscrollStepCount()
		{
			if (m_Scroll < 0)
			{
				FixBounceEffect();
				return;
			}
			if ((m_Scroll + Height - Margins.Top - Margins.Bottom) > (m_Document.GetLines().Count * m_RowHeight))
			{
				FixBounceEffect2();
				return;
			}
		}

		private void FixBounceEffect()
		{
			int scrollStepCount = -m_Scroll / 3;
			MakeScroll(scrollStepCount);
			ScrollPosition = 0;
		}

		private void FixBounceEffect2()
		{
			int scrollStepCount;
			if (m_Document.GetLines().Count * m_RowHeight > Height - Margins.Top - Margins.Bottom)
			{
				scrollStepCount = (m_Scroll + Height - Margins.Top -
						Margins.Bottom - m_Document.GetLines().Count * m_RowHeight) / 3;
				MakeScroll(-scrollStepCount);
				ScrollPosition = m_Document.GetLines().Count * m_RowHeight - (Height - Margins.Top - Margins.Bottom);
			}
			else
			{
				scrollStepCount = m_Scroll / 3;
				MakeScroll(-scrollStepCount);
				ScrollPosition = 0;
			}
		}

		private void MakeScroll(int scrollStepCount)
		{
			for (int i = 0; i < 3; i++)
			{
				ScrollPosition = m_Scroll + scrollStepCount;
				RedrawForeground();
			}
		}

		private void LayoutScrollBar()
		{
			if (m_Scrollbar != null && m_Document != null && m_Document.GetLines() != null && m_RowHeight != 0)
			{
				m_Scrollbar.SetRadius(ScrollBarRadius);

				m_Scrollbar.SetBackColor(ScrollBarColor);
				m_Scrollbar.SetPageSize((Height - Margins.Top - Margins.Bottom) / m_RowHeight);
				m_Scrollbar.SetExtent(new Size((int)(ScrollBarWidth * m_ScaleFactor.Height),
					Height - 2 * (Radius + 1) * (int)m_ScaleFactor.Height));
				m_Scrollbar.SetLocation(new Point(Width - (int)(ScrollBarWidth * m_ScaleFactor.Height) - (int)(3 * m_ScaleFactor.Height),
					(Radius + 1) * (int)m_ScaleFactor.Height));
				m_Scrollbar.SetMinimum(0);
				m_Scrollbar.SetMaximum(m_Document.GetLines().Count);
			}
		}

		private void DrawAlphaFade()
		{
			if (m_Scrollbar.GetExtent().Height < m_Scrollbar.GetExtent().Width)
			{
				m_Scrollbar.SetExtent(new Size(m_Scrollbar.GetExtent().Width, m_Scrollbar.GetExtent().Width));
			}
			using (Bitmap temp = new Bitmap(m_Scrollbar.GetExtent().Width + 1, m_Scrollbar.GetExtent().Height + 1))
			{
				using (Bitmap temp1 = new Bitmap(Width, Height))
				{
					Bitmap DrawBmp = new Bitmap(Width, Height);
					using (Graphics tempGraphics = Graphics.FromImage(temp))
					{
						tempGraphics.DrawImage(m_BmpForeground, new Rectangle(0, 0, temp.Width, temp.Height),
								new Rectangle(m_Scrollbar.GetLocation().X, m_Scrollbar.GetLocation().Y, temp.Width, temp.Height), GraphicsUnit.Pixel);
					}
					m_Scrollbar.SetVisible(false);
					m_AccessedViaScrollEvent = false;
					using (Graphics gx1 = Graphics.FromImage(temp1))
					{
						gx1.DrawImage(m_BmpBackground, 0, 0);
						Draw(gx1);
					}
					using (Graphics gx = CreateGraphics())
					{
						for (int i = 255; i > 0; i = i - 10)
						{
							if (DrawBmp != null)
							{
								DrawBmp.Dispose();
								DrawBmp = null;
							}
							DrawBmp = (Bitmap)temp1.Clone();
							using (Graphics gBlend = Graphics.FromImage(DrawBmp))
							{
								BmGraphics.DrawAlpha(gBlend, temp, (byte)i, m_Scrollbar.GetLocation().X,
									m_Scrollbar.GetLocation().Y);
							}
							gx.DrawImage(DrawBmp, 0, 0);
						}
					}
					if (DrawBmp != null)
					{
						DrawBmp.Dispose();
						DrawBmp = null;
					}
				}
			}
		}
	}
}
