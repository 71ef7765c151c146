/*
 * Builds the dialog in code rather than through a designer: a bold header label, a borderless
 * read-only multiline text box for the message, and a flat OK button. Text comes in through the
 * two-argument constructor, through MessageHeaderLabelText, or through the Exception setter, which
 * replaces the message text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Sellano.vAnalytics.Config
{
    /// <summary>
    /// Modal error dialog of the wizard: a header line over the message, or over the message of
    /// an exception.
    /// </summary>
    public class ErrorMessageBox : Form
    {
        private readonly Label lblHeader;
        private readonly TextBox txtMessage;
        private readonly Button cmdOk;

        public ErrorMessageBox()
        {
            lblHeader = new Label
            {
                Font = new Font("Calibri", 12F, FontStyle.Bold),
                Location = new Point(15, 15),
                Size = new Size(420, 40)
            };
            // TabStop off and ReadOnly on keep focus and editing away from the message. The
            // vertical scroll bar lets long text, such as a chain of inner exceptions, fit the
            // fixed 420 by 110 area.
            txtMessage = new TextBox
            {
                BackColor = Color.White,
                BorderStyle = BorderStyle.None,
                Font = new Font("Calibri", 11F),
                Location = new Point(15, 60),
                Multiline = true,
                ReadOnly = true,
                ScrollBars = ScrollBars.Vertical,
                Size = new Size(420, 110),
                TabStop = false
            };
            cmdOk = new Button
            {
                BackColor = Color.FromArgb(78, 179, 209),
                DialogResult = DialogResult.OK,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("Calibri", 10F),
                ForeColor = Color.White,
                Location = new Point(313, 180),
                Size = new Size(122, 28),
                Text = "OK",
                UseVisualStyleBackColor = false
            };
            cmdOk.FlatAppearance.BorderSize = 0;

            // Enter presses cmdOk, whose DialogResult of OK closes a modal dialog and makes
            // ShowDialog return OK.
            AcceptButton = cmdOk;
            BackColor = Color.White;
            // A width of 450 leaves 15 pixels on each side of the 420-wide label and text box, and
            // the button's right edge at 313 + 122 = 435 lines up with them.
            ClientSize = new Size(450, 220);
            Controls.AddRange(new Control[] { lblHeader, txtMessage, cmdOk });
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Error";
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so the controls exist before their texts
        /// are set.
        /// </summary>
        public ErrorMessageBox(string message, string header) : this()
        {
            MessageHeaderLabelText = header;
            txtMessage.Text = message;
        }

        public string MessageHeaderLabelText
        {
            get { return lblHeader.Text; }
            set { lblHeader.Text = value; }
        }

        /// <summary>
        /// Shows the exception's message, followed by those of its inner exceptions.
        /// </summary>
        public Exception Exception
        {
            set
            {
                // For example, an exception "A" wrapping "B" wrapping "C" shows three lines: A, B,
                // C. Setting null throws a NullReferenceException when Message is read.
                string text = value.Message;
                for (Exception inner = value.InnerException; inner != null; inner = inner.InnerException)
                {
                    text += Environment.NewLine + inner.Message;
                }
                txtMessage.Text = text;
            }
        }
    }
}
