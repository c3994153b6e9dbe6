/*
 * Answers two per-side questions about how a fitting was set up: which marketed hearing aid
 * controller serves a Side, and whether that side was originally live. IFittingConditionFactory
 * creates these for the live, update, saved-session, remote and binaural cases.
 */
using PRINOZO.App.HearingAid;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.MVC.Controllers;
using ProFit.Framework.Communications;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features;
using Shared.Framework.MVVM;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Framework.Components.Xml;
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Application.FittingLogicCore.AutoFit;
using ProFit.Framework.Preferences.UserPreferences;
using ProFit.Application.FittingLogicCore.RealTime;
using ProFit.OfficeSystem;
using PRINOZO.VirtualFitting.HearingAid.Factory;
using PRINOZO.VirtualFitting.Services;

namespace ProFit.Application.MVC.ModelHelpers.FittingConditions
{
    public interface IFittingCondition
    {
        IMarketedHearingAidController GetMarketedHearingAidController(Side side);
        /// <summary>
        /// Matches IFittingStateSerializer.DeserializedWasSideOriginallyLive, but is asked per
        /// side.
        /// </summary>
        bool WasSideOriginallyLive(Side side);
    }
}
