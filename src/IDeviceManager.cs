namespace IonConfigTool
{
    using Ion.IonmDns;

    /// <summary>
    /// Receives discovered devices as ServiceInfo and reports the local network details used by the
    /// DNS process.
    /// </summary>
    public interface IDeviceManager
    {
        void AddDevice(ServiceInfo info);
        void UpdateDevice(ServiceInfo info);

        // Identify current IP for DNS process
        string GetCurrentIp();

        // Identify current Network interface
        string GetCurrentNetworkInterfaceName();

        // Identify IP addresses of the current network interface
        string GetCurrentInterfaceIPAddresses();
    }
}
