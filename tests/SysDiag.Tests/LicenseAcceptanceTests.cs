using System.Security.Cryptography;
using System.Text;
using Selmeren.SysDiag;

namespace SysDiag.Tests;

[Collection("Licence")]
public class LicenseAcceptanceTests
{
    [Fact]
    public void AcceptanceOfAnotherLicenceTextIsRefused()
    {
        string changed = File.ReadAllText(LicenseAcceptanceStore.LicenseFilePath) + "\nAn added clause.";
        string changedFingerprint = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(changed)));
        Assert.True(LicenseAcceptanceStore.TrySaveAcceptance(changedFingerprint, out _));

        Assert.False(LicenseAcceptanceStore.IsCurrentLicenseAccepted(out string reason));
        Assert.Contains("changed", reason);

        Assert.True(LicenseAcceptanceStore.TryLoadCurrentLicense(out _, out string fingerprint, out _));
        Assert.True(LicenseAcceptanceStore.TrySaveAcceptance(fingerprint, out _));
        Assert.True(LicenseAcceptanceStore.IsCurrentLicenseAccepted(out _));
    }
}
