/*
 * A fitting dialog that hands its content to a FittingDirector. The director must be assigned
 * before the window initializes, because OnInitialized calls Director.Show. It is shown once on
 * first initialization, hidden on close, and disposed by Dispose, which also sets IsDisposed.
 */
using System;
using Shared.Framework.MVVM;
using ProFit.Application.Main.Directors;
using ProFit.Application.MVC;

namespace ProFit.Application.Main.Dialogs;

public class WPFFittingDialog : WPFDialog
{
    #region Fields and Constants
    private bool _initialized;
    #endregion

    /// <summary>
    /// Init
    /// </summary>
    public WPFFittingDialog(ProFitFittingController controller)
    {
        Controller = controller;
        ShowSystemMenu = false;
        RequiresForceClose = true;
    }

    public bool IsFeatureAvailable(FittingFeatures feature)
    {
        // Needs Director to be set; the answer comes entirely from the director.
        return Director.IsFeatureAvailable(feature);
    }

    public ProFitFittingController Controller { get; private set; }

    public bool IsDisposed { get; private set; }

    public void Dispose() 
    { 
        IsDisposed = true; 
        Director.Dispose();
    }
	
    #region WPFAbstractDialog Members
    public object Result {get;set;}

    public FittingDirector Director { get; set; }
    
    protected override void OnInitialized(EventArgs e)
    {
        base.OnInitialized(e);
        // Guards against showing the director twice if initialization repeats.
        if(_initialized) 
        {
            return;
        }

        Director.Show();

        _initialized = true;
    }

    protected override void OnClosed(EventArgs e)
    {
        Director.Hide();
        base.OnClosed(e);
    }
    #endregion

    
    public bool Aborted { get; set; }

}
