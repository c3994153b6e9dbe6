/*
 * Holds a fixed set of equal-length WolaFunReal vectors, the shape WolaAf uses for its per-tap
 * power history, and can fill them all with one value.
 */
namespace PRINOZO.Common.EAModel.SharedCalculations
{
  public class WolaFunRealMatrix
  {
    public readonly WolaFunReal[] realMatrix;

    public WolaFunRealMatrix(
      uint numberOfElements,
      uint numberOfVectors)
    {
      realMatrix = new WolaFunReal[numberOfVectors];
      for (uint i = 0; i < numberOfVectors; i++)
      {
        realMatrix[i] = new WolaFunReal(numberOfElements);
      }
    }

    /// <summary>
    /// Fills the first numberOfVectors vectors, each over numberOfElements values.
    /// </summary>
    public void Set(uint numberOfElements, uint numberOfVectors, float realValue)
    {
      for (uint i = 0; i < numberOfVectors; i++)
      {
        realMatrix[i].Set(numberOfElements, realValue);
      }
    }

  } // class WolaFunRealMatrix
} // namespace PRINOZO.Common.EAModel.SharedCalculations
