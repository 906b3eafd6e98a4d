/*
 * Data classes describe a finished support bundle: its output path, its creation time, each entry
 * written with its size, and warnings recorded per section with an error type and message. Private
 * setters fix every property at construction, but the lists stay mutable through their references.
 */
using System;
using System.Collections.Generic;

namespace SupportBundle;

public class SupportBundleResult
{
    public string FilePath { get; private set; }
    public DateTime CreatedAt { get; private set; }
    public List<SupportBundleEntry> Entries { get; private set; }
    public List<SupportBundleWarning> Warnings { get; private set; }

    /// <summary>
    /// The constructor stores the given lists by reference with no copying or null checks, so the
    /// caller and this result share the same list contents.
    /// </summary>
    public SupportBundleResult(string filePath, DateTime createdAt, List<SupportBundleEntry> entries, List<SupportBundleWarning> warnings)
    {
        FilePath = filePath;
        CreatedAt = createdAt;
        Entries = entries;
        Warnings = warnings;
    }
}

public class SupportBundleEntry
{
    public string Name { get; private set; }
    public long SizeBytes { get; private set; }

    public SupportBundleEntry(string name, long sizeBytes)
    {
        Name = name;
        SizeBytes = sizeBytes;
    }
}

public class SupportBundleWarning
{
    public string Section { get; private set; }
    public string ErrorType { get; private set; }
    public string Message { get; private set; }

    public SupportBundleWarning(string section, string errorType, string message)
    {
        Section = section;
        ErrorType = errorType;
        Message = message;
    }
}
