/*
 * Login request built from an access code and a phone number. It adds a fixed Version of 3, device
 * details read live from DeviceInfo and the platform IIPAddressManager, and an ID_Appareil read
 * from stored Preferences on each access.
 */
using System;
using AppPos.Service;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace AppPos.Models
{
    public class InfosLogin
    {
        public int Version { get; set; } =3;
        /// <summary>
        /// Only the access code and the phone number are passed in; every other value either has a
        /// default or is computed.
        /// </summary>
        public InfosLogin(string Code_Access_Param, string Numero_Tel_Param)
        {
            Code_Access = Code_Access_Param;
            Numero_Tel = Numero_Tel_Param;
        }
        
        public string Code_Access { get; set; }
        public string Numero_Tel { get; set; }
        
          // Propriétés standard : tout le monde y a accès !
        public string Device_Manufacturer => DeviceInfo.Manufacturer;
        public string Device_Model => DeviceInfo.Model;
        public string Device_Idiom => DeviceInfo.Idiom.ToString();
        public string Device_Type => DeviceInfo.DeviceType.ToString();
        public string Device_ID => DependencyService.Get<IIPAddressManager>().GetDeviceID();
        public string Device_Name => DeviceInfo.Name;
        public string Device_VersionString => DeviceInfo.VersionString;
        public string Device_Platform => DeviceInfo.Platform.ToString();

        
        /// <summary>
        /// Reads the "ID_Appareil" preference each time it is accessed and falls back to an empty
        /// string when no value is stored.
        /// </summary>
        public string ID_Appareil => Preferences.Get("ID_Appareil", "");
        
    }
}
