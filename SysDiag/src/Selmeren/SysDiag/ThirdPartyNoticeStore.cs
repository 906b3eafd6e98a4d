using System;
using System.Diagnostics;
using System.IO;

namespace Selmeren.SysDiag
{
    internal static class ThirdPartyNoticeStore
    {
        internal static string NoticeFilePath => LicenseAcceptanceStore.ThirdPartyNoticesFilePath;

        internal static bool IsCurrentNoticeAvailable
        {
            get
            {
                try
                {
                    var notice = new FileInfo(NoticeFilePath);
                    return notice.Exists && notice.Length > 0;
                }
                catch
                {
                    return false;
                }
            }
        }

        internal static bool TryOpenCurrentNotice(out string error)
        {
            error = string.Empty;

            try
            {
                Process.Start(new ProcessStartInfo(NoticeFilePath) { UseShellExecute = true });
                return true;
            }
            catch (Exception ex)
            {
                error = "The third-party notices could not be opened: " + ex.Message;
                App.LogException("ThirdPartyNoticeStore.TryOpenCurrentNotice", ex);
                return false;
            }
        }
    }
}
