/* Stand-in for the mshtml interop assembly of Internet Explorer: only the members the agent calls,
   over an HtmlAgilityPack document (tag names upper case, like IE). */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using HtmlAgilityPack;

namespace mshtml
{
    public interface IHTMLElementCollection : IEnumerable
    {
    }

    public interface IHTMLElement
    {
        string tagName { get; }
        string id { get; }
        object children { get; }
        object all { get; }
        string innerHTML { get; }
        string innerText { get; }
        string outerHTML { get; }
        object getAttribute(string strAttributeName, int lFlags);
        void click();
    }

    public interface IHTMLSpanElement
    {
    }

    public interface IHTMLInputElement
    {
        string value { get; set; }
    }

    public interface DispHTMLDocument
    {
        IHTMLElementCollection all { get; }
        IHTMLElement body { get; }
    }

    public interface HTMLDocument : DispHTMLDocument
    {
    }

    public class HTMLElementCollectionClass : List<IHTMLElement>, IHTMLElementCollection
    {
        public HTMLElementCollectionClass(WebBrowser webBrowser, IEnumerable<HtmlNode> ienNodes)
            : base(ienNodes.Where(n => n.NodeType == HtmlNodeType.Element).Select(n => new HTMLElementClass(webBrowser, n)))
        {
        }
    }

    public class HTMLDocumentClass : HTMLDocument
    {
        private WebBrowser webBrowser;
        private HtmlAgilityPack.HtmlDocument hdPage;

        public HTMLDocumentClass(WebBrowser webBrowserOwner, HtmlAgilityPack.HtmlDocument hdLoaded)
        {
            webBrowser = webBrowserOwner;
            hdPage = hdLoaded;
        }

        /// <summary>
        /// Builds a fresh snapshot of wrappers on each read, unlike IE, whose all collection is
        /// live and follows later changes to the page.
        /// </summary>
        public IHTMLElementCollection all { get { return new HTMLElementCollectionClass(webBrowser, hdPage.DocumentNode.Descendants()); } }
        public IHTMLElement body { get { return new HTMLElementClass(webBrowser, hdPage.DocumentNode.SelectSingleNode("//body") ?? hdPage.DocumentNode); } }
    }

    public class HTMLElementClass : IHTMLElement, IHTMLSpanElement, IHTMLInputElement
    {
        private WebBrowser webBrowser;
        private HtmlNode hnNode;

        public HTMLElementClass(WebBrowser webBrowserOwner, HtmlNode hnElement)
        {
            webBrowser = webBrowserOwner;
            hnNode = hnElement;
        }

        public string tagName { get { return hnNode.Name.ToUpper(); } }
        public string id { get { return hnNode.Id; } }
        public object children { get { return new HTMLElementCollectionClass(webBrowser, hnNode.ChildNodes); } }
        public object all { get { return new HTMLElementCollectionClass(webBrowser, hnNode.Descendants()); } }
        public string innerHTML { get { return hnNode.InnerHtml; } }
        public string innerText { get { string sText = HtmlEntity.DeEntitize(hnNode.InnerText); return sText.Length == 0 ? null : sText; } }
        public string outerHTML { get { return hnNode.OuterHtml; } }
        public string value
        {
            get { return hnNode.GetAttributeValue("value", ""); }
            set { hnNode.SetAttributeValue("value", value); }
        }

        public object getAttribute(string strAttributeName, int lFlags)
        {
            return hnNode.GetAttributeValue(strAttributeName, null);
        }

        public void click()
        {
            // Runs no page script or onclick handler, unlike IE, where click() fires the element's
            // click event; the owning browser only follows links and submits forms.
            webBrowser.ClickNode(hnNode);
        }
    }
}
