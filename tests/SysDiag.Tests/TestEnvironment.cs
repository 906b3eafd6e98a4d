using System.Runtime.CompilerServices;

namespace SysDiag.Tests;

// Keeps every per-user file the tests write (licence acceptance, logs, crash dumps) in a temporary folder.
internal static class TestEnvironment
{
    public static string LocalData { get; } = Path.Combine(Path.GetTempPath(), "sysdiag-tests-" + Guid.NewGuid().ToString("N"));

    [ModuleInitializer]
    internal static void Initialize()
    {
        Directory.CreateDirectory(LocalData);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", LocalData);
    }
}

[CollectionDefinition("Licence", DisableParallelization = true)]
public sealed class LicenceCollection;
