using System;

namespace PRINOZO.Common.EAModel.SharedCalculations
{
  /// <summary>
  /// Real vector of the WOLA filter bank. Methods taking a count work on that many elements from the
  /// given first positions; copies go through a temporary, so source and target may be the same.
  /// </summary>
  public class WolaFunReal
  {
    public readonly double[] realArray;

    public WolaFunReal(uint numberOfElements)
    {
      realArray = new double[numberOfElements];
    }

    public void Set(uint numberOfElements, double realValue)
    {
      for (uint i = 0; i < numberOfElements; i++)
      {
        realArray[i] = realValue;
      }
    }

    public void SetValue(uint index, double realValue)
    {
      realArray[index] = realValue;
    }

    public void Copy(uint numberOfElements, uint firstElementTarget, uint firstElementSource, WolaFunReal source)
    {
      var values = new double[numberOfElements];
      Array.Copy(source.realArray, firstElementSource, values, 0, numberOfElements);
      Array.Copy(values, 0, realArray, firstElementTarget, numberOfElements);
    }

    /// <summary>
    /// Adds the source elements to this vector's.
    /// </summary>
    public void Accumulate(uint numberOfElements, uint firstElementTarget, uint firstElementSource, WolaFunReal source)
    {
      for (uint i = 0; i < numberOfElements; i++)
      {
        realArray[firstElementTarget + i] += source.realArray[firstElementSource + i];
      }
    }

    /// <summary>
    /// Element by element product of the two vectors.
    /// </summary>
    public void Multiply(uint numberOfElements, WolaFunReal first, WolaFunReal second)
    {
      for (uint i = 0; i < numberOfElements; i++)
      {
        realArray[i] = first.realArray[i] * second.realArray[i];
      }
    }

    /// <summary>
    /// Shifts the vector left by blockLength elements and appends the first blockLength elements of
    /// the block at its end.
    /// </summary>
    public void UpdateBuffer(uint blockLength, WolaFunReal block)
    {
      var length = (uint)realArray.Length;
      Array.Copy(realArray, blockLength, realArray, 0, length - blockLength);
      Array.Copy(block.realArray, 0, realArray, length - blockLength, blockLength);
    }

    public void ConvertVecfun2WolaReal(uint numberOfElements, uint firstElementSource, Vecfun source)
    {
      for (uint i = 0; i < numberOfElements; i++)
      {
        realArray[i] = source.array[firstElementSource + i];
      }
    }

    public void ConvertWolaReal2Vecfun(uint numberOfElements, uint firstElementTarget, ref Vecfun target)
    {
      for (uint i = 0; i < numberOfElements; i++)
      {
        target.array[firstElementTarget + i] = (float)realArray[i];
      }
    }
  } // class WolaFunReal
} // namespace PRINOZO.Common.EAModel.SharedCalculations
