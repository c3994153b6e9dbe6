/*
 * Holds one selectable language as a Name and a Local string; each setter goes through SetProperty
 * so bound views see the change.
 */
using ProFit.Framework.Components;

namespace ProFit.Setup.Model
{
    class Language : NotifyPropertyChanged
    {
        private string _name;

        public string _local;

        public string Name
        {
            get { return _name; }
            set { this.SetProperty(ref _name, value, changedProperty: "Name"); }
        }

        public string Local
        {
            get { return _local; }
            set { this.SetProperty(ref _local, value, changedProperty: "Local"); }
        }
    }
}
