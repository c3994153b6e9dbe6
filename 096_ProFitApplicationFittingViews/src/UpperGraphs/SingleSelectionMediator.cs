/*
 * Makes a group of environment view models act as a single choice. When one becomes checked, all
 * the others are unchecked. Any cleared one whose name contains "Normal Offset" and which has
 * children is renamed to plain "Normal Offset" and disabled. MediatedObjectSelected then reports
 * the chosen view model. When a view model becomes unchecked, its children are unchecked instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

namespace ProFit.Application.FittingViews.UpperGraphs
{
    public class SingleSelectionMediator
    {
        public class MediatedObjectSelectedEventArgs : EventArgs
        {
            public MediatedObjectSelectedEventArgs(EnvAdjustmentViewModel selectedVM)
            {
                SelectedVM = selectedVM;
            }
            
            public EnvAdjustmentViewModel SelectedVM { get; private set; }
        }

        #region Member varaibles
        private IEnumerable<EnvAdjustmentViewModel> _VMs;
        #endregion

        public SingleSelectionMediator(IEnumerable<EnvAdjustmentViewModel> vms)
        {
            _VMs = vms;
            foreach (EnvAdjustmentViewModel vm in _VMs)
            {
                // Only the view models in the collection at construction time are subscribed.
                vm.PropertyChanged += new PropertyChangedEventHandler(this.vm_PropertyChanged);
            }
        }

        private void vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsChecked")
            {
                EnvAdjustmentViewModel sourceVM = sender as EnvAdjustmentViewModel;
                if (sourceVM.IsChecked)
                {
                    // if the item has been checked, clear all the other items that are checked except the current
                    foreach (EnvAdjustmentViewModel vm in _VMs)
                    {
                        if (vm.Equals(sourceVM) == false)
                        {
                            // If this setter raises IsChecked notification, the handler runs again
                            // for the cleared item and takes the unchecked branch, clearing its
                            // children.
                            vm.IsChecked = false;
                            if (vm.Name.Contains("Normal Offset") && vm.Children != null)
                            {
                                vm.Name = "Normal Offset";
                                vm.IsEnabled = false;
                            }
                        }
                    }
                    // if the item has just been checked, raise the event
                    if (MediatedObjectSelected != null)
                        MediatedObjectSelected(this, new MediatedObjectSelectedEventArgs(sourceVM));
                }
                else
                {
                    // if this item was checked before, and now it is not, clear all the children checked states
                    if(sourceVM.Children != null)
                    {
                        // Only the children are cleared here; the parent's name and enabled state
                        // are left unchanged.
                        foreach (EnvAdjustmentViewModel vm in sourceVM.Children)
                        {
                            vm.IsChecked = false;
                        }
                    }
                }
            }
            
        }

        #region Working with the event

        public event EventHandler<MediatedObjectSelectedEventArgs> MediatedObjectSelected;

        #endregion
    }
}
