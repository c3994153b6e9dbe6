/*
 * Keeps a list-of-tones acoustic parameter in step with two child providers, one holding a list of
 * frequencies and one holding a list of levels. A change in either child rebuilds the tone list by
 * index and sets it on this provider. A change to this provider writes its tones' levels and
 * frequencies back to the children. The _isUpdatingChildren flag makes child events raised during
 * that write-back return without rebuilding.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using PRINOZO.VirtualFitting.Features.Framework.ValueTranslators;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders
{
    public class ToneCollectionParameterValueProvider : AcousticParameterValueProvider<IReadOnlyList<Tone>>
    {
        #region fields
        private readonly IParameterValueProvider<IReadOnlyList<int>> _freqPvp;
        private readonly IParameterValueProvider<IReadOnlyList<double>> _levelPvp;
        private bool _isUpdatingChildren;

        #endregion

        public ToneCollectionParameterValueProvider(ISerializationTransactionFactory serializationTransactionFactory, IDeserializationNotifier deserializationNotifier, IParameterValueProvider<IReadOnlyList<int>> freqPvp, IParameterValueProvider<IReadOnlyList<double>> levelPvp, string name) : base(serializationTransactionFactory, deserializationNotifier, name)
        {
            _freqPvp = freqPvp;
            _levelPvp = levelPvp;

            levelPvp.ParameterValueChanged += childPvp_ParameterValueChanged;
            freqPvp.ParameterValueChanged += childPvp_ParameterValueChanged;
        }

        #region event handlers
        private void childPvp_ParameterValueChanged(object sender, EventArgs e)
        {
            if (_isUpdatingChildren)
                return;
            // Both lists must be set, and tones are paired by index up to the frequency count. For
            // example, frequencies [500, 1000] and levels [60.0, 65.0] give tones (500, 60.0) and
            // (1000, 65.0).
            if (_freqPvp.ParameterValue != null && _levelPvp.ParameterValue != null)
            {
                List<Tone> value = new List<Tone>();
                for (int i = 0; i < _freqPvp.ParameterValue.Count; i++)
                    value.Add(new Tone(_freqPvp.ParameterValue[i], _levelPvp.ParameterValue[i]));

                SetParameterValueFromObject(value);
            }
        }

        #endregion

        #region ParameterValueProviderBase<IReadOnlyList<Tone>>
        protected override void OnParameterValueChanged(IAcousticValuePair<IReadOnlyList<Tone>> originalValue)
        {
            base.OnParameterValueChanged(originalValue);

            // Update the child parameter value providers.
            IReadOnlyList<Tone> tones = ParameterValue.AcousticValue;

            _isUpdatingChildren = true;
            try
            {
                // Levels are written before frequencies. Any child change event raised by these
                // writes is turned into a no-op by the flag, which finally clears even if a write
                // throws.
                _levelPvp.ParameterValue = tones.SelectToReadOnlyList(t => t.Level);
                _freqPvp.ParameterValue = tones.SelectToReadOnlyList(t => t.Frequency);
            }
            finally
            {
                _isUpdatingChildren = false;
            }
        }
        #endregion
    }
}
