using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace Zenrovio.Shared.Framework.MVVM
{
    /// <summary>
    /// Base for notifying view models. Setters go through SetProperty so PropertyChanged fires only
    /// when the stored value actually changes.
    /// </summary>
    public abstract class BaseNotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        ///  Sets the property of a variable that contains the property value.
        ///  'storage' contains a reference to the underlying variable that contains the value.
        ///  'value' contains the new value that will be set on storage if they are different.
        ///  Also takes the name of the property that is being set.
        ///  If it is different it will notify the subscribers of the property changed event of the new value.
        /// </summary>
        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            // object.Equals decides, so equal values or two nulls return false and raise nothing.
            if (Equals(storage, value))
            {
                return false;
            }

            storage = value;
            // The field is written before notifying, so handlers that read the property see the
            // new value.
            OnPropertyChanged(propertyName);
            return true;
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The forms that name the property by a lambda, such as () => Caption.
        /// </summary>
        protected bool SetProperty<T>(ref T storage, T value, Expression<Func<T>> property)
        {
            return SetProperty(ref storage, value, GetPropertyName(property));
        }

        /// <summary>
        /// The form that names the property by a lambda over the view model, such as m => m.IsDirty,
        /// called from the property's setter: the setter's name is the property's.
        /// </summary>
        protected bool SetProperty<T, TModel>(ref T storage, T value, ExpressionEvaluator<TModel> property, [CallerMemberName] string propertyName = null)
        {
            return SetProperty(ref storage, value, propertyName);
        }

        protected void OnPropertyChanged<T>(Expression<Func<T>> property)
        {
            OnPropertyChanged(GetPropertyName(property));
        }

        protected void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            RaisePropertyChanged(GetPropertyName(property));
        }

        private static string GetPropertyName<T>(Expression<Func<T>> property)
        {
            return property.Body is MemberExpression member
                ? member.Member.Name
                : throw new ArgumentException("The expression must name a property, as in () => Name.", nameof(property));
        }
    }

}
