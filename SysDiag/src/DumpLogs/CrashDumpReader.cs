using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace DumpLogs;

/// <summary>
/// Finds the crash dump files Windows writes and reads each one's header and minidump streams.
/// </summary>
public static class CrashDumpReader
{
    private const uint MinidumpSignature = 0x504D444D; // "MDMP"
    private const uint PageSignature = 0x45474150; // "PAGE"
    private const uint Dump32Signature = 0x504D5544; // "DUMP"
    private const uint Dump64Signature = 0x34365544; // "DU64"
    private const ulong PagePattern = 0x4547415045474150; // "PAGEPAGE" marks an unused kernel header field

    private const uint ModuleListStream = 4;
    private const uint ExceptionStream = 6;
    private const uint SystemInfoStream = 7;
    private const uint CommentStreamA = 10;
    private const uint CommentStreamW = 11;
    private const uint UnloadedModuleListStream = 14;
    private const uint MiscInfoStream = 15;
    private const uint ThreadNamesStream = 24;

    private const uint MiscProcessId = 0x1;
    private const uint MiscProcessTimes = 0x2;
    private const uint MiscProcessorPowerInfo = 0x4;
    private const int MinidumpModuleSize = 108;

    /// <summary>
    /// The system minidump folder, MEMORY.DMP, LiveKernelReports (searched with its subfolders) and the per-user CrashDumps folder.
    /// </summary>
    public static List<string> GetDumpLocations()
    {
        var locations = new List<string>();
        string windowsFolder = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
        if (!string.IsNullOrEmpty(windowsFolder))
        {
            locations.Add(Path.Combine(windowsFolder, "Minidump"));
            locations.Add(Path.Combine(windowsFolder, "MEMORY.DMP"));
            locations.Add(Path.Combine(windowsFolder, "LiveKernelReports"));
        }

        locations.Add(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CrashDumps"));
        return locations;
    }

    /// <summary>
    /// Dump files in every dump location, newest first.
    /// </summary>
    public static List<string> FindDumpFiles()
    {
        var files = new List<string>();
        foreach (string location in GetDumpLocations())
        {
            if (File.Exists(location))
            {
                files.Add(location);
            }
            else if (Directory.Exists(location))
            {
                var options = new EnumerationOptions
                {
                    IgnoreInaccessible = true,
                    MatchCasing = MatchCasing.CaseInsensitive,
                    RecurseSubdirectories = Path.GetFileName(location).Equals("LiveKernelReports", StringComparison.OrdinalIgnoreCase)
                };
                files.AddRange(Directory.EnumerateFiles(location, "*.dmp", options));
            }
        }

        return files.OrderByDescending(File.GetLastWriteTime).ToList();
    }

    public static List<CrashDumpFile> ReadAll()
    {
        return FindDumpFiles().Select(Read).ToList();
    }

    /// <summary>
    /// Reads a dump file. A file that can't be read, is cut short or isn't a crash dump gives a result whose ParserStatus says so.
    /// </summary>
    public static CrashDumpFile Read(string filePath)
    {
        var file = new FileInfo(filePath);
        var facts = new DumpFacts();
        string status;
        try
        {
            using var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            byte[] signature = ReadAt(stream, 0, 8, "dump signature");
            uint first = U32(signature, 0);
            uint second = U32(signature, 4);
            if (first == MinidumpSignature)
            {
                status = ReadMinidump(stream, facts);
            }
            else if (first == PageSignature && (second == Dump64Signature || second == Dump32Signature))
            {
                status = ReadKernelDump(stream, second == Dump64Signature, facts);
            }
            else
            {
                status = "Unreadable: this is not a Windows crash dump (no MDMP, PAGEDUMP or PAGEDU64 signature).";
            }
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or InvalidDataException)
        {
            facts = new DumpFacts();
            status = exception is EndOfStreamException or InvalidDataException
                ? "Unreadable: " + exception.Message + " The dump is truncated or damaged."
                : "Unreadable: " + exception.Message;
        }

        return facts.ToCrashDumpFile(file, status);
    }

    private static string ReadMinidump(Stream stream, DumpFacts facts)
    {
        byte[] header = ReadAt(stream, 0, 32, "minidump header");
        uint streamCount = U32(header, 8);
        uint directoryRva = U32(header, 12);
        uint timeDateStamp = U32(header, 20);
        ulong flags = U64(header, 24);

        facts.DumpFormat = (flags & 0x2) != 0 ? "User-mode minidump with full memory" : "User-mode minidump";
        facts.IsMinidump = true;
        facts.DumpTime = timeDateStamp == 0 ? null : DateTimeOffset.FromUnixTimeSeconds(timeDateStamp).LocalDateTime;

        byte[] directory = ReadAt(stream, directoryRva, streamCount * 12L, "minidump stream directory");
        var threadNames = new Dictionary<uint, string>();
        for (int index = 0; index < streamCount; index++)
        {
            uint streamType = U32(directory, index * 12);
            uint dataSize = U32(directory, index * 12 + 4);
            uint rva = U32(directory, index * 12 + 8);
            switch (streamType)
            {
                case SystemInfoStream:
                    ReadSystemInfo(stream, ReadStream(stream, rva, dataSize, 32, "system information stream"), facts);
                    break;
                case ExceptionStream:
                    ReadException(ReadStream(stream, rva, dataSize, 168, "exception stream"), facts);
                    break;
                case ModuleListStream:
                    facts.LoadedModules = ReadModuleList(stream, ReadStream(stream, rva, dataSize, 4, "module list stream"));
                    break;
                case UnloadedModuleListStream:
                    facts.UnloadedModuleRanges = ReadUnloadedModuleList(stream, ReadStream(stream, rva, dataSize, 12, "unloaded module list stream"));
                    break;
                case MiscInfoStream:
                    ReadMiscInfo(ReadStream(stream, rva, dataSize, 24, "misc information stream"), facts);
                    break;
                case CommentStreamA:
                    facts.DumpComment = Encoding.ASCII.GetString(ReadAt(stream, rva, dataSize, "comment stream")).TrimEnd('\0').Trim();
                    break;
                case CommentStreamW:
                    facts.DumpComment = Encoding.Unicode.GetString(ReadAt(stream, rva, dataSize, "comment stream")).TrimEnd('\0').Trim();
                    break;
                case ThreadNamesStream:
                    byte[] names = ReadStream(stream, rva, dataSize, 4, "thread name stream");
                    Check(names, 4 + U32(names, 0) * 12L, "thread name stream");
                    for (int nameIndex = 0; nameIndex < U32(names, 0); nameIndex++)
                    {
                        threadNames[U32(names, 4 + nameIndex * 12)] = ReadMinidumpString(stream, U64(names, 8 + nameIndex * 12));
                    }

                    break;
            }
        }

        if (facts.ExceptionThreadId is uint threadId && threadNames.TryGetValue(threadId, out string threadName))
        {
            facts.ExceptionThreadName = threadName;
        }

        facts.ProcessName = facts.LoadedModules.Count > 0 ? facts.LoadedModules[0].FileName : string.Empty;
        facts.LocateException();
        return $"Read the minidump header and {streamCount} streams.";
    }

    private static void ReadSystemInfo(Stream stream, byte[] data, DumpFacts facts)
    {
        facts.ProcessorArchitecture = U16(data, 0) switch
        {
            0 => "x86",
            5 => "ARM",
            6 => "IA64",
            9 => "x64",
            12 => "ARM64",
            ushort other => $"Unknown (0x{other:X})"
        };
        facts.ProcessorCount = data[6];
        string servicePack = U32(data, 24) == 0 ? string.Empty : ReadMinidumpString(stream, U32(data, 24));
        facts.OperatingSystem = $"Windows {U32(data, 8)}.{U32(data, 12)} build {U32(data, 16)} {servicePack}".Trim();
    }

    private static void ReadException(byte[] data, DumpFacts facts)
    {
        facts.ExceptionThreadId = U32(data, 0);
        facts.ExceptionCode = U32(data, 8);
        facts.ExceptionAddress = U64(data, 24);
        uint parameterCount = Math.Min(U32(data, 32), 15u);
        for (int index = 0; index < parameterCount; index++)
        {
            facts.ExceptionParameters.Add(U64(data, 40 + index * 8));
        }
    }

    private static List<ModuleRange> ReadModuleList(Stream stream, byte[] data)
    {
        uint count = U32(data, 0);
        Check(data, 4 + (long)count * MinidumpModuleSize, "module list stream");
        var modules = new List<ModuleRange>();
        for (int index = 0; index < count; index++)
        {
            int offset = 4 + index * MinidumpModuleSize;
            modules.Add(new ModuleRange(ReadMinidumpString(stream, U32(data, offset + 20)), U64(data, offset), U32(data, offset + 8)));
        }

        return modules;
    }

    private static List<ModuleRange> ReadUnloadedModuleList(Stream stream, byte[] data)
    {
        uint headerSize = U32(data, 0);
        uint entrySize = U32(data, 4);
        uint count = U32(data, 8);
        Check(data, entrySize < 24 ? long.MaxValue : headerSize + (long)count * entrySize, "unloaded module list stream");
        var modules = new List<ModuleRange>();
        for (int index = 0; index < count; index++)
        {
            int offset = (int)(headerSize + index * entrySize);
            modules.Add(new ModuleRange(ReadMinidumpString(stream, U32(data, offset + 20)), U64(data, offset), U32(data, offset + 8)));
        }

        return modules;
    }

    private static void ReadMiscInfo(byte[] data, DumpFacts facts)
    {
        uint size = U32(data, 0);
        uint flags = U32(data, 4);
        if ((flags & MiscProcessId) != 0)
        {
            facts.ProcessId = U32(data, 8);
        }

        if ((flags & MiscProcessTimes) != 0)
        {
            DateTime started = DateTimeOffset.FromUnixTimeSeconds(U32(data, 12)).LocalDateTime;
            facts.ProcessTimeSummary = $"Started {started:yyyy-MM-dd HH:mm:ss}; user time {U32(data, 16)} s; kernel time {U32(data, 20)} s";
        }

        if (size >= 44 && (flags & MiscProcessorPowerInfo) != 0)
        {
            Check(data, 44, "misc information stream");
            facts.ProcessorPowerSummary = $"{U32(data, 28)} MHz of {U32(data, 24)} MHz maximum (limit {U32(data, 32)} MHz); idle state {U32(data, 40)} of {U32(data, 36)}";
        }
    }

    private static string ReadKernelDump(Stream stream, bool is64Bit, DumpFacts facts)
    {
        byte[] header = ReadAt(stream, 0, is64Bit ? 0x2000 : 0x1000, "kernel dump header");
        uint machine = U32(header, is64Bit ? 0x30 : 0x20);
        uint dumpType = U32(header, is64Bit ? 0xF98 : 0xF88);
        ulong systemTime = U64(header, is64Bit ? 0xFA8 : 0xFC0);

        facts.IsKernelDump = true;
        facts.DumpFormat = $"Kernel dump, {(is64Bit ? "64" : "32")}-bit, " + dumpType switch
        {
            1 => "complete memory",
            2 => "kernel memory (summary)",
            3 => "header only",
            4 => "small memory (triage)",
            5 => "complete memory (bitmap)",
            6 => "kernel memory (bitmap)",
            7 => "automatic",
            _ => "type not reported"
        };
        facts.DumpTime = systemTime == 0 || systemTime == PagePattern || systemTime > (ulong)DateTime.MaxValue.ToFileTimeUtc()
            ? null
            : DateTime.FromFileTimeUtc((long)systemTime).ToLocalTime();
        facts.ProcessorArchitecture = machine switch
        {
            0x14C => "x86",
            0x1C4 => "ARM",
            0x8664 => "x64",
            0xAA64 => "ARM64",
            _ => $"Unknown (0x{machine:X})"
        };
        facts.ProcessorCount = (int)U32(header, is64Bit ? 0x34 : 0x24);
        facts.OperatingSystem = $"Windows build {U32(header, 0x0C)}";
        facts.BugCheckCode = U32(header, is64Bit ? 0x38 : 0x28);
        facts.BugCheckParameters = Enumerable.Range(0, 4)
            .Select(index => is64Bit ? U64(header, 0x40 + index * 8) : U32(header, 0x2C + index * 4))
            .ToArray();
        string comment = Encoding.ASCII.GetString(header, is64Bit ? 0xFB0 : 0x820, 128).Split('\0')[0];
        facts.DumpComment = comment.Replace("PAGE", string.Empty).Trim().Length == 0 ? string.Empty : comment.Trim();
        return "Read the kernel dump header.";
    }

    private static string ReadMinidumpString(Stream stream, ulong rva)
    {
        uint length = U32(ReadAt(stream, (long)rva, 4, "module or thread name"), 0);
        return Encoding.Unicode.GetString(ReadAt(stream, (long)rva + 4, length, "module or thread name"));
    }

    private static byte[] ReadStream(Stream stream, uint rva, uint dataSize, int minimumSize, string part)
    {
        if (dataSize < minimumSize)
        {
            throw new InvalidDataException($"The {part} is smaller than its layout.");
        }

        return ReadAt(stream, rva, dataSize, part);
    }

    private static byte[] ReadAt(Stream stream, long offset, long count, string part)
    {
        if (offset < 0 || count < 0 || offset + count > stream.Length)
        {
            throw new EndOfStreamException($"The file ends inside the {part}.");
        }

        var buffer = new byte[count];
        stream.Position = offset;
        stream.ReadExactly(buffer);
        return buffer;
    }

    private static void Check(byte[] data, long needed, string part)
    {
        if (needed > data.Length)
        {
            throw new InvalidDataException($"The {part} lists more entries than it holds.");
        }
    }

    private static ushort U16(byte[] data, int offset) => BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(offset));

    private static uint U32(byte[] data, int offset) => BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(offset));

    private static ulong U64(byte[] data, int offset) => BinaryPrimitives.ReadUInt64LittleEndian(data.AsSpan(offset));

    private sealed record ModuleRange(string Name, ulong Base, uint Size)
    {
        public string FileName => Name.Substring(Name.LastIndexOfAny(new[] { '\\', '/' }) + 1);

        public bool Contains(ulong address) => address >= Base && address - Base < Size;

        public override string ToString() => $"{Name} at 0x{Base:X} ({Size:N0} bytes)";
    }

    private sealed class DumpFacts
    {
        public string DumpFormat = "Unknown";
        public bool IsMinidump;
        public bool IsKernelDump;
        public DateTime? DumpTime;
        public string ProcessorArchitecture = string.Empty;
        public int ProcessorCount;
        public string OperatingSystem = string.Empty;
        public uint? ExceptionCode;
        public ulong? ExceptionAddress;
        public uint? ExceptionThreadId;
        public string ExceptionThreadName = string.Empty;
        public uint? ProcessId;
        public string ProcessTimeSummary = string.Empty;
        public string ProcessorPowerSummary = string.Empty;
        public List<ulong> ExceptionParameters = new List<ulong>();
        public uint? BugCheckCode;
        public ulong[] BugCheckParameters = new ulong[0];
        public List<ModuleRange> LoadedModules = new List<ModuleRange>();
        public List<ModuleRange> UnloadedModuleRanges = new List<ModuleRange>();
        public string ExceptionModule = string.Empty;
        public string ExceptionUnloadedModule = string.Empty;
        public string ExceptionModuleOffset = string.Empty;
        public string ExceptionUnloadedModuleOffset = string.Empty;
        public string ExceptionMemoryRegion = string.Empty;
        public string ProcessName = string.Empty;
        public string DumpComment = string.Empty;

        public void LocateException()
        {
            if (ExceptionAddress is not ulong address)
            {
                return;
            }

            ModuleRange loaded = LoadedModules.FirstOrDefault(module => module.Contains(address));
            ModuleRange unloaded = UnloadedModuleRanges.FirstOrDefault(module => module.Contains(address));
            if (loaded != null)
            {
                ExceptionModule = loaded.FileName;
                ExceptionModuleOffset = $"{ExceptionModule}+0x{address - loaded.Base:X}";
                ExceptionMemoryRegion = $"Image of loaded module {ExceptionModule} (0x{loaded.Base:X}-0x{loaded.Base + loaded.Size:X})";
            }
            else if (unloaded != null)
            {
                ExceptionUnloadedModule = unloaded.FileName;
                ExceptionUnloadedModuleOffset = $"{ExceptionUnloadedModule}+0x{address - unloaded.Base:X}";
                ExceptionMemoryRegion = $"Former image of unloaded module {ExceptionUnloadedModule} (0x{unloaded.Base:X}-0x{unloaded.Base + unloaded.Size:X})";
            }
            else
            {
                ExceptionMemoryRegion = "Outside every module listed in the dump";
            }
        }

        public CrashDumpFile ToCrashDumpFile(FileInfo file, string parserStatus)
        {
            bool exists = file.Exists;
            return new CrashDumpFile(
                file.FullName,
                file.Name,
                file.DirectoryName ?? string.Empty,
                exists ? file.Length : 0,
                exists ? file.LastWriteTime : DateTime.MinValue,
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
                BugCheckParameters.Length > 0 ? BugCheckParameters[0] : null,
                BugCheckParameters.Length > 1 ? BugCheckParameters[1] : null,
                BugCheckParameters.Length > 2 ? BugCheckParameters[2] : null,
                BugCheckParameters.Length > 3 ? BugCheckParameters[3] : null,
                LoadedModules.Count,
                LoadedModules.Select(module => module.ToString()).ToList(),
                UnloadedModuleRanges.Count,
                UnloadedModuleRanges.Select(module => module.ToString()).ToList(),
                ExceptionModule,
                ExceptionUnloadedModule,
                ExceptionModuleOffset,
                ExceptionUnloadedModuleOffset,
                ExceptionMemoryRegion,
                ProcessName,
                DumpComment,
                parserStatus,
                null);
        }
    }
}
