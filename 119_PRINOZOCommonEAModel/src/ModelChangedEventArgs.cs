/*
 * Event data for ModelChanged naming the affected input source, which defaults to Global when
 * omitted.
 */
using System;

namespace PRINOZO.Common.EAModel
{
    public class ModelChangedEventArgs : EventArgs
    {
        public ModelChangedEventArgs(MecoModelInputSource modelInputSource = MecoModelInputSource.Global)
        {
            ModelInputSource = modelInputSource;
        }

        public MecoModelInputSource ModelInputSource { get; }
    }
}
