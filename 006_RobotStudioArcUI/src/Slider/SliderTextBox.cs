/*
 * Edit box for typing a slider value. Enter and Escape are caught before normal key handling and
 * both move focus to the slider's container; Escape also sets m_bCancelled. Up and Down move focus
 * to the next or previous control. Typed characters outside validateChars are dropped unless
 * Backspace was the key just pressed.
 */
using System;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI.Slider
{
    internal class SliderTextBox : TextBox
    {
        public bool m_bCancelled;

        public ErrorProvider m_errorProvider;

        private bool m_bPressedBackKey;

        public SliderTextBox()
        {
            m_bCancelled = false;
            m_bPressedBackKey = false;

            m_errorProvider = new ErrorProvider();
        }

        public override bool PreProcessMessage(ref Message msg)
        {
            // Enter key is pressed.
            if (msg.Msg == 0x0100 /*WM_KEYDOWN*/ )
            {
                // For WM_KEYDOWN, WParam holds the virtual key code, which matches the Keys
                // values.
                Keys keyData = (Keys)(Int32)msg.WParam;

                if (keyData == Keys.Enter || keyData == Keys.Return)
                {
                    ((SliderEx)(Parent)).m_bAutoFocus = true;
                    ((SliderEx)(Parent)).Parent.Focus();

                    // Returning true marks the key handled, so the text box does not process it
                    // further.
                    return true;
                }                
                else if (keyData == Keys.Escape)
                {
                    // Only this flag distinguishes Escape from the Enter path.
                    m_bCancelled = true;
                    ((SliderEx)(Parent)).m_bAutoFocus = true;
                    ((SliderEx)(Parent)).Parent.Focus();
                    return true;
                }              
            }
            return base.PreProcessMessage(ref msg);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Down || e.KeyCode == Keys.Up)
            {
                ((SliderEx)(Parent)).Parent.SelectNextControl(Parent, e.KeyCode == Keys.Down ? true : false, true, false, true);
            }
            base.OnKeyDown(e);

            //VK_BACK
            if (e.KeyCode == Keys.Back)
                m_bPressedBackKey = true;
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            // Selecting all text lets new typing replace the old value.
            Select(0, this.Text.Length);
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            Char charactor = e.KeyChar;
            // Backspace yields a character not in validateChars; the flag set in OnKeyDown lets it
            // through.
            if (ValidChars.validateChars.IndexOf(charactor) == -1 && !m_bPressedBackKey)
            {
                e.Handled = true;
            }
            // Cleared after each press, so the exemption covers only one character.
            m_bPressedBackKey = false;
            base.OnKeyPress(e);
        }
    }
}
