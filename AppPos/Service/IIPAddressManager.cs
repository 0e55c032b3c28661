/*
 * Platform service for the device ID and IP address; ClientM and InfosLogin use it.
 */
namespace AppPos.Service
{
    public interface IIPAddressManager
    {
        string GetDeviceID();
        string GetIPAddress();
    }
}
