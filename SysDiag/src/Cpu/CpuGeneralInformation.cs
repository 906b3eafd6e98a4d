/*
 * Collects static CPU facts as display strings: name, vendor, CPU signature, OS architecture, core
 * and thread counts, and cache sizes. Each is recomputed on every property read. Text facts come
 * from a CPUID reader and counts from SMBIOS processor records. Cache sizes come first from the
 * Windows GetLogicalProcessorInformationEx call, then from SMBIOS cache records linked by handle,
 * and for L2 also from a CPUID leaf.
 */
using LibreHardwareMonitor.Hardware;
using System;
using System.Runtime.InteropServices;
using HardwareType = LibreHardwareMonitor.Hardware.HardwareType;
using IHardware = LibreHardwareMonitor.Hardware.IHardware;

namespace Cpu
{
    /// <summary>
    /// Holds no state beyond the two readers created with the object; nothing is cached.
    /// </summary>
    public class CpuGeneralInformation
    {
        iTin.Hardware.Specification.CPUID _cpu = iTin.Hardware.Specification.CPUID.Instance;
        SMBios _smbios = new SMBios();

        // Properties
        public string Name { get { return GetName(); } }
        /// <summary>
        /// Every property calls its getter afresh; the cache properties call the Windows API and
        /// allocate unmanaged memory on each read.
        /// </summary>
        public string Manufacturer { get { return GetManufacturer(); } }
        public string PartNumber { get { return GetPartNumber(); } }
        public string Architecture { get { return GetArchitecture(); } }
        public string Cores { get { return GetCores(); } }
        public string NumberOfThreads { get { return GetNumberOfThreads(); } }
        public string L1Cache { get { return GetL1Cache(); } }
        public string L2Cache { get { return GetL2Cache(); } }
        public string L3Cache { get { return GetL3Cache(); } }

        // Methods        
        private string GetName()
        {
            // A blank name becomes the placeholder; otherwise surrounding whitespace is trimmed.
            return  string.IsNullOrWhiteSpace(_cpu.ProcessorName)
                ? "Unknown/Unavailable"
                : _cpu.ProcessorName.Trim();
        }

        private string GetPartNumber()
        {
            // A null anywhere in the chain (no property, no result, no value) falls through to the
            // placeholder.
            return _cpu.Leafs.GetProperty(iTin.Hardware.Specification.Cpuid.LeafProperty.ProcessorInfoAndFeatures.Processor.CpuSignature)?.Result?.Value?.ToString()
                ?? "Unknown/NotAccesible";
        }

        private string GetManufacturer()
        {
            return _cpu.Leafs.GetProperty(iTin.Hardware.Specification.Cpuid.LeafProperty.BasicInformation.Manufacturer)?.Result?.Value?.ToString()
                ?? "Unknown/NotAccesible";
        }

        private string GetArchitecture()
        {
            // Reports the operating system's architecture rather than the CPU's, so a 32-bit OS on
            // a 64-bit CPU shows "x86".
            System.Runtime.InteropServices.Architecture architecture = RuntimeInformation.OSArchitecture;

            if (architecture == System.Runtime.InteropServices.Architecture.X64)
            {
                return "x64";
            }

            if (architecture == System.Runtime.InteropServices.Architecture.X86)
            {
                return "x86";
            }

            if (architecture == System.Runtime.InteropServices.Architecture.Arm64)
            {
                return "ARM64";
            }

            if (architecture == System.Runtime.InteropServices.Architecture.Arm)
            {
                return "ARM";
            }

            // Any other enum member is shown by its name.
            return architecture.ToString();
        }


        private string GetCores()
        {
            // The first SMBIOS processor record with a positive core count supplies the result;
            // counts are not summed across records.
            foreach (ProcessorInformation processor in _smbios.Processors)
            {
                if (processor.CoreCount > 0)
                {
                    return processor.CoreCount.ToString() ?? "Unknown/NotAccesible";
                }
            }

            return "Unknown/NotAccesible";
        }

        private string GetNumberOfThreads()
        {
            foreach (ProcessorInformation processor in _smbios.Processors)
            {
                if (processor.ThreadCount > 0)
                {
                    return processor.ThreadCount.ToString() ?? "Unknown/NotAccesible";
                }
            }

            // When no record has a positive thread count, falls back to
            // Environment.ProcessorCount, the number of logical processors visible to this
            // process.
            return Environment.ProcessorCount.ToString() ?? "Unknown/NotAccesible";
        }

        private string GetL1Cache()
        {
            // An empty string means Windows reported no cache of this level, so the SMBIOS records
            // are tried next.
            string wmiCache = GetWindowsCacheLevel(1);
            if (!string.IsNullOrWhiteSpace(wmiCache))
            {
                return wmiCache;
            }

            // Pairs each processor's L1 cache handle with the cache record that has the same
            // handle; the first match is returned.
            foreach (ProcessorInformation processor in _smbios.Processors)
            {
                foreach (CacheInformation cache in _smbios.ProcessorCaches)
                {
                    if (cache.Handle == processor.L1CacheHandle)
                    {
                        return ConvertCacheSizeToMb(cache.Size);
                    }
                }
            }

            return "Unknown/NotAccesible";
        }

        private string GetL2Cache()
        {
            string wmiCache = GetWindowsCacheLevel(2);
            if (!string.IsNullOrWhiteSpace(wmiCache))
            {
                return wmiCache;
            }

            foreach (ProcessorInformation processor in _smbios.Processors)
            {
                foreach (CacheInformation cache in _smbios.ProcessorCaches)
                {
                    if (cache.Handle == processor.L2CacheHandle)
                    {
                        return ConvertCacheSizeToMb(cache.Size);
                    }
                }
            }

            // Only L2 has a third source, a CPUID cache-size field that is parsed from its text
            // form and converted like the SMBIOS size.
            object? cpuIdValue = _cpu.Leafs
                .GetProperty(iTin.Hardware.Specification.Cpuid.LeafProperty.ExtendedL2CacheFeatures.CacheSize)
                ?.Result
                ?.Value;

            if (cpuIdValue is not null && double.TryParse(cpuIdValue.ToString(), out double cacheSize))
            {
                return ConvertCacheSizeToMb(cacheSize);
            }

            return "Unknown/NotAccesible";
        }

        private string GetL3Cache()
        {
            string wmiCache = GetWindowsCacheLevel(3);
            if (!string.IsNullOrWhiteSpace(wmiCache))
            {
                return wmiCache;
            }

            foreach (ProcessorInformation processor in _smbios.Processors)
            {
                foreach (CacheInformation cache in _smbios.ProcessorCaches)
                {
                    if (cache.Handle == processor.L3CacheHandle)
                    {
                        return ConvertCacheSizeToMb(cache.Size);
                    }
                }
            }

            return "Unknown/NotAccesible";
        }

        /// <summary>
        /// Treats the input as KB and shows MB with one decimal, so 512 becomes "0.5 MB" and 8192
        /// becomes "8.0 MB".
        /// </summary>
        private string ConvertCacheSizeToMb(double cacheSize)
        {
            double converted = cacheSize / 1024;
            return converted.ToString("0.0") + " MB";
        }

        /// <summary>
        /// Windows call that fills a buffer with variable-length records describing processor
        /// relationships; asked for RelationCache, it returns cache records.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GetLogicalProcessorInformationEx(
            LogicalProcessorRelationship relationshipType,
            IntPtr buffer,
            ref int returnedLength);

        private enum LogicalProcessorRelationship
        {
            RelationCache = 2
        }

        /// <summary>
        /// Zero bytes maps to empty so callers fall back to the next source.
        /// </summary>
        private string GetWindowsCacheLevel(int cacheLevel)
        {
            ulong cacheSize = GetWindowsCacheSize(cacheLevel);
            return cacheSize > 0 ? ConvertCacheBytesToMb(cacheSize) : string.Empty;
        }

        private ulong GetWindowsCacheSize(int cacheLevel)
        {
            // This first call, with no buffer, only learns the required size through
            // returnedLength; its false return is expected and ignored.
            int returnedLength = 0;
            GetLogicalProcessorInformationEx(
                LogicalProcessorRelationship.RelationCache,
                IntPtr.Zero,
                ref returnedLength);

            if (returnedLength <= 0)
            {
                return 0;
            }

            // The finally frees this buffer on every path, including the early return when the
            // second call fails.
            IntPtr buffer = Marshal.AllocHGlobal(returnedLength);
            try
            {
                if (!GetLogicalProcessorInformationEx(
                    LogicalProcessorRelationship.RelationCache,
                    buffer,
                    ref returnedLength))
                {
                    return 0;
                }

                int offset = 0;
                ulong total = 0;
                // Walks the records using each record's own Size field because records differ in
                // length. In the Windows record layout, offset 0 holds the relationship, 4 the
                // record size, 8 the cache level byte and 12 the cache size in bytes.
                while (offset < returnedLength)
                {
                    IntPtr current = IntPtr.Add(buffer, offset);
                    int relationship = Marshal.ReadInt32(current);
                    int size = Marshal.ReadInt32(current, 4);

                    if (relationship == (int)LogicalProcessorRelationship.RelationCache &&
                        Marshal.ReadByte(current, 8) == cacheLevel)
                    {
                        // Every cache record of the requested level is added, so per-core caches
                        // add up: eight records of 1048576 bytes give 8388608 bytes, shown as "8.0
                        // MB".
                        total += (uint)Marshal.ReadInt32(current, 12);
                    }

                    // A non-positive size would stop the offset from advancing and loop forever,
                    // so the walk ends here.
                    if (size <= 0)
                    {
                        break;
                    }

                    offset += size;
                }

                return total;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// Input is in bytes, so it is divided by 1024 twice.
        /// </summary>
        private string ConvertCacheBytesToMb(ulong cacheSize)
        {
            double converted = cacheSize / 1024d / 1024d;
            return converted.ToString("0.0") + " MB";
        }

    }
}
