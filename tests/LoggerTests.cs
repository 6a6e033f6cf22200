/*
 * Checks the log4net setup done by Logger.LoadConfig2. A level stored in the registry must
 * override the one passed in, RefreshLogLevel must leave a single appender, and the
 * unhandled-exception handler must write the exception's type, message and stack. Each test logs
 * to its own temporary file under a fresh repository name, so neither test's setup leaks into the
 * other's output or appender count.
 */
using log4net;
using Microsoft.Win32;
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace Evritra.Voice.Common.Tests
{
    public class LoggerTests
    {
        private static string ReadLog(string file)
        {
            // FileShare.ReadWrite lets the file open while the appender may still hold it for
            // writing.
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        [Fact]
        public void LoadConfig2TakesTheRegistryLevel()
        {
            string file = Path.Combine(Path.GetTempPath(), "evritra-log-" + Guid.NewGuid().ToString("N") + ".log");
            // A fresh repository keeps appenders from other loads out of the count checked below.
            string repository = "LoggerTests" + Guid.NewGuid().ToString("N");
            using (RegistryKey rk = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Evritra\lva"))
            {
                // Written before LoadConfig2 so the load reads WARN.
                rk.SetValue("logLevel", "WARN");
            }
            try
            {
                // DEBUG is passed, but the registry's WARN is expected to win, which drops the
                // Info line below.
                Logger.Instance.LoadConfig2(file, repository, "DEBUG");
                // The argument fills {0}, producing "warned 42".
                Logger.Instance.Warn("LoggerTests", "Load", "warned {0}", 42);
                Logger.Instance.Info("LoggerTests", "Load", "informed");

                // A refresh sets the level again and adds no appender.
                Logger.Instance.RefreshLogLevel();
                Assert.Single(LogManager.GetRepository(repository).GetAppenders());
            }
            finally
            {
                using (RegistryKey rk = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Evritra\lva"))
                {
                    // With throwOnMissingValue false, cleanup does not throw if the value is
                    // already gone.
                    rk.DeleteValue("logLevel", false);
                }
            }

            string text = ReadLog(file);
            // Expected layout: the level padded to five characters, class::method, a CRLF, then
            // the message.
            Assert.Contains("WARN  - LoggerTests::Load:\r\nwarned 42", text);
            Assert.DoesNotContain("informed", text);
        }

        /// <summary>
        /// The handler that LoadConfig2 adds to AppDomain.UnhandledException, called as the runtime
        /// calls it when the assistant crashes.
        /// </summary>
        [Fact]
        public void UnhandledExceptionIsLoggedWithItsTypeAndStack()
        {
            string file = Path.Combine(Path.GetTempPath(), "evritra-log-" + Guid.NewGuid().ToString("N") + ".log");
            Logger.Instance.LoadConfig2(file, "LoggerTests" + Guid.NewGuid().ToString("N"), "DEBUG");
            Exception crash;
            try
            {
                // The message holds a literal {0}, which must come out as text rather than act as
                // a format placeholder.
                throw new InvalidOperationException("bad {0} value");
            }
            catch (Exception e)
            {
                crash = e;
            }
            // The handler is non-public, so reflection reaches it.
            typeof(Logger).GetMethod("UnhandledExceptionHandler", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(Logger.Instance, new object[] { AppDomain.CurrentDomain, new UnhandledExceptionEventArgs(crash, true) });

            string text = ReadLog(file);
            // Entry is logged as FATAL under App::UnhandledExceptionHandler.
            Assert.Contains("FATAL - App::UnhandledExceptionHandler:", text);
            Assert.Contains("System.InvalidOperationException: bad {0} value", text);
            // The test method's own name shows up only through the stack trace, proving that the
            // stack was written.
            Assert.Contains(nameof(UnhandledExceptionIsLoggedWithItsTypeAndStack), text);
        }
    }
}
