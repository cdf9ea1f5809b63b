using Ion.IonmDns;

namespace IonConfigTool
{
    /// <summary>
    /// Adding and updating a device both take the same ServiceInfo.
    /// </summary>
    public interface IDeviceManager
    {
        void AddDevice(ServiceInfo info);
        void UpdateDevice(ServiceInfo info);

        string GetCurrentIp();
        string GetCurrentNetworkInterfaceName();
        string GetCurrentInterfaceIPAddresses();
    }

}
