/*
 * Wraps a log4net logger held by one shared instance. LoadConfig2 must run first: it builds a
 * size-rolling UTF-8 file appender in a named repository, sets the threshold from a registry
 * logLevel value or the caller's default, hooks the AppDomain's unhandled exceptions and only then
 * sets _isLoaded. Until that flag is true, each logging method returns without writing. Each level
 * has a tag overload that forwards with an empty method name, and a full overload that formats the
 * text with FormatMessage, wraps it as class::method: plus a newline and the message, and swallows
 * any exception. RefreshLogLevel later re-reads the registry to change the threshold without
 * reloading.
 */
using log4net.Appender;
using log4net.Layout;
using log4net.Repository;
using Microsoft.Win32;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Diagnostics;
using log4net;

namespace Evritra.Voice.Common
{
    public class Logger
    {
        public static Logger Instance
        {
            get
            {
                if (_sInstance == null)
                {
                    lock (_slock)
                    {
                        if (_sInstance == null)
                            _sInstance = new Logger();
                    }
                }

                return _sInstance;
            }
        }

        /// <summary>
        /// logTag fills the class slot and the method slot stays empty, so Warn("Net", "lost {0}",
        /// 3) writes Net::: followed by a newline and lost 3.
        /// </summary>
        public void Warn(string logTag, string message, params object[] args)
        {
            if (!_isLoaded)
                return;

            Warn(logTag, string.Empty, message, args);
        }
        public void Warn(string className, string methodName, string message, params object[] args)
        {
            try
            {
                // _isLoaded is tested before _log is touched, so calls made before LoadConfig2
                // never reach a null logger; the level check skips formatting when that level is
                // disabled.
                if (_isLoaded && _log.IsWarnEnabled)
                {
                    string formatMessage = FormatMessage(message, args);
                    _log.WarnFormat(messageFormat, className, methodName, formatMessage);
                }
            }
            catch (Exception) { }
        }

        public void Fatal(string logTag, string message, params object[] args)
        {
            if (!_isLoaded)
                return;

            Fatal(logTag, string.Empty, message, args);
        }
        public void Fatal(string className, string methodName, string message, params object[] args)
        {
            try
            {
                if (_isLoaded && _log.IsFatalEnabled)
                {
                    string formatMessage = FormatMessage(message, args);
                    _log.FatalFormat(messageFormat, className, methodName, formatMessage);
                }
            }
            catch (Exception) { }
        }
        public void Info(string className, string methodName, string message, params object[] args)
        {
            try
            {
                if (_isLoaded && _log.IsInfoEnabled)
                {
                    string formatMessage = FormatMessage(message, args);
                    _log.InfoFormat(messageFormat, className, methodName, formatMessage);
                }
            }
            catch (Exception) { }
        }
        public void Info(string logTag, string message, params object[] args)
        {
            if (!_isLoaded)
                return;

            Info(logTag, string.Empty, message, args);
        }

        public void Error(string className, string methodName, string message, params object[] args)
        {
            try
            {
                if (_isLoaded && _log.IsErrorEnabled)
                {
                    string formatMessage = FormatMessage(message, args);
                    _log.ErrorFormat(messageFormat, className, methodName, formatMessage);
                }
            }
            catch (Exception) { }
        }
        public void Error(string logTag, string message, params object[] args)
        {
            if (!_isLoaded)
                return;

            Error(logTag, string.Empty, message, args);
        }
        public void Debug(string className, string methodName, string message, params object[] args)
        {
            try
            {
                if (_isLoaded && _log.IsDebugEnabled)
                {
                    string formatMessage = FormatMessage(message, args);
                    _log.DebugFormat(messageFormat, className, methodName, formatMessage);
                }
            }
            catch (Exception) { }
        }
        public void Debug(string logTag, string message, params object[] args)
        {
            if (!_isLoaded)
                return;

            Debug(logTag, string.Empty, message, args);
        }

        /// <summary>
        /// At debug level only, writes DumpObject: with the target's ToString, then one
        /// tab-indented Name:value line per readable public instance property. A property whose
        /// getter throws, or an indexer, which cannot be read with an empty index list, gets a
        /// fixed failure text and the dump goes on.
        /// </summary>
        public void DumpObject(string className, string methodName, object target)
        {
            if (_isLoaded && _log.IsDebugEnabled && target != null)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("{0}:{1}", "DumpObject", target);
                try
                {
                    PropertyInfo[] properties = target.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
                    Object[] indexValues = new Object[0];
                    foreach (PropertyInfo propertyInfo in properties)
                    {
                        if (propertyInfo.CanRead)
                        {
                            try
                            {
                                sb.AppendFormat("\r\n\t{0}:{1}", propertyInfo.Name, propertyInfo.GetValue(target, indexValues));
                            }
                            catch
                            {
                                sb.AppendFormat("\r\n\t{0}:{1}", propertyInfo.Name, "Faied to get property value");
                            }
                        }
                    }
                }
                catch
                {
                    sb.Append("\r\n\tFailed to dump object");
                }

                try
                {
                    // The builder goes in as a format argument, so its text lands in the message
                    // slot as is and braces in property values cannot break the format.
                    _log.DebugFormat(messageFormat, className, methodName, sb);
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Conditional("DEBUG") removes calls to these methods, including evaluation of their
        /// arguments, from callers built without DEBUG.
        /// </summary>
        [Conditional("DEBUG")]
        public void Assert(bool condition)
        {
            if (_isLoaded && _log.IsDebugEnabled)
            {
            }
        }
        [Conditional("DEBUG")]
        public void Assert(bool condition, string message)
        {
            if (_isLoaded && _log.IsDebugEnabled)
            {
            }
        }

        [Conditional("DEBUG")]
        public void Assert(bool condition, string message, string detailMessage)
        {
            if (_isLoaded && _log.IsDebugEnabled)
            {
            }
        }

        /// <summary>
        /// Without args the message is returned untouched, so literal braces are safe. A format
        /// that does not fit its args, such as {1} with one argument, also falls back to the raw
        /// message instead of throwing.
        /// </summary>
        private string FormatMessage(string message, params object[] args)
        {
            if (args == null || args.Length == 0)
                return message;

            try
            {
                return string.Format(message, args);
            }
            catch
            {
                return message;
            }
        }

        private Logger()
        {
        }

        private static object _slock = new object();
        private static Logger _sInstance = null;

        private string _logPath;
        private ILog _log;
        private ILoggerRepository _repository;

        private static string messageFormat = "{0}::{1}:\r\n{2}";
        private static string messageFormatWithExceptinCallStack = "{0}::{1}:\r\n{2}\r\n\tException:\t{3}\r\n\tMessage:\t{4}\r\n\tCallStack:\r\n\t{5}";
        private static string messageFormatWithInnerExceptinCallStack = "{0}::{1}:\r\n{2}\r\n\tException:\t{3}\r\n\tMessage:\t{4}\r\n\tCallStack:\r\n\t{5}\r\n\tInner Ex:\t{6}\r\n\tMessage:\t{7}\r\n\tCallStack:\r\n\t{8}";
        /// <summary>
        /// Gate read by every logging method; it is false before LoadConfig2 and while LoadConfig2
        /// runs.
        /// </summary>
        private bool _isLoaded = false;
        /// <summary>
        /// Fallback level for RefreshLogLevel, set by LoadConfig2 from its defaultLevel.
        /// </summary>
        private string _defaultLevel = "OFF";

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, ControlAppDomain = true)]
        public void LoadConfig2(string logFullname, string logRepository = null, string defaultLevel = "OFF")
        {
            // Cleared first so that logging stops while the repository and appender are rebuilt.
            _isLoaded = false;
            if (logRepository == null)
            {
                logRepository = "AmmLog";
            }
            try
            {
                // With AppendToFile false, each load starts the file empty. At 50 MB the file
                // rolls, keeping three older files, and ImmediateFlush writes each entry through
                // at once.
                var appender = new RollingFileAppender
                {
                    AppendToFile = false,
                    MaxFileSize = 52428800,// 50 MB
                    Encoding = Encoding.UTF8,
                    MaxSizeRollBackups = 3,
                    RollingStyle = RollingFileAppender.RollingMode.Size,
                    File = logFullname,
                    Layout = new PatternLayout("%date [%thread] %-5level - %message%newline"),
                    ImmediateFlush = true
                };

                // CreateRepository throws if this name already exists, so a second call with the
                // same name lands in the catch, before the file is opened, and logging goes on as
                // the earlier load left it.
                _repository = LogManager.CreateRepository(logRepository);
                appender.ActivateOptions();
                _defaultLevel = defaultLevel;
                string level = defaultLevel;
                try
                {
                    // A string logLevel value under HKLM SOFTWARE\Evritra\lva overrides
                    // defaultLevel; a missing key, a non-string value or an access error keeps the
                    // default.
                    RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\lva");
                    if (rk != null)
                    {
                        var regLevel = rk.GetValue("logLevel") as string;
                        if (regLevel != null)
                            level = regLevel;

                        rk.Close();
                    }
                }
                catch (Exception) { }

                // Matching is exact and case-sensitive: debug in lowercase, or any unknown text,
                // falls to the default branch and sets Error, whatever the caller's defaultLevel
                // was.
                switch (level)
                {
                    case "DEBUG":
                        _repository.Threshold = log4net.Core.Level.Debug;
                        break;
                    case "ERROR":
                        _repository.Threshold = log4net.Core.Level.Error;
                        break;
                    case "FATAL":
                        _repository.Threshold = log4net.Core.Level.Fatal;
                        break;
                    case "WARN":
                        _repository.Threshold = log4net.Core.Level.Warn;
                        break;
                    case "INFO":
                        _repository.Threshold = log4net.Core.Level.Info;
                        break;
                    case "OFF":
                        _repository.Threshold = log4net.Core.Level.Off;
                        break;
                    default:
                        _repository.Threshold = log4net.Core.Level.Error;
                        break;
                }



                // The appender is attached only to this named repository, and _log is fetched from
                // it by name, so other log4net repositories keep their own setup.
                log4net.Config.BasicConfigurator.Configure(_repository, appender);

                _log = LogManager.GetLogger(logRepository, "Logger");

                AppDomain currentDomain = AppDomain.CurrentDomain;
                // Added on each successful load, so the handler is registered once per load.
                currentDomain.UnhandledException += new UnhandledExceptionEventHandler(UnhandledExceptionHandler);

                _isLoaded = true;
            }
            catch (Exception)
            {
                _isLoaded = _log != null;
            }
        }


        /// <summary>
        /// Does nothing before LoadConfig2 has created a repository. Unlike LoadConfig2, an unknown
        /// or miscased level here turns logging off: Trace gives Off, where LoadConfig2 would give
        /// Error.
        /// </summary>
        public void RefreshLogLevel()
        {
            try
            {
                if (_repository == null)
                {
                    return;
                }

                // As in LoadConfig2, the default when the registry gives no value is the caller's
                // defaultLevel.
                string level = _defaultLevel;
                try
                {
                    RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\lva");
                    if (rk != null)
                    {
                        var regLevel = rk.GetValue("logLevel") as string;
                        if (regLevel != null)
                            level = regLevel;

                        rk.Close();
                    }
                }
                catch (Exception) { }

                switch (level)
                {
                    case "DEBUG":
                        _repository.Threshold = log4net.Core.Level.Debug;
                        break;
                    case "ERROR":
                        _repository.Threshold = log4net.Core.Level.Error;
                        break;
                    case "FATAL":
                        _repository.Threshold = log4net.Core.Level.Fatal;
                        break;
                    case "WARN":
                        _repository.Threshold = log4net.Core.Level.Warn;
                        break;
                    case "INFO":
                        _repository.Threshold = log4net.Core.Level.Info;
                        break;
                    case "OFF":
                        _repository.Threshold = log4net.Core.Level.Off;
                        break;
                    default:
                        _repository.Threshold = log4net.Core.Level.Off;
                        break;
                }
                // The new threshold applies to the repository as it is set; its appenders stay as
                // they are.

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs for an exception left unhandled on any thread of the domain and writes it at Fatal,
        /// so it appears unless the threshold is Off.
        /// </summary>
        private void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs args)
        {
            Exception e = (Exception)args.ExceptionObject;
            // The exception goes in as an argument, with its type, message and stack, so braces in
            // its message stay as they are.
            _sInstance.Fatal("App", "UnhandledExceptionHandler", "Applicaton crash!!!\r\n{0}", e);
        }

        /// <summary>
        /// Returns the created or existing folder under
        /// LocalApplicationData\Evritra\appName\folder, or an empty string if it cannot be
        /// created.
        /// </summary>
        private string GetLogPath(string appName, string folder)
        {
            // CreateDirectory also makes any missing parent folders, so Evritra and appName are
            // created as needed.
            try
            {
                string logDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                string logPath = System.IO.Path.Combine(logDir, "Evritra", appName, folder);
                if (!System.IO.Directory.Exists(logPath))
                {
                    System.IO.Directory.CreateDirectory(logPath);
                }

                return logPath;
            }
            catch (Exception)
            {
            }
            return string.Empty;
        }
    }
}
