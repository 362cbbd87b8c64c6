/*
 * Polls every half second through a Windows Forms timer for an open form whose caption equals the
 * base's pop-up caption and whose owner matches, then clicks its accept button and logs the press.
 */
using System;
using System.Windows.Forms;

using WebEcs;

namespace AutoDialog
{
    /* Answers Internet Explorer's file download pop-up by pressing its accept (Save) button */
    public class AutoIePopUp
    {
        private WebEcsBase webEcsBase;
        private Form formOwner;
        private Timer timerPopUp = new Timer();

        public AutoIePopUp(WebEcsBase webEcsBaseAgent, Form formPopUpOwner, string sProcessName, string sHostProcessName)
        {
            webEcsBase = webEcsBaseAgent;
            formOwner = formPopUpOwner;
            // This writes through the existing capture writer, so WriteCaptureFile must already
            // have been called with 1.
            webEcsBase.WriteCaptureFile("AutoIePopUp watching " + sProcessName + " and " + sHostProcessName, 0);
            timerPopUp.Interval = 500;
            timerPopUp.Tick += new EventHandler(timerPopUp_Tick);
            timerPopUp.Start();
        }

        private void timerPopUp_Tick(object sender, EventArgs e)
        {
            foreach (Form formPopUp in Application.OpenForms)
            {
                // A null owner matches forms with any owner. Only the first match per tick is
                // pressed, and the timer keeps running to catch later pop-ups.
                if (formPopUp.Text.Equals(webEcsBase.sIePopUpCaption) && formPopUp.AcceptButton != null &&
                    (formOwner == null || formPopUp.Owner == formOwner))
                {
                    webEcsBase.WriteCaptureFile("AutoIePopUp pressed " + formPopUp.Text, 0);
                    formPopUp.AcceptButton.PerformClick();
                    return;
                }
            }
        }
    }
}
