/* Stand-in for Internet Explorer's WebBrowser control, which Mono lacks: a read-only text box showing
   the page text. Pages come through WebRequest (http and file URLs, cookies kept) and are parsed by
   HtmlAgilityPack into the mshtml DOM of Mshtml.cs. An attachment opens a "File Download" form beside the
   page; its Save writes the file into the registry's "Default Download Directory", as IE does. */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mime;
using System.Text;
using System.Threading;
using HtmlAgilityPack;
using Microsoft.Win32;

namespace System.Windows.Forms
{
    public class WebBrowser : TextBox
    {
        private CookieContainer ccCookies = new CookieContainer();
        private Uri uriPage;

        public WebBrowserReadyState ReadyState { get; private set; }
        public HtmlDocument Document { get; private set; }

        public WebBrowser()
        {
            Multiline = true;
            ReadOnly = true;
            ScrollBars = ScrollBars.Both;
        }

        public void Navigate(string sUrl)
        {
            // Blocks until the page is loaded and ReadyState is Complete, and raises no Navigated
            // or DocumentCompleted events, unlike the Windows Forms WebBrowser, whose Navigate
            // returns at once and loads asynchronously.
            Load(sUrl, null, null);
        }

        internal static bool IsLinkOrSubmit(HtmlNode hnNode)
        {
            string sType = hnNode.GetAttributeValue("type", "").ToLower();
            return (hnNode.Name == "a" && hnNode.Attributes["href"] != null) ||
                   (hnNode.Name == "input" && (sType == "submit" || sType == "image")) ||
                   (hnNode.Name == "button" && sType != "button");
        }

        /* a link navigates, a submit button posts the page's fields, anything else clicks the first of those inside it */
        internal void ClickNode(HtmlNode hnNode)
        {
            if (hnNode.Name == "a" && IsLinkOrSubmit(hnNode)) Navigate(HtmlEntity.DeEntitize(hnNode.GetAttributeValue("href", "")));
            else if (IsLinkOrSubmit(hnNode)) Submit(hnNode);
            else
            {
                HtmlNode hnInner = hnNode.Descendants().FirstOrDefault(IsLinkOrSubmit);
                if (hnInner != null) ClickNode(hnInner);
            }
        }

        private void Submit(HtmlNode hnButton)
        {
            HtmlNode hnRoot = hnButton.OwnerDocument.DocumentNode;
            HtmlNode hnForm = hnButton.Ancestors("form").FirstOrDefault() ?? hnRoot.Descendants("form").FirstOrDefault();
            string sAction = hnForm == null ? "" : HtmlEntity.DeEntitize(hnForm.GetAttributeValue("action", ""));
            // Takes input elements from the whole page rather than just the form, and skips select
            // and textarea fields, unlike a browser, which submits only the form's own controls,
            // those included.
            List<HtmlNode> lFields = hnRoot.Descendants("input").Where(n => n.Attributes["name"] != null &&
                (n == hnButton || !IsLinkOrSubmit(n)) &&
                (n.Attributes["checked"] != null || !new[] { "checkbox", "radio" }.Contains(n.GetAttributeValue("type", "").ToLower()))).ToList();
            bool bMultipart = lFields.Any(n => n.GetAttributeValue("type", "").ToLower() == "file" && n.GetAttributeValue("value", "") != "");

            MemoryStream msBody = new MemoryStream();
            string sBoundary = "----WebBrowserBoundary" + DateTime.Now.Ticks;
            foreach (HtmlNode hnField in lFields)
            {
                string sName = hnField.GetAttributeValue("name", ""), sValue = hnField.GetAttributeValue("value", "");
                string sText = bMultipart ? "--" + sBoundary + "\r\nContent-Disposition: form-data; name=\"" + sName + "\"" :
                               (msBody.Length > 0 ? "&" : "") + Uri.EscapeDataString(sName) + "=" + Uri.EscapeDataString(sValue);
                if (bMultipart && hnField.GetAttributeValue("type", "").ToLower() == "file")
                {
                    Write(msBody, sText + "; filename=\"" + Path.GetFileName(sValue) + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
                    byte[] abFile = sValue == "" ? new byte[0] : File.ReadAllBytes(sValue);
                    msBody.Write(abFile, 0, abFile.Length);
                    Write(msBody, "\r\n");
                }
                else Write(msBody, bMultipart ? sText + "\r\n\r\n" + sValue + "\r\n" : sText);
            }
            if (bMultipart) Write(msBody, "--" + sBoundary + "--\r\n");
            // Always posts and ignores the form's method attribute, unlike a browser, which sends
            // a GET when the method is get or absent.
            Load(sAction, bMultipart ? "multipart/form-data; boundary=" + sBoundary : "application/x-www-form-urlencoded", msBody.ToArray());
        }

        private static void Write(MemoryStream msBody, string sText)
        {
            byte[] abText = Encoding.UTF8.GetBytes(sText);
            msBody.Write(abText, 0, abText.Length);
        }

        /* loads on a worker thread while the caller's window keeps pumping messages, as IE does */
        private void Load(string sUrl, string sContentType, byte[] abBody)
        {
            ReadyState = WebBrowserReadyState.Loading;
            WebRequest wrRequest = WebRequest.Create(uriPage == null ? new Uri(sUrl) : new Uri(uriPage, sUrl));
            if (wrRequest is HttpWebRequest) ((HttpWebRequest)wrRequest).CookieContainer = ccCookies;
            WebResponse wrResponse = null;
            bool bDone = false;
            Thread thRequest = new Thread(delegate ()
            {
                try
                {
                    if (abBody != null)
                    {
                        wrRequest.Method = "POST";
                        wrRequest.ContentType = sContentType;
                        using (Stream stRequest = wrRequest.GetRequestStream()) stRequest.Write(abBody, 0, abBody.Length);
                    }
                    wrResponse = wrRequest.GetResponse();
                }
                catch (WebException weError)
                {
                    wrResponse = weError.Response;
                }
                bDone = true;
            });
            thRequest.IsBackground = true;
            thRequest.Start();
            while (!bDone)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }

            if (wrResponse != null && (wrResponse.Headers["Content-Disposition"] ?? "").StartsWith("attachment"))
            {
                SaveAttachment(wrResponse);
            }
            else
            {
                HtmlAgilityPack.HtmlDocument hdPage = new HtmlAgilityPack.HtmlDocument();
                hdPage.LoadHtml("<html><body>The page cannot be displayed</body></html>");
                if (wrResponse != null)
                {
                    uriPage = wrResponse.ResponseUri;
                    // Only the HTML text is parsed: no script runs and no images, frames or style
                    // sheets are fetched, unlike IE.
                    using (StreamReader srPage = new StreamReader(wrResponse.GetResponseStream())) hdPage.LoadHtml(srPage.ReadToEnd());
                }
                Document = new HtmlDocument(new mshtml.HTMLDocumentClass(this, hdPage));
                Text = Document.Text;
            }
            ReadyState = WebBrowserReadyState.Complete;
        }

        private void SaveAttachment(WebResponse wrResponse)
        {
            string sFileName = new ContentDisposition(wrResponse.Headers["Content-Disposition"]).FileName;
            Form formDownload = new Form { Text = "File Download", Width = 400, Height = 140 };
            Button btnSave = new Button { Text = "Save", Top = 50, Left = 10 };
            Button btnCancel = new Button { Text = "Cancel", Top = 50, Left = 100 };
            formDownload.Controls.AddRange(new Control[] { new Label { Text = "Do you want to save " + sFileName + "?", Width = 380, Top = 15, Left = 10 }, btnSave, btnCancel });
            formDownload.AcceptButton = btnSave;
            formDownload.CancelButton = btnCancel;
            btnSave.Click += delegate
            {
                RegistryKey rkMain = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Internet Explorer\Main");
                string sDirectory = rkMain == null ? "" : (string)rkMain.GetValue("Default Download Directory", "");
                using (FileStream fsFile = File.Create(Path.Combine(sDirectory, sFileName))) wrResponse.GetResponseStream().CopyTo(fsFile);
                formDownload.Close();
            };
            btnCancel.Click += delegate { formDownload.Close(); };
            formDownload.FormClosed += delegate { wrResponse.Close(); };
            formDownload.Show(FindForm());
        }
    }

    /* Stand-in for the HtmlDocument that IE's WebBrowser hands out */
    public class HtmlDocument
    {
        private mshtml.HTMLDocumentClass htmldocument;

        public HtmlDocument(mshtml.HTMLDocumentClass htmldocumentPage)
        {
            htmldocument = htmldocumentPage;
        }

        public object DomDocument { get { return htmldocument; } }
        internal string Text { get { return htmldocument.body.innerText; } }
    }
}
