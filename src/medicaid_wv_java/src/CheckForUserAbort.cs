/*
 * Polls once a second for an abort flag file. On finding it, stops polling, deletes the file and
 * logs the abort to both logs, then either closes the given form or ends the whole process.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace WebEcs
{
    public class CheckForUserAbort
    {
        private const string ABORT_FILE = @"c:\norrimex\ecs\WebEcsAbort.txt";

        private WebEcsBase webEcsBase;
        private Form formAbort;
        private Timer timerAbort = new Timer();

        public CheckForUserAbort(WebEcsBase webEcsBaseAgent, Form formToClose)
        {
            webEcsBase = webEcsBaseAgent;
            formAbort = formToClose;
            timerAbort.Interval = 1000;
            timerAbort.Tick += new EventHandler(timerAbort_Tick);
            timerAbort.Start();
        }

        private void timerAbort_Tick(object sender, EventArgs e)
        {
            if (File.Exists(ABORT_FILE))
            {
                // Stopping first keeps later ticks from running the abort again while the form
                // closes.
                timerAbort.Stop();
                File.Delete(ABORT_FILE);
                webEcsBase.WriteActivityFile("User abort");
                webEcsBase.WriteCaptureFile("User abort", 0);
                // With no form, QuitWebAgent finishes the capture file and exits the process.
                if (formAbort != null) formAbort.Close();
                else webEcsBase.QuitWebAgent(Application.ProductName);
            }
        }
    }
}
