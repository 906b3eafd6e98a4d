/*
 * Turns event records (provider, log name, numeric event ID and message text) into short timeline
 * titles and longer detail strings for five kinds of events: device and driver changes, update
 * downloads, app packages, system integrity, and certificate trust, plus predicates for network
 * events. The Is…Event predicates decide category membership from provider or log name first, then
 * from keyword matches in the text. Each category's title builder and hint builder is an ordered
 * if-chain where the first matching rule wins, so the order of the checks decides overlaps.
 * Subject extractors pull a device, job or package name out of the message for AppendSubject to
 * add to the title. Every member is static and shares no state, and each builder re-tests provider
 * and message itself rather than relying on a predicate having run.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using LibreHardwareMonitor.Hardware;

namespace LanmeRix.Correlation
{
    public partial class ProblemCorrelationTimeline
    {
        /// <summary>
        /// Returns the title of the first rule that matches, testing known event IDs and phrases in
        /// order. Because the phrase rule for a failed start comes before the ID rule for 1011, an
        /// event 1011 whose message says "had a problem starting" is titled "Device driver failed
        /// to start". The policy rule is text-only and outranks every ID. Whatever title wins gets
        /// the extracted subject added, and with no match the raw ID is shown, e.g. "Device or
        /// driver event 219".
        /// </summary>
        private static string BuildDeviceDriverEventTitle(string provider, int eventId, string message)
        {
            // The provider name is joined in so keyword rules can also hit on it. The space keeps
            // the end of the provider name from running into the first word of the message.
            var combined = provider + " " + message;
            var subject = ExtractDeviceDriverSubject(message);
            if (ContainsAny(combined, "blocked by policy", "geblokkeerd door policy", "blocked by group policy")) return AppendSubject("Device driver search blocked by policy", subject);
            if (eventId == 411 || ContainsAny(combined, "had a problem starting", "problem starting", "problem status")) return AppendSubject("Device driver failed to start", subject);
            // Tested before the 1010 rule, so a removal of a failing device gets this more
            // specific title rather than the plain surprise-removal one.
            if (eventId == 1011 || ContainsAny(combined, "reported to be failing", "device failure")) return AppendSubject("Device surprise removed after failure", subject);
            if (eventId == 1010 || ContainsAny(combined, "surprise removed", "reported as missing on the bus")) return AppendSubject("Device surprise removed", subject);
            // Mixed English and Dutch phrases let localized messages reach the same title as their
            // English equivalents.
            if (eventId == 152 || ContainsAny(combined, "device removal failed", "failed to remove device", "verwijderen van apparaat", "is mislukt met fout")) return AppendSubject("Device removal failed", subject);
            if (eventId == 908 || ContainsAny(combined, "long running thread for driver entry", "driver entry was detected")) return AppendSubject("Driver startup took too long", subject);
            if (eventId == 900 || ContainsAny(combined, "device event queue was detected", "long running thread for the device event queue")) return AppendSubject("Device event queue stalled", subject);
            if (eventId == 400 || ContainsAny(combined, "was configured", "driver package id")) return AppendSubject("Device configured", subject);
            if (eventId == 410 || ContainsAny(combined, "was started", "device started")) return AppendSubject("Device started", subject);
            // The provider-name fallbacks apply only after every ID and phrase rule above has
            // missed.
            if (provider.Contains("DeviceSetupManager", StringComparison.OrdinalIgnoreCase)) return AppendSubject("Device setup warning", subject);
            if (provider.Contains("DeviceUpdateAgent", StringComparison.OrdinalIgnoreCase)) return AppendSubject("Device update warning", subject);
            // Invariant culture keeps the number free of culture-specific formatting in the title.
            return AppendSubject("Device or driver event " + eventId.ToString(CultureInfo.InvariantCulture), subject);
        }

        /// <summary>
        /// Caps the message through Trim with a 360 limit and appends the hint after a space. A
        /// blank hint leaves only the capped message.
        /// </summary>
        private static string BuildDeviceDriverEventDetail(string provider, int eventId, string message)
        {
            var hint = BuildKnownDeviceDriverHint(provider, eventId, message);
            var detail = Trim(message, 360);
            return string.IsNullOrWhiteSpace(hint) ? detail : detail + " " + hint;
        }

        /// <summary>
        /// Follows the title rules but returns advice text, and its chain is separate, so the
        /// groupings differ. Events 1010 and 1011 share one hint, and 900 and 908 share another
        /// that also matches broader phrases such as "driver entry". A "driver name:" line counts
        /// as a change marker. DeviceUpdateAgent has no branch and falls to the generic sentence,
        /// so every path returns non-empty text.
        /// </summary>
        private static string BuildKnownDeviceDriverHint(string provider, int eventId, string message)
        {
            var combined = provider + " " + message;
            if (ContainsAny(combined, "blocked by policy", "geblokkeerd door policy", "blocked by group policy"))
            {
                return "Windows was not allowed to search Windows Update for this device driver. Check driver update policy, managed update settings, and whether a vendor driver should be installed manually.";
            }
            if (eventId == 411 || ContainsAny(combined, "had a problem starting", "problem starting", "problem status"))
            {
                return "The device driver or device service did not start cleanly. Compare Device Manager problem code, service name, dependency services, Code Integrity blocks, and recent driver or Windows Update changes.";
            }
            if (eventId == 1010 || eventId == 1011 || ContainsAny(combined, "surprise removed", "reported as missing on the bus", "reported to be failing"))
            {
                return "The device disappeared from the bus unexpectedly. Compare USB hub/cable/power, dock, Bluetooth, display link, storage controller, firmware, and driver timing before treating later app failures as app-only problems.";
            }
            if (eventId == 152 || ContainsAny(combined, "device removal failed", "failed to remove device", "verwijderen van apparaat", "is mislukt met fout"))
            {
                return "Windows could not remove the device instance cleanly. Compare Device Manager state, stuck device containers, driver package cleanup, permissions, pending reboot, and later reconnect/install attempts.";
            }
            if (eventId == 900 || eventId == 908 || ContainsAny(combined, "long running thread", "device event queue", "driver entry"))
            {
                return "A driver or device queue was slow to respond. This can explain startup, shutdown, resume, USB, Bluetooth, audio, input, or game/controller hangs when it lines up with the symptom time.";
            }
            if (eventId == 400 || eventId == 410 || ContainsAny(combined, "was configured", "was started", "driver package id", "driver name:"))
            {
                return "This is a driver or device-change marker. Compare the driver package, service, version, and timestamp with the first crash, device warning, or performance problem after it.";
            }
            if (provider.Contains("DeviceSetupManager", StringComparison.OrdinalIgnoreCase))
            {
                return "Device setup records show Windows driver/metadata discovery and install state. Compare with Windows Update driver history, Device Manager, policy, and network/update transport evidence.";
            }
            return "Device and driver evidence should be compared with Device Manager state, recent driver changes, Windows Update driver offers, Code Integrity, Kernel-PnP, and crash or display events.";
        }

        /// <summary>
        /// Tries four extraction patterns in turn and returns the first hit after cleaning it.
        /// Returns an empty string for a blank message or when nothing matches.
        /// </summary>
        private static string ExtractDeviceDriverSubject(string message)
        {
            if (string.IsNullOrWhiteSpace(message)) return string.Empty;
            // Matches a quoted name after "device" or the Dutch "apparaat": in "Device 'USB Audio'
            // had a problem" the value is "USB Audio".
            var match = Regex.Match(message, "(?:device|apparaat)\\s+'(?<value>[^']+)'", RegexOptions.IgnoreCase);
            if (match.Success) return CleanDeviceDriverSubject(match.Groups["value"].Value);
            // Matches an unquoted name, ended lazily at the first whole-word was/has/had/is. For
            // example, "Device USB\ROOT_HUB\4 was configured" gives "USB\ROOT_HUB\4".
            match = Regex.Match(message, "\\bDevice\\s+(?<value>.+?)\\s+(?:was|has|had|is)\\b", RegexOptions.IgnoreCase);
            if (match.Success) return CleanDeviceDriverSubject(match.Groups["value"].Value);
            // Matches a "Device:" label whose value runs until the next Service:, Event or
            // Category: label, a line break, or the end of the text.
            match = Regex.Match(message, "\\bDevice:\\s*(?<value>.+?)(?:\\s+Service:|\\s+Event|\\s+Category:|\\r|\\n|$)", RegexOptions.IgnoreCase);
            if (match.Success) return CleanDeviceDriverSubject(match.Groups["value"].Value);
            // Last resort: applies FirstToken to whatever ExtractMessageField returns for the
            // Driver, Driver Name, Driver Package ID or Service labels.
            var field = FirstToken(ExtractMessageField(message, "Driver:", "Driver Name:", "Driver Package ID:", "Service:"));
            if (!string.IsNullOrWhiteSpace(field)) return CleanDeviceDriverSubject(field);
            return string.Empty;
        }

        /// <summary>
        /// Caps the subject through Trim at 120, then strips spaces, periods, commas, semicolons,
        /// colons and quotes from both ends. A captured "Realtek Audio." loses its final period,
        /// for example.
        /// </summary>
        private static string CleanDeviceDriverSubject(string value)
        {
            return Trim(value, 120).Trim(' ', '.', ',', ';', ':', '"', '\'');
        }

        /// <summary>
        /// Returns the earliest index at which any terminator appears, ignoring case, or -1 when
        /// none does. Every terminator is searched from the start, and the smallest hit wins
        /// regardless of list order. For "Foo Tool. Product version: 2.1 -- done", the ". Product
        /// version:" hit at 8 beats the later " -- ". An empty value finds nothing and returns -1.
        /// </summary>
        private static int FindFirstInstallerProductEnd(string value)
        {
            // English and Dutch installer labels, a double dash, line breaks, pipes and semicolons
            // all mark the end of the product name.
            var ends = new[] { " -- ", ". Productversie:", ". Productversion:", ". Product version:", ". Producttaal:", ". Product language:", ". Fabrikant:", ". Manufacturer:", ". Status ", "\r", "\n", "|", ";" };
            // The value -1 means "nothing found yet", so the first hit is always taken and later
            // hits replace it only when they are smaller.
            var result = -1;
            foreach (var end in ends)
            {
                var index = value.IndexOf(end, StringComparison.OrdinalIgnoreCase);
                if (index >= 0 && (result < 0 || index < result)) result = index;
            }
            return result;
        }

        /// <summary>
        /// A provider or log name containing any of six app-platform component names decides at
        /// once. Because these are substring tests, any longer name that merely contains
        /// "AppXDeployment" also qualifies. Otherwise the message text is scanned for WebView,
        /// package, activation, readiness or Store phrases.
        /// </summary>
        private static bool IsAppPlatformEvent(string provider, string logName, int eventId, string text)
        {
            if (provider.Contains("AppModel-Runtime", StringComparison.OrdinalIgnoreCase)
                || logName.Contains("AppModel-Runtime", StringComparison.OrdinalIgnoreCase)
                || provider.Contains("AppXDeployment", StringComparison.OrdinalIgnoreCase)
                || logName.Contains("AppXDeployment", StringComparison.OrdinalIgnoreCase)
                || provider.Contains("AppxPackaging", StringComparison.OrdinalIgnoreCase)
                || logName.Contains("AppxPackaging", StringComparison.OrdinalIgnoreCase)
                || provider.Contains("AppReadiness", StringComparison.OrdinalIgnoreCase)
                || logName.Contains("AppReadiness", StringComparison.OrdinalIgnoreCase)
                || provider.Contains("Windows-Store", StringComparison.OrdinalIgnoreCase)
                || logName.Contains("Windows-Store", StringComparison.OrdinalIgnoreCase)
                || provider.Contains("StateRepository", StringComparison.OrdinalIgnoreCase)
                || logName.Contains("StateRepository", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return ContainsAny(text,
                "webview2", "edge webview", "msedgewebview2",
                "appx deployment", "app package", "package activation", "activation of app", "app activation",
                "package registration", "register package", "app readiness", "store app", "microsoft store");
        }

        /// <summary>
        /// Returns true for BITS client or Delivery Optimization in the provider or log name, or
        /// for a provider exactly named DoSvc. DoSvc uses Equals, so a longer provider name that
        /// only contains it falls through to the text scan below.
        /// </summary>
        private static bool IsUpdateTransportEvent(string provider, string logName, int eventId, string text)
        {
            if (provider.Contains("Bits-Client", StringComparison.OrdinalIgnoreCase)
                || logName.Contains("Bits-Client", StringComparison.OrdinalIgnoreCase)
                || provider.Contains("DeliveryOptimization", StringComparison.OrdinalIgnoreCase)
                || logName.Contains("DeliveryOptimization", StringComparison.OrdinalIgnoreCase)
                || provider.Contains("Delivery Optimization", StringComparison.OrdinalIgnoreCase)
                || logName.Contains("Delivery Optimization", StringComparison.OrdinalIgnoreCase)
                || provider.Equals("DoSvc", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return ContainsAny(text,
                "bits job", "background intelligent transfer", "delivery optimization", "deliveryoptimization",
                "update transfer", "download transfer", "peerhelper", "peer helper");
        }

        /// <summary>
        /// Peer-transfer wording outranks Delivery Optimization, which outranks BITS. So a Delivery
        /// Optimization message about its peer helper gets the peer title. "bits" is a plain
        /// substring test on the combined text. With no match, the title names the provider and the
        /// event ID.
        /// </summary>
        private static string BuildUpdateTransportEventTitle(string provider, int eventId, string message)
        {
            var combined = provider + " " + message;
            var subject = ExtractUpdateTransportSubject(message);
            if (ContainsAny(combined, "peerhelper", "peer helper", "peer cache", "peer-to-peer")) return AppendSubject("Update transport warning: peer transfer component failed", subject);
            if (ContainsAny(combined, "delivery optimization", "deliveryoptimization", "dosvc")) return AppendSubject("Update transport warning: Delivery Optimization problem", subject);
            if (ContainsAny(combined, "bits", "background intelligent transfer")) return AppendSubject("Update transport warning: BITS transfer problem", subject);
            return AppendSubject("Update transport warning: " + provider + " event " + eventId.ToString(CultureInfo.InvariantCulture), subject);
        }

        /// <summary>
        /// Same capping and hint-appending as the device detail, but using the transport hint
        /// chain.
        /// </summary>
        private static string BuildUpdateTransportEventDetail(string provider, int eventId, string message)
        {
            var hint = BuildKnownUpdateTransportHint(provider, eventId, message);
            var detail = Trim(message, 360);
            return string.IsNullOrWhiteSpace(hint) ? detail : detail + " " + hint;
        }

        /// <summary>
        /// The error-code rule sits between the peer and Delivery Optimization rules. So a Delivery
        /// Optimization message carrying 0x80070032, or the words "not supported", gets the code
        /// explanation rather than the general Delivery Optimization one. Every branch returns
        /// text.
        /// </summary>
        private static string BuildKnownUpdateTransportHint(string provider, int eventId, string message)
        {
            var combined = provider + " " + message;
            if (ContainsAny(combined, "peerhelper", "peer helper", "peer cache", "peer-to-peer"))
            {
                return "This is the update download/transfer layer. If update failures are nearby, compare BITS, Delivery Optimization, proxy/VPN, network cost policy, and update cache state before clearing unrelated app data.";
            }
            if (ContainsAny(combined, "0x80070032", "not supported"))
            {
                return "0x80070032 maps to a request that is not supported in the current path. Repeated entries can explain peer-assisted update download trouble even when direct downloads still work.";
            }
            if (ContainsAny(combined, "delivery optimization", "deliveryoptimization", "dosvc"))
            {
                return "Delivery Optimization controls update payload download and peer/cache behavior. Compare it with Windows Update failures, proxy/VPN/firewall settings, metered-network policy, and free disk space.";
            }
            if (ContainsAny(combined, "bits", "background intelligent transfer"))
            {
                return "BITS moves update payloads in the background. If BITS is failing, Windows Update, Store installs, Defender updates, and app installers can fail later with less helpful result codes.";
            }
            return "Update transport evidence should be compared with Windows Update history, Store downloads, network/proxy state, Delivery Optimization, BITS service health, free space, and update cache state.";
        }

        /// <summary>
        /// Prefers the first token of a job, owner, URL, file, package or update field, capped at
        /// 100 through Trim and stripped of edge punctuation. Otherwise it returns the first
        /// hexadecimal code instead.
        /// </summary>
        private static string ExtractUpdateTransportSubject(string message)
        {
            var field = FirstToken(ExtractMessageField(message, "Job name:", "Job:", "Owner:", "URL:", "File:", "Package:", "Update:"));
            if (!string.IsNullOrWhiteSpace(field)) return Trim(field, 100).Trim(' ', '.', ',', ';', ':', '"', '\'');
            // The pattern is unanchored and needs a lowercase "0x" followed by one to eight hex
            // digits. "error 0x800700321" yields "0x80070032", while an uppercase "0X" or a bare
            // "0x" is skipped.
            var match = Regex.Match(message, "0x[0-9a-fA-F]{1,8}");
            return match.Success ? match.Value : string.Empty;
        }

        /// <summary>
        /// Order matters because keywords overlap. WebView wording wins over everything. The broad
        /// "install" keyword sends any message mentioning install, even one from AppReadiness, to
        /// the install-or-update title before readiness is tested. Activation is tried after
        /// readiness here but before it in the hint chain. So an AppReadiness event mentioning app
        /// activation, without install words, gets a readiness title and an activation hint.
        /// </summary>
        private static string BuildAppPlatformEventTitle(string provider, int eventId, string message)
        {
            var combined = provider + " " + message;
            var subject = ExtractAppPlatformSubject(message);
            if (ContainsAny(combined, "webview2", "edge webview", "msedgewebview2")) return AppendSubject("App platform warning: WebView runtime problem", subject);
            if (provider.Contains("AppXDeployment", StringComparison.OrdinalIgnoreCase) || ContainsAny(combined, "appx deployment", "deployment operation", "add-appxpackage", "install", "update package", "package registration", "register package")) return AppendSubject("App platform warning: app package install or update failed", subject);
            if (provider.Contains("AppReadiness", StringComparison.OrdinalIgnoreCase) || ContainsAny(combined, "app readiness", "prepare package", "provisioned package", "staged package")) return AppendSubject("App platform warning: app readiness problem", subject);
            if (ContainsAny(combined, "activation of app", "app activation", "package activation", "activate application", "activated contract", "runtimebroker")) return AppendSubject("App platform warning: app activation failed", subject);
            if (provider.Contains("Windows-Store", StringComparison.OrdinalIgnoreCase) || ContainsAny(combined, "microsoft store", "store app")) return AppendSubject("App platform warning: Store app platform problem", subject);
            if (provider.Contains("StateRepository", StringComparison.OrdinalIgnoreCase) || ContainsAny(combined, "state repository", "staterepository")) return AppendSubject("App platform warning: app package repository problem", subject);
            return AppendSubject("App platform warning: " + provider + " event " + eventId.ToString(CultureInfo.InvariantCulture), subject);
        }

        private static string BuildAppPlatformEventDetail(string provider, int eventId, string message)
        {
            var hint = BuildKnownAppPlatformHint(provider, eventId, message);
            var detail = Trim(message, 360);
            return string.IsNullOrWhiteSpace(hint) ? detail : detail + " " + hint;
        }

        /// <summary>
        /// The hint keywords are narrower than the title's: "install", "update package", "prepare
        /// package", "activate application" and "activated contract" are absent. Messages matched
        /// only by those words therefore reach later branches or the closing generic sentence.
        /// Every branch returns text.
        /// </summary>
        private static string BuildKnownAppPlatformHint(string provider, int eventId, string message)
        {
            var combined = provider + " " + message;
            if (ContainsAny(combined, "webview2", "edge webview", "msedgewebview2"))
            {
                return "WebView runtime problems can make modern apps open blank, fail sign-in, or crash even when the app executable is only the visible symptom.";
            }
            if (provider.Contains("AppXDeployment", StringComparison.OrdinalIgnoreCase) || ContainsAny(combined, "appx deployment", "deployment operation", "add-appxpackage", "package registration", "register package"))
            {
                return "Package install or registration evidence can explain Store app launch failures, update failures, missing app components, and app crashes after an install or Windows Update.";
            }
            if (ContainsAny(combined, "activation of app", "app activation", "package activation", "runtimebroker"))
            {
                return "Compare app activation failures with the package name, user profile, permissions, app services, Store updates, and WebView runtime state.";
            }
            if (provider.Contains("AppReadiness", StringComparison.OrdinalIgnoreCase) || ContainsAny(combined, "app readiness", "provisioned package", "staged package"))
            {
                return "App readiness evidence can explain first-launch failures, broken provisioned apps, or apps that fail after user-profile or Windows Update changes.";
            }
            if (provider.Contains("Windows-Store", StringComparison.OrdinalIgnoreCase) || ContainsAny(combined, "microsoft store", "store app"))
            {
                return "Store platform evidence should be compared with Windows Update, network, certificate trust, account sign-in, and the app package named by the event.";
            }
            if (provider.Contains("StateRepository", StringComparison.OrdinalIgnoreCase) || ContainsAny(combined, "state repository", "staterepository"))
            {
                return "The app package repository tracks Store and inbox app registration state. Repeated repository errors can explain Store updates, package repairs, shell app issues, and app launches failing after update or profile changes.";
            }
            return "App platform evidence connects app launch, package registration, Store updates, WebView runtime, account/profile, and permission state.";
        }

        /// <summary>
        /// First looks for a labelled package or app field. Failing that, it checks the first
        /// occurrence of "package ", "app " and "application ", in that order. It accepts the token
        /// FirstToken takes after a marker only if that token contains a period.
        /// </summary>
        private static string ExtractAppPlatformSubject(string message)
        {
            var field = FirstToken(ExtractMessageField(message, "Package full name:", "PackageFullName:", "Package name:", "PackageName:", "Package:", "App name:", "AppName:", "Application name:", "ApplicationName:", "Application:"));
            if (!string.IsNullOrWhiteSpace(field)) return Trim(field, 100).Trim(' ', '.', ',', ';', ':', '"', '\'');
            foreach (var marker in new[] { "package ", "app ", "application " })
            {
                // Only the first occurrence of each marker is examined. In "Activation of app
                // Sample.Notes_1.0!App failed" the token after "app " contains a period and is
                // returned. If the token after "app " has no period, as in "app failed", that
                // marker is given up and the next one is tried.
                var index = message.IndexOf(marker, StringComparison.OrdinalIgnoreCase);
                if (index < 0) continue;
                var value = FirstToken(message.Substring(index + marker.Length));
                if (!string.IsNullOrWhiteSpace(value) && value.Contains('.', StringComparison.Ordinal)) return Trim(value, 100).Trim(' ', '.', ',', ';', ':', '"', '\'');
            }
            return string.Empty;
        }

        /// <summary>
        /// Joins with ": " only when a subject exists, so a null, empty or whitespace subject
        /// leaves the title unchanged.
        /// </summary>
        private static string AppendSubject(string title, string subject)
        {
            return string.IsNullOrWhiteSpace(subject) ? title : title + ": " + subject;
        }

        /// <summary>
        /// Any SideBySide provider counts, as do servicing or CBS sources. .NET Runtime events
        /// count only when they mention a load, host, framework or assembly problem. Otherwise the
        /// text is scanned for manifest, component-store and repair-tool wording and the listed
        /// codes. Codes such as "0x800f" are prefixes, so they match every longer code that starts
        /// with them.
        /// </summary>
        private static bool IsSystemIntegrityEvent(string provider, string logName, int eventId, string text)
        {
            if (provider.Contains("SideBySide", StringComparison.OrdinalIgnoreCase)) return true;
            if (provider.Contains("Servicing", StringComparison.OrdinalIgnoreCase) || logName.Contains("Servicing", StringComparison.OrdinalIgnoreCase) || provider.Contains("CBS", StringComparison.OrdinalIgnoreCase)) return true;
            if (provider.Contains(".NET Runtime", StringComparison.OrdinalIgnoreCase) && ContainsAny(text, "could not load file or assembly", "fileloadexception", "filenotfoundexception", "badimageformatexception", "missingmethodexception", "hostfxr", "hostpolicy", "framework", "runtime version", "assembly")) return true;
            return ContainsAny(text, "side-by-side configuration", "activation context", "dependent assembly", "manifest", "assembly identity", "component store", "servicing stack", "cbs", "windows resource protection", "sfc scan", "dism", "0x800737", "0x800f", "0x800736", "0x8007000b", "could not load file or assembly", "fileloadexception", "filenotfoundexception", "badimageformatexception");
        }

        /// <summary>
        /// Unlike the other title builders, this one appends no subject. The SideBySide and
        /// manifest rule comes first. Here any .NET Runtime provider takes the runtime title with
        /// no keyword needed. The "sfc", "dism" and "cbs" checks are only reached after the
        /// servicing rule misses.
        /// </summary>
        private static string BuildSystemIntegrityEventTitle(string provider, int eventId, string message)
        {
            var combined = provider + " " + message;
            if (provider.Contains("SideBySide", StringComparison.OrdinalIgnoreCase) || ContainsAny(combined, "side-by-side", "activation context", "dependent assembly", "manifest")) return "System integrity warning: app dependency problem";
            if (provider.Contains(".NET Runtime", StringComparison.OrdinalIgnoreCase) || ContainsAny(combined, "could not load file or assembly", "fileloadexception", "filenotfoundexception", "badimageformatexception", "hostfxr", "hostpolicy")) return "System integrity warning: runtime dependency problem";
            if (provider.Contains("Servicing", StringComparison.OrdinalIgnoreCase) || ContainsAny(combined, "servicing", "component store", "0x800737", "0x800f")) return "System integrity warning: servicing or Windows component-store problem";
            if (ContainsAny(combined, "windows resource protection", "sfc", "dism", "cbs")) return "System integrity warning: Windows repair evidence";
            return "System integrity warning: " + provider + " event " + eventId.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A blank hint is expected here, since the hint chain can return an empty string. The
        /// detail is then the capped message alone.
        /// </summary>
        private static string BuildSystemIntegrityEventDetail(string provider, int eventId, string message)
        {
            var hint = BuildKnownSystemIntegrityHint(provider, eventId, message);
            var detail = Trim(message, 360);
            return string.IsNullOrWhiteSpace(hint) ? detail : detail + " " + hint;
        }

        /// <summary>
        /// Follows the same order as the title chain, but the servicing branch tests only the
        /// combined text for its keywords. When nothing matches, this returns an empty string
        /// rather than a generic sentence.
        /// </summary>
        private static string BuildKnownSystemIntegrityHint(string provider, int eventId, string message)
        {
            var combined = provider + " " + message;
            if (provider.Contains("SideBySide", StringComparison.OrdinalIgnoreCase) || ContainsAny(combined, "side-by-side", "activation context", "dependent assembly", "manifest"))
            {
                return "This can indicate that an app cannot load a required runtime, assembly, manifest, or VC++ dependency. Compare with the app crash, install, and update history at the same time.";
            }
            if (provider.Contains(".NET Runtime", StringComparison.OrdinalIgnoreCase) || ContainsAny(combined, "could not load file or assembly", "fileloadexception", "filenotfoundexception", "badimageformatexception", "hostfxr", "hostpolicy"))
            {
                return "Check for a missing, blocked, mismatched, or damaged runtime dependency. Start with the named app and runtime before reinstalling unrelated components.";
            }
            if (ContainsAny(combined, "component store", "servicing", "0x800737", "0x800f"))
            {
                return "Windows component-store or servicing evidence can explain update, installer, feature, and Windows repair failures. Check pending reboot and Repair Center before resetting update data.";
            }
            if (ContainsAny(combined, "windows resource protection", "sfc", "dism", "cbs"))
            {
                return "Windows repair evidence should be compared with servicing details, recent updates, storage health, and pending reboot state.";
            }
            return string.Empty;
        }

        /// <summary>
        /// CAPI2 and time-service sources always count. Schannel counts only when its text has
        /// certificate, trust, revocation, validity or chain words ("cert" also covers
        /// "certificate"). A Schannel event without them returns false here, even though
        /// IsNetworkEvent accepts every Schannel provider. Other sources need one of the specific
        /// trust or clock phrases.
        /// </summary>
        private static bool IsTrustCertificateEvent(string provider, string logName, int eventId, string text)
        {
            if (provider.Contains("CAPI2", StringComparison.OrdinalIgnoreCase) || logName.Contains("CAPI2", StringComparison.OrdinalIgnoreCase)) return true;
            if (provider.Contains("Time-Service", StringComparison.OrdinalIgnoreCase) || logName.Contains("Time-Service", StringComparison.OrdinalIgnoreCase) || provider.Contains("W32Time", StringComparison.OrdinalIgnoreCase)) return true;
            if (provider.Contains("Schannel", StringComparison.OrdinalIgnoreCase)) return ContainsAny(text, "certificate", "cert", "trust", "revocation", "expired", "not yet valid", "unknown ca", "chain");
            return ContainsAny(text, "certificate chain", "certificate validation", "certificate revocation", "revocation server", "revocation function", "root certificate", "trusted root", "untrusted root", "unknown ca", "certificate has expired", "certificate is not yet valid", "not time valid", "clock skew", "time synchronization", "time service", "system time has changed", "secure channel", "tls certificate", "ssl certificate", "trust failure", "trust relationship");
        }

        /// <summary>
        /// Revocation outranks the date, clock, chain and TLS rules, so an expired certificate
        /// whose message also mentions a CRL is titled as a revocation failure. "tls" and "ssl" are
        /// substring tests. No subject is appended.
        /// </summary>
        private static string BuildTrustCertificateEventTitle(string provider, int eventId, string message)
        {
            var combined = provider + " " + message;
            if (ContainsAny(combined, "revocation", "crl", "ocsp")) return "Trust warning: certificate revocation check failed";
            if (ContainsAny(combined, "certificate has expired", "expired certificate", "not yet valid", "not time valid")) return "Trust warning: certificate date problem";
            // Time-service providers land here only after the revocation and date rules miss, so a
            // clock-related revocation failure keeps the revocation title.
            if (provider.Contains("Time-Service", StringComparison.OrdinalIgnoreCase) || provider.Contains("W32Time", StringComparison.OrdinalIgnoreCase) || ContainsAny(combined, "clock skew", "time synchronization", "time service", "system time has changed")) return "Trust warning: system clock or time sync problem";
            if (ContainsAny(combined, "untrusted root", "unknown ca", "trusted root", "certificate chain", "chain building")) return "Trust warning: certificate chain problem";
            if (provider.Contains("Schannel", StringComparison.OrdinalIgnoreCase) || ContainsAny(combined, "tls", "ssl", "secure channel")) return "Trust warning: secure connection trust problem";
            return "Trust warning: " + provider + " event " + eventId.ToString(CultureInfo.InvariantCulture);
        }

        private static string BuildTrustCertificateEventDetail(string provider, int eventId, string message)
        {
            var hint = BuildKnownTrustCertificateHint(provider, eventId, message);
            var detail = Trim(message, 360);
            return string.IsNullOrWhiteSpace(hint) ? detail : detail + " " + hint;
        }

        /// <summary>
        /// Clock wording is tested first here, while the title tests revocation and date first. So
        /// "certificate is not yet valid" yields a date title but the clock-sync hint. Every branch
        /// returns text.
        /// </summary>
        private static string BuildKnownTrustCertificateHint(string provider, int eventId, string message)
        {
            var combined = provider + " " + message;
            if (ContainsAny(combined, "clock skew", "time synchronization", "time service", "system time has changed", "not time valid", "not yet valid"))
            {
                return "Wrong time, time zone, or failed time sync can break sign-in, TLS, Windows Update, certificates, licensing, remote diagnostics, and domain services.";
            }
            if (ContainsAny(combined, "revocation", "crl", "ocsp"))
            {
                return "Revocation checks can fail because of DNS, proxy, firewall, captive portal, VPN, offline endpoint, or TLS inspection. Check Network before replacing certificates.";
            }
            if (ContainsAny(combined, "untrusted root", "unknown ca", "certificate chain", "chain building", "trusted root"))
            {
                return "Certificate chain problems can break updates, app sign-in, remote management, installers, and secure API calls. Compare the affected endpoint or package before changing trust stores.";
            }
            if (provider.Contains("Schannel", StringComparison.OrdinalIgnoreCase) || ContainsAny(combined, "tls", "ssl", "secure channel"))
            {
                return "Secure connection trust failures can come from certificates, proxy inspection, old TLS settings, system clock drift, or the remote endpoint.";
            }
            return "Trust validation evidence can explain secure connection, update, installer, sign-in, and remote-management failures.";
        }

        /// <summary>
        /// Events from the listed networking providers count at once, including ones whose names
        /// contain network-adapter driver names. Otherwise an ID check applies, and then a wide
        /// English and Dutch phrase scan. Broad entries such as "gateway", "proxy", "wlan" and
        /// "firewall" admit many messages.
        /// </summary>
        private static bool IsNetworkEvent(string provider, int eventId, string text)
        {
            if (provider.Contains("DNS-Client", StringComparison.OrdinalIgnoreCase)
                || provider.Contains("Dhcp-Client", StringComparison.OrdinalIgnoreCase)
                || provider.Contains("Tcpip", StringComparison.OrdinalIgnoreCase)
                || provider.Contains("Schannel", StringComparison.OrdinalIgnoreCase)
                || provider.Contains("NlaSvc", StringComparison.OrdinalIgnoreCase)
                || provider.Contains("WLAN-AutoConfig", StringComparison.OrdinalIgnoreCase)
                || provider.Contains("NetworkProfile", StringComparison.OrdinalIgnoreCase)
                || provider.Contains("WinHttp", StringComparison.OrdinalIgnoreCase)
                || provider.Contains("WinINet", StringComparison.OrdinalIgnoreCase)
                || provider.Contains("WinINet-Config", StringComparison.OrdinalIgnoreCase)
                || provider.Contains("Firewall With Advanced Security", StringComparison.OrdinalIgnoreCase)
                || provider.Contains("Windows Firewall", StringComparison.OrdinalIgnoreCase)
                || provider.Contains("WFP", StringComparison.OrdinalIgnoreCase)
                || provider.Contains("Netwtw", StringComparison.OrdinalIgnoreCase)
                || provider.Contains("e1dexpress", StringComparison.OrdinalIgnoreCase)
                || provider.Contains("e2fexpress", StringComparison.OrdinalIgnoreCase)
                || provider.Contains("rt640x64", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            // For these four IDs the result is decided here: true only if the text also has a
            // network word. If it doesn't, the method returns false without reaching the phrase
            // scan below, even when a later phrase would have matched.
            if (eventId == 1014 || eventId == 4201 || eventId == 4227 || eventId == 4231)
            {
                return ContainsAny(text, "dns", "name resolution", "tcp/ip", "network", "adapter", "port");
            }

            return ContainsAny(text,
                "name resolution for the name", "configured dns servers", "dns server", "dhcp",
                "netwerkadres", "default gateway", "gateway resolution", "gatewayomzetting", "gateway",
                "network link is disconnected", "network adapter", "netwerkkaart", "wireless network",
                "draadloos netwerk", "wlan", "wi-fi", "wifi", "toegangspunt", "tcp/ip", "winsock",
                "schannel", "tls handshake", "winhttp", "wininet", "proxy", "firewall", "packet filter",
                "filtering platform", "blocked connection", "connection blocked", "ip address conflict",
                "duplicate ip address", "limited connectivity");
        }

        /// <summary>
        /// The first matching rule wins. DNS wording outranks DHCP and gateway wording, which in
        /// turn outranks the provider-specific rules. WinHTTP and WinINet events become warnings
        /// only when they mention proxy, authentication, connect, timeout, name resolution,
        /// certificate or any "0x" code, and get "context" titles otherwise. Firewall events are
        /// warnings only when blocking or dropping is mentioned.
        /// </summary>
        private static string BuildNetworkEventTitle(string provider, int eventId, string message)
        {
            var combined = provider + " " + message;
            if (ContainsAny(combined, "name resolution", "configured dns servers", "dns server")) return "Network warning: DNS resolution problem";
            if (ContainsAny(combined, "dhcp", "lease", "netwerkadres", "default gateway", "gateway resolution", "gatewayomzetting")) return "Network warning: DHCP or gateway problem";
            if (provider.Contains("NlaSvc", StringComparison.OrdinalIgnoreCase)) return "Network warning: gateway or network detection problem";
            if (provider.Contains("WLAN-AutoConfig", StringComparison.OrdinalIgnoreCase)) return "Network warning: Wi-Fi connection problem";
            if (provider.Contains("NetworkProfile", StringComparison.OrdinalIgnoreCase)) return "Network warning: network profile changed";
            if (provider.Contains("WinHttp", StringComparison.OrdinalIgnoreCase)) return ContainsAny(combined, "proxy", "authentication", "connect", "timeout", "name resolution", "certificate", "0x") ? "Network warning: WinHTTP service connection problem" : "Network context: WinHTTP service network state";
            // Tested before the plain WinINet rule, because a WinINet-Config provider also
            // contains "WinINet" and would otherwise take the web-connection title.
            if (provider.Contains("WinINet-Config", StringComparison.OrdinalIgnoreCase) || ContainsAny(combined, "proxyconfigchanged", "proxy config", "proxy configuration")) return "Network context: proxy configuration changed";
            if (provider.Contains("WinINet", StringComparison.OrdinalIgnoreCase)) return ContainsAny(combined, "proxy", "authentication", "connect", "timeout", "name resolution", "certificate", "0x") ? "Network warning: user-context web connection problem" : "Network context: user web connection state";
            if (provider.Contains("Firewall With Advanced Security", StringComparison.OrdinalIgnoreCase) || provider.Contains("Windows Firewall", StringComparison.OrdinalIgnoreCase) || provider.Contains("WFP", StringComparison.OrdinalIgnoreCase) || ContainsAny(combined, "firewall", "filtering platform"))
            {
                return ContainsAny(combined, "blocked", "blocked connection", "connection blocked", "dropped", "packet drop") ? "Network warning: firewall blocked network traffic" : "Network context: firewall rule or profile changed";
            }
            // Adapter and Wi-Fi wording comes after the firewall rule, so a firewall message that
            // mentions an adapter keeps a firewall title.
            if (ContainsAny(combined, "network link is disconnected", "media disconnected", "adapter", "netwerkkaart", "wireless network", "draadloos netwerk", "wlan", "wi-fi", "wifi", "toegangspunt", "geen verbinding", "limited connectivity")) return "Network warning: adapter connectivity changed";
            if (ContainsAny(combined, "ip address conflict", "duplicate ip address")) return "Network warning: IP address conflict";
            // Schannel is tested late, so a Schannel message naming DNS, a gateway, an adapter or
            // a firewall gets those titles instead.
            if (provider.Contains("Schannel", StringComparison.OrdinalIgnoreCase) || ContainsAny(combined, "tls handshake", "ssl", "certificate")) return "Network warning: secure connection problem";
            if (ContainsAny(combined, "tcp/ip", "winsock", "port")) return "Network warning: TCP/IP problem";
            // Fallback when no rule matches: the title names the provider and the event ID,
            // formatted with invariant culture.
            return "Network warning: " + provider + " event " + eventId.ToString(CultureInfo.InvariantCulture);
        }
    }
}
