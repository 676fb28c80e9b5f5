/*
 * Writes timestamped, level-tagged entries to a daily log file under a configurable directory, and
 * can be called from any thread. Each public logging method returns at once when IsEnabled is
 * false. Otherwise it formats either a single line or a multi-line block and passes it to
 * WriteToFile. WriteToFile creates the directory, moves an oversized file to a timestamped
 * archive, then appends under a shared lock. Any failure in that step goes to a file in the system
 * temp folder, and failures there are swallowed, so the file step never throws to the caller.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Text;

namespace FRCom
{
    public static class FRLogger
    {
        // ━━━ الإغلاق والفتح الشامل (True / False) ━━━
        public static bool IsEnabled { get; set; } = true;

        // ────────────────────────────────────────────
        // المسار الثابت تلقائياً (في مجلد Logs ضمن المجلد الأساسي للتطبيق)
        // ────────────────────────────────────────────
        public static string LogDirectory { get; set; } =
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");

        // الحد الأقصى لحجم الملف قبل الأرشفة (بالميجابايت)
        public static int MaxFileSizeMB { get; set; } = 10;

        /// <summary>
        /// Serialises appends to both the daily file and the fallback file across threads; the
        /// archive check in WriteToFile runs before this lock is taken.
        /// </summary>
        private static readonly object _lock = new object();

        /// <summary>
        /// Recomputed from DateTime.Now on every read, so entries move to a new file as soon as the
        /// local date changes, with no reset step.
        /// </summary>
        private static string LogFilePath =>
            Path.Combine(LogDirectory, $"FRLog_{DateTime.Now:yyyy-MM-dd}.log");

        // ════════════════════════════════════════════
        // دوال التسجيل
        // ════════════════════════════════════════════

        public static void Error(string methodName, Exception ex, string extraInfo = "")
        {
            if (!IsEnabled) return;
            var sb = new StringBuilder();
            sb.AppendLine($"═══════════════════════════════════════════");
            sb.AppendLine($"[ERROR]   {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
            sb.AppendLine($"Method  : {methodName}");
            // ex must not be null: its members are read here, outside WriteToFile's try block, so
            // a null would throw to the caller.
            sb.AppendLine($"Message : {ex.Message}");
            if (ex.InnerException != null)
                sb.AppendLine($"Inner   : {ex.InnerException.Message}");
            if (!string.IsNullOrEmpty(extraInfo))
                sb.AppendLine($"Info    : {extraInfo}");
            // The block already ends in a newline and WriteToFile appends another, which leaves a
            // blank line between error blocks.
            sb.AppendLine($"Stack   : {ex.StackTrace}");
            WriteToFile(sb.ToString());
        }

        public static void Info(string methodName, string message)
        {
            if (!IsEnabled) return;
            WriteToFile($"[INFO]    {DateTime.Now:yyyy-MM-dd HH:mm:ss} | {methodName} | {message}");
        }

        public static void Warning(string methodName, string message)
        {
            if (!IsEnabled) return;
            WriteToFile($"[WARN]    {DateTime.Now:yyyy-MM-dd HH:mm:ss} | {methodName} | {message}");
        }

        /// <summary>تسجيل استثناء SQL مع الاستعلام المنفّذ</summary>
        public static void SqlError(string methodName, SqlException ex, string query = "")
        {
            if (!IsEnabled) return;
            var sb = new StringBuilder();
            sb.AppendLine($"═══════════════════════════════════════════");
            sb.AppendLine($"[SQL ERR] {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
            sb.AppendLine($"Method  : {methodName}");
            sb.AppendLine($"SQL Err : {ex.Message}");
            sb.AppendLine($"Err Num : {ex.Number}");
            if (!string.IsNullOrEmpty(query))
                sb.AppendLine($"Query   : {query}");
            WriteToFile(sb.ToString());
        }

        /// <summary>تسجيل بداية عملية مع الوقت</summary>
        public static void Start(string methodName, string details = "")
        {
            if (!IsEnabled) return;
            WriteToFile($"[START]   {DateTime.Now:yyyy-MM-dd HH:mm:ss} | {methodName}" +
                        (string.IsNullOrEmpty(details) ? "" : $" | {details}"));
        }

        /// <summary>تسجيل نهاية عملية مع النتيجة</summary>
        public static void End(string methodName, bool success = true, string details = "")
        {
            if (!IsEnabled) return;
            // The trailing space pads FAILED to the seven characters of SUCCESS, so the timestamps
            // in both kinds of entry line up.
            string status = success ? "SUCCESS" : "FAILED ";
            WriteToFile($"[{status}] {DateTime.Now:yyyy-MM-dd HH:mm:ss} | {methodName}" +
                        (string.IsNullOrEmpty(details) ? "" : $" | {details}"));
        }

        // ════════════════════════════════════════════
        // التنفيذ الداخلي
        // ════════════════════════════════════════════

        private static void WriteToFile(string content)
        {
            try
            {
                // Repeats the callers' check, so content that reaches this point is dropped if
                // logging was switched off in the meantime.
                if (!IsEnabled) return;

                if (!Directory.Exists(LogDirectory))
                    Directory.CreateDirectory(LogDirectory);

                // Runs before the append, so a file that has reached the limit is moved aside and
                // this entry starts a fresh file under the same daily name.
                ArchiveIfNeeded();
                lock (_lock)
                {
                    File.AppendAllText(LogFilePath, content + Environment.NewLine, Encoding.UTF8);
                }
            }
            catch (Exception ex)
            {
                // Passes along the entry that could not be written, so it is kept in the fallback
                // file rather than lost.
                TryWriteFallbackError(ex, content);
            }
        }

        public static void TryWriteFallbackError(Exception ex, string originalContent)
        {
            try
            {
                // Uses a fixed name in the temp folder that does not depend on LogDirectory, so it
                // can still be written when that directory cannot.
                string fallbackPath = Path.Combine(Path.GetTempPath(), "FRLogger_CriticalErrors.log");
                string errorDetails =
                    $"═══════════════════════════════════════════{Environment.NewLine}" +
                    $"[LOGGER FAILURE] {DateTime.Now:yyyy-MM-dd HH:mm:ss}{Environment.NewLine}" +
                    $"LogDirectory : {LogDirectory}{Environment.NewLine}" +
                    $"Error        : {ex.Message}{Environment.NewLine}" +
                    $"StackTrace   : {ex.StackTrace}{Environment.NewLine}" +
                    $"OriginalMsg  : {originalContent}{Environment.NewLine}";

                lock (_lock)
                {
                    File.AppendAllText(fallbackPath, errorDetails, Encoding.UTF8);
                }
            }
            catch {}
        }

        private static void ArchiveIfNeeded()
        {
            try
            {
                if (!File.Exists(LogFilePath)) return;
                var fi = new FileInfo(LogFilePath);
                // The limit is computed in int bytes: the default of 10 gives 10 * 1024 * 1024 =
                // 10,485,760 bytes.
                if (fi.Length >= MaxFileSizeMB * 1024 * 1024)
                {
                    // The name has one-second resolution; if that file already exists, File.Move
                    // throws and the catch leaves the current file in place to keep growing.
                    string archivePath = Path.Combine(LogDirectory,
                        $"FRLog_{DateTime.Now:yyyy-MM-dd_HH-mm-ss}_archive.log");
                    File.Move(LogFilePath, archivePath);
                }
            }
            catch {}
        }
    }
}
