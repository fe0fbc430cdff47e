/*
 * Groups the error and info loggers so that both arrive through one object.
 */
namespace MelriTia.ServiceMonitor
{
    public interface IServiceMonitorLogger
    {
        IServiceMonitorErrorLogger ErrorLogger { get; }
        IServiceMonitorInfoLogger InfoLogger { get; }
    }
}
