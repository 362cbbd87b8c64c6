/* Stand-in for the West Virginia Medicaid trading-partner portal (wvmmis.com), which can't be had here:
   a small HttpListener program on localhost serving the pages that WebScript's default names point at.
   Usage: WvmmisPortal.exe PORT USER PASSWORD FOLDER [expired]
   The report and remittance grids list the X12 files of FOLDER; uploads are saved into FOLDER/Uploaded. */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;

namespace Wvmmis
{
    public class WvmmisPortal
    {
        private const string LOGIN = "ctl00$PlaceHolderLogin$ctlTradingPartnerLogin$ctl00$";
        private const string CHANGE_PASSWORD = "ctl00$PlaceHolderMain$Webpart$TradingPartnerPasswordexpiration1$ctl00$ctlChangePassword$";
        private const string UPLOAD = "ctl00$PlaceHolderMain$Webpart$FileUploadControl1$";
        private const string GRID_ROW = "ctl00_PlaceHolderMain_Webpart_ucCommonReport_ReportGrid_ctl00__";
        private const string LOCKED = "Your account has been locked. Please contact administrator";
        private static readonly Encoding LATIN1 = Encoding.GetEncoding("ISO-8859-1");

        private static string sUser, sPassword, sFolder, sSession;
        private static bool bExpired;
        private static int iWrongPasswords;

        public static void Main(string[] args)
        {
            sUser = args[1];
            sPassword = args[2];
            sFolder = args[3];
            bExpired = args.Length > 4 && args[4] == "expired";
            HttpListener hlPortal = new HttpListener();
            hlPortal.Prefixes.Add("http://localhost:" + args[0] + "/");
            hlPortal.Start();
            Console.WriteLine("WV Medicaid portal stand-in on http://localhost:" + args[0] + "/ProviderHomePage.aspx");
            while (true)
            {
                HttpListenerContext hlcContext = hlPortal.GetContext();
                try
                {
                    Serve(hlcContext.Request, hlcContext.Response);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    hlcContext.Response.StatusCode = 500;
                }
                hlcContext.Response.Close();
            }
        }

        private static void Serve(HttpListenerRequest hlrRequest, HttpListenerResponse hlrResponse)
        {
            string sPath = hlrRequest.Url.AbsolutePath, sContentType = hlrRequest.ContentType ?? "";
            NameValueCollection nvcForm = sContentType.StartsWith("application/x-www-form-urlencoded") ?
                HttpUtility.ParseQueryString(new StreamReader(hlrRequest.InputStream).ReadToEnd()) : new NameValueCollection();
            Cookie cSession = hlrRequest.Cookies["PortalSession"];
            bool bSignedIn = sSession != null && cSession != null && cSession.Value == sSession;
            string sPage;

            if (sPath == "/ProviderHomePage.aspx" && hlrRequest.HttpMethod == "POST") sPage = Login(nvcForm, hlrResponse);
            else if (!bSignedIn) sPage = LoginPage("");
            else if (sPath == "/ChangePassword") sPage = ChangePassword(nvcForm);
            else if (bExpired) sPage = ChangePasswordPage("Your password has expired.");
            else if (sPath == "/Upload") sPage = UploadPage(sContentType.Contains("boundary=") ? Upload(hlrRequest) : "");
            else if (sPath == "/Reports") sPage = Grid(false);
            else if (sPath == "/Remits") sPage = Grid(true);
            else if (sPath == "/SignOut")
            {
                sSession = null;
                sPage = LoginPage("You have signed out.");
            }
            else if (sPath == "/File")
            {
                string sName = Path.GetFileName(hlrRequest.QueryString["name"]);
                byte[] abFile = File.ReadAllBytes(Path.Combine(sFolder, sName));
                hlrResponse.AddHeader("Content-Disposition", "attachment; filename=" + sName);
                hlrResponse.ContentType = "application/octet-stream";
                hlrResponse.OutputStream.Write(abFile, 0, abFile.Length);
                return;
            }
            else sPage = Page("File Exchange", "<p>Welcome, " + sUser + ".</p>", true);

            byte[] abPage = Encoding.UTF8.GetBytes(sPage);
            hlrResponse.ContentType = "text/html; charset=utf-8";
            hlrResponse.OutputStream.Write(abPage, 0, abPage.Length);
        }

        private static string Page(string sTitle, string sContent, bool bLinks)
        {
            return "<html><head><title>" + sTitle + "</title></head><body><h1>" + sTitle + "</h1>" + (bLinks ?
                "<div><a href='/Home'><img src='/logo.gif'></a> <a href='/Home'>File Exchange</a> | <a href='/Upload'>X12 Upload</a> | <a href='/Reports'>Claim (837)</a> | " +
                "<a href='/Remits'>Finance (835, 820)</a> | <a href='/SignOut'>Sign Out</a></div>" : "") + sContent + "</body></html>";
        }

        private static string LoginPage(string sMessage)
        {
            return Page("Trading Partner Login", "<p>" + sMessage + "</p><form method='post' action='/ProviderHomePage.aspx'>" +
                "Logon Name <input name='" + LOGIN + "txtUserName'> Password <input type='password' name='" + LOGIN + "txtPassword'> " +
                "<input type='submit' name='" + LOGIN + "btnSubmit_input' value='Login'></form>", false);
        }

        private static string Login(NameValueCollection nvcForm, HttpListenerResponse hlrResponse)
        {
            if (nvcForm[LOGIN + "txtUserName"] != sUser) return LoginPage("Invalid username or password");
            if (iWrongPasswords >= 3) return LoginPage(LOCKED);
            if (nvcForm[LOGIN + "txtPassword"] != sPassword)
            {
                return LoginPage(++iWrongPasswords >= 3 ? LOCKED : "We did not recognize either your Logon Name or Password.");
            }
            iWrongPasswords = 0;
            sSession = Guid.NewGuid().ToString("N");
            hlrResponse.SetCookie(new Cookie("PortalSession", sSession, "/"));
            return Page("HIPAA Agreement", "<p>I agree to protect the health information I exchange here.</p><form method='post' action='/Home'>" +
                "<input type='submit' name='" + LOGIN + "rwndLoginAgreement$C$btnAgreeAgreement' value='I Agree'></form>", false);
        }

        private static string ChangePasswordPage(string sMessage)
        {
            string sBox = "<input type='password' name='" + CHANGE_PASSWORD + "ChangePasswordContainerID$";
            return Page("Change Password", "<p>" + sMessage + "</p><form method='post' action='/ChangePassword'>" +
                "Current " + sBox + "CurrentPassword'> New " + sBox + "NewPassword'> Confirm " + sBox + "ConfirmNewPassword'> " +
                "<input type='submit' name='" + CHANGE_PASSWORD + "ChangePasswordContainerID$ChangePasswordPushButton_input' value='Change'></form>", false);
        }

        private static string ChangePassword(NameValueCollection nvcForm)
        {
            string sNew = nvcForm[CHANGE_PASSWORD + "ChangePasswordContainerID$NewPassword"];
            if (nvcForm[CHANGE_PASSWORD + "ChangePasswordContainerID$CurrentPassword"] != sPassword || string.IsNullOrEmpty(sNew) ||
                sNew == sPassword || sNew != nvcForm[CHANGE_PASSWORD + "ChangePasswordContainerID$ConfirmNewPassword"])
            {
                return ChangePasswordPage("The password could not be changed.");
            }
            sPassword = sNew;
            bExpired = false;
            return Page("Password Changed", "<p>Your Password has been changed Successfully.</p><form method='post' action='/Home'>" +
                "<input type='submit' name='" + CHANGE_PASSWORD + "SuccessContainerID$ContinuePushButton' value='Continue'></form>", false);
        }

        private static string UploadPage(string sMessage)
        {
            return Page("X12 Upload", "<p>" + sMessage + "</p><form method='post' action='/Upload' enctype='multipart/form-data'>" +
                "<input type='file' id='ctl00_PlaceHolderMain_Webpart_FileUploadControl1_fpUploadfile0' name='" + UPLOAD + "fpUploadfile0'> " +
                "<input type='submit' name='" + UPLOAD + "btnUpload' value='Upload'></form>", true);
        }

        /* multipart/form-data: the first file part is saved under its file name */
        private static string Upload(HttpListenerRequest hlrRequest)
        {
            string sBody = new StreamReader(hlrRequest.InputStream, LATIN1).ReadToEnd();
            string sBoundary = "\r\n--" + hlrRequest.ContentType.Split(new[] { "boundary=" }, StringSplitOptions.None)[1];
            int iName = sBody.IndexOf("filename=\"");
            if (iName < 0) return "File upload failed";
            string sName = Path.GetFileName(sBody.Substring(iName + 10, sBody.IndexOf('"', iName + 10) - iName - 10));
            int iStart = sBody.IndexOf("\r\n\r\n", iName) + 4;
            string sContent = sBody.Substring(iStart, sBody.IndexOf(sBoundary, iStart) - iStart);
            if (sName == "" || sContent == "") return "File upload failed";
            Directory.CreateDirectory(Path.Combine(sFolder, "Uploaded"));
            File.WriteAllBytes(Path.Combine(sFolder, "Uploaded", sName), LATIN1.GetBytes(sContent));
            return "File upload successful";
        }

        /* one row a file of FOLDER: date from ISA09, sender from ISA06, type from a TA1 segment or ST01 */
        private static string Grid(bool bRemittances)
        {
            StringBuilder sbRows = new StringBuilder();
            int iRow = 0;
            foreach (string sFile in Directory.GetFiles(sFolder).OrderBy(f => f))
            {
                string[] asSegments = File.ReadAllText(sFile).Split('~').Select(s => s.Trim()).ToArray();
                string[] asIsa = asSegments[0].Split('*');
                string sSegment = asSegments.FirstOrDefault(s => s.StartsWith("TA1*") || s.StartsWith("ST*")) ?? "ST*";
                string sType = sSegment.StartsWith("TA1") ? "TA1" : sSegment.Split('*')[1];
                if ((sType == "835") != bRemittances) continue;
                string sDate = DateTime.ParseExact(asIsa[9], "yyMMdd", null).ToString("MM/dd/yyyy");
                string sLink = "<a href='/File?name=" + Uri.EscapeDataString(Path.GetFileName(sFile)) + "'>";
                sbRows.Append(bRemittances ?
                    "<tr id='" + GRID_ROW + iRow + "'><td>" + sDate + "</td><td>" + asIsa[6].Trim() + "</td><td><span id='remit" + iRow + "'>" + sLink + "835</a></span></td></tr>" :
                    "<tr><td class='report-nowrap'>" + sDate + "</td><td><span id='report" + iRow + "'>" + sLink + sType + "</a></span></td></tr>");
                iRow++;
            }
            return Page(bRemittances ? "Finance (835, 820)" : "Claim (837)", "<table><tbody>" + sbRows + "</tbody></table>", true);
        }
    }
}
