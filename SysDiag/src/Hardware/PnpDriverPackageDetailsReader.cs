/*
 * Looks up the driver store listing for one INF package name. It runs pnputil /enum-drivers /files
 * /devices through PnpUtilRunner and cuts out the section for that package. Read rejects blank,
 * "Unknown" and non-oem names before any process is started, then hands the tool output to
 * ExtractDriverBlock. Each early exit and each result is returned as a PnpDriverPackageDetails
 * value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Text;

namespace Hardware;

public class PnpDriverPackageDetailsReader
{
    public async Task<PnpDriverPackageDetails> Read(string infName)
    {
        // "Unknown" is the placeholder PnpDeviceInventory stores when no driver package was found,
        // so it is treated the same as a blank name.
        if (string.IsNullOrWhiteSpace(infName) || infName.Equals("Unknown", StringComparison.OrdinalIgnoreCase))
        {
            return PnpDriverPackageDetails.NotFound(
                infName,
                "No driver package INF name is available for this device.");
        }

        if (!infName.StartsWith("oem", StringComparison.OrdinalIgnoreCase))
        {
            return PnpDriverPackageDetails.NotFound(
                infName,
                "This appears to be an inbox Windows driver. Windows exposes package-file details for third-party driver store packages such as oem#.inf.");
        }

        PnpUtilResult result = await PnpUtilRunner.RunAsync(
            "/enum-drivers",
            "/files",
            "/devices");

        if (!result.Success)
        {
            return new PnpDriverPackageDetails(
                false,
                false,
                result.ExitCode,
                infName,
                "",
                result.Error,
                result.Command);
        }

        string packageBlock = ExtractDriverBlock(result.Output, infName);

        if (string.IsNullOrWhiteSpace(packageBlock))
        {
            return PnpDriverPackageDetails.NotFound(
                infName,
                "The package was not found in pnputil /enum-drivers output. It may be an inbox package, missing, or hidden by the driver store.");
        }

        return new PnpDriverPackageDetails(
            true,
            true,
            result.ExitCode,
            infName,
            packageBlock,
            result.Error,
            result.Command);
    }

    internal static string ExtractDriverBlock(string output, string infName)
    {
        // Normalizing CRLF to LF before splitting keeps a stray carriage return off each line.
        // Trailing spaces are trimmed, but leading indentation is kept in the copied block.
        List<string> lines = output.Replace("\r\n", "\n").Split('\n').Select(line => line.TrimEnd()).ToList();

        int startIndex = -1;

        for (int i = 0; i < lines.Count; i++)
        {
            string trimmed = lines[i].Trim();

            if (trimmed.StartsWith("Published Name:", StringComparison.OrdinalIgnoreCase) &&
                trimmed["Published Name:".Length..].Trim().Equals(infName, StringComparison.OrdinalIgnoreCase))
            {
                startIndex = i;
                break;
            }
        }

        if (startIndex < 0)
        {
            return "";
        }

        int endIndex = lines.Count;

        for (int i = startIndex + 1; i < lines.Count; i++)
        {
            string trimmed = lines[i].Trim();

            if (trimmed.StartsWith("Published Name:", StringComparison.OrdinalIgnoreCase))
            {
                endIndex = i;
                break;
            }
        }

        StringBuilder sb = new();

        sb.AppendLine("Driver package request");
        sb.AppendLine();

        for (int i = startIndex; i < endIndex; i++)
        {
            sb.AppendLine(lines[i]);
        }

        // Trim drops the final newline left by AppendLine, so a found block always starts with the
        // header line.
        return sb.ToString().Trim();
    }
}
