/*
 * Opens a new mail draft with the given recipient, cc, subject and body. It first tries to get an
 * Outlook object through COM, creating a new instance when no OUTLOOK process exists and otherwise
 * attaching to the running one. If no Outlook object is obtained, it builds a mailto URI and
 * starts it through the shell. Every failure is logged and swallowed, so callers never see an
 * exception.
 */
namespace Evritra.Voice.Common
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// This class launches the mail client.
    /// </summary>
    public class WinAppLauncher
    {

        /// <summary>
        /// LauncherOutlook_ShowEmail - This API launches the outlook mail.
        /// </summary>
        /// <param name="to">e-mail address</param>
        /// <param name="body">body</param>
        /// <param name="cc">cc</param>
        /// <param name="subject">subject</param>
        public void LauncherOutlook_ShowEmail(string to = null, string body = null, string cc = null, string subject = null)
        {
            try
            {
                Microsoft.Office.Interop.Outlook.Application outlook = null;
                // The inner try lets any failure in getting Outlook leave outlook null, so the
                // code falls through to the mailto path instead of aborting.
                try
                {
                    if (Process.GetProcessesByName("OUTLOOK").Count().Equals(0))
                    {
                        Logger.Instance.Info(nameof(WinAppLauncher), nameof(LauncherOutlook_ShowEmail), "Outlook is not running");

                        Type t = Type.GetTypeFromCLSID(new Guid("0006F03A-0000-0000-C000-000000000046"));
                        outlook = (Microsoft.Office.Interop.Outlook.Application)Activator.CreateInstance(t);
                    }
                    else
                    {
                        var outLookProcess = Process.GetProcessesByName("OUTLOOK").First();
                        bool isOutlookRunning = true;
                        // The loop runs at most once: success breaks out, and a failure clears
                        // isOutlookRunning. It is skipped entirely if the found process has
                        // already exited.
                        while (!outLookProcess.HasExited && isOutlookRunning)
                        {
                            try
                            {
                                // Attaches to the running instance by its ProgID and throws if no
                                // such active object is registered.
                                outlook = (Microsoft.Office.Interop.Outlook.Application)Marshal.GetActiveObject("Outlook.Application");
                                break;
                            }
                            catch (Exception ex)
                            {
                                Logger.Instance.Error(nameof(WinAppLauncher), nameof(LauncherOutlook_ShowEmail), string.Format("Exception={0}, HResult={1}.", ex.Message, ex.HResult));
                                outlook = null;
                                isOutlookRunning = false;
                            }
                        }
                    }
                }
                catch (Exception innerException)
                {
                    Logger.Instance.Error(nameof(WinAppLauncher), nameof(LauncherOutlook_ShowEmail), "Exception=" + innerException.Message + ".");
                    outlook = null;
                }
                // Null here covers both a failed attach and any exception raised while getting
                // Outlook.
                if (outlook != null)
                {
                    Microsoft.Office.Interop.Outlook.MailItem mail = (Microsoft.Office.Interop.Outlook.MailItem)outlook.CreateItem(Microsoft.Office.Interop.Outlook.OlItemType.olMailItem);
                    mail.To = to;
                    mail.Body = body;
                    mail.CC = cc;
                    mail.Subject = subject;

                    // Display only shows the draft for the user to edit; nothing is sent.
                    mail.Display();
                }
                else
                {
                    Logger.Instance.Info(nameof(WinAppLauncher), nameof(LauncherOutlook_ShowEmail), "Outlook is not installed. Using regular mailto link.");

                    // The recipient is appended as given, without escaping; a null recipient
                    // yields just "mailto:".
                    StringBuilder mailUri = new StringBuilder("mailto:" + to);

                    bool firstParam = true;

                    // Values that are null, empty or whitespace-only are left out of the URI.
                    if (!string.IsNullOrWhiteSpace(cc))
                    {
                        mailUri.Append(firstParam ? "?" : "&");
                        firstParam = false;

                        mailUri.Append("cc=" + Uri.EscapeDataString(cc));
                    }

                    if (!string.IsNullOrWhiteSpace(subject))
                    {
                        mailUri.Append(firstParam ? "?" : "&");
                        firstParam = false;

                        mailUri.Append("subject=" + Uri.EscapeDataString(subject));
                    }

                    if (!string.IsNullOrWhiteSpace(body))
                    {
                        mailUri.Append(firstParam ? "?" : "&");
                        firstParam = false;

                        mailUri.Append("body=" + Uri.EscapeDataString(body));
                    }

                    // Opening the mailto URI relies on the system's registered mail handler.
                    Process.Start(mailUri.ToString());
                }
            }
            // Swallow the exception
            catch (Exception ex)
            {
                // Only the message is logged; the exception is not rethrown.
                Logger.Instance.Error(nameof(WinAppLauncher), nameof(LauncherOutlook_ShowEmail), "Failed for {0}", ex.Message);
            }
        }
    }
}
