/*
 * Main window of a WPF editor that turns rich text into wiki pages. The content is the
 * FlowDocument in RTB_Editor. ElementsToXML and XMLToElement turn that tree into XML and back for
 * .CoPlWikiDoc files through Save and Load. TextElementToWikiText walks the same tree to produce
 * wiki markup, sharing a list prefix and a first-table-row flag across its recursive calls, and
 * Translate walks it to replace run text in place. Toolbar handlers insert tables, code blocks and
 * links or set header sizes, and the selection handler mirrors the formatting at the caret back
 * into those controls, while a change flag drives the title and the save prompt.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Markup;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using System.ComponentModel;
using System.Globalization;
using BelvoNia.Translation;
using System.Reflection;
using Microsoft.Win32;

namespace Codeplex.WikiEditor
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Shown in the title when no file is set; Save also treats a current name equal to it as a
        /// document without a file and opens the save dialog.
        /// </summary>
        private const string DefaultFileName = "NewDocument";

        /// <summary>
        /// Set true by every editor text change and false after a load, a save or New; CheckUnsaved
        /// reads it to decide whether to prompt before discarding the document.
        /// </summary>
        private bool mDocumentChanged;
        /// <summary>
        /// Shared across the recursive wiki conversion: each Table resets it to true and each
        /// TableRow sets it false after writing, so only the first row of each table gets the
        /// header delimiters.
        /// </summary>
        private bool mIsFirstTableRow = true;
        /// <summary>
        /// Current list prefix during the wiki conversion, one marker per nesting level plus a
        /// trailing space, e.g. "# " for a numbered list and "#* " for a bullet list inside it. It
        /// must be empty when a conversion starts; each List restores it when it finishes.
        /// </summary>
        private string mListStartSign = "";
        /// <summary>
        /// Empty means the document has no file yet, and the title then shows DefaultFileName.
        /// </summary>
        private string mCurrentFileName = string.Empty;

        /// <summary>
        /// The combo is filled in value order, so a value cast to int equals its index in
        /// CB_Header; the selection handler relies on this when it sets SelectedIndex from a font
        /// size.
        /// </summary>
        public enum Headers
        {
            None = 0,
            Header1 = 1,
            Header2 = 2,
            Header3 = 3,
            Header4 = 4,
            Header5 = 5,
            Header6 = 6
        }

        /// <summary>
        /// Kept in Hyperlink.Tag, written by name to the saved XML and read back with Enum.Parse,
        /// so renaming a member stops older files from loading. Each member maps to its own link
        /// prefix in the wiki output.
        /// </summary>
        public enum URLTypes
        {
            WebLink,
            InternalFileLink,
            ImageLink,
            InternalPageLink,
            InternalDiscussionLink,
            InternalReleaseLink,
            InternalWorkItemLink
        }

        /// <summary>
        /// The setter keeps the change marker in the window title in step with the flag.
        /// </summary>
        private bool DocumentChanged
        {
            get
            {
                return mDocumentChanged;
            }
            set
            {
                mDocumentChanged = value;
                UpdateTitle();
            }
        }

        /// <summary>
        /// The setter refreshes the title so it shows the new file name.
        /// </summary>
        private string CurrentFileName
        {
            get
            {
                return mCurrentFileName;
            }
            set
            {
                mCurrentFileName = value;
                UpdateTitle();
            }
        }

        public MainWindow()
        {
            // The combos filled below are declared in the XAML that this call loads, so it has to
            // run first.
            this.InitializeComponent();

            // Header Combo füllen
            foreach (Headers h in Enum.GetValues(typeof(Headers)))
            {
                CB_Header.Items.Add(h);
            }
            CB_Header.SelectedIndex = 0;

            // URL Types Combo füllen
            foreach (URLTypes U in Enum.GetValues(typeof(URLTypes)))
            {
                CB_URLType.Items.Add(U);
            }
            CB_URLType.SelectedIndex = 0;

            // Code Types Combo füllen
            foreach (FormattedCode.CodeTypes C in Enum.GetValues(typeof(FormattedCode.CodeTypes)))
            {
                CB_CodeTypes.Items.Add(C);
            }
            // Code blocks default to C#, the same language CodeTypeToString falls back to.
            CB_CodeTypes.SelectedItem = FormattedCode.CodeTypes.Csharp;

            // Languages f. SpellCheck füllen
            foreach (CultureInfo CI in InputLanguageManager.Current.AvailableInputLanguages)
            {
                // Entries are display names; the language handlers and the selection handler map
                // between these names and cultures, so all of them must use the same DisplayName
                // strings.
                CB_SpellCheckLanguage.Items.Add(CI.DisplayName);
            }
            CB_SpellCheckLanguage.SelectedItem = InputLanguageManager.Current.CurrentInputLanguage.DisplayName;

            // Destination Translate Languages
            foreach (CultureInfo CI in CultureInfo.GetCultures(CultureTypes.NeutralCultures))
            {
                CB_DestTanslationLanguage.Items.Add(CI.DisplayName);
            }
            // The list holds neutral cultures, so a specific UI culture preselects its parent.
            CB_DestTanslationLanguage.SelectedItem = (CultureInfo.CurrentUICulture.IsNeutralCulture ? CultureInfo.CurrentUICulture : CultureInfo.CurrentUICulture.Parent).DisplayName;

            UpdateTitle();
            mDocumentChanged = false;

            // The file association starts the program with the document's path as its argument.
            string[] xArgs = Environment.GetCommandLineArgs();
            if (xArgs.Length > 1)
            {
                // Load throws if the path does not exist or the file is not a saved document, and
                // nothing here catches that.
                Load(xArgs[1]);
            }
        }
        /// <summary>
        /// Serialises an element and its children into an XElement tree, recursing into each child
        /// in document order; XMLToElement reads the same element and attribute names back. A type
        /// without a branch yields null, and XElement.Add ignores null, so such content, e.g. a UI
        /// container, is left out of the saved file.
        /// </summary>
        private XElement ElementsToXML(FrameworkContentElement pFrameworkContentElement)
        {
            XElement xCreatedElement = null;

            if (pFrameworkContentElement is TextElement)
            {
                if (pFrameworkContentElement is Block)
                {
                    if (pFrameworkContentElement is FormattedCode)
                    {
                        FormattedCode xFormattedCode = (FormattedCode)pFrameworkContentElement;
                        // The code format is stored by enum name and parsed back with Enum.Parse
                        // on load.
                        xCreatedElement = new XElement("FormattedCode", new XAttribute("Format", xFormattedCode.CodeFormat));
                        foreach (Inline xInline in xFormattedCode.Inlines)
                        {
                            xCreatedElement.Add(ElementsToXML(xInline));
                        }
                    }
                    else if (pFrameworkContentElement is List)
                    {
                        List xList = (List)pFrameworkContentElement;
                        // MarkerStyle is stored by enum name, e.g. "Decimal" or "Disc"; the wiki
                        // conversion turns Decimal into "#" and every other style into "*".
                        xCreatedElement = new XElement("List", new XAttribute("Type", xList.MarkerStyle));
                        foreach (ListItem xListItem in xList.ListItems)
                        {
                            xCreatedElement.Add(ElementsToXML(xListItem));
                        }
                    }
                    else if (pFrameworkContentElement is Paragraph)
                    {
                        Paragraph xParagraph = (Paragraph)pFrameworkContentElement;
                        xCreatedElement = new XElement("Paragraph");
                        foreach (Inline xInline in xParagraph.Inlines)
                        {
                            xCreatedElement.Add(ElementsToXML(xInline));
                        }
                    }
                    else if (pFrameworkContentElement is Section)
                    {
                        Section xSection = (Section)pFrameworkContentElement;
                        xCreatedElement = new XElement("Section");
                        foreach (Block xBlock in xSection.Blocks)
                        {
                            xCreatedElement.Add(ElementsToXML(xBlock));
                        }
                    }
                    else if (pFrameworkContentElement is Table)
                    {
                        Table xTable = (Table)pFrameworkContentElement;
                        xCreatedElement = new XElement("Table");
                        foreach (TableRowGroup xTRG in xTable.RowGroups)
                        {
                            xCreatedElement.Add(ElementsToXML(xTRG));
                        }
                    }
                }
                else if (pFrameworkContentElement is Inline)
                {
                    if (pFrameworkContentElement is LineBreak)
                    {
                        xCreatedElement = new XElement("LineBreak");
                    }
                    else if (pFrameworkContentElement is Run)
                    {
                        Run xRun = (Run)pFrameworkContentElement;
                        xCreatedElement = new XElement("Run");
                        // Only formatting the wiki output can express is kept: bold, italic,
                        // underline, strikethrough, superscript, subscript, size and language.
                        // Other run properties, such as colour, are not saved.
                        if (xRun.FontWeight == FontWeights.Bold)
                        {
                            xCreatedElement.Add(new XAttribute("Bold", true));
                        }
                        if (xRun.FontStyle == FontStyles.Italic)
                        {
                            xCreatedElement.Add(new XAttribute("Italic", true));
                        }
                        foreach (TextDecoration xTextDeco in xRun.TextDecorations)
                        {
                            // Decorations are compared by location only, so any decoration drawn
                            // at the underline position is saved as an underline.
                            if (xTextDeco.Location == TextDecorations.Underline[0].Location)
                            {
                                xCreatedElement.Add(new XAttribute("Underline", true));
                            }
                            if (xTextDeco.Location == TextDecorations.Strikethrough[0].Location)
                            {
                                xCreatedElement.Add(new XAttribute("Strikethrough", true));
                            }
                        }
                        // Superscript and Subscript are two values of the same property, so at
                        // most one of these two attributes is written.
                        if ((FontVariants)xRun.GetValue(Typography.VariantsProperty) == FontVariants.Superscript)
                        {
                            xCreatedElement.Add(new XAttribute("Superscript", true));
                        }
                        if ((FontVariants)xRun.GetValue(Typography.VariantsProperty) == FontVariants.Subscript)
                        {
                            xCreatedElement.Add(new XAttribute("Subscript", true));
                        }
                        // FontSize carries the header level; XAttribute writes the double in
                        // invariant form, which XMLToElement parses back with InvariantCulture.
                        xCreatedElement.Add(new XAttribute("FontSize", xRun.FontSize));
                        // Translate takes the first two letters of this tag as the source
                        // language, so it has to survive a save and reload.
                        xCreatedElement.Add(new XAttribute("Lang", xRun.Language.IetfLanguageTag));
                        xCreatedElement.Add(new XAttribute("Text", xRun.Text));
                    }
                    else if (pFrameworkContentElement is Span)
                    {
                        // Bold, Hyperlink, Italic and Underline all derive from Span, so they are
                        // told apart inside this branch and share the child loop below.
                        if (pFrameworkContentElement is Bold)
                        {
                            xCreatedElement = new XElement("Bold");
                        }
                        else if (pFrameworkContentElement is Hyperlink)
                        {
                            Hyperlink xHyperlink = (Hyperlink)pFrameworkContentElement;
                            // A link without a Tag, such as one from pasted content, is saved as a
                            // WebLink; Url holds the original, unescaped string.
                            xCreatedElement = new XElement("Hyperlink", new XAttribute("Type", xHyperlink.Tag != null ? (URLTypes)xHyperlink.Tag : URLTypes.WebLink), new XAttribute("Url", xHyperlink.NavigateUri.OriginalString));
                        }
                        else if (pFrameworkContentElement is Italic)
                        {
                            xCreatedElement = new XElement("Italic");
                        }
                        else if (pFrameworkContentElement is Underline)
                        {
                            xCreatedElement = new XElement("Underline");
                        }
                        else
                        {
                            // A plain span, e.g. from pasted rich text, keeps its inlines.
                            xCreatedElement = new XElement("Span");
                        }
                        foreach (Inline xInline in ((Span)pFrameworkContentElement).Inlines)
                        {
                            xCreatedElement.Add(ElementsToXML(xInline));
                        }
                    }
                }
                else if (pFrameworkContentElement is ListItem)
                {
                    ListItem xListItem = (ListItem)pFrameworkContentElement;
                    xCreatedElement = new XElement("ListItem");
                    foreach (Block xBlock in xListItem.Blocks)
                    {
                        xCreatedElement.Add(ElementsToXML(xBlock));
                    }
                }
                else if (pFrameworkContentElement is TableCell)
                {
                    TableCell xTC = (TableCell)pFrameworkContentElement;
                    xCreatedElement = new XElement("TableCell");
                    foreach (Block xBlock in xTC.Blocks)
                    {
                        xCreatedElement.Add(ElementsToXML(xBlock));
                    }
                }
                else if (pFrameworkContentElement is TableRow)
                {
                    TableRow xTR = (TableRow)pFrameworkContentElement;
                    xCreatedElement = new XElement("TableRow");
                    foreach (TableCell xTC in xTR.Cells)
                    {
                        xCreatedElement.Add(ElementsToXML(xTC));
                    }
                }
                else if (pFrameworkContentElement is TableRowGroup)
                {
                    TableRowGroup xTRG = (TableRowGroup)pFrameworkContentElement;
                    xCreatedElement = new XElement("TableRowGroup");
                    foreach (TableRow xTR in xTRG.Rows)
                    {
                        xCreatedElement.Add(ElementsToXML(xTR));
                    }
                }
            }
            else if (pFrameworkContentElement is FlowDocument)
            {
                FlowDocument xFlowDocument = (FlowDocument)pFrameworkContentElement;
                xCreatedElement = new XElement("FlowDocument");
                foreach (Block xBlock in xFlowDocument.Blocks)
                {
                    xCreatedElement.Add(ElementsToXML(xBlock));
                }
            }
            return xCreatedElement;
        }

        /// <summary>
        /// Rebuilds an element tree from XML written by ElementsToXML. Children are converted
        /// first, depth first, and then added to the new element, so each subtree is complete
        /// before its parent exists. Names are matched case-insensitively, and an unknown name
        /// yields null.
        /// </summary>
        private FrameworkContentElement XMLToElement(XElement pXML)
        {
            FrameworkContentElement xElement = null;
            List<FrameworkContentElement> xChildren = new List<FrameworkContentElement>();
            foreach (XElement xE in pXML.Elements())
            {
                xChildren.Add(XMLToElement(xE));
            }

            // A missing required attribute (Format, Type, FontSize, Text, Url) makes .Value throw
            // NullReferenceException, and a value that is no enum member makes Enum.Parse throw
            // ArgumentException.
            switch (pXML.Name.LocalName.ToLower())
            {
                case "formattedcode":
                    FormattedCode xCode = new FormattedCode();
                    xCode.Inlines.AddRange(xChildren);
                    xElement = xCode;
                    xCode.CodeFormat = (FormattedCode.CodeTypes)Enum.Parse(typeof(FormattedCode.CodeTypes), pXML.Attribute("Format").Value);
                    break;
                case "list":
                    List xList = new List();
                    xList.ListItems.AddRange(xChildren);
                    xElement = xList;
                    xList.MarkerStyle = (TextMarkerStyle)Enum.Parse(typeof(TextMarkerStyle), pXML.Attribute("Type").Value);
                    break;
                case "paragraph":
                    Paragraph xPara = new Paragraph();
                    xPara.Inlines.AddRange(xChildren);
                    xElement = xPara;
                    break;
                case "section":
                    Section xSec = new Section();
                    xSec.Blocks.AddRange(xChildren);
                    xElement = xSec;
                    break;
                case "table":
                    Table xTable = new Table();
                    // The foreach casts each child, so a Table whose children are not all
                    // TableRowGroup elements throws InvalidCastException; rows and row groups
                    // below follow the same rule.
                    foreach (TableRowGroup xRowGroup in xChildren)
                    {
                        xTable.RowGroups.Add(xRowGroup);
                    }
                    xElement = xTable;
                    break;
                case "linebreak":
                    xElement = new LineBreak();
                    break;
                case "run":
                    Run xRun = new Run();
                    xElement = xRun;
                    // These flags count by their presence only; their value, always written as
                    // true, is not read.
                    if (pXML.Attribute("Bold") != null)
                    {
                        xRun.FontWeight = FontWeights.Bold;
                    }
                    if (pXML.Attribute("Italic") != null)
                    {
                        xRun.FontStyle = FontStyles.Italic;
                    }
                    if (pXML.Attribute("Underline") != null)
                    {
                        xRun.TextDecorations.Add(TextDecorations.Underline);
                    }
                    if (pXML.Attribute("Strikethrough") != null)
                    {
                        xRun.TextDecorations.Add(TextDecorations.Strikethrough);
                    }
                    if (pXML.Attribute("Superscript") != null)
                    {
                        xRun.SetValue(Typography.VariantsProperty, FontVariants.Superscript);
                    }
                    if (pXML.Attribute("Subscript") != null)
                    {
                        // If both flags are present, Subscript is set last and wins.
                        xRun.SetValue(Typography.VariantsProperty, FontVariants.Subscript);
                    }
                    if (pXML.Attribute("Lang") != null)
                    {
                        // Lang is optional; without it the run keeps its default language.
                        xRun.Language = XmlLanguage.GetLanguage(pXML.Attribute("Lang").Value);
                    }
                    // FontSize and Text must be present, unlike the optional flags above.
                    xRun.FontSize = double.Parse(pXML.Attribute("FontSize").Value, CultureInfo.InvariantCulture);
                    xRun.Text = pXML.Attribute("Text").Value;
                    break;
                case "bold":
                    Bold xBold = new Bold();
                    xBold.Inlines.AddRange(xChildren);
                    xElement = xBold;
                    break;
                case "hyperlink":
                    Hyperlink xHyperlink = new Hyperlink();
                    xHyperlink.Inlines.AddRange(xChildren);
                    xHyperlink.Tag = Enum.Parse(typeof(URLTypes), pXML.Attribute("Type").Value);
                    xHyperlink.NavigateUri = new Uri(pXML.Attribute("Url").Value, UriKind.RelativeOrAbsolute);
                    xElement = xHyperlink;
                    break;
                case "italic":
                    Italic xItalic = new Italic();
                    xItalic.Inlines.AddRange(xChildren);
                    xElement = xItalic;
                    break;
                case "underline":
                    Underline xUnderline = new Underline();
                    xUnderline.Inlines.AddRange(xChildren);
                    xElement = xUnderline;
                    break;
                case "span":
                    Span xSpan = new Span();
                    xSpan.Inlines.AddRange(xChildren);
                    xElement = xSpan;
                    break;
                case "listitem":
                    ListItem xLI = new ListItem();
                    xLI.Blocks.AddRange(xChildren);
                    xElement = xLI;
                    break;
                case "tablecell":
                    TableCell xTC = new TableCell();
                    xTC.Blocks.AddRange(xChildren);
                    // Borders are not saved, so every loaded cell gets the same black border of
                    // width 1 that B_AddTable gives new cells.
                    xTC.BorderBrush = Brushes.Black;
                    xTC.BorderThickness = new Thickness(1);
                    xElement = xTC;
                    break;
                case "tablerow":
                    TableRow xTR = new TableRow();
                    foreach (TableCell xCell in xChildren)
                    {
                        xTR.Cells.Add(xCell);
                    }
                    xElement = xTR;
                    break;
                case "tablerowgroup":
                    TableRowGroup xTRG = new TableRowGroup();
                    foreach (TableRow xRow in xChildren)
                    {
                        xTRG.Rows.Add(xRow);
                    }
                    xElement = xTRG;
                    break;
                case "flowdocument":
                    FlowDocument xFlowDoc = new FlowDocument();
                    xFlowDoc.Blocks.AddRange(xChildren);
                    xElement = xFlowDoc;
                    break;
            }
            return xElement;
        }
        /// <summary>
        /// Translates every run below the element in place, one connector call per run. Code blocks
        /// and line breaks stay unchanged. The return value is the element itself only for a
        /// FormattedCode and null in all other cases, and B_Translate does not use it.
        /// </summary>
        private FrameworkContentElement Translate(FrameworkContentElement pFrameworkContentElement, GoogleTranslateConnector pTranslateEngine, string pDestLanguage)
        {
            FrameworkContentElement xElement = null;
            if (pFrameworkContentElement is TextElement)
            {
                if (pFrameworkContentElement is Block)
                {
                    if (pFrameworkContentElement is FormattedCode)
                    {
                        xElement = pFrameworkContentElement;
                    }
                    else if (pFrameworkContentElement is List)
                    {
                        // Each loop walks a copy of the child collection, so changes to the live
                        // collection during the walk do not disturb enumeration.
                        foreach (ListItem xLI in new List<ListItem>(((List)pFrameworkContentElement).ListItems))
                        {
                            Translate(xLI, pTranslateEngine, pDestLanguage);
                        }
                    }
                    else if (pFrameworkContentElement is Paragraph)
                    {
                        foreach (Inline xInline in new List<Inline>(((Paragraph)pFrameworkContentElement).Inlines))
                        {
                            Translate(xInline, pTranslateEngine, pDestLanguage);
                        }
                    }
                    else if (pFrameworkContentElement is Section)
                    {
                        foreach (Block xBlock in new List<Block>(((Section)pFrameworkContentElement).Blocks))
                        {
                            Translate(xBlock, pTranslateEngine, pDestLanguage);
                        }
                    }
                    else if (pFrameworkContentElement is Table)
                    {
                        foreach (TableRowGroup xTRG in new List<TableRowGroup>(((Table)pFrameworkContentElement).RowGroups))
                        {
                            Translate(xTRG, pTranslateEngine, pDestLanguage);
                        }
                    }
                }
                else if (pFrameworkContentElement is Inline)
                {
                    if (pFrameworkContentElement is LineBreak)
                    {
                        // Nichts zu tun
                    }
                    else if (pFrameworkContentElement is Run)
                    {
                        Run xRun = (Run)pFrameworkContentElement;
                        // The source language is the first two characters of the run's IETF tag,
                        // e.g. "de-DE" gives "de"; the destination is the neutral tag from
                        // B_Translate, e.g. "fr".
                        xRun.Text = pTranslateEngine.Translate(xRun.Text, xRun.Language.IetfLanguageTag.Substring(0, 2), pDestLanguage);
                        xRun.Language = XmlLanguage.GetLanguage(pDestLanguage); // Nach Übersetzen auf neue Sprache umstellen
                    }
                    else if (pFrameworkContentElement is Span)
                    {
                        foreach (Inline xInline in new List<Inline>(((Span)pFrameworkContentElement).Inlines))
                        {
                            Translate(xInline, pTranslateEngine, pDestLanguage);
                        }
                    }
                }
                else if (pFrameworkContentElement is ListItem)
                {
                    foreach (Block xBlock in new List<Block>(((ListItem)pFrameworkContentElement).Blocks))
                    {
                        Translate(xBlock, pTranslateEngine, pDestLanguage);
                    }
                }
                else if (pFrameworkContentElement is TableCell)
                {
                    foreach (Block xBlock in new List<Block>(((TableCell)pFrameworkContentElement).Blocks))
                    {
                        Translate(xBlock, pTranslateEngine, pDestLanguage);
                    }
                }
                else if (pFrameworkContentElement is TableRow)
                {
                    foreach (TableCell xTC in new List<TableCell>(((TableRow)pFrameworkContentElement).Cells))
                    {
                        Translate(xTC, pTranslateEngine, pDestLanguage);
                    }
                }
                else if (pFrameworkContentElement is TableRowGroup)
                {
                    foreach (TableRow xTR in new List<TableRow>(((TableRowGroup)pFrameworkContentElement).Rows))
                    {
                        Translate(xTR, pTranslateEngine, pDestLanguage);
                    }
                }
            }
            else if (pFrameworkContentElement is FlowDocument)
            {
                // For a FlowDocument the blocks come from the editor's current document, not from
                // the argument.
                foreach (Block xBlock in new List<Block>(RTB_Editor.Document.Blocks))
                {
                    Translate(xBlock, pTranslateEngine, pDestLanguage);
                }
            }
            return xElement;
        }

        /// <summary>
        /// Converts an element and its children to wiki markup by recursion, joining each child's
        /// text. pPlainText drops run formatting marks and masking; it is set for code blocks and
        /// link text. State in mListStartSign and mIsFirstTableRow carries across calls, so a
        /// conversion starts at the document with mListStartSign empty.
        /// </summary>
        private string TextElementToWikiText(FrameworkContentElement pFrameworkContentElement, bool pPlainText)
        {
            string xWikiText = string.Empty;
            if (pFrameworkContentElement is TextElement)
            {
                if (pFrameworkContentElement is Block)
                {
                    if (pFrameworkContentElement is FormattedCode)
                    {
                        string xCodeType = CodeTypeToString(((FormattedCode)pFrameworkContentElement).CodeFormat);
                        // Example: a C# block holding "int a;" becomes "{Code:c#}", a newline,
                        // "int a;", a newline, "{Code:c#}" and a newline. Inner runs are written
                        // as plain text, so formatting marks and masking never change the code.
                        xWikiText += string.Format("{{Code:{0}}}{1}", xCodeType, Environment.NewLine);
                        foreach (Inline xInline in ((FormattedCode)pFrameworkContentElement).Inlines)
                        {
                            xWikiText += TextElementToWikiText(xInline, true);
                        }
                        xWikiText += string.Format("{0}{{Code:{1}}}{0}", Environment.NewLine, xCodeType);
                    }
                    else if (pFrameworkContentElement is List)
                    {
                        List xList = (List)pFrameworkContentElement;
                        // A nested list starts on a new line because the enclosing list item's
                        // text comes before it on the same line.
                        if (mListStartSign.Length > 0)
                        {
                            xWikiText += Environment.NewLine;
                        }
                        if (xList.MarkerStyle == TextMarkerStyle.Decimal)
                        {
                            // Trim drops the trailing space of the outer prefix before the new
                            // marker is added, e.g. "# " becomes "#* " for a bullet list nested in
                            // a numbered one.
                            mListStartSign = mListStartSign.Trim() + "# ";
                        }
                        else
                        {
                            mListStartSign = mListStartSign.Trim() + "* ";
                        }

                        foreach (ListItem xLI in xList.ListItems)
                        {
                            xWikiText += TextElementToWikiText(xLI, pPlainText);
                        }
                        // Once the outermost list finishes (prefix of two characters or fewer),
                        // the prefix is cleared so the next top-level list starts fresh. A nested
                        // list drops its own marker, the last one, keeping the trailing space.
                        if (mListStartSign.Length <= 2)
                        {
                            mListStartSign = string.Empty;
                        }
                        else
                        {
                            // Example: "#* " with the character at index 1 removed becomes "# ",
                            // the prefix of the enclosing numbered list.
                            mListStartSign = mListStartSign.Remove(mListStartSign.Length - 2, 1);
                        }
                    }
                    else if (pFrameworkContentElement is Paragraph)
                    {
                        foreach (Inline xInline in ((Paragraph)pFrameworkContentElement).Inlines)
                        {
                            xWikiText += TextElementToWikiText(xInline, pPlainText);
                        }
                        // nur bei Paragraphen in der Root Umbruch einfügen
                        if (((Paragraph)pFrameworkContentElement).Parent is FlowDocument)
                        {
                            xWikiText += Environment.NewLine;
                        }
                        else
                        {
                            // Inside a list item or a table cell the space keeps the text on one
                            // line, which the list and table syntax need.
                            xWikiText += " ";
                        }
                    }
                    else if (pFrameworkContentElement is Section)
                    {
                        foreach (Block xBlock in ((Section)pFrameworkContentElement).Blocks)
                        {
                            xWikiText += TextElementToWikiText(xBlock, pPlainText);
                        }
                        // A section ends with an extra newline, separating it from the block that
                        // follows.
                        xWikiText += Environment.NewLine;
                    }
                    else if (pFrameworkContentElement is Table)
                    {
                        // Reset here so each table writes its first row as a header row, even
                        // after an earlier table.
                        mIsFirstTableRow = true;
                        foreach (TableRowGroup xTRG in ((Table)pFrameworkContentElement).RowGroups)
                        {
                            xWikiText += TextElementToWikiText(xTRG, pPlainText);
                        }
                        xWikiText += Environment.NewLine;
                    }
                }
                else if (pFrameworkContentElement is Inline)
                {
                    if (pFrameworkContentElement is LineBreak)
                    {
                        xWikiText += Environment.NewLine;
                    }
                    else if (pFrameworkContentElement is Run)
                    {
                        string xFormatStart = string.Empty;
                        string xFormatEnd = string.Empty;

                        Run xRun = (Run)pFrameworkContentElement;
                        if (xRun.FontWeight == FontWeights.Bold)
                        {
                            // Opening marks are appended and closing marks prepended, so they
                            // nest: a bold italic run "Hi" becomes "*_Hi_*".
                            xFormatStart += "*";
                            xFormatEnd = "*" + xFormatEnd;
                        }
                        if (xRun.FontStyle == FontStyles.Italic)
                        {
                            xFormatStart += "_";
                            xFormatEnd = "_" + xFormatEnd;
                        }
                        foreach (TextDecoration xTextDeco in xRun.TextDecorations)
                        {
                            if (xTextDeco.Location == TextDecorations.Underline[0].Location)
                            {
                                xFormatStart += "+";
                                xFormatEnd = "+" + xFormatEnd;
                            }
                            if (xTextDeco.Location == TextDecorations.Strikethrough[0].Location)
                            {
                                xFormatStart += "~~";
                                xFormatEnd = "~~" + xFormatEnd;
                            }
                        }
                        if ((FontVariants)xRun.GetValue(Typography.VariantsProperty) == FontVariants.Superscript)
                        {
                            xFormatStart += "^^";
                            xFormatEnd = "^^" + xFormatEnd;
                        }
                        if ((FontVariants)xRun.GetValue(Typography.VariantsProperty) == FontVariants.Subscript)
                        {
                            xFormatStart += ",,";
                            xFormatEnd = ",," + xFormatEnd;
                        }
                        // check for chars that break the formatting and mask
                        if (xRun.Text.Where(C => "*_+~^,-/{!\"#|<>:".Contains(C)).Count() > 0)
                        {
                            xFormatStart += "{\"";
                            xFormatEnd = "\"}" + xFormatEnd;
                        }
                        // A size above 13 becomes a header prefix of length 8 - (size - 13) / 2:
                        // PadLeft fills that length with '!' before the space, so 25 gives "! "
                        // (Header1) and 15 gives "!!!!!! " (Header6). The prefix is written in
                        // plain-text mode too.
                        if (xRun.FontSize > 13) // Default
                        {
                            xWikiText += " ".PadLeft(Convert.ToInt32(8 - ((xRun.FontSize - 13) / 2)), '!');
                        }
                        // Plain-text mode writes the text alone, without formatting marks or
                        // masking.
                        if (pPlainText)
                        {
                            xWikiText += xRun.Text;
                        }
                        else
                        {
                            xWikiText += xFormatStart + xRun.Text + xFormatEnd;
                        }
                    }
                    else if (pFrameworkContentElement is Span)
                    {
                        string xFormatStart = string.Empty;
                        string xFormatEnd = string.Empty;
                        // Kept in a local so a Hyperlink switches only its own children to plain
                        // text, not its siblings.
                        bool xPlainText = pPlainText;
                        if (pFrameworkContentElement is Bold)
                        {
                            xFormatStart = xFormatEnd = "*";
                        }
                        else if (pFrameworkContentElement is Hyperlink)
                        {
                            Hyperlink xHyperlink = (Hyperlink)pFrameworkContentElement;
                            if (xHyperlink.Tag != null)
                            {
                                // Example: an InternalPageLink with text "Home" and Uri "About"
                                // becomes "[Home|About]"; a WebLink with the same text gets
                                // "[url:Home|" followed by its address and "]".
                                switch ((URLTypes)xHyperlink.Tag)
                                {
                                    case URLTypes.WebLink:
                                        {
                                            xFormatStart = "[url:";
                                            break;
                                        }
                                    case URLTypes.InternalFileLink:
                                        {
                                            xFormatStart = "[file:";
                                            break;
                                        }
                                    case URLTypes.ImageLink:
                                        {
                                            xFormatStart = "[image:";
                                            break;
                                        }
                                    case URLTypes.InternalPageLink:
                                        {
                                            xFormatStart = "[";
                                            break;
                                        }
                                    case URLTypes.InternalReleaseLink:
                                        {
                                            xFormatStart = "[release:";
                                            break;
                                        }
                                    case URLTypes.InternalWorkItemLink:
                                        {
                                            xFormatStart = "[workitem:";
                                            break;
                                        }
                                    case URLTypes.InternalDiscussionLink:
                                        {
                                            xFormatStart = "[discussion:";
                                            break;
                                        }
                                    default:
                                        {
                                            xFormatStart = "[url:";
                                            break;
                                        }
                                }
                            }
                            else
                            {
                                xFormatStart = "[url:";
                            }
                            xFormatEnd = string.Format("|{0}]", xHyperlink.NavigateUri.OriginalString);
                            // Link text is written as plain text, so formatting marks cannot break
                            // the bracket syntax.
                            xPlainText = true;
                        }
                        else if (pFrameworkContentElement is Italic)
                        {
                            xFormatStart = xFormatEnd = "_";
                        }
                        else if (pFrameworkContentElement is Underline)
                        {
                            xFormatStart = xFormatEnd = "+";
                        }
                        xWikiText += xFormatStart;
                        foreach (Inline xInline in ((Span)pFrameworkContentElement).Inlines)
                        {
                            xWikiText += TextElementToWikiText(xInline, xPlainText);
                        }
                        xWikiText += xFormatEnd;
                    }
                }
                else if (pFrameworkContentElement is ListItem)
                {
                    // Each item starts with the prefix for its nesting depth, e.g. "#* " for a
                    // bullet item inside a numbered list.
                    xWikiText += mListStartSign;
                    foreach (Block xBlock in ((ListItem)pFrameworkContentElement).Blocks)
                    {
                        xWikiText += TextElementToWikiText(xBlock, pPlainText);
                    }
                    // Falls kein NewLine am Schluß wird NewLine angehängt
                    if (!xWikiText.EndsWith(Environment.NewLine))
                    {
                        xWikiText += Environment.NewLine;
                    }
                }
                else if (pFrameworkContentElement is TableCell)
                {
                    foreach (Block xBlock in ((TableCell)pFrameworkContentElement).Blocks)
                    {
                        xWikiText += TextElementToWikiText(xBlock, pPlainText);
                    }
                }
                else if (pFrameworkContentElement is TableRow)
                {
                    string xDeli1 = string.Empty;
                    string xDeli2 = string.Empty;
                    // The first row puts "|| " before each cell and ends with "||", later rows use
                    // "| " and "|". Example: a first row with cells "a" and "b", whose paragraphs
                    // each end with a space, gives "|| a  || b  ||".
                    if (mIsFirstTableRow)
                    {
                        xDeli1 = "|| ";
                        xDeli2 = "||";
                    }
                    else
                    {
                        xDeli1 = "| ";
                        xDeli2 = "|";
                    }
                    foreach (TableCell xTC in ((TableRow)pFrameworkContentElement).Cells)
                    {
                        xWikiText += xDeli1 + TextElementToWikiText(xTC, pPlainText) + " ";
                    }
                    xWikiText += xDeli2;
                    mIsFirstTableRow = false;
                }
                else if (pFrameworkContentElement is TableRowGroup)
                {
                    foreach (TableRow xTR in ((TableRowGroup)pFrameworkContentElement).Rows)
                    {
                        // Each row then ends its own line.
                        xWikiText += TextElementToWikiText(xTR, pPlainText) + Environment.NewLine;
                    }
                }
            }
            else if (pFrameworkContentElement is FlowDocument)
            {
                // As in Translate, the blocks come from the editor's document, not from the
                // argument.
                foreach (Block xBlock in RTB_Editor.Document.Blocks)
                {
                    xWikiText += TextElementToWikiText(xBlock, pPlainText);
                }
            }
            return xWikiText;
        }
        /// <summary>
        /// Maps a code type to the language name used in the {Code:...} tags; any value not listed
        /// falls back to "c#".
        /// </summary>
        private string CodeTypeToString(FormattedCode.CodeTypes pType)
        {
            switch (pType)
            {
                case FormattedCode.CodeTypes.ASHX: return "ashx";
                case FormattedCode.CodeTypes.ASPX_Csharp: return "aspx c#";
                case FormattedCode.CodeTypes.ASPX_VBNET: return "aspx vb.net";
                case FormattedCode.CodeTypes.Cpp: return "c++";
                case FormattedCode.CodeTypes.Csharp: return "c#";
                case FormattedCode.CodeTypes.CSS: return "css";
                case FormattedCode.CodeTypes.HTML: return "html";
                case FormattedCode.CodeTypes.JAVA: return "java";
                case FormattedCode.CodeTypes.JAVASCRIPT: return "javascript";
                case FormattedCode.CodeTypes.PHP: return "php";
                case FormattedCode.CodeTypes.SQL: return "sql";
                case FormattedCode.CodeTypes.VBNET: return "vb.net";
                case FormattedCode.CodeTypes.XML: return "xml";
            }
            return "c#";
        }
        private void UpdateTitle()
        {
            // Example: for a file named Page.CoPlWikiDoc with unsaved changes the title is
            // "Page.CoPlWikiDoc* - Codeplex WikiEditor - " followed by the assembly version; only
            // the file name, not the path, is shown.
            Title = string.Format("{2} - {0} - {1}", "Codeplex WikiEditor", Assembly.GetExecutingAssembly().GetName().Version.ToString(), string.Format("{0}{1}", string.IsNullOrEmpty(mCurrentFileName) ? DefaultFileName : new FileInfo(mCurrentFileName).Name, mDocumentChanged ? "*" : ""));
        }

        /// <summary>
        /// Applies the chosen header level to the selection as a font size; the wiki conversion
        /// later turns that size back into a "!" prefix.
        /// </summary>
        private void CB_Header_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selection handler sets index -1 for mixed sizes, which gives a null item;
            // returning here keeps that from applying any size.
            if (CB_Header.SelectedItem == null)
            {
                return;
            }

            double xFontsize = 13;
            switch ((Headers)CB_Header.SelectedItem)
            {
                case Headers.Header1:
                    {
                        // Sizes are relative to the window's FontSize; the selection handler and
                        // the wiki conversion expect 15 to 25 in steps of 2, which these give when
                        // FontSize is 13.
                        xFontsize = FontSize + 12;
                        break;
                    }
                case Headers.Header2:
                    {
                        xFontsize = FontSize + 10;
                        break;
                    }
                case Headers.Header3:
                    {
                        xFontsize = FontSize + 8;
                        break;
                    }
                case Headers.Header4:
                    {
                        xFontsize = FontSize + 6;
                        break;
                    }
                case Headers.Header5:
                    {
                        xFontsize = FontSize + 4;
                        break;
                    }
                case Headers.Header6:
                    {
                        xFontsize = FontSize + 2;
                        break;
                    }
                case Headers.None:
                    {
                        // None resets to the fixed default of 13, which the wiki conversion writes
                        // without a header prefix.
                        xFontsize = 13;
                        break;
                    }
            }
            RTB_Editor.Selection.ApplyPropertyValue(TextElement.FontSizeProperty, xFontsize);
        }

        private void B_ConvertToWiki_Click(object sender, RoutedEventArgs e)
        {
            // A fresh conversion starts at the root; mListStartSign is empty here because every
            // list restores it when it ends.
            string xWikiText = TextElementToWikiText(RTB_Editor.Document, false);
            // IsChecked is a nullable bool, so only an explicit false adds the footer, a
            // horizontal rule followed by a credit link.
            if (CB_RemoveWikiEditorFooter.IsChecked == false)
            {
                xWikiText += string.Format("{0}----{0}This WikiPage was created with [url:Codeplex WikiEditor|http://wikieditor.example]", Environment.NewLine);
            }
            TB_WikiText.Text = xWikiText;
        }

        private void B_AddTable_Click(object sender, RoutedEventArgs e)
        {
            // The table goes into the block collection that holds the caret's paragraph; outside a
            // supported container nothing is inserted.
            BlockCollection xBC = GetNextBlockCollection(RTB_Editor.Selection.End.Paragraph);
            if (xBC == null)
            {
                return;
            }
            Table xTable = new Table();
            xTable.BorderBrush = Brushes.Black;
            xTable.BorderThickness = new Thickness(1);
            TableRowGroup xRG = new TableRowGroup();

            // Row and cell counts are parsed from the text boxes at each loop test; non-numeric
            // text throws FormatException, and zero or a negative number gives no rows or cells.
            for (int i = 0; i < Convert.ToInt32(TB_TableRows.Text); i++)
            {
                TableRow xTR = new TableRow();
                for (int x = 0; x < Convert.ToInt32(TB_TableCells.Text); x++)
                {
                    xTR.Cells.Add(new TableCell(new Paragraph()) { BorderBrush = Brushes.Black, BorderThickness = new Thickness(1) });
                }
                xRG.Rows.Add(xTR);
            }
            xTable.RowGroups.Add(xRG);

            // A line break is inserted at the caret first, then the table after the caret's
            // paragraph and an empty paragraph after the table, giving a place to keep typing
            // below it.
            RTB_Editor.Selection.Start.InsertLineBreak();
            xBC.InsertAfter(RTB_Editor.Selection.Start.Paragraph, xTable);
            xBC.InsertAfter(xTable, new Paragraph());
        }

        /// <summary>
        /// Walks up the parent chain from the caret until it finds a TableRow and appends one
        /// bordered cell to that row only. Outside a table the walk ends at the document, whose
        /// parent is the editor control, and nothing changes.
        /// </summary>
        private void AddCellToTable(FrameworkContentElement pParent)
        {
            if (pParent == null)
            {
                return;
            }
            if (pParent is TableRow)
            {
                ((TableRow)pParent).Cells.Add(new TableCell(new Paragraph()) { BorderBrush = Brushes.Black, BorderThickness = new Thickness(1) });
            }
            else if (pParent.Parent is FrameworkContentElement)
            {
                AddCellToTable((FrameworkContentElement)pParent.Parent);
            }
        }

        private void B_AddColumn_Click(object sender, RoutedEventArgs e)
        {
            // Without a paragraph at the caret there is nothing to start the walk from.
            if (RTB_Editor.Selection.Start.Paragraph == null)
            {
                return;
            }
            AddCellToTable((FrameworkContentElement)RTB_Editor.Selection.Start.Paragraph.Parent);
        }

        private void B_Load_Click(object sender, RoutedEventArgs e)
        {
            // Cancelling the unsaved-changes prompt or its save dialog stops the open.
            if (!CheckUnsaved()) { return; }

            OpenFileDialog xOFD = new OpenFileDialog();
            xOFD.DefaultExt = ".CoPlWikiDoc";
            xOFD.Filter = "Codeplex Wiki Document (.CoPlWikiDoc)|*.CoPlWikiDoc";
            if (xOFD.ShowDialog() == true)
            {
                Load(xOFD.FileName);
            }

        }

        /// <summary>
        /// Reads a .CoPlWikiDoc file into the editor; used by Open and by the start with a path.
        /// </summary>
        private void Load(string pFileName)
        {
            // FileMode.Open throws if the file does not exist; the root element must be named
            // FlowDocument, otherwise Element returns null and the conversion fails.
            using (FileStream xFS = new FileStream(pFileName, FileMode.Open))
            {
                XDocument xXML = XDocument.Load(xFS);
                RTB_Editor.Document = (FlowDocument)XMLToElement(xXML.Element("FlowDocument"));
            }

            // Cleared after the document swap so the loaded document starts unchanged; the wiki
            // and link text boxes are emptied because they belonged to the previous document.
            DocumentChanged = false;
            CurrentFileName = pFileName;
            TB_WikiText.Text = string.Empty;
            TB_URL.Text = string.Empty;
            TB_Text.Text = string.Empty;
        }

        /// <summary>
        /// Writes the editor document to the current file, asking for a name first when there is
        /// none or it equals DefaultFileName. Callers learn whether it saved only through
        /// mDocumentChanged, which stays true when the dialog is cancelled.
        /// </summary>
        private void Save()
        {

            bool xDoSave = true;
            string xFileName = mCurrentFileName;
            if (string.IsNullOrEmpty(mCurrentFileName) || mCurrentFileName == DefaultFileName)
            {
                SaveFileDialog xSFD = new SaveFileDialog();
                xSFD.FileName = DefaultFileName;
                xSFD.DefaultExt = ".CoPlWikiDoc";
                xSFD.Filter = "Codeplex Wiki Document (.CoPlWikiDoc)|*.CoPlWikiDoc";
                if (xSFD.ShowDialog() != true)
                {
                    xDoSave = false;
                }
                xFileName = xSFD.FileName;
            }
            if (xDoSave)
            {
                // FileMode.Create replaces an existing file of the same name.
                using (FileStream xFS = new FileStream(xFileName, FileMode.Create))
                {
                    XDocument xXML = new XDocument(ElementsToXML(RTB_Editor.Document));
                    xXML.Save(xFS);
                }
                // The flag and the name change only after the write returns; an exception while
                // writing leaves both as they were.
                DocumentChanged = false;
                CurrentFileName = xFileName;
            }
        }

        private void B_Save_Click(object sender, RoutedEventArgs e)
        {
            Save();
        }

        /// <summary>
        /// Returns false when the user picks Cancel or cancels the save dialog, which callers use to
        /// abort New, Open or closing the window.
        /// </summary>
        private bool CheckUnsaved()
        {
            // True lets the caller go on: No discards the changes, Yes saves them first.
            bool xReturn = true;
            if (mDocumentChanged)
            {
                switch (MessageBox.Show("Unsaved now saving?", "Save", MessageBoxButton.YesNoCancel, MessageBoxImage.Question))
                {
                    case MessageBoxResult.No:
                        {
                            break;
                        }
                    case MessageBoxResult.Yes:
                        {
                            Save();
                            // A cancelled save dialog leaves the document unsaved.
                            xReturn = !mDocumentChanged;
                            break;
                        }
                    case MessageBoxResult.Cancel:
                        {
                            xReturn = false;
                            break;
                        }
                }
            }
            return xReturn;
        }

        private void B_AddURL_Click(object sender, RoutedEventArgs e)
        {
            // This constructor inserts the link at the caret; its text is TB_Text, or the URL
            // itself when TB_Text is empty.
            Hyperlink xHL = new Hyperlink(new Run(string.IsNullOrEmpty(TB_Text.Text) ? TB_URL.Text : TB_Text.Text), RTB_Editor.Selection.Start);
            xHL.NavigateUri = new Uri(TB_URL.Text, UriKind.RelativeOrAbsolute);
            // The URL type kept in Tag picks the link prefix in the wiki output and is saved with
            // the link.
            xHL.Tag = CB_URLType.SelectedItem;
        }
        private void B_InsertFormatedCode_Click(object sender, RoutedEventArgs e)
        {
            BlockCollection xBC = GetNextBlockCollection(RTB_Editor.Selection.End.Paragraph);
            if (xBC == null)
            {
                return;
            }
            FormattedCode xBlock = new FormattedCode();
            // The clipboard text goes in as one unformatted run, which the wiki conversion writes
            // unchanged between the {Code:...} tags.
            xBlock.Inlines.Add(new Run(Clipboard.GetText()));
            xBlock.CodeFormat = (FormattedCode.CodeTypes)CB_CodeTypes.SelectedItem;
            // Placed the same way as a new table: line break at the caret, the block after the
            // caret's paragraph, an empty paragraph after the block.
            RTB_Editor.Selection.Start.InsertLineBreak();
            xBC.InsertAfter(RTB_Editor.Selection.Start.Paragraph, xBlock);
            xBC.InsertAfter(xBlock, new Paragraph());
        }

        private void RTB_Editor_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Also raised by changes made from code, such as a font size applied through the
            // header combo.
            DocumentChanged = true;
        }

        /// <summary>
        /// Returns the block collection that directly holds pPara, so a new block can be placed
        /// next to it with InsertAfter. A null paragraph, or one whose parent is not among these
        /// five kinds, gives null.
        /// </summary>
        private BlockCollection GetNextBlockCollection(Paragraph pPara)
        {
            if (pPara == null)
            {
                return null;
            }

            DependencyObject xObj = pPara.Parent;
            BlockCollection xBC = null;
            if (xObj is FlowDocument)
            {
                xBC = ((FlowDocument)xObj).Blocks;
            }
            else if (xObj is Section)
            {
                xBC = ((Section)xObj).Blocks;
            }
            else if (xObj is AnchoredBlock)
            {
                xBC = ((AnchoredBlock)xObj).Blocks;
            }
            else if (xObj is TableCell)
            {
                xBC = ((TableCell)xObj).Blocks;
            }
            else if (xObj is ListItem)
            {
                xBC = ((ListItem)xObj).Blocks;
            }
            return xBC;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Cancelling the prompt or the save dialog keeps the window open.
            if (!CheckUnsaved())
            {
                e.Cancel = true;
            }
        }

        private void B_New_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckUnsaved()) { return; }

            // A new document with one empty paragraph replaces the old one; the reset matches Load
            // and also sets the header combo back to None.
            RTB_Editor.Document = new FlowDocument(new Paragraph());
            DocumentChanged = false;
            CurrentFileName = string.Empty;
            TB_WikiText.Text = string.Empty;
            TB_URL.Text = string.Empty;
            TB_Text.Text = string.Empty;
            CB_Header.SelectedIndex = 0;
        }

        /// <summary>
        /// Registers the .CoPlWikiDoc extension with this program under HKEY_CLASSES_ROOT: a class
        /// key with an open command, and an extension key pointing at that class. The command
        /// passes the file as "%1", which the constructor reads as the second command-line argument
        /// and loads.
        /// </summary>
        private void CreateFileAssociation()
        {
            RegistryKey xKey = Registry.ClassesRoot.CreateSubKey("CoPlWikiEditor");
            xKey.SetValue("", "Codeplex WikiEditor");
            xKey.Close();
            // CreateSubKey creates the missing keys along the path.
            xKey = Registry.ClassesRoot.CreateSubKey(@"CoPlWikiEditor\shell\open\command");
            xKey.SetValue("", string.Format(@"""{0}"" ""%1""", Assembly.GetExecutingAssembly().GetName().CodeBase.Replace(@"file:///", "")));
            xKey.Close();
            RegistryKey xKey2 = Registry.ClassesRoot.CreateSubKey(".CoPlWikiDoc");
            xKey2.SetValue("", "CoPlWikiEditor");
            xKey2.Close();
        }

        private void DeleteFileAssociation()
        {
            // DeleteSubKeyTree(string) throws ArgumentException when a key does not exist, e.g.
            // when no association was ever created.
            Registry.ClassesRoot.DeleteSubKeyTree("CoPlWikiEditor");
            Registry.ClassesRoot.DeleteSubKeyTree(".CoPlWikiDoc");
        }

        private void B_CreateFileAss_Click(object sender, RoutedEventArgs e)
        {
            CreateFileAssociation();
        }

        private void B_DeleteFileAss_Click(object sender, RoutedEventArgs e)
        {
            DeleteFileAssociation();
        }

        private void B_SetSelectionToLanguage_Click(object sender, RoutedEventArgs e)
        {
            // Combo entries are display names, so the culture is found by matching DisplayName.
            // First throws if no specific culture matches. A selection in several languages clears
            // the combo, so there is nothing to apply.
            if (CB_SpellCheckLanguage.SelectedItem == null)
            {
                return;
            }
            CultureInfo xCI = CultureInfo.GetCultures(CultureTypes.SpecificCultures).Where(CI => CI.DisplayName == CB_SpellCheckLanguage.SelectedItem.ToString()).First();
            // The language set here is what Translate later reads as each run's source language.
            RTB_Editor.Selection.ApplyPropertyValue(FrameworkContentElement.LanguageProperty, XmlLanguage.GetLanguage(xCI.IetfLanguageTag));
        }

        /// <summary>
        /// The selection handler also sets this combo, so the input language follows the language
        /// of the text at the caret.
        /// </summary>
        private void CB_SpellCheckLanguage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CB_SpellCheckLanguage.SelectedItem == null)
            {
                return;
            }
            // Same display-name lookup as B_SetSelectionToLanguage, with the same exception when
            // no specific culture matches.
            CultureInfo xCI = CultureInfo.GetCultures(CultureTypes.SpecificCultures).Where(CI => CI.DisplayName == CB_SpellCheckLanguage.SelectedItem.ToString()).First();
            InputLanguageManager.Current.CurrentInputLanguage = xCI;

            // Focus leaves the editor and is then set back to it, so typing continues in the
            // editor after a pick in the combo.
            RTB_Editor.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            RTB_Editor.Focus();
        }

        private void CB_ActivtateCpellCheck_Checked(object sender, RoutedEventArgs e)
        {
            // The spell checker uses each run's Language, which B_SetSelectionToLanguage sets.
            RTB_Editor.SpellCheck.IsEnabled = true;
        }

        private void CB_ActivtateCpellCheck_Unchecked(object sender, RoutedEventArgs e)
        {
            RTB_Editor.SpellCheck.IsEnabled = false;
        }

        private void B_Translate_Click(object sender, RoutedEventArgs e)
        {
            // The combo holds neutral culture display names, so the lookup searches neutral
            // cultures; the culture's IETF tag, e.g. "fr", becomes the destination.
            CultureInfo SelDestLang = CultureInfo.GetCultures(CultureTypes.NeutralCultures).Where(CI => CI.DisplayName == CB_DestTanslationLanguage.SelectedItem.ToString()).First();
            GoogleTranslateConnector TransEngine = new GoogleTranslateConnector();
            SetInProcess(true, "Translating ...");

            // UpdateLayout and the ApplicationIdle dispatch let the disabled window and the
            // progress text appear before the translation, which runs on the UI thread and blocks
            // it until done.
            UpdateLayout();
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Translate(RTB_Editor.Document, TransEngine, SelDestLang.IetfLanguageTag);
                SetInProcess(false, "");
            }), DispatcherPriority.ApplicationIdle);

        }

        /// <summary>
        /// Shows or hides the progress text and disables the whole window while work runs, so no
        /// edits happen during a translation.
        /// </summary>
        private void SetInProcess(bool pInProcess, string pInProcessString)
        {
            TB_InProgress.Text = pInProcessString;
            if (pInProcess)
            {
                IsEnabled = false;
                TB_InProgress.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                IsEnabled = true;
                TB_InProgress.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// Reflects the formatting at the caret or selection in the toolbar. GetPropertyValue
        /// returns UnsetValue when the selection mixes values, which shows as no header, no
        /// language or an indeterminate toggle.
        /// </summary>
        private void RTB_Editor_SelectionChanged(object sender, RoutedEventArgs e)
        {
            object xSelFontSize = RTB_Editor.Selection.GetPropertyValue(TextElement.FontSizeProperty);
            if (xSelFontSize == DependencyProperty.UnsetValue)
            {
                // Setting the index raises CB_Header_SelectionChanged; -1 gives a null item, which
                // that handler ignores.
                CB_Header.SelectedIndex = -1;
            }
            else
            {
                // Sizes map back to those from CB_Header_SelectionChanged, e.g. 21 to Header3; any
                // other size leaves the combo as it was. A changed index raises that handler,
                // which applies the same size again.
                switch (Convert.ToInt32(xSelFontSize))
                {
                    case 13:
                        CB_Header.SelectedIndex = (int)Headers.None;
                        break;
                    case 15:
                        CB_Header.SelectedIndex = (int)Headers.Header6;
                        break;
                    case 17:
                        CB_Header.SelectedIndex = (int)Headers.Header5;
                        break;
                    case 19:
                        CB_Header.SelectedIndex = (int)Headers.Header4;
                        break;
                    case 21:
                        CB_Header.SelectedIndex = (int)Headers.Header3;
                        break;
                    case 23:
                        CB_Header.SelectedIndex = (int)Headers.Header2;
                        break;
                    case 25:
                        CB_Header.SelectedIndex = (int)Headers.Header1;
                        break;
                }
            }

            object xSelFontWeight = RTB_Editor.Selection.GetPropertyValue(TextElement.FontWeightProperty);
            if (xSelFontWeight == DependencyProperty.UnsetValue)
            {
                B_Bold.IsChecked = null;
            }
            else
            {
                FontWeight xFW = (FontWeight)xSelFontWeight;
                B_Bold.IsChecked = (xFW == FontWeights.Bold);
            }

            object xSelFontStyle = RTB_Editor.Selection.GetPropertyValue(TextElement.FontStyleProperty);
            if (xSelFontStyle == DependencyProperty.UnsetValue)
            {
                B_Italic.IsChecked = null;
            }
            else
            {
                FontStyle xFS = (FontStyle)xSelFontStyle;
                B_Italic.IsChecked = (xFS == FontStyles.Italic);
            }

            object xSelTextDecoration = RTB_Editor.Selection.GetPropertyValue(Inline.TextDecorationsProperty);
            if (xSelTextDecoration == DependencyProperty.UnsetValue)
            {
                B_Underline.IsChecked = null;
            }
            else if (((TextDecorationCollection)xSelTextDecoration).Count > 0)
            {
                // With several decorations, the last one in the collection decides the state.
                foreach (TextDecoration xTD in (TextDecorationCollection)xSelTextDecoration)
                {
                    B_Underline.IsChecked = (xTD.Location == TextDecorations.Underline[0].Location);
                }
            }
            else
            {
                B_Underline.IsChecked = false;
            }

            object xSelTypography = RTB_Editor.Selection.GetPropertyValue(Typography.VariantsProperty);
            if (xSelTypography == DependencyProperty.UnsetValue)
            {
                B_Superscript.IsChecked = null;
                B_Subscript.IsChecked = null;
            }
            else
            {
                B_Superscript.IsChecked = ((FontVariants)xSelTypography) == FontVariants.Superscript;
                B_Subscript.IsChecked = ((FontVariants)xSelTypography) == FontVariants.Subscript;
            }

            object xLang = RTB_Editor.Selection.GetPropertyValue(FrameworkContentElement.LanguageProperty);
            if (xLang == DependencyProperty.UnsetValue)
            {
                CB_SpellCheckLanguage.SelectedIndex = -1;
            }
            else
            {
                // This raises CB_SpellCheckLanguage_SelectionChanged, which switches the input
                // language to match.
                CB_SpellCheckLanguage.SelectedItem = new CultureInfo(((XmlLanguage)xLang).IetfLanguageTag).DisplayName;
            }

        }

        private void B_CopyWikiTextToClipboard_Click(object sender, RoutedEventArgs e)
        {
            // Copies the last converted text, not a new conversion, so B_ConvertToWiki has to run
            // again to include later edits.
            Clipboard.SetText(TB_WikiText.Text);
        }
    }
}
