// Stand-in for the iTin hardware-specification packages (CPUID: namespaces iTin.Hardware.Specification,
// iTin.Hardware.Specification.Cpuid and iTin.Core.Hardware.Common), which no package registry here
// serves. It holds only the members SysDiag calls and reads them with the CPUID instruction
// (X86Base.CpuId); on other processors, and for leaves the processor does not report, it finds nothing.
using System.Runtime.Intrinsics.X86;
using System.Text;
using iTin.Core.Hardware.Common;
using iTin.Hardware.Specification.Cpuid;

namespace iTin.Core.Hardware.Common
{
    public sealed class PropertyItem(object value)
    {
        public object Value { get; } = value;
    }

    public sealed class QueryPropertyResult(PropertyItem result)
    {
        public PropertyItem Result { get; } = result;
    }
}

namespace iTin.Hardware.Specification.Cpuid
{
    public sealed class LeafPropertyKey
    {
        internal LeafPropertyKey(Func<object?> read)
        {
            Read = read;
        }

        internal Func<object?> Read { get; }
    }

    public static class LeafProperty
    {
        public static class BasicInformation
        {
            public static LeafPropertyKey Manufacturer { get; } = new(() =>
            {
                var (_, ebx, ecx, edx) = CpuidLeafs.Read(0);
                return ToText(ebx, edx, ecx);
            });
        }

        public static class ProcessorInfoAndFeatures
        {
            public static class Processor
            {
                public static LeafPropertyKey CpuSignature { get; } = new(() =>
                    CpuidLeafs.Supports(1) ? $"0x{CpuidLeafs.Read(1).Eax:X8}" : null);
            }
        }

        public static class ExtendedL2CacheFeatures
        {
            // Leaf 0x80000006, ECX bits 31-16: L2 size in KB.
            public static LeafPropertyKey CacheSize { get; } = new(() =>
                CpuidLeafs.Supports(0x80000006) ? NonZero(CpuidLeafs.Read(0x80000006).Ecx >> 16) : null);
        }

        public static class ProcessorFrequencyInformation
        {
            // Leaf 0x16: EAX base frequency and ECX bus (reference) frequency, in MHz.
            public static LeafPropertyKey ProcessorBaseFrequency { get; } = new(() =>
                CpuidLeafs.Supports(0x16) ? NonZero(CpuidLeafs.Read(0x16).Eax & 0xFFFF) : null);

            public static LeafPropertyKey BusReferenceFrequency { get; } = new(() =>
                CpuidLeafs.Supports(0x16) ? NonZero(CpuidLeafs.Read(0x16).Ecx & 0xFFFF) : null);
        }

        internal static string ToText(params int[] registers)
        {
            var bytes = registers.SelectMany(BitConverter.GetBytes).ToArray();
            return Encoding.ASCII.GetString(bytes).TrimEnd('\0').Trim();
        }

        private static object? NonZero(int value) => value > 0 ? value : null;
    }

    public sealed class CpuidLeafs
    {
        public QueryPropertyResult? GetProperty(LeafPropertyKey key)
        {
            var value = X86Base.IsSupported ? key.Read() : null;
            return value is null ? null : new QueryPropertyResult(new PropertyItem(value));
        }

        internal static bool Supports(uint leaf)
        {
            if (!X86Base.IsSupported) return false;

            var highest = (uint)X86Base.CpuId((int)(leaf & 0x80000000), 0).Eax;
            return leaf <= highest;
        }

        internal static (int Eax, int Ebx, int Ecx, int Edx) Read(uint leaf) => X86Base.CpuId((int)leaf, 0);
    }
}

namespace iTin.Hardware.Specification
{
    public sealed class CPUID
    {
        public static CPUID Instance { get; } = new();

        public CpuidLeafs Leafs { get; } = new();

        public string ProcessorName
        {
            get
            {
                if (!CpuidLeafs.Supports(0x80000004)) return string.Empty;

                var registers = new List<int>();
                for (uint leaf = 0x80000002; leaf <= 0x80000004; leaf++)
                {
                    var (eax, ebx, ecx, edx) = CpuidLeafs.Read(leaf);
                    registers.AddRange([eax, ebx, ecx, edx]);
                }

                return LeafProperty.ToText(registers.ToArray());
            }
        }
    }
}
