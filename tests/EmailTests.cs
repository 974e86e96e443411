/*
 * These tests send mail through EmailHelper to a local SMTP server and check the SMTP lines it
 * receives. The recipient list is split on commas and newlines, and entries that are not addresses
 * are skipped. A list with no valid address makes Send throw.
 */
using System;
using Xunit;

namespace GalsaVex.Tests
{
    public class EmailTests
    {
        private static EmailSetting Setting(int port, string toMailList)
        {
            return new EmailSetting()
            {
                SMTP = "127.0.0.1",
                Port = port,
                Security = 1,
                FromMail = "monitor@example.test",
                ToMailList = toMailList,
                Subject = "Alert",
                Account = "monitor",
                Password = "secret"
            };
        }

        [Fact]
        public void SendDeliversToEachValidRecipient()
        {
            using (var server = new LocalSmtpServer())
            {
                // Two addresses are valid; "not an address" is skipped, so exactly two RCPT
                // commands are expected.
                EmailHelper.Send(Setting(server.Port, "ops@example.test, not an address\nboss@example.test"), "Client A is offline");

                var lines = server.Lines;
                Assert.Contains("MAIL FROM:<monitor@example.test>", lines);
                Assert.Contains("RCPT TO:<ops@example.test>", lines);
                Assert.Contains("RCPT TO:<boss@example.test>", lines);
                Assert.Equal(2, lines.FindAll(x => x.StartsWith("RCPT TO:")).Count);
                Assert.Contains("Subject: Alert", lines);
                Assert.Contains("Client A is offline", lines);
            }
        }

        [Fact]
        public void SendWithoutAValidRecipientThrows()
        {
            // Assert.Throws needs the exact type System.Exception; port 1 is never contacted
            // because the recipient check fails first, and the message is the raw list followed by
            // " invalid".
            var err = Assert.Throws<Exception>(() => EmailHelper.Send(Setting(1, "nobody, \n"), "x"));
            Assert.Equal("nobody, \n invalid", err.Message);
        }
    }
}
