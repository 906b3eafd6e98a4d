/*
 * Records and checks acceptance of the license file shipped beside the executable. The license is
 * identified by a SHA-256 fingerprint of its raw bytes; accepting saves that fingerprint in a
 * small key=value file under local application data, and checking recomputes the fingerprint and
 * compares the two. Any byte change to LICENSE.txt therefore counts as a new license that must be
 * accepted again.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Selmeren.SysDiag
{
    internal static class LicenseAcceptanceStore
    {
        private const string AcceptanceSchema = "1";
        private const string AcceptanceFileName = "license-acceptance-v1.txt";
        private const string HashPrefix = "license-sha256=";

        internal static string LicenseFilePath => Path.Combine(AppContext.BaseDirectory, "LICENSE.txt");

        internal static string ThirdPartyNoticesFilePath => Path.Combine(AppContext.BaseDirectory, "Licenses", "THIRD-PARTY-NOTICES.txt");

        private static string AcceptanceFilePath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "SysDiag",
            AcceptanceFileName);

        /// <summary>
        /// Returns false with a message when the file is missing, empty or unreadable. The text is
        /// decoded as UTF-8 for display, while the fingerprint, 64 uppercase hex characters, covers
        /// the raw bytes, so a byte-order mark or line-ending change alters it.
        /// </summary>
        internal static bool TryLoadCurrentLicense(out string licenseText, out string fingerprint, out string error)
        {
            licenseText = string.Empty;
            fingerprint = string.Empty;
            error = string.Empty;

            try
            {
                if (!File.Exists(LicenseFilePath))
                {
                    error = "The end-user license file is missing: " + LicenseFilePath;
                    return false;
                }

                byte[] bytes = File.ReadAllBytes(LicenseFilePath);
                if (bytes.Length == 0)
                {
                    error = "The end-user license file is empty.";
                    return false;
                }

                licenseText = Encoding.UTF8.GetString(bytes);
                fingerprint = Convert.ToHexString(SHA256.HashData(bytes));
                return true;
            }
            catch (Exception ex)
            {
                error = "The end-user license could not be read: " + ex.Message;
                return false;
            }
        }

        internal static bool IsCurrentLicenseAccepted(out string reason)
        {
            reason = string.Empty;
            // A load failure passes its own message out as the reason.
            if (!TryLoadCurrentLicense(out _, out string fingerprint, out reason))
            {
                return false;
            }

            try
            {
                if (!File.Exists(AcceptanceFilePath))
                {
                    reason = "The current end-user license has not been accepted.";
                    return false;
                }

                // Only the first line starting with "license-sha256=" counts, matched
                // case-insensitively and trimmed; with no such line the value is null, never
                // equals the fingerprint, and the result is "new or has changed".
                string? savedFingerprint = File.ReadLines(AcceptanceFilePath)
                    .FirstOrDefault(line => line.StartsWith(HashPrefix, StringComparison.OrdinalIgnoreCase))
                    ?.Substring(HashPrefix.Length).Trim();

                // Compared ignoring case, so a lowercase hex value also matches.
                if (!string.Equals(savedFingerprint, fingerprint, StringComparison.OrdinalIgnoreCase))
                {
                    reason = "The end-user license is new or has changed.";
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                reason = "The saved license acceptance could not be read: " + ex.Message;
                return false;
            }
        }

        internal static bool TrySaveAcceptance(string fingerprint, out string error)
        {
            error = string.Empty;
            string? temporaryFile = null;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(AcceptanceFilePath) ?? throw new InvalidOperationException("The acceptance folder could not be resolved."));
                // The content goes to a uniquely named temporary file and is then moved over the
                // acceptance file, so that file holds either the old or the complete new content;
                // the finally block deletes the temporary file if any step before the move fails.
                temporaryFile = AcceptanceFilePath + "." + Guid.NewGuid().ToString("N") + ".tmp";
                var contents = new StringBuilder()
                    .AppendLine("schema=" + AcceptanceSchema)
                    .AppendLine(HashPrefix + fingerprint)
                    .AppendLine("accepted-utc=" + DateTimeOffset.UtcNow.ToString("O"))
                    .ToString();

                // Written without a byte-order mark, so the first line begins exactly with
                // "schema=".
                File.WriteAllText(temporaryFile, contents, new UTF8Encoding(encoderShouldEmitUTF8Identifier: false));
                File.Move(temporaryFile, AcceptanceFilePath, overwrite: true);
                // Cleared after the move so the finally block does not try to delete a file that
                // has already been renamed.
                temporaryFile = null;
                return true;
            }
            catch (Exception ex)
            {
                error = "License acceptance could not be saved: " + ex.Message;
                return false;
            }
            finally
            {
                if (temporaryFile is not null)
                {
                    try { File.Delete(temporaryFile); } catch { }
                }
            }
        }
    }
}
