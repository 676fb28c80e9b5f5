/*
 * Tests FReport by loading the template through LoadReport and then checking four things: the text
 * of exported PDFs, objects looked up on the static FReport.FRX_Report, the log text, and windows
 * that CloseWindow closes and reads back. Because FRX_Report is static, lookups see whichever
 * report was loaded last, so each test reads it right after its own LoadReport.
 * Create_PDF_from_FRX returns the string "1" on success and "0" on failure.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using FastReport;
using Xunit;
using static FRCom.Tests.Helpers;

namespace FRCom.Tests
{
    public class ReportTests
    {
        [Fact]
        public void VariablesSetWithAddVariableShowInTheExportedPdf()
        {
            FReport report = LoadReport();
            // Values are passed as expressions, so text is quoted while a number is not, and the
            // PDF shows the text without its quotes.
            report.AddVariable("customer", "Customer", "'Ahmad Ali'");  // the template's parameter
            report.AddVariable("total", "Total", "120.50");             // a new one
            string pdf = Path.Combine(Path.GetTempPath(), "frcom-tests", "variables.pdf");

            Assert.Equal("1", report.Create_PDF_from_FRX(pdf));
            Assert.Contains("Invoice for Ahmad Ali 120.50", PdfText(pdf));
        }

        [Fact]
        public void APdfIsExportedOnAThreadWithAWindowsSynchronizationContext()
        {
            FReport report = LoadReport();
            string pdf = Path.Combine(Path.GetTempPath(), "frcom-tests", "window-thread.pdf"), result = null;
            var thread = new Thread(() =>
            {
                // The new thread gets a WindowsFormsSynchronizationContext but runs no message
                // loop, and the export still has to return on it; the 30-second Join catches a
                // hang.
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                result = report.Create_PDF_from_FRX(pdf);
            }) { IsBackground = true };
            thread.Start();

            Assert.True(thread.Join(30000), "Create_PDF_from_FRX did not return");
            Assert.Equal("1", result);
        }

        [Fact]
        public void SetImageLocationPointsThePictureAtTheFile()
        {
            FReport report = LoadReport();
            report.SetImageLocation("Logo", "/srv/logo.png");
            // An unknown object name does not throw; it only writes a log line.
            report.SetImageLocation("NoSuchPicture", "/srv/logo.png");

            Assert.Equal("/srv/logo.png", ((PictureObject)FReport.FRX_Report.FindObject("Logo")).ImageLocation);
            Assert.Contains("SetImageLocation | Object not found: NoSuchPicture", LogText());
        }

        [Fact]
        public void PutMemoAddsANewMemoToTheTitleAndLeavesAnExistingOne()
        {
            FReport report = LoadReport();
            report.PutMemo("Note", "Paid in cash");
            // Giving an existing name leaves that object's text as it was, as the Title check
            // shows.
            report.PutMemo("Title", "replaced?");
            var page = (ReportPage)FReport.FRX_Report.FindObject("Page1");

            Assert.Contains(FReport.FRX_Report.FindObject("Note"), page.ReportTitle.Objects);
            Assert.Equal("Invoice for [Customer] [Total]", ((TextObject)FReport.FRX_Report.FindObject("Title")).Text);
            string pdf = Path.Combine(Path.GetTempPath(), "frcom-tests", "memo.pdf");
            report.Create_PDF_from_FRX(pdf);
            // With no variables set, Customer prints as "nobody" and [Total] stays literal, and
            // the new memo's text follows the title.
            Assert.Contains("Invoice for nobody [Total] Paid in cash", PdfText(pdf));
        }

        [Fact]
        public async Task ShowReportOpensThePreviewOfThePreparedReport()
        {
            FReport report = LoadReport();
            report.AddVariable("customer", "Customer", "'Ahmad Ali'");
            // Started before ShowReport so it is already waiting for the preview window; awaiting
            // it afterwards gives that window's text.
            Task<string> preview = CloseWindow("Preview", DialogResult.OK);
            report.ShowReport();

            Assert.Contains("Invoice for Ahmad Ali", await preview);
        }

        [Fact]
        public async Task DesignReportExOpensTheDesignerOnTheTemplate()
        {
            FReport report = LoadReport();
            Task<string> designer = CloseWindow("Designer", DialogResult.OK);
            report.DesignReportEx(true, false, 0);

            string shown = await designer;
            Assert.Contains("Title: Invoice for [Customer] [Total]", shown);
            Assert.Contains("Data1: Items", shown);
        }

        [Fact]
        public async Task PrintReportPrintsToTheNamedPrinterOrAsksThroughThePrintDialog()
        {
            // Printed output lands in Report.PrinterFolder as a PDF named after the printer, and
            // Default.pdf is the file the dialog's choice would produce.
            string office = Path.Combine(Report.PrinterFolder, "Office.pdf"), chosen = Path.Combine(Report.PrinterFolder, "Default.pdf");
            // Deleting these first stops files from an earlier run from satisfying the checks.
            File.Delete(office);
            File.Delete(chosen);
            FReport report = LoadReport();
            report.PrintReport("Office", true);
            Assert.Contains("Invoice for nobody", PdfText(office));

            report.LoadReportFromFile(WriteTemplate());
            Task<string> dialog = CloseWindow("Print", DialogResult.Cancel);
            // With false the print dialog appears, and cancelling it must leave no Default.pdf.
            report.PrintReport("Office", false);
            Assert.Contains("Copies", await dialog);
            Assert.False(File.Exists(chosen));
        }

        [Fact]
        public void AMissingTemplateOrASecondExportShowsAMessageAndReturnsZero()
        {
            // A fresh FReport with no template, so the load error comes from the missing file
            // alone.
            var report = new FReport();
            string missing = Messages(() => report.LoadReportFromFile("/nonexistent/Invoice.frx"));
            Assert.Contains("exception LoadReportFromFile", missing);

            report.LoadReportFromFile(WriteTemplate());
            string pdf = Path.Combine(Path.GetTempPath(), "frcom-tests", "twice.pdf");
            Assert.Equal("1", report.Create_PDF_from_FRX(pdf));
            string second = null;
            // A second export from the same report returns "0" and reports an error from
            // Create_PDF_from_FRX_Async.
            string messages = Messages(() => second = report.Create_PDF_from_FRX(pdf));
            Assert.Equal("0", second);
            Assert.Contains("error Create_PDF_from_FRX_Async", messages);
        }
    }
}
