using System.ComponentModel;
using System.Drawing;

namespace EvreRex.Common.Drawing
{
	/// <summary>
	/// The four colours of a fill: a back colour, and the start, middle and end of its gradient.
	/// An empty start or end stands for the back colour; an empty middle is left out.
	/// </summary>
	public class InkColor : INotifyPropertyChanged
	{
		#region Field variables

		private Color m_Color1;
		private Color m_Color2;
		private Color m_Color3;
		private Color m_Color4;

		#endregion

		public InkColor(Color color1, Color color2, Color color3, Color color4)
		{
			SetDefaultValues(color1, color2, color3, color4);
		}

		/// <summary>
		/// Raised when a colour changes.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Sets the four colours at once.
		/// </summary>
		public void SetDefaultValues(Color color1, Color color2, Color color3, Color color4)
		{
			Color1 = color1;
			Color2 = color2;
			Color3 = color3;
			Color4 = color4;
		}

		/// <summary>
		/// The back colour.
		/// </summary>
		public Color Color1
		{
			get
			{
				return m_Color1;
			}
			set
			{
				if (m_Color1 != value)
				{
					m_Color1 = value;
					OnPropertyChanged("Color1");
				}
			}
		}

		/// <summary>
		/// The gradient's start colour.
		/// </summary>
		public Color Color2
		{
			get
			{
				return m_Color2;
			}
			set
			{
				if (m_Color2 != value)
				{
					m_Color2 = value;
					OnPropertyChanged("Color2");
				}
			}
		}

		/// <summary>
		/// The gradient's middle colour.
		/// </summary>
		public Color Color3
		{
			get
			{
				return m_Color3;
			}
			set
			{
				if (m_Color3 != value)
				{
					m_Color3 = value;
					OnPropertyChanged("Color3");
				}
			}
		}

		/// <summary>
		/// The gradient's end colour.
		/// </summary>
		public Color Color4
		{
			get
			{
				return m_Color4;
			}
			set
			{
				if (m_Color4 != value)
				{
					m_Color4 = value;
					OnPropertyChanged("Color4");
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
