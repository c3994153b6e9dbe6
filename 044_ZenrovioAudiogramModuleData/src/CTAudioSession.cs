/*
 * Fills an unmanaged session block with default curve records and provides an empty dispose
 * pattern. InitData steps through the block at fixed byte offsets and calls InitCurve once per
 * record. Each record is a 34-short header followed by a grid of short point fields. The stride
 * between records equals the record size, so records sit back to back.
 */
using System;
using System.Runtime.InteropServices;

namespace Zenrovio.AudiogramModule.Data
{
    public class CTAudioSession : IDisposable
    {
        /// <summary>
        /// Marks fields with no measurement: several header slots and every point field that is not
        /// a flag.
        /// </summary>
        private const short NoValue = -32767;

        /// <summary>
        /// 34 header shorts times 2 bytes; point data starts right after.
        /// </summary>
        private const int CurveHeaderSize = 68;

        public CTAudioSession()
        {
        }

        private void DisposeManaged()
        {
        }

        /// <summary>
        /// Each stride is 68 plus pointCount*pointSize*2 bytes, e.g. 68+24*5*2=308. Likewise
        /// 68+192*5*2=1988, and 5544+1988 gives 7532. The last record ends at 18560+12*76=19472, so
        /// the caller's block must be at least that long.
        /// </summary>
        public unsafe void InitData(Audiological.TAudioSession* audioSession)
        {
            byte* session = (byte*)audioSession;

            for (int i = 0; i < 6; i++)
            {
                InitCurve(session + i * 308, 24, 5, true);
                InitCurve(session + 1848 + i * 308, 24, 5, true);
                InitCurve(session + 3696 + i * 308, 24, 5, true);
            }

            InitCurve(session + 5544, 192, 5, true);
            InitCurve(session + 7532, 24, 5, true);

            for (int m = 0; m < 2; m++)
            {
                InitCurve(session + 7840 + m * 356, 24, 6, true);
                InitCurve(session + 8552 + m * 356, 24, 6, true);
            }

            for (int n = 0; n < 2; n++)
            {
                InitCurve(session + 9264 + n * 404, 24, 7, false);
            }

            for (int n = 0; n < 2; n++)
            {
                InitCurve(session + 10072 + n * 668, 50, 6, false);
            }

            for (int k = 0; k < 12; k++)
            {
                InitCurve(session + 11408 + k * 260, 24, 4, false);
                InitCurve(session + 14528 + k * 260, 24, 4, false);
            }

            for (int k = 0; k < 12; k++)
            {
                InitCurve(session + 17648 + k * 76, 1, 4, false);
                InitCurve(session + 18560 + k * 76, 1, 4, false);
            }
        }

        /// <summary>
        /// Header slots get either 1 or NoValue by fixed ranges. With pointSize 5 and the flag set,
        /// fields 0 to 3 become NoValue and field 4 becomes 1.
        /// </summary>
        private static unsafe void InitCurve(byte* curve, int pointCount, int pointSize, bool lastFieldIsFlag)
        {
            short* header = (short*)curve;
            header[0] = 1;
            header[1] = 1;
            for (int h = 2; h < 6; h++)
            {
                header[h] = NoValue;
            }

            for (int h = 6; h < 12; h++)
            {
                header[h] = 1;
            }

            for (int h = 12; h < 16; h++)
            {
                header[h] = NoValue;
            }

            header[16] = 1;
            header[17] = 1;
            for (int h = 18; h < 26; h++)
            {
                header[h] = NoValue;
            }

            for (int h = 26; h < 34; h++)
            {
                header[h] = 1;
            }

            short* points = (short*)(curve + CurveHeaderSize);
            for (int p = 0; p < pointCount; p++)
            {
                for (int f = 0; f < pointSize; f++)
                {
                    points[p * pointSize + f] = (lastFieldIsFlag && f == pointSize - 1) ? (short)1 : NoValue;
                }
            }
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Managed cleanup runs only on the explicit Dispose path.
            if (disposing)
            {
                DisposeManaged();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
