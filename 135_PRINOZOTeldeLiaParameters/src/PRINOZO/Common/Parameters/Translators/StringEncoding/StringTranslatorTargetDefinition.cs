using System.Text;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Common.Parameters.Translators.StringEncoding
{
    /// <summary>
    /// The readable string parameter a stored byte array is offered as, and the encoding of its bytes.
    /// </summary>
    public record StringTranslatorTargetDefinition(ParameterIdentifier Parameter, Encoding Encoding);
}
