/*
 * Starts a Windows Forms agent that drives a web portal in an embedded browser and, through a
 * WebDriver subclass, pulls file identifiers out of the portal's report tables. The MedicaidWvMain
 * constructor does all the work in a fixed order. It loads the inherited startup settings and
 * default file types, then the WebScript page settings, then prepares local folders and the
 * registry, creates the helper objects, and finally builds the driver and the viewer form. That
 * form's message loop blocks until it closes. Each WebDriverEx method walks the current page's
 * tables cell by cell and adds matches to a caller-supplied Hashtable through AddFileToList.
 */
using System;
using System.Collections;
using System.Windows.Forms;

using WebEcs;
using AutoDialog;

using mshtml;

namespace WebEcs
{
    /// <summary>
    /// Uses the logging, startup-script, transmit-mode, file-type and registry members it inherits
    /// from WebEcsBase; all program work runs inside its constructor.
    /// </summary>
    public class MedicaidWvMain : WebEcsBase
    {
        /// <summary>
        /// Viewer bookkeeping starts empty and at zero. Nothing in this class changes these fields
        /// after construction, so any updates come from code given this instance; the WebViewer
        /// below receives it.
        /// </summary>
        public Hashtable htViewerFileList = new Hashtable();
        public String sViewerFileName = "";
        public String sViewerFileLink = "";
        public int    iViewerFilesUploaded = 0;
        public int    iViewerFilesDownloaded = 0;        

        /// <summary>
        /// Windows Forms and the COM browser objects reached through mshtml need a single-threaded
        /// apartment on the UI thread, so Main must keep this attribute.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Visual styles and the text rendering default must be set before any form or control
            // is created, which is why they come before the constructor that builds the viewer.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            
            // The constructor itself runs the whole session, including the message loop, so Main
            // returns only after the viewer closes and QuitWebAgent has run.
            new MedicaidWvMain();
        }

        /// <summary>
        /// Public so collaborators holding this instance can reach the browser objects; the
        /// constructor assigns webScript, webDriver and webViewer.
        /// </summary>
        public IeDriver ieDriver;
        public WebDriverEx webDriver;
        public WebViewer webViewer;
        public WebScript webScript;
        public AutoIePopUp autoIePopUp;        
        public CheckForUserAbort checkUserAbort;

        /// <summary>
        /// Order matters here. Logging and the startup script come first. WebScript must be loaded
        /// before the folders and registry entries that use its paths, host and domain. webDriver
        /// is assigned before the viewer is constructed and run.
        /// </summary>
        public MedicaidWvMain()
        {
            /* WebEcs common functions */
            WriteActivityFile("Medicaid WV Web ECS Started");
            WriteCaptureFile("Medicaid WV Web ECS Started", 1);

            LoadStartupScript();
            // The file-type list is checked after LoadStartupScript, so these defaults apply only
            // when the list is still empty once the startup script has been read.
            if (alFileTypes.Count == 0)
            {
                // Transmit mode "4" sets the list to 835 alone; any other mode value gets TA1, 999
                // and 824.
                if (sTransmitMode.Equals("4")) alFileTypes.Add("835");
                else
                {
                    alFileTypes.Add("TA1");
                    alFileTypes.Add("999");
                    alFileTypes.Add("824");
                }
            }

            WriteCaptureFile("Initializing Web Script", 0);            
            // WebScript starts with built-in defaults, and InitializeWebScript overrides them from
            // the XML script file when that file exists. Values read after this line may therefore
            // differ from the field initializers.
            webScript = new WebScript();
            webScript.InitializeWebScript();

            // Both folders are created when missing, using the possibly overridden paths;
            // CreateDirectory also creates any missing parent folders.
            if (!System.IO.Directory.Exists(webScript.sUploadDirectory))
            {
                System.IO.Directory.CreateDirectory(webScript.sUploadDirectory);
            }

            if (!System.IO.Directory.Exists(webScript.sDownloadDirectory))
            {
                System.IO.Directory.CreateDirectory(webScript.sDownloadDirectory);
            }
            
            // Prepares the browser environment before any page loads: OS-specific setup first,
            // then the download folder and the portal host and domain written to the registry,
            // then the popup blocker turned off.
            InitializeOsSpecifics();            
            SetDownloadDirectoryInRegistry(webScript.sDownloadDirectory);
            SetWebsiteAsTrustedSiteInRegistry(webScript.sHost, webScript.sDomain);
            
            DisableIePopupBlocker();
            
            // Both helpers receive this instance; the popup helper is given both the built
            // executable name and its .vshost variant.
            new AutoIePopUp(this, null, "MedicaidWv.exe", "MedicaidWv.vshost.exe");
            new CheckForUserAbort(this, null);
            
            /* Web ECS specifics */
            WriteCaptureFile("Initializing Web Driver", 0);
            
            // The driver gets XmlCaptureWriter right after creation, before any driver method can
            // run.
            webDriver = new WebDriverEx();
            webDriver.InitializeCaptureLog(XmlCaptureWriter); 
            webViewer = new WebViewer(this);

            // Shows the viewer and blocks here until that form closes, so QuitWebAgent runs only
            // afterwards.
            System.Windows.Forms.Application.Run(webViewer);
            QuitWebAgent("Medicaid WV");
        }
    }

    /// <summary>
    /// Adds two page readers to WebDriver for the portal's report and remittance tables. Both read
    /// webMain's current document, so the page must already be loaded when either is called.
    /// Neither clears htFileList itself.
    /// </summary>
    public class WebDriverEx : WebDriver
    {
        // WV Specific
        public void GetReportIdsAndButtonsFromMultiTable(ArrayList alFileDates, ArrayList alFileTypes, Hashtable htFileList)
        {
            // Scans each TABLE's TBODY rows cell by cell. A cell whose outer markup contains
            // REPORT-NOWRAP is a date cell and decides, from its text, whether later span cells
            // qualify. A span cell qualifies when its inner markup contains one of alFileTypes and
            // the last date cell matched. Its text and the id of its first inner element then go
            // to AddFileToList. Comparisons ignore case, and null entries in either list are
            // skipped.
            WriteCaptureLogMessage("Web Driver method GetReportIdsAndButtonsFromMultiTable() accessed");

            HTMLDocument dom = (HTMLDocument)webMain.Document.DomDocument;
            IHTMLElementCollection htmlelementcollTable, htmlelementcollTableRow, htmlelementcollTableColumn;

            // Declared outside every loop, so the flag set by a date cell carries over to later
            // rows and tables until the next REPORT-NOWRAP cell resets it. A span cell seen before
            // any date cell never qualifies.
            bool bFileDateFound = false;
            htmlelementcollTable = ((DispHTMLDocument)dom).all;
            // The document's all collection holds every element, nested tables included, so an
            // inner table is visited on its own turn as well.
            foreach (IHTMLElement htmlelementTable in htmlelementcollTable)
            {
                // Only TBODY elements directly under a TABLE, and TR elements directly under a
                // TBODY, are visited; rows placed straight under TABLE or under THEAD are ignored.
                if (htmlelementTable.tagName.ToUpper().Equals("TABLE"))
                {
                    htmlelementcollTableRow = (IHTMLElementCollection)htmlelementTable.children;      
                    foreach (IHTMLElement htmlelementTableRow in htmlelementcollTableRow)
                    {
                        if (htmlelementTableRow.tagName.ToUpper().Equals("TBODY"))
                        {
                            htmlelementcollTableColumn = (IHTMLElementCollection)htmlelementTableRow.children;                      
                            foreach (IHTMLElement htmlelementTableColumn in htmlelementcollTableColumn)
                            {
                                if (htmlelementTableColumn.tagName.ToUpper().Equals("TR"))
                                {
                                    IHTMLElementCollection htmlelementcollTableSpan = (IHTMLElementCollection)htmlelementTableColumn.children;
                                    foreach (IHTMLElement htmlelementTableSpan in htmlelementcollTableSpan)
                                    {
                                        if (htmlelementTableSpan.tagName.ToUpper().Equals("TD"))
                                        {
                                            string sHtmlelementOuterHtml = htmlelementTableSpan.outerHTML;
                                            string sHtmlelementInnerHtml = htmlelementTableSpan.innerHTML;
                                            string sHtmlelementInnerText = htmlelementTableSpan.innerText;

                                            if (sHtmlelementInnerHtml != null && sHtmlelementInnerText != null)
                                            {
                                                if (sHtmlelementOuterHtml.ToUpper().Contains(@"REPORT-NOWRAP"))
                                                {
                                                    // Reset before matching, so a date cell whose text
                                                    // starts with no listed date turns off qualification
                                                    // for the span cells that follow it.
                                                    bFileDateFound = false;
                                                    foreach (string sFileDate in alFileDates)
                                                    {
                                                        if (sFileDate != null && 
                                                            sHtmlelementInnerText.ToUpper().StartsWith(sFileDate.ToUpper()))
                                                        {
                                                            bFileDateFound = true;
                                                        }
                                                    }
                                                }

                                                // The same cell can be both a date cell and a span
                                                // cell, since the date check runs first and its
                                                // result is used right away.
                                                if (sHtmlelementInnerHtml.ToUpper().StartsWith("<SPAN"))  /* span text */
                                                {
                                                    // The type match runs on innerHTML, so a type string
                                                    // found in attribute text such as an id counts as
                                                    // well as visible text. The loop does not stop at
                                                    // the first match, so a cell matching two types
                                                    // calls AddFileToList twice with the same text and
                                                    // id. Example: with types TA1, 999 and 824, a span
                                                    // cell whose markup contains "999" matches only the
                                                    // 999 entry.
                                                    foreach (string sFileType in alFileTypes)
                                                    {
                                                        if (sFileType != null &&
                                                            sHtmlelementInnerHtml.ToUpper().Contains(sFileType.ToUpper()))
                                                        {                                                            
                                                            // Only the first descendant of the cell is used. The
                                                            // cast expects it to be a span element, and the
                                                            // break after it ends the loop whether or not an
                                                            // entry was added.
                                                            IHTMLElementCollection htmlelementcollTableField = (IHTMLElementCollection)htmlelementTableSpan.all;
                                                            foreach (IHTMLElement myTableField in htmlelementcollTableField)
                                                            {
                                                                IHTMLSpanElement htmlspanelementTableField = (IHTMLSpanElement)myTableField;
                                                                IHTMLElement htmlelementTableField = (IHTMLElement)htmlspanelementTableField;

                                                                if (!bFileDateFound) break;

                                                                // The cell's innerText is the text handed to
                                                                // AddFileToList; how a repeat is handled rests with
                                                                // AddFileToList.
                                                                AddFileToList(htFileList, sHtmlelementInnerText, htmlelementTableField.id);
                                                                break;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            WriteCaptureLogMessage("Web Driver method GetReportIdsAndButtonsFromMultiTable() complete");
        }

        public void GetRemitIdsAndButtonsFromMultiTable(ArrayList alFileDates, ArrayList alFileTypes, Hashtable htFileList)
        {
            // Unlike the report scan, this only reads TR elements whose id starts with the grid
            // row prefix, and it resets its date, type and sender values for each such row. The
            // second cell's text is kept as the sender id. Once a listed date and a listed type
            // have each been seen in any cell so far, the current or a later span cell is added. A
            // cell whose text is 835 is keyed by the sender id instead of its own text.
            WriteCaptureLogMessage("Web Driver method GetRemitIdsAndButtonsFromMultiTable() accessed");

            HTMLDocument dom = (HTMLDocument)webMain.Document.DomDocument;
            IHTMLElementCollection htmlelementcollTable, htmlelementcollTableRow, htmlelementcollTableColumn;

            htmlelementcollTable = ((DispHTMLDocument)dom).all;            
            foreach (IHTMLElement htmlelementTable in htmlelementcollTable)
            {
                if (htmlelementTable.tagName.ToUpper().Equals("TABLE"))
                {
                    htmlelementcollTableRow = (IHTMLElementCollection)htmlelementTable.children;
                    foreach (IHTMLElement htmlelementTableRow in htmlelementcollTableRow)
                    {
                        if (htmlelementTableRow.tagName.ToUpper().Equals("TBODY"))
                        {
                            htmlelementcollTableColumn = (IHTMLElementCollection)htmlelementTableRow.children;
                            foreach (IHTMLElement htmlelementTableColumn in htmlelementcollTableColumn)
                            {
                                if (htmlelementTableColumn.tagName.ToUpper().Equals("TR"))
                                {
                                    /* ctl00_PlaceHolderMain_Webpart_ucCommonReport_ReportGrid_ctl00__0  * is row */
                                    IHTMLElementCollection htmlelementcollTableSpan = (IHTMLElementCollection)htmlelementTableColumn.children;
                                    string sGridRow = @"ctl00_PlaceHolderMain_Webpart_ucCommonReport_ReportGrid_ctl00__";
                                    // Rows are matched by prefix and case-insensitively, so each
                                    // numbered row of the grid qualifies, while rows with any
                                    // other id or no id are skipped.
                                    if (htmlelementTableColumn != null &&
                                        htmlelementTableColumn.id != null &&
                                        htmlelementTableColumn.id.ToUpper().StartsWith(sGridRow.ToUpper()))
                                    {
                                        // Counting starts at 1 and rises after each child of the
                                        // row, including cells skipped for null markup, so column
                                        // 2 is always the row's second child element.
                                        int iTableColumnCount = 1;
                                        bool bFileDateFound = false, bFileTypeFound = false;
                                        string sParentSenderId = "";

                                        // Cells are not checked for a TD tag name, so every child
                                        // element of the row counts as a column.
                                        foreach (IHTMLElement htmlelementTableSpan in htmlelementcollTableSpan)
                                        {
                                            string sHtmlelementInnerHtml = htmlelementTableSpan.innerHTML;
                                            string sHtmlelementInnerText = htmlelementTableSpan.innerText;

                                            if (sHtmlelementInnerHtml != null && sHtmlelementInnerText != null)
                                            {
                                                /* Sender ID is saved as a parent file id */
                                                if (iTableColumnCount == 2)
                                                {
                                                    sParentSenderId = sHtmlelementInnerText;
                                                }

                                                // Both flags stay set for the rest of the row once
                                                // any cell's text starts with a listed date or any
                                                // cell's markup contains a listed type. A date in a
                                                // later column does not help an earlier span cell.
                                                foreach (string sFileDate in alFileDates)
                                                {
                                                    if (sFileDate != null &&
                                                        sHtmlelementInnerText.ToUpper().StartsWith(sFileDate.ToUpper()))
                                                    {
                                                        bFileDateFound = true;
                                                    }
                                                }

                                                foreach (string sFileType in alFileTypes)
                                                {
                                                    if (sFileType != null &&
                                                        sHtmlelementInnerHtml.ToUpper().Contains(sFileType.ToUpper()))
                                                    {
                                                        bFileTypeFound = true;
                                                    }
                                                }
                                               
                                                // Example: with type 835 and a date list entry D,
                                                // take a row whose cells are text starting with D,
                                                // then S1, then a span whose text is 835. Cell 1
                                                // sets the date flag and cell 2 is saved as sender
                                                // id S1. Cell 3 sets the type flag and, being a
                                                // span, adds S1 with the span's id.
                                                if (sHtmlelementInnerHtml.ToUpper().StartsWith("<SPAN"))  /* span text */
                                                {
                                                    if (bFileDateFound)
                                                    {
                                                        if (bFileTypeFound)
                                                        {
                                                            IHTMLElementCollection htmlelementcollTableField = (IHTMLElementCollection)htmlelementTableSpan.all;
                                                            foreach (IHTMLElement myTableField in htmlelementcollTableField)
                                                            {
                                                                IHTMLSpanElement htmlspanelementTableField = (IHTMLSpanElement)myTableField;
                                                                IHTMLElement htmlelementTableField = (IHTMLElement)htmlspanelementTableField;

                                                                // Exact, case-sensitive comparison, so text such as
                                                                // "835 " with a trailing space takes the else branch
                                                                // and is keyed by its own text.
                                                                if (sHtmlelementInnerText.Equals(@"835"))
                                                                {
                                                                    AddFileToList(htFileList, sParentSenderId, htmlelementTableField.id);
                                                                }
                                                                else
                                                                {
                                                                    AddFileToList(htFileList, sHtmlelementInnerText, htmlelementTableField.id);
                                                                }

                                                                // Stops after the span cell's first descendant, so
                                                                // each qualifying span cell adds one entry and a row
                                                                // with several such cells adds several.
                                                                break;
                                                            }                                                        
                                                        }                                                        
                                                    }                                                    
                                                }
                                            }

                                            iTableColumnCount++;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            WriteCaptureLogMessage("Web Driver method GetRemitIdsAndButtonsFromMultiTable() complete");
        }
    }
}
