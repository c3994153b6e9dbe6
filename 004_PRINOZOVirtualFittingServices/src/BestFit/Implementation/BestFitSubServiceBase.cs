using System;
using System.Collections.Generic;

using PRINOZO.Common.ComponentFramework.Utils;

using PRINOZO.VirtualFitting.ComponentFramework.Data;

using PRINOZO.VirtualFitting.Services.Framework;



namespace PRINOZO.VirtualFitting.Services.BestFit.Implementation

{
    // When creating new sub services, extend this class.
    public abstract class BestFitSubServiceBase : ISortableByType, IBestFitSubService
    {

        /// <summary>
        /// Sets one preset's defaults for this feature. bestFitSideContext tells whether the side
        /// is monaural, or the first or second side of a binaural fitting.
        /// </summary>
        public abstract void ApplyBestFitSingle(int presetIndex, ITarget target, PatientAgeGroup patientAgeGroup, BestFitSideContext bestFitSideContext, BestFitPreferences preferences);



        /// <summary>
        /// Null means no ordering constraint relative to other sub-services.
        /// </summary>
        public virtual IReadOnlyList<Type> NeedsToRunAfter => null;



        /// <summary>
        /// Some features (Double-talker NR for example) need to run on all presets since Dynamic modes apply to all memories.
        /// </summary>
        public virtual void ApplyBestFitAll(int starNormalPresetIndex, IReadOnlyCollection<int> affectedPresetIndexes, ITarget target, PatientAgeGroup patientAgeGroup, BestFitSideContext bestFitSideContext, BestFitPreferences preferences)

        {

            // By default affectedPresetIndexes is ignored and only the star Normal preset is
            // fitted. Override to also change the other memories.
            ApplyBestFitSingle(starNormalPresetIndex, target, patientAgeGroup, bestFitSideContext, preferences);

        }

    }

}
