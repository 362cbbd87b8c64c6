/*
 * Holds the agent's shared settings and its file and registry helpers. LoadStartupScript fills the
 * public fields and lists from an XML script. WriteCaptureFile keeps one XML writer open across
 * calls: a call with 1 must create it before any other use, and QuitWebAgent closes it. The
 * registry methods write under the current user's Internet Explorer settings.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using Microsoft.Win32;

namespace WebEcs
{
    public class WebEcsBase
    {
        private const string STARTUP_SCRIPT_FILE = @"c:\norrimex\ecs\WebEcsStartup.ccs";
        private const string ACTIVITY_FILE = @"c:\norrimex\ecs\WebEcsActivity.txt";
        private const string CAPTURE_FILE = @"c:\norrimex\ecs\WebEcsCapture.xml";

        // XML Strings
        private const string TRANSMIT_MODE = @"TransmitMode";
        private const string USERNAME = @"UserName";
        private const string PASSWORD = @"Password";
        private const string NEW_PASSWORD = @"NewPassword";
        private const string FILE_TYPE = @"FileType";
        private const string FILE_DATE = @"FileDate";

        // Registry Keys
        private const string IE_MAIN_KEY = @"Software\Microsoft\Internet Explorer\Main";
        private const string IE_NEW_WINDOWS_KEY = @"Software\Microsoft\Internet Explorer\New Windows";
        private const string ZONE_MAP_DOMAINS_KEY = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap\Domains\";
        private const int TRUSTED_SITES_ZONE = 2;

        /// <summary>
        /// Gets one entry per FileType element, in document order, and repeated loads keep adding
        /// to it.
        /// </summary>
        public ArrayList alFileTypes = new ArrayList();
        public ArrayList alFileDates = new ArrayList();
        public String sTransmitMode = "";
        public String sUserName = "";
        public String sPassword = "";
        public String sNewPassword = "";
        public String sOsVersion = "";
        /// <summary>
        /// AutoIePopUp compares open form captions to this value for exact equality.
        /// </summary>
        public String sIePopUpCaption = "File Download";
        /// <summary>
        /// Stays null until WriteCaptureFile is called with 1, and every other caller writes
        /// through it.
        /// </summary>
        public XmlTextWriter XmlCaptureWriter;

        public void LoadStartupScript()
        {
            if (File.Exists(STARTUP_SCRIPT_FILE))
            {
                XmlTextReader xtrStartupReader = new XmlTextReader(STARTUP_SCRIPT_FILE);
                xtrStartupReader.XmlResolver = null;
                // This first Read consumes the document's first node, which the loop never
                // examines. Every later start element is passed on.
                xtrStartupReader.Read();
                while (xtrStartupReader.Read())
                {
                    if (xtrStartupReader.IsStartElement())
                    {
                        ProcessStartupElement(xtrStartupReader);
                    }
                }
                xtrStartupReader.Close();
            }
        }

        /// <summary>
        /// Each check is independent: Read steps onto the element's content and ReadString returns
        /// its text, so &lt;UserName&gt;abc&lt;/UserName&gt; sets sUserName to "abc". A repeated
        /// scalar element overwrites the earlier value.
        /// </summary>
        public void ProcessStartupElement(XmlTextReader xtrReader)
        {
            if (xtrReader.Name == TRANSMIT_MODE) { xtrReader.Read(); sTransmitMode = xtrReader.ReadString(); }
            if (xtrReader.Name == USERNAME) { xtrReader.Read(); sUserName = xtrReader.ReadString(); }
            if (xtrReader.Name == PASSWORD) { xtrReader.Read(); sPassword = xtrReader.ReadString(); }
            if (xtrReader.Name == NEW_PASSWORD) { xtrReader.Read(); sNewPassword = xtrReader.ReadString(); }
            if (xtrReader.Name == FILE_TYPE) { xtrReader.Read(); alFileTypes.Add(xtrReader.ReadString()); }
            if (xtrReader.Name == FILE_DATE) { xtrReader.Read(); alFileDates.Add(xtrReader.ReadString()); }
        }

        public void WriteActivityFile(String sActivity)
        {
            // AppendAllText creates the file if it is missing. Each line starts with the local
            // time in the current culture's format.
            File.AppendAllText(ACTIVITY_FILE, DateTime.Now.ToString() + " " + sActivity + Environment.NewLine);
        }

        public void WriteCaptureFile(String sCapture, int iNewFile)
        {
            // A value of 1 overwrites the capture file and opens its root element. Any other value
            // appends to the current writer.
            if (iNewFile == 1)
            {
                XmlCaptureWriter = new XmlTextWriter(CAPTURE_FILE, System.Text.Encoding.UTF8);
                XmlCaptureWriter.Formatting = Formatting.Indented;
                XmlCaptureWriter.WriteStartDocument();
                XmlCaptureWriter.WriteStartElement("WebEcsCapture");
            }
            XmlCaptureWriter.WriteElementString("Capture", DateTime.Now.ToString() + " " + sCapture);
            // Flushing each entry keeps the file current on disk, even though the root element
            // stays open until QuitWebAgent.
            XmlCaptureWriter.Flush();
        }

        public void InitializeOsSpecifics()
        {
            sOsVersion = Environment.OSVersion.ToString();
            WriteCaptureFile("Operating System: " + sOsVersion + ", download pop-up: " + sIePopUpCaption, 0);
        }

        public void SetDownloadDirectoryInRegistry(String sDownloadDirectory)
        {
            Registry.CurrentUser.CreateSubKey(IE_MAIN_KEY).SetValue("Default Download Directory", sDownloadDirectory);
        }

        public void SetWebsiteAsTrustedSiteInRegistry(String sHost, String sDomain)
        {
            // For example, host "www" and domain "example.com" create the key
            // Domains\example.com\www with value "*" set to 2, which places that host in the
            // Trusted Sites zone for any protocol.
            Registry.CurrentUser.CreateSubKey(ZONE_MAP_DOMAINS_KEY + sDomain + @"\" + sHost).SetValue("*", TRUSTED_SITES_ZONE, RegistryValueKind.DWord);
        }

        public void DisableIePopupBlocker()
        {
            Registry.CurrentUser.CreateSubKey(IE_NEW_WINDOWS_KEY).SetValue("PopupMgr", "no");
        }

        public void QuitWebAgent(String sWebAgentName)
        {
            WriteActivityFile(sWebAgentName + " Web ECS Stopped");
            WriteCaptureFile(sWebAgentName + " Web ECS Stopped", 0);
            // WriteEndDocument closes the still-open root element, so the capture file is
            // well-formed XML before the process exits.
            XmlCaptureWriter.WriteEndDocument();
            XmlCaptureWriter.Close();
            Environment.Exit(0);
        }
    }
}
