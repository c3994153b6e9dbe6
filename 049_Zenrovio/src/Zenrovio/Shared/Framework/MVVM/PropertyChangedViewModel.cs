/*
 * A concrete subclass of BaseNotifyPropertyChanged with no members; ButtonViewModel derives from
 * it.
 */
namespace Zenrovio.Shared.Framework.MVVM
{
    public class PropertyChangedViewModel : BaseNotifyPropertyChanged
    {
    }

}
