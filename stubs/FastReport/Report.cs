// A plain stand-in for the FastReport reporting engine, which no registry here serves. It holds only the
// members that FRCom calls: it reads a .frx template, lays its pages out as lines of text and pictures,
// and shows, designs, prints and exports them. The printer is a stand-in too: printed pages go to a PDF
// file named after the printer in Report.PrinterFolder.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Linq;
using FastReport.Data;
using FastReport.Export;

namespace FastReport
{
    public class ComponentBase
    {
        public string Name { get; set; }
    }

    public class TextObject : ComponentBase
    {
        public string Text { get; set; }
    }

    public class PictureObject : ComponentBase
    {
        public string ImageLocation { get; set; }
    }

    public class BandBase : ComponentBase
    {
        public List<ComponentBase> Objects { get; } = new List<ComponentBase>();
    }

    public class ReportTitleBand : BandBase
    {
    }

    public class DataBand : BandBase
    {
        public string DataSource { get; set; }
    }

    public class ReportPage : ComponentBase
    {
        public List<BandBase> Bands { get; } = new List<BandBase>();
        public ReportTitleBand ReportTitle => Bands.OfType<ReportTitleBand>().FirstOrDefault();
    }

    public enum PrintPages
    {
        All
    }

    public class PrintSettings
    {
        public string Printer { get; set; } = "";
        public bool ShowDialog { get; set; } = true;
        public int Copies { get; set; } = 1;
        public PrintPages PrintPages { get; set; }
    }

    public class Report : IDisposable
    {
        public static readonly string PrinterFolder = Path.Combine(Path.GetTempPath(), "FastReportPrinter");

        public Dictionary Dictionary { get; private set; } = new Dictionary();
        public ParameterCollection Parameters => Dictionary.Parameters;
        private List<ReportPage> Pages { get; } = new List<ReportPage>();
        public PrintSettings PrintSettings { get; } = new PrintSettings();
        /// <summary>Each prepared page is its lines (TextObject) and pictures (PictureObject) in order.</summary>
        private List<List<ComponentBase>> PreparedPages { get; set; }

        public void Load(string fileName)
        {
            XElement root = XDocument.Load(fileName).Root;
            Dictionary = new Dictionary();
            Pages.Clear();
            PreparedPages = null;
            foreach (XElement item in root.Elements("Dictionary").Elements())
            {
                if (item.Name == "Parameter")
                {
                    Parameters.Add(new Parameter { Name = (string)item.Attribute("Name"), Expression = (string)item.Attribute("Expression") });
                    continue;
                }
                // Every Dictionary element other than Parameter becomes an MsSqlDataConnection,
                // whatever its element name. FastReport builds the connection type the template
                // names.
                var connection = new MsSqlDataConnection { Name = (string)item.Attribute("Name"), ConnectionString = (string)item.Attribute("ConnectionString") };
                foreach (XElement table in item.Elements("TableDataSource"))
                    connection.Tables.Add(new TableDataSource
                    {
                        Name = (string)table.Attribute("Name"),
                        TableName = (string)table.Attribute("TableName"),
                        SelectCommand = (string)table.Attribute("SelectCommand"),
                        Enabled = (string)table.Attribute("Enabled") != "false"
                    });
                Dictionary.Connections.Add(connection);
            }
            foreach (XElement pageElement in root.Elements("ReportPage"))
            {
                var page = new ReportPage { Name = (string)pageElement.Attribute("Name") };
                foreach (XElement bandElement in pageElement.Elements())
                {
                    BandBase band = bandElement.Name == "ReportTitleBand" ? new ReportTitleBand()
                        : bandElement.Name == "DataBand" ? new DataBand { DataSource = (string)bandElement.Attribute("DataSource") }
                        : new BandBase();
                    band.Name = (string)bandElement.Attribute("Name");
                    // Only TextObject and PictureObject children are kept, with their name and
                    // their text or image location. Other objects, nested bands, sizes and
                    // positions are dropped.
                    foreach (XElement item in bandElement.Elements())
                    {
                        if (item.Name == "TextObject")
                            band.Objects.Add(new TextObject { Name = (string)item.Attribute("Name"), Text = (string)item.Attribute("Text") });
                        else if (item.Name == "PictureObject")
                            band.Objects.Add(new PictureObject { Name = (string)item.Attribute("Name"), ImageLocation = (string)item.Attribute("ImageLocation") });
                    }
                    page.Bands.Add(band);
                }
                Pages.Add(page);
            }
        }

        public ComponentBase FindObject(string name)
        {
            foreach (ReportPage page in Pages)
            {
                if (page.Name == name)
                    return page;
                foreach (BandBase band in page.Bands)
                {
                    if (band.Name == name)
                        return band;
                    ComponentBase found = band.Objects.Find(o => o.Name == name);
                    if (found != null)
                        return found;
                }
            }
            return null;
        }

        /// <summary>
        /// A connection's table of this name takes the rows; otherwise the rows become a data source of
        /// their own. Either way the source is disabled until its Enabled is set.
        /// </summary>
        public void RegisterData(DataTable data, string name)
        {
            var source = (TableDataSource)GetDataSource(name);
            if (source == null)
            {
                source = new TableDataSource { Name = name, TableName = name };
                Dictionary.RegisteredData.Add(source);
            }
            source.Table = data;
            source.Enabled = false;
        }

        public DataSourceBase GetDataSource(string name)
        {
            return Dictionary.Connections.SelectMany(c => c.Tables).Concat(Dictionary.RegisteredData)
                .FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public bool Prepare()
        {
            return Prepare(false);
        }

        /// <summary>
        /// This stub always returns true and compiles no report script. Each band gives one joined
        /// text line per row, or a single line when it has no data source.
        /// </summary>
        public bool Prepare(bool append)
        {
            if (!append || PreparedPages == null)
                PreparedPages = new List<List<ComponentBase>>();
            foreach (ReportPage page in Pages)
            {
                var items = new List<ComponentBase>();
                foreach (BandBase band in page.Bands)
                {
                    var dataBand = band as DataBand;
                    IEnumerable<DataRow> rows = new DataRow[] { null };
                    if (!string.IsNullOrEmpty(dataBand?.DataSource))
                    {
                        var source = GetDataSource(dataBand.DataSource);
                        rows = source != null && source.Enabled && source.Table != null ? source.Table.Rows.Cast<DataRow>() : new DataRow[0];
                    }
                    foreach (DataRow row in rows)
                    {
                        string line = string.Join("  ", band.Objects.OfType<TextObject>().Select(t => Calc(t.Text, dataBand?.DataSource, row)));
                        if (line.Trim().Length > 0)
                            items.Add(new TextObject { Text = line });
                        items.AddRange(band.Objects.OfType<PictureObject>().Select(p => new PictureObject { Name = p.Name, ImageLocation = p.ImageLocation }));
                    }
                }
                PreparedPages.Add(items);
            }
            return true;
        }

        /// <summary>Replaces each [Parameter] and, inside a data band, each [Source.Column] by its value.</summary>
        private string Calc(string text, string sourceName, DataRow row)
        {
            // Bracketed text that names no known parameter or matching column stays as written.
            // FastReport evaluates brackets as expressions.
            return Regex.Replace(text ?? "", @"\[([^\[\]]+)\]", m =>
            {
                string name = m.Groups[1].Value;
                int dot = name.IndexOf('.');
                if (dot < 0)
                {
                    Parameter parameter = Parameters.FindByName(name);
                    if (parameter == null)
                        return m.Value;
                    // Only an expression that is a single quoted string is used here, with its
                    // quotes stripped; anything else falls back to Value. FastReport evaluates any
                    // expression.
                    string expression = parameter.Expression ?? "";
                    if (expression.Length > 1 && (expression[0] == '"' || expression[0] == '\'') && expression[expression.Length - 1] == expression[0])
                        return expression.Substring(1, expression.Length - 2);
                    return parameter.Value?.ToString() ?? "";
                }
                string column = name.Substring(dot + 1);
                if (row != null && string.Equals(name.Substring(0, dot), sourceName, StringComparison.OrdinalIgnoreCase) && row.Table.Columns.Contains(column))
                    return row[column].ToString();
                return m.Value;
            });
        }

        public void Export(ExportBase export, string fileName)
        {
            if (PreparedPages == null)
                Prepare();
            export.Export(PreparedPages, fileName);
        }

        /// <summary>Shows the prepared pages in a modal preview window.</summary>
        public void Show()
        {
            // The preview is a plain text box of the lines plus one picture box per picture, not
            // FastReport's preview form with laid-out pages.
            Prepare();
            using (var form = new Form { Text = "Preview", Width = 700, Height = 800 })
            {
                var lines = PreparedPages.SelectMany(p => p.OfType<TextObject>().Select(t => t.Text).Concat(new[] { "" }));
                form.Controls.Add(new TextBox { Name = "Pages", Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill, Text = string.Join(Environment.NewLine, lines) });
                foreach (PictureObject picture in PreparedPages.SelectMany(p => p.OfType<PictureObject>()))
                    form.Controls.Add(new PictureBox { Name = picture.Name, ImageLocation = picture.ImageLocation, Dock = DockStyle.Top, Height = 100, SizeMode = PictureBoxSizeMode.Zoom });
                form.ShowDialog();
            }
        }

        /// <summary>Shows the template's pages, bands and objects in a modal window.</summary>
        public void Design()
        {
            // This designer is a read-only tree of pages, bands and objects. Unlike FastReport's
            // designer, nothing can be edited or saved.
            using (var form = new Form { Text = "Designer", Width = 600, Height = 700 })
            {
                var tree = new TreeView { Name = "Objects", Dock = DockStyle.Fill };
                foreach (ReportPage page in Pages)
                {
                    TreeNode pageNode = tree.Nodes.Add(page.Name);
                    foreach (BandBase band in page.Bands)
                    {
                        TreeNode bandNode = pageNode.Nodes.Add(band.Name + (band is DataBand data ? ": " + data.DataSource : ""));
                        foreach (ComponentBase item in band.Objects)
                            bandNode.Nodes.Add(item.Name + ": " + ((item as TextObject)?.Text ?? (item as PictureObject)?.ImageLocation));
                    }
                }
                tree.ExpandAll();
                form.Controls.Add(tree);
                form.ShowDialog();
            }
        }

        /// <summary>
        /// Prints Copies copies of the prepared pages to the stand-in printer, a PDF file named after
        /// the printer ("Default" when none is named) in PrinterFolder. With ShowDialog the print dialog
        /// comes first, and Cancel stops.
        /// </summary>
        public void Print()
        {
            if (PrintSettings.ShowDialog)
            {
                using (var dialog = new PrintDialog())
                {
                    dialog.PrinterSettings.Copies = (short)PrintSettings.Copies;
                    if (dialog.ShowDialog() != DialogResult.OK)
                        return;
                    PrintSettings.Printer = dialog.PrinterSettings.PrinterName;
                    PrintSettings.Copies = dialog.PrinterSettings.Copies;
                }
            }
            Prepare();
            Directory.CreateDirectory(PrinterFolder);
            // Copies repeat the whole page list into one file. Of the dialog's settings, only
            // printer and copies are taken.
            var pages = Enumerable.Repeat(PreparedPages, PrintSettings.Copies).SelectMany(p => p).ToList();
            string printer = string.IsNullOrEmpty(PrintSettings.Printer) ? "Default" : PrintSettings.Printer;
            new global::FastReport.Export.Pdf.PDFExport().Export(pages, Path.Combine(PrinterFolder, printer + ".pdf"));
        }

        public void Dispose()
        {
            Pages.Clear();
            PreparedPages = null;
        }
    }
}
