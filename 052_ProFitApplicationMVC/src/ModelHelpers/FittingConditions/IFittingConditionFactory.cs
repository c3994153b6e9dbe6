/*
 * Creates an IFittingCondition for each way a side can enter a fitting: a new live connection, an
 * update, a saved session or a remote fitting. Each method takes a fitting type, a marketed
 * hearing aid controller and a Side. CreateBinauralFittingCondition combines a right and a left
 * condition into one.
 */
using PRINOZO.App.HearingAid;
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.MVC.Controllers;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.Interfaces;
using ProFit.OfficeSystem;
using System;

namespace ProFit.Application.MVC.ModelHelpers.FittingConditions
{
    public interface IFittingConditionFactory
    {
        /// <summary>
        /// Only this method takes skipAudiogramConflict, which defaults to false; it and
        /// CreateRemoteFittingCondition are the two that take the initial SessionSaveModel.
        /// </summary>
        IFittingCondition CreateNewLiveFittingCondition(FittingType fittingType, IMarketedHearingAidController marketedHearingAidController, Side side, string otherSideSerialNumber, SessionSaveModel initialSessionSaveModel, bool skipAudiogramConflict = false);

        IFittingCondition CreateUpdateFittingCondition(FittingType fittingType, IMarketedHearingAidController marketedHearingAidController, Side side);
        
        IFittingCondition CreateWithSavedSessionFittingCondition(FittingType fittingType, IMarketedHearingAidController marketedHearingAidController, Side side, string otherSideSerialNumber, ISavedSessionHearingAidData savedSessionHearingAid);

        IFittingCondition CreateBinauralFittingCondition(IFittingCondition rightCondition, IFittingCondition leftCondition);
        
        IFittingCondition CreateRemoteFittingCondition(FittingType fittingType, IMarketedHearingAidController marketedHearingAidController, Side side, SessionSaveModel initialSessionSaveModel);

        /// <summary>
        /// Returns an IDisposable, so a caller can hold it in a using block and dispose it when
        /// finished.
        /// </summary>
        IDisposable BeginSingleAudiogramComposerTransaction();
    }
}
