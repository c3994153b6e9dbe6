// ReSharper disable once CheckNamespace
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    partial class AfsReadDfuPackageV1EndScriptFrame
    {
        public override string ToString()
        {
            var stringBuilder = new System.Text.StringBuilder("AfsReadDfuPackageV1EndScriptFrame(");
            stringBuilder.Append($"{nameof(ControlByte)}: {(ControlByte == null ? "null" : ControlByte.ToString())}");
            stringBuilder.Append($", {nameof(DfuId)}: {(DfuId == null ? "null" : DfuId.ToString())}");
            stringBuilder.Append($", {nameof(BlockCrc)}: {(BlockCrc == null ? "null" : BlockCrc.ToString())}");
            stringBuilder.Append($", {nameof(Crc)}: {(Crc == null ? "null" : Crc.ToString())}");
            stringBuilder.Append(")");
            return stringBuilder.ToString();
        }
    }
}
