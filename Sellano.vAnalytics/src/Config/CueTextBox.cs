using System;
using System.Drawing;
using System.Windows.Forms;

namespace Sellano.vAnalytics.Config
{
    /// <summary>
    /// A text box that shows a grey hint (the cue) while it is empty and has no focus, e.g.
    /// "leave blank if default".
    /// </summary>
    public class CueTextBox : TextBox
    {
        private const int WM_PAINT = 0x000F;

        private string _cue;

        public string Cue
        {
            get { return _cue; }
            set
            {
                _cue = value;
                Invalidate();
            }
        }

        /// <summary>
        /// The native control paints the text, so the hint is drawn over it after each paint.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            if (m.Msg == WM_PAINT && !string.IsNullOrEmpty(_cue) && TextLength == 0 && !Focused)
            {
                using (Graphics graphics = CreateGraphics())
                {
                    TextRenderer.DrawText(graphics, _cue, Font, ClientRectangle, SystemColors.GrayText,
                        TextFormatFlags.Left | TextFormatFlags.VerticalCenter);
                }
            }
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            Invalidate();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            Invalidate();
        }
    }
}

namespace Sellano.vAnalytics.Config.DeviceSettings
{
    /// <summary>
    /// The name under which FrontEndConnectivitySettings.Designer creates the same text box.
    /// </summary>
    public class CueTextBox : Config.CueTextBox
    {
    }
}
