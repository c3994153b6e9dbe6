/*
 * Base for decorators that hold a fitting controller and, optionally, a director. Subclasses
 * override Decorate, UnDecorate and OnDirectorChanged, which do nothing here. State reads the
 * controller's model on each access.
 */
using ProFit.Application.FittingLogicCore;
using ProFit.Application.Main.Directors;
using ProFit.Application.MVC;

namespace ProFit.Application.Main;

public class FittingDecoratorBase : IDisposable
{
    private FittingDirector _Director;
    private ProFitFittingController _Controller;

    public FittingDecoratorBase(FittingDirector director)
    {
        _Director = director;
        _Controller = director.Controller;
    }

    /// <summary>
    /// The director stays null here until ResetDirector is called, so subclasses must allow a null
    /// BaseDirector.
    /// </summary>
    public FittingDecoratorBase(ProFitFittingController controller)
    {
        _Controller = controller;
        _Director = null;
    }

    /// <summary>
    /// Replaces only the director and then notifies subclasses; the controller from construction is
    /// kept.
    /// </summary>
    public void ResetDirector(FittingDirector director)
    {
        _Director = director;
        OnDirectorChanged();
    }

    protected virtual void OnDirectorChanged()
    {
    }

    protected FittingDirector BaseDirector
    {
        get { return _Director; }
    }

    protected ProFitFittingController Controller
    {
        get { return _Controller; }
    }

    protected FittingModel State => _Controller.Model;

    public virtual void Decorate()
    {
    }

    public virtual void UnDecorate()
    {
    }

    /// <summary>
    /// Clears only the director; the controller reference stays set.
    /// </summary>
    public virtual void Dispose()
    {
        _Director = null;
    }
}
