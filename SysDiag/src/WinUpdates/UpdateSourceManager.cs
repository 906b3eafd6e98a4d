namespace WinUpdates;

/// <summary>
/// Reads and changes the update services known to the Windows Update Agent through its COM service
/// manager, and releases each COM object it obtains in a finally block.
/// </summary>
public class UpdateSourceManager
{
    public const string MicrosoftUpdateServiceId = "7971f918-a847-4430-9279-4a52d1efe18d";

    public UpdateSourceState Read()
    {
        // These are declared outside the try so the finally block can release whatever was created
        // before a failure; either may still be null there.
        dynamic? manager = null;
        dynamic? services = null;
        try
        {
            manager = UpdateCom.Create("Microsoft.Update.ServiceManager");
            manager.ClientApplicationID = "SysDiag";
            services = manager.Services;

            var result = new List<UpdateSource>();
            // Count arrives as a dynamic COM value, so it is converted once before the loop, which
            // then visits indices 0 through count minus one.
            int count = Convert.ToInt32(services.Count);
            for (var index = 0; index < count; index++)
            {
                var service = services.Item(index);
                // The service is released even if reading a property throws, and because Read has
                // no catch, that exception still reaches the caller.
                try
                {
                    result.Add(new UpdateSource(
                        service.Name?.ToString() ?? "Unknown source",
                        service.ServiceID?.ToString() ?? string.Empty,
                        Convert.ToBoolean(service.IsDefaultAUService),
                        Convert.ToBoolean(service.IsManaged),
                        Convert.ToBoolean(service.IsRegisteredWithAU),
                        Convert.ToBoolean(service.CanRegisterWithAU),
                        Convert.ToBoolean(service.IsScanPackageService)));
                }
                finally
                {
                    UpdateCom.Release(service);
                }
            }

            // Microsoft Update counts as enabled only if it is present and registered with
            // Automatic Updates, so a present but unregistered entry gives false; the ID match
            // ignores case.
            var enabled = result.Any(source =>
                source.ServiceId.Equals(MicrosoftUpdateServiceId, StringComparison.OrdinalIgnoreCase) &&
                source.IsRegisteredWithAutomaticUpdates);

            return new UpdateSourceState(result, enabled);
        }
        finally
        {
            UpdateCom.Release(services);
            UpdateCom.Release(manager);
        }
    }

    /// <summary>
    /// Unlike Read, this method returns a failed result carrying the exception message and HResult
    /// instead of throwing.
    /// </summary>
    public UpdateOperationResult SetMicrosoftUpdateEnabled(bool enabled)
    {
        dynamic? manager = null;
        dynamic? addedService = null;
        try
        {
            manager = UpdateCom.Create("Microsoft.Update.ServiceManager");
            manager.ClientApplicationID = "SysDiag";

            if (enabled)
            {
                addedService = manager.AddService2(MicrosoftUpdateServiceId, 7, string.Empty);
                // Only the side effect of adding matters, so the returned service is released at
                // once.
                UpdateCom.Release(addedService);
            }
            else
            {
                // Unregistering is best effort and its failures are ignored, while a RemoveService
                // failure falls through to the catch below.
                TryUnregisterWithAutomaticUpdates(manager, MicrosoftUpdateServiceId);
                manager.RemoveService(MicrosoftUpdateServiceId);
            }

            return new UpdateOperationResult(
                true,
                enabled
                    ? "Microsoft Update is enabled. Office and other supported Microsoft products can now be included in update searches."
                    : "Microsoft Update is disabled. Windows Update will continue to service Windows.");
        }
        catch (Exception exception)
        {
            return new UpdateOperationResult(false, exception.Message, false, exception.HResult);
        }
        finally
        {
            UpdateCom.Release(manager);
        }
    }

    private static void TryUnregisterWithAutomaticUpdates(dynamic manager, string serviceId)
    {
        try
        {
            manager.UnregisterServiceWithAU(serviceId);
        }
        catch
        {
            // RemoveService remains authoritative. Some services do not support AU registration.
        }
    }
}
