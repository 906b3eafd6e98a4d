/*
 * Starts the WinUI application either with a window or as a headless command-line export, and
 * records failures in a log file. The constructor hooks three exception sources that all end in
 * LogException and LogMessage. OnLaunched inspects the arguments first: when an export flag is
 * present, license acceptance is checked, the export runs on a worker thread, and the process ends
 * with a status code instead of showing MainWindow. The static logging methods are shared by every
 * path and append to one file under local application data.
 */
using Microsoft.UI.Xaml;
using System;
using System.IO;
using System.Linq;

namespace Selmeren.SysDiag
{
    public partial class App : Application
    {
        private const string ProductDataFolderName = "SysDiag";
        private const string ProductLogFileName = "sysdiag-v2.log";
        private Window window;

        public App()
        {
            InitializeComponent();

            // The XAML handler marks exceptions handled, so the app keeps running after logging.
            UnhandledException += App_UnhandledException;
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += (_, e) =>
            {
                LogException("TaskScheduler.UnobservedTaskException", e.Exception);
                // SetObserved marks the task exception as seen once it has been logged.
                e.SetObserved();
            };
            AppDomain.CurrentDomain.UnhandledException += (_, e) =>
            {
                // This event's exception object is not typed as Exception, so anything else is
                // logged through its ToString text.
                if (e.ExceptionObject is Exception exception)
                    LogException("AppDomain.UnhandledException", exception);
                else
                    LogMessage("AppDomain.UnhandledException", e.ExceptionObject?.ToString() ?? "Unknown exception object");
            };
        }

        protected override async void OnLaunched(Microsoft.UI.Xaml.LaunchActivatedEventArgs args)
        {
            // In command-line mode no window is created; TryHandleCommandLineAsync ends the
            // process itself.
            if (await TryHandleCommandLineAsync())
                return;

            window = new MainWindow();
            window.Activate();
        }

        /// <summary>
        /// Returns false only when neither export flag appears, letting a normal launch continue.
        /// Flags match case-insensitively anywhere in the list, and if both kinds are present the
        /// crash dump report is chosen. Exit codes: 0 success, 1 export threw, 2 output path
        /// missing, 3 license not accepted.
        /// </summary>
        private static async System.Threading.Tasks.Task<bool> TryHandleCommandLineAsync()
        {
            string[] arguments = Environment.GetCommandLineArgs();
            int exportIndex = Array.FindIndex(arguments, argument => argument.Equals("--export-support-bundle", StringComparison.OrdinalIgnoreCase));
            int dumpReportIndex = Array.FindIndex(arguments, argument => argument.Equals("--export-crash-dump-report", StringComparison.OrdinalIgnoreCase)
                || argument.Equals("--analyze-crash-dumps", StringComparison.OrdinalIgnoreCase));

            if (exportIndex < 0 && dumpReportIndex < 0)
            {
                return false;
            }

            // Both export modes require the stored acceptance to match the current license;
            // otherwise the reason is logged and the process ends with code 3.
            if (!LicenseAcceptanceStore.IsCurrentLicenseAccepted(out string licenseMessage))
            {
                LogMessage("CommandLine", "License acceptance is required before command-line diagnostics can run. Launch SysDiag normally once to review and accept the agreement. " + licenseMessage);
                Environment.ExitCode = 3;
                Microsoft.UI.Xaml.Application.Current.Exit();
                Environment.Exit(Environment.ExitCode);
                return true;
            }

            if (dumpReportIndex >= 0)
            {
                return await TryExportCrashDumpReportAsync(arguments, dumpReportIndex);
            }

            try
            {
                // The output path must be the argument right after the flag, as in
                // "--export-support-bundle out.zip --sharing-safe"; a missing or blank next
                // argument ends with code 2.
                if (exportIndex + 1 >= arguments.Length || string.IsNullOrWhiteSpace(arguments[exportIndex + 1]))
                {
                    LogMessage("CommandLine", "--export-support-bundle requires an output path.");
                    Environment.ExitCode = 2;
                    Microsoft.UI.Xaml.Application.Current.Exit();
                    Environment.Exit(Environment.ExitCode);
                    return true;
                }

                string outputPath = arguments[exportIndex + 1];
                // Only arguments after the output path are read as privacy flags.
                SupportBundle.SupportBundlePrivacyOptions options = BuildSupportBundleOptions(arguments, exportIndex + 2);
                // The export runs on a thread-pool thread, keeping the UI thread free while the
                // bundle is written; the value Create returns is not used.
                await System.Threading.Tasks.Task.Run(() =>
                {
                    var exporter = new SupportBundle.SupportBundleExporter();
                    _ = exporter.Create(outputPath, options);
                });
                LogMessage("CommandLine", "Support bundle exported to " + outputPath);
                Environment.ExitCode = 0;
            }
            catch (Exception ex)
            {
                LogException("CommandLine --export-support-bundle", ex);
                Environment.ExitCode = 1;
            }

            // Environment.Exit follows Application.Exit so the process ends here with the ExitCode
            // set above.
            Microsoft.UI.Xaml.Application.Current.Exit();
            Environment.Exit(Environment.ExitCode);
            return true;
        }

        private static async System.Threading.Tasks.Task<bool> TryExportCrashDumpReportAsync(string[] arguments, int dumpReportIndex)
        {
            try
            {
                if (dumpReportIndex + 1 >= arguments.Length || string.IsNullOrWhiteSpace(arguments[dumpReportIndex + 1]))
                {
                    LogMessage("CommandLine", arguments[dumpReportIndex] + " requires an output path.");
                    Environment.ExitCode = 2;
                    Microsoft.UI.Xaml.Application.Current.Exit();
                    Environment.Exit(Environment.ExitCode);
                    return true;
                }

                // Either opt-out flag anywhere in the arguments turns the bundled analyzer off,
                // e.g. "--analyze-crash-dumps report.txt --no-bundled-analyzer".
                bool useBundledAnalyzer = !arguments.Any(argument =>
                    argument.Equals("--fast-crash-dump-parser-only", StringComparison.OrdinalIgnoreCase)
                    || argument.Equals("--no-bundled-analyzer", StringComparison.OrdinalIgnoreCase));
                string outputPath = arguments[dumpReportIndex + 1];
                await System.Threading.Tasks.Task.Run(() => DumpLogs.CrashDumpReportExporter.Export(outputPath, useBundledAnalyzer));
                LogMessage("CommandLine", "Crash dump report exported to " + outputPath);
                Environment.ExitCode = 0;
            }
            catch (Exception exception)
            {
                LogException("CommandLine --export-crash-dump-report", exception);
                Environment.ExitCode = 1;
            }

            Microsoft.UI.Xaml.Application.Current.Exit();
            Environment.Exit(Environment.ExitCode);
            return true;
        }

        /// <summary>
        /// Starts from Default and applies flags left to right, case-insensitively, ignoring
        /// unknown arguments. --sharing-safe replaces the whole value with that preset, so flags
        /// placed before it act on the value it replaces; for include/exclude pairs the last one
        /// given wins.
        /// </summary>
        private static SupportBundle.SupportBundlePrivacyOptions BuildSupportBundleOptions(string[] arguments, int startIndex)
        {
            var options = SupportBundle.SupportBundlePrivacyOptions.Default;
            for (int index = startIndex; index < arguments.Length; index++)
            {
                switch (arguments[index].ToLowerInvariant())
                {
                    case "--sharing-safe":
                        options = SupportBundle.SupportBundlePrivacyOptions.SharingSafe;
                        break;
                    case "--redact-username":
                        options.RedactUserName = true;
                        break;
                    case "--redact-machine-name":
                        options.RedactMachineName = true;
                        break;
                    case "--redact-serials":
                    case "--redact-serial-numbers":
                        options.RedactSerialNumbers = true;
                        break;
                    case "--redact-ip-addresses":
                        options.RedactIpAddresses = true;
                        break;
                    case "--redact-file-paths":
                        options.RedactFilePaths = true;
                        break;
                    case "--include-crash-dumps":
                        options.IncludeCrashDumpSummaries = true;
                        break;
                    case "--exclude-crash-dumps":
                        options.IncludeCrashDumpSummaries = false;
                        break;
                    case "--include-raw-logs":
                        options.IncludeRawLogs = true;
                        break;
                    case "--exclude-raw-logs":
                        options.IncludeRawLogs = false;
                        break;
                }
            }

            return options;
        }

        /// <summary>
        /// Writes Exception.ToString, which carries the stack trace and inner exceptions, then
        /// type, HResult and message, then each remaining public property. Properties whose getter
        /// throws are left out, so subtype details such as a missing file's name still get logged.
        /// </summary>
        public static void LogException(string source, Exception exception)
        {
            var builder = new System.Text.StringBuilder();
            builder.AppendLine(exception.ToString());
            builder.AppendLine();
            builder.AppendLine($"Type: {exception.GetType().FullName}");
            // Eight hex digits of the signed code: -2147024894 prints as 0x80070002.
            builder.AppendLine($"HResult: 0x{exception.HResult:X8}");
            builder.AppendLine($"Message: {exception.Message}");

            foreach (var property in exception.GetType().GetProperties())
            {
                // Indexers need arguments and the named members are already covered above, so they
                // are skipped.
                if (property.GetIndexParameters().Length != 0 || property.Name is "Data" or "InnerException" or "StackTrace" or "TargetSite" or "Message" or "HResult" or "Source")
                {
                    continue;
                }

                try
                {
                    object? value = property.GetValue(exception);
                    builder.AppendLine($"{property.Name}: {value}");
                }
                catch
                {
                }
            }

            LogMessage(source, builder.ToString());
        }

        /// <summary>
        /// Appends one entry per call to sysdiag-v2.log in the SysDiag folder under local
        /// application data, creating the folder first: a local-time stamp with the source, the
        /// message, then a 70-dash separator line.
        /// </summary>
        public static void LogMessage(string source, string message)
        {
            try
            {
                string directory = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    ProductDataFolderName);
                Directory.CreateDirectory(directory);

                File.AppendAllText(
                    Path.Combine(directory, ProductLogFileName),
                    $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {source}{Environment.NewLine}{message}{Environment.NewLine}{new string('-', 70)}{Environment.NewLine}");
            }
            catch
            {
                // Logging must never cause the next crash.
            }
        }

        private void App_UnhandledException(object sender, Microsoft.UI.Xaml.UnhandledExceptionEventArgs e)
        {
            LogException("Application.UnhandledException", e.Exception);
            // Setting Handled lets the app continue after the exception is logged.
            e.Handled = true;
        }
    }
}
