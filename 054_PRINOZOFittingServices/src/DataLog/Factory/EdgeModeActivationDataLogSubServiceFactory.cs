/*
 * Builds the data-log sub-service that reports adaptive tuning activation counts and active time,
 * or returns null when the context does not support it. Create first checks for an adaptive tuning
 * feature and a DataLog service flag, then chooses which active-time parameter identifiers to
 * pass. It uses the v2 set when the available parameters list the v2 active-time parameter.
 * Otherwise it uses the v1 manual set, extended by the v1 automatic set when a second DataLog flag
 * is on. The manual total count identifier is passed in every supported branch.
 */
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Fitting.Services.DataLog.GlobalData;
using PRINOZO.Fitting.Services.DataLog.Implementation.GlobalData;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.VirtualFitting.Features.Meco;

namespace PRINOZO.Fitting.Services.DataLog.Factory
{
   public class EdgeModeActivationDataLogSubServiceFactory
   {
      private static ParameterIdentifier _manualActivationTotalCountParamId =
         new ParameterIdentifier("DataLogGlobal", "AdaptiveTuningActivationTotalCount");

      private static ParameterIdentifier _automaticDynamicActivationTotalCountParamId =
         new ParameterIdentifier("DataLogGlobal", "AdaptiveTuningAutoActivationTotalCount");

      /// <summary>
      /// Used alone in the fallback branch and placed before the automatic identifiers in the
      /// automatic branch.
      /// </summary>
      private static ParameterIdentifier[] _v1ManualAdaptiveTuningActiveTimeParameterIds = new[]
      {
         new ParameterIdentifier("DataLogAdaptiveTuning", "AdaptiveTuningActiveTime"),
         // These have been aliased from DataLogAdaptiveTuning v2
         new ParameterIdentifier("DataLogAdaptiveTuning", "AdaptiveTuningDynamicActiveTime"),
      };

      private static ParameterIdentifier[] _v1AutomaticAdaptiveTuningActiveTimeParameterIds = new[]
      {
         // These have been aliased from DataLogAdaptiveTuning v2
         new ParameterIdentifier("DataLogAdaptiveTuning", "AdaptiveTuningAutoStaticActiveTime"),
         new ParameterIdentifier("DataLogAdaptiveTuning", "AdaptiveTuningAutoDynamicActiveTime"),
      };

      private static ParameterIdentifier _v2AdaptiveTuningActiveTimeParameterId =
         new ParameterIdentifier("DataLogAdaptiveTuning", "AdaptiveTuningActiveTimeV2");

      /// <summary>
      /// The first entry is the identifier SupportsV2Parameters looks up, so the presence of that
      /// single parameter selects this whole set.
      /// </summary>
      private static ParameterIdentifier[] _v2AdaptiveTuningActiveTimeParameterIds = new[]
      {
         _v2AdaptiveTuningActiveTimeParameterId,
         new ParameterIdentifier("DataLogAdaptiveTuning", "AdaptiveTuningDynamicActiveTimeV2"),
         new ParameterIdentifier("DataLogAdaptiveTuning", "AdaptiveTuningAutoStaticActiveTimeV2"),
         new ParameterIdentifier("DataLogAdaptiveTuning", "AdaptiveTuningAutoDynamicActiveTimeV2"),
      };

      public static IDataLogGlobalDataSubService Create(FittingServiceFactoryContext context)
      {
         // When support is missing, none of the branches run and the method falls through to
         // return null instead of throwing.
         if (IsSubServiceSupported(context))
         {
            // The v2 check comes before the automatic flag, so a context that has both gets only
            // the v2 identifiers.
            if (SupportsV2Parameters(context))
            {
               return new EdgeModeActivationDataLogSubService(
                  _manualActivationTotalCountParamId,
                  _automaticDynamicActivationTotalCountParamId,
                  _v2AdaptiveTuningActiveTimeParameterIds);
            }

            if (SupportsAutomaticAdaptiveTuning(context))
            {
               // In DORMEREX1, automatic and manual AT active time was reported separately:
               // AT3, AT4 & AT5 are Manual (mapped to _v1ManualAdaptiveTuningActiveTimeParameterIds)
               // AT9 & AT10 are Automatic (mapped to _v1AutomaticAdaptiveTuningActiveTimeParameterIds)
               // Now, we add the AT3 active time to the (default) AT9 and AT10 active time to approximate the active time spent in automatic mode
               return new EdgeModeActivationDataLogSubService(
                  _manualActivationTotalCountParamId,
                  _automaticDynamicActivationTotalCountParamId,
                  _v1ManualAdaptiveTuningActiveTimeParameterIds
                     .Concat(_v1AutomaticAdaptiveTuningActiveTimeParameterIds));
            }

            // Passes default in place of the automatic count identifier and gives only the v1
            // manual active-time identifiers.
            return new EdgeModeActivationDataLogSubService(
               _manualActivationTotalCountParamId,
               default,
               _v1ManualAdaptiveTuningActiveTimeParameterIds);
         }

         return null;
      }
      
      private static bool IsSubServiceSupported(FittingServiceFactoryContext context)
      {
        // All three conditions must hold. ContainsKey short-circuits before the indexer, so a
        // missing key yields false. A present value must parse with bool.Parse, which accepts
        // "True" or "False" in any case and throws FormatException otherwise.
        return
            context.VirtualFittingFeatures.Any(feature => feature is IAdaptiveTuningFeature) &&
            context.ServiceDataDictionary["DataLog"].AdditionalData.ContainsKey("SupportsAdaptiveTuningTotalCountParameter") &&
            bool.Parse(context.ServiceDataDictionary["DataLog"].AdditionalData["SupportsAdaptiveTuningTotalCountParameter"]);
      }

      private static bool SupportsV2Parameters(FittingServiceFactoryContext context)
      {
         // Prefers the live metadata provider's parameter names and falls back to the virtual
         // hearing aid creation data. The null-conditional chain yields null if any link along the
         // way is missing.
         var availableParameters = context.LiveParameterMetadataProvider?.AvailableSimpleParameterNames ??
                                   context.VirtualHearingAid?.VirtualHearingAidCreationData
                                      ?.ParameterPropertyAndQuantizationAccess?.AvailableSimpleParameterNames;

         // With no parameter list at all, the context is treated as not supporting v2.
         if (availableParameters == null)
         {
            return false;
         }

         return availableParameters.Contains(_v2AdaptiveTuningActiveTimeParameterId);
      }

      private static bool SupportsAutomaticAdaptiveTuning(FittingServiceFactoryContext context)
      {
         // Uses the same ContainsKey-then-Parse pattern, so an absent key means the v1 automatic
         // identifiers are not appended.
         return
            context.ServiceDataDictionary["DataLog"].AdditionalData.ContainsKey(
               "SupportsAutomaticAdaptiveTuningTotalCountParameter") &&
            bool.Parse(context.ServiceDataDictionary["DataLog"].AdditionalData[
               "SupportsAutomaticAdaptiveTuningTotalCountParameter"]);
      }
   }
}
