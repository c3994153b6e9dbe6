namespace PRINOZO.TeldeLia.Definition.ProductStructures
{
    ///<summary>
    ///Quick fit channel types used for music programs.
    ///</summary>
    public enum MusicQuickFitChannelType
    {
        /// <summary>
        /// Order is declaration order, so Bass is 0, Mid 1, Treble 2; inserting a member shifts the
        /// later values.
        /// </summary>
        Bass,
        Mid,
        Treble
    }
}
