using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI.Slider
{
	using Math = System.Math;
	/// <summary>
	/// SliderEx is an enhanced Slider Control which have all the functionality
	/// of the prebuilt slider class and more. This is a summary of the functionality
	/// <list type="number">
	/// <item>Draws itself using the XP Theme API if running on Win XP</item>
	/// <item>Can be switched between single step or rubber band mode</item>
	/// <item>Displays dynamic information when sliding a value</item>
	/// <item>Can show step buttons</item>
	/// </list>
	/// </summary>
	public class SliderEx : System.Windows.Forms.Control
	{
		internal double m_smallDelta;
		internal double m_largeDelta;
		internal bool m_bEditMode;
		internal bool m_bAutoFocus;
		internal bool m_bFineTune;
		internal double m_fineTuneDelta;
		private double m_value;
		private int m_pillPos;
		private double m_outerMinLimit;
		private double m_outerMaxLimit;
		private double m_innerMinLimit;
		private double m_innerMaxLimit;
		private bool m_pillTracked;
		private bool m_pillPressed;
		private int m_pillPressOffset;
		private bool m_bForward;
		private int m_ExtraButtonWidthRight;
		private bool m_bRubberBandMode;
		private bool m_bShowButtons;
		private bool m_bShowLimits;
		private bool m_bShowSliderValue;
		private bool m_bAllowEdit;
		private DRAVEVIO.Robotics.RobotStudio.Quantity m_quantity;
		private bool m_bExtAxis;
		private System.Windows.Forms.Control m_TextBox;
		private static System.Drawing.StringFormat m_stringFormatMinLimit;
		private static System.Drawing.StringFormat m_stringFormatMaxLimit;
		private static System.Drawing.StringFormat m_stringFormatValue;
		private System.Windows.Forms.Timer m_Timer;
		private SliderButton m_buttonF;
		private SliderButton m_buttonR;

		/// <summary>
		/// Value, the current value in the slider
		/// </summary>
		/// <value>double</value>
		public double Value
		{
			get
			{
				return m_value;
			}
			set
			{
				double val = value;
				if( val < m_innerMinLimit )
				{
					val = m_innerMinLimit;
				}
				if( val > m_innerMaxLimit )
				{
					val = m_innerMaxLimit;
				}
				if( val != m_value )
				{
					m_value = val;
					m_pillPos = CalcPixelPos( m_value );
					Graphics g = IsDisposed ? null : this.CreateGraphics();
					if( g != null )
					{
						this.DoPaint( g );
						g.Dispose();
					}
					if( ValueChanged != null )
					{
						ValueChanged( this, System.EventArgs.Empty );
					}
				}
			}
		}

	    /// <summary>
	    /// Set if this is an external axis
	    /// </summary>
	    /// <value>bool</value>
	    public bool IsExtAxis
	    {
	      get
	      {
	        return m_bExtAxis;
	      }
	      set
	      {
	        m_bExtAxis = value;
	      }
	    }

	    /// <summary>
		/// ShowSliderValue, controls if the current value should always be diplayed
		/// </summary>
		/// <value>bool</value>
		public bool ShowSliderValue
		{
			get
			{
				return m_bShowSliderValue;
			}
			set
			{
				m_bShowSliderValue = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Quantity definition for the slider. Defines the unit type in the slider
		/// </summary>
		/// <value>DRAVEVIO.Robotics.RobotStudio.Quantity</value>
		public DRAVEVIO.Robotics.RobotStudio.Quantity Quantity
		{
			get
			{
				return m_quantity;
			}
			set
			{
				m_quantity.ActiveMeasuringUnitChanged -= new EventHandler( this.quantity_ActiveMeasuringUnitChanged );
				m_quantity = value;
				m_quantity.ActiveMeasuringUnitChanged += new EventHandler( this.quantity_ActiveMeasuringUnitChanged );
				this.Invalidate();
			}
		}

		private void quantity_ActiveMeasuringUnitChanged( object sender, System.EventArgs e )
		{
			this.Invalidate();
		}

		/// <summary>
		/// AllowEdit, controls if the slider can be edited like a text box or only
		/// changed by sliding it back and forth
		/// </summary>
		/// <value>bool</value>
		public bool AllowEdit
		{
			get
			{
				return m_bAllowEdit;
			}
			set
			{
				m_bAllowEdit = value;
			}
		}

		/// <summary>
		/// ShowLimits, controls if inner limits are to be displayed besides the track indicator
		/// </summary>
		/// <value>bool</value>
		public bool ShowLimits
		{
			get
			{
				return m_bShowLimits;
			}
			set
			{
				m_bShowLimits = value;
				Invalidate();
			}
		}

		/// <summary>
		/// ShowButtons controls if show buttons should be displayed
		/// </summary>
		/// <value>bool</value>
		public bool ShowButtons
		{
			get
			{
				return m_bShowButtons;
			}
			set
			{
				if( value != m_bShowButtons )
				{
					m_bShowButtons = value;
					CreateButtons( m_bShowButtons );
				}
			}
		}

		/// <summary>
		/// Controls if the value returns to zero when the dragged pill is released.
		/// </summary>
		/// <value>bool</value>
		public bool RubberBandMode
		{
			get
			{
				return m_bRubberBandMode;
			}
			set
			{
				m_bRubberBandMode = value;
			}
		}

		/// <summary>
		/// FineTune, controls if fine tuning mode should be turned on or off (default)
		/// When the fine tune mode is turned on, the arrow keys change the value by
		/// FineTuneDelta, and Shift + arrow key by ten times FineTuneDelta,
		/// instead of SmallDelta and LargeDelta.
		/// </summary>
		/// <value>bool</value>
		public bool FineTune
		{
			get
			{
				return m_bFineTune;
			}
			set
			{
				m_bFineTune = value;
			}
		}

		/// <summary>
		/// FineTuneDelta controls the delta for fintune mode.
		/// </summary>
		/// <value>double</value>
		public double FineTuneDelta
		{
			get
			{
				return m_fineTuneDelta;
			}
			set
			{
				m_fineTuneDelta = value;
			}
		}

		/// <summary>
		/// SmallDelta controls the value change when the user presses the left or right arrow key
		/// unless SHIFT is pressed or the slider is set to finetune.
		/// </summary>
		/// <value>double</value>
		public double SmallDelta
		{
			get
			{
				return m_smallDelta;
			}
			set
			{
				m_smallDelta = value;
			}
		}

		/// <summary>
		/// LargeDelta controls the value changed when the user presses Shift and left or right arrow
		/// key, unless the slider is set to finetune.
		/// </summary>
		/// <value>double</value>
		public double LargeDelta
		{
			get
			{
				return m_largeDelta;
			}
			set
			{
				m_largeDelta = value;
			}
		}

		/// <summary>
		/// OuterMaxLimit is the absolute top limit of the slider, the absolute maximum slider value
		/// which can be reached.
		/// </summary>
		/// <value>double</value>
		public double OuterMaxLimit
		{
			get
			{
				return m_outerMaxLimit;
			}
			set
			{
				if( value != m_outerMaxLimit )
				{
					m_outerMaxLimit = value;
					m_pillPos = CalcPixelPos( m_value );
					Invalidate();
				}
			}
		}

		/// <summary>
		/// OuterMinLimit is the absolute bottom limit of the slider, the absolute minimum slider value
		/// which can be reached.
		/// </summary>
		/// <value>double</value>
		public double OuterMinLimit
		{
			get
			{
				return m_outerMinLimit;
			}
			set
			{
				if( value != m_outerMinLimit )
				{
					m_outerMinLimit = value;
					m_pillPos = CalcPixelPos( m_value );
					Invalidate();
				}
			}
		}

		/// <summary>
		/// InnerMaxLimit is the top work limit whithin which the value can be changed.
		/// It must be less than or equal to OuterMaxLimit. To display the limits in the slider
		/// ShowLimits must be set to true.
		/// </summary>
		/// <value>double</value>
		public double InnerMaxLimit
		{
			get
			{
				return m_innerMaxLimit;
			}
			set
			{
				if( value != m_innerMaxLimit )
				{
					m_innerMaxLimit = value;
					m_pillPos = CalcPixelPos( m_value );

					Invalidate();
				}
			}
		}

		/// <summary>
		/// InnerMinLimit is the bottom limit within which the value can be changed.
		/// </summary>
		/// <value>double</value>
		public double InnerMinLimit
		{
			get
			{
				return m_innerMinLimit;
			}
			set
			{
				if( value != m_innerMinLimit )
				{
					m_innerMinLimit = value;
					m_pillPos = CalcPixelPos( m_value );
					Invalidate();
				}
			}
		}

        static SliderEx()
        {
			m_stringFormatMinLimit = new StringFormat(StringFormatFlags.NoWrap);
			m_stringFormatMinLimit.Alignment = StringAlignment.Near;
			m_stringFormatMinLimit.Trimming = StringTrimming.EllipsisCharacter;
			m_stringFormatMinLimit.LineAlignment = StringAlignment.Center;
			m_stringFormatMaxLimit = new StringFormat(StringFormatFlags.NoWrap);
			m_stringFormatMaxLimit.Alignment = StringAlignment.Far;
			m_stringFormatMaxLimit.LineAlignment = StringAlignment.Center;
			m_stringFormatMaxLimit.Trimming = StringTrimming.EllipsisCharacter;
			m_stringFormatValue = new StringFormat(StringFormatFlags.NoWrap);
			m_stringFormatValue.Alignment = StringAlignment.Center;
			m_stringFormatValue.LineAlignment = StringAlignment.Center;
			m_stringFormatValue.Trimming = StringTrimming.EllipsisCharacter;
        }

		/// <summary>
		/// Slider.
		/// </summary>
		public SliderEx()
		{
			SetStyle( System.Windows.Forms.ControlStyles.UserPaint, true );
			SetStyle( System.Windows.Forms.ControlStyles.AllPaintingInWmPaint, true );
			SetStyle( System.Windows.Forms.ControlStyles.DoubleBuffer, true );
			SetStyle( System.Windows.Forms.ControlStyles.Selectable, true );
			SetStyle( System.Windows.Forms.ControlStyles.StandardClick, true );
			SetStyle( System.Windows.Forms.ControlStyles.StandardDoubleClick, true );
			SetStyle( System.Windows.Forms.ControlStyles.SupportsTransparentBackColor, true );
			this.BackColor = Color.Transparent;
			this.m_outerMinLimit = -100;
			this.m_innerMinLimit = m_outerMinLimit;
			this.m_outerMaxLimit = 100;
			this.m_innerMaxLimit = m_outerMaxLimit;
			this.m_value = 0;
			this.m_fineTuneDelta = 1;
			this.m_smallDelta = 1;
			this.m_largeDelta = 10;
			m_quantity = DRAVEVIO.Robotics.RobotStudio.Quantity.None;
			m_ExtraButtonWidthRight = 0;
	        this.Font = new System.Drawing.Font(this.Font.FontFamily, 8.0F);
			m_bShowButtons = true;
			m_bShowLimits = true;
			m_bShowSliderValue = true;
			m_bAllowEdit = true;
			m_bExtAxis = false;
			this.Width = 150;
			this.Height = SliderMetrics.SliderHeight;
			m_pillPos = CalcPixelPos( m_value );
			this.TabIndex = 1;
			CreateButtons(true);
			m_bAutoFocus = true;
			m_bEditMode = false;
			m_Timer = new System.Windows.Forms.Timer();
			m_Timer.Tick += new EventHandler(TimerEventProcessor);
		}
		/// <summary>
		/// BeginDrag is raised when the user start dragging the slider pill.
		/// </summary>
		public event EventHandler BeginDrag;

		/// <summary>
		/// EndDrag is raised when the user is finished dragging the slider pill.
		/// </summary>
		public event EventHandler EndDrag;

		/// <summary>
		/// ValueChanged is raised when the value of the slider pill is changed.
		/// </summary>
		public event EventHandler ValueChanged;


		internal void OnBeginDrag()
		{
			if( BeginDrag != null )
			{
				BeginDrag( this, System.EventArgs.Empty );
			}
		}

		internal void OnEndDrag()
		{
			if( EndDrag != null )
			{
				EndDrag( this, System.EventArgs.Empty );
			}
		}

		internal void CreateButtons( bool bCreate )
		{
			if( bCreate )
			{
				if( m_buttonR == null )
				{
					m_buttonR = new SliderButton();
					m_buttonR.Size = new Size( SliderMetrics.SliderButtonWidth, SliderMetrics.SliderButtonHeight );
					m_buttonR.TextAlign = ContentAlignment.MiddleCenter;
					m_buttonR.Text = "<";
					m_buttonR.FlatStyle = FlatStyle.Flat;
					m_buttonR.m_bForward = false;
					m_buttonR.TabIndex = 2;
					m_buttonR.TabStop = false;
					this.Controls.Add( m_buttonR );
				}
				if( m_buttonF == null )
				{
					m_buttonF = new SliderButton();
					m_buttonF.Size = new Size( SliderMetrics.SliderButtonWidth, SliderMetrics.SliderButtonHeight );
					m_buttonF.TextAlign = ContentAlignment.MiddleCenter;
					m_buttonF.Text = ">";
					m_buttonF.FlatStyle = FlatStyle.Flat;
					m_buttonF.m_bForward = true;
					m_buttonF.TabIndex = 3;
					m_buttonF.TabStop = false;
					this.Controls.Add( m_buttonF );
				}
			}
			else
			{
				if( m_buttonR != null )
				{
					(m_buttonR.Parent).Controls.Remove( m_buttonR );
					m_buttonR.Dispose();
					m_buttonR = null;
				}
				if( m_buttonF != null )
				{
					(m_buttonF.Parent).Controls.Remove( m_buttonF );
					m_buttonF.Dispose();
					m_buttonF = null;
				}
			}
			Invalidate();
		}

		private void TimerEventProcessor(Object myObject, EventArgs myEventArgs)
		{
			if (m_bEditMode)
			{
				m_Timer.Stop();
				return;
			}
			Point ptClient = PointToClient(Control.MousePosition);
			if (ptClient.X > m_pillPos + (SliderMetrics.SliderGripperWidth / 2))
			{
				if (m_bForward == false)
				{
					m_Timer.Stop();
					return;
				}
			}
			else
			{
				if (m_bForward == true)
				{
					m_Timer.Stop();
					return;
				}
			}
			double val = CalcValue(ptClient.X - SliderMetrics.SliderGripperWidth / 2);
			double delta = m_bFineTune ? m_fineTuneDelta * 10 : m_largeDelta;
			if (Math.Abs(val - Value) <= delta)
			{
				Value = val;
				m_Timer.Stop();
				return;
			}
			this.Value += (m_bForward ? delta : -delta);
			m_Timer.Interval = 40;
		}

		/// <summary>
		/// Internal Method
		/// </summary>
	    protected override void SetBoundsCore( int x, int y, int width, int height, System.Windows.Forms.BoundsSpecified specified)
		{
			if( width < SliderMetrics.SliderMinWidth )
			{
				width = SliderMetrics.SliderMinWidth;
			}
			base.SetBoundsCore( x, y, width, SliderMetrics.SliderHeight, specified );
		}

	    /// <summary>
		/// OnResize. If the control is resized, the position of the indicator bar must be recalculated.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnResize( EventArgs e )
		{
			base.OnResize( e );
			m_pillPos = CalcPixelPos( m_value );
			if( m_buttonR != null )
			{
				m_buttonR.Location = new Point( this.Width - ( m_buttonR.Width * 2 ) + 1, 0 );
			}
			if( m_buttonF != null )
			{
				m_buttonF.Location = new Point( this.Width - ( m_buttonF.Width ), 0 );
			}
			this.Invalidate();
		}

		/// <summary>
		/// Method to Get value. Converts a value (double) from SI to the active measuring unit.
		/// DRAVEVIO.RobotStudio.Quantity specifies a unit type such as lenght, force and so on and holds a
		/// number of MeasuringUnits i.e describes how to perform the unit conversion.
		/// To change between diffrent units of the same unit type, set the ActiveMeasuringUnit Property.
		/// </summary>
        internal double GetValue(double val)
        {
            return m_quantity.ActiveMeasuringUnit.ConvertFromSI(val);
        }

        /// <summary>
		/// Method to format a double. Translate value (double) to String a perform unit conversions if needed.
		/// DRAVEVIO.RobotStudio.Quantity specifies a unit type such as lenght, force and so on and holds a
		/// number of MeasuringUnits i.e describes how to perform the unit conversion.
		/// To change between diffrent units of the same unit type, set the ActiveMeasuringUnit Property.
		/// </summary>
		internal string FormatStringX( double dIn)
		{
			return m_quantity.ActiveMeasuringUnit.ConvertFromSIToDisplayString( dIn );
		}

		/// <summary>
		/// Method to format a double. Translate value (double) to String a perform unit conversions if needed.
		/// DRAVEVIO.RobotStudio.Quantity specifies a unit type such as lenght, force and so on and holds a
		/// number of MeasuringUnits i.e describes how to perform the unit conversion.
		/// To change between diffrent units of the same unit type, set the ActiveMeasuringUnit Property.
		/// This method removes all the decimals.
		/// </summary>
		internal string FormatStringXNoDecimals( double dIn)
		{
			return m_quantity.ActiveMeasuringUnit.ConvertFromSIToDisplayString( dIn, 0 );
		}

		/// <summary>
		/// OnPaint
		/// </summary>
	    protected override void OnPaint( System.Windows.Forms.PaintEventArgs e)
		{
			base.OnPaint( e );
			this.DoPaint( e.Graphics );
		}

	    /// <summary>
		/// Method to DoPaint. Performs the actual painting of the slider.
		/// </summary>
		protected void DoPaint( Graphics g )
		{
			try
			{
				if( g.ClipBounds.X >= ( this.Width - (m_bShowButtons ? ( SliderMetrics.SliderButtonWidth * 2 ) - 1 : 0 ) ) )
				{
					// No need to paint outside control
					return;
				}
				string str;
				Rectangle recControl = new Rectangle( 0, 0, this.Width - ( m_bShowButtons ? ( SliderMetrics.SliderButtonWidth * 2 ) - 1 : 1 ), SliderMetrics.SliderHeight - 1 );
				Brush backBrush;
				if( ContainsFocus )
				{
					backBrush = new System.Drawing.Drawing2D.LinearGradientBrush( recControl,
						Color.FromArgb( 144, 238, 144 ),
						Color.FromArgb( 176, 255, 176 ),
						System.Drawing.Drawing2D.LinearGradientMode.Vertical );
				}
				else
				{
					backBrush = new System.Drawing.Drawing2D.LinearGradientBrush( recControl,
						SystemColors.Control,
						SystemColors.ControlLightLight,
						System.Drawing.Drawing2D.LinearGradientMode.Vertical );
				}
				g.FillRectangle( backBrush, recControl );
				g.DrawRectangle( new Pen( SystemColors.ControlDarkDark ), recControl );

				int pos;
				Rectangle rec;
				if( m_bShowLimits )
				{
					pos = CalcPixelPos( m_innerMinLimit );
					if( pos > 0 )
					{
						rec = new Rectangle( 0, 1, pos, SliderMetrics.SliderHeight - 2 );
						Brush b = new System.Drawing.Drawing2D.LinearGradientBrush( rec,
							SystemColors.ControlLightLight,
							SystemColors.Control,
							System.Drawing.Drawing2D.LinearGradientMode.Vertical );
						g.FillRectangle( b, rec );
						g.DrawLine( new Pen( SystemColors.ControlDark ), pos, 1, pos, SliderMetrics.SliderHeight - 2 );
						g.DrawLine( new Pen( SystemColors.ControlDarkDark ), 0, 1, 0, SliderMetrics.SliderHeight - 2 );
					}
					str = this.FormatStringX( m_innerMinLimit );
					rec = new Rectangle( pos, 0, 40, SliderMetrics.SliderHeight - 1 );
                    if (g.MeasureString(str, this.Font, 9999, m_stringFormatMinLimit).Width > (rec.Width))
					{
						str	= this.FormatStringXNoDecimals( m_innerMinLimit );
					}
					g.DrawString( str, this.Font, new SolidBrush( SystemColors.ControlDarkDark ), rec, m_stringFormatMinLimit );
					
					pos = CalcPixelPos( m_innerMaxLimit ) + SliderMetrics.SliderGripperWidth;
					if( pos < this.Width - ( m_bShowButtons ? ( SliderMetrics.SliderButtonWidth * 2 ) : 0 ) )
					{
						rec = new Rectangle( pos, 1,
							this.Width - ( m_bShowButtons ? ( SliderMetrics.SliderButtonWidth * 2 ) - pos + 1 : 0 ),
							SliderMetrics.SliderHeight - 2 );
						Brush b = new System.Drawing.Drawing2D.LinearGradientBrush( rec,
							SystemColors.ControlLightLight,
							SystemColors.Control,
							System.Drawing.Drawing2D.LinearGradientMode.Vertical );
						g.FillRectangle( b, rec );
						g.DrawLine( new Pen( SystemColors.ControlDark ), pos, 1, pos, SliderMetrics.SliderHeight - 2 );
						if( !m_bShowButtons )
						{
							g.DrawLine( new Pen( SystemColors.ControlDarkDark ),
								this.Width - ( m_bShowButtons ? ( SliderMetrics.SliderButtonWidth * 2 ) + 1 : 0 ),
								1,
								this.Width - ( m_bShowButtons ? ( SliderMetrics.SliderButtonWidth * 2 ) - 1 : 0 ),
								SliderMetrics.SliderHeight - 2 );
						}
					}
					str = this.FormatStringX( m_innerMaxLimit );
					rec = new Rectangle( pos - 40, 0, 40, SliderMetrics.SliderHeight - 1 );
                    if (g.MeasureString(str, this.Font, 9999, m_stringFormatMaxLimit).Width > (rec.Width))
					{
						str = this.FormatStringXNoDecimals( m_innerMaxLimit );
					}
					g.DrawString( str, this.Font, new SolidBrush( SystemColors.ControlDarkDark ), rec, m_stringFormatMaxLimit );
				}
				if( m_bShowSliderValue )
				{
					m_ExtraButtonWidthRight = (GetValue(Value) > -1000.0) ? 0 : 5;
					rec = new Rectangle( m_pillPos + 1, 1, SliderMetrics.SliderGripperWidth - 1 + m_ExtraButtonWidthRight, SliderMetrics.SliderHeight - 2 );
					UxTheme.DrawScrollBarThumbButton( g, rec, false, m_pillTracked, this.Focused );
					pos = m_pillPos;
					str = this.FormatStringX( this.Value );
					recControl.X = pos;
					recControl.Width = SliderMetrics.SliderGripperWidth + m_ExtraButtonWidthRight;
                    if (g.MeasureString(str, this.Font, 9999, m_stringFormatValue).Width > (recControl.Width))
					{
						str = this.FormatStringXNoDecimals( this.Value );
					}
					g.DrawString( str, this.Font, new SolidBrush( SystemColors.ControlText ), recControl, m_stringFormatValue );
				}
				else
				{
					m_ExtraButtonWidthRight = -15;
					UxTheme.DrawScrollBarThumbButton( g, new Rectangle( m_pillPos + 1, 1,
						SliderMetrics.SliderGripperWidth - 1 + m_ExtraButtonWidthRight, SliderMetrics.SliderHeight - 2 ), false, m_pillTracked, this.Focused );
				}
			}
			catch (Exception)
			{
			}
		}

		private int CalcPixelPos( double val )
		{
			double range = m_outerMaxLimit - m_outerMinLimit;
			if( Math.Abs( range - 0.0 ) < 0.00001 )
			{
				return 0;
			}
			double visRange = this.Width - SliderMetrics.SliderGripperWidth -
				(m_bShowButtons ? ( SliderMetrics.SliderButtonWidth * 2 ) - 1 : 0 );
			return (int)((( val - m_outerMinLimit ) / range) * visRange);
		}

		private double CalcValue( int pixel )
		{
			double visRange = this.Width - SliderMetrics.SliderGripperWidth - 
				(m_bShowButtons ? ( SliderMetrics.SliderButtonWidth * 2 ) - 1 : 0 );
			return m_outerMinLimit + ( pixel / visRange ) * ( m_outerMaxLimit - m_outerMinLimit );
		}

		private bool PointIsOnPill( int x, int y )
		{
			Point p = new Point( x - m_pillPos, y );
			if( ( p.X > 0 && p.X < SliderMetrics.SliderGripperWidth - 0 + m_ExtraButtonWidthRight ) &&
				( p.Y > 0 && p.Y < SliderMetrics.SliderHeight ) )
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// OnMouseMove
		/// </summary>
	    protected override void OnMouseMove( System.Windows.Forms.MouseEventArgs e)
		{
			base.OnMouseMove( e );
			if( m_bEditMode )
			{
				// No need to handle this in edit mode.
				return;
			}
			if( m_pillPressed )
			{
				double visRange = this.Width - SliderMetrics.SliderGripperWidth -
					( m_bShowButtons ? ( SliderMetrics.SliderButtonWidth * 2 ) - 1 : 0 );
				if( e.X - m_pillPressOffset != m_pillPos )
				{
					double pos = e.X - m_pillPressOffset;
					this.Value = m_outerMinLimit + (( m_outerMaxLimit - m_outerMinLimit ) * ( pos / visRange ) );
					return;
				}
			}
			
			if( PointIsOnPill( e.X, e.Y ) )
			{
				if( m_pillTracked == false )
				{
					m_pillTracked = true;
					this.Invalidate();
				}
			}
			else
			{
				m_pillTracked = false;
				this.Invalidate();
			}
		}

	    /// <summary>
		/// OnMouseLeave. If the mouse pointer moves outside the control, the traking of the pill must be
		/// turned off.
		/// </summary>
		/// <param name="e"></param>
	    protected override void OnMouseLeave( System.EventArgs e)
		{
			base.OnMouseLeave( e );
			if( m_pillTracked == true )
			{
				m_pillTracked = false;
				this.Invalidate();
			}
		}

		/// <summary>
		/// OnMouseDown
		/// </summary>
	    protected override void OnMouseDown( System.Windows.Forms.MouseEventArgs e)
		{
			if( m_bEditMode )
			{
				// No need to handle this in edit mode.
				return;
			}
			this.Focus();
			base.OnMouseDown( e );
            if (e.Button == MouseButtons.Left)
			{
				OnBeginDrag();
				if( PointIsOnPill( e.X, e.Y ) )
				{
					m_pillPressed = true;
					m_pillPressOffset = e.X - m_pillPos;
					this.Invalidate();
				}
				else
				{
					if(  e.X > m_pillPos + ( SliderMetrics.SliderGripperWidth / 2 ) )
					{
						m_bForward = true;
					}
					else
					{
						m_bForward = false;
					}
					double val = CalcValue( e.X - SliderMetrics.SliderGripperWidth / 2 );
					double delta = m_bFineTune ? m_fineTuneDelta * 10 : m_largeDelta;
					if( Math.Abs( val - Value ) <= delta )
					{
						Value = val;
					}
					else
					{
						this.Value += ( m_bForward ? delta : -delta );
						m_Timer.Interval = 400;
						m_Timer.Start();
					}
				}
			}
		}

		internal void DisplayEditBox( string s )
		{
			if( m_bAllowEdit == false )
			{
				return;
			}
			if( m_TextBox == null )
			{
				m_bEditMode = true;
				SliderTextBox tb = new SliderTextBox();
				m_TextBox = tb;
				tb.TabIndex = 0;
				tb.Text = m_quantity.ActiveMeasuringUnit.ConvertFromSIToDisplayString( m_value, 2 );
				if( tb.Text.Length > 5 )
				{
					tb.Text = m_quantity.ActiveMeasuringUnit.ConvertFromSIToDisplayString( m_value, 1 );
				}
				if( tb.Text.Length > 5 )
				{
					tb.Text = m_quantity.ActiveMeasuringUnit.ConvertFromSIToDisplayString( m_value, 0 );
				}
				tb.BorderStyle = BorderStyle.None;
				tb.Left = CalcPixelPos( m_value ) + 3;
				tb.Width = SliderMetrics.SliderGripperWidth - 4;
				tb.Top = ( SliderMetrics.SliderHeight - tb.Height ) / 2;
				tb.LostFocus += new System.EventHandler( this.tb_LostFocus );
				tb.Name = this.Name;

				this.Controls.Add( tb );
				m_bAutoFocus = false;	// To prevent focus bounce i.e infinite double Focus-call
				tb.Focus();
				if( s != "" )
				{
					tb.Text = s;
					tb.SelectionStart = 1;
				}
			}
			else
			{
				m_bAutoFocus = false;
				m_TextBox.Focus();
			}
		}

		private void tb_LostFocus( object sender, System.EventArgs e )
		{
			SliderTextBox tb = (SliderTextBox)sender;
			if( tb.m_bCancelled == false )
			{
				// No entry of a wrong number if ESC is pressed
				try
				{
					string  decSeparator = NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
					tb.Text = tb.Text.Replace( ".", decSeparator );
					tb.Text = tb.Text.Replace( ",", decSeparator );
					this.Value = m_quantity.ActiveMeasuringUnit.ConvertToSI( Convert.ToDouble( tb.Text ) );
				}
				catch
				{
					tb.Select( 0, tb.Text.Length );
					tb.m_errorProvider.SetError( tb, "" );	// Close any open error dialog
					tb.m_errorProvider.SetError( tb, "Invalid entry (use escape to leave original value)" );
					Application.Idle += new System.EventHandler( this.Application_Idle_SetFocus );
					return;
				}
				Invalidate();
			}
			m_bEditMode = false;
			this.Controls.Remove( tb );
			tb.Dispose();
			m_TextBox = null;
			if( m_bAutoFocus == true )
			{
				this.Focus();
			}
			else
			{
				m_bAutoFocus = true;
			}
		}

		void Application_Idle_SetFocus(object sender, System.EventArgs e)
		{
			Application.Idle -= new System.EventHandler( this.Application_Idle_SetFocus );
			this.Focus();
			foreach( Control c in this.Controls)
			{
				if( c is SliderTextBox )
				{
					((SliderTextBox)c).m_bCancelled = true;
				}
			}
		}

		/// <summary>
		/// OnMouseUp
		/// </summary>
	    protected override void OnMouseUp( System.Windows.Forms.MouseEventArgs e)
		{
			if( m_bEditMode )
			{
				// No need to handle this in edit mode.
				return;
			}
			base.OnMouseUp( e );
			m_Timer.Stop();
			if( m_pillPressed )
			{
				m_pillPressed = false;
				this.Invalidate();
				if (m_bRubberBandMode)
				{
					this.Value = 0;
				}
			}
            if (e.Button == MouseButtons.Left)
			{
				OnEndDrag();
			}
		}

		/// <summary>
		/// OnKeyDown. Space, F2 or Enter opens the edit box.
		/// </summary>
	    protected override void OnKeyDown( KeyEventArgs e)
		{
			base.OnKeyDown( e );
			if( e.KeyCode == Keys.Space ||
				e.KeyCode == Keys.F2 ||
				e.KeyCode == Keys.Return ||
				e.KeyCode == Keys.Enter )
			{
				DisplayEditBox( "" );
			}
		}

		/// <summary>
		/// OnKeyPress. Typing a valid character opens the edit box starting with that character.
		/// </summary>
	    protected override void OnKeyPress(KeyPressEventArgs e)
		{
			base.OnKeyPress( e );
			char ch = e.KeyChar;
			if( ValidChars.activateChars.IndexOf(ch) == -1 )
			{
				// No need to handle this
				return;
			}
			DisplayEditBox( ch.ToString() );
		}

		/// <summary>
		/// OnLostFocus
		/// </summary>
	    protected override void OnLostFocus(EventArgs e)
		{
			m_Timer.Stop();
			base.OnLostFocus( e );
			Invalidate();
		}

		/// <summary>
		/// OnGotFocus
		/// </summary>
	    protected override void OnGotFocus(EventArgs e)
		{
			if( m_bEditMode )
			{
				DisplayEditBox( "" );
			}
			base.OnGotFocus( e );
			Invalidate();
		}

	    /// <summary>
		/// PreProcessMessage. Handles the left and right arrow keys.
		/// </summary>
	    public override bool PreProcessMessage(ref System.Windows.Forms.Message msg)
		{
			if( msg.Msg == Win32.WM_KEYDOWN )
			{
				if( msg.WParam.ToInt32() == (int) Keys.Left )
				{
					if( ( msg.LParam.ToInt32() & 0x40000000 ) == 0 )
					{
						OnBeginDrag();
					}
					double val = (int)(Control.ModifierKeys & Keys.Shift) == (int)Keys.Shift ?
						m_largeDelta : m_smallDelta;
					if (m_bFineTune)
					{
						val = (int)(Control.ModifierKeys & Keys.Shift) == (int)Keys.Shift ?
							m_fineTuneDelta * 10 : m_fineTuneDelta;
					}
					Value -= val;
					return true;
				}
				else if( msg.WParam.ToInt32() == (int) Keys.Right )
				{
					if( ( msg.LParam.ToInt32() & 0x40000000 ) == 0 )
					{
						OnBeginDrag();
					}
					double val = (int)(Control.ModifierKeys & Keys.Shift) == (int)Keys.Shift ?
						m_largeDelta : m_smallDelta;
					if (m_bFineTune)
					{
						val = (int)(Control.ModifierKeys & Keys.Shift) == (int)Keys.Shift ?
							m_fineTuneDelta * 10 : m_fineTuneDelta;
					}
					Value += val;
					return true;
				}
			}
			else if( msg.Msg == Win32.WM_KEYUP)
			{
				if( msg.WParam.ToInt32() == (int) Keys.Left || msg.WParam.ToInt32() == (int) Keys.Right )
				{
					OnEndDrag();
				}
			}
			return base.PreProcessMessage(ref msg);
		}
	}

	/// <summary>
	/// UxTheme draws slider parts with the visual styles theme when available.
	/// </summary>
	public class UxTheme
	{
		/// <summary>
		/// static UxTheme. Opens the theme data used by the slider.
		/// </summary>
        static UxTheme()
        {
			System.Version required = new System.Version(5, 1);
			if( System.Environment.OSVersion.Version < required )
			{
				m_useThemes = false;
				return;
			}
			if( Win32.IsAppThemed() != 0 )
			{
				m_hThemeButton = Win32.OpenThemeData( System.IntPtr.Zero, "BUTTON" );
			}
			if( m_hThemeButton.ToInt32() != 0 )
			{
				m_useThemes = true;
			}
			if( m_useThemes == true )
			{
				m_hThemeEdit = Win32.OpenThemeData( System.IntPtr.Zero, "EDIT" );
				m_hThemeScrollBar = Win32.OpenThemeData( System.IntPtr.Zero, "SCROLLBAR" );
			}
        }

		private static System.IntPtr m_hThemeButton;
		private static System.IntPtr m_hThemeEdit;
		private static System.IntPtr m_hThemeScrollBar;

		private static bool m_useThemes;

		/// <summary>
		/// UseThemes
		/// </summary>
		public static bool UseThemes
		{
			get
			{
				return m_useThemes;
			}
		}

		/// <summary>
		/// DrawScrollBarThumbButton. Draw the Slider Pill.
		/// </summary>
		public static void DrawScrollBarThumbButton( Graphics g, Rectangle rect, bool showGripper, bool bHot, bool bPressed )
		{
			if( UxTheme.UseThemes )
			{
				System.IntPtr hdc = g.GetHdc();
				Win32.RECT r = new Win32.RECT( rect );
				int state = bHot ? Win32.SCRBS_HOT : Win32.SCRBS_NORMAL;
				if( bPressed )
				{
					state = Win32.SCRBS_PRESSED;
				}
				Win32.DrawThemeBackground( m_hThemeScrollBar, hdc, 2, state, ref r, ref r );
				if( showGripper )
				{
					Win32.DrawThemeBackground( m_hThemeScrollBar, hdc, 8, state, ref r, ref r );
				}
				g.ReleaseHdc( hdc );
			}
			else
			{
				ControlPaint.DrawButton( g, rect, ButtonState.Normal );
			}
		}

	}
}
