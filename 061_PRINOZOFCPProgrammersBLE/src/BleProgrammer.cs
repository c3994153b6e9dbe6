/*
 * Base for programmers reached over BLE: it holds the transceiver details and the programmer
 * type's name, which YAXLib writes under a Programmer element, and opens connections by blocking
 * on the asynchronous open.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.ProgrammerSDK.BLE.Framework;

namespace PRINOZO.FCP.Programmers.BLE
{
  /// <summary>
  /// Only public properties are serialized by default, so the two protected fields below carry
  /// their own field attributes to be written.
  /// </summary>
  [YAXLib.Attributes.YAXSerializableTypeAttribute(FieldsToSerialize = YAXLib.Enums.YAXSerializationFields.PublicPropertiesOnly)]
  [YAXLib.Attributes.YAXSerializeAsAttribute("Programmer")]

  public abstract class BleProgrammer : Programmer
  {
    private const string XmlTag = "Programmer";
    private const string ProgrammerTypeXmlTag = "ProgrammerType";

    [YAXLib.Attributes.YAXSerializableField()]
    [YAXLib.Attributes.YAXSerializeAs("TransceiverInfo")]
    protected readonly BleTransceiverInfo TransceiverInfo;

    [YAXLib.Attributes.YAXSerializableField()]
    [YAXLib.Attributes.YAXSerializeAs("ProgrammerType")]
    protected readonly string _programmerTypeName;

    protected BleProgrammer(BleTransceiverInfo transceiverInfo, ProgrammerType programmerType)
    {
      programmerType.ThrowIfNull(nameof(programmerType));
      _programmerTypeName = (string)programmerType;
      TransceiverInfo = transceiverInfo;
    }

    /// <summary>
    /// Each read builds a new ProgrammerType from the stored name, rather than returning one kept
    /// instance.
    /// </summary>
    public override ProgrammerType ProgrammerType { get => new ProgrammerType(_programmerTypeName); }

    public override ProgrammerCommunicationMethods CommunicationType => ProgrammerCommunicationMethods.BLE;

    public override IProgrammerConnection Open(ICommonDataPath commonDataPath, Logger logger)
    {
      // Blocks the calling thread until the asynchronous open completes, giving callers a
      // synchronous Open.
      return OpenAsync(commonDataPath, logger).AwaitSynchronously();
    }
  }
}
