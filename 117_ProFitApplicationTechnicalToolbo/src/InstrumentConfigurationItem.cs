namespace ProFit.Application.TechnicalToolbox
{
    using Zenrovio.Shared.Framework.MVVM;

    /// <summary> Business object to encapsulate a single property of the InstrumentConfiguration </summary>
    public class InstrumentConfigurationItem : ViewModelBase
    {
        /// <summary> Name of the configuration item to be displayed on the screen </summary>
        public string Name { get;  }

        /// <summary> Value of the configuration item </summary>
        public string Value { get; }

        /// <summary> Url for the hyperlink, if exist. otherwise empty </summary>
        public string Hyperlink { get; }

        /// <summary> Category or type for this configuration item. Impacts grouping and ordering </summary>
        public InstrumentConfigurationItemCategory Category { get; }

        /// <summary> True, if this item should display a hyperlink </summary>
        public bool ShowHyperlink => Hyperlink != "";

        /// <summary> Initializes a new InstrumentConfigurationItem </summary>
        /// <param name="name"> Name of the Configuration Item </param>
        /// <param name="value"> Value associated with it </param>
        /// <param name="category">Category for this configuration item. Impacts grouping and ordering </param>
        /// <param name="hyperlink"> Any URL items, such as to Melverex, go here </param>
        public InstrumentConfigurationItem(string name, string value, InstrumentConfigurationItemCategory category, string hyperlink = "")
        {
            // Values are fixed at construction; the item never raises change notifications for
            // them.
            Name = name;
            Value = value;
            Hyperlink = hyperlink;
            Category = category;
           
        }
    }
}
