using System;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;
using MimeKit;
using Servers;
using Xunit;
using static FRCom.Tests.Helpers;

namespace FRCom.Tests
{
    public class EmailTests
    {
        /// <summary>
        /// Debian's aiosmtpd as the SMTP server, keeping each message in a Maildir (netDumbster can't take a
        /// message with an attachment under Mono).
        /// </summary>
        private sealed class SmtpServer : IDisposable
        {
            public readonly int Port = FreePort();
            private readonly string maildir = Path.Combine(Path.GetTempPath(), "frcom-tests", Guid.NewGuid().ToString("N"));
            private readonly Process process;

            public SmtpServer()
            {
                Directory.CreateDirectory(Path.GetDirectoryName(maildir));
                // The Mailbox handler stores each message as a file in the Maildir, and Received
                // reads them from its "new" subfolder.
                process = Process.Start(new ProcessStartInfo("/usr/bin/python3", string.Format("-m aiosmtpd -n -l 127.0.0.1:{0} -c aiosmtpd.handlers.Mailbox {1}", Port, maildir)) { UseShellExecute = false });
                // Tries to connect every 100 ms, up to 100 times (about 10 seconds). If the server
                // never answers, the constructor returns anyway and the test fails later when
                // sending.
                for (int i = 0; i < 100; i++, Thread.Sleep(100))
                    try
                    {
                        using (new TcpClient("127.0.0.1", Port))
                            return;
                    }
                    catch (SocketException)
                    {
                    }
            }

            public MimeMessage[] Received => Directory.GetFiles(Path.Combine(maildir, "new")).Select(f => MimeMessage.Load(f)).ToArray();

            public void Dispose()
            {
                // The server is killed without waiting for it to exit, and its Maildir is left on
                // disk.
                process.Kill();
                process.Dispose();
            }
        }

        private static void Fill(_EmailRec email, int port, string subject)
        {
            email.EmailAddress = "sales@shop.test";
            email.EmailPassword = "secret";
            email.HostEmail = "127.0.0.1";
            email.PortEmail = port;
            email.UseSSL = false;
            // Two addresses separated by ';'. The test below expects both of them as To recipients
            // of the one delivered message.
            email.SenderEmail = "ahmad@client.test; accounts@client.test";
            email.Subject = subject;
            email.MessageBody = "<p>Your invoice</p>";
        }

        [Fact]
        public void SendEmailMessageMailsTheReportAsAPdfToEveryRecipient()
        {
            using (var smtp = new SmtpServer())
            {
                string template = WriteTemplate();
                var report = new FReport();
                report.LoadReportFromFile(template);
                // The test expects the PDF title to read "Invoice for Ahmad Ali", so this value
                // must reach the [Customer] text in place of the default "nobody".
                report.AddVariable("customer", "Customer", "'Ahmad Ali'");
                Fill(report.Emailobj, smtp.Port, "Invoice 17");

                Assert.Equal("true", report.SendEmailMessage(report.Emailobj));
                MimeMessage mail = Assert.Single(smtp.Received);
                Assert.Equal(new[] { "ahmad@client.test", "accounts@client.test" }, mail.To.Mailboxes.Select(a => a.Address));
                Assert.Contains("<p>Your invoice</p>", mail.HtmlBody);
                var attachment = (MimePart)Assert.Single(mail.Attachments);
                Assert.Equal("application/pdf", attachment.ContentType.MimeType);
                // The attachment is decoded into a real file, because PdfText reads from a path.
                string pdf = Path.Combine(Path.GetDirectoryName(template), "received.pdf");
                using (var file = File.Create(pdf))
                    attachment.Content.DecodeTo(file);
                Assert.Contains("Invoice for Ahmad Ali", PdfText(pdf));
                // The PDF is expected to be sent without a copy being left beside the template.
                Assert.False(File.Exists(Path.ChangeExtension(template, ".pdf")));
            }
        }

        [Fact]
        public void BrightwellEmailSendsTheBodyAloneAndNoServerGivesAnEmptyAnswer()
        {
            using (var smtp = new SmtpServer())
            {
                FReport report = LoadReport();
                // With this subject the mail is expected to carry the HTML body and no attachment.
                Fill(report.Emailobj, smtp.Port, "Brightwell Email");

                Assert.Equal("true", report.SendEmailMessage(report.Emailobj));
                MimeMessage mail = Assert.Single(smtp.Received);
                Assert.Empty(mail.Attachments);
                Assert.Contains("<p>Your invoice</p>", mail.HtmlBody);
            }

            FReport offline = LoadReport();
            // A free port that nothing listens on, so the connection fails. The expected result is
            // an empty answer plus "SMTP send failed" on Console.Error.
            Fill(offline.Emailobj, FreePort(), "Invoice 18");
            string answer = null;
            string messages = Messages(() => answer = offline.SendEmailMessage(offline.Emailobj));
            Assert.Equal("", answer);
            Assert.Contains("SMTP send failed", messages);
        }
    }

    public class WhatsAppTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "frcom-tests", Guid.NewGuid().ToString("N"));
        private readonly UltramsgGateway gateway;

        public WhatsAppTests()
        {
            int port = FreePort();
            gateway = new UltramsgGateway(port, "instance7", "token7", folder);
            // Dispose clears this variable, so later tests do not send to a gateway that has
            // stopped.
            Environment.SetEnvironmentVariable("ULTRAMSG_URL", string.Format("http://127.0.0.1:{0}/", port));
        }

        public void Dispose()
        {
            gateway.Dispose();
            Environment.SetEnvironmentVariable("ULTRAMSG_URL", null);
        }

        [Fact]
        public void WithNothingExportedAChatMessageGoesOut()
        {
            var report = new FReport();
            // No export has happened first, so the tests expect a success answer and no saved
            // "invoice.pdf": a chat message, not a document.
            string answer = report.Ultramsg_WhatsAppSendDocument("instance7", "token7", "+963944000111", "Your invoice is ready", "invoice.pdf");

            Assert.StartsWith("whatsapp success response code :OK", answer);
            Assert.True(report.IsSuccessfull);
            Assert.False(File.Exists(Path.Combine(folder, "invoice.pdf")));
        }

        [Fact]
        public void AfterAnExportThePdfGoesOutAsADocumentOnce()
        {
            FReport report = LoadReport();
            string pdf = Path.Combine(Path.GetTempPath(), "frcom-tests", "whatsapp.pdf");
            // The export must come first. The next send should then carry exactly these bytes,
            // saved by the gateway under the filename given to that send.
            report.Create_PDF_from_FRX(pdf);

            Assert.StartsWith("whatsapp success", report.Ultramsg_WhatsAppSendDocument("instance7", "token7", "+963944000111", "Invoice 17", "invoice.pdf"));
            Assert.Equal(File.ReadAllBytes(pdf), File.ReadAllBytes(Path.Combine(folder, "invoice.pdf")));
            // A second send after the same export saves nothing, so the exported PDF goes out as a
            // document only once.
            Assert.StartsWith("whatsapp success", report.Ultramsg_WhatsAppSendDocument("instance7", "token7", "+963944000111", "Thanks", "again.pdf"));
            Assert.False(File.Exists(Path.Combine(folder, "again.pdf")));
        }

        [Fact]
        public void AWrongTokenFails()
        {
            var report = new FReport();

            // The gateway answers a wrong token with status 401. The tests expect this to show up
            // as "Unauthorized" in the answer and as IsSuccessfull being false.
            Assert.StartsWith("whatsapp failed response code :Unauthorized", report.Ultramsg_WhatsAppSendDocument("instance7", "wrong", "+963944000111", "Hello", "x.pdf"));
            Assert.False(report.IsSuccessfull);
        }
    }
}
