/*
 * Holds one manufacturer entry read from the configuration file: its name, target audience, skin
 * and the HasPatientBaseSupport flag. Each setter goes through SetProperty so bound views see
 * changes, such as the name and skin rewrite made when a manufacturer override argument is given.
 */
using System;
using ProFit.Framework.Components;

namespace ProFit.Setup.Model
{
    public class Manufacturer : NotifyPropertyChanged
    {
        private String _name;
        private String _targetAudience;
        private String _skin;
        private Boolean _hasPatientBaseSupport;

        public String Name
        {
            get { return _name; }
            set { this.SetProperty(ref _name, value, changedProperty: "Name"); }
        }

        public String TargetAudience
        {
            get { return _targetAudience; }
            set { this.SetProperty(ref _targetAudience, value, changedProperty: "TargetAudience"); }
        }

        public String Skin
        {
            get { return _skin; }
            set { this.SetProperty(ref _skin, value, changedProperty: "Skin"); }
        }

        public Boolean HasPatientBaseSupport 
        {
            get { return _hasPatientBaseSupport; }
            set { this.SetProperty(ref _hasPatientBaseSupport, value, changedProperty: "HasPatientBaseSupport"); }
        }
    }
}
