/*
 * Supplies the product name, manufacturer name and version display text through a lazily created
 * singleton. Manufacturer and version text come from ManufacturerInfos, and the manufacturer falls
 * back to a fixed name when OfficeSystemRoot.Instance is null.
 */
using ProFit.OfficeSystem;
using ProFit.Framework.Configuration;

namespace ProFit.Framework.Preferences.UserPreferencesLogicCore
{
    public class PFSVersionManager
    {
        static PFSVersionManager _Instance;
        PFSVersionManager()
        {
        }
        public static PFSVersionManager Instance
        {
            get
            {
                // Created on first access and reused afterwards; because the constructor is
                // private, this property is the only way to obtain an instance.
                if (_Instance == null)
                {
                    _Instance = new PFSVersionManager();
                }
                return _Instance;
            }
        }
        public string ProductName
        {
            get 
            {
                return "Pro Fit";
            }
        }
        
        public string Manufacturer
        {
            get
            {
                if (OfficeSystemRoot.Instance != null)
                {
                    return ManufacturerInfos.Instance.ProFitManufacturerInfo.ManufacturerName;
                }
                return "Zenrovio";
            }
        }

        /// <summary>
        /// Reads ManufacturerInfos directly, without the OfficeSystemRoot.Instance check that
        /// Manufacturer performs.
        /// </summary>
        public string VersionDisplayText
        {
            get { return ManufacturerInfos.Instance.ProFitManufacturerInfo.VersionDisplayText; }
        }
    }
}
