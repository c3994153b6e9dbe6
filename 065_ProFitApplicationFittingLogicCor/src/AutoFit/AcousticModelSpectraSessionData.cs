using ProFit.Application.FittingLogicCore.Managers;
using ProFit.Framework.Components;
using ProFit.Framework.Components.Xml;
using System.Linq;
using System.Xml.Serialization;

namespace ProFit.Application.FittingLogicCore.AutoFit
{
   /// <summary>
   /// Holds data pertaining to the portion of Auto Fit session saving and retrieving that handles acoustic model updates data.
   /// </summary>
   public class AcousticModelSpectraSessionData
   {
      /// <summary>
      /// True, if the saved AcousticModelSpectraSessionData holds valid data (data wasn't collected when a valid acoustic model update wasn't possible),
      /// false otherwise.
      /// </summary>
      [XmlElement("IsAcousticUpdateDataValid")]
      public bool IsAcousticUpdateDataValid { get; init; }

      /// <summary>
      /// True, if an <see cref="AcousticModelUpdateData"/> object was created during Auto Fit when this data tuple was saved, false otherwise.
      /// </summary>
      [XmlElement("HasAcousticModelUpdate")]
      public bool HasAcousticModelUpdate { get; init; }

      /// <summary>
      /// The original average response from when the session was initialized, for when this data tuple was saved, or null, if <see cref="HasAcousticModelUpdate"/>
      /// is false.
      /// </summary>
      [XmlElement("OriginalAverageResponse")]
      public SerializableSpectrum? OriginalAverageResponse { get; init; }

      /// <summary>
      /// The average response for when the session was first created or restored from an earlier save, for when this data tuple was saved, or null if 
      /// <see cref="HasAcousticModelUpdate"/> is false.
      /// </summary>
      [XmlElement("PreAdjustmentAverageResponse")]
      public SerializableSpectrum? PreAdjustmentAverageResponse { get; init; }

      /// <summary>
      /// The average response from the session's <see cref="AcousticModelUpdateHistory"/> log;
      /// this response will differ from the pre-update average response if the session underwent Reset Auto Fit or Repeat Measure After Side Swap.
      /// </summary>
      [XmlElement("PostAdjustmentAverageResponse")]
      public SerializableSpectrum? PostAdjustmentAverageResponse { get; init; }

      /// <summary>
      /// A null manager gives a record marked invalid with no spectra, which ApplyToManager later
      /// ignores.
      /// </summary>
      public static AcousticModelSpectraSessionData CreateFromManager(AcousticModelUpdateDataManager? dataManager)
      {
         if (dataManager == null)
         {
            return new()
            {
               IsAcousticUpdateDataValid = false,
               HasAcousticModelUpdate = false,
               OriginalAverageResponse = null,
               PreAdjustmentAverageResponse = null,
               PostAdjustmentAverageResponse = null
            };
         }

         // Any manager counts as valid, whether or not HasUpdate is true; the three spectra are
         // always converted.
         return new()
         {
            IsAcousticUpdateDataValid = true,
            OriginalAverageResponse = SerializableSpectrum.FromSpectrum(dataManager.OriginalAverageResponse),
            PreAdjustmentAverageResponse = SerializableSpectrum.FromSpectrum(dataManager.PreAdjustmentAverageResponse),
            PostAdjustmentAverageResponse = SerializableSpectrum.FromSpectrum(dataManager.PostAdjustmentAverageResponse),
            HasAcousticModelUpdate = dataManager.HasUpdate
         };
      }

      public void ApplyToManager(AcousticModelUpdateDataManager? manager, bool isFromRetrievedSession)
      {
         // An invalid record or a missing manager leaves the manager unchanged, so restoring an
         // empty session has no effect.
         if (!IsAcousticUpdateDataValid || manager == null)
         {
            return;
         }

         // The null-forgiving operators depend on valid records always having all three spectra,
         // as CreateFromManager produces them.
         manager.LoadPreviousState(
            OriginalAverageResponse!.ToSpectrum(),
            PreAdjustmentAverageResponse!.ToSpectrum(),
            PostAdjustmentAverageResponse!.ToSpectrum(),
            HasAcousticModelUpdate,
            isFromRetrievedSession);
      }
   }
}
