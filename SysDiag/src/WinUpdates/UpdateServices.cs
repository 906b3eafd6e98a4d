/*
 * Reads and repairs the Windows services that Windows Update relies on, querying them through the
 * WMI Win32_Service class. CheckStatus only records each listed service's state and start mode.
 * EnsureRunning also re-enables a disabled required service and starts it if it is stopped, then
 * waits for it to run. Both methods clear and rebuild the shared services list in the order of
 * Requirements, and callers read that list through Services.
 */
using System.Management;
using System.Diagnostics;

namespace WinUpdates;

public class UpdateServices
{
	public IReadOnlyList<UpdateServiceStatus> Services => services;

	private readonly List<UpdateServiceStatus> services = new();

	/// <summary>
	/// Entries are processed in this order. The Required flag decides whether EnsureRunning may
	/// change and start the service, and StartMode is the mode a disabled one is switched back to.
	/// </summary>
	private static readonly ServiceRequirement[] Requirements =
	[
		new ServiceRequirement("cryptsvc", "Automatic", true),
		new ServiceRequirement("bits", "Manual", true),
		new ServiceRequirement("wuauserv", "Manual", true),
		new ServiceRequirement("usosvc", "Automatic", true),
		new ServiceRequirement("DoSvc", "Manual", false),
		new ServiceRequirement("TrustedInstaller", "Manual", false),
		new ServiceRequirement("WaaSMedicSvc", "Manual", false)
	];

	public void CheckStatus()
	{
		services.Clear();

		foreach (ServiceRequirement requirement in Requirements)
		{
			CheckServiceStatus(requirement);
		}
	}

	public void EnsureRunning()
	{
		// An UpdateServiceException from a required service ends the loop early, leaving only the
		// entries recorded before it.
		services.Clear();

		foreach (ServiceRequirement requirement in Requirements)
		{
			EnsureServiceRunning(requirement);
		}
	}

	private void CheckServiceStatus(ServiceRequirement requirement)
	{
		// A missing service is recorded with state "Not installed" and start mode "Missing" rather
		// than treated as an error, even when it is required.
		if (!TryGetService(requirement.Name, out ManagementObject? service))
		{
			services.Add(new UpdateServiceStatus(
				requirement.Name,
				"Not installed",
				"Missing",
				ChangedStartMode: false,
				StartedByDoctor: false,
				Required: requirement.Required,
				Details: "The service is not installed on this Windows build."));
			return;
		}

		using (service)
		{
			string startMode = service["StartMode"]?.ToString() ?? "Unknown";
			string state = service["State"]?.ToString() ?? "Unknown";

			services.Add(new UpdateServiceStatus(
				requirement.Name,
				state,
				startMode,
				ChangedStartMode: false,
				StartedByDoctor: false,
				Required: requirement.Required,
				Details: requirement.Required
					? "Core Windows Update service."
					: "Supporting service. Windows may start it on demand."));
		}
	}

	private void EnsureServiceRunning(ServiceRequirement requirement)
	{
		// Optional services are only reported here and are never enabled or started.
		if (!requirement.Required)
		{
			CheckServiceStatus(requirement);
			return;
		}

		using ManagementObject service = GetRequiredService(requirement.Name);
		string startMode = service["StartMode"]?.ToString() ?? "Unknown";
		bool changedStartMode = false;

		// Only a Disabled start mode is changed. Manual or Automatic are kept even if they differ
		// from the required mode.
		if (startMode.Equals("Disabled", StringComparison.OrdinalIgnoreCase))
		{
			uint result = Convert.ToUInt32(service.InvokeMethod("ChangeStartMode", [requirement.StartMode]));

			if (result != 0)
			{
				throw new UpdateServiceException(
					requirement.Name,
					$"Could not enable the service. Result code: {result}.");
			}

			changedStartMode = true;
			// Refreshes the object's properties so the recorded start mode is the one WMI now
			// reports. It falls back to the requested mode if none is returned.
			service.Get();
			startMode = service["StartMode"]?.ToString() ?? requirement.StartMode;
		}

		string state = service["State"]?.ToString() ?? "Unknown";
		bool startedByDoctor = false;

		if (!state.Equals("Running", StringComparison.OrdinalIgnoreCase))
		{
			uint result = Convert.ToUInt32(service.InvokeMethod("StartService", null));

			// A return code of 10 is accepted as well as 0. The wait below still has to see
			// Running before the service counts as started.
			if (result != 0 && result != 10)
			{
				throw new UpdateServiceException(
					requirement.Name,
					$"Could not start the service. Result code: {result}.");
			}

			WaitForRunning(service, requirement.Name);
			startedByDoctor = true;
			state = service["State"]?.ToString() ?? "Unknown";
		}

		services.Add(new UpdateServiceStatus(
			requirement.Name,
			state,
			startMode,
			startedByDoctor,
			changedStartMode,
			requirement.Required,
			"Core Windows Update service."));
	}

	private static ManagementObject GetRequiredService(string name)
	{
		if (TryGetService(name, out ManagementObject? service))
		{
			return service;
		}

		throw new UpdateServiceException(name, "The service is not installed.");
	}

	private static bool TryGetService(string name, out ManagementObject? service)
	{
		// Doubles backslashes and escapes single quotes so the name stays inside the quoted WQL
		// string literal.
		string escapedName = name.Replace("\\", "\\\\").Replace("'", "\\'");

		using var searcher = new ManagementObjectSearcher(
			$"SELECT * FROM Win32_Service WHERE Name = '{escapedName}'");

		using ManagementObjectCollection results = searcher.Get();

		// Returns the first match only. An empty result falls through to false.
		foreach (ManagementObject item in results)
		{
			service = item;
			return true;
		}

		service = null;
		return false;
	}

	private static void WaitForRunning(ManagementObject service, string name)
	{
		var stopwatch = Stopwatch.StartNew();

		// Re-reads the state every 250 ms for up to 15 seconds, which is about 60 checks, and
		// throws if Running is never seen.
		while (stopwatch.Elapsed < TimeSpan.FromSeconds(15))
		{
			service.Get();
			string state = service["State"]?.ToString() ?? "Unknown";

			if (state.Equals("Running", StringComparison.OrdinalIgnoreCase))
			{
				return;
			}

			Thread.Sleep(250);
		}

		throw new UpdateServiceException(name, "The service did not reach the running state.");
	}

	private sealed record ServiceRequirement(string Name, string StartMode, bool Required);
}

public class UpdateServiceException : Exception
{
	public string ServiceName { get; }

	/// <summary>
	/// The message is prefixed with the service name, so "bits" gives "bits: The service is not
	/// installed."
	/// </summary>
	public UpdateServiceException(string serviceName, string message)
		: base($"{serviceName}: {message}")
	{
		ServiceName = serviceName;
	}
}
