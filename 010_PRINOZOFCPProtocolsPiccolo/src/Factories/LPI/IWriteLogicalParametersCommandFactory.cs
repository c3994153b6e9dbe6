using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.Parameters.LogicalModel;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.LPI
{
    /// <summary>
    /// Defines a factory for creating <see cref="ILogicalParametersWriteCommand"/>s.
    /// </summary>
    public interface IWriteLogicalParametersCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// Gets a value indicating if a compressed command should be sent through piccolo.
        /// This is a concern because depending what version of Varian programming is deployed,
        /// particular versions of FCP and how we accomplish sets will differ.
        /// 
        /// The Compressed Command is favorably and will be the suggested command to use for the latest 
        /// versions of Picolo, per the below note:
        /// Compressed Command is the flavor of Protocol that Varian would like to use to reduce size of messages 
        /// and alleviate jitter experience by end users. This cannot be targeted to all systems, as some systems are 
        /// out in the field and not supported by FCP. 
        /// </summary>
        /// <remarks>Will be dependent on runtime-evaluation of instrument's capability bit as whether to use compressed write commands or not.</remarks>
        bool IsCompressedWriteCommand { get; } 

        /// <summary>
        /// Creates a write command which is used to write element values to specific contexts which describe their offsets into a data array.
        /// 
        /// When creating a LPI write command, this method will return either the compressed or un-compressed (i.e. normal) write command depending on the 
        /// capability bit of the hearing instrument. The <see cref="PRINOZO.Common.Parameters.LogicalModel.IInstrument.CapabilityBits"/> method tells you this information.
        /// 
        /// Compressed write commands are only used when the indiciated IHA cabability bit is ON. 
        /// 
        /// </summary>
        ///<remarks>
        /// Compression is used when conferring for Parameter Manipulation on a <see cref="Mode"/>. In this instance, we use the compression engine 
        /// and dont re-sample the byte array from the target hearing instrument, data is not ripe... Instead, we compress immediately using the compression engine.
        /// 
        /// For compressed LPI writes and reads, alignment adjustment and padding is necessary. The compression formula expects memory allocation by 
        /// sizeof <b>ELEMENT</b>, such that each element is 8-byte aligned per Element... Regardless if Element itself is <b>NOT PAttern Bytt Align (PBA) 8</b>.
        /// I.E. In Oasis, elements can be <b>Element Independant</b>, whereat the compression anchors off a 64-bit word representation. If "padding" is required
        /// this is "expected" and happens automatically. Should NEVER team with the <see cref="PRINOZO.Common.Parameters.MemoryModel"/>. Note that when we perform LPI
        /// writes of non compressed data, this alignment and/or padding should never occur and does not occur.
        /// 
        /// If the iha cabability bit indicates that we can't send compressed write commands, then elementBitCounts are ignored.  
        /// 
        /// This is the only method to use to SET parameters by IceBrush for Piccolo.
        ///
        /// </remarks>
        /// <param name="elements">The elements that we or going to write.</param>
        /// <param name="data">The data we are writing to the hearing instrument expressed as raw bytes</param>
        /// <param name="elementBitCounts">Specifies the bit sizes of each element in the <paramref name="data" /> argument. Always initialized.</param>
        /// <param name="contextPropertyProvider">A context property provider that defines properties of the contexts which are necessary to send a write command.</param>
        /// <returns>A <see cref="ILogicalParametersWriteCommand"/> that can be transmitted to the hearing instrument.</returns>
        IPiccoloCommand<INullResponse> CreateCommand(IReadOnlyList<ElementKey> elements, byte[] data, IDictionary<ElementKey, byte> elementBitCounts, IContextPropertyProvider contextPropertyProvider);
    }
}
