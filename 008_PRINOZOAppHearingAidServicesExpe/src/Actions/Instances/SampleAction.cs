using System;
using System.Diagnostics;

namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Instances
{
    /// <summary>
    /// A sample instance for an ExpertAssitantAction. The method used in this action is not really called (it is mocked) but this entire class is tested to validate discovery.
    /// </summary>
    public class SampleAction : IExpertAssistantAction
    {
        #region Expert Assistant Action Properties

        /// <summary>
        /// Gets the resource key that describes this action. The action instance under test will have this action disabled so this should not be called.
        /// </summary>
        public string NameStringKey => "ExpertAssistantSampleAction";

        /// <summary>
        /// Gets resource key that describes this action undo in past tense.
        /// </summary>
        public string UndoStringKey => "ExpertAssistantSampleActionUndo";

        #endregion

        #region Expert Assistant Action Methods

        /// <summary>
        /// Attempts to apply an action to this preset. It will not apply the action and will simply return true. This method is mocked in the tests and is not really used, but it is necessary to implement anyway.
        /// </summary>
        /// <param name="presetIndex">The index of the preset to apply the action to.</param>
        /// <returns>An instance of ExpertAssistantActionResult containing the result of the action.</returns>
        public ExpertAssistantActionResult Apply(int presetIndex)
        {
            // Leaves only a trace line so tests can see the call; nothing on any device changes.
            Trace.WriteLine("Sample Action Apply");
            // An empty result is returned no matter which preset index is passed.
            return new ExpertAssistantActionResult();
        }


        /// <summary>
        /// Determine whether the action can be applied to the virtual hearing aid.
        /// </summary>
        public bool CanApply => true;

        /// <summary>
        /// Determines if we apply the action binaurally
        /// </summary>
        public bool ApplyBinaurally => true;

        /// <summary>
        /// This will always be available.
        /// </summary>
        /// <param name="presetIndex"></param>
        /// <returns></returns>
        public bool IsAvailableForPreset(int presetIndex)
        {
            //This is mocked in the tests and not really used. 
            return true;
        }

        #endregion




    }
    #region Test Classes

    /// <summary>
    /// An action marked with the ExpertAssistantTest attribute for the testing constructor. This is used instead of the SampleAction class because the double commenting might interfere with the tests.
    /// </summary>
    [ExpertAssistantTest(true)]
    public class SampleActionNoFactory : IExpertAssistantAction
    {
        #region Expert Assistant Action Properties

        /// <summary>
        /// Gets the resource key that describes this action. The action instance under test will have this action disabled so this should not be called.
        /// </summary>
        public string NameStringKey => "ExpertAssistantNoFactoryAction";

        /// <summary>
        /// Gets resource key that describes this action undo in past tense.
        /// </summary>
        public string UndoStringKey => "ExpertAssistantNoFactoryActionUndo";

        /// <summary>
        /// Determine whether the action can be applied to the virtual hearing aid.
        /// </summary>
        public bool CanApply => true;

        /// <summary>
        /// Determines if we apply the action binaurally
        /// </summary>
        public bool ApplyBinaurally => true;

        #endregion

        #region Expert Assistant Action Methods

        /// <summary>
        /// This method should not be called on this action.
        /// </summary>
        /// <param name="presetIndex">The index of the preset to apply the action to.</param>
        /// <returns>An instance of ExpertAssistantActionResult containing the result of the action.</returns>
        public ExpertAssistantActionResult Apply(int presetIndex)
        {
            // Tests must never reach Apply on this class; any call throws.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Checks to see if the action is available for the preset.
        /// </summary>
        /// <param name="presetIndex"></param>
        /// <returns></returns>
        public bool IsAvailableForPreset(int presetIndex)
        {
            // Reports every program as available so discovery can include it without needing a
            // device.
            return true;
        }

        #endregion




    }

    /// <summary>
    /// Sample action that allows me to call back to parent
    /// </summary>
    public class SampleActionWithCustomCallback : IExpertAssistantAction
    {
        #region Fields
        /// <summary>
        /// The callback from the parent is used by tests to observe navigation requests.
        /// </summary>
        private readonly Action<ExpertAssistantCustomAction> _customCallback;
        #endregion
        #region Constructor
        /// <summary>
        /// Create a new instance of the SampleActionWithCustomCallback class.
        /// </summary>
        /// <param name="customCallback">The callback to invoke when the action is applied.</param>
        public SampleActionWithCustomCallback(Action<ExpertAssistantCustomAction> customCallback)
        {
            // Stored without a null check; a null callback throws on Apply.
            _customCallback = customCallback;
        }
        #endregion
        #region Expert Assistant Action Properties

        /// <summary>
        /// Gets the resource key that describes this action
        /// </summary>
        public string NameStringKey => "ExpertAssistantSampleActionWithCustomCallback";

        /// <summary>
        /// Gets resource key that describes this action undo in past tense.
        /// </summary>
        public string UndoStringKey => "ExpertAssistantSampleActionWithCustomCallbackUndo";

        /// <summary>
        /// Determine whether the action can be applied to the virtual hearing aid.
        /// </summary>
        public bool CanApply => true;

        /// <summary>
        /// Determines if we apply the action binaurally
        /// </summary>
        public bool ApplyBinaurally => false;
        #endregion
        #region Expert Assistant Action Methods

        /// <summary>
        /// Checks if the action can be applied to the preset with the given index.
        /// </summary>
        /// <param name="presetIndex">The index of the preset to check.</param>
        /// <returns>True if the preset can be changed.</returns>
        public bool IsAvailableForPreset(int presetIndex)
        {
            // Every program is offered this step with no per-program condition.
            return true;
        }

        /// <summary>
        /// Applies the action to the preset with the given index.
        /// </summary>
        /// <param name="presetIndex">The index of the preset to apply the action to.</param>
        /// <returns>An instance of ExpertAssistantActionResult containing the result of the action.</returns>
        public ExpertAssistantActionResult Apply(int presetIndex)
        {
            // Sends the same request as the real feedback actions so tests exercise the callback
            // path.
            _customCallback(ExpertAssistantCustomAction.NavigateToFeedbackScreen);
            // An empty result follows straight after the callback returns.
            return new ExpertAssistantActionResult();
        }
        #endregion
    }

    /// <summary>
    /// A sample action whose constructor always throws, so the factory should never create an instance.
    /// </summary>
    public class SampleUnimplementedAction : IExpertAssistantAction
    {
        /// <summary>
        /// Create a new instance of the SampleUnimplementedAction class.
        /// </summary>
        public SampleUnimplementedAction()
        {
            // Throws on every construction, so any attempt to build this class fails and tests can
            // check that creation errors are handled.
            throw new NotImplementedException("This is an unimplemented class, so the factory should never create an instance.");
        }
        /// <summary>
        /// Gets the resource key that describes this action
        /// </summary>
        public string NameStringKey => "ExpertAssistantSampleUnimplementedAction";

        /// <summary>
        /// Gets resource key that describes this action undo in past tense.
        /// </summary>
        public string UndoStringKey => "ExpertAssistantSampleUnimplementedActionUndo";

        /// <summary>
        /// Applies the action to the preset with the given index.
        /// </summary>
        /// <param name="presetIndex">The index of the preset to apply the action to.</param>
        /// <returns>An instance of ExpertAssistantActionResult containing the result of the action.</returns>
        public ExpertAssistantActionResult Apply(int presetIndex)
        {
            // Cannot be reached, since the constructor always throws first.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Determine whether the action can be applied to the virtual hearing aid.
        /// </summary>
        public bool CanApply => true;

        /// <summary>
        /// Determines if we apply the action binaurally
        /// </summary>
        public bool ApplyBinaurally => true;
        /// <summary>
        /// Checks if the action can be applied to the preset with the given index.
        /// </summary>
        /// <param name="presetIndex">The index of the preset to check.</param>
        /// <returns>True if the preset can be changed.</returns>
        public bool IsAvailableForPreset(int presetIndex)
        {
            // Never reached on a real instance for the same reason.
            return true;
        }
    }
    #endregion
}
