/*
 * Builds a ZIP that carries a copy of the app folder next to a README, a cmd launcher and a
 * PowerShell collector script, and separately opens a returned support-bundle ZIP to summarize it.
 * CreateCollectorPackage writes the three generated text entries through AddText first, then every
 * file under the app folder under a "SysDiag/" prefix, recording each entry's name and
 * uncompressed size. InspectSupportBundle opens the bundle through TryOpenBundle, lists its file
 * entries, reads short previews of two known text entries with ReadEntryPreview, and reports which
 * names from ExpectedBundleEntries are absent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using RemotePackageEntry = SupportBundle.SupportBundleEntry;
using RemoteSupportBundleSection = SupportBundle.SupportBundleEntry;

namespace LanmeRix.Remote;

public class RemoteDiagnosticsPackage
{
    private const string AppFolderName = "SysDiag";
    /// <summary>
    /// UTF-8 without a byte-order mark, so the generated README and script start directly with
    /// their text.
    /// </summary>
    private static readonly Encoding Utf8NoBom = new UTF8Encoding(false);

    public RemoteCollectorPackageResult CreateCollectorPackage(string outputPath, string appFolder)
    {
        if (string.IsNullOrWhiteSpace(outputPath))
        {
            throw new ArgumentException("Choose where the remote diagnostic package should be saved.", nameof(outputPath));
        }

        if (string.IsNullOrWhiteSpace(appFolder) || !Directory.Exists(appFolder))
        {
            throw new DirectoryNotFoundException("The SysDiag app folder could not be found.");
        }

        // For a bare file name this yields an empty value, so no folder is created and the file
        // lands in the current directory.
        var outputDirectory = Path.GetDirectoryName(outputPath);
        if (!string.IsNullOrWhiteSpace(outputDirectory))
        {
            Directory.CreateDirectory(outputDirectory);
        }

        // The old file is removed first because FileMode.CreateNew below fails if the file still
        // exists.
        if (File.Exists(outputPath))
        {
            File.Delete(outputPath);
        }

        var entries = new List<RemotePackageEntry>();
        // The archive must be disposed, which finishes the ZIP, before the output length is read
        // after this block.
        using (var output = new FileStream(outputPath, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None))
        using (var archive = new ZipArchive(output, ZipArchiveMode.Create))
        {
            AddText(archive, entries, "README-remote-collection.txt", BuildReadMe());
            AddText(archive, entries, "Collect-SysDiag.cmd", BuildCmdLauncher(), Encoding.ASCII);
            AddText(archive, entries, "Collect-SysDiag.ps1", BuildPowerShellCollector());

            var sourceFullPath = Path.GetFullPath(outputPath);
            foreach (var sourcePath in Directory.EnumerateFiles(appFolder, "*", SearchOption.AllDirectories))
            {
                // When the output path lies inside appFolder, this skip keeps the package from
                // adding the ZIP that is being written into itself.
                if (Path.GetFullPath(sourcePath).Equals(sourceFullPath, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                var relativePath = Path.GetRelativePath(appFolder, sourcePath);
                // For example, appFolder C:\Apps\SysDiag and file C:\Apps\SysDiag\data\x.json give
                // the entry "SysDiag/data/x.json", which matches the SysDiag\SysDiag.exe path the
                // script looks for.
                var entryName = "SysDiag/" + relativePath.Replace(Path.DirectorySeparatorChar, '/');
                ZipFileExtensions.CreateEntryFromFile(
                    archive,
                    sourcePath,
                    entryName,
                    CompressionLevel.Optimal);

                // The recorded size is the source file's uncompressed length, not its compressed
                // size in the archive.
                var length = new FileInfo(sourcePath).Length;
                entries.Add(new RemotePackageEntry(entryName, length));
            }
        }

        var outputInfo = new FileInfo(outputPath);
        return new RemoteCollectorPackageResult(outputPath, DateTime.Now, outputInfo.Length, entries);
    }

    public RemoteSupportBundleInspection InspectSupportBundle(string bundlePath)
    {
        if (string.IsNullOrWhiteSpace(bundlePath) || !File.Exists(bundlePath))
        {
            throw new FileNotFoundException("Choose a returned SysDiag support bundle.", bundlePath);
        }

        var info = new FileInfo(bundlePath);
        // A null archive is allowed with using; disposal is simply skipped.
        using var archive = TryOpenBundle(bundlePath, out var openError);
        if (archive == null)
        {
            // An unreadable ZIP reports zero sections, every expected name as missing, an empty
            // summary, and the open error in the warnings position.
            return new RemoteSupportBundleInspection(
                bundlePath,
                info.LastWriteTime,
                info.Length,
                0,
                ExpectedBundleEntries.ToList(),
                "",
                openError,
                []);
        }

        // Entries with an empty Name are folder entries whose full name ends in '/', so only files
        // are listed, sorted by full path.
        var sections = archive.Entries
            .Where(entry => !string.IsNullOrWhiteSpace(entry.Name))
            .Select(entry => new RemoteSupportBundleSection(entry.FullName, entry.Length))
            .OrderBy(section => section.Name)
            .ToList();

        // The previews are capped at 14 and 12 lines; an absent entry gives an empty string.
        var systemSummary = ReadEntryPreview(archive, "summary/system-summary.txt", 14);
        var warnings = ReadEntryPreview(archive, "collection-warnings.txt", 12);
        // Lookup is by exact entry name, so bundle entries must use the forward-slash paths listed
        // below.
        var missingEntries = ExpectedBundleEntries.Where(name => archive.GetEntry(name) == null).ToList();

        return new RemoteSupportBundleInspection(
            bundlePath,
            info.LastWriteTime,
            info.Length,
            sections.Count,
            missingEntries,
            systemSummary,
            warnings,
            sections);
    }

    /// <summary>
    /// Only the presence of these names is checked, never their content.
    /// </summary>
    private static readonly string[] ExpectedBundleEntries =
        [
            "README.txt",
            "summary/system-summary.txt",
            "hardware/storage.csv",
            "hardware/deep-storage-health-summary.txt",
            "network/network-diagnostics.txt",
            "performance/performance-summary.txt",
            "timeline/correlation-insights.txt",
            "reliability/reliability-summary.txt",
            "system/event-log.csv",
            "custom-checks/custom-checks.csv",
            "custom-checks/search-folders.txt"
        ];

    /// <summary>
    /// Only InvalidDataException becomes an error message; other failures, such as access or I/O
    /// errors, reach the caller.
    /// </summary>
    private static ZipArchive? TryOpenBundle(string bundlePath, out string error)
    {
        error = "";
        try
        {
            return ZipFile.OpenRead(bundlePath);
        }
        catch (InvalidDataException exception)
        {
            error = $"{Path.GetFileName(bundlePath)} is not a readable ZIP support bundle: {exception.Message}";
            return null;
        }
    }

    /// <summary>
    /// The byte count is computed before writing; for the two encodings used here no preamble is
    /// written, so it equals the bytes stored in the entry.
    /// </summary>
    private static void AddText(
        ZipArchive archive,
        List<RemotePackageEntry> entries,
        string entryName,
        string text,
        Encoding? encoding = null)
    {
        encoding ??= Utf8NoBom;
        var byteCount = encoding.GetByteCount(text);
        var entry = archive.CreateEntry(entryName, CompressionLevel.Optimal);
        using (var stream = entry.Open())
        using (var writer = new StreamWriter(stream, encoding))
        {
            writer.Write(text);
            writer.Flush();
        }

        entries.Add(new RemotePackageEntry(entryName, byteCount));
    }

    private static string BuildReadMe()
    {
        // Raw literal with its closing quotes at column zero, so no indentation is stripped from
        // the lines.
        return """
SysDiag remote diagnostics package
==================================

Send this whole ZIP to the other machine.

On the other machine:
1. Extract the ZIP to a normal folder.
2. Right-click Collect-SysDiag.cmd and choose Run as administrator.
3. Wait for the command window to say that the bundle was created.
4. Send back only the generated SysDiag-remote-*.zip support bundle.

The diagnostic run stores data locally first. It does not upload anything by itself.
The returned bundle can contain machine names, driver names, update titles,
hardware identifiers, event messages, and service paths.
""";
    }

    private static string BuildCmdLauncher()
    {
        // %~dp0 expands to the batch file's own folder with a trailing backslash, and ERRORLEVEL
        // is saved before echo and pause so exit returns PowerShell's code.
        string[] lines =
        [
            "@echo off",
            "setlocal",
            "powershell.exe -NoProfile -ExecutionPolicy Bypass -File \"%~dp0Collect-SysDiag.ps1\"",
            "set \"SYSDIAG_EXIT=%ERRORLEVEL%\"",
            "echo.",
            "pause",
            "exit /b %SYSDIAG_EXIT%"
        ];

        // Joining with Environment.NewLine plus a final newline gives every line, including the
        // last, a line ending.
        return string.Join(Environment.NewLine, lines) + Environment.NewLine;
    }

    private static string BuildPowerShellCollector()
    {
        // The ready check polls up to 40 times at 500 ms, about 20 seconds, retrying while the
        // file is absent or cannot be opened for reading; a file that opens but is empty returns
        // false at once. The script escapes embedded double quotes in the output path, waits for
        // SysDiag to exit, only warns on a nonzero exit code when the bundle is readable, and
        // exits 1 on any failure.
        string[] lines =
        [
            "$ErrorActionPreference = 'Stop'",
            "",
            "function Test-SysDiagBundleReady {",
            "    param([string]$Path)",
            "",
            "    for ($attempt = 0; $attempt -lt 40; $attempt++) {",
            "        if (Test-Path -LiteralPath $Path) {",
            "            try {",
            "                $stream = [System.IO.File]::Open($Path, 'Open', 'Read', 'Read')",
            "                try {",
            "                    return $stream.Length -gt 0",
            "                }",
            "                finally {",
            "                    $stream.Dispose()",
            "                }",
            "            }",
            "            catch {",
            "                Start-Sleep -Milliseconds 500",
            "            }",
            "        }",
            "        else {",
            "            Start-Sleep -Milliseconds 500",
            "        }",
            "    }",
            "",
            "    return $false",
            "}",
            "",
            "try {",
            "    $root = Split-Path -Parent $MyInvocation.MyCommand.Path",
            "    $sysDiag = Join-Path $root 'SysDiag\\SysDiag.exe'",
            "    if (-not (Test-Path -LiteralPath $sysDiag)) {",
            "        throw \"SysDiag executable not found: $sysDiag\"",
            "    }",
            "",
            "    $stamp = Get-Date -Format 'yyyyMMdd-HHmmss'",
            "    $computer = $env:COMPUTERNAME",
            "    if ([string]::IsNullOrWhiteSpace($computer)) {",
            "        $computer = 'UnknownComputer'",
            "    }",
            "",
            "    $output = Join-Path $root \"SysDiag-remote-$computer-$stamp.zip\"",
            "    Write-Host \"Collecting SysDiag support bundle...\"",
            "    Write-Host \"Output: $output\"",
            "",
            "    $argumentLine = '--export-support-bundle \"' + ($output -replace '\"', '\\\"') + '\"'",
            "    $process = Start-Process -FilePath $sysDiag -ArgumentList $argumentLine -Wait -PassThru",
            "    $exitCode = $process.ExitCode",
            "",
            "    if (-not (Test-SysDiagBundleReady -Path $output)) {",
            "        throw \"SysDiag did not create a readable support bundle. Result code: $exitCode\"",
            "    }",
            "",
            "    if ($null -ne $exitCode -and $exitCode -ne 0) {",
            "        Write-Warning \"SysDiag returned result code $exitCode, but the bundle was created and is readable.\"",
            "    }",
            "",
            "    Write-Host \"\"",
            "    Write-Host \"Done. Send this file back:\"",
            "    Write-Host $output",
            "    exit 0",
            "}",
            "catch {",
            "    Write-Error $_.Exception.Message",
            "    exit 1",
            "}"
        ];

        return string.Join(Environment.NewLine, lines) + Environment.NewLine;
    }

    /// <summary>
    /// Reads at most maximumLines lines with BOM detection; for example, a 20-line entry with a
    /// maximum of 14 returns its first 14 lines joined by Environment.NewLine, and an empty entry
    /// returns an empty string.
    /// </summary>
    private static string ReadEntryPreview(ZipArchive archive, string entryName, int maximumLines)
    {
        var entry = archive.GetEntry(entryName);
        if (entry == null)
        {
            return "";
        }

        using var stream = entry.Open();
        using var reader = new StreamReader(stream, Encoding.UTF8, detectEncodingFromByteOrderMarks: true);
        var lines = new List<string>();
        while (!reader.EndOfStream && lines.Count < maximumLines)
        {
            lines.Add(reader.ReadLine() ?? "");
        }

        return string.Join(Environment.NewLine, lines);
    }
}
