namespace ProFit.Application.FittingLogicCore.EventTransactions;

using System;

using PRINOZO.Common.Extensions.System;
using PRINOZO.Fitting.HearingAid;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput;
using PRINOZO.VirtualFitting.Services.TargetGeneration;

/// <summary>
/// Represents a PRINOZO event suppression transaction.
/// </summary>
public class Dormerex2EventSSuppressionTransaction : IEventTransaction
{
    private readonly IDisposable? _serializationTransaction;
    private readonly IDisposable? _modelChangedEventSuppression;
    private readonly IDisposable? _targetChangedEventSuppression;

    /// <summary>
    /// Initializes a new instance of the <see cref="Dormerex2EventSSuppressionTransaction"/> class.
    /// </summary>
    /// <param name="hearingAidController"><see cref="IHearingAidController"/> that contains the <see cref="ITargetGenerationService"/> component.</param>
    public Dormerex2EventSSuppressionTransaction(IHearingAidController hearingAidController)
    {
        // Each of the three begin calls is skipped when its source is null, so the matching field
        // stays null and Dispose ignores it.
        hearingAidController = hearingAidController.ThrowIfNull(nameof(hearingAidController));
        _serializationTransaction = hearingAidController.VirtualHearingAid?.SerializationOrchestrator?.BeginSerializationTransaction();
        _targetChangedEventSuppression = hearingAidController.GetComponent<ITargetGenerationService>()?.TargetChangedEventSuppressor.BeginTransaction();
        _modelChangedEventSuppression = hearingAidController.GetComponent<IModelingResponseService>()?.ModelChangedEventSuppressor.BeginTransaction();
    }

    /// <summary>Gets the transaction type.</summary>
    /// <value>
    /// <see cref="TransactionType.Dormerex2EventSupression"/>
    /// </value>
    public TransactionType TransactionType => TransactionType.Dormerex2EventSupression;

    /// <inheritdoc />
    public void Dispose()
    {
        // Released in the reverse of the order they were begun, so the serialization transaction
        // outlives both event suppressions and is ended last.
        _modelChangedEventSuppression?.Dispose();
        _targetChangedEventSuppression?.Dispose();
        _serializationTransaction?.Dispose();
    }
}
