// A short COM client of FRCom, doing what a legacy program does through FRCom's COM interface: it loads the
// invoice template shipped beside it, sets its variables (the total in Arabic words, today's Hijri date),
// fills its items from the SQL Server stand-in and exports it to the PDF file it is given.
//   Example.exe <output.pdf> [SQL Server port, 14330 when not given]
using System;
using System.IO;
using FRCom;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: Example.exe <output.pdf> [SQL Server port]");
                return 2;
            }
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            string pdf = Path.GetFullPath(args[0]);
            const double total = 27500;

            _FReport report = new FReport();
            report.LoadReportFromFile(Path.Combine(folder, "Invoice.frx"));
            report.SetImageLocation("Logo", Path.Combine(folder, "logo.png"));
            report.AddVariable("Customer", "Customer", "\"Ahmad Ali\"");
            report.AddVariable("TotalInWords", "TotalInWords", "\"" + FrxCArbTafkit.tafkit(total, "ليرة", "قرش", 2, false) + "\"");
            report.AddVariable("HijriDate", "HijriDate", "\"" + FrxHijriDate.HijriDate(DateTime.Today) + "\"");
            report.FindDatabase("ADODatabase1").PutConnectionString("Server=127.0.0.1," + (args.Length > 1 ? args[1] : "14330") + ";Database=Shop;User Id=sa;Password=example");
            _IfrxADOQuery query = report.FindQuery("ADOQuery1");
            query.PutName("Items");
            query.Query = "SELECT Name, Quantity, Price, Quantity * Price AS Amount FROM Items WHERE InvoiceId = 17";
            bool selected = report.SelectDataset(true, query);
            string result = report.Create_PDF_from_FRX(pdf);

            Console.WriteLine("SelectDataset: {0}  Create_PDF_from_FRX: {1}  PDF: {2}", selected, result, pdf);
            return selected && result == "1" ? 0 : 1;
        }
    }
}
