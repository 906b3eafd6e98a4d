using Hardware;

namespace SysDiag.Tests;

public sealed class HardwareTests
{
    private const string EnumDriversOutput = """
        Microsoft PnP Utility

        Published Name:     oem3.inf
        Original Name:      nvhda.inf
        Provider Name:      NVIDIA Corporation
        Driver Version:     04/12/2023 1.3.40.14
        Devices:
            Instance ID:    HDAUDIO\FUNC_01&VEN_10DE&DEV_0084\5&2f0bd5e5&0&0001

        Published Name:     oem12.inf
        Original Name:      e1d.inf
        Provider Name:      Intel
        Driver Version:     08/02/2023 12.19.2.45
        Driver Files:       C:\Windows\System32\drivers\e1d.sys

        Published Name:     oem15.inf
        Original Name:      iaStorVD.inf
        """;

    private const string EnumDevicePropertiesOutput = """
        Microsoft PnP Utility

        Instance ID:                PCI\VEN_8086&DEV_15F3&SUBSYS_86721043&REV_03\6&1a2b3c4d&0&00E0
        Device Description:         Intel(R) Ethernet Controller I225-V
        Properties:
            DEVPKEY_Device_DeviceDesc [String]:
                Intel(R) Ethernet Controller I225-V
            DEVPKEY_Device_HardwareIds [String List]:
                PCI\VEN_8086&DEV_15F3&SUBSYS_86721043&REV_03
                PCI\VEN_8086&DEV_15F3&SUBSYS_86721043
            DEVPKEY_PciDevice_CurrentLinkSpeed [UInt32]:
                2
            DEVPKEY_Device_Vendor_Specific [Binary]:
        """;

    [Theory]
    [InlineData("oem12.inf", "Original Name:      e1d.inf", "oem15.inf")]
    [InlineData("OEM3.INF", "Instance ID:    HDAUDIO", "oem12.inf")]
    public void DriverPackageBlockIsCutFromEnumDriversOutput(string infName, string expectedLine, string nextPackage)
    {
        var block = PnpDriverPackageDetailsReader.ExtractDriverBlock(EnumDriversOutput, infName);

        Assert.StartsWith("Driver package request", block);
        Assert.Contains(expectedLine, block);
        Assert.DoesNotContain(nextPackage, block);
    }

    [Fact]
    public void MissingDriverPackageGivesNoBlock()
    {
        Assert.Equal("", PnpDriverPackageDetailsReader.ExtractDriverBlock(EnumDriversOutput, "oem99.inf"));
    }

    [Fact]
    public void DevicePropertiesAreReadFromEnumDevicesOutput()
    {
        var properties = PnpDeviceDetailsReader.ParsePnpUtilProperties(EnumDevicePropertiesOutput);

        Assert.Equal(
            ["DEVPKEY_Device_DeviceDesc", "DEVPKEY_Device_HardwareIds", "DEVPKEY_PciDevice_CurrentLinkSpeed", "DEVPKEY_Device_Vendor_Specific"],
            properties.Select(property => property.Key));
        Assert.Equal("Device description", properties[0].Label);
        Assert.Equal("String List", properties[1].Type);
        Assert.Equal(
            "PCI\\VEN_8086&DEV_15F3&SUBSYS_86721043&REV_03" + Environment.NewLine + "PCI\\VEN_8086&DEV_15F3&SUBSYS_86721043",
            properties[1].Value);
        Assert.Equal("PCIe current link speed", properties[2].Label);
        Assert.Equal("(empty)", properties[3].Value);
        Assert.Equal("DEVPKEY_Device_Vendor_Specific", properties[3].Label);
    }

    [Theory]
    [InlineData("InitializeAsPartitionStyle3", "Partition style must be MBR or GPT.")]
    [InlineData("CreateTooSmallVolume", "Simple volumes must be at least 16 MiB.")]
    [InlineData("CreateLargeFat32Volume", "Windows Disk Management does not format FAT32 volumes larger than 32 GiB.")]
    [InlineData("CreateFat32VolumeWithLongLabel", "Volume label cannot be longer than 11 characters.")]
    [InlineData("AssignDriveLetter1", "Drive letter must be A through Z.")]
    [InlineData("ResizeToZero", "Target size must be greater than zero.")]
    public void DiskActionsRefuseInvalidRequestsBeforeAskingWindows(string request, string expectedMessage)
    {
        var actions = new DiskManagerActions();

        (bool Success, uint ReturnCode, string Message) result = request switch
        {
            "InitializeAsPartitionStyle3" => Outcome(actions.InitializeDisk(1, 3)),
            "CreateTooSmallVolume" => Outcome(actions.CreateSimpleVolume(1, 1048576, 1048576, "NTFS", "Data", "")),
            "CreateLargeFat32Volume" => Outcome(actions.CreateSimpleVolume(1, 1048576, 64ul << 30, "fat32", "Data", "")),
            "CreateFat32VolumeWithLongLabel" => Outcome(actions.CreateSimpleVolume(1, 1048576, 1ul << 30, "FAT32", "Holiday Photos", "")),
            "AssignDriveLetter1" => Outcome(actions.AssignDriveLetter(1, 2, "1")),
            _ => Outcome(actions.ResizePartition(1, 2, 0))
        };

        Assert.False(result.Success);
        Assert.Equal(5u, result.ReturnCode);
        Assert.Equal(expectedMessage, result.Message);
    }

    [WindowsFact]
    public void DiskActionsRefuseTheBootOrSystemDisk()
    {
        var bootDisk = new DiskInfo().DiskManagerDevices.First(disk => disk.IsBoot || disk.IsSystem);

        var result = new DiskManagerActions().InitializeDisk(bootDisk.Number, 2);

        Assert.False(result.Success);
        Assert.Equal(40001u, result.ReturnCode);
        Assert.Equal("Boot/system disks cannot have their partition style changed from SysDiag.", result.Message);
    }

    [Theory]
    [InlineData(26, 3600, 3600, true, "High confidence")]
    [InlineData(34, 4800, 6000, true, "Medium confidence")]
    [InlineData(26, 3200, 3200, false, "Low confidence")]
    [InlineData(35, 6400, 6400, false, "Low confidence")]
    public void MemoryProfileIsJudgedFromConfiguredSpeed(int memoryType, int reportedSpeed, int configuredSpeed, bool likelyActive, string confidence)
    {
        var modules = new[]
        {
            new StickInfo { MemoryTypeCode = memoryType, TypeName = "DDR", ReportedSpeed = reportedSpeed, ConfiguredSpeed = configuredSpeed },
            new StickInfo { MemoryTypeCode = memoryType, TypeName = "DDR", ReportedSpeed = reportedSpeed, ConfiguredSpeed = configuredSpeed }
        };

        var profile = new MemoryProfileInfo(modules);

        Assert.Equal(likelyActive, profile.ProfileLikelyActive);
        Assert.Equal(confidence, profile.Confidence);
        Assert.Equal(configuredSpeed, profile.ConfiguredSpeed);
    }

    [Fact]
    public void CpuInfoFillsItsLiveFieldsFromTheCpuSensors()
    {
        var cpu = new CpuInfo();

        Assert.NotEmpty(cpu.CoreFrequencies);
        Assert.All(cpu.CoreFrequencies, frequency => Assert.EndsWith("MHz", frequency));
        Assert.EndsWith("MHz", cpu.AverageFrequency);
    }

    private static (bool, uint, string) Outcome(DiskManagerActionResult result) => (result.Success, result.ReturnCode, result.Message);

    private static (bool, uint, string) Outcome(PartitionManagerActionResult result) => (result.Success, result.ReturnCode, result.Message);

    private static (bool, uint, string) Outcome(SimpleVolumeManagerActionResult result) => (result.Success, result.CreateReturnCode, result.Message);
}

// Runs only where Windows storage management (WMI) answers.
public sealed class WindowsFactAttribute : FactAttribute
{
    public WindowsFactAttribute()
    {
        if (!OperatingSystem.IsWindows())
            Skip = "Needs Windows storage management (WMI).";
    }
}
