/*
 * Keeps a single-tone acoustic parameter in step with a frequency child and a level child. A
 * change in either child builds a Tone from both current values and sets it here. A change here
 * writes the tone's level and frequency back to the children, level first.
 */
using System;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders
{
    public class ToneParameterValueProvider : AcousticParameterValueProvider<Tone>
    {
        #region fields
        private readonly IParameterValueProvider<int> _freqPvp;
        private readonly IParameterValueProvider<double> _levelPvp;
        #endregion

        public ToneParameterValueProvider(ISerializationTransactionFactory serializationTransactionFactory, IDeserializationNotifier deserializationNotifier, IParameterValueProvider<int> freqPvp, IParameterValueProvider<double> levelPvp, string name) : base(serializationTransactionFactory, deserializationNotifier, name)
        {
            _freqPvp = freqPvp;
            _levelPvp = levelPvp;

            levelPvp.ParameterValueChanged += childPvp_ParameterValueChanged;
            freqPvp.ParameterValueChanged += childPvp_ParameterValueChanged;
        }

        #region event handlers
        private void childPvp_ParameterValueChanged(object sender, EventArgs e)
        {
            // Both children are read each time, so a change to one pairs with the other's existing
            // value. For example, frequency changed to 2000 with level 70.0 gives Tone(2000,
            // 70.0).
            SetParameterValueFromObject(new Tone(_freqPvp.ParameterValue, _levelPvp.ParameterValue));
        }
        #endregion

        #region ParameterValueProviderBase<Tone>
        protected override void OnParameterValueChanged(IAcousticValuePair<Tone> originalValue)
        {
            base.OnParameterValueChanged(originalValue);

            // Update the child parameter value providers.
            Tone tone = ParameterValue.AcousticValue;

            _levelPvp.ParameterValue = tone.Level;
            _freqPvp.ParameterValue = tone.Frequency;
        }
        #endregion
    }
}
