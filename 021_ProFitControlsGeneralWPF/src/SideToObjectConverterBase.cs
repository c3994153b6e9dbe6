/*
 * Generic base that maps a FittingSide or Side to one of four configured values. Derived
 * converters only set these values in their constructors. TrySelectObjectToConvert does the
 * lookup, and Convert turns a missing selection into UnsetValue. The protected helper is shared so
 * that subclasses can post-process the chosen value.
 */
using System;
using System.Windows;
using System.Windows.Data;
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Framework.Components;

namespace ProFit.Controls.General.WPF
{
    public abstract class SideToObjectConverterBase<T> : IValueConverter
    {
        public T OnBinaural { get; set; }
        public T OnLeft { get; set; }
        public T OnNone { get; set; }
        public T OnRight { get; set; }

        /// <summary>
        /// The setter writes both Left and Right. The getter reports only OnLeft, so it can differ
        /// from OnRight if OnRight is changed later.
        /// </summary>
        public T OnMonaural
        {
            get => OnLeft;
            set
            {
                OnLeft = value;
                OnRight = value;
            }
        }

        public virtual object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (TrySelectObjectToConvert(value, out var fittingSide))
            {
                // A null reference-type selection gives UnsetValue. A value type such as bool is
                // boxed and is never null.
                return (object)fittingSide ?? DependencyProperty.UnsetValue;
            }

            return DependencyProperty.UnsetValue;
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns true for any FittingSide or Side, even one that maps to OnNone. It returns false
        /// with default(T) only for other types.
        /// </summary>
        protected bool TrySelectObjectToConvert(object value, out T sideValue)
        {
            if (value is FittingSide fittingSideComponent)
            {
                switch (fittingSideComponent)
                {
                    case FittingSide.Right:
                        sideValue = OnRight;
                        break;

                    case FittingSide.Left:
                        sideValue = OnLeft;
                        break;

                    case FittingSide.Binaural:
                        sideValue = OnBinaural;
                        break;

                    // None, Undefined and any FittingSide not listed all map to OnNone.
                    case FittingSide.None:
                        sideValue = OnNone;
                        break;

                    case FittingSide.Undefined:
                        sideValue = OnNone;
                        break;

                    default:
                        sideValue = OnNone;
                        break;
                }

                return true;
            }
            else if (value is Side sideState)
            {
                // Side values other than Left and Right map to OnNone, so a Side never selects
                // OnBinaural.
                switch (sideState)
                {
                    case Side.Left:
                        sideValue = OnLeft;
                        break;

                    case Side.Right:
                        sideValue = OnRight;
                        break;

                    case Side.None:
                        sideValue = OnNone;
                        break;

                    default:
                        sideValue = OnNone;
                        break;
                }

                return true;
            }

            sideValue = default;
            return false;
        }
    }
}
