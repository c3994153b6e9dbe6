namespace PRINOZO.VirtualFitting.DataAccess
{
    /// <summary>
    /// The marketing resource keys of one hearing aid configuration.
    /// </summary>
    public class ConfigurationStringKeys
    {
        public string ProductStringKey { get; set; }

        public string SeriesStringKey { get; set; }

        public string StyleStringKey { get; set; }
    }
}
