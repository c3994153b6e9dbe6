using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.LogicalModel;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Factories.LPI;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.LPI
{
  /// <summary>
  ///   Provides the command to read a set of logical parameters using the old approach.
  /// </summary>
  public class ReadMinimumElementsCommandFactory : IReadLogicalParametersCommandFactory
  {
    #region constructors

    /// <summary>
    ///   Initializes a new instance of this class.
    /// </summary>
    /// <param name="getParametersCommand">This is provided via dependency injection. It creates the command that is only distinguished by its CommandCode.</param>
    public ReadMinimumElementsCommandFactory(ILpiGetParametersV1Command getParametersCommand)
      : this(getParametersCommand, ProtocolContextRequestFactory.Common)
    {
    }

    #endregion constructors

    #region fields

    private readonly IProtocolContextRequestFactory _protocolContextRequestFactory;
    private readonly ILpiGetParametersV1Command _getParametersCommand;
    
    #endregion fields

    #region IReadLogicalParametersCommandFactory implementation
    
    /// <inheritdoc />
    public bool IsCompressedReadCommand => false;
    
    /// <summary>
    /// Initializes a new instance of this type.
    /// </summary>
    /// <param name="protocolContextRequestFactory">Provided through dependency injection.</param>
    /// <param name="getParametersCommand">GetParametersCommand</param>
    public ReadMinimumElementsCommandFactory(
      ILpiGetParametersV1Command getParametersCommand,
      IProtocolContextRequestFactory protocolContextRequestFactory)
    {
      // Both dependencies are required; a null argument throws ArgumentNullException-style errors
      // at construction rather than at the first command build.
      _protocolContextRequestFactory = protocolContextRequestFactory.ThrowIfNull(nameof(protocolContextRequestFactory));
      _getParametersCommand = getParametersCommand.ThrowIfNull(nameof(getParametersCommand));
    }

    #endregion IReadLogicalParametersCommandFactory implementation

    #region IReadParameterCommandFactory implementation

    /// <summary> See base interface. </summary>
    public byte CommandCode => InternalLpiGetParametersV1Command.CmdId;

    /// <summary> See base interface. </summary>
    public int CapabilityBitIndex => 5;

    /// <summary> See base interface. </summary>
    public bool IsCommandCompatibleWith(IReadOnlyList<ElementKey> elements)
    {
      // Every element list is accepted, so this factory can serve as the fallback when a
      // compressed read command is not compatible.
      return true;
    }

    /// <summary> See base interface. </summary>
    public int CalculateRequestByteCount(IReadOnlyList<ElementKey> elements)
    {
      // The request size is measured by building the real command, so it stays in step with
      // whatever encoding the V1 get-parameters command uses.
      var prcs = _protocolContextRequestFactory.CreateProtocolContextRequests(elements);
      var command = _getParametersCommand.CreateCommand(prcs);
      return command.CommandBytes.Count;
    }

    /// <summary> See base interface. </summary>
    public int CalculateResponseByteCount(IReadOnlyList<ElementKey> elements, IContextProperties contextProperties)
    {
      // A fixed count of 1 is reported regardless of the elements or context, so callers cannot
      // use it to split reads by response size.
      return 1;
    }

    /// <summary> See base interface. </summary>
    public int CalculateEffectiveByteCount(IReadOnlyList<ElementKey> elements, IContextProperties contextProperties)
    {
      return 1;
    }

    /// <summary> See base interface. </summary>
    public KeyValuePair<IReadOnlyCollection<ElementKey>, IPiccoloCommand> CreateCommand(IReadOnlyList<ElementKey> elements, IContextProperties contextProperties)
    {
      // All requested elements go into one command; none are deferred, which is why the returned
      // key holds the full input list.
      IList<ProtocolContextRequest> prcs = _protocolContextRequestFactory.CreateProtocolContextRequests(elements);
      IPiccoloCommand command = _getParametersCommand.CreateCommand(prcs);
      return new KeyValuePair<IReadOnlyCollection<ElementKey>, IPiccoloCommand>(elements, command);
    }

    #endregion IReadParameterCommandFactory implementation
  }
}
