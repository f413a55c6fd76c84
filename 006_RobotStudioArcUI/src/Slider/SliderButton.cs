/*
 * Steps the parent SliderEx's Value up or down while this button is held. A press inside the
 * button steps once at once, then starts a timer whose first tick comes after 300 ms and later
 * ticks every 40 ms, each adding the same step. Release stops the timer and tells the slider the
 * drag ended. Step size depends on Shift and the slider's fine-tune mode. Typing a digit or minus
 * opens the slider's edit box. Parent must be a SliderEx, or the casts throw.
 */
using System;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI.Slider
{
    internal class SliderButton : Button
    {
        /// <summary>
        /// Direction of the step: true adds delta to Value, false subtracts it.
        /// </summary>
        internal bool m_bForward;

        private Timer m_Timer;

        private bool m_isDragging;

        public SliderButton()
        {

            // Keeps focus off the button; a press focuses the parent slider instead.
            this.SetStyle(ControlStyles.Selectable, false);

            m_Timer = new Timer();
            m_Timer.Tick += new EventHandler(TimerEventProcessor);
        }

        private void TimerEventProcessor(Object myObject, EventArgs myEventArgs)
        {
            SliderEx slider1Ex = (SliderEx)Parent;
            // Stops repeating once text editing starts, so typed input is not overwritten.
            if (slider1Ex.m_bEditMode)
            {
                m_Timer.Stop();
                return;
            }

            double delta = (ModifierKeys & Keys.Shift) == Keys.Shift ? slider1Ex.m_largeDelta : slider1Ex.m_smallDelta;

            if (slider1Ex.m_bFineTune)
            {
                // Example: with m_fineTuneDelta 0.1, fine tune on and Shift held, each step is
                // 1.0.
                delta = (ModifierKeys & Keys.Shift) == Keys.Shift ? slider1Ex.m_fineTuneDelta * 10 : slider1Ex.m_fineTuneDelta;
            }

            slider1Ex.Value += Convert.ToBoolean(m_bForward) ? delta : -delta;

            // The first tick used 300 ms; from here on ticks come every 40 ms.
            m_Timer.Interval = 40;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Space)
            {
                MoveSlider();
            }
            base.OnKeyDown(e);
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            Char charactor = e.KeyChar;
            // Only activateChars open the box, and the typed character becomes its starting text.
            if (ValidChars.activateChars.IndexOf(charactor) != -1)
            {
                ((SliderEx)Parent).DisplayEditBox(charactor.ToString());
            }
            base.OnKeyPress(e);
        }

        private void MoveSlider()
        {
            SliderEx slider1Ex = (SliderEx)Parent;
            if (slider1Ex.m_bEditMode)
            {
                return;
            }

            double delta = (ModifierKeys & Keys.Shift) == Keys.Shift ? slider1Ex.m_largeDelta : slider1Ex.m_smallDelta;

            if (slider1Ex.m_bFineTune)
            {
                delta = (ModifierKeys & Keys.Shift) == Keys.Shift ? slider1Ex.m_fineTuneDelta * 10 : slider1Ex.m_fineTuneDelta;
            }

            slider1Ex.Value += Convert.ToBoolean(m_bForward) ? delta : -delta;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // A press outside the client area only gets the base handling and starts no stepping.
            if (ClientRectangle.Contains(e.X, e.Y))
            {
                m_isDragging = true;
                ((SliderEx)Parent).OnBeginDrag();

                Parent.Focus();

                base.OnMouseDown(e);
                // Steps once before the timer starts, so a short click still moves the slider.
                MoveSlider();

                m_Timer.Interval = 300;

                m_Timer.Start();
            }
            else
                base.OnMouseDown(e);
        }


        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // Ends only a drag that this button began in OnMouseDown.
            if (m_isDragging)
            {
                m_Timer.Stop();
                ((SliderEx)Parent).OnEndDrag();
                m_isDragging = false;
            }
        }
    }
}
