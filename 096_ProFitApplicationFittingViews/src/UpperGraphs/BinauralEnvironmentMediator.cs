/*
 * Keeps the left and right memory environment lists in step, so that checking or highlighting an
 * environment on one side is mirrored onto the matching environment on the other side. The
 * constructor subscribes each side's view models to a side-specific handler, and both handlers
 * forward to one shared routine with the opposite side as target. Before that routine writes to a
 * target, it detaches the target side's handler and reattaches it afterwards, so the mirrored
 * change does not bounce back to the source side. Phone environments with an "Only" child option,
 * and Normal Offset environments, are not mirrored as a plain check.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
namespace ProFit.Application.FittingViews.UpperGraphs
{
    /// <summary>
    /// Updates the right CA8200b memory bar to match the leftside and vice versa.
    /// </summary>
    public class BinauralEnvironmentMediator
    {
        /// <summary>
        /// Only the view models present in the two collections at construction time are subscribed.
        /// </summary>
        public BinauralEnvironmentMediator(MemoryButtonDesignerVM memButtonVM)
        {
            _LeftVMs = memButtonVM.LeftEnvironments;
            _RightVMs = memButtonVM.RightEnvironments;

            foreach (EnvAdjustmentViewModel vm in _LeftVMs)
            {
                vm.PropertyChanged += new PropertyChangedEventHandler(LeftVM_PropertyChanged);
            }

            foreach (EnvAdjustmentViewModel vm in _RightVMs)
            {
                vm.PropertyChanged += new PropertyChangedEventHandler(RightVM_PropertyChanged);
            }
        }

        #region Private methods

        void HandlePropertyChanged(EnvAdjustmentViewModel sourceVM,
            string propertyName,
            IEnumerable<EnvAdjustmentViewModel> targetVMs,
            PropertyChangedEventHandler targetHandler)
        {
            // Only a change to checked is mirrored; unchecking one side leaves the other side as
            // it is.
            if (propertyName == "IsChecked" && sourceVM.IsChecked)
            {
                var target_should_check = true;
                if (_PhoneEnvironmentNames.Contains(sourceVM.Name))
                {
                    // The first checked child decides the phone case; with no checked child,
                    // target_should_check stays true and the phone environment is mirrored by name
                    // like any other.
                    var child_offset = sourceVM.Children.Where(o => o.IsChecked).FirstOrDefault();
                    if (child_offset != null && child_offset.Name.Contains("Only"))
                    {
                        //do NOT check the target VM
                        //instead, indicate that the target VM should say, "Phone"
                        target_should_check = false;
                        // The target side must contain an environment whose name contains "Normal
                        // Offset", or First throws. It is selected by enabling it and checking its
                        // first child, and only when it is not already checked.
                        var normal_offset = targetVMs.Where(o => o.Name.Contains("Normal Offset")).First();
                        if (normal_offset.IsChecked == false)
                        {
                            normal_offset.PropertyChanged -= targetHandler;
                            normal_offset.IsEnabled = true;
                            normal_offset.Children.First().IsChecked = true;
                            normal_offset.PropertyChanged += targetHandler;
                        }
                    }
                }
                else if (sourceVM.Name.Contains("Normal Offset"))
                //do NOT check the target VM
                //instead, indicate that the target VM should say, "Telephone"
                {
                    target_should_check = false;
                }

                if (target_should_check)
                {
                    // check the counterpart VM when the source VM is checked
                    var target_vm = targetVMs.Where(o => o.Name == sourceVM.Name).First();
                    target_vm.PropertyChanged -= targetHandler;
                    if (target_vm.Children != null && target_vm.Children.Count() > 0)
                    {
                        target_vm.Children.First().IsChecked = true;
                    }
                    else
                    {
                        target_vm.IsChecked = true;
                    }
                    target_vm.PropertyChanged += targetHandler;
                }
            }

            // Any two environments whose names contain "Normal Offset" pair up for highlighting
            // even when their full names differ; a disabled target keeps its highlight unchanged.
            if (propertyName == "IsHighlighted")
            {
                // change the counterpart highlight state to suit the source
                var target_vm = targetVMs.Where(o =>
                      o.Name == sourceVM.Name || (o.Name.Contains("Normal Offset") && sourceVM.Name.Contains("Normal Offset"))).First();
                if (target_vm.IsEnabled)
                {
                    target_vm.PropertyChanged -= targetHandler;

                    target_vm.IsHighlightedArtificially = sourceVM.IsHighlighted;

                    target_vm.PropertyChanged += targetHandler;
                }
            }
        }

        void LeftVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A new delegate is passed each time, yet detaching it still removes the right side's
            // subscription because delegates with the same target and method compare equal.
            HandlePropertyChanged(sender as EnvAdjustmentViewModel, e.PropertyName, _RightVMs, new PropertyChangedEventHandler(RightVM_PropertyChanged));
        }

        void RightVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            HandlePropertyChanged(sender as EnvAdjustmentViewModel, e.PropertyName, _LeftVMs, new PropertyChangedEventHandler(LeftVM_PropertyChanged));
        }

        #endregion

        #region Member varaibles
        private IEnumerable<EnvAdjustmentViewModel> _LeftVMs, _RightVMs;
        /// <summary>
        /// Phone environments are recognised by exact name match against this list.
        /// </summary>
        private IEnumerable<string> _PhoneEnvironmentNames = new List<string>() { "Telephone", "Automatic Telephone", "Telecoil", "Autocoil" };
        #endregion
    }
}
