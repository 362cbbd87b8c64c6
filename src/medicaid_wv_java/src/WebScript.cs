/*
 * Holds the page settings the portal automation uses: local upload and download folders, portal
 * URLs, link texts, form element names and the messages tied to login, password change and upload.
 * Every setting has a built-in default in its field initializer. InitializeWebScript reads a fixed
 * XML script file when it exists. ProcessXmlElement replaces a field whenever an element's name
 * equals one of the tag constants, so the file only needs the settings it changes. Call
 * InitializeWebScript before reading the fields; when the file is missing, every default stays in
 * place.
 */
using System;
using System.IO;
using System.Xml;
using System.Windows.Forms;

namespace WebEcs
{
    /// <summary>
    /// A plain settings holder with no browser dependency; MedicaidWvMain builds and loads it
    /// before using its folder, host and domain values.
    /// </summary>
    public class WebScript
    {
        /// <summary>
        /// Fixed absolute path; the class reads no other script file.
        /// </summary>
        private const string MEDICAID_WV_SCRIPT_FILE = @"c:\norrimex\ecs\MedicaidWv\MedicaidWvScript.ccs";

        // XML Strings
        private const string SCRIPT_VERSION = @"ScriptVersion";
        /// <summary>
        /// Element names are compared case-sensitively against the reader's Name, and each one maps
        /// to exactly one public field below.
        /// </summary>
        private const string UPLOAD_DIRECTORY = @"UploadDirectory";
        private const string DOWNLOAD_DIRECTORY = @"DownloadDirectory";
        private const string HOME_PAGE_URL = @"HomePageUrl";

        private const string LOGIN_PAGE_URL = @"LoginPageUrl";
        private const string LOGIN_PAGE_LINK = @"LoginPageLink";
        private const string DOMAIN = @"Domain";
        private const string HOST = @"Host";
        private const string USERNAME_EDITBOX = @"UsernameEditBox";
        private const string PASSWORD_EDITBOX = @"PasswordEditBox";
        private const string SUBMIT_BUTTON = @"SubmitButton";
        private const string HIPAA_AGREEMENT_BUTTON = @"HipaaAgreementButton";
        private const string LOGIN_FAILED_MESSAGE = @"LoginFailedMessage";
        private const string LOGIN_INVALID_MESSAGE = @"LoginInvalidMessage";
        private const string ACCOUNT_LOCKED_MESSAGE = @"AccountLockedMessage";

        private const string CHANGE_PASSWORD_MESSAGE = @"ChangePasswordMessage";
        private const string PASSWORD_CURRENT_EDITBOX = @"PasswordCurrentEditBox";
        private const string PASSWORD_NEW_EDITBOX = @"PasswordNewEditBox";
        private const string PASSWORD_CONFIRM_EDITBOX = @"PasswordConfirmEditBox";
        private const string CHANGE_PASSWORD_BUTTON = @"ChangePasswordButton";
        private const string PASSWORD_CHANGED_SUCCESS_MESSAGE = @"PasswordChangedSuccessMessage";
        private const string PASSWORD_CHANGED_OK_BUTTON = @"PasswordChangedOkButton";

        private const string FILE_EXCHANGE_LINK = @"FileExchangeLink";
        private const string FILE_EXCHANGE_URL = @"FileExchangeUrl";
        private const string UPLOAD_PAGE_LINK = @"UploadPageLink";
        private const string UPLOAD_PAGE_URL = @"UploadPageUrl";
        private const string UPLOAD_FILE_EDITBOX = @"UploadFileEditBox";
        private const string UPLOAD_FILE_BUTTON = @"UploadFileButton";
        private const string UPLOAD_SUCCESS_MESSAGE = @"UploadSuccessMessage";
        private const string UPLOAD_FAILURE_MESSAGE = @"UploadFailureMessage";
        private const string UPLOAD_SERVLET_URL = @"UploadServletUrl";
        private const string DOWNLOAD_PAGE_LINK = @"DownloadPageLink";
        private const string DOWNLOAD_PAGE_URL = @"DownloadPageUrl";
        private const string REMITTANCE_PAGE_LINK = @"RemittancePageLink";
        private const string REPORT_TYPE_DROPBOX = @"ReportTypeDropBox";
        private const string USAGE_RADIO_BUTTON = @"UsageRadioButton";
        private const string USAGE_SELECT_TESTING = @"UsageSelectTesting";
        private const string USAGE_SELECT_PRODUCTION = @"UsageSelectProduction";
        private const string SIGN_OUT_LINK = @"SignOutLink";

        /// <summary>
        /// Stays "0" unless the script file supplies ScriptVersion.
        /// </summary>
        public String sVersion = "0";
        /// <summary>
        /// The default folders end with a backslash; a value from the script file is used exactly
        /// as written, with no separator added.
        /// </summary>
        public String sUploadDirectory = @"c:\norrimex\ecs\MedicaidWv\Upload" + @"\";
        public String sDownloadDirectory = @"c:\norrimex\ecs\MedicaidWv\Download" + @"\";
        public String sHomePageUrl = "https://www.wvmmis.com/";

        // Login Page
        public String sLoginPageUrl = "https://www.wvmmis.com/ProviderHomePage.aspx";
        public String sLoginPageLink = "Login";
        /// <summary>
        /// Domain and host are kept apart, and MedicaidWvMain passes them as separate arguments
        /// when writing the trusted-site registry entry.
        /// </summary>
        public String sDomain = @"wvmmis.com";
        public String sHost = @"www";
        /// <summary>
        /// These element names and the ones below must match the live page markup exactly; a
        /// changed page can be matched by overriding the value in the script file instead of
        /// editing these defaults.
        /// </summary>
        public String sUsernameEditBox = @"ctl00$PlaceHolderLogin$ctlTradingPartnerLogin$ctl00$txtUserName";
        public String sPasswordEditBox = @"ctl00$PlaceHolderLogin$ctlTradingPartnerLogin$ctl00$txtPassword";
        public String sSubmitButton = @"ctl00$PlaceHolderLogin$ctlTradingPartnerLogin$ctl00$btnSubmit_input";
        public String sHipaaAgreementButton = @"ctl00$PlaceHolderLogin$ctlTradingPartnerLogin$ctl00$rwndLoginAgreement$C$btnAgreeAgreement";
        public String sLoginFailedMessage = @"did not recognize either your Logon Name or Password";
        public String sLoginInvalidMessage = @"Invalid username or password";
        public String sAccountLockedMessage = "Your account has been locked. Please contact administrator";

        // Change Password Page
        public String sChangePasswordMessage = "Change Password";
        public String sPasswordCurrentEditBox = @"ctl00$PlaceHolderMain$Webpart$TradingPartnerPasswordexpiration1$ctl00$ctlChangePassword$ChangePasswordContainerID$CurrentPassword";
        public String sPasswordNewEditBox = @"ctl00$PlaceHolderMain$Webpart$TradingPartnerPasswordexpiration1$ctl00$ctlChangePassword$ChangePasswordContainerID$NewPassword";
        public String sPasswordConfirmEditBox = @"ctl00$PlaceHolderMain$Webpart$TradingPartnerPasswordexpiration1$ctl00$ctlChangePassword$ChangePasswordContainerID$ConfirmNewPassword";
        public String sChangePasswordButton = @"ctl00$PlaceHolderMain$Webpart$TradingPartnerPasswordexpiration1$ctl00$ctlChangePassword$ChangePasswordContainerID$ChangePasswordPushButton_input";
        public String sPasswordChangedSuccessMessage = "Your Password has been changed Successfully.";
        public String sPasswordChangedOkButton = @"ctl00$PlaceHolderMain$Webpart$TradingPartnerPasswordexpiration1$ctl00$ctlChangePassword$SuccessContainerID$ContinuePushButton";

        // Left Hand Navigation Links
        public String sFileExchangeLink = @"File Exchange";
        public String sFileExchangeUrl = "https://www.wvmmis.com/Providerdefault.aspx";
        public String sUploadPageLink = "X12 Upload";
        public String sUploadPageUrl = "https://www.wvmmis.com/Provider/FileUpload.aspx";
        public String sUploadFileEditBox = @"ctl00_PlaceHolderMain_Webpart_FileUploadControl1_fpUploadfile0";
        public String sUploadFileButton = @"ctl00$PlaceHolderMain$Webpart$FileUploadControl1$btnUpload";
        public String sUploadSuccessMessage = @"File upload successful";
        public String sUploadFailureMessage = @"File upload failed";
        public String sUploadServletUrl = @"https://www.wvmmis.com/xjUpload/XJDSUploadServlet";
        public String sDownloadPageLink = @"Claim (837)";
        public String sDownloadPageUrl = @"https://www.wvmmis.com/xjDownload/xjDatasetForm.screenSec";
        public String sRemittancePageLink = @"Finance (835, 820)";
        public String sReportTypeDropBox = @"datasetType";
        public String sUsageRadioButton = @"usage";
        public String sUsageSelectTesting = @"T";
        public String sUsageSelectProduction = @"P";
        public String sSignOutLink = "Sign Out";

        /// <summary>
        /// Reads the file as a forward-only stream and hands each start element to
        /// ProcessXmlElement. That method may advance the reader, and the loop's next Read
        /// continues from wherever it stopped.
        /// </summary>
        public void InitializeWebScript()
        {           
            if (File.Exists(MEDICAID_WV_SCRIPT_FILE))
            {  
                XmlTextReader xtrScriptReader = new XmlTextReader(MEDICAID_WV_SCRIPT_FILE);
                // With no resolver, external DTDs and entities referenced by the file are not
                // fetched.
                xtrScriptReader.XmlResolver = null;
                // Positions the reader on the document's first node, usually the XML declaration
                // or the root element; the loop reads on from there.
                xtrScriptReader.Read();
                while (xtrScriptReader.Read())
                {
                    // IsStartElement first skips whitespace, comments and processing instructions,
                    // so formatting and comments in the file do not hide elements.
                    if (xtrScriptReader.IsStartElement())
                    {  
                        ProcessXmlElement(xtrScriptReader);
                    }                
                }
            }
        }

        /// <summary>
        /// Checks every tag name in turn with plain ifs rather than else-if. Because the names are
        /// distinct, at most one check can match a given element. Later elements with the same name
        /// overwrite earlier ones, and unknown names are ignored without error.
        /// </summary>
        public void ProcessXmlElement(XmlTextReader xtrReader)
        {            
            // Example: for a ScriptVersion element holding 2, Read moves onto the text node and
            // ReadString returns "2", stopping at the end tag. That tag has the same name but
            // matches no other constant, so sVersion becomes "2".
            if (xtrReader.Name == SCRIPT_VERSION) { xtrReader.Read(); sVersion = xtrReader.ReadString(); }
            // The text is taken as written, so spaces or line breaks inside the element become
            // part of the path.
            if (xtrReader.Name == UPLOAD_DIRECTORY) { xtrReader.Read(); sUploadDirectory = xtrReader.ReadString(); }
            if (xtrReader.Name == DOWNLOAD_DIRECTORY) { xtrReader.Read(); sDownloadDirectory = xtrReader.ReadString(); }
            if (xtrReader.Name == HOME_PAGE_URL) { xtrReader.Read(); sHomePageUrl = xtrReader.ReadString(); }

            // Login settings follow the same pattern; each keeps its default when its tag is
            // absent.
            if (xtrReader.Name == LOGIN_PAGE_URL) { xtrReader.Read(); sLoginPageUrl = xtrReader.ReadString(); }
            if (xtrReader.Name == LOGIN_PAGE_LINK) { xtrReader.Read(); sLoginPageLink = xtrReader.ReadString(); }
            if (xtrReader.Name == DOMAIN) { xtrReader.Read(); sDomain = xtrReader.ReadString(); }
            if (xtrReader.Name == HOST) { xtrReader.Read(); sHost = xtrReader.ReadString(); }
            if (xtrReader.Name == USERNAME_EDITBOX) { xtrReader.Read(); sUsernameEditBox = xtrReader.ReadString(); }
            if (xtrReader.Name == PASSWORD_EDITBOX) { xtrReader.Read(); sPasswordEditBox = xtrReader.ReadString(); }
            if (xtrReader.Name == SUBMIT_BUTTON) { xtrReader.Read(); sSubmitButton = xtrReader.ReadString(); }
            if (xtrReader.Name == HIPAA_AGREEMENT_BUTTON) { xtrReader.Read(); sHipaaAgreementButton = xtrReader.ReadString(); }
            if (xtrReader.Name == LOGIN_FAILED_MESSAGE) { xtrReader.Read(); sLoginFailedMessage = xtrReader.ReadString(); }
            if (xtrReader.Name == LOGIN_INVALID_MESSAGE) { xtrReader.Read(); sLoginInvalidMessage = xtrReader.ReadString(); }
            if (xtrReader.Name == ACCOUNT_LOCKED_MESSAGE) { xtrReader.Read(); sAccountLockedMessage = xtrReader.ReadString(); }

            // Password-change settings are read the same way; a missing tag leaves its default.
            if (xtrReader.Name == CHANGE_PASSWORD_MESSAGE) { xtrReader.Read(); sChangePasswordMessage = xtrReader.ReadString(); }
            if (xtrReader.Name == PASSWORD_CURRENT_EDITBOX) { xtrReader.Read(); sPasswordCurrentEditBox = xtrReader.ReadString(); }
            if (xtrReader.Name == PASSWORD_NEW_EDITBOX) { xtrReader.Read(); sPasswordNewEditBox = xtrReader.ReadString(); }
            if (xtrReader.Name == PASSWORD_CONFIRM_EDITBOX) { xtrReader.Read(); sPasswordConfirmEditBox = xtrReader.ReadString(); }
            if (xtrReader.Name == CHANGE_PASSWORD_BUTTON) { xtrReader.Read(); sChangePasswordButton = xtrReader.ReadString(); }
            if (xtrReader.Name == PASSWORD_CHANGED_SUCCESS_MESSAGE) { xtrReader.Read(); sPasswordChangedSuccessMessage = xtrReader.ReadString(); }
            if (xtrReader.Name == PASSWORD_CHANGED_OK_BUTTON) { xtrReader.Read(); sPasswordChangedOkButton = xtrReader.ReadString(); }

            // Navigation, upload and download settings are read the same way.
            if (xtrReader.Name == FILE_EXCHANGE_LINK) { xtrReader.Read(); sFileExchangeLink = xtrReader.ReadString(); }
            if (xtrReader.Name == FILE_EXCHANGE_URL) { xtrReader.Read(); sFileExchangeUrl = xtrReader.ReadString(); }
            if (xtrReader.Name == UPLOAD_PAGE_LINK) { xtrReader.Read(); sUploadPageLink = xtrReader.ReadString(); }
            if (xtrReader.Name == UPLOAD_PAGE_URL) { xtrReader.Read(); sUploadPageUrl = xtrReader.ReadString(); }
            if (xtrReader.Name == UPLOAD_FILE_EDITBOX) { xtrReader.Read(); sUploadFileEditBox = xtrReader.ReadString(); }
            if (xtrReader.Name == UPLOAD_FILE_BUTTON) { xtrReader.Read(); sUploadFileButton = xtrReader.ReadString(); }
            if (xtrReader.Name == UPLOAD_SUCCESS_MESSAGE) { xtrReader.Read(); sUploadSuccessMessage = xtrReader.ReadString(); }
            if (xtrReader.Name == UPLOAD_FAILURE_MESSAGE) { xtrReader.Read(); sUploadFailureMessage = xtrReader.ReadString(); }
            if (xtrReader.Name == UPLOAD_SERVLET_URL) { xtrReader.Read(); sUploadServletUrl = xtrReader.ReadString(); }
            if (xtrReader.Name == DOWNLOAD_PAGE_LINK) { xtrReader.Read(); sDownloadPageLink = xtrReader.ReadString(); }
            if (xtrReader.Name == DOWNLOAD_PAGE_URL) { xtrReader.Read(); sDownloadPageUrl = xtrReader.ReadString(); }
            if (xtrReader.Name == REMITTANCE_PAGE_LINK) { xtrReader.Read(); sRemittancePageLink = xtrReader.ReadString(); }
            if (xtrReader.Name == REPORT_TYPE_DROPBOX) { xtrReader.Read(); sReportTypeDropBox = xtrReader.ReadString(); }
            if (xtrReader.Name == USAGE_RADIO_BUTTON) { xtrReader.Read(); sUsageRadioButton = xtrReader.ReadString(); }
            if (xtrReader.Name == USAGE_SELECT_TESTING) { xtrReader.Read(); sUsageSelectTesting = xtrReader.ReadString(); }
            if (xtrReader.Name == USAGE_SELECT_PRODUCTION) { xtrReader.Read(); sUsageSelectProduction = xtrReader.ReadString(); }            
            // Last check; when nothing matched, the reader has not moved, and
            // InitializeWebScript's next Read continues past this element.
            if (xtrReader.Name == SIGN_OUT_LINK) { xtrReader.Read(); sSignOutLink = xtrReader.ReadString(); }
        }       
    }
}
