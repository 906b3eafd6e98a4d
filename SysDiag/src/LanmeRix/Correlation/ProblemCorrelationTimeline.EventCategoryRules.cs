/*
 * Sorts Windows event log records into problem categories and builds the title and detail text
 * shown for each. Each category has an Is… predicate that tests provider, log name, event ID and
 * phrases in a text argument. It also has a Build…Title method where the first matching branch
 * wins. Its Build…Detail method joins the message, passed through Trim, with a fixed hint from a
 * BuildKnown…Hint method. Every method is static and keeps no state, so calls can come in any
 * order. The provider and log name must not be null wherever Contains or Equals is called on them
 * directly.
 */
using System;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using LanmeRix.Storage;

namespace LanmeRix.Correlation
{
    public partial class ProblemCorrelationTimeline
    {
        /// <summary>
        /// IDs 41 and 6008 qualify whatever the provider, and thanks to short-circuiting provider
        /// is never touched for them. Any other ID qualifies only when the provider contains
        /// Kernel-Power and the text carries a crash or unclean-shutdown phrase.
        /// </summary>
        private static bool IsUnexpectedShutdownEvent(string provider, int eventId, string text)
        {
            if (eventId == 41 || eventId == 6008 || (provider.Contains("Kernel-Power", StringComparison.OrdinalIgnoreCase) &&
                    ContainsAny(text, "unexpected", "rebooted without cleanly shutting down", "not cleanly shut down",
                        "crash", "bugcheck", "blue screen")))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Applies three tiers of evidence. A Power-Troubleshooter provider qualifies alone. A
        /// Kernel-Power provider qualifies with a listed ID or a broad word such as sleep or wake.
        /// Any other provider needs one of the narrower phrases in the final check, so a bare
        /// "sleep" from an unrelated source is not enough.
        /// </summary>
        private static bool IsPowerTransitionEvent(string provider, int eventId, string text)
        {
            if (provider.Contains("Power-Troubleshooter", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            // These IDs count only together with a Kernel-Power provider. The same numbers from
            // another provider fall through to the phrase check below.
            bool kernelPowerTransition = eventId == 42 || eventId == 107 || eventId == 109 ||
                eventId == 506 || eventId == 507;
            if (provider.Contains("Kernel-Power", StringComparison.OrdinalIgnoreCase) &&
                (kernelPowerTransition || ContainsAny(text, "sleep", "hibernate", "resume", "standby", "shutdown transition", "power transition", "wake")))
            {
                return true;
            }
            return ContainsAny(text, "entered sleep", "resumed from sleep", "woke from sleep", "wake source",
                "shutdown transition", "modern standby", "connected standby", "hibernate");
        }

        /// <summary>
        /// ID 37 counts only when the provider is Kernel-Processor-Power. A provider or log name
        /// containing Thermal qualifies with no ID or phrase check at all. Everything else must
        /// match one of the thermal or limiting phrases.
        /// </summary>
        private static bool IsThermalThrottlingEvent(string provider, string logName, int eventId, string text)
        {
            if (provider.Contains("Kernel-Processor-Power", StringComparison.OrdinalIgnoreCase) &&
                (eventId == 37 || ContainsAny(text, "limited by system firmware", "processor speed", "performance state", "thermal thrott",
                    "power limit")))
            {
                return true;
            }
            if (provider.Contains("Thermal", StringComparison.OrdinalIgnoreCase) ||
                logName.Contains("Thermal", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            return ContainsAny(text, "thermal thrott", "thermal event", "thermal zone", "thermal trip",
                "critical temperature", "temperature threshold", "overheating", "overheat", "cooling policy",
                "processor is being limited", "processor speed is being limited", "limited by system firmware");
        }

        /// <summary>
        /// Branch order decides the title. A Kernel-Processor-Power event whose message also
        /// mentions overheating gets the CPU-limited title, not the critical-temperature one.
        /// </summary>
        private static string BuildThermalThrottlingEventTitle(string provider, int eventId, string message)
        {
            // The provider name is put in front of the message so that words in the provider also
            // count toward the phrase checks below.
            string text = provider + " " + message;
            if (provider.Contains("Kernel-Processor-Power", StringComparison.OrdinalIgnoreCase) ||
                ContainsAny(text, "processor speed", "limited by system firmware", "processor is being limited"))
            {
                return "Thermal warning: CPU performance was limited";
            }
            if (ContainsAny(text, "critical temperature", "thermal trip", "overheat", "overheating"))
            {
                return "Thermal warning: critical temperature event";
            }
            if (ContainsAny(text, "cooling policy", "fan", "thermal zone"))
            {
                return "Thermal warning: cooling or thermal zone event";
            }
            // Invariant culture keeps the event number formatted the same way on every system
            // locale.
            return "Thermal warning: " + provider + " event " + eventId.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The hint from BuildKnownThermalThrottlingHint is never empty. An empty or whitespace
        /// message therefore yields the hint alone; otherwise the result is the message, a space,
        /// then the hint.
        /// </summary>
        private static string BuildThermalThrottlingEventDetail(string provider, int eventId, string message)
        {
            string text = Trim(message, 360);
            string hint = BuildKnownThermalThrottlingHint(provider, eventId, message);
            return string.IsNullOrWhiteSpace(text) ? hint : text + " " + hint;
        }

        /// <summary>
        /// The first branch here does not include "processor is being limited", unlike the title
        /// builder. Such a message from another provider gets the CPU-limited title but falls
        /// through to the general hint, unless it also carries a critical-temperature phrase.
        /// </summary>
        private static string BuildKnownThermalThrottlingHint(string provider, int eventId, string message)
        {
            string text = provider + " " + message;
            if (provider.Contains("Kernel-Processor-Power", StringComparison.OrdinalIgnoreCase) ||
                ContainsAny(text, "processor speed", "limited by system firmware"))
            {
                return "Windows reported firmware or thermal limits on CPU performance. Compare CPU temperature, clocks, power plan, BIOS settings, " +
                    "chipset drivers, cooling, and the workload active at the time.";
            }
            if (ContainsAny(text, "critical temperature", "thermal trip", "overheat", "overheating"))
            {
                return "Critical thermal events can explain shutdowns, throttling, freezes, and performance drops. Check cooling, dust, fan curves, " +
                    "pump/fan status, room temperature, and recent BIOS or power changes.";
            }
            return "Thermal and throttling evidence can explain slowdowns, stutter, device resets, app hangs, and crashes under load. Compare temperatures " +
                "and clocks before repairing unrelated software.";
        }

        /// <summary>
        /// Both conditions are required: a Diagnostics-Performance provider, plus either ID 500 or
        /// one of the resource-pressure phrases.
        /// </summary>
        private static bool IsDiagnosticsPerformanceResourcePressure(string provider, int eventId, string text)
        {
            return provider.Contains("Diagnostics-Performance", StringComparison.OrdinalIgnoreCase) &&
                (eventId == 500 || ContainsAny(text, "video memory resources", "resources are over-utilized",
                    "thrashing", "desktop window manager"));
        }

        /// <summary>
        /// The first match wins. A Power-Troubleshooter provider always gets the resumed title,
        /// even with ID 42. For example, provider Kernel-Power with ID 506 and an empty message
        /// matches none of the first four phrase sets, so it reaches the standby branch.
        /// </summary>
        private static string BuildPowerTransitionEventTitle(string provider, int eventId, string message)
        {
            string text = provider + " " + message;
            if (provider.Contains("Power-Troubleshooter", StringComparison.OrdinalIgnoreCase) ||
                ContainsAny(text, "wake source", "woke from sleep", "resumed from sleep"))
            {
                return "Power transition: resumed from sleep";
            }
            // ID 42 is tested here only after the resume checks. An ID 42 event whose message says
            // "resumed from sleep" is therefore titled as a resume.
            if (eventId == 42 || ContainsAny(text, "entering sleep", "entered sleep", "sleep state"))
            {
                return "Power transition: sleep started";
            }
            if (eventId == 107 || ContainsAny(text, "resumed", "resume"))
            {
                return "Power transition: resume completed";
            }
            if (eventId == 109 || ContainsAny(text, "shutdown transition", "power button", "shutdown"))
            {
                return "Power transition: shutdown started";
            }
            // The 506–507 range covers exactly the two IDs that IsPowerTransitionEvent also lists
            // for standby.
            if ((eventId >= 506 && eventId <= 507) || ContainsAny(text, "modern standby", "connected standby", "standby"))
            {
                return "Power transition: standby state changed";
            }
            return "Power transition: " + provider + " event " + eventId.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// BuildKnownPowerTransitionHint always returns text, so a blank message leaves only the
        /// hint.
        /// </summary>
        private static string BuildPowerTransitionEventDetail(string provider, int eventId, string message)
        {
            string text = Trim(message, 360);
            string hint = BuildKnownPowerTransitionHint(provider, eventId, message);
            return string.IsNullOrWhiteSpace(text) ? hint : text + " " + hint;
        }

        /// <summary>
        /// The branches roughly follow the title builder but use different phrase sets. The first
        /// branch lacks "resumed from sleep", and the sleep branch also accepts "hibernate", so the
        /// title and hint can land in different branches for the same event.
        /// </summary>
        private static string BuildKnownPowerTransitionHint(string provider, int eventId, string message)
        {
            string text = provider + " " + message;
            if (provider.Contains("Power-Troubleshooter", StringComparison.OrdinalIgnoreCase) ||
                ContainsAny(text, "wake source", "woke from sleep"))
            {
                return "This records wake or resume context. Compare the wake source with driver resets, USB, network, storage, GPU, Bluetooth, or service failures immediately after resume.";
            }
            if (eventId == 42 || ContainsAny(text, "entering sleep", "entered sleep", "hibernate"))
            {
                return "This records the machine entering sleep or hibernate. It matters most when a crash, device reset, or service failure appears during the next resume.";
            }
            if (eventId == 107 || ContainsAny(text, "resume"))
            {
                return "This records resume timing. If problems follow it, compare chipset, GPU, storage, USB, network, Bluetooth, and firmware drivers involved in power state changes.";
            }
            if (eventId == 109 || ContainsAny(text, "shutdown transition"))
            {
                return "This records a shutdown transition. Compare with unexpected-shutdown, service-stop, update, installer, or driver events at the same time.";
            }
            return "Power transition context helps connect sleep, hibernate, shutdown, wake, fast startup, firmware, and driver timing to later failures.";
        }

        /// <summary>
        /// The first check looks at the message only, so "display driver" or "tdr" in the provider
        /// alone does not give the reset title. The second check adds the provider, so the listed
        /// names count there too.
        /// </summary>
        private static string BuildDisplayEventTitle(string provider, int eventId, string message)
        {
            if (eventId == 4101 || ContainsAny(message, "display driver", "tdr"))
            {
                return "Display driver reset";
            }
            if (ContainsAny(provider + " " + message, "nvlddmkm", "amdkmdag", "dxgkrnl", "gpu"))
            {
                return "GPU driver event";
            }
            return "Display or GPU event";
        }

        /// <summary>
        /// ID 4101 replaces the message entirely with fixed text. Any other event gets only the
        /// message with a limit of 420 and no hint.
        /// </summary>
        private static string BuildDisplayEventDetail(string provider, int eventId, string message)
        {
            if (eventId == 4101)
            {
                return "Windows reported a display driver timeout or reset. This can appear as a screen flicker, game crash, black screen, or GPU driver recovery.";
            }
            return Trim(message, 420);
        }

        /// <summary>
        /// The first provider or log family that matches decides alone, because each block returns
        /// without falling through. For example, a GroupPolicy event without one of its phrases
        /// returns false even if the text holds a phrase from the final list. Security-log ID 4625
        /// satisfies both this predicate and IsSecurityPolicyEvent.
        /// </summary>
        private static bool IsAccountProfileEvent(string provider, string logName, int eventId, string text)
        {
            if (provider.Contains("User Profile", StringComparison.OrdinalIgnoreCase) ||
                provider.Contains("User Profiles", StringComparison.OrdinalIgnoreCase) ||
                logName.Contains("User Profile", StringComparison.OrdinalIgnoreCase))
            {
                // Any User Profile event outside this ID list still qualifies if the text mentions
                // a profile phrase.
                bool profileEventId = eventId == 1500 || eventId == 1501 || eventId == 1502 ||
                    eventId == 1503 || eventId == 1504 || eventId == 1505 || eventId == 1508 ||
                    eventId == 1509 || eventId == 1511 || eventId == 1515 || eventId == 1517 ||
                    eventId == 1518 || eventId == 1521 || eventId == 1530 || eventId == 1533 ||
                    eventId == 1534 || eventId == 1542;
                return profileEventId || ContainsAny(text, "user profile", "temporary profile",
                    "profile cannot be loaded", "profile service");
            }

            if (provider.Contains("GroupPolicy", StringComparison.OrdinalIgnoreCase) ||
                logName.Contains("GroupPolicy", StringComparison.OrdinalIgnoreCase))
            {
                return ContainsAny(text, "failed", "error", "denied", "cannot", "timeout", "network path",
                    "domain controller", "group policy");
            }

            if (provider.Contains("Kerberos", StringComparison.OrdinalIgnoreCase) ||
                provider.Contains("Netlogon", StringComparison.OrdinalIgnoreCase) ||
                logName.Contains("Kerberos", StringComparison.OrdinalIgnoreCase) ||
                logName.Contains("Netlogon", StringComparison.OrdinalIgnoreCase))
            {
                return ContainsAny(text, "failed", "pre-authentication", "ticket", "kdc", "realm",
                    "domain controller", "trust relationship", "secure channel");
            }

            if (provider.Contains("User Device Registration", StringComparison.OrdinalIgnoreCase) ||
                logName.Contains("User Device Registration", StringComparison.OrdinalIgnoreCase))
            {
                return ContainsAny(text, "failed", "error", "join", "registration", "workplace", "azure",
                    "entra", "device");
            }

            if (provider.Contains("Security-Auditing", StringComparison.OrdinalIgnoreCase) ||
                logName.Equals("Security", StringComparison.OrdinalIgnoreCase))
            {
                bool authEvent = eventId == 4625 || eventId == 4740 || eventId == 4771 || eventId == 4776;
                return authEvent || ContainsAny(text, "an account failed to log on", "failed logon", "logon failure",
                    "bad password", "account lockout", "user account was locked out");
            }

            // This is reached only for providers and logs outside the families above. It requires
            // longer, specific phrases rather than generic words such as "failed" or "error".
            return ContainsAny(text, "temporary profile", "user profile cannot be loaded", "profile cannot be loaded",
                "group policy failed", "failed to apply group policy", "domain controller could not be contacted",
                "trust relationship failed", "kerberos pre-authentication failed", "account failed to log on",
                "account lockout", "credential manager", "saved credentials");
        }

        /// <summary>
        /// The first match wins. The numbers 1511 and 1515 here are searched for as text in
        /// provider plus message, not compared with eventId. Lockout is tested before sign-in
        /// failure, so ID 4740 always gets the lockout title.
        /// </summary>
        private static string BuildAccountProfileEventTitle(string provider, int eventId, string message)
        {
            string text = provider + " " + message;
            if (ContainsAny(text, "temporary profile", "1511", "1515"))
            {
                return "Account warning: temporary user profile in use";
            }
            if (provider.Contains("User Profile", StringComparison.OrdinalIgnoreCase) ||
                ContainsAny(text, "user profile", "profile cannot be loaded"))
            {
                return "Account warning: user profile problem";
            }
            if (provider.Contains("GroupPolicy", StringComparison.OrdinalIgnoreCase) ||
                ContainsAny(text, "group policy"))
            {
                return "Account warning: Group Policy failed";
            }
            if (provider.Contains("Kerberos", StringComparison.OrdinalIgnoreCase) ||
                ContainsAny(text, "pre-authentication", "ticket", "kdc"))
            {
                return "Account warning: domain authentication problem";
            }
            if (provider.Contains("Netlogon", StringComparison.OrdinalIgnoreCase) ||
                ContainsAny(text, "trust relationship", "secure channel", "domain controller"))
            {
                return "Account warning: domain trust or controller problem";
            }
            if (provider.Contains("User Device Registration", StringComparison.OrdinalIgnoreCase) ||
                ContainsAny(text, "workplace", "azure", "entra", "device registration", "device join"))
            {
                return "Account warning: work or school account registration problem";
            }
            if (eventId == 4740 || ContainsAny(text, "account lockout", "user account was locked out", "account was locked out"))
            {
                return "Account warning: account locked out";
            }
            if (eventId == 4625 || eventId == 4740 || eventId == 4771 || eventId == 4776 ||
                ContainsAny(text, "account failed to log on", "failed logon", "logon failure"))
            {
                return "Account warning: sign-in failed";
            }
            return "Account warning: " + provider + " event " + eventId.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// BuildKnownAccountProfileHint never returns an empty string, so the result is always the
        /// message part, a space, then the hint.
        /// </summary>
        private static string BuildAccountProfileEventDetail(string provider, int eventId, string message)
        {
            string hint = BuildKnownAccountProfileHint(provider, eventId, message);
            string text = Trim(message, 360);
            return string.IsNullOrWhiteSpace(hint) ? text : text + " " + hint;
        }

        /// <summary>
        /// Branches are chosen by phrases in provider plus message, so a provider name such as one
        /// containing Kerberos is enough for the third branch. The lockout wording is used only
        /// inside the sign-in branch. A message that says "account lockout" with an ID outside
        /// 4625, 4740, 4771 and 4776, and without a failed-logon phrase, gets the general text.
        /// </summary>
        private static string BuildKnownAccountProfileHint(string provider, int eventId, string message)
        {
            string text = provider + " " + message;
            if (ContainsAny(text, "temporary profile", "profile cannot be loaded", "user profile"))
            {
                return "Profile problems can make apps lose settings, fail to start, write to the wrong profile, or lose saved credentials. " +
                    "Check the affected user before repairing unrelated apps.";
            }
            if (ContainsAny(text, "group policy", "domain controller", "network path"))
            {
                return "Group Policy depends on domain, DNS, network, permissions, and time trust. Compare with Network, Trust, and Security evidence before changing local settings.";
            }
            if (ContainsAny(text, "kerberos", "pre-authentication", "ticket", "kdc", "trust relationship", "secure channel"))
            {
                return "Domain authentication problems can break services, scheduled tasks, remote diagnostics, network shares, updates, and work accounts. " +
                    "Check time sync, DNS, domain controller reachability, and credentials.";
            }
            if (ContainsAny(text, "workplace", "azure", "entra", "device registration", "device join"))
            {
                return "Work or school account registration problems can affect sign-in, policy, certificates, device compliance, Microsoft services, and remote access.";
            }
            if (eventId == 4625 || eventId == 4740 || eventId == 4771 || eventId == 4776 ||
                ContainsAny(text, "failed logon", "account failed to log on", "logon failure", "bad password"))
            {
                return (eventId == 4740 || ContainsAny(text, "account lockout", "account was locked out", "user account was locked out"))
                    ? "An account lockout can explain service, scheduled task, remote diagnostics, update source, domain, or network share failures when a saved password or repeated sign-in attempt is wrong."
                    : "A failed sign-in can explain service, scheduled task, update source, domain, remote diagnostics, or network share failures when the saved account or password is wrong.";
            }
            return "Account or profile evidence can explain app, service, task, update, and network access failures when user state or domain trust is unhealthy.";
        }

        /// <summary>
        /// Defender, CodeIntegrity and AppLocker providers always qualify. Security-Auditing and
        /// the Security log qualify only by these five IDs, with no phrase fallback, so an "access
        /// denied" message there with another ID is rejected. Every other source is judged by
        /// phrases.
        /// </summary>
        private static bool IsSecurityPolicyEvent(string provider, string logName, int eventId, string text)
        {
            if (provider.Contains("Windows Defender", StringComparison.OrdinalIgnoreCase) ||
                provider.Contains("CodeIntegrity", StringComparison.OrdinalIgnoreCase) ||
                provider.Contains("AppLocker", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            if (provider.Contains("Security-Auditing", StringComparison.OrdinalIgnoreCase) ||
                logName.Equals("Security", StringComparison.OrdinalIgnoreCase))
            {
                return eventId == 4625 || eventId == 5031 || eventId == 5038 || eventId == 6281 || eventId == 6416;
            }
            return ContainsAny(text, "controlled folder access", "unauthorized changes blocked", "blocked by policy",
                "software restriction policy", "applocker", "windows defender", "defender antivirus", "code integrity",
                "wdac", "smart app control", "smartscreen", "access denied", "permission denied", "logon failure");
        }

        /// <summary>
        /// Defender events are settled inside the first block. Detection phrases are tested before
        /// the settings IDs, so ID 5007 with "blocked" in its message gets the threat title.
        /// Non-Defender events go through the remaining checks in order.
        /// </summary>
        private static string BuildSecurityPolicyEventTitle(string provider, int eventId, string message)
        {
            string text = provider + " " + message;
            if (provider.Contains("Windows Defender", StringComparison.OrdinalIgnoreCase))
            {
                if ((eventId >= 1116 && eventId <= 1119) || eventId == 1121 ||
                    ContainsAny(text, "detected", "remediated", "quarantined", "blocked"))
                {
                    return "Security warning: Defender blocked or detected a threat";
                }
                if (eventId == 5007 || eventId == 5013)
                {
                    return "Security warning: Defender setting changed";
                }
                return "Security warning: Defender event";
            }
            if (provider.Contains("CodeIntegrity", StringComparison.OrdinalIgnoreCase) ||
                ContainsAny(text, "code integrity", "wdac"))
            {
                return "Security warning: file or driver blocked by integrity policy";
            }
            if (provider.Contains("AppLocker", StringComparison.OrdinalIgnoreCase) ||
                ContainsAny(text, "applocker", "software restriction policy", "blocked by policy"))
            {
                return "Security warning: app blocked by policy";
            }
            // ID 4625 or a sign-in failure phrase is checked before firewall and integrity IDs. A
            // message carrying both kinds of wording is therefore titled as a sign-in failure.
            if (eventId == 4625 || ContainsAny(text, "logon failure", "failed logon", "an account failed to log on"))
            {
                return "Security warning: account sign-in failed";
            }
            if (eventId == 5031 || ContainsAny(text, "blocked an application", "blocked a connection"))
            {
                return "Security warning: app blocked by firewall";
            }
            if (eventId == 5038 || eventId == 6281)
            {
                return "Security warning: file integrity check failed";
            }
            if (ContainsAny(text, "access denied", "permission denied"))
            {
                return "Security warning: access denied";
            }
            return "Security warning: " + provider + " event " + eventId.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The hint can be empty here, for example for IDs 5038 and 6281. Then the result is the
        /// message part alone, with no trailing space.
        /// </summary>
        private static string BuildSecurityPolicyEventDetail(string provider, int eventId, string message)
        {
            string hint = BuildKnownSecurityPolicyHint(provider, eventId, message);
            string text = Trim(message, 360);
            return string.IsNullOrWhiteSpace(hint) ? text : text + " " + hint;
        }

        /// <summary>
        /// Sign-in and firewall hints are chosen by ID only, so a sign-in failure found only
        /// through message phrases gets no hint unless it says access or permission denied.
        /// Anything unmatched returns an empty string, which the detail builder treats as no hint.
        /// </summary>
        private static string BuildKnownSecurityPolicyHint(string provider, int eventId, string message)
        {
            string text = provider + " " + message;
            if (provider.Contains("Windows Defender", StringComparison.OrdinalIgnoreCase) ||
                ContainsAny(text, "controlled folder access", "quarantined", "remediated"))
            {
                return "This can explain missing files, blocked installers, app crashes, or services that cannot start. Check Security before reinstalling the app.";
            }
            if (provider.Contains("CodeIntegrity", StringComparison.OrdinalIgnoreCase) ||
                ContainsAny(text, "code integrity", "wdac"))
            {
                return "Windows may have refused to load a driver, DLL, or executable because of signature, integrity, or WDAC policy.";
            }
            if (provider.Contains("AppLocker", StringComparison.OrdinalIgnoreCase) ||
                ContainsAny(text, "applocker", "software restriction policy", "blocked by policy"))
            {
                return "A policy may be blocking the executable or script. Check Security and policy before retrying or reinstalling.";
            }
            if (eventId == 4625)
            {
                return "A failed sign-in can explain service, scheduled task, update source, domain, or network share failures when an account or saved password is wrong.";
            }
            if (eventId == 5031)
            {
                return "Firewall blocked an app from accepting a connection; compare with Network and the app or service that failed afterward.";
            }
            if (ContainsAny(text, "access denied", "permission denied"))
            {
                return "Check elevation, account permissions, protected folders, security tools, and policy before repairing the app.";
            }
            return string.Empty;
        }

        /// <summary>
        /// A DistributedCOM provider qualifies only with one of four IDs and never by phrase.
        /// WMI-Activity qualifies by the 5857–5861 range or a phrase. WinRM qualifies by failure
        /// wording. Other sources need an explicit COM, WMI, WinRM or RPC phrase.
        /// </summary>
        private static bool IsManagementComEvent(string provider, string logName, int eventId, string text)
        {
            if (provider.Contains("DistributedCOM", StringComparison.OrdinalIgnoreCase))
            {
                return eventId == 10000 || eventId == 10005 || eventId == 10010 || eventId == 10028;
            }
            if (provider.Contains("WMI-Activity", StringComparison.OrdinalIgnoreCase) ||
                logName.Contains("WMI-Activity", StringComparison.OrdinalIgnoreCase))
            {
                return (eventId >= 5857 && eventId <= 5861) ||
                    ContainsAny(text, "operation failed", "provider", "clientprocessid", "resultcode", "error");
            }
            if (provider.Contains("WinRM", StringComparison.OrdinalIgnoreCase) ||
                logName.Contains("WinRM", StringComparison.OrdinalIgnoreCase))
            {
                return ContainsAny(text, "failed", "error", "access is denied", "cannot connect", "the client cannot connect", "ws-management");
            }
            return ContainsAny(text, "distributedcom", "dcom got error", "unable to start a dcom server",
                "server did not register with dcom", "com server", "com activation", "wmi operation",
                "wmi provider", "wmi-activity", "winrm", "rpc server unavailable", "rpc call failed", "rpc_e_");
        }

        /// <summary>
        /// A provider or message that mentions "dcom" enters the COM switch whatever the ID. A WMI
        /// ID there therefore gets the default COM activation title rather than a WMI title. For
        /// example, DistributedCOM with ID 10028 gives the remote communication title.
        /// </summary>
        private static string BuildManagementComEventTitle(string provider, int eventId, string message)
        {
            string text = provider + " " + message;
            if (provider.Contains("DistributedCOM", StringComparison.OrdinalIgnoreCase) ||
                ContainsAny(text, "distributedcom", "dcom"))
            {
                switch (eventId)
                {
                    case 10000:
                        return "Management warning: COM server startup failed";
                    case 10005:
                        return "Management warning: DCOM could not start a service";
                    case 10010:
                        return "Management warning: COM server did not respond";
                    case 10028:
                        return "Management warning: remote COM or WMI communication failed";
                    default:
                        return "Management warning: COM activation problem";
                }
            }
            if (provider.Contains("WMI-Activity", StringComparison.OrdinalIgnoreCase) ||
                ContainsAny(text, "wmi operation", "wmi provider", "clientprocessid"))
            {
                switch (eventId)
                {
                    case 5858:
                        return "Management warning: WMI operation failed";
                    case 5857:
                        return "Management warning: WMI provider problem";
                    case 5859:
                    case 5860:
                    case 5861:
                        return "Management warning: WMI activity problem";
                    default:
                        return "Management warning: WMI problem";
                }
            }
            if (provider.Contains("WinRM", StringComparison.OrdinalIgnoreCase) ||
                ContainsAny(text, "winrm", "ws-management"))
            {
                return "Management warning: remote management problem";
            }
            if (ContainsAny(text, "rpc server unavailable", "rpc call failed", "rpc_e_"))
            {
                return "Management warning: RPC communication problem";
            }
            return "Management warning: " + provider + " event " + eventId.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The hint may be empty, leaving only the message part.
        /// </summary>
        private static string BuildManagementComEventDetail(string provider, int eventId, string message)
        {
            string hint = BuildKnownManagementComHint(provider, eventId, message);
            string text = Trim(message, 360);
            return string.IsNullOrWhiteSpace(hint) ? text : text + " " + hint;
        }

        /// <summary>
        /// The first branch uses the same test as the title builder, so DCOM events always get one
        /// of its two hints. ID 10028 gets the remote-host hint and every other ID gets the
        /// CLSID/APPID hint. Only RPC wording with no COM, WMI or WinRM match reaches the last
        /// branch.
        /// </summary>
        private static string BuildKnownManagementComHint(string provider, int eventId, string message)
        {
            string text = provider + " " + message;
            if (provider.Contains("DistributedCOM", StringComparison.OrdinalIgnoreCase) ||
                ContainsAny(text, "distributedcom", "dcom"))
            {
                if (eventId == 10028)
                {
                    return "Check remote WMI/COM, firewall, RPC, DNS, VPN, domain, and offline-host evidence before repairing local WMI.";
                }
                return "Use the CLSID/APPID owner to identify the app, service, package, or driver component before editing DCOM permissions.";
            }
            if (provider.Contains("WMI-Activity", StringComparison.OrdinalIgnoreCase) ||
                ContainsAny(text, "wmi operation", "wmi provider"))
            {
                return "Use the WMI client process, namespace, class, and provider details to find the owner. Repair WMI globally only when unrelated providers fail too.";
            }
            if (provider.Contains("WinRM", StringComparison.OrdinalIgnoreCase) ||
                ContainsAny(text, "winrm", "ws-management"))
            {
                return "Remote management can fail because of firewall, WinRM listener, credentials, domain/VPN, certificate, or policy state.";
            }
            if (ContainsAny(text, "rpc server unavailable", "rpc call failed", "rpc_e_"))
            {
                return "Check service state, firewall, COM, WMI, remote-host, and security policy evidence before focusing on one app.";
            }
            return string.Empty;
        }

        /// <summary>
        /// An MsiInstaller provider always qualifies. Any other provider is considered only in the
        /// Application log, where the text must match one phrase from each of two groups. For
        /// example, "Product: Example App -- Installation failed." matches "product: " and
        /// "installation failed" in the first group and "product" in the second.
        /// </summary>
        private static bool IsInstallerEvent(string provider, string logName, int eventId, string text)
        {
            if (provider.Contains("MsiInstaller", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            if (!logName.Equals("Application", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            // The second group keeps general wording such as "installation completed" from
            // counting unless the text also mentions a product, msi, installer or uninstall term.
            return ContainsAny(text,
                    "windows installer", "msiexec", "msi installer",
                    "installation failed", "installation completed", "installatie mislukt",
                    "product is ge", "product: ")
                && ContainsAny(text, "product", "msi", "installer", "installatie", "uninstall", "verwijder");
        }

        /// <summary>
        /// Failure is decided before success, so a message with both failure and success wording is
        /// titled failed. For example, ID 11725 is both an uninstall ID and a failure ID, giving
        /// "Uninstall failed". ID 1033 with no failure wording gives "Install completed".
        /// AppendSubject receives the extracted product name, which is empty when no label is
        /// found.
        /// </summary>
        private static string BuildInstallerEventTitle(string provider, int eventId, string message)
        {
            string productName = ExtractInstallerProductName(message);
            bool uninstall = IsInstallerUninstallEvent(eventId, message);
            bool failure = IsLikelyInstallerFailureText(message) || eventId == 11708 || eventId == 11725;
            string action = uninstall
                ? (failure ? "Uninstall failed" : "Uninstall completed")
                : (failure ? "Install failed" : (IsLikelyInstallerSuccessText(message) || eventId == 1033 || eventId == 11707 ? "Install completed" : "Installer event"));
            return AppendSubject(action, productName);
        }

        private static string BuildInstallerEventDetail(string provider, int eventId, string message)
        {
            string hint = BuildKnownInstallerHint(eventId, message);
            string text = Trim(message, 360);
            return string.IsNullOrWhiteSpace(hint) ? text : text + " " + hint;
        }

        /// <summary>
        /// Only the message is used, not the provider. The first match wins, so "return value 3"
        /// takes precedence over any 1603, 1618 or 1722 text that appears in the same message.
        /// </summary>
        private static string BuildKnownInstallerHint(int eventId, string message)
        {
            string text = message;
            if (ContainsAny(text, "return value 3"))
            {
                return "Return value 3 is an MSI failure marker. The useful clue is the first specific error just above it in the installer log.";
            }
            if (ContainsAny(text, "1603", "fatal error during installation"))
            {
                return "MSI 1603 is a wrapper error. Compare permissions, locked files, missing prerequisites, pending reboot, custom actions, and security blocks before reinstalling broadly.";
            }
            if (ContainsAny(text, "1618", "another installation is already in progress"))
            {
                return "Another installer was already running. Check Windows Update, Store updates, pending reboot, and installer service activity around the same time.";
            }
            if (ContainsAny(text, "1722", "custom action"))
            {
                return "A custom installer action failed. Compare the named action, command line, dependency, account permissions, and security events before blaming the app itself.";
            }
            if (IsLikelyInstallerFailureText(text) || eventId == 11708 || eventId == 11725)
            {
                return "Installer failures can explain missing runtimes, app crashes, service failures, package registration problems, and rollback behavior after the install time.";
            }
            return "Install or uninstall records help anchor when apps, runtimes, drivers, services, or packages changed.";
        }

        /// <summary>
        /// Uninstall is recognised by ID 1034, the 11724–11725 range, or removal wording in English
        /// or Dutch. A message that merely says something was "removed" therefore counts as an
        /// uninstall.
        /// </summary>
        private static bool IsInstallerUninstallEvent(int eventId, string message)
        {
            return eventId == 1034 || (eventId >= 11724 && eventId <= 11725) ||
                ContainsAny(message, "uninstall", "uninstalled", "removed", "removal", "verwijder", "gedeïnstalleerd", "gedeinstalleerd");
        }

        private static bool IsLikelyInstallerFailureText(string message)
        {
            // This must run first because the English success phrase itself contains "error".
            // Without the early return, a status 0 message would be classed as a failure.
            if (ContainsAny(message, "success or error status: 0", "status van geslaagde/mislukte installatie: 0"))
            {
                return false;
            }
            // The ": 1" and ": 2" entries are prefixes, so any status beginning with those digits
            // matches, including 1603 and 1618. The hex prefixes catch HRESULT-style codes
            // starting 0x800 or 0x802.
            return ContainsAny(message,
                "failed", "failure", "error", "fatal", "rollback", "return value 3", "mislukt", "fout",
                "status van geslaagde/mislukte installatie: 1603",
                "status van geslaagde/mislukte installatie: 1",
                "status van geslaagde/mislukte installatie: 2",
                "0x800", "0x802");
        }

        /// <summary>
        /// The Dutch status 0 phrase is listed here too, so a localized success status can produce
        /// the "Install completed" title.
        /// </summary>
        private static bool IsLikelyInstallerSuccessText(string message)
        {
            return ContainsAny(message,
                "completed successfully", "installation completed", "product is installed", "product is geïnstalleerd",
                "product is geinstalleerd", "status van geslaagde/mislukte installatie: 0");
        }

        /// <summary>
        /// Labels are tried in this order, each at its first occurrence. If a label yields an empty
        /// value, the next label is tried, and the result is empty when none gives a value.
        /// </summary>
        private static string ExtractInstallerProductName(string message)
        {
            if (string.IsNullOrWhiteSpace(message))
            {
                return string.Empty;
            }
            string[] labels = { "Productnaam:", "Product name:", "Product:" };
            foreach (string label in labels)
            {
                int index = message.IndexOf(label, StringComparison.OrdinalIgnoreCase);
                if (index >= 0)
                {
                    index += label.Length;
                    string tail = message.Substring(index);
                    // A negative end index means no end marker was found in the tail, so
                    // everything after the label is kept. For example, " Example App." then
                    // becomes "Example App" after trimming.
                    int end = FindFirstInstallerProductEnd(tail);
                    string value = end < 0 ? tail : tail.Substring(0, end);
                    // The length cap is applied before the character trim. Spaces, periods,
                    // commas, semicolons, colons and quotes left at either end, including those
                    // exposed by the cut, are stripped.
                    value = Trim(value, 140).Trim(new[] { ' ', '.', ',', ';', ':', '"', '\'' });
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        return value;
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Device-related providers and logs qualify outright. DriverFrameworks and UserPnp are
        /// checked against the provider only, not the log name.
        /// </summary>
        private static bool IsDeviceDriverEvent(string provider, string logName, int eventId, string text)
        {
            if (provider.Contains("Kernel-PnP", StringComparison.OrdinalIgnoreCase) ||
                logName.Contains("Kernel-PnP", StringComparison.OrdinalIgnoreCase) ||
                provider.Contains("DeviceSetupManager", StringComparison.OrdinalIgnoreCase) ||
                logName.Contains("DeviceSetupManager", StringComparison.OrdinalIgnoreCase) ||
                provider.Contains("DeviceUpdateAgent", StringComparison.OrdinalIgnoreCase) ||
                logName.Contains("DeviceUpdateAgent", StringComparison.OrdinalIgnoreCase) ||
                provider.Contains("DriverFrameworks", StringComparison.OrdinalIgnoreCase) ||
                provider.Contains("UserPnp", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            // These IDs count only when the text also mentions a device or driver, in English or
            // Dutch.
            if (eventId == 400 || eventId == 410 || eventId == 411 || eventId == 420 || eventId == 430 ||
                eventId == 900 || eventId == 908 || eventId == 1010 || eventId == 1011)
            {
                return ContainsAny(text, "device", "driver", "apparaat", "stuurprogramma");
            }
            // For every other ID the phrase list decides. The bare Dutch words for device and
            // driver are enough on their own here.
            return ContainsAny(text, "device install", "device configured", "device started", "device deleted",
                "driver package", "driver name:", "problem status:", "surprise removed", "device event queue",
                "driver entry", "apparaat", "stuurprogramma");
        }
    }
}
