/*
 * Shares one HttpClientHandler across the window for network tests. Responses are decompressed
 * from gzip, deflate or Brotli, and neither the system proxy nor default credentials are used.
 * Redirects come back as raw 3xx responses instead of being followed.
 */
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Principal;
using System.Threading.Channels;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using NetworkDiagnostics;
using Vortice.Direct3D;
using Vortice.DXGI;
using Windows.Media.Capture;

namespace Selmeren.SysDiag;

public sealed partial class MainWindow
{
    private static readonly HttpClientHandler NetworkTestHttpHandler = new()
    {
        AutomaticDecompression = System.Net.DecompressionMethods.GZip | System.Net.DecompressionMethods.Deflate | System.Net.DecompressionMethods.Brotli,
        UseProxy = false,
        UseDefaultCredentials = false,
        AllowAutoRedirect = false
    };
}
