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
        OpenFitEmbossed = 208,

        // Shell codes the fitting services, best fit and communications (054, 004, 111) compare with; Ric is RIC.
        Ric = RIC,
        BTE_CUSTOM = 209,
        BTE_CUSTOM_RIC_3 = 210,
        BTE_MINIREIC3 = 211,
        BTE_PREMOLD = 212,
        BTE_PediatricDome = 213,
        BTE_RIC = 214,
        BTE_Standard = 215,
        CrosTrainer = 216,
        Custom = 217,
        Flex = 218,
        Open = 219,
        StandardProduct = 220,
        Simplex12CPureFitRIC = 221,
        RechargeableCros = 222,

        // 065: shells it names
        Bte440 = 223,
        Bte442 = 224,
        ITCH = 225,

        // 097/062: the product selection's names: the shell offering receiver types is the RIC, the one without the BTE
        C2569 = RIC,
        PRIMAX_PLATFORM = RIC,
        C2568 = BTE,

        // 096 fitting graphs: the shell the matrix caption singles out
        Universal105 = 226,

        // 105 Toast: the detected aid's names (receiver in canal is the RIC)
        ReceiverInCanal = RIC,
        InTheEarNonDominetBattery = 227,

        // 096 Reports: shells the fitting and data log reports name
        Fusion20_ITE_2_0 = 228,
        BTELeft = 229,

        // 042 StartFittingStateMachine: the shells the acoustic-option and resistive-ID states single out
        Hanley = 230,
        Code101 = 231,
        Code105 = 232,
        // 096 SwapFit: the stock custom shell the swap fit singles out
        AetherS = 233,
        // 096 AcousticOptions DeviceController: the BTE shell it names
        PP = 234,
    }
}
