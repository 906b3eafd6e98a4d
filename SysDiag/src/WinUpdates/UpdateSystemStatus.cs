/*
 * Reports whether a restart is pending by creating the Microsoft.Update.SystemInfo COM object and
 * reading RebootRequired through dynamic dispatch; the finally block releases the object even when
 * the read throws.
 */
namespace WinUpdates;
public class UpdateSystemStatus
{
    public bool RebootRequired { get; private set; }
    public UpdateSystemStatus(bool rebootRequired)
    {
        RebootRequired = rebootRequired;
    }
}
public class UpdateSystemStatusReader
{
    public UpdateSystemStatus Read()
    {
        object? systemInfo = null;

        try
        {
            systemInfo = UpdateCom.Create("Microsoft.Update.SystemInfo");

            return new UpdateSystemStatus(
                (bool)((dynamic)systemInfo).RebootRequired);
        }
        finally
        {
            UpdateCom.Release(systemInfo);
        }
    }
}
