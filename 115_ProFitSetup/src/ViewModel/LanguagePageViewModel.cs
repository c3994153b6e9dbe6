using ProFit.Setup.Model;

namespace ProFit.Setup.ViewModel
{
    /// <summary>
    ///  Model for the language page
    /// </summary>
    public class LanguagePageViewModel : NotifyPropertyChanged
    {
        /// <summary>
        ///  interal reference to the manufacturer.
        /// </summary>
        public ManufacturersData _manufacturersData;

        /// <summary>
        ///  Gets or sets the manufacturers data
        /// </summary>
        public ManufacturersData ManufacturersData
        {
            // The public field lets code bypass SetProperty, so writes made through it raise no
            // change notification.
            get { return _manufacturersData; }
            set { SetProperty(ref _manufacturersData, value, "ManufacturersData"); }
        }

        /// <summary>
        /// A new ManufacturersData is created on construction, so the property is never null at
        /// start.
        /// </summary>
        public LanguagePageViewModel()
        {
            // load the manufacturers data
            ManufacturersData = new ManufacturersData();
        }
    }
}
