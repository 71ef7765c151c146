/*
 * A welcome step for the configuration wizard: it lists three prerequisites, each with a help icon
 * that opens a bordered panel of detail text under it. Opening one panel closes any other, and
 * SetHelpPlacements then restacks the labels, panels and icons vertically, so the items below move
 * down to make room. Hovering a prerequisite label shows its tooltip, and leaving it hides that
 * tooltip again. Pressing Proceed raises ProceedClicked so the host can move to the next step.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace Sellano.vAnalytics.Config
{
    public partial class StepWelcome : UserControl, IInitialize
    {

        /// <summary>
        /// The label whose tooltip was shown last, so it can be hidden before another is shown or
        /// when the mouse leaves.
        /// </summary>
        private IWin32Window _currentControl;

        public StepWelcome()
        {
            InitializeComponent();

            lblItem1.MouseHover += new EventHandler(lblItem1_MouseHover);
            lblItem2.MouseHover += new EventHandler(lblItem2_MouseHover);
            lblItem3.MouseHover += new EventHandler(lblItem3_MouseHover);

            lblItem1.MouseLeave += new EventHandler(lblItem1_MouseLeave);
            lblItem2.MouseLeave += new EventHandler(lblItem2_MouseLeave);
            lblItem3.MouseLeave += new EventHandler(lblItem3_MouseLeave);
            // This must run after InitializeComponent because it reads label bounds; all panels
            // start hidden, so the labels are stacked with 10-pixel gaps.
            SetHelpPlacements();
        }

        #region tool tip code

        void lblItem3_MouseLeave(object sender, EventArgs e)
        {
            // Hides whichever label's tooltip was shown last, which is not necessarily the label
            // being left.
            if (_currentControl != null)
                toolTip1.Hide(_currentControl);
        }

        void lblItem2_MouseLeave(object sender, EventArgs e)
        {
            if (_currentControl != null)
                toolTip1.Hide(_currentControl);
        }

        void lblItem1_MouseLeave(object sender, EventArgs e)
        {
            if (_currentControl != null)
                toolTip1.Hide(_currentControl);
        }

        void lblItem3_MouseHover(object sender, EventArgs e)
        {
            if (_currentControl != null)
                toolTip1.Hide(_currentControl);

            string text = toolTip1.GetToolTip(lblItem3);
            // Hides any tooltip still open, then shows this one at offset (20, 20) for 10000 ms,
            // which overrides the 5000 ms AutoPopDelay set in the designer.
            toolTip1.Show(text, lblItem3, new Point(20, 20), 10000);

            _currentControl = lblItem3;
        }
        void lblItem2_MouseHover(object sender, EventArgs e)
        {
            if (_currentControl != null)
                toolTip1.Hide(_currentControl);

            string text = toolTip1.GetToolTip(lblItem2);
            toolTip1.Show(text, lblItem2, new Point(20, 20), 10000);

            _currentControl = lblItem2;
        }
        void lblItem1_MouseHover(object sender, EventArgs e)
        {
            if (_currentControl != null)
                toolTip1.Hide(_currentControl);

            string text = toolTip1.GetToolTip(lblItem1);
            toolTip1.Show(text, lblItem1, new Point(20, 20), 10000);

            _currentControl = lblItem1;
        }

        #endregion

        #region IInitialize Members

        public void Initialize(IManageConfigurations configManager)
        {
        }

        #endregion

        public event EventHandler ProceedClicked;

        private void cmdProceed_Click(object sender, EventArgs e)
        {
            ProceedClicked(sender, e);
        }

        #region Show Hide Help Texts
        /// <summary>
        /// Layout depends on each panel's Visible flag, so this must be called again after any
        /// visibility change.
        /// </summary>
        private void SetHelpPlacements()
        {
            
            // Each help icon sits 2 pixels right of its label; with designer sizes, lblItem1 spans
            // Left 76 and Width 333, giving Right 409 and an icon Left of 411.
            imgItem1HelpIcon.Left = lblItem1.Right + 2;
            imgItem2HelpIcon.Left = lblItem2.Right + 2;
            imgItem3HelpIcon.Left = lblItem3.Right + 2;

            if (pnlHelpText1.Visible)
            {
                // With designer sizes, lblItem1 Bottom is 192, so the panel Top is 202 and its
                // Bottom is 249, which puts lblItem2 at 259; with the panel hidden, lblItem2 goes
                // to 202.
                pnlHelpText1.Top = lblItem1.Bottom + 10;
                lblItem2.Top = pnlHelpText1.Bottom + 10;
            }
            else
            {
                lblItem2.Top = lblItem1.Bottom + 10;
            }

            if (pnlHelpText2.Visible)
            {
                pnlHelpText2.Top = lblItem2.Bottom + 10;
                lblItem3.Top = pnlHelpText2.Bottom + 10;
            }
            else
            {
                lblItem3.Top = lblItem2.Bottom + 10;
            }
                // Panel 3 has nothing below it, so it is placed whether it is visible or not.
                pnlHelpText3.Top = lblItem3.Bottom + 10;
           
            // Icons are re-aligned last because the label tops above may have just moved.
            imgItem1HelpIcon.Top = lblItem1.Top + 5;
            imgItem2HelpIcon.Top = lblItem2.Top + 5;
            imgItem3HelpIcon.Top = lblItem3.Top + 5;
        }

        /// <summary>
        /// Keeps at most one help panel open; passing null closes all of them, which is how every
        /// close icon works.
        /// </summary>
        private void HideAndShowHelpTexts(Panel pnl)
        {
            pnlHelpText1.Visible = false;
            pnlHelpText2.Visible = false;
            pnlHelpText3.Visible = false;
            if (pnl != null)
            {
                pnl.Visible = true;
            }

             SetHelpPlacements();
            
        }

        private void imgItem1HelpIcon_Click(object sender, EventArgs e)
        {
            HideAndShowHelpTexts(pnlHelpText1);
        }

        private void imgItem2HelpIcon_Click(object sender, EventArgs e)
        {
            HideAndShowHelpTexts(pnlHelpText2);
        }

        private void imgItem3HelpIcon_Click(object sender, EventArgs e)
        {
            HideAndShowHelpTexts(pnlHelpText3);
        }

        private void imgItem1CloseIcon_Click(object sender, EventArgs e)
        {
            HideAndShowHelpTexts(null);
        }

        private void imgItem2CloseIcon_Click(object sender, EventArgs e)
        {
            HideAndShowHelpTexts(null);
        }

        private void imgItem3CloseIcon_Click(object sender, EventArgs e)
        {
            HideAndShowHelpTexts(null);
        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
             System.Diagnostics.Process.Start("https://apps.collector-portal.example/");
        }
        private void lnkDepGuide1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
             System.Diagnostics.Process.Start("http://www.collector-portal.example/support-getting-started");
        }

        private void lnkDepGuide2_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
             System.Diagnostics.Process.Start("http://www.collector-portal.example/support-getting-started");
        }
        #endregion

    }
}
