using Hardware;

namespace SysDiag.Tests;

public class StorageTests
{
    private const string VolumePath = @"\\?\Volume{6b2a1f0e-0000-0000-0000-100000000000}\";

    [Theory]
    [InlineData("FormatAsFat16", "File system must be NTFS, exFAT, FAT32, or ReFS.")]
    [InlineData("FormatWithLongLabel", "Volume label cannot be longer than 32 characters.")]
    [InlineData("LabelTooLong", "Volume label cannot be longer than 32 characters.")]
    [InlineData("CreateAsFat12", "File system must be NTFS, exFAT, FAT32, or ReFS.")]
    public void VolumeDraftsOutsideTheFileSystemLimitsAreRefusedBeforeWindowsIsAsked(string draft, string expectedMessage)
    {
        var actions = new DiskManagerActions();
        var longLabel = new string('L', 33);

        (bool Success, string Message) result = draft switch
        {
            "FormatAsFat16" => Outcome(actions.FormatVolume(VolumePath, "FAT16", "Data", true)),
            "FormatWithLongLabel" => Outcome(actions.FormatVolume(VolumePath, "NTFS", longLabel, true)),
            "LabelTooLong" => Outcome(actions.SetVolumeLabel(VolumePath, longLabel)),
            _ => Outcome(actions.CreateSimpleVolume(1, 1048576, 1ul << 30, "FAT12", "Data", ""))
        };

        Assert.False(result.Success);
        Assert.Equal(expectedMessage, result.Message);
    }

    private static (bool Success, string Message) Outcome(VolumeManagerActionResult result) => (result.Success, result.Message);

    private static (bool Success, string Message) Outcome(SimpleVolumeManagerActionResult result) => (result.Success, result.Message);
}
