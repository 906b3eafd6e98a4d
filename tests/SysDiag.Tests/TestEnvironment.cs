using System.Runtime.CompilerServices;

namespace SysDiag.Tests;

// Keeps every per-user file the tests write (licence acceptance, logs, crash dumps) in a temporary folder,
// and points the network checks at this machine.
internal static class TestEnvironment
{
    public static string LocalData { get; } = Path.Combine(Path.GetTempPath(), "sysdiag-tests-" + Guid.NewGuid().ToString("N"));

    [ModuleInitializer]
    internal static void Initialize()
    {
        Directory.CreateDirectory(LocalData);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", LocalData);
        Environment.SetEnvironmentVariable("SYSDIAG_PING_TARGET", "127.0.0.1");
        Environment.SetEnvironmentVariable("SYSDIAG_DNS_TEST_HOST", "localhost");
        Environment.SetEnvironmentVariable("SYSDIAG_PUBLIC_IP_URL", "http://127.0.0.1:9/");
    }
}

[CollectionDefinition("Licence", DisableParallelization = true)]
public sealed class LicenceCollection;
