/*
 * Runs a memory copy from a copy structure that has already been formatted into bytes.
 */
namespace PRINOZO.FCP.Protocols.SSI.Wired
{
    public interface ICopyMemoryExecutionStrategy
    {
        void ExecuteMemoryCopy(byte[] copyMemoryStructure);
    }
}
