namespace ProFit.Resources.GlobalResources
{
    public interface IPersistedSettings
    {
        /// <summary>
        /// Stores the path to the XML file. Not to be serialized in the XML file itself.
        /// </summary>
        string FileName { get; set; }

        /// <summary>
        /// Persists the object to the path held in FileName.
        /// </summary>
        void Save();
    }
}
