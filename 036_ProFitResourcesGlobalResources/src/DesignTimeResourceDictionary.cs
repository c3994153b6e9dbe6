/*
 * ResourceDictionary whose Source setter is ignored outside design mode, so a dictionary merged
 * only for designer previews stays empty at runtime.
 */
using System;
using System.Windows;

namespace ProFit.Resources.GlobalResources;

public class DesignTimeResourceDictionary : ResourceDictionary
{
    public new Uri Source
    {
        get
        {
            return base.Source;
        }

        set
        {
            // the source is only applied in design mode
            if (!WpfDesignerUtilities.IsInDesignMode())
            {
                return;
            }

            base.Source = value;
        }
    }
}
