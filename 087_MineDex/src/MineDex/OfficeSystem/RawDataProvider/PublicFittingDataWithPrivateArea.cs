using System.Runtime.InteropServices;

namespace MineDex.OfficeSystem.RawDataProvider
{
    /// <summary>
    /// Defines the <see cref="PublicFittingDataWithPrivateArea" />
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PublicFittingDataWithPrivateArea
    {
        /// <summary>
        /// Defines the serialised form of the public fitting data.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 134)]
        public byte[] PublicFittingData;

        /// <summary>
        /// The private data structure - binary blob at the moment...
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64500)]
        public byte[] PrivateArea;

        /// <summary>
        /// Initializes a new instance of the <see cref="PublicFittingDataWithPrivateArea"/> struct.
        /// </summary>
        public PublicFittingDataWithPrivateArea()
        {
            // The length matches SizeConst 134, so the marshaller sees an array of exactly the
            // declared size when it copies this field.
            this.PublicFittingData = new byte[134];
            this.PrivateArea = new byte[64500];
        }
    }
}
