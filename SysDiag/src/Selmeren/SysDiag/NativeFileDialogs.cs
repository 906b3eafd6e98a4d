using System.Runtime.InteropServices;

namespace Selmeren.SysDiag;

/// <summary>
/// The Win32 common file dialogs (comdlg32), owned by a window handle.
/// </summary>
internal static class NativeFileDialogs
{
    internal const int OfnOverwritePrompt = 0x00000002;
    internal const int OfnHideReadOnly = 0x00000004;
    internal const int OfnNoChangeDir = 0x00000008;
    internal const int OfnPathMustExist = 0x00000800;
    internal const int OfnFileMustExist = 0x00001000;
    internal const int OfnExplorer = 0x00080000;
    private const int MaximumPathLength = 32768;

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct OpenFileName
    {
        public int StructSize;
        public nint Owner;
        public nint Instance;
        public string? Filter;
        public nint CustomFilter;
        public int MaxCustomFilter;
        public int FilterIndex;
        public nint File;
        public int MaxFile;
        public nint FileTitle;
        public int MaxFileTitle;
        public string? InitialDirectory;
        public string? Title;
        public int Flags;
        public short FileOffset;
        public short FileExtension;
        public string? DefaultExtension;
        public nint CustomData;
        public nint Hook;
        public string? TemplateName;
        public nint Reserved;
        public int ReservedFlags;
        public int FlagsEx;
    }

    [DllImport("comdlg32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool GetOpenFileNameW(ref OpenFileName openFileName);

    [DllImport("comdlg32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool GetSaveFileNameW(ref OpenFileName openFileName);

    internal static string? Show(bool save, nint ownerWindow, string title, string fileName, string filter, string? defaultExtension, int flags)
    {
        var buffer = Marshal.AllocHGlobal(MaximumPathLength * sizeof(char));
        try
        {
            var initial = (fileName ?? string.Empty) + '\0';
            if (initial.Length > MaximumPathLength)
            {
                initial = initial[..(MaximumPathLength - 1)] + '\0';
            }

            Marshal.Copy(initial.ToCharArray(), 0, buffer, initial.Length);

            var dialog = new OpenFileName
            {
                StructSize = Marshal.SizeOf<OpenFileName>(),
                Owner = ownerWindow,
                Filter = filter,
                FilterIndex = 1,
                File = buffer,
                MaxFile = MaximumPathLength,
                Title = title,
                Flags = flags | OfnExplorer | OfnNoChangeDir | OfnHideReadOnly,
                DefaultExtension = defaultExtension
            };

            var accepted = save ? GetSaveFileNameW(ref dialog) : GetOpenFileNameW(ref dialog);
            return accepted ? Marshal.PtrToStringUni(buffer) : null;
        }
        finally
        {
            Marshal.FreeHGlobal(buffer);
        }
    }
}

internal static class NativeOpenFileDialog
{
    public static string? ShowInfPicker(nint ownerWindow, string title)
    {
        return NativeFileDialogs.Show(
            save: false,
            ownerWindow,
            title,
            string.Empty,
            "Driver setup information (*.inf)\0*.inf\0All files (*.*)\0*.*\0\0",
            "inf",
            NativeFileDialogs.OfnFileMustExist | NativeFileDialogs.OfnPathMustExist);
    }
}

internal static class NativeSaveFileDialog
{
    public static string? Show(nint ownerWindow, string title, string fileName, string filter, string defaultExtension)
    {
        return NativeFileDialogs.Show(
            save: true,
            ownerWindow,
            title,
            fileName,
            filter,
            defaultExtension,
            NativeFileDialogs.OfnOverwritePrompt | NativeFileDialogs.OfnPathMustExist);
    }
}
