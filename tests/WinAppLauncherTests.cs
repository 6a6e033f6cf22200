/*
 * Checks that composing a mail passes the recipient, copy, subject and body through to the mail
 * client. Each field is read back line by line from the file named by OUTLOOK_STANDIN_OUT.
 */
using System;
using System.IO;
using Xunit;

namespace Evritra.Voice.Common.Tests
{
    public class WinAppLauncherTests
    {
        /// <summary>
        /// The mail client's stand-in shows each composed mail by appending it to the file that
        /// OUTLOOK_STANDIN_OUT names.
        /// </summary>
        [Fact]
        public void LauncherOutlookShowsTheComposedMail()
        {
            string shown = Path.Combine(Path.GetTempPath(), "evritra-mail-" + Guid.NewGuid().ToString("N") + ".txt");
            Environment.SetEnvironmentVariable("OUTLOOK_STANDIN_OUT", shown);
            var launcher = new WinAppLauncher();

            // Arguments go in as to, body, cc, subject, yet the lines come out as To, CC, Subject,
            // Body.
            launcher.LauncherOutlook_ShowEmail("team@example.com", "Notes attached.", "lead@example.com", "Meeting notes");
            Assert.Equal(new[] { "To: team@example.com", "CC: lead@example.com", "Subject: Meeting notes", "Body: Notes attached." }, File.ReadAllLines(shown));

            // Writes append, so deleting first leaves only the second mail.
            File.Delete(shown);
            // Omitted arguments still produce their lines, with empty values.
            launcher.LauncherOutlook_ShowEmail("team@example.com");
            Assert.Equal(new[] { "To: team@example.com", "CC: ", "Subject: ", "Body: " }, File.ReadAllLines(shown));
        }
    }
}
