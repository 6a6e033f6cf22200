using Microsoft.Win32;
using System;
using System.IO;
using Xunit;

namespace Evritra.Voice.Common.Tests
{
    public class LoggerTests
    {
        [Fact]
        public void LoadConfig2TakesTheRegistryLevel()
        {
            string file = Path.Combine(Path.GetTempPath(), "evritra-log-" + Guid.NewGuid().ToString("N") + ".log");
            using (RegistryKey rk = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Evritra\lva"))
            {
                rk.SetValue("logLevel", "WARN");
            }
            try
            {
                Logger.Instance.LoadConfig2(file, "LoggerTests" + Guid.NewGuid().ToString("N"), "DEBUG");
                Logger.Instance.Warn("LoggerTests", "Load", "warned {0}", 42);
                Logger.Instance.Info("LoggerTests", "Load", "informed");
            }
            finally
            {
                using (RegistryKey rk = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Evritra\lva"))
                {
                    rk.DeleteValue("logLevel", false);
                }
            }

            string text;
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
            {
                text = reader.ReadToEnd();
            }
            Assert.Contains("WARN  - LoggerTests::Load:\r\nwarned 42", text);
            Assert.DoesNotContain("informed", text);
        }
    }
}
