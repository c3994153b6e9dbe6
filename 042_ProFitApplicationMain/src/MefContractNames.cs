/*
 * Holds MEF contract name strings; each constant's value equals its own name.
 */
namespace ProFit.Application.Main
{
    public static class MefContractNames
    {
        public const string InnerSideProvider = "InnerSideProvider";
    }
}
