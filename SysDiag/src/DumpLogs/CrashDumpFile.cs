/*
 * Holds everything known about one crash dump: file-system facts, header details, exception or
 * bugcheck data, module lists, parser status and an analysis. The constructor stores each value,
 * then builds the analysis from the finished instance unless one is supplied. Setters are private
 * and only the constructor assigns them, so a new analyzer summary is applied by building a
 * replacement instance through WithAnalyzerOutput rather than by mutation. Two computed properties
 * turn the crash code and exception address into display text.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace DumpLogs;

public sealed class CrashDumpFile
{
    /// <summary>
    /// Takes every field positionally, so callers must keep argument order exactly in step with
    /// this list. The optional analysis lets a caller that has already run the analyzer skip a
    /// second run.
    /// </summary>
    public CrashDumpFile(
        string filePath,
        string fileName,
        string directoryPath,
        long sizeBytes,
        DateTime lastWriteTime,
        string dumpFormat,
        bool isMinidump,
        bool isKernelDump,
        DateTime? dumpTime,
        string processorArchitecture,
        int processorCount,
        string operatingSystem,
        uint? exceptionCode,
        ulong? exceptionAddress,
        uint? exceptionThreadId,
        string exceptionThreadName,
        uint? processId,
        string processTimeSummary,
        string processorPowerSummary,
        List<ulong> exceptionParameters,
        uint? bugCheckCode,
        ulong? bugCheckParameter1,
        ulong? bugCheckParameter2,
        ulong? bugCheckParameter3,
        ulong? bugCheckParameter4,
        int moduleCount,
        List<string> modules,
        int unloadedModuleCount,
        List<string> unloadedModules,
        string exceptionModule,
        string exceptionUnloadedModule,
        string exceptionModuleOffset,
        string exceptionUnloadedModuleOffset,
        string exceptionMemoryRegion,
        string processName,
        string dumpComment,
        string parserStatus,
        string analyzerSummary,
        CrashDumpAnalysis analysis = null)
    {
        FilePath = filePath;
        FileName = fileName;
        DirectoryPath = directoryPath;
        SizeBytes = sizeBytes;
        LastWriteTime = lastWriteTime;

        DumpFormat = dumpFormat;
        IsMinidump = isMinidump;
        IsKernelDump = isKernelDump;
        DumpTime = dumpTime;
        ProcessorArchitecture = processorArchitecture;
        ProcessorCount = processorCount;
        OperatingSystem = operatingSystem;
        ExceptionCode = exceptionCode;
        ExceptionAddress = exceptionAddress;
        ExceptionThreadId = exceptionThreadId;
        ExceptionThreadName = exceptionThreadName;
        ProcessId = processId;
        ProcessTimeSummary = processTimeSummary;
        ProcessorPowerSummary = processorPowerSummary;
        // A null exception parameter list becomes an empty list so readers can enumerate it
        // without a null check. Modules and UnloadedModules get no such default and are stored as
        // given, possibly null.
        ExceptionParameters = exceptionParameters ?? new List<ulong>();
        BugCheckCode = bugCheckCode;
        BugCheckParameter1 = bugCheckParameter1;
        BugCheckParameter2 = bugCheckParameter2;
        BugCheckParameter3 = bugCheckParameter3;
        BugCheckParameter4 = bugCheckParameter4;
        ModuleCount = moduleCount;
        Modules = modules;
        UnloadedModuleCount = unloadedModuleCount;
        UnloadedModules = unloadedModules;
        ExceptionModule = exceptionModule;
        ExceptionUnloadedModule = exceptionUnloadedModule;
        ExceptionModuleOffset = exceptionModuleOffset;
        ExceptionUnloadedModuleOffset = exceptionUnloadedModuleOffset;
        ExceptionMemoryRegion = exceptionMemoryRegion;
        ProcessName = processName;
        DumpComment = dumpComment;

        ParserStatus = parserStatus;
        AnalyzerSummary = analyzerSummary;
        // Runs last on purpose: CrashDumpAnalyzer.Create receives this instance, and every other
        // property is already assigned by then. Moving this line earlier would hand the analyzer
        // an instance whose later properties still hold default values.
        Analysis = analysis ?? CrashDumpAnalyzer.Create(this, analyzerSummary);
    }

    /// <summary>
    /// All properties have private setters and are written only by the constructor. The list-valued
    /// ones still expose mutable List objects.
    /// </summary>
    public string FilePath { get; private set; }
    public string FileName { get; private set; }
    public string DirectoryPath { get; private set; }
    public long SizeBytes { get; private set; }
    public DateTime LastWriteTime { get; private set; }

    public string DumpFormat { get; private set; }
    public bool IsMinidump { get; private set; }
    public bool IsKernelDump { get; private set; }
    public DateTime? DumpTime { get; private set; }
    public string ProcessorArchitecture { get; private set; }
    public int ProcessorCount { get; private set; }
    public string OperatingSystem { get; private set; }
    public uint? ExceptionCode { get; private set; }
    public ulong? ExceptionAddress { get; private set; }
    public uint? ExceptionThreadId { get; private set; }
    public string ExceptionThreadName { get; private set; }
    public uint? ProcessId { get; private set; }
    public string ProcessTimeSummary { get; private set; }
    public string ProcessorPowerSummary { get; private set; }
    public List<ulong> ExceptionParameters { get; private set; }
    public uint? BugCheckCode { get; private set; }
    public ulong? BugCheckParameter1 { get; private set; }
    public ulong? BugCheckParameter2 { get; private set; }
    public ulong? BugCheckParameter3 { get; private set; }
    public ulong? BugCheckParameter4 { get; private set; }
    public int ModuleCount { get; private set; }
    public List<string> Modules { get; private set; }
    public int UnloadedModuleCount { get; private set; }
    public List<string> UnloadedModules { get; private set; }
    public string ExceptionModule { get; private set; }
    public string ExceptionUnloadedModule { get; private set; }
    public string ExceptionModuleOffset { get; private set; }
    public string ExceptionUnloadedModuleOffset { get; private set; }
    public string ExceptionMemoryRegion { get; private set; }
    public string ProcessName { get; private set; }
    public string DumpComment { get; private set; }

    public string ParserStatus { get; private set; }
    public string AnalyzerSummary { get; private set; }
    public CrashDumpAnalysis Analysis { get; private set; }

    /// <summary>
    /// A bugcheck code takes precedence over an exception code when both are present. A bugcheck of
    /// 0x1A prints unpadded as "Bugcheck 0x1A". An exception code of 5 is padded to eight digits as
    /// "Exception 0x00000005". If neither is present, a fixed message is returned.
    /// </summary>
    public string CrashCodeText
    {
        get
        {
            if (BugCheckCode.HasValue)
            {
                return $"Bugcheck 0x{BugCheckCode.Value:X}";
            }

            if (ExceptionCode.HasValue)
            {
                return $"Exception 0x{ExceptionCode.Value:X8}";
            }

            return "No crash code was found in this crash file";
        }
    }

    /// <summary>
    /// Formats the exception address as uppercase hex with no padding, so 4096 becomes "0x1000". A
    /// missing address yields "Not reported" rather than an empty string.
    /// </summary>
    public string CrashLocationText
    {
        get
        {
            if (!ExceptionAddress.HasValue)
            {
                return "Not reported";
            }

            return $"0x{ExceptionAddress.Value:X}";
        }
    }

    /// <summary>
    /// Returns a copy that differs only in AnalyzerSummary and Analysis. The new analysis is
    /// computed from this instance, which still carries the old summary, plus the new summary text.
    /// Passing it in keeps the constructor from running the analyzer a second time. The three lists
    /// are passed by reference, not copied, so the original and the returned instance share them
    /// and a change to one list shows in both.
    /// </summary>
    public CrashDumpFile WithAnalyzerOutput(string analyzerSummary)
    {
        var refreshedAnalysis = CrashDumpAnalyzer.Create(this, analyzerSummary);
        return new CrashDumpFile(
            FilePath,
            FileName,
            DirectoryPath,
            SizeBytes,
            LastWriteTime,
            DumpFormat,
            IsMinidump,
            IsKernelDump,
            DumpTime,
            ProcessorArchitecture,
            ProcessorCount,
            OperatingSystem,
            ExceptionCode,
            ExceptionAddress,
            ExceptionThreadId,
            ExceptionThreadName,
            ProcessId,
            ProcessTimeSummary,
            ProcessorPowerSummary,
            ExceptionParameters,
            BugCheckCode,
            BugCheckParameter1,
            BugCheckParameter2,
            BugCheckParameter3,
            BugCheckParameter4,
            ModuleCount,
            Modules,
            UnloadedModuleCount,
            UnloadedModules,
            ExceptionModule,
            ExceptionUnloadedModule,
            ExceptionModuleOffset,
            ExceptionUnloadedModuleOffset,
            ExceptionMemoryRegion,
            ProcessName,
            DumpComment,
            ParserStatus,
            analyzerSummary,
            refreshedAnalysis);
    }
}
