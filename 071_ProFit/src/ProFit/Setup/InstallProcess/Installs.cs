/*
 * Holds the install items for data binding. Adding an item subscribes to its PropertyChanged, so a
 * change on any added item raises a change notification for InstallDataList. InstalledCount raises
 * its own notification on every set, even when the value is unchanged. Items placed in the list
 * directly are not subscribed.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace ProFit.Setup.InstallProcess
{
    public class Installs : INotifyPropertyChanged
    {       
        public event PropertyChangedEventHandler PropertyChanged;
        
        private void NotifyPropertyChanged(string info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }

        public List<InstallItem> InstallDataList { get; private set; }

        public Installs()
        {
            InstallDataList = new List<InstallItem>();
        }

        public void AddInstallDataSource(InstallItem ids)
        {
            ids.PropertyChanged += ids_PropertyChanged;
            InstallDataList.Add(ids);
            NotifyPropertyChanged("InstallDataList");
        }

        void ids_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyPropertyChanged("InstallDataList");
        }

        private int _installedCount;

        public int InstalledCount 
        {
            get { return _installedCount; }
            set { _installedCount = value; NotifyPropertyChanged("InstalledCount"); }
        }
    }
}
