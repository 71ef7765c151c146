using System.Drawing;
using System.Windows.Forms;

namespace Sellano.vAnalytics.Config
{
    /// <summary>
    /// The header of the wizard: the names of the five steps on the blue bar, with a line under
    /// the steps done so far and the current step in bold.
    /// </summary>
    public class Progress : UserControl
    {
        private static readonly string[] StepNames = { "Welcome", "Server", "Validation", "Infrastructure", "Finish" };

        private int _step;

        public Progress()
        {
            DoubleBuffered = true;
            ForeColor = Color.White;
        }

        /// <summary>
        /// The current step, 0 (Welcome) to 4 (Finish).
        /// </summary>
        public int Step
        {
            get { return _step; }
            set
            {
                _step = value;
                Invalidate();
            }
        }

        public void DrawLine(int step)
        {
            Step = step;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            int width = ClientSize.Width / StepNames.Length;
            using (Font regular = new Font("Calibri", 10F))
            using (Font bold = new Font("Calibri", 10F, FontStyle.Bold))
            using (Pen line = new Pen(ForeColor, 3))
            {
                for (int i = 0; i < StepNames.Length; i++)
                {
                    Rectangle cell = new Rectangle(i * width, 0, width, ClientSize.Height - 6);
                    TextRenderer.DrawText(e.Graphics, StepNames[i], i == _step ? bold : regular, cell, ForeColor,
                        TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
                }
                e.Graphics.DrawLine(line, 0, ClientSize.Height - 4, (_step + 1) * width, ClientSize.Height - 4);
            }
        }
    }
}
