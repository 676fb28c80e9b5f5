/*
 * Tests the word spellers FrxCArbTafkit.tafkit and FrxCEngTafkit.EngTafkit, which take an amount,
 * a main and a fractional currency name, and a decimal count. It also tests the FrxHijriDate
 * conversion and FRLogger's daily file and archiving. The expected Arabic strings keep the leading
 * and doubled spaces the speller produces, so those spaces are part of each contract. LoggerTests
 * points the static LogDirectory at a new folder for each test and restores it, together with the
 * size limit, in Dispose.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace FRCom.Tests
{
    public class WordsTests
    {
        [Fact]
        public void TafkitSpellsAnAmountInArabicWords()
        {
            // With 2 decimals the fraction .5 is read as 50 fractional units.
            Assert.Equal(" ألف ومائتان وأربعة وثلاثون دينار  وخمسون فلس", FrxCArbTafkit.tafkit(1234.5, "دينار", "فلس", 2, false));
        }

        [Fact]
        public void EngTafkitSpellsAnAmountInEnglishWords()
        {
            Assert.Equal("One Thousand Two Hundred Thirty Four Dollar And Fifty Cent", FrxCEngTafkit.EngTafkit(1234.5, "Dollar", "Cent", 2, false));
        }

        [Fact]
        public void ThreeDecimalsAreReadAndAnEmptyFractionLeavesNoConjunction()
        {
            // A whole amount with 3 decimals has no fraction, so neither the conjunction nor the
            // fractional currency appears.
            Assert.Equal("خمسة دينار", FrxCArbTafkit.tafkit(5, "دينار", "فلس", 3, false));
            Assert.Equal("Five Dinar", FrxCEngTafkit.EngTafkit(5, "Dinar", "Fils", 3, false));
            // With 3 decimals, 5.125 gives a fraction of 125.
            Assert.Equal("Five Dinar And One Hundred Twenty Five Fils", FrxCEngTafkit.EngTafkit(5.125, "Dinar", "Fils", 3, false));
        }

        [Fact]
        public void TenThousandsMillionsAndBillionsTakeThePlural()
        {
            Assert.Equal(" عشرة آلاف دينار", FrxCArbTafkit.tafkit(10000, "دينار", "فلس", 2, false));
            Assert.Equal(" عشرة ملايين دينار", FrxCArbTafkit.tafkit(10000000, "دينار", "فلس", 2, false));
            // 10,000,000,000 is larger than Int32.MaxValue (2,147,483,647), so the billions group
            // is tested past the int range.
            Assert.Equal(" عشرة مليارات دينار", FrxCArbTafkit.tafkit(10000000000, "دينار", "فلس", 2, false));
            // Unlike ten billion, three billion has no leading space.
            Assert.Equal("ثلاثة مليارات دينار", FrxCArbTafkit.tafkit(3000000000, "دينار", "فلس", 2, false));
        }

        [Fact]
        public void AZeroMiddleGroupStillJoinsTheLowerOneWithAnd()
        {
            // 1,000,005 has an empty thousands group, yet the units are still joined with the
            // conjunction.
            Assert.Equal(" مليون وخمسة دينار", FrxCArbTafkit.tafkit(1000005, "دينار", "فلس", 2, false));
        }

        [Fact]
        public void ANegativeAmountIsSpelledWithItsSign()
        {
            Assert.Equal("سالب خمسة دينار", FrxCArbTafkit.tafkit(-5, "دينار", "فلس", 2, false));
            Assert.Equal("Minus Five Dollar", FrxCEngTafkit.EngTafkit(-5, "Dollar", "Cent", 2, false));
        }

        [Fact]
        public void ACultureWithADecimalCommaSpellsTheSameWords()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // de-DE uses a comma as its decimal separator, and the expected words are the same as
            // before, so the culture must not change how the fraction is read.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(" ألف ومائتان وأربعة وثلاثون دينار  وخمسون فلس", FrxCArbTafkit.tafkit(1234.5, "دينار", "فلس", 2, false));
                Assert.Equal("One Thousand Two Hundred Thirty Four Dollar And Fifty Cent", FrxCEngTafkit.EngTafkit(1234.5, "Dollar", "Cent", 2, false));
            }
            finally
            {
                // Restored because other tests may run later on the same thread.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void HundredsAndTensAreSpelledRight()
        {
            Assert.Equal("Five Hundred Forty Eight Dollar", FrxCEngTafkit.EngTafkit(548, "Dollar", "Cent", 2, false));
            // A zero units digit adds no word after Forty.
            Assert.Equal("Eight Hundred Forty Dollar", FrxCEngTafkit.EngTafkit(840, "Dollar", "Cent", 2, false));
        }

        [Fact]
        public void ZeroElevenTwelveAndTheSingularAndDualGroups()
        {
            Assert.Equal("صفر", FrxCArbTafkit.tafkit(0, "دينار", "فلس", 2, false));
            Assert.Equal("Zero Dollar", FrxCEngTafkit.EngTafkit(0, "Dollar", "Cent", 2, false));
            Assert.Equal("أحد عشر دينار", FrxCArbTafkit.tafkit(11, "دينار", "فلس", 2, false));
            Assert.Equal("اثنتا عشرة ليرة", FrxCArbTafkit.tafkit(12, "ليرة", "قرش", 2, false));
            Assert.Equal(" ألف دينار", FrxCArbTafkit.tafkit(1000, "دينار", "فلس", 2, false));
            Assert.Equal(" ألفان دينار", FrxCArbTafkit.tafkit(2000, "دينار", "فلس", 2, false));
            Assert.Equal(" مليون دينار", FrxCArbTafkit.tafkit(1000000, "دينار", "فلس", 2, false));
            // Unlike one million, two million has no leading space.
            Assert.Equal("مليونان دينار", FrxCArbTafkit.tafkit(2000000, "دينار", "فلس", 2, false));
            Assert.Equal("Two Million Dollar", FrxCEngTafkit.EngTafkit(2000000, "Dollar", "Cent", 2, false));
        }
    }

    public class HijriDateTests
    {
        [Theory]
        [InlineData("2026-12-13", "1448 - رجب - 3")]
        [InlineData("2026-06-16", "1447 - ذو الحجة - 30")]
        [InlineData("2026-06-17", "1448 - محرم - 1")]
        [InlineData("2026-07-17", "1448 - صفر - 1")]
        [InlineData("2026-11-12", "1448 - جمادى ثانى - 1")]
        [InlineData("2000-01-01", "1420 - رمضان - 24")]
        [InlineData("2000-01-08", "1420 - شوال - 1")]
        public void HijriDateGivesTheArithmeticIslamicDate(string gregorian, string hijri)
        {
            // The dates are written as yyyy-MM-dd, so DateTime.Parse reads them the same way in
            // any culture.
            Assert.Equal(hijri, FrxHijriDate.HijriDate(DateTime.Parse(gregorian)));
        }

        [Fact]
        public void GregToFixedReadsItsOwnMonth()
        {
            // The January conversion runs first, so any month value it left behind would change
            // the March result.
            FrxHijriDate.HijriDate(new DateTime(2026, 1, 15));

            // The expected value counts 0001-01-01 as fixed day 1: the days since
            // DateTime.MinValue plus one.
            Assert.Equal((new DateTime(2026, 3, 1) - DateTime.MinValue).Days + 1, FrxHijriDate.GregToFixed(2026, 3, 1));
        }
    }

    public class LoggerTests : IDisposable
    {
        /// <summary>
        /// LogDirectory is static, so its value is saved here and put back in Dispose.
        /// </summary>
        private readonly string directory = FRLogger.LogDirectory;
        private readonly string folder = Path.Combine(Path.GetTempPath(), "frcom-tests", Guid.NewGuid().ToString("N"));

        public LoggerTests()
        {
            FRLogger.LogDirectory = folder;
        }

        public void Dispose()
        {
            FRLogger.LogDirectory = directory;
            // Resets the 1 MB limit that AFilePastItsSizeIsArchived sets.
            FRLogger.MaxFileSizeMB = 10;
        }

        /// <summary>
        /// The file name comes from today's date, so a test that runs across midnight would look at
        /// the wrong file.
        /// </summary>
        private string Today => Path.Combine(folder, string.Format("FRLog_{0:yyyy-MM-dd}.log", DateTime.Now));

        [Fact]
        public void EachCallIsLoggedToTheDaysFile()
        {
            FRLogger.Start("PrintReport", "Printer=Office");
            FRLogger.Error("PrintReport", new InvalidOperationException("no paper"), "Printer=Office");
            FRLogger.End("PrintReport", false);

            string[] lines = File.ReadAllLines(Today);
            // The tag is padded to a fixed width, followed by a date and time and then the call
            // name and its info, separated by bars.
            Assert.Matches(@"^\[START\]   \d{4}-\d\d-\d\d \d\d:\d\d:\d\d \| PrintReport \| Printer=Office$", lines[0]);
            Assert.Contains("[ERROR]   ", lines[2]);
            Assert.Contains("Message : no paper", lines);
            Assert.Contains("Info    : Printer=Office", lines);
            Assert.EndsWith("| PrintReport", lines.Last());
            // Calling End with false writes a FAILED tag on the last line.
            Assert.StartsWith("[FAILED ] ", lines.Last());
        }

        [Fact]
        public void AFilePastItsSizeIsArchived()
        {
            Directory.CreateDirectory(folder);
            // The file is filled with exactly 1 MiB, so with a 1 MB limit the next write archives
            // it.
            File.WriteAllText(Today, new string('x', 1024 * 1024));
            FRLogger.MaxFileSizeMB = 1;
            FRLogger.Info("ShowReport", "after the limit");

            string archive = Assert.Single(Directory.GetFiles(folder, "FRLog_*_archive.log"));
            // The archive keeps exactly the old 1 MiB, so the new entry must go into a fresh file
            // for the day.
            Assert.Equal(1024 * 1024, new FileInfo(archive).Length);
            Assert.Contains("| ShowReport | after the limit", File.ReadAllText(Today));
        }
    }
}
