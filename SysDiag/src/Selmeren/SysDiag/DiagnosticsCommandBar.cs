namespace Selmeren.SysDiag;

/// <summary>
/// The diagnostics toolbar's data source holder. It is set before the window's XAML is loaded, so it
/// is not an element of MainWindow.xaml.
/// </summary>
internal static class DiagnosticsCommandBar
{
    public static DiagnosticsToolbarDataSource? DataSource { get; private set; }

    public static void SetDataSource(DiagnosticsToolbarDataSource dataSource)
    {
        DataSource = dataSource;
    }
}

internal sealed class DiagnosticsToolbarDataSource
{
}
