using System;
using System.Windows;
using System.Windows.Data;
using System.Collections.Generic;
using System.Linq;
using ProFit.Controls.General.WPF.FeatureAnimations;
using ProFit.Controls.General.WPF;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Framework.Components;
using PRINOZO.VirtualFitting.Features.Directionality;
using DirectionalityMode = PRINOZO.VirtualFitting.Features.Directionality.DirectionalityMode;

namespace ProFit.Application.FittingViews.AcousticAnalyzer
{
    /// <summary>
    /// Converts a directionality option choice to its directionality animation.
    /// </summary>
    public class DirectionalityModeOptionToAnimationConverter : IValueConverter
    {
        /// <summary>
        /// Converts a DirectionalityMode to an omni or directional graphic.
        /// </summary>
        /// <param name="value">The DirectionalityMode</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">Not used.</param>
        /// <param name="culture">Not used.</param>
        /// <returns>An omni or directional graphic.</returns>
        public object Convert(
            object value,
            Type targetType,
            object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Gets options based on the visible side
            // One visible side for monaural fitting and two for binaural fitting
            var opt = value as NGIOptionAdjustmentChoice<DirectionalityMode>;

            // Any value that is not an option choice yields no animation instead of an exception.
            if (opt == null)
            {
                return DependencyProperty.UnsetValue;
            }

            var currentInstrumentSide = opt.Side;

            NGIOptionAdjustmentChoice<DirectionalityMode> optionAdjustmentChoice;

            // switch the flow based on the side
            switch (currentInstrumentSide)
            {
                case FittingSide.Left:
                case FittingSide.Right:
                    optionAdjustmentChoice = opt;
                    break;
                case FittingSide.Binaural:
                    // For a binaural choice the right side is tried before the left, and the first
                    // enabled one drives the animation.
                    var binaraulOptionAdjustChoice = value as BinauralOptionAdjustmentChoice<DirectionalityMode>;
                    optionAdjustmentChoice = new List<OptionAdjustmentChoice<DirectionalityMode>>
                    {
                        binaraulOptionAdjustChoice.RightChoice, binaraulOptionAdjustChoice.LeftChoice
                    }.FirstOrDefault(x => x.IsEnabled);
                    break;
                default:
                    return DependencyProperty.UnsetValue;
            }

            // Null when neither side is enabled, so nothing is drawn.
            if (optionAdjustmentChoice == null)
            {
                return DependencyProperty.UnsetValue;
            }

            // Assigns the value to animation control
            var animation = new SMNRDirectionalAnimation();
            // Positions are compared as strings against each mode; a position matching none leaves
            // the animation in its default state.
            string animationPosition = (string)optionAdjustmentChoice.Position;

            if (animationPosition == (string)DirectionalityMode.Omni)
            {
                animation.SetOmni(currentInstrumentSide);
            }
            else if (animationPosition == (string)DirectionalityMode.Directional)
            {
                animation.SetDirectional(currentInstrumentSide);
            }
            else if (animationPosition == (string)DirectionalityMode.Dynamic)
            {
                animation.SetDynamic(currentInstrumentSide);
            }
            else if (animationPosition == (string)DirectionalityMode.Adaptive)
            {
                animation.SetAutomaticAdaptive(currentInstrumentSide);
            }

            return animation;
        }

        /// <summary>
        /// Not used.
        /// </summary>
        /// <param name="value">not used</param>
        /// <param name="targetType">not used</param>
        /// <param name="parameter">not used</param>
        /// <param name="culture">not used</param>
        /// <returns>not used</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The animation is display only, so the binding is one way.
            throw new NotImplementedException();
        }
    }
}
