namespace PRINOZO.Common.EAModel.SharedCalculations
{
  /// <summary>
  /// Set of equal-length complex vectors; in WolaAf one per filter tap.
  /// </summary>
  public class WolaFunComplexMatrix
  {
    public readonly WolaFunComplex[] complexMatrix;

    public WolaFunComplexMatrix(uint numberOfElements, uint numberOfVectors)
    {
      complexMatrix = new WolaFunComplex[numberOfVectors];
      for (uint i = 0; i < numberOfVectors; i++)
      {
        complexMatrix[i] = new WolaFunComplex(numberOfElements);
      }
    }

    public uint GetNumberOfVectors => (uint)complexMatrix.Length;

    public void SetScalar(uint numberOfElements, uint numberOfVectors, double realValue, double imagValue)
    {
      for (uint i = 0; i < numberOfVectors; i++)
      {
        complexMatrix[i].SetScalar(numberOfElements, realValue, imagValue);
      }
    }

    /// <summary>
    /// For the first numberOfVectors vectors, this = first + second from element firstElement on;
    /// the elements before it keep their values.
    /// </summary>
    public void Add(uint numberOfVectors, uint firstElement, WolaFunComplexMatrix first, WolaFunComplexMatrix second)
    {
      for (uint v = 0; v < numberOfVectors; v++)
      {
        var target = complexMatrix[v];
        for (var i = firstElement; i < target.GetComplexLength; i++)
        {
          target.ComplexSetRealValue(first.complexMatrix[v].ComplexGetRealValue(i) + second.complexMatrix[v].ComplexGetRealValue(i), i);
          target.ComplexSetImagValue(first.complexMatrix[v].ComplexGetImagValue(i) + second.complexMatrix[v].ComplexGetImagValue(i), i);
        }
      }
    }
  } // class WolaFunComplexMatrix
} // namespace PRINOZO.Common.EAModel.SharedCalculations
