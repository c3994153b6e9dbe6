/*
 * Wraps rectangular float or double data in nested Vecfun objects: VecfunMatrix is an array of
 * equal-length Vecfun vectors, and Vecfun3DMatrix is an array of such matrices. Each constructor
 * either allocates every vector at a given size or copies a .NET array element by element, with
 * the first index choosing the vector (or matrix) and the last index choosing the element.
 */
using PRINOZO.Common.EAModel.SharedCalculations;

namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Calculations.Galteto
{
    public class Vecfun3DMatrix
    {
        public VecfunMatrix[] vecfunMatrix;
        private uint _numberOfMatrices;

        public Vecfun3DMatrix(uint numberOfElements,
                              uint numberOfVecfunObject,
                              uint numberOfMatrices)
        {
            _numberOfMatrices = numberOfMatrices;

            vecfunMatrix = new VecfunMatrix[numberOfMatrices];

            for(int index = 0; index < numberOfMatrices; ++index)
            {
                vecfunMatrix[index] = new VecfunMatrix(numberOfElements, numberOfVecfunObject);
            }
        }

        public Vecfun3DMatrix(float[,,] inputMatrix)
        {
            // The last dimension becomes the vector length and the middle one the vector count.
            // For example, a float[2,3,4] gives 2 matrices of 3 vectors with 4 elements each, and
            // inputMatrix[m, c, r] lands in element r of vector c of matrix m.
            uint lengthFirstDim = (uint)inputMatrix.GetLength(1);
            uint lengthSecondDim = (uint)inputMatrix.GetLength(2);


            _numberOfMatrices = (uint)inputMatrix.GetLength(0);

            vecfunMatrix = new VecfunMatrix[_numberOfMatrices];

            for(uint indexMatrix = 0; indexMatrix < _numberOfMatrices; ++indexMatrix)
            {
                vecfunMatrix[indexMatrix] = new VecfunMatrix(lengthSecondDim, lengthFirstDim);

                for(uint indexColumn = 0; indexColumn < lengthFirstDim; ++indexColumn)
                {
                    for(uint indexRow = 0; indexRow < lengthSecondDim; ++ indexRow)
                    {
                     
                        vecfunMatrix[indexMatrix].vecfunArray[indexColumn].FloatSetValue(inputMatrix[indexMatrix, indexColumn, indexRow], indexRow);
                    }
                }
            }
        }
    }

    public class VecfunMatrix
    {
        /// <summary>
        /// numberOfElements sets each vector's length and numberOfVecfunObject sets the vector
        /// count, with the element count coming first.
        /// </summary>
        public VecfunMatrix(uint numberOfElements,
                            uint numberOfVecfunObject)
        {
            _numberOfVectors = numberOfVecfunObject;

            vecfunArray = new Vecfun[numberOfVecfunObject];

            for(int index = 0; index < numberOfVecfunObject; ++index)
            {
                vecfunArray[index] = new Vecfun(numberOfElements);
            }
        }

        /// <summary>
        /// Row i of the 2-D array becomes vector i, copied element by element.
        /// </summary>
        public VecfunMatrix(float[,] inputMatrix)
        {
            uint lengthInputRow = (uint)inputMatrix.GetLength(1);


            _numberOfVectors = (uint)inputMatrix.GetLength(0);
            vecfunArray = new Vecfun[_numberOfVectors];

            for(uint indexRow = 0; indexRow < _numberOfVectors; ++indexRow)
            {
                vecfunArray[indexRow] = new Vecfun(lengthInputRow);

                for(uint indexElement = 0; indexElement < lengthInputRow; ++indexElement)
                {
                    vecfunArray[indexRow].FloatSetValue(inputMatrix[indexRow, indexElement], indexElement);
                }
            }
        }

        public VecfunMatrix(float[][] inputMatrix)
        {
            // The row length is taken from row 0 and used for every row; an empty outer array
            // makes this line throw IndexOutOfRangeException.
            uint lengthInputRow = (uint)inputMatrix[0].Length;

            _numberOfVectors = (uint)inputMatrix.Length;
            vecfunArray = new Vecfun[_numberOfVectors];

            for(uint indexRow = 0; indexRow < _numberOfVectors; ++indexRow)
            {
                vecfunArray[indexRow] = new Vecfun(lengthInputRow, inputMatrix[indexRow]);
            }
        }

        public VecfunMatrix(double[][] inputMatrix)
        {
            // Same layout as the float[][] constructor, but each row is written through DoubleSet
            // into a freshly allocated vector.
            uint lengthInputRow = (uint)inputMatrix[0].Length;
            uint statusCode = 0;

            _numberOfVectors = (uint)inputMatrix.Length;
            vecfunArray = new Vecfun[_numberOfVectors];

            for(uint indexRow = 0; indexRow < _numberOfVectors; ++indexRow)
            {
                vecfunArray[indexRow] = new Vecfun(lengthInputRow);
                vecfunArray[indexRow].DoubleSet(inputMatrix[indexRow], lengthInputRow, 0, ref statusCode);
            }
        }

        public uint GetNumberOfVector
        {
            get
            {
                return (_numberOfVectors);
            }
        }


        public Vecfun[] vecfunArray;
        private uint _numberOfVectors;
    }
}
