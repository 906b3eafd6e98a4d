/*
 * Turns raw event-log text into readable titles, details and advice for network, scheduled-task,
 * storage, service and application events, and links timeline items into trigger-and-effect
 * incident chains. The hint and title builders run ordered keyword rules on the provider name and
 * message text, some in Dutch as well as English, and return the first rule that matches. For
 * chains, IsIncidentTriggerCandidate picks possible triggers, IncidentTriggerWindowFor gives a
 * time span for each trigger category, IsIncidentEffectForTrigger accepts effects by category
 * pairing, and IsUsefulIncidentChain keeps only chains that end in crashes or service failures.
 * The key, title and diagnosis builders then describe a kept chain. Every method is static and
 * reads only its arguments, so they share no state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace LanmeRix.Correlation;

public partial class ProblemCorrelationTimeline
{
	/// <summary>
	/// Passes the message through Trim with a limit of 360, then appends the network hint after a
	/// space when one matches. The hint is added after that limit, so the full detail can run past
	/// 360 characters.
	/// </summary>
	private static string BuildNetworkEventDetail(string provider, int eventId, string message)
	{
		string hint = BuildKnownNetworkHint(provider, eventId, message);
		string detail = Trim(message, 360);
		if (!string.IsNullOrWhiteSpace(hint))
		{
			return detail + " " + hint;
		}
		return detail;
	}

	private static string BuildKnownNetworkHint(string provider, int eventId, string message)
	{
		// Provider and message are joined so that a keyword rule fires whether it appears in
		// either one. Rules run in order and the first match wins, so a WinHttp event whose
		// message mentions "dns server" gets the DNS hint, not the WinHTTP one.
		string combined = provider + " " + message;
		if (ContainsAny(combined, "name resolution", "configured dns servers", "dns server"))
		{
			return "This points to DNS, VPN, proxy, captive portal, router, or provider name-resolution trouble; compare with Network diagnostics before changing app settings.";
		}
		if (provider.Contains("WinHttp", StringComparison.OrdinalIgnoreCase))
		{
			return "WinHTTP is the service-context network path used by Windows Update, services, installers, management tools, and some background agents. If this differs from the browser path, updates or services can fail while normal browsing works.";
		}
		// This has to run before the plain WinINet test below, because "WinINet-Config" also
		// contains "WinINet" and would otherwise get the general web-stack hint.
		if (provider.Contains("WinINet-Config", StringComparison.OrdinalIgnoreCase) || ContainsAny(combined, "proxyconfigchanged", "proxy config", "proxy configuration"))
		{
			return "A proxy configuration change can explain new update, Store, sign-in, launcher, remote diagnostics, or certificate failures. Compare whether the failing component uses user proxy settings or WinHTTP service proxy settings.";
		}
		if (provider.Contains("WinINet", StringComparison.OrdinalIgnoreCase))
		{
			return "WinINet is the signed-in user's web stack. Compare it with WinHTTP if browsers work but Windows Update, services, or background downloads fail.";
		}
		if (provider.Contains("Firewall With Advanced Security", StringComparison.OrdinalIgnoreCase) || provider.Contains("Windows Firewall", StringComparison.OrdinalIgnoreCase) || provider.Contains("WFP", StringComparison.OrdinalIgnoreCase) || ContainsAny(combined, "firewall", "filtering platform"))
		{
			return "Firewall or filtering-platform changes can explain blocked apps, games, remote diagnostics, updates, Store downloads, and service communication. Compare the rule/profile change with the first failed endpoint.";
		}
		// Dutch phrases sit beside the English ones so that localized event text maps to the same
		// hint.
		if (ContainsAny(combined, "dhcp", "lease", "netwerkadres", "default gateway", "gateway resolution", "gatewayomzetting"))
		{
			return "This points to DHCP, gateway, router, adapter, or VPN address assignment trouble.";
		}
		if (ContainsAny(combined, "network link is disconnected", "media disconnected", "netwerkkaart", "wireless network", "draadloos netwerk", "wlan", "wi-fi", "wifi", "toegangspunt", "geen verbinding", "limited connectivity"))
		{
			return "This points to a link drop, adapter reset, cable/Wi-Fi issue, driver event, or power-management change.";
		}
		if (ContainsAny(combined, "ip address conflict", "duplicate ip address"))
		{
			return "Two devices may be using the same address; check DHCP reservations, static IP settings, and router leases.";
		}
		if (provider.Contains("Schannel", StringComparison.OrdinalIgnoreCase) || ContainsAny(combined, "tls handshake", "ssl", "certificate"))
		{
			return "This can be certificate, TLS, proxy, inspection, time/date, or remote endpoint trouble rather than a local app crash.";
		}
		// As the last and broadest rule, this only sees text that matched none of the more
		// specific rules above it.
		if (ContainsAny(combined, "tcp/ip", "winsock", "port"))
		{
			return "This points to the Windows network stack, port exhaustion, local firewall/proxy, or route state.";
		}
		return string.Empty;
	}

	/// <summary>
	/// Only events whose provider or log name contains "TaskScheduler" can qualify. The listed
	/// event IDs are accepted outright. Any other ID needs failure wording or an error-code prefix
	/// in the text. For example, a TaskScheduler event 102 whose text holds "return code" is
	/// accepted, and the same event without any of those phrases is rejected.
	/// </summary>
	private static bool IsScheduledTaskEvent(string provider, string logName, int eventId, string text)
	{
		if (!provider.Contains("TaskScheduler", StringComparison.OrdinalIgnoreCase) && !logName.Contains("TaskScheduler", StringComparison.OrdinalIgnoreCase))
		{
			return false;
		}
		if (eventId is not (101 or 103 or 104 or 111 or 203 or 204 or 311 or 312 or 322 or 329))
		{
			return ContainsAny(text, "task failed", "failed to start", "action failed", "launch failure", "return code", "result code", "0x800", "0xc000");
		}
		return true;
	}

	/// <summary>
	/// IDs 322 and 329 pass IsScheduledTaskEvent but have no arm of their own, so they get the
	/// generic "Scheduled task warning" title. The ": name" suffix is added only when a usable task
	/// name was extracted.
	/// </summary>
	private static string BuildScheduledTaskEventTitle(int eventId, string message)
	{
		string taskName = ExtractScheduledTaskName(message);
		string suffix = (string.IsNullOrWhiteSpace(taskName) ? string.Empty : (": " + taskName));
		return eventId switch
		{
			101 => "Scheduled task failed to start" + suffix, 
			103 => "Scheduled task action did not start" + suffix, 
			104 => "Scheduled task failed to log on" + suffix, 
			111 => "Scheduled task was terminated" + suffix, 
			203 => "Scheduled task action failed" + suffix, 
			204 => "Scheduled task completed with an error" + suffix, 
			311 or 312 => "Scheduled task configuration problem" + suffix, 
			_ => "Scheduled task warning" + suffix, 
		};
	}

	/// <summary>
	/// The result code, when one is found, goes between the ID-specific sentence and the
	/// troubleshooting advice, which is always added. Example: ID 203 with result X gives "The task
	/// started, but its action failed. Result: X. Check the task action path...".
	/// </summary>
	private static string BuildScheduledTaskEventDetail(int eventId, string message)
	{
		string result = ExtractScheduledTaskResult(message);
		string detail = eventId switch
		{
			101 => "Task Scheduler could not start this task.", 
			103 => "Task Scheduler could not start one of this task's actions.", 
			104 => "Task Scheduler could not log on with the configured account.", 
			111 => "Task Scheduler terminated this task before it completed.", 
			203 => "The task started, but its action failed.", 
			204 => "The task finished, but reported an error result.", 
			311 or 312 => "Task Scheduler reported a task registration or configuration problem.", 
			_ => "Task Scheduler reported a task warning or failure.", 
		};
		if (!string.IsNullOrWhiteSpace(result))
		{
			detail = detail + " Result: " + result + ".";
		}
		return detail + " Check the task action path, arguments, run account, password or permissions, missing files, and recent installs or updates.";
	}

	/// <summary>
	/// Tries three patterns in turn: a labelled field with English or Dutch labels, then quoted
	/// text followed by a closing quote and " task", then text after task and an opening quote. The
	/// first non-blank match is cleaned and returned at once, so a match that cleans down to empty
	/// yields no name even if a later pattern would have found one.
	/// </summary>
	private static string ExtractScheduledTaskName(string message)
	{
		string name = FirstToken(ExtractMessageField(message, "Task Name:", "TaskName:", "Task:", "Taaknaam:"));
		if (!string.IsNullOrWhiteSpace(name))
		{
			return CleanScheduledTaskName(name);
		}
		name = ExtractBetween(message, "\"", "\" task");
		if (!string.IsNullOrWhiteSpace(name))
		{
			return CleanScheduledTaskName(name);
		}
		name = ExtractBetween(message, "task \"", "\"");
		if (!string.IsNullOrWhiteSpace(name))
		{
			return CleanScheduledTaskName(name);
		}
		return string.Empty;
	}

	private static string ExtractScheduledTaskResult(string message)
	{
		// Only the first token of the labelled value is kept. It is then limited to 120 characters
		// and stripped of surrounding spaces, punctuation and quotes, so "0x1." becomes "0x1".
		string result = FirstToken(ExtractMessageField(message, "Result Code:", "Result:", "Return Code:", "Error Value:", "Error:", "Foutwaarde:"));
		if (!string.IsNullOrWhiteSpace(result))
		{
			return Trim(result, 120).Trim(' ', '.', ',', ';', ':', '"', '\'');
		}
		return string.Empty;
	}

	private static string CleanScheduledTaskName(string value)
	{
		// The value is limited to 160 characters and stripped of surrounding punctuation and
		// quotes. The literal "Unknown task" is then turned into empty, so the title drops its
		// suffix instead of showing a placeholder name.
		string name = Trim(value, 160).Trim(' ', '.', ',', ';', ':', '"', '\'');
		if (!name.Equals("Unknown task", StringComparison.OrdinalIgnoreCase))
		{
			return name;
		}
		return string.Empty;
	}

	/// <summary>
	/// Precedence: "bad block" in provider or message wins whatever the provider, then volsnap,
	/// then ntfs, then disk event 158, then any other disk event. Example: provider "disk" with
	/// event 7 gives "Storage warning: disk event 7". Invariant culture keeps the ID digits the
	/// same on every locale.
	/// </summary>
	private static string BuildStorageEventTitle(string provider, int eventId, string message)
	{
		if (ContainsAny(provider + " " + message, "bad block"))
		{
			return "Storage warning: bad block reported";
		}
		if (provider.Contains("volsnap", StringComparison.OrdinalIgnoreCase))
		{
			return "Storage warning: shadow copy problem";
		}
		if (provider.Contains("ntfs", StringComparison.OrdinalIgnoreCase))
		{
			return "Storage warning: file-system problem";
		}
		if (provider.Equals("disk", StringComparison.OrdinalIgnoreCase) && eventId == 158)
		{
			return "Storage warning: disk identity changed";
		}
		if (provider.Equals("disk", StringComparison.OrdinalIgnoreCase))
		{
			return "Storage warning: disk event " + eventId.ToString(CultureInfo.InvariantCulture);
		}
		return "Storage warning: " + provider + " event " + eventId.ToString(CultureInfo.InvariantCulture);
	}

	private static string BuildStorageEventDetail(string provider, int eventId, string message)
	{
		// Uses the same shape as the network detail: the message is passed through Trim with a
		// limit of 360 and the hint is appended after it.
		string hint = BuildKnownStorageHint(provider, eventId, message);
		string detail = Trim(message, 360);
		if (!string.IsNullOrWhiteSpace(hint))
		{
			return detail + " " + hint;
		}
		return detail;
	}

	/// <summary>
	/// The rule order differs from the title builder, but disk 158 needs the provider to equal
	/// "disk", so it cannot clash with volsnap or ntfs. The final rule also catches controller and
	/// I/O wording from any provider, so provider "storahci" with "reset to device" gets the
	/// generic title from the title builder but the I/O hint here.
	/// </summary>
	private static string BuildKnownStorageHint(string provider, int eventId, string message)
	{
		string combined = provider + " " + message;
		if (ContainsAny(combined, "bad block"))
		{
			return "This can point to unreadable sectors; check drive health before running repair actions.";
		}
		if (provider.Equals("disk", StringComparison.OrdinalIgnoreCase) && eventId == 158)
		{
			return "Windows reported a disk identity or configuration change; check Disk Management for cloned, external, or recently changed disks.";
		}
		if (provider.Contains("volsnap", StringComparison.OrdinalIgnoreCase))
		{
			return "Volume Shadow Copy reported a snapshot problem; check free space and backup or snapshot software.";
		}
		if (provider.Contains("ntfs", StringComparison.OrdinalIgnoreCase))
		{
			return "NTFS reported a file-system problem; check drive health before running file-system repair.";
		}
		if (provider.Equals("disk", StringComparison.OrdinalIgnoreCase) || ContainsAny(combined, "controller error", "reset to device", "io operation", "i/o operation"))
		{
			return "The disk or storage controller reported an I/O problem; check drive health, controller, firmware, and cabling.";
		}
		return string.Empty;
	}

	private static string BuildServiceFailureEventDetail(string message)
	{
		// Labels are listed in English and Dutch. When none is found, the raw message passed
		// through Trim with a limit of 360 is used instead of the "could not start" sentence.
		string value = ExtractMessageField(message, "The following error:", "due to the following error:", "vanwege de volgende fout:", "De volgende fout:");
		// The service-account and dependency advice is appended on both branches, so the detail
		// always ends with it.
		return (string.IsNullOrWhiteSpace(value) ? Trim(message, 360) : ("Windows could not start this service. Error: " + Trim(value, 180) + ".")) + " Check the service account, dependencies, executable path, and recent update or driver changes.";
	}

	private static string BuildApplicationCrashEventDetail(string message)
	{
		// Runtime-noise messages get their own explanation, which takes priority over the module
		// and code fields.
		string runtimeDetail = BuildApplicationRuntimeErrorDetail(message);
		if (!string.IsNullOrWhiteSpace(runtimeDetail))
		{
			return runtimeDetail;
		}
		string faultingModule = FirstToken(ExtractMessageField(message, "Faulting module name:", "Naam van foutmodule:"));
		string exceptionCode = FirstToken(ExtractMessageField(message, "Exception code:", "Uitzonderingscode:"));
		// Only the fields that were found are joined. Example: module a.dll and code X give
		// "Faulting file: a.dll. Code: X." When neither field is found, the message passed through
		// Trim with a limit of 420 is returned.
		List<string> parts = new List<string>();
		if (!string.IsNullOrWhiteSpace(faultingModule))
		{
			parts.Add("Faulting file: " + faultingModule);
		}
		if (!string.IsNullOrWhiteSpace(exceptionCode))
		{
			parts.Add("Code: " + exceptionCode);
		}
		if (parts.Count != 0)
		{
			return string.Join(". ", parts) + ".";
		}
		return Trim(message, 420);
	}

	private static string BuildApplicationRuntimeErrorTitle(string provider, string message)
	{
		// Unlike the detail builder, this noise test also sees the provider name. The phrase rules
		// that follow are in the same order as in the detail builder, so a message gets the
		// matching title and detail.
		if (!IsApplicationRuntimeNoiseText(provider + " " + message))
		{
			return string.Empty;
		}
		// "socketadres" catches Dutch wording for the same bind failure.
		if (ContainsAny(message, "Failed to bind to address", "address already in use", "socketadres"))
		{
			return "Application error: local port already in use";
		}
		if (ContainsAny(message, "BadHttpRequestException", "request body timed out", "MinRequestBodyDataRate"))
		{
			return "Application error: request timed out";
		}
		if (ContainsAny(message, "Response status code does not indicate success"))
		{
			return "Application error: service request failed";
		}
		// Fallback for noise text that matches none of the specific phrases above.
		return "Application error: local service failed";
	}

	private static string BuildApplicationRuntimeErrorDetail(string message)
	{
		// An empty result tells BuildApplicationCrashEventDetail to fall back to the module and
		// exception-code fields.
		if (!IsApplicationRuntimeNoiseText(message))
		{
			return string.Empty;
		}
		if (ContainsAny(message, "Failed to bind to address", "address already in use", "socketadres"))
		{
			return "A local server app could not start because its port was already in use. Check for another running instance or a port conflict before focusing on disk health.";
		}
		if (ContainsAny(message, "BadHttpRequestException", "request body timed out", "MinRequestBodyDataRate"))
		{
			return "A local server app timed out while reading a request. This is application or network behavior, not a hardware crash by itself.";
		}
		if (ContainsAny(message, "Response status code does not indicate success"))
		{
			return "A local app request failed with an unsuccessful response. Check the app or service endpoint before treating it as a system crash.";
		}
		return "A local application service reported a runtime error. Keep it as app evidence unless other hardware or Windows signals line up.";
	}

	private static bool IsIncidentTriggerCandidate(CorrelationTimelineItem item)
	{
		// Current-state observations are excluded before anything else, so even an update failure
		// reported as current state is never a trigger.
		if (IsCurrentStateObservation(item))
		{
			return false;
		}
		// Update failures qualify whatever their category. That matters because "Windows Update"
		// is not in the category list below.
		if (IsUpdateFailureItem(item))
		{
			return true;
		}
		// Crash, service-failure and other outcome categories fall to the default arm, so they can
		// only ever be effects, never triggers.
		return item.Category switch
		{
			"Storage" => true, 
			"Network" => true, 
			"Hardware error" => true, 
			"Device Manager" => true, 
			"Display / GPU" => true, 
			"Memory pressure" => true, 
			"Device / driver" => true, 
			"Thermal / throttling" => true, 
			"Update transport" => true, 
			"Power transition" => true, 
			"System integrity" => true, 
			"Startup / shutdown" => true, 
			"Install / uninstall" => true, 
			"Trust / certificate" => true, 
			"Account / profile" => true, 
			"App platform" => true, 
			_ => false, 
		};
	}

	/// <summary>
	/// Returns the time span used for this trigger's category: six hours for the first group,
	/// twelve for power, thermal, network and update transport, three for startup and shutdown, two
	/// for storage. Everything else gets ninety minutes, which covers candidates such as Memory
	/// pressure, Hardware error and Display / GPU. Matching here is exact and case-sensitive.
	/// </summary>
	private static TimeSpan IncidentTriggerWindowFor(CorrelationTimelineItem trigger)
	{
		if (trigger.Category is "Windows Update" or "Device Manager" or "Install / uninstall" or "Trust / certificate" or "Device / driver" or "System integrity" or "Account / profile" or "App platform")
		{
			return TimeSpan.FromHours(6.0);
		}
		if (trigger.Category == "Power transition")
		{
			return TimeSpan.FromHours(12.0);
		}
		if (trigger.Category == "Thermal / throttling")
		{
			return TimeSpan.FromHours(12.0);
		}
		if (trigger.Category == "Network")
		{
			return TimeSpan.FromHours(12.0);
		}
		if (trigger.Category == "Update transport")
		{
			return TimeSpan.FromHours(12.0);
		}
		if (trigger.Category == "Startup / shutdown")
		{
			return TimeSpan.FromHours(3.0);
		}
		if (trigger.Category == "Storage")
		{
			return TimeSpan.FromHours(2.0);
		}
		return TimeSpan.FromMinutes(90.0);
	}

	private static bool IsIncidentEffectForTrigger(CorrelationTimelineItem trigger, CorrelationTimelineItem effect)
	{
		// An item is never an effect of a trigger with the same category and the same source, both
		// compared without case. The same category from a different source can still pass if that
		// trigger's list allows it.
		if (trigger.Category.Equals(effect.Category, StringComparison.OrdinalIgnoreCase) && trigger.Source.Equals(effect.Source, StringComparison.OrdinalIgnoreCase))
		{
			return false;
		}
		// Application runtime noise is rejected for every trigger category, whatever the lists
		// below allow.
		if (IsApplicationRuntimeNoise(effect))
		{
			return false;
		}
		// Trigger categories are checked in this order and the first branch that matches returns.
		// A Storage trigger that is also an update failure therefore uses the Storage list, not
		// the Windows Update list at the end.
		if (trigger.Category == "Storage")
		{
			string category = effect.Category;
			if (category == "Application crash" || category == "Crash dump" || category == "Crash / unexpected shutdown" || category == "Service failure" || category == "Memory pressure")
			{
				return true;
			}
			return false;
		}
		if (trigger.Category == "Power transition")
		{
			switch (effect.Category)
			{
			case "Crash dump":
			case "Crash / unexpected shutdown":
			case "Application crash":
			case "Service failure":
			case "Device / driver":
			case "Device Manager":
			case "Hardware error":
			case "Display / GPU":
			case "Network":
			case "Management / COM":
				return true;
			default:
				return false;
			}
		}
		if (trigger.Category == "Thermal / throttling")
		{
			switch (effect.Category)
			{
			case "Application crash":
			case "Crash dump":
			case "Crash / unexpected shutdown":
			case "Service failure":
			case "Device / driver":
			case "Memory pressure":
			case "Display / GPU":
			case "Hardware error":
			case "Device Manager":
			case "Power transition":
				return true;
			default:
				return false;
			}
		}
		if (trigger.Category == "Network")
		{
			switch (effect.Category)
			{
			case "Application crash":
			case "Account / profile":
			case "Security / policy":
			case "Service failure":
			case "Management / COM":
			case "Update transport":
			case "Trust / certificate":
			case "App platform":
			case "Scheduled task":
			case "Crash dump":
			case "Crash / unexpected shutdown":
				return true;
			default:
				// For this and several later trigger categories the default defers to
				// IsUpdateFailureItem, so an update failure in any category still counts as an
				// effect. The Storage, Power transition, Thermal / throttling, Memory pressure,
				// Hardware error, Display / GPU and Device branches use fixed lists with no such
				// fallback.
				return IsUpdateFailureItem(effect);
			}
		}
		if (trigger.Category == "Update transport")
		{
			switch (effect.Category)
			{
			case "App platform":
			case "Install / uninstall":
			case "Trust / certificate":
			case "Service failure":
			case "System integrity":
			case "Management / COM":
			case "Account / profile":
			case "Security / policy":
			case "Application crash":
			case "Scheduled task":
				return true;
			default:
				return IsUpdateFailureItem(effect);
			}
		}
		if (trigger.Category == "Startup / shutdown")
		{
			switch (effect.Category)
			{
			case "Application crash":
			case "Account / profile":
			case "Security / policy":
			case "Crash dump":
			case "Crash / unexpected shutdown":
			case "Service failure":
			case "Device / driver":
			case "Scheduled task":
			case "Device Manager":
			case "Management / COM":
			case "Trust / certificate":
			case "App platform":
			case "Network":
				return true;
			default:
				return IsUpdateFailureItem(effect);
			}
		}
		if (trigger.Category == "Memory pressure")
		{
			string category = effect.Category;
			if (category == "Application crash" || category == "Crash dump" || category == "Crash / unexpected shutdown" || category == "Service failure" || category == "Storage")
			{
				return true;
			}
			return false;
		}
		if (trigger.Category == "Hardware error")
		{
			string category = effect.Category;
			if (category == "Application crash" || category == "Crash dump" || category == "Crash / unexpected shutdown" || category == "Display / GPU" || category == "Device Manager")
			{
				return true;
			}
			return false;
		}
		if (trigger.Category == "Display / GPU")
		{
			string category = effect.Category;
			if (category == "Application crash" || category == "Crash dump" || category == "Crash / unexpected shutdown" || category == "Hardware error")
			{
				return true;
			}
			return false;
		}
		// Both device categories share one list, matching how BuildIncidentTriggerFamily groups
		// them.
		if (trigger.Category == "Device / driver" || trigger.Category == "Device Manager")
		{
			string category = effect.Category;
			if (category == "Application crash" || category == "Crash dump" || category == "Crash / unexpected shutdown" || category == "Service failure" || category == "Display / GPU" || category == "Hardware error")
			{
				return true;
			}
			return false;
		}
		if (trigger.Category == "System integrity")
		{
			switch (effect.Category)
			{
			case "Application crash":
			case "Security / policy":
			case "Crash dump":
			case "Crash / unexpected shutdown":
			case "Service failure":
			case "Scheduled task":
			case "Management / COM":
			case "App platform":
			case "Install / uninstall":
				return true;
			default:
				return IsUpdateFailureItem(effect);
			}
		}
		if (trigger.Category == "Trust / certificate")
		{
			switch (effect.Category)
			{
			case "Network":
			case "Application crash":
			case "Security / policy":
			case "Service failure":
			case "Scheduled task":
			case "Management / COM":
			case "System integrity":
			case "App platform":
			case "Install / uninstall":
				return true;
			default:
				return IsUpdateFailureItem(effect);
			}
		}
		if (trigger.Category == "Account / profile")
		{
			switch (effect.Category)
			{
			case "Application crash":
			case "Security / policy":
			case "Service failure":
			case "Scheduled task":
			case "Management / COM":
			case "System integrity":
			case "Trust / certificate":
			case "Install / uninstall":
			case "Network":
			case "App platform":
				return true;
			default:
				return IsUpdateFailureItem(effect);
			}
		}
		if (trigger.Category == "App platform")
		{
			switch (effect.Category)
			{
			case "Application crash":
			case "Account / profile":
			case "Security / policy":
			case "Crash dump":
			case "Crash / unexpected shutdown":
			case "Service failure":
			case "Scheduled task":
			case "System integrity":
			case "Management / COM":
			case "Trust / certificate":
			case "Install / uninstall":
				return true;
			default:
				return IsUpdateFailureItem(effect);
			}
		}
		if (trigger.Category == "Install / uninstall")
		{
			switch (effect.Category)
			{
			case "Application crash":
			case "Account / profile":
			case "Security / policy":
			case "Crash dump":
			case "Crash / unexpected shutdown":
			case "Service failure":
			case "Device / driver":
			case "System integrity":
			case "Management / COM":
			case "App platform":
			case "Trust / certificate":
			case "Device Manager":
				return true;
			default:
				return IsUpdateFailureItem(effect);
			}
		}
		// Reached only when no category branch above matched, so an update failure is judged here
		// only if its category has no branch of its own. This list does not defer to
		// IsUpdateFailureItem, so one update failure never counts as the effect of another.
		if (trigger.Category == "Windows Update" || IsUpdateFailureItem(trigger))
		{
			switch (effect.Category)
			{
			case "Application crash":
			case "Account / profile":
			case "Crash dump":
			case "Crash / unexpected shutdown":
			case "Service failure":
			case "Device / driver":
			case "System integrity":
			case "Trust / certificate":
			case "App platform":
			case "Device Manager":
				return true;
			default:
				return false;
			}
		}
		return false;
	}

	private static bool IsUsefulIncidentChain(IReadOnlyList<CorrelationTimelineItem> chain)
	{
		// A chain needs at least three items, at least two distinct categories and at least two
		// distinct sources, all compared without case. It must also contain a crash or service
		// failure. Example: Storage from A, Application crash from B, and Application crash from B
		// again gives 3 items, 2 categories and 2 sources with a crash present, so the chain is
		// kept.
		if (chain.Count < 3)
		{
			return false;
		}
		int categoryCount = chain.Select((CorrelationTimelineItem item) => item.Category).Distinct(StringComparer.OrdinalIgnoreCase).Count();
		int sourceCount = chain.Select((CorrelationTimelineItem item) => item.Source).Distinct(StringComparer.OrdinalIgnoreCase).Count();
		if (categoryCount >= 2 && sourceCount >= 2)
		{
			return chain.Any(delegate(CorrelationTimelineItem item)
			{
				string category = item.Category;
				// This outcome check compares exact strings with case, unlike the distinct counts
				// above.
				return category == "Application crash" || category == "Crash dump" || category == "Crash / unexpected shutdown" || category == "Service failure";
			});
		}
		return false;
	}

	private static string BuildIncidentTriggerKey(CorrelationTimelineItem trigger, IReadOnlyList<CorrelationTimelineItem> chain)
	{
		// The trigger time is floored to the half hour, and seconds and smaller units are dropped.
		// For example, 14:47 becomes 14:30 and formats as yyyyMMdd followed by 1430.
		DateTime bucket = new DateTime(trigger.Time.Year, trigger.Time.Month, trigger.Time.Day, trigger.Time.Hour, (trigger.Time.Minute < 30) ? 0 : 30, 0);
		// Key layout: time bucket | trigger family | distinct chain categories sorted without case
		// and joined with "+". Two triggers in the same half hour with the same family and the
		// same category set produce the same key.
		return bucket.ToString("yyyyMMddHHmm", CultureInfo.InvariantCulture) + "|" + BuildIncidentTriggerFamily(trigger) + "|" + string.Join("+", chain.Select((CorrelationTimelineItem item) => item.Category).Distinct(StringComparer.OrdinalIgnoreCase).OrderBy<string, string>((string value) => value, StringComparer.OrdinalIgnoreCase));
	}

	/// <summary>
	/// Update failures always map to "Windows Update" whatever their category, and the two device
	/// categories merge into "Device or driver". The "Update transport" arm gives the same result
	/// as the default arm.
	/// </summary>
	private static string BuildIncidentTriggerFamily(CorrelationTimelineItem trigger)
	{
		if (IsUpdateFailureItem(trigger))
		{
			return "Windows Update";
		}
		return trigger.Category switch
		{
			"Update transport" => "Update transport", 
			"Device Manager" => "Device or driver", 
			"Device / driver" => "Device or driver", 
			_ => trigger.Category, 
		};
	}

	private static string BuildIncidentTriggerTitle(CorrelationTimelineItem trigger, IReadOnlyList<CorrelationTimelineItem> chain)
	{
		bool hasCrash = chain.Any(delegate(CorrelationTimelineItem item)
		{
			string category = item.Category;
			return category == "Application crash" || category == "Crash dump" || category == "Crash / unexpected shutdown";
		});
		bool hasServiceFailure = chain.Any((CorrelationTimelineItem item) => item.Category == "Service failure");
		// Example: a chain holding an Application crash and no Service failure gives "before
		// crashes", so a Storage trigger is titled "Storage warning appeared before crashes".
		string outcome = ((hasCrash && hasServiceFailure) ? "before crashes and service failures" : (hasCrash ? "before crashes" : (hasServiceFailure ? "before service failures" : "before later problems")));
		if (trigger.Category == "Memory pressure")
		{
			return "Memory pressure appeared " + outcome;
		}
		if (trigger.Category == "Storage")
		{
			return "Storage warning appeared " + outcome;
		}
		if (trigger.Category == "Power transition")
		{
			return "Power transition appeared " + outcome;
		}
		if (trigger.Category == "Thermal / throttling")
		{
			return "Thermal or throttling warning appeared " + outcome;
		}
		if (trigger.Category == "Network")
		{
			return "Network warning appeared " + outcome;
		}
		if (trigger.Category == "Update transport")
		{
			return "Update download warning appeared " + outcome;
		}
		if (trigger.Category == "Startup / shutdown")
		{
			return "Startup or shutdown bottleneck appeared " + outcome;
		}
		if (trigger.Category == "Hardware error")
		{
			return "Hardware error appeared " + outcome;
		}
		if (trigger.Category == "Display / GPU")
		{
			return "Display or GPU event appeared " + outcome;
		}
		if (trigger.Category == "Device / driver" || trigger.Category == "Device Manager")
		{
			return "Device or driver event appeared " + outcome;
		}
		// The update-failure test comes after the category tests, so an update failure whose
		// category is, for example, Network gets the network title. Only categories with no arm
		// above reach it.
		if (trigger.Category == "Windows Update" || IsUpdateFailureItem(trigger))
		{
			return "Update failure appeared " + outcome;
		}
		if (trigger.Category == "Install / uninstall")
		{
			return "Installer change appeared " + outcome;
		}
		return "Probable trigger appeared " + outcome;
	}

	private static string BuildIncidentTriggerDiagnosis(CorrelationTimelineItem trigger, IReadOnlyList<CorrelationTimelineItem> chain)
	{
		// Example: a Storage trigger and a chain containing a Crash dump give "Evidence sequence:
		// a storage warning came first, then crashes followed."
		return "Evidence sequence: " + BuildIncidentTriggerPlainText(trigger) + " came first, then " + BuildIncidentOutcomeText(chain) + " followed.";
	}

	private static string BuildIncidentTriggerPlainText(CorrelationTimelineItem trigger)
	{
		// The order of these tests matches BuildIncidentTriggerTitle, so the diagnosis names the
		// trigger the same way the title does.
		if (trigger.Category == "Memory pressure")
		{
			return "memory pressure";
		}
		if (trigger.Category == "Storage")
		{
			return "a storage warning";
		}
		if (trigger.Category == "Power transition")
		{
			return "a sleep, resume, shutdown, or wake transition";
		}
		if (trigger.Category == "Thermal / throttling")
		{
			return "thermal or throttling pressure";
		}
		if (trigger.Category == "Network")
		{
			return "a network, DNS, gateway, proxy, VPN, or route warning";
		}
		if (trigger.Category == "Update transport")
		{
			return "an update download or transfer warning";
		}
		if (trigger.Category == "Startup / shutdown")
		{
			return "a startup, shutdown, or resume performance bottleneck";
		}
		if (trigger.Category == "Hardware error")
		{
			return "a hardware error";
		}
		if (trigger.Category == "Display / GPU")
		{
			return "a display or GPU event";
		}
		if (trigger.Category == "Device / driver" || trigger.Category == "Device Manager")
		{
			return "a device or driver event";
		}
		if (trigger.Category == "Windows Update" || IsUpdateFailureItem(trigger))
		{
			return "a Windows Update failure";
		}
		if (trigger.Category == "Install / uninstall")
		{
			return "an installer or package change";
		}
		return "the first problem signal";
	}

	private static string BuildIncidentOutcomeText(IReadOnlyList<CorrelationTimelineItem> chain)
	{
		bool hasCrash = chain.Any(delegate(CorrelationTimelineItem item)
		{
			string category = item.Category;
			return category == "Application crash" || category == "Crash dump" || category == "Crash / unexpected shutdown";
		});
		bool hasServiceFailure = chain.Any((CorrelationTimelineItem item) => item.Category == "Service failure");
		bool hasStorage = chain.Any((CorrelationTimelineItem item) => item.Category == "Storage");
		bool hasDevice = chain.Any((CorrelationTimelineItem item) => item.Category == "Device / driver" || item.Category == "Device Manager");
		// Precedence: crashes with service failures, then crashes alone, then service failures,
		// then device records, then storage. So a chain with both device and storage items reports
		// "device or driver records".
		if (hasCrash && hasServiceFailure)
		{
			return "crashes and service failures";
		}
		if (hasCrash)
		{
			return "crashes";
		}
		if (hasServiceFailure)
		{
			return "service failures";
		}
		if (hasDevice)
		{
			return "device or driver records";
		}
		if (hasStorage)
		{
			return "storage warnings";
		}
		return "other problem records";
	}
}
