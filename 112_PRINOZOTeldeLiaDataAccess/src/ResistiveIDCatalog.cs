namespace PRINOZO.TeldeLia.DataAccess
{
    /// <summary>
    /// The table a resistive receiver id is looked up in: the default one
    /// (ResistiveIDReceivers.xml) or the Pelvitix one (ResistiveIDReceiversPelvitix.xml).
    /// </summary>
    public enum ResistiveIDCatalog
    {
        Default,
        Pelvitix,
    }
}
