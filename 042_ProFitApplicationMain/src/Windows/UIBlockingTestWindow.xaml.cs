/*
 * A test window that asks the main view for UI blocking contexts with a chosen set of
 * UIActionCategory flags and lists them for later release. At most one context at a time carries a
 * release button, which disposes that same context from inside the blocked UI. The checkbox for
 * the button stays disabled until that context is released. Closing the window releases all
 * contexts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.Main.Windows
{
    /// <summary>
    /// Interaction logic for UIBlockingTestWindow.xaml
    /// </summary>
    public partial class UIBlockingTestWindow : Window
    {
        /// <summary>
        /// The context that owns the release button, or null when there is none.
        /// </summary>
        private IDisposable _releaseButtonContext;

        public UIBlockingTestWindow()
        {
            InitializeComponent();
            blockingFlags.ItemsSource = Enum.GetValues(typeof(Framework.Components.UIActionCategory));
            excludeFlags.ItemsSource = Enum.GetValues(typeof( Framework.Components.UIActionCategory));
        }

        private void AcquireBlockingContext_Click(object sender, RoutedEventArgs e)
        {
            ButtonViewModel releaseButton = null;

            // A button is attached only when no other context already has one; the checkbox is
            // disabled in that case anyway.
            if(_releaseButtonContext == null)
            {
                if (chkReleaseButton.IsChecked ?? false)
                {
                    chkReleaseButton.IsChecked = false;
                    chkReleaseButton.IsEnabled = false;

                    // The command reads the field when it is clicked, so it disposes whatever
                    // context is stored at that time.
                    releaseButton = new ButtonViewModel(new DelegateCommand((param) => { DisposeContext(_releaseButtonContext); }))
                    {
                        AutomationId = "Button_ReleaseBlockingContext",
                        Caption = txtReleaseButtonCaption.Text,
                        ToolTip = txtReleaseButtonTooltip.Text
                    };
                }
            }
            
            // The mask starts with no categories set.
            Framework.Components.UIActionCategory blockFlags = 0;

            foreach (Framework.Components.UIActionCategory selectedCategory in blockingFlags.SelectedItems)
                blockFlags |= selectedCategory;

            // Excluded categories are cleared after all the blocked ones are ORed in. For example,
            // blocking A and B with B excluded leaves only A, and excluding with nothing blocked
            // gives 0.
            foreach (Framework.Components.UIActionCategory excludedCategory in excludeFlags.SelectedItems)
                blockFlags &= ~excludedCategory;

            var context = ProFitController.Instance.View.AcquireUIBlockingContext(blockFlags, false, false, releaseButton);

            // The context is remembered only when a button was attached, which links the button's
            // command to it.
            if(releaseButton != null)
            {
                _releaseButtonContext = context;
            }

            blockingContexts.Items.Add(context);

            // Both selections are cleared so that the next acquire starts from an empty mask.
            blockingFlags.UnselectAll();
            excludeFlags.UnselectAll();
        }

        private void ReleaseSelected_Click(object sender, RoutedEventArgs e)
        {
            // The selection is copied first, because DisposeContext removes rows while the loop
            // runs.
            GetSelectedContexts().ForEach((IDisposable ctx) => { DisposeContext(ctx); } );
        }

        private void ReleaseAll_Click(object sender, RoutedEventArgs e)
        {
            blockingContexts.SelectAll();
            GetSelectedContexts().ForEach((IDisposable ctx) => { DisposeContext(ctx); });
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            ReleaseAll_Click(null, null);
            base.OnClosing(e);
        }

        private List<IDisposable> GetSelectedContexts()
        {
            List<IDisposable> selectedContexts = new List<IDisposable>();
            foreach (IDisposable context in blockingContexts.SelectedItems)
            {
                selectedContexts.Add(context);
            }
            return selectedContexts;
        }

        private void DisposeContext(IDisposable context)
        {
            context.Dispose();

            // Releasing the context that owns the button frees the slot and re-enables the
            // checkbox, so the next context can get a button.
            if(_releaseButtonContext == context)
            {
                _releaseButtonContext = null;
                chkReleaseButton.IsEnabled = true;
            }

            blockingContexts.Items.Remove(context);
        }
    }
}
