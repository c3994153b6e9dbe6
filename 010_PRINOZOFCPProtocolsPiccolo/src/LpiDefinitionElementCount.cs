/*
 * Holds a single element count, set once by the constructor and stored unchanged.
 */
namespace PRINOZO.FCP.Protocols.Piccolo
{
    public class LpiDefinitionElementCount
    {
        public int NumberOfElements;

        public LpiDefinitionElementCount(int numberOfElements)
        {
            NumberOfElements = numberOfElements;
        }
    }
}
