/*
 * Exercises MTN_V4 till payments against a local MtnService that listens on a free port, and
 * MTN_V4 finds it through the MTN_URL environment variable. The class fixture runs one service for
 * the whole class and keeps every SMS the service writes, which InitiatePayment searches for the
 * customer's code. Each test builds a till with a new terminal id. The calls run in a fixed order:
 * activation, invoice creation, payment initiation, confirmation, then refund init and refund
 * confirm. Invoice process ids come from one static counter, so each invoice this class creates
 * gets a new id.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using MTN;
using Servers;
using Xunit;
using static FRCom.Tests.Helpers;

namespace FRCom.Tests
{
    /// <summary>The service stand-in, started before MTN_V4 first reads MTN_URL.</summary>
    public sealed class MtnServiceFixture : IDisposable
    {
        /// <summary>
        /// Collects every message the service sends and is never cleared, so anyone reading it has
        /// to take the latest match.
        /// </summary>
        public readonly StringWriter Sms = new StringWriter();
        private readonly MtnService service;

        public MtnServiceFixture()
        {
            int port = FreePort();
            service = new MtnService(port, Sms);
            // The variable is process-wide, so MTN_V4 reaches this port without taking an address
            // argument.
            Environment.SetEnvironmentVariable("MTN_URL", "http://127.0.0.1:" + port);
        }

        public void Dispose()
        {
            service.Dispose();
        }
    }

    public class MtnTests : IClassFixture<MtnServiceFixture>
    {
        private readonly MtnServiceFixture service;
        /// <summary>
        /// The counter is static because xUnit creates a new MtnTests for each test, and an
        /// instance field would start again at 500 every time.
        /// </summary>
        private static int lastInvoice = 500;

        public MtnTests(MtnServiceFixture service)
        {
            this.service = service;
        }

        private static MTN_V4 Till(string activationCode = "483920")
        {
            // A new GUID terminal id on each till keeps activations from different tests apart.
            return new MTN_V4 { terminalId = "T-" + Guid.NewGuid().ToString("N"), activationCode = activationCode, serialNumber = "SN-77120" };
        }

        private static MTN_V4 TillWithInvoice()
        {
            MTN_V4 till = Till();
            // Activation has to succeed first; AnInvoiceFromATerminalThatNeverActivatedFails shows
            // that without it AcyncCreateInvoice returns false.
            Assert.True(till.AcyncActivate());
            till.invoiceProcessId = ++lastInvoice;
            till.invoiceAmount = 25000;
            Assert.True(till.AcyncCreateInvoice());
            return till;
        }

        /// <summary>Starts the payment and takes the code the customer got by SMS.</summary>
        private string InitiatePayment(MTN_V4 till)
        {
            till.userPhone = "0944123456";
            till.BillID = Guid.NewGuid().ToString();
            Assert.True(till.InitiatePayment());
            // Sms holds the messages of every test that shares the fixture, so the last match is
            // taken. For example, after two earlier payments there are three matches, and codes[2]
            // is the one used.
            MatchCollection codes = Regex.Matches(service.Sms.ToString(), @"SMS to 0944123456: your payment code is (\d+)");
            return codes[codes.Count - 1].Groups[1].Value;
        }

        [Fact]
        public void ATerminalActivatesWithANewKeyPair()
        {
            MTN_V4 till = Till();

            Assert.True(till.AcyncActivate());
            // PKCS#8 DER of a 2048-bit RSA key is about 1,218 bytes; of a 1024-bit one, about 635.
            Assert.InRange(Convert.FromBase64String(till.PrivateKeyBase64).Length, 1200, 1230);
        }

        [Fact]
        public void AnInvoiceIsCreatedAndCreatingItAgainStillSucceeds()
        {
            MTN_V4 till = TillWithInvoice();

            Assert.True(till.AcyncCreateInvoice());  // the service answers 409
        }

        [Fact]
        public void APaymentByPhoneIsConfirmedWithTheCustomersCode()
        {
            MTN_V4 till = TillWithInvoice();
            till.userCode = InitiatePayment(till);

            // InitiatePayment has to leave a positive operation number on the till before
            // confirmation.
            Assert.True(till.paymentOperationNumber > 0);
            Assert.True(till.ConfirmPayment());
        }

        [Fact]
        public void APaidInvoiceIsRefunded()
        {
            MTN_V4 till = TillWithInvoice();
            till.userCode = InitiatePayment(till);
            Assert.True(till.ConfirmPayment());

            Assert.True(till.RefundInit());
            // RefundInit has to fill RefundInvoice before RefundConfirm is called.
            Assert.True(till.RefundInvoice > 0);
            Assert.True(till.RefundConfirm());
        }

        [Fact]
        public void AWrongCustomerCodeIsRefusedWithTheServicesError()
        {
            MTN_V4 till = TillWithInvoice();
            // The code is chosen so it always differs from the real one: if the SMS carried
            // 111111, then 222222 is sent.
            till.userCode = InitiatePayment(till) == "111111" ? "222222" : "111111";
            // Starting at true means the false check proves that ConfirmPayment ran and returned
            // false.
            bool confirmed = true;

            Assert.Contains("The customer code is wrong", Messages(() => confirmed = till.ConfirmPayment()));
            Assert.False(confirmed);
        }

        [Fact]
        public void AnInvoiceFromATerminalThatNeverActivatedFails()
        {
            MTN_V4 till = Till();
            till.invoiceProcessId = ++lastInvoice;
            till.invoiceAmount = 1000;

            Assert.False(till.AcyncCreateInvoice());
        }

        [Fact]
        public void AnActivationCodeInArabicIndicDigitsIsSignedWhole()
        {
            // The activation code uses Arabic-Indic digits rather than ASCII ones, and activation
            // still has to succeed.
            Assert.True(Till("٤٨٣٩٢٠").AcyncActivate());
        }
    }
}
