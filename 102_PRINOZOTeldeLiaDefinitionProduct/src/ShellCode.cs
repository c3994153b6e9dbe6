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
        CICStock = 106,

        // Shells and earpieces the acoustic option files single out; no Style maps to them yet.
        BteReceiverInTheEar = 200,
        Arta1 = 201,
        Evolent = 202,
        EvolentPlus100Solid = 203,
        EvolentPlus100CanalPlugged = 204,
        Evolent100Hd = 205,
        Earpiece460 = 206,
        OpenFitRing = 207,
        OpenFitEmbossed = 208
    }
}
