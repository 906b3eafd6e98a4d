using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using LanmeRix.Power;

namespace LanmeRix.Performance
{
    public class PerformanceTraceProfile
    {
        public string Id { get; private set; }
        public string Name { get; private set; }
        public string Mode { get; private set; }
        public string Risk { get; private set; }
        public string Description { get; private set; }
        public IReadOnlyList<string> WprProfiles { get; private set; }

        public PerformanceTraceProfile(string id, string name, string mode, string risk, string description, IReadOnlyList<string> wprProfiles)
        {
            Id = id;
            Name = name;
            Mode = mode;
            Risk = risk;
            Description = description;
            WprProfiles = wprProfiles;
        }

        public override string ToString() => Name;
    }

    public sealed record PerformanceTraceStatus(bool IsRecording, string Text);

    /// <summary>
    /// Records an ETW performance trace with Windows Performance Recorder (wpr.exe, part of Windows 10 and 11):
    /// start with a profile, reproduce the slowdown, then stop into an .etl file or cancel.
    /// </summary>
    public class PerformanceTraceRecorder
    {
        internal const string WprFileName = "wpr.exe";

        public static IReadOnlyList<PerformanceTraceProfile> Profiles { get; } =
        [
            new PerformanceTraceProfile(
                "general",
                "General slowdown",
                "File mode, CPU and general system activity",
                "Low: light overhead; the trace can hold process names, file paths and window titles.",
                "Records CPU use, disk and file activity, and general system events. Use it when the whole PC feels slow and the cause is unknown.",
                ["GeneralProfile", "CPU"]),
            new PerformanceTraceProfile(
                "disk",
                "Disk and file I/O",
                "File mode, disk and file I/O",
                "Medium: busy disks produce large traces quickly.",
                "Records every disk and file operation with the process that caused it. Use it for slow app starts, long saves and disk at 100%.",
                ["DiskIO", "FileIO"]),
            new PerformanceTraceProfile(
                "gpu",
                "Graphics and game stutter",
                "File mode, GPU, desktop composition and CPU",
                "Medium: high frame rates produce large traces; record short runs.",
                "Records GPU scheduling, frame presentation and CPU. Use it for stutter, frame drops and slow window animation.",
                ["GPU", "DesktopComposition", "CPU"]),
            new PerformanceTraceProfile(
                "network",
                "Network activity",
                "File mode, network and CPU",
                "Low: the trace can hold addresses and host names.",
                "Records network stack events with the process behind them. Use it for slow downloads, lag that follows network use and DPC spikes from network drivers.",
                ["Network", "CPU"]),
            new PerformanceTraceProfile(
                "power",
                "Power and battery drain",
                "File mode, power and CPU",
                "Low: light overhead.",
                "Records power state changes, timer resolution and CPU wakeups. Use it when the battery drains fast or the PC does not go idle.",
                ["Power", "CPU"])
        ];

        public static IReadOnlyList<string> BuildStartArguments(PerformanceTraceProfile profile)
        {
            return profile.WprProfiles.SelectMany(wprProfile => new[] { "-start", wprProfile }).Append("-filemode").ToList();
        }

        public static IReadOnlyList<string> BuildStopArguments(string outputPath)
        {
            return ["-stop", outputPath];
        }

        public static string FormatCommand(IEnumerable<string> arguments) =>
            WprFileName + " " + string.Join(" ", arguments.Select(CommandRunner.Quote));

        public static string DefaultTraceFileName(DateTime now) => $"SysDiag-trace-{now:yyyyMMdd-HHmmss}.etl";

        public PerformanceTraceStatus GetStatus(CancellationToken cancellationToken = default)
        {
            var result = CommandRunner.Run(WprFileName, ["-status"], cancellationToken);
            return ParseStatus(result);
        }

        public CommandRunResult Start(PerformanceTraceProfile profile, CancellationToken cancellationToken = default)
        {
            return CommandRunner.Run(WprFileName, BuildStartArguments(profile), cancellationToken);
        }

        public CommandRunResult Stop(string outputPath, CancellationToken cancellationToken = default)
        {
            var folder = Path.GetDirectoryName(outputPath);
            if (!string.IsNullOrEmpty(folder))
                Directory.CreateDirectory(folder);

            return CommandRunner.Run(WprFileName, BuildStopArguments(outputPath), cancellationToken);
        }

        public CommandRunResult Cancel(CancellationToken cancellationToken = default)
        {
            return CommandRunner.Run(WprFileName, ["-cancel"], cancellationToken);
        }

        // "wpr -status" prints "WPR recording is in progress..." with the time since start, or "WPR is not recording".
        internal static PerformanceTraceStatus ParseStatus(CommandRunResult result)
        {
            var text = string.Join(Environment.NewLine, new[] { result.Output, result.Error }.Where(part => !string.IsNullOrWhiteSpace(part)));
            if (text.Contains("recording is in progress", StringComparison.OrdinalIgnoreCase))
            {
                var details = text
                    .Replace("\r\n", "\n")
                    .Split('\n')
                    .Select(line => line.Trim())
                    .Where(line => line.Contains(" : ", StringComparison.Ordinal))
                    .Select(line => string.Join(": ", line.Split(':', 2).Select(part => part.Trim())));
                return new PerformanceTraceStatus(true, string.Join(Environment.NewLine, new[] { "Recording." }.Concat(details)));
            }

            if (text.Contains("not recording", StringComparison.OrdinalIgnoreCase))
                return new PerformanceTraceStatus(false, "Not recording.");

            return new PerformanceTraceStatus(false, result.ExitCode == -1
                ? "Windows Performance Recorder is not available: " + result.Error
                : string.IsNullOrWhiteSpace(text) ? $"wpr.exe returned {result.ExitCode}." : text);
        }
    }
}
