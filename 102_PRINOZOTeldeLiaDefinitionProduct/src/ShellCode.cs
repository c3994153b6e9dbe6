using System.Reflection;

namespace PRINOZO.TeldeLia.Definition.ProductStructures
{
    //Should match PRINOZO.Transport.Pass-Thru.PassThruHearingInstrumentMapping.cs
    [Obfuscation(Exclude = true)]
    public enum ShellCode
    {
        Unknown = 0,
        /// <summary>
        /// Values are character codes, so b is 98 through i at 105; CICStock at 106 is the code for
        /// j written as a number.
        /// </summary>
        ITE = 'b',
        ITC = 'c',
        CIC = 'd',
        BTE = 'e',
        OTE = 'g',
        RIC = 'i',
        CICStock = 106
    }
}
