/*
 * Support code for the FRCom tests. It writes the report template to a new temp folder and loads
 * it into an FReport, and picks a free loopback port. It gets a PDF's text through the pdftotext
 * program and reads the current day's FRLogger file. It captures what reaches Console.Error while
 * an action runs. It also finds a window by title on a background task, reads its text and closes
 * it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

// FReport keeps its connection string, template path and report in static fields, as COM clients share them.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FRCom.Tests
{
    public static class Helpers
    {
        /// <summary>
        /// The tests rely on these names: the Customer parameter (default "nobody"), the title text
        /// with [Customer] and [Total], the empty Logo picture, and the data band over a source
        /// named Items with Name and Price columns.
        /// </summary>
        public const string Template = @"<?xml version=""1.0"" encoding=""utf-8""?>
<Report>
  <Dictionary>
    <Parameter Name=""Customer"" Expression=""&quot;nobody&quot;""/>
  </Dictionary>
  <ReportPage Name=""Page1"">
    <ReportTitleBand Name=""ReportTitle1"">
      <TextObject Name=""Title"" Text=""Invoice for [Customer] [Total]""/>
      <PictureObject Name=""Logo""/>
    </ReportTitleBand>
    <DataBand Name=""Data1"" DataSource=""Items"">
      <TextObject Name=""ItemName"" Text=""[Items.Name]""/>
      <TextObject Name=""ItemPrice"" Text=""[Items.Price]""/>
    </DataBand>
  </ReportPage>
</Report>";

        /// <summary>Writes the template into a new folder and returns its path.</summary>
        public static string WriteTemplate(string template = Template)
        {
            // Each call gets its own GUID folder, so tests never share a template file; nothing
            // here deletes these folders.
            string folder = Path.Combine(Path.GetTempPath(), "frcom-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, "Invoice.frx");
            File.WriteAllText(path, template);
            return path;
        }

        public static FReport LoadReport(string template = Template)
        {
            var report = new FReport();
            report.LoadReportFromFile(WriteTemplate(template));
            return report;
        }

        public static int FreePort()
        {
            // Port 0 lets the system pick a free port. The listener stops at once, so the port is
            // only free at that moment, not reserved for the caller.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static string PdfText(string path)
        {
            // Needs pdftotext on the PATH. The "-" output argument sends the text to standard
            // output, which is read to the end before the process is disposed.
            var start = new ProcessStartInfo("pdftotext", "\"" + path + "\" -") { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process process = Process.Start(start))
                return process.StandardOutput.ReadToEnd();
        }

        public static string LogText()
        {
            // The file name is built from the current local date as year-month-day, so only the
            // current day's log is read.
            return File.ReadAllText(Path.Combine(FRLogger.LogDirectory, string.Format("FRLog_{0:yyyy-MM-dd}.log", DateTime.Now)));
        }

        /// <summary>What the code showed with FRMessageBox while the action ran.</summary>
        public static string Messages(Action action)
        {
            TextWriter error = Console.Error;
            var messages = new StringWriter();
            // The original writer is put back in the finally block, so an exception from the
            // action still propagates and Console.Error is not left redirected.
            Console.SetError(messages);
            try
            {
                action();
            }
            finally
            {
                Console.SetError(error);
            }
            return messages.ToString();
        }

        /// <summary>
        /// Waits for a window with this title, then reads the text it shows and closes it with the result;
        /// null when none opens.
        /// </summary>
        public static Task<string> CloseWindow(string title, DialogResult result)
        {
            return Task.Run(() =>
            {
                // Polls every 100 ms for at most 300 tries, about 30 seconds in all.
                for (int i = 0; i < 300; i++, Thread.Sleep(100))
                {
                    Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == title && f.Visible);
                    if (form == null)
                        continue;
                    string shown = null;
                    // The form belongs to the UI thread, so it is read and closed through Invoke
                    // rather than from this pool thread.
                    form.Invoke((Action)(() =>
                    {
                        shown = Shown(form);
                        form.DialogResult = result;
                        form.Close();
                    }));
                    return shown;
                }
                foreach (Form other in Application.OpenForms.Cast<Form>().ToList())
                    other.Invoke((Action)other.Close);  // so that a window under another title fails the test, not hangs it
                return null;
            });
        }

        private static string Shown(Control control)
        {
            // Depth-first: the control's own text, then any tree node texts with their children,
            // then each child control, all joined by newlines.
            var lines = new List<string> { control.Text };
            if (control is TreeView tree)
                lines.AddRange(Nodes(tree.Nodes));
            lines.AddRange(control.Controls.Cast<Control>().Select(Shown));
            return string.Join("\n", lines);
        }

        private static IEnumerable<string> Nodes(TreeNodeCollection nodes)
        {
            return nodes.Cast<TreeNode>().SelectMany(n => new[] { n.Text }.Concat(Nodes(n.Nodes)));
        }
    }
}
