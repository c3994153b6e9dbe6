/*
 * Builds the full complaint catalogue for one IVirtualHearingAid by reflection over its own
 * assembly, in three passes that must run in this order. Action factories run first, then
 * complaint factories that look actions up by type, then category factories that look complaints
 * up by factory type. Every concrete type that implements a factory interface and passes
 * ExpertAssistantTestAttribute.Include is instantiated through a public parameterless constructor.
 * One ExpertAssistantFilter is shared by all complaints. ComplaintFilter exposes it, so setting a
 * value updates the Include flag of every complaint and category.
 */
using PRINOZO.Resources;
using PRINOZO.VirtualFitting.HearingAid;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.App.HearingAid.Services.ExpertAssistant
{
    public class ExpertAssistantService
    {
        internal const string NonAutomatedActionResultStringKey = nameof(DORMEREX2StringKeys.PFS_UI_Fitting_ExpertAssistant_NoSoftwareActionAvailable);
        internal const string AlreadySetActionResultStringKey = nameof(DORMEREX2StringKeys.Fitting_ExpertAssistant_ExpertAssistantManager_NoFurtherAdjustments);
        internal const string DisabledActionResultStringKey = nameof(DORMEREX2StringKeys.Fitting_ExpertAssistant_ExpertAssistantManager_NoSoftwareActionAvailable);

        public ExpertAssistantService(IVirtualHearingAid vha, Action<ExpertAssistantCustomAction> CustomCallback)
            : this(vha, CustomCallback, false, false)
        { }

        public ExpertAssistantService(IVirtualHearingAid vha, Action<ExpertAssistantCustomAction> CustomCallback, bool includeSamples, bool includeErrorSamples)
        {
            _filter = new ExpertAssistantFilter();
            // The field already defaults to null, so this assignment raises no event, and every
            // complaint with actions starts included.
            _filter.ExpertAssistantComplaintFilter = null;

            List<IExpertAssistantCategory> categories = new List<IExpertAssistantCategory>();
            List<IExpertAssistantComplaint> complaints = new List<IExpertAssistantComplaint>();

            Dictionary<Type, IExpertAssistantComplaint> complaintByFactory = new Dictionary<Type, IExpertAssistantComplaint>();
            Dictionary<Type, IExpertAssistantAction> actionByFactory = new Dictionary<Type, IExpertAssistantAction>();

            foreach (Type type in typeof(ExpertAssistantService).Assembly.GetTypes().Where(f => !f.IsAbstract && ExpertAssistantTestAttribute.Include(f,includeSamples, includeErrorSamples) && f.GetInterfaces().Any(i => i == typeof(IExpertAssistantActionFactory))))
            {
                // A factory type without a public parameterless constructor makes GetConstructor
                // return null, and the Invoke call then throws.
                var factory = (IExpertAssistantActionFactory)type.GetConstructor(Array.Empty<Type>()).Invoke(Array.Empty<object>());

                var action = factory.CreateAction(vha, CustomCallback);

                // Actions are keyed by their InstanceType, which complaint factories use with
                // AddAction. Two factories reporting the same InstanceType make Add throw
                // ArgumentException.
                actionByFactory.Add(factory.InstanceType, action);
            }

            foreach (Type type in typeof(ExpertAssistantService).Assembly.GetTypes().Where(f => !f.IsAbstract && ExpertAssistantTestAttribute.Include(f, includeSamples, includeErrorSamples) && f.GetInterfaces().Any(i => i == typeof(IExpertAssistantComplaintFactory))))
            {
                var factory = (IExpertAssistantComplaintFactory)type.GetConstructor(Array.Empty<Type>()).Invoke(Array.Empty<object>());

                var complaint = factory.CreateComplaint(actionByFactory, _filter);

                if (complaint != null && complaint.Actions.Count > 0)
                {
                    complaints.Add(complaint);
                }
                else
                {
                    // Empty complaints are still recorded, but as null, so AddComplaint can tell a
                    // skipped complaint from a factory that was never registered.
                    complaint = null;
                }

                complaintByFactory.Add(type, complaint);
            }

            foreach (Type type in typeof(ExpertAssistantService).Assembly.GetTypes().Where(f => !f.IsAbstract && ExpertAssistantTestAttribute.Include(f, includeSamples, includeErrorSamples) && f.GetInterfaces().Any(i => i == typeof(IExpertAssistantCategoryFactory))))
            {
                var factory = (IExpertAssistantCategoryFactory)type.GetConstructor(Array.Empty<Type>()).Invoke(Array.Empty<object>());

                var category = factory.CreateCategory(complaintByFactory);

                if (category != null && category.Complaints.Count > 0)
                {
                    categories.Add(category);
                }
            }

            this.Complaints = complaints;
            this.Categories = categories;
        }

        private readonly ExpertAssistantFilter _filter;

        /// <summary>
        /// Setting this raises the filter's PropertyChanged, which each complaint handles to
        /// recompute its Include. Categories follow through the complaints' own events.
        /// </summary>
        public ExpertAssistantComplaintFilter? ComplaintFilter
        {
            get => _filter.ExpertAssistantComplaintFilter;
            set => _filter.ExpertAssistantComplaintFilter = value;
        }

        public IReadOnlyList<IExpertAssistantComplaint> Complaints { get; set; }

        public IReadOnlyList<IExpertAssistantCategory> Categories { get; set; }
    }
}
