/*
 * Hosts the shared browser control in a window and, once shown, runs one whole portal session: log
 * in, with a forced password change when asked, open file exchange, then either collect
 * remittances or upload every file and collect reports, download the listed files, sign out,
 * record the counts and close. Settings, counters and the file list live on the MedicaidWvMain
 * agent, and the page names come from its WebScript. Everything runs on the UI thread inside the
 * Shown handler, while the driver pumps messages as pages load.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;

namespace WebEcs
{
    /* The agent's window: shows the browser and runs the portal session once shown */
    public class WebViewer : Form
    {
        private MedicaidWvMain medicaidWvMain;
        private WebScript webScript;
        private WebDriverEx webDriver;

        public WebViewer(MedicaidWvMain medicaidWvMainAgent)
        {
            medicaidWvMain = medicaidWvMainAgent;
            // Shares the agent's script and driver, so the browser control docked below is the
            // same one the driver navigates.
            webScript = medicaidWvMain.webScript;
            webDriver = medicaidWvMain.webDriver;

            Text = "Medicaid WV Web ECS";
            Width = 800;
            Height = 600;
            webDriver.webMain.Dock = DockStyle.Fill;
            Controls.Add(webDriver.webMain);
            // The session runs from Shown rather than from the constructor, so the window and
            // browser exist and can pump messages while pages load.
            Shown += new EventHandler(WebViewer_Shown);
        }

        private void WebViewer_Shown(object sender, EventArgs e)
        {
            if (Login())
            {
                webDriver.ClickLink(webScript.sFileExchangeLink);
                // Transmit mode "4" only collects remittances; any other mode uploads first and
                // then collects reports. Either way the page's table fills the agent's
                // htViewerFileList, which DownloadFiles then walks.
                if (medicaidWvMain.sTransmitMode.Equals("4"))
                {
                    webDriver.ClickLink(webScript.sRemittancePageLink);
                    webDriver.GetRemitIdsAndButtonsFromMultiTable(medicaidWvMain.alFileDates, medicaidWvMain.alFileTypes, medicaidWvMain.htViewerFileList);
                }
                else
                {
                    UploadFiles();
                    webDriver.ClickLink(webScript.sDownloadPageLink);
                    webDriver.GetReportIdsAndButtonsFromMultiTable(medicaidWvMain.alFileDates, medicaidWvMain.alFileTypes, medicaidWvMain.htViewerFileList);
                }
                DownloadFiles();
                webDriver.ClickLink(webScript.sSignOutLink);
                medicaidWvMain.WriteActivityFile("Files uploaded: " + medicaidWvMain.iViewerFilesUploaded +
                                                 ", files downloaded: " + medicaidWvMain.iViewerFilesDownloaded);
            }
            // Closes whether or not login succeeded; Login has already written the reason for a
            // failure.
            Close();
        }

        private bool Login()
        {
            webDriver.NavigateToUrl(webScript.sLoginPageUrl);
            // Finding the username box doubles as proof that the login page loaded; the results of
            // the password and submit steps that follow are ignored.
            if (!webDriver.SetEditBox(webScript.sUsernameEditBox, medicaidWvMain.sUserName))
            {
                medicaidWvMain.WriteActivityFile("Login page not found: " + webScript.sLoginPageUrl);
                return false;
            }
            webDriver.SetEditBox(webScript.sPasswordEditBox, medicaidWvMain.sPassword);
            webDriver.ClickElement(webScript.sSubmitButton);

            // The three failure messages are checked in this order, and only the first one found
            // is reported.
            foreach (String sLoginMessage in new String[] { webScript.sLoginFailedMessage, webScript.sLoginInvalidMessage, webScript.sAccountLockedMessage })
            {
                if (webDriver.FindText(sLoginMessage))
                {
                    medicaidWvMain.WriteActivityFile("Login failed: " + sLoginMessage);
                    return false;
                }
            }
            // The agreement button is clicked unconditionally; if it is absent, ClickElement just
            // returns false.
            webDriver.ClickElement(webScript.sHipaaAgreementButton);

            if (webDriver.FindText(webScript.sChangePasswordMessage))
            {
                webDriver.SetEditBox(webScript.sPasswordCurrentEditBox, medicaidWvMain.sPassword);
                webDriver.SetEditBox(webScript.sPasswordNewEditBox, medicaidWvMain.sNewPassword);
                webDriver.SetEditBox(webScript.sPasswordConfirmEditBox, medicaidWvMain.sNewPassword);
                webDriver.ClickElement(webScript.sChangePasswordButton);
                if (!webDriver.FindText(webScript.sPasswordChangedSuccessMessage))
                {
                    medicaidWvMain.WriteActivityFile("Password change failed");
                    return false;
                }
                medicaidWvMain.WriteActivityFile("Password changed");
                webDriver.ClickElement(webScript.sPasswordChangedOkButton);
            }
            return true;
        }

        private void UploadFiles()
        {
            webDriver.ClickLink(webScript.sUploadPageLink);
            foreach (String sUploadFile in Directory.GetFiles(webScript.sUploadDirectory))
            {
                // GetFullPath turns each listed file into an absolute path for the file box. Each
                // upload is judged only by the success message on the resulting page, and a
                // failure is logged without stopping the loop.
                webDriver.SetEditBox(webScript.sUploadFileEditBox, Path.GetFullPath(sUploadFile));
                webDriver.ClickElement(webScript.sUploadFileButton);
                if (webDriver.FindText(webScript.sUploadSuccessMessage))
                {
                    medicaidWvMain.iViewerFilesUploaded++;
                }
                else
                {
                    medicaidWvMain.WriteActivityFile(webScript.sUploadFailureMessage + ": " + sUploadFile);
                }
            }
        }

        private void DownloadFiles()
        {
            // Hashtable order is unspecified, so files may download in a different order than the
            // page lists them; the key is the name used in messages and the value is the element
            // clicked.
            foreach (DictionaryEntry deViewerFile in medicaidWvMain.htViewerFileList)
            {
                medicaidWvMain.sViewerFileName = (String)deViewerFile.Key;
                medicaidWvMain.sViewerFileLink = (String)deViewerFile.Value;
                // Success means exactly one new file: with 12 files before the click, 13 within
                // the minute counts, while 12 after the timeout, or 14, is logged as a failed
                // download.
                int iFileCount = Directory.GetFiles(webScript.sDownloadDirectory).Length;
                webDriver.ClickElement(medicaidWvMain.sViewerFileLink);
                /* the browser saves the file once its download window is answered: wait up to a minute for it */
                DateTime dtDownloadTimeOut = DateTime.Now.AddMinutes(1);
                while (Directory.GetFiles(webScript.sDownloadDirectory).Length == iFileCount && DateTime.Now < dtDownloadTimeOut)
                {
                    Application.DoEvents();
                    // Polls every 50 ms while pumping messages so that the browser's download
                    // window can be answered.
                    System.Threading.Thread.Sleep(50);
                }
                if (Directory.GetFiles(webScript.sDownloadDirectory).Length == iFileCount + 1)
                {
                    medicaidWvMain.iViewerFilesDownloaded++;
                }
                else
                {
                    medicaidWvMain.WriteActivityFile("Download failed: " + medicaidWvMain.sViewerFileName);
                }
            }
        }
    }
}
