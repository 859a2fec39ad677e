using System.ComponentModel;

namespace EvreRex.Common.Layout
{
	/// <summary>
	/// The space kept free on each side of a control's content.
	/// </summary>
	public class Margins : INotifyPropertyChanged
	{
		#region Field variables

		private int m_Left;
		private int m_Top;
		private int m_Right;
		private int m_Bottom;

		#endregion

		public Margins(int left, int top, int right, int bottom)
		{
			m_Left = left;
			m_Top = top;
			m_Right = right;
			m_Bottom = bottom;
		}

		/// <summary>
		/// Raised when a side really changes.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		public int Left
		{
			get
			{
				return m_Left;
			}
			set
			{
				if (m_Left != value)
				{
					m_Left = value;
					OnPropertyChanged("Left");
				}
			}
		}

		public int Top
		{
			get
			{
				return m_Top;
			}
			set
			{
				if (m_Top != value)
				{
					m_Top = value;
					OnPropertyChanged("Top");
				}
			}
		}

		public int Right
		{
			get
			{
				return m_Right;
			}
			set
			{
				if (m_Right != value)
				{
					m_Right = value;
					OnPropertyChanged("Right");
				}
			}
		}

		public int Bottom
		{
			get
			{
				return m_Bottom;
			}
			set
			{
				if (m_Bottom != value)
				{
					m_Bottom = value;
					OnPropertyChanged("Bottom");
				}
			}
		}

		protected virtual void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
