/*
 * Drives the page in a hosted WebBrowser control by element name, id or link text, and logs every
 * public call to a shared XML capture log. Each public method logs that it was accessed, finds its
 * target by walking the browser's DOM through the mshtml interfaces, and acts on it. Navigation
 * and clicks then pump Windows messages until the browser reports Complete before completion is
 * logged. InitializeCaptureLog must come first, since every other public method writes to the
 * stored writer.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Xml;

using mshtml;

namespace WebEcs
{
    public class WebDriver
    {
        public WebBrowser webMain = new WebBrowser();
        private XmlTextWriter xtwCaptureLog;

        public void InitializeCaptureLog(XmlTextWriter xtwCaptureWriter)
        {
            xtwCaptureLog = xtwCaptureWriter;
        }

        public void WriteCaptureLogMessage(String sMessage)
        {
            // Each message becomes one WebDriver element stamped with local time; flushing after
            // every write keeps the log current even if the run ends abruptly.
            xtwCaptureLog.WriteElementString("WebDriver", DateTime.Now.ToString() + " " + sMessage);
            xtwCaptureLog.Flush();
        }

        public void NavigateToUrl(String sUrl)
        {
            WriteCaptureLogMessage("Web Driver method NavigateToUrl() accessed");
            webMain.Navigate(sUrl);
            WaitForDocumentComplete();
            WriteCaptureLogMessage("Web Driver method NavigateToUrl() complete");
        }

        public bool SetEditBox(String sEditBox, String sValue)
        {
            WriteCaptureLogMessage("Web Driver method SetEditBox() accessed");
            IHTMLElement htmlelementEditBox = GetElementByNameOrId(sEditBox);
            // The cast assumes the match is an input element; when nothing matches, nothing is set
            // and false goes back to the caller.
            if (htmlelementEditBox != null) ((IHTMLInputElement)htmlelementEditBox).value = sValue;
            WriteCaptureLogMessage("Web Driver method SetEditBox() complete");
            return htmlelementEditBox != null;
        }

        /* a button or any other element, by name or id */
        public bool ClickElement(String sElement)
        {
            WriteCaptureLogMessage("Web Driver method ClickElement() accessed");
            return ClickAndWait(GetElementByNameOrId(sElement), "ClickElement");
        }

        public bool ClickLink(String sLinkText)
        {
            WriteCaptureLogMessage("Web Driver method ClickLink() accessed");
            IHTMLElement htmlelementLink = null;
            foreach (IHTMLElement htmlelement in GetDocument().all)
            {
                // Keeps only the first A element whose trimmed text equals sLinkText exactly, case
                // included, so link text " Sign Out " matches "Sign Out"; the scan still visits
                // every element.
                if (htmlelementLink == null && htmlelement.tagName.ToUpper().Equals("A") && htmlelement.innerText != null && htmlelement.innerText.Trim().Equals(sLinkText))
                {
                    htmlelementLink = htmlelement;
                }
            }
            return ClickAndWait(htmlelementLink, "ClickLink");
        }

        /* a file name may stand in several rows: each file once, after the first under its name and id */
        public void AddFileToList(Hashtable htFileList, String sFileName, String sFileId)
        {
            if (!htFileList.ContainsValue(sFileId))
            {
                // Example: with "835" already mapped to "remit0", adding ("835", "remit1") stores
                // it under "835 remit1", while adding ("835", "remit0") again changes nothing.
                htFileList[htFileList.ContainsKey(sFileName) ? sFileName + " " + sFileId : sFileName] = sFileId;
            }
        }

        public bool FindText(String sText)
        {
            WriteCaptureLogMessage("Web Driver method FindText() accessed");
            // A case-sensitive substring test over the current page's body text, with no waiting.
            bool bFound = GetDocument().body.innerText.Contains(sText);
            WriteCaptureLogMessage("Web Driver method FindText() complete");
            return bFound;
        }

        private DispHTMLDocument GetDocument()
        {
            return (HTMLDocument)webMain.Document.DomDocument;
        }

        private IHTMLElement GetElementByNameOrId(String sNameOrId)
        {
            foreach (IHTMLElement htmlelement in GetDocument().all)
            {
                // Returns the first element in document order whose id or name attribute equals
                // the argument, so an earlier name match wins over a later id match.
                if (sNameOrId.Equals(htmlelement.id) || sNameOrId.Equals(htmlelement.getAttribute("name", 0) as String))
                {
                    return htmlelement;
                }
            }
            return null;
        }

        private bool ClickAndWait(IHTMLElement htmlelement, String sMethod)
        {
            if (htmlelement != null)
            {
                htmlelement.click();
                // Waiting here means the caller's next lookup sees the page the click led to.
                WaitForDocumentComplete();
            }
            WriteCaptureLogMessage("Web Driver method " + sMethod + "() complete");
            return htmlelement != null;
        }

        private void WaitForDocumentComplete()
        {
            // Pumps messages at least once before testing, so the browser can process the request;
            // there is no time limit, and the loop lasts until ReadyState is Complete.
            do
            {
                Application.DoEvents();
            } while (webMain.ReadyState != WebBrowserReadyState.Complete);
        }
    }
}
