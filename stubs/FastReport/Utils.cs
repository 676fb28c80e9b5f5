// Part of the plain stand-in for the FastReport engine: the message box writes to standard error, so
// runs and tests never wait on a window, and the settings FRCom sets.
using System;

namespace FastReport.Utils
{
    public static class FRMessageBox
    {
        public static void Information(string text)
        {
            Console.Error.WriteLine(text);
        }
    }

    public static class Config
    {
        public static ReportSettings ReportSettings { get; } = new ReportSettings();
    }

    public class ReportSettings
    {
        public bool ShowProgress { get; set; } = true;
    }
}
