/*
 * A dialog window whose content is driven by a ProgrammerSelectionDirector. The director is shown
 * once on first initialization, but not in the designer, and is hidden when the window closes.
 */
using System;
using System.ComponentModel;
using ProFit.Application.Main.Directors.Wpf;

namespace ProFit.Application.Main.Dialogs;


public class ProgrammerSelectionDialog : WPFDialog
{
    private bool _Initialized;

    public ProgrammerSelectionDialog()
    {
        Director = new ProgrammerSelectionDirector(this);
        DataTrackingKey = "ProgrammerSelection";
        ShowSystemMenu = false;
    }

    private ProgrammerSelectionDirector Director { get; set; }


    protected override void OnInitialized(EventArgs e)
    {
        base.OnInitialized(e);
        // The flag ensures repeated initialization shows the director only once.
        if (_Initialized)
        {
            return;
        }

        if (!DesignerProperties.GetIsInDesignMode(this))
        {
            Director.Show();
        }

        _Initialized = true;
    }

    protected override void OnClosed(EventArgs e)
    {
        Director.Hide();
        base.OnClosed(e);
    }
}
