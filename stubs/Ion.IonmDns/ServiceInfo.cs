// Stand-in for ServiceInfo of the device-discovery library (Ion.IonmDns), which is outside code
// that is not available here. IDeviceManager only names the type; nothing calls any member.
namespace Ion.IonmDns
{
    public class ServiceInfo
    {
    }
}
