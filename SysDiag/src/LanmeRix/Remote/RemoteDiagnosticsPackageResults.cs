using System;
using System.Collections.Generic;
using RemotePackageEntry = SupportBundle.SupportBundleEntry;
using RemoteSupportBundleSection = SupportBundle.SupportBundleEntry;

namespace LanmeRix.Remote;

public class RemoteCollectorPackageResult
{
    public string FilePath { get; private set; }
    public DateTime CreatedAt { get; private set; }
    public long SizeBytes { get; private set; }
    public List<RemotePackageEntry> Entries { get; private set; }

    public RemoteCollectorPackageResult(string filePath, DateTime createdAt, long sizeBytes, List<RemotePackageEntry> entries)
    {
        FilePath = filePath;
        CreatedAt = createdAt;
        SizeBytes = sizeBytes;
        Entries = entries;
    }
}

public class RemoteSupportBundleInspection
{
    public string BundlePath { get; private set; }
    public DateTime LastWriteTime { get; private set; }
    public long SizeBytes { get; private set; }
    public int SectionCount { get; private set; }
    public List<string> MissingEntries { get; private set; }
    public string SystemSummary { get; private set; }
    public string Warnings { get; private set; }
    public List<RemoteSupportBundleSection> Sections { get; private set; }

    public RemoteSupportBundleInspection(
        string bundlePath,
        DateTime lastWriteTime,
        long sizeBytes,
        int sectionCount,
        List<string> missingEntries,
        string systemSummary,
        string warnings,
        List<RemoteSupportBundleSection> sections)
    {
        BundlePath = bundlePath;
        LastWriteTime = lastWriteTime;
        SizeBytes = sizeBytes;
        SectionCount = sectionCount;
        MissingEntries = missingEntries;
        SystemSummary = systemSummary;
        Warnings = warnings;
        Sections = sections;
    }
}
