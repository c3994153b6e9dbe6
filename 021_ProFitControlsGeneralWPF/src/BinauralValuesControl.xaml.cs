/*
 * Code-behind that loads the control's XAML and exposes CrosTransmitterSide as a FittingSide
 * dependency property. The property defaults to Right and is registered with Inherits, so elements
 * inside the control's tree get the value without their own binding.
 */
using ProFit.Framework.Components;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Controls.General.WPF
{
    public partial class BinauralValuesControl : UserControl
    {
        public static readonly DependencyProperty CrosTransmitterSideProperty = DependencyProperty.Register(
            nameof(CrosTransmitterSide),
            typeof(FittingSide),
            typeof(BinauralValuesControl),
            new FrameworkPropertyMetadata(FittingSide.Right, FrameworkPropertyMetadataOptions.Inherits));

        #region Constructor

        public BinauralValuesControl()
        {
            InitializeComponent();
        }

        #endregion
        
        #region Public Properties

        public FittingSide CrosTransmitterSide
        {
            get => (FittingSide)GetValue(CrosTransmitterSideProperty);
            set => SetValue(CrosTransmitterSideProperty, value);
        }

        #endregion
    }
}
