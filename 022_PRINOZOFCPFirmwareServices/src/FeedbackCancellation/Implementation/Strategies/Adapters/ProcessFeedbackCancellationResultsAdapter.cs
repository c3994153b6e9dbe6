/*
 * Exposes feedback-cancellation result processing state through injected delegates instead of
 * stored values. Each flag, delay and filter property calls its getter or setter delegate at the
 * moment of access, so reads see the owner's current values and writes go straight to the owner.
 * Serializer, parameter access and the legacy refresh command are produced by their factories on
 * every read. Only Inputs and PostFbcParameters are held by the adapter itself, and Calculations
 * hands back the calc delegate, which turns an adapter into MaxStableGainResults.
 */
using System;
using PRINOZO.Common.Serialization.Parameters;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Interfaces;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Protocols.Commands;

namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Strategies.Adapters
{
    public class ProcessFeedbackCancellationResultsAdapter<T> : IProcessFeedbackCancellationResultsAdapter<T>
    {
        private readonly Func<IParameterSerializer<T>> serializer;
        private readonly Func<IDigitalParameterAccess> parameterAccess;
        private readonly Func<ILegacyRefreshMemoryCommand> reloadMemoryOnDeviceCommand;
        /// <summary>
        /// This calculation delegate takes an adapter of this interface and returns
        /// MaxStableGainResults; the class only stores and exposes it and never invokes it.
        /// </summary>
        private readonly Func<IProcessFeedbackCancellationResultsAdapter<T>,MaxStableGainResults> calc;
        private readonly Func<bool> getFBCInitializationComplete;
        private readonly Action<bool> setFBCInitializationComplete;
        private readonly Func<int> getCalFBCFilterDelay;
        private readonly Action<int> setCalFBCFilterDelay;
        private readonly Func<bool> getFeedbackCancellerAutoDelayEnable;
        private readonly Action<bool> setFeedbackCancellerAutoDelayEnable;
        private readonly Func<bool> getFBCInitAttempted;
        private readonly Action<bool> setFBCInitAttempted;
        private readonly Func<int> getJMAWeightShift;
        private readonly T postFbcParameters;
        private readonly Func<double[]> getCalFbcStaticFilter;
        private readonly Func<double[]> getCalDirFbcStaticFilter;
        private readonly Func<double[]> getFbcmsgOmniOff;
        private readonly Func<double[]> getFbcmsgOmniOn;
        private readonly Func<double[]> getFbcmsgDirOff;
        private readonly Func<double[]> getFbcmsgDirOn;
        private readonly Action<double[]> setCalFbcStaticFilter;
        private readonly Action<double[]> setCalDirFbcStaticFilter;
        private readonly Action<double[]> setFbcmsgOmniOff;
        private readonly Action<double[]> setFbcmsgOmniOn;
        private readonly Action<double[]> setFbcmsgDirOff;
        private readonly Action<double[]> setFbcmsgDirOn;

        /// <summary>
        /// Parameters come as getter and setter pairs in an order that differs from the field
        /// declarations. Many share a type (six double[] pairs, three bool pairs), so swapping two
        /// arguments compiles but wires a property to the wrong value. No argument is checked for
        /// null, so a null delegate fails only when its property is first used.
        /// </summary>
        public ProcessFeedbackCancellationResultsAdapter(Func<IParameterSerializer<T>> serializer, Func<IDigitalParameterAccess> parameterAccess, Func<ILegacyRefreshMemoryCommand> reloadMemoryOnDeviceCommand, Func<IProcessFeedbackCancellationResultsAdapter<T>, MaxStableGainResults> calc, MaxStableGainInputs inputs, T postFbcParameters, Func<bool> getFbcInitializationComplete, Action<bool> setFbcInitializationComplete, Func<int> getCalFbcFilterDelay, Action<int> setCalFbcFilterDelay, Func<bool> getFeedbackCancellerAutoDelayEnable, Action<bool> setFeedbackCancellerAutoDelayEnable, Func<bool> getFbcInitAttempted, Action<bool> setFbcInitAttempted, Func<int> getJmaWeightShift, Func<double[]> getCalFbcStaticFilter, Action<double[]> setCalFbcStaticFilter, Func<double[]> getCalDirFbcStaticFilter, Action<double[]> setCalDirFbcStaticFilter, Func<double[]> getFbcmsgOmniOff, Action<double[]> setFbcmsgOmniOff, Func<double[]> getFbcmsgOmniOn, Action<double[]> setFbcmsgOmniOn, Func<double[]> getFbcmsgDirOff, Action<double[]> setFbcmsgDirOff, Func<double[]> getFbcmsgDirOn, Action<double[]> setFbcmsgDirOn)
        {
            this.serializer = serializer;
            this.parameterAccess = parameterAccess;
            this.reloadMemoryOnDeviceCommand = reloadMemoryOnDeviceCommand;
            this.calc = calc;
            Inputs = inputs;
            this.postFbcParameters = postFbcParameters;
            this.getFBCInitializationComplete = getFbcInitializationComplete;
            this.setFBCInitializationComplete = setFbcInitializationComplete;
            this.getCalFBCFilterDelay = getCalFbcFilterDelay;
            this.setCalFBCFilterDelay = setCalFbcFilterDelay;
            this.getFeedbackCancellerAutoDelayEnable = getFeedbackCancellerAutoDelayEnable;
            this.setFeedbackCancellerAutoDelayEnable = setFeedbackCancellerAutoDelayEnable;
            this.getFBCInitAttempted = getFbcInitAttempted;
            this.setFBCInitAttempted = setFbcInitAttempted;
            this.getJMAWeightShift = getJmaWeightShift;
            this.getCalFbcStaticFilter = getCalFbcStaticFilter;
            this.getCalDirFbcStaticFilter = getCalDirFbcStaticFilter;
            this.getFbcmsgOmniOff = getFbcmsgOmniOff;
            this.getFbcmsgOmniOn = getFbcmsgOmniOn;
            this.getFbcmsgDirOff = getFbcmsgDirOff;
            this.getFbcmsgDirOn = getFbcmsgDirOn;
            this.setCalFbcStaticFilter = setCalFbcStaticFilter;
            this.setCalDirFbcStaticFilter = setCalDirFbcStaticFilter;
            this.setFbcmsgOmniOff = setFbcmsgOmniOff;
            this.setFbcmsgOmniOn = setFbcmsgOmniOn;
            this.setFbcmsgDirOff = setFbcmsgDirOff;
            this.setFbcmsgDirOn = setFbcmsgDirOn;
        }

        /// <summary>
        /// The factory is called again on each access; whether it yields the same instance is up to
        /// the factory.
        /// </summary>
        public IParameterSerializer<T> Serializer => serializer();

        public IDigitalParameterAccess ParameterAccess => parameterAccess();

        public ILegacyRefreshMemoryCommand LegacyRefreshMemoryCommand => reloadMemoryOnDeviceCommand();

        /// <summary>
        /// Returns the stored delegate without calling it; the caller invokes it to run the
        /// calculation.
        /// </summary>
        public Func<IProcessFeedbackCancellationResultsAdapter<T>, MaxStableGainResults> Calculations => calc;

        /// <summary>
        /// This is the one mutable value stored in the adapter rather than forwarded, and it starts
        /// as the inputs passed to the constructor.
        /// </summary>
        public MaxStableGainInputs Inputs { get; set; }

        /// <summary>
        /// The getter and setter go to separate delegates, so a value written here is only read
        /// back if the owner's getter and setter refer to the same storage.
        /// </summary>
        public bool FBCInitializationComplete
        {
            get => getFBCInitializationComplete();
            set => setFBCInitializationComplete(value);
        }

        public int CalFBCFilterDelay
        {
            get => getCalFBCFilterDelay();
            set => setCalFBCFilterDelay(value);
        }

        public bool FeedbackCancellerAutoDelayEnable
        {
            get => getFeedbackCancellerAutoDelayEnable();
            set => setFeedbackCancellerAutoDelayEnable(value);
        }

        public bool FBCInitAttempted
        {
            get => getFBCInitAttempted();
            set => setFBCInitAttempted(value);
        }

        /// <summary>
        /// Filter and MSG arrays pass through exactly as the delegates return or accept them; the
        /// adapter neither copies them nor checks their length.
        /// </summary>
        public double[] CalFBCStaticFilter
        {
            get => getCalFbcStaticFilter();
            set => setCalFbcStaticFilter(value);
        }

        public double[] CalDirFBCStaticFilter
        {
            get => getCalDirFbcStaticFilter();
            set => setCalDirFbcStaticFilter(value);
        }

        public double[] FBCMSGOmniOff
        {
            get => getFbcmsgOmniOff();
            set => setFbcmsgOmniOff(value);
        }

        public double[] FBCMSGOmniOn
        {
            get => getFbcmsgOmniOn();
            set => setFbcmsgOmniOn(value);
        }

        public double[] FBCMSGDirOff
        {
            get => getFbcmsgDirOff();
            set => setFbcmsgDirOff(value);
        }

        public double[] FBCMSGDirOn
        {
            get => getFbcmsgDirOn();
            set => setFbcmsgDirOn(value);
        }

        /// <summary>
        /// This value is fixed at construction and, unlike the other values, has no setter and no
        /// delegate behind it.
        /// </summary>
        public T PostFbcParameters => postFbcParameters;

        /// <summary>
        /// This property is read-only because there is no setter delegate, so the weight shift
        /// can't be changed through this adapter.
        /// </summary>
        public int JMAWeightShift => getJMAWeightShift();
    }
}
