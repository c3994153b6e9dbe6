/*
 * Base for model parts that raise ModelChanged carrying a MecoModelInputSource.
 */
using System;
using PRINOZO.Common.ComponentFramework;

namespace PRINOZO.Common.EAModel
{
    public interface IModelChangeNotifier
    {
        event EventHandler<ModelChangedEventArgs> ModelChanged;
    }
}
