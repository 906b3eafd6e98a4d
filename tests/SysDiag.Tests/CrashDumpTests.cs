using System.Text;
using DumpLogs;
using Selmeren.SysDiag;

namespace SysDiag.Tests;

[Collection("Licence")]
public class CrashDumpTests
{
    private static readonly string DumpFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CrashDumps");

    [Fact]
    public void ReportExportReadsMinidumpAndKernelDumpFromUserCrashDumpFolder()
    {
        var crashed = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Local);
        string minidump = Write("app.exe.4242.dmp", Minidump(crashed, 0xC0000005, 0x7FF6_1000_2345, ("C:\\Apps\\app.exe", 0x7FF6_0000_0000), ("C:\\Apps\\render.dll", 0x7FF6_1000_0000)));
        string kernelDump = Write("050624-1234-01.dmp", KernelHeader(crashed.AddHours(1), 0x124, 0, 0xFFFF_8000_1234_5678));
        Assert.True(LicenseAcceptanceStore.TryLoadCurrentLicense(out _, out string fingerprint, out _));
        Assert.True(LicenseAcceptanceStore.TrySaveAcceptance(fingerprint, out _));
        Assert.True(LicenseAcceptanceStore.IsCurrentLicenseAccepted(out _));
        string output = Path.Combine(TestEnvironment.LocalData, "reports", "crash-dumps.txt");

        CrashDumpReportExporter.Export(output, useBundledAnalyzer: true);

        CrashDumpFile user = CrashDumpReader.Read(minidump);
        Assert.Equal((0xC0000005u, crashed, "app.exe", "render.dll+0x2345"), (user.ExceptionCode, user.DumpTime, user.ProcessName, user.ExceptionModuleOffset));
        Assert.Equal(2, user.ModuleCount);
        Assert.StartsWith("C:\\Apps\\render.dll", user.Modules[1]);
        CrashDumpFile kernel = CrashDumpReader.Read(kernelDump);
        Assert.Equal((0x124u, 0ul, 0xFFFF_8000_1234_5678ul, crashed.AddHours(1)), (kernel.BugCheckCode, kernel.BugCheckParameter1, kernel.BugCheckParameter2, kernel.DumpTime));
        string report = File.ReadAllText(output);
        Assert.Contains("Exception 0xC0000005", report);
        Assert.Contains("Faulting location: render.dll+0x2345", report);
        Assert.Contains("STATUS_ACCESS_VIOLATION", report);
        Assert.Contains("  C:\\Apps\\app.exe at 0x7FF600000000", report);
        Assert.Contains("Dump time: 2024-05-06 07:08:09", report);
        Assert.Contains("Bugcheck name: WHEA_UNCORRECTABLE_ERROR", report);
        Assert.Contains("Bugcheck parameters: 0x0, 0xFFFF800012345678, 0x0, 0x0", report);
        Assert.Contains("Dump time: 2024-05-06 08:08:09", report);
        Assert.Contains("Source: " + CrashDumpAnalyzer.BundledAnalyzerName, report);
    }

    [Theory]
    [InlineData("cut-minidump.dmp", "The file ends inside the module list stream")]
    [InlineData("cut-kernel.dmp", "The file ends inside the kernel dump header")]
    [InlineData("cut-misc.dmp", "The misc information stream")]
    [InlineData("foreign.dmp", "not a Windows crash dump")]
    public void TruncatedOrForeignFileIsReportedUnreadable(string name, string reason)
    {
        byte[] bytes = name switch
        {
            "cut-minidump.dmp" => Minidump(DateTime.Now, 0xC0000005, 0, ("C:\\Apps\\app.exe", 0x1000))[..^10],
            "cut-kernel.dmp" => KernelHeader(DateTime.Now, 0x124, 0, 0)[..0x800],
            // A misc information stream of 24 bytes whose size field claims the 44-byte layout with processor power info.
            "cut-misc.dmp" => Block(68, w => { w.Write(0x504D444Du); w.Write(0xA793u); w.Write(1u); w.Write(32u); w.Seek(32, SeekOrigin.Begin); w.Write(15u); w.Write(24u); w.Write(44u); w.Write(44u); w.Write(4u); }),
            _ => Encoding.ASCII.GetBytes("MZ this is a program, not a dump")
        };
        string path = Write(name, bytes);
        string output = Path.Combine(TestEnvironment.LocalData, "reports", name + ".txt");

        CrashDumpReportExporter.Export(output, useBundledAnalyzer: false);

        CrashDumpFile dump = CrashDumpReader.Read(path);
        Assert.StartsWith("Unreadable: ", dump.ParserStatus);
        Assert.Contains(reason, dump.ParserStatus);
        Assert.Contains(name + Environment.NewLine + "Path: " + path, File.ReadAllText(output));
        Assert.Contains("Parser status: " + dump.ParserStatus, File.ReadAllText(output));
    }

    private static string Write(string name, byte[] bytes)
    {
        Directory.CreateDirectory(DumpFolder);
        string path = Path.Combine(DumpFolder, name);
        File.WriteAllBytes(path, bytes);
        return path;
    }

    // MINIDUMP_HEADER, a 3-entry directory, then system info, exception and module list streams.
    private static byte[] Minidump(DateTime time, uint code, ulong address, params (string Name, ulong Base)[] modules)
    {
        var file = new List<byte>(new byte[32 + 3 * 12]);
        uint Put(byte[] data) { file.AddRange(data); return (uint)(file.Count - data.Length); }
        uint[] names = modules.Select(module => Put(Block(4 + module.Name.Length * 2, w => { w.Write(module.Name.Length * 2); w.Write(Encoding.Unicode.GetBytes(module.Name)); }))).ToArray();
        var streams = new (uint Type, byte[] Data)[]
        {
            (7, Block(56, w => { w.Write((ushort)9); w.Write(new byte[4]); w.Write((byte)8); w.Write((byte)1); w.Write(10u); w.Write(0u); w.Write(22631u); })),
            (6, Block(168, w => { w.Write(77u); w.Write(0u); w.Write(code); w.Write(0u); w.Write(0ul); w.Write(address); w.Write(1u); w.Write(0u); w.Write(8ul); })),
            (4, Block(4 + 108 * modules.Length, w =>
            {
                w.Write(modules.Length);
                for (int index = 0; index < modules.Length; index++)
                {
                    w.Seek(4 + index * 108, SeekOrigin.Begin);
                    w.Write(modules[index].Base); w.Write(0x10000u); w.Write(0u); w.Write(0u); w.Write(names[index]);
                }
            }))
        };
        uint[] rvas = streams.Select(stream => Put(stream.Data)).ToArray();
        byte[] header = Block(32 + 3 * 12, w =>
        {
            w.Write(0x504D444Du); w.Write(0xA793u); w.Write(3u); w.Write(32u); w.Write(0u); w.Write((uint)new DateTimeOffset(time).ToUnixTimeSeconds()); w.Write(0ul);
            for (int index = 0; index < 3; index++) { w.Write(streams[index].Type); w.Write((uint)streams[index].Data.Length); w.Write(rvas[index]); }
        });
        return header.Concat(file.Skip(header.Length)).ToArray();
    }

    // DUMP_HEADER64: machine, processor count, bug-check code and parameters, dump type (triage) and system time.
    private static byte[] KernelHeader(DateTime time, uint bugCheck, ulong parameter1, ulong parameter2) => Block(0x2000, w =>
    {
        w.Write(Encoding.ASCII.GetBytes("PAGEDU64")); w.Write(15u); w.Write(22631u);
        w.Seek(0x30, SeekOrigin.Begin); w.Write(0x8664u); w.Write(8u); w.Write(bugCheck);
        w.Seek(0x40, SeekOrigin.Begin); w.Write(parameter1); w.Write(parameter2);
        w.Seek(0xF98, SeekOrigin.Begin); w.Write(4u);
        w.Seek(0xFA8, SeekOrigin.Begin); w.Write(time.ToFileTimeUtc());
    });

    private static byte[] Block(int size, Action<BinaryWriter> write)
    {
        var stream = new MemoryStream();
        write(new BinaryWriter(stream));
        stream.SetLength(size);
        return stream.ToArray();
    }
}
