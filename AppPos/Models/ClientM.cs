/*
 * Holds a client's registration data together with device details. The Device_ properties are
 * computed on every read rather than stored: most come from Xamarin.Essentials DeviceInfo.
 * Device_ID asks DependencyService for the platform IIPAddressManager, so a platform
 * implementation must be registered before that property is read.
 */
using AppPos.Service;
using AppPos.ViewsModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace AppPos.Models
{
    public class ClientM
    {
        
            public int ID_Client { get; set; }
            public int ID_Zone { get; set; }
            public string Nom_Prenom { get; set; }
            public long Numero_Personnel { get; set; }
            public string Numero_Orange_Money { get; set; }
            public string Numero_Retour_Ormo { get; set; }
            public string Numero_Retour_Momo { get; set; }
            public string Code_Access { get; set; }
            public string ID_Appareil { get; set; }
            public string Code_Promo { get; set; }

            

            public string GeoPosition { get; set; }

            // Propriétés standard : tout le monde y a accès !
            public string Device_Manufacturer => DeviceInfo.Manufacturer;
            public string Device_Model => DeviceInfo.Model;
            public string Device_Idiom => DeviceInfo.Idiom.ToString();
            public string Device_Type => DeviceInfo.DeviceType.ToString();
            /// <summary>
            /// Resolves the platform service on every get, so each read calls GetDeviceID again.
            /// </summary>
            public string Device_ID => DependencyService.Get<IIPAddressManager>().GetDeviceID();
            public string Device_Name => DeviceInfo.Name;
            public string Device_VersionString => DeviceInfo.VersionString;
            public string Device_Platform => DeviceInfo.Platform.ToString();
        
    }
}
