/*
 * Builds the view models that let a user edit an adjustment on the left and right instruments,
 * either per side or through one combined control. Each RefreshAdjustmentViewModel overload
 * disposes the previous composite and returns null while inactive. Otherwise it gathers one
 * AdjustmentInfo per side from a caller delegate, gets a mediator and per-side view models from a
 * factory, and wraps them in a composite whose active adjustment is the combined, right or left
 * one. Option, boolean, nullable boolean and up/down families share this shape. Activation,
 * deactivation, preset changes and CurrentSide changes all call the virtual
 * RefreshAdjustmentViewModels.
 */
using System;
using System.Runtime.CompilerServices;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using System.Linq;
using Nito.AsyncEx;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Framework.Undo;
using FittingSide = ProFit.Framework.Components.FittingSide;
using ProFit.Resources.GlobalResources;

namespace ProFit.Application.FittingViews.AdjustmentBinding
{
    /// <summary>
    /// Base for fitting views whose controls edit instrument adjustments; subclasses hold the
    /// composite view models and rebuild them in RefreshAdjustmentViewModels.
    /// </summary>
    public class AdjustmentFittingViewModel : BinauralFittingViewModel
    {
        #region Constructor

        public AdjustmentFittingViewModel(IFittingViewModelContext context)
            : base(context)
        {
        }

        #endregion

        #region Properties
        /// <summary>
        /// Read from the context on each access and handed to every mediator and to the combined
        /// up/down view model built in this class.
        /// </summary>
        public IEventTransactionManager EventTransactionManager
        {
            get { return ViewModelContext.EventTransactionManager; }
        }

        #endregion

        #region Private/Protected/Internal Methods

        /// <summary>
        /// Releases the active, left and right adjustments of an option composite and ignores null.
        /// In binaural mode the active adjustment is a separate combined view model, so all three
        /// references are released, not just the two sides.
        /// </summary>
        protected void DisposeAdjustmentViewModel(BinauralOptionAdjustmentCompositeViewModel viewModel)
        {
            if (viewModel == null)
            {
                return;
            }

            AdjustmentBindingUtilities.AttemptDispose(viewModel.ActiveAdjustment);
            AdjustmentBindingUtilities.AttemptDispose(viewModel.LeftAdjustment);
            AdjustmentBindingUtilities.AttemptDispose(viewModel.RightAdjustment);
        }

        /// <summary>
        /// Disposes the old composite before checking IsActive, so a refresh while inactive both
        /// tears down and clears: the null returned replaces the caller's reference. Otherwise each
        /// side's adjustment is read with the given delegate for the current side.
        /// </summary>
        protected internal BinauralOptionAdjustmentCompositeViewModel RefreshAdjustmentViewModel<T>(BinauralOptionAdjustmentCompositeViewModel viewModel, IOptionAdjustmentViewModelFactory<T> viewModelFactory, GetFittingAdjustment<T> getFittingAdjustment)
        {
            DisposeAdjustmentViewModel(viewModel);

            if (!IsActive)
            {
                return null;
            }

            return CreateBinauralAdjustmentViewModel(viewModelFactory, getFittingAdjustment);
        }

        
        /// <summary>
        /// Preset variant: each instrument's adjustment is read at that instrument's own current
        /// preset index.
        /// </summary>
        protected internal BinauralOptionAdjustmentCompositeViewModel RefreshAdjustmentViewModel<T>(BinauralOptionAdjustmentCompositeViewModel viewModel, IOptionAdjustmentViewModelFactory<T> viewModelFactory, GetPresetAdjustment<T> getPresetAdjustment)
        {
            DisposeAdjustmentViewModel(viewModel);

            if (!IsActive)
            {
                return null;
            }

            return CreateBinauralAdjustmentViewModel(viewModelFactory, getPresetAdjustment);
        }

        /// <summary>
        /// Fixed-preset variant: the same presetIndex is used for both instruments. Because the
        /// delegate is converted to the fitting form, a side whose VirtualHearingAid is null is
        /// skipped before the delegate is called.
        /// </summary>
        protected BinauralOptionAdjustmentCompositeViewModel RefreshAdjustmentViewModel<T>(BinauralOptionAdjustmentCompositeViewModel viewModel, IOptionAdjustmentViewModelFactory<T> viewModelFactory, GetPresetAdjustment<T> getPresetAdjustment, int presetIndex)
        {
            DisposeAdjustmentViewModel(viewModel);

            if (!IsActive)
            {
                return null;
            }

            return CreateBinauralAdjustmentViewModel(viewModelFactory, ConvertPresetAdjustmentDelegateToFittingAdjustmentDelegate(getPresetAdjustment, presetIndex));
        }

        /// <summary>
        /// Closes over presetIndex so the preset delegate fits the one-argument fitting signature;
        /// with presetIndex 2 every call becomes getPresetAdjustment(fi, 2), whatever preset the
        /// instrument is currently on.
        /// </summary>
        private GetFittingAdjustment<T> ConvertPresetAdjustmentDelegateToFittingAdjustmentDelegate<T>(GetPresetAdjustment<T> getPresetAdjustment, int presetIndex)
        {
            return fi => getPresetAdjustment.Invoke(fi, presetIndex);
        }

        
        /// <summary>
        /// Overridable so subclasses can change which side is shown; the default builds for
        /// CurrentSide.
        /// </summary>
        protected virtual BinauralOptionAdjustmentCompositeViewModel CreateBinauralAdjustmentViewModel<T>(IOptionAdjustmentViewModelFactory<T> viewModelFactory, GetFittingAdjustment<T> getFittingAdjustment)
        {
            return CreateBinauralAdjustmentViewModel(viewModelFactory, getFittingAdjustment, CurrentSide);
        }

        protected virtual BinauralOptionAdjustmentCompositeViewModel CreateBinauralAdjustmentViewModel<T>(IOptionAdjustmentViewModelFactory<T> viewModelFactory, GetPresetAdjustment<T> getPresetAdjustment)
        {
            return CreateBinauralAdjustmentViewModel(viewModelFactory, getPresetAdjustment, CurrentSide);
        }

        /// <summary>
        /// A side whose instrument has no VirtualHearingAid gets a null entry without the delegate
        /// being called, so the delegate can rely on the virtual hearing aid being present.
        /// </summary>
        protected BinauralOptionAdjustmentCompositeViewModel CreateBinauralAdjustmentViewModel<T>(IOptionAdjustmentViewModelFactory<T> viewModelFactory, GetFittingAdjustment<T> getFittingAdjustment, FittingSide fittingSide)
        {
            var adjustmentInfos = new Pair<AdjustmentInfo<T>>(LeftFI.VirtualHearingAid == null ? null : getFittingAdjustment(LeftFI), RightFI.VirtualHearingAid == null ? null : getFittingAdjustment(RightFI));

            return BuildOptionAdjustmentViewModels(viewModelFactory, fittingSide, adjustmentInfos);
        }

        /// <summary>
        /// Unlike the fitting overload, the preset delegate runs only for SupportedInstruments,
        /// each with its own CurrentPresetIndex; sides outside that set stay null.
        /// </summary>
        protected BinauralOptionAdjustmentCompositeViewModel CreateBinauralAdjustmentViewModel<T>(IOptionAdjustmentViewModelFactory<T> viewModelFactory, GetPresetAdjustment<T> getPresetAdjustment, FittingSide fittingSide)
        {
            var adjustmentInfos = new Pair<AdjustmentInfo<T>>(null, null);

            SupportedInstruments.ForEachSide((fi, singleSide) => adjustmentInfos[singleSide] = getPresetAdjustment(fi, fi.CurrentPresetIndex));

            return BuildOptionAdjustmentViewModels(viewModelFactory, fittingSide, adjustmentInfos);
        }

        /// <summary>
        /// Shared tail of the option overloads. The mediator receives the full pair of infos, while
        /// per-side view models are created only for the sides seen from fittingSide, so a
        /// single-side view still has a mediator that knows both sides' infos.
        /// </summary>
        private BinauralOptionAdjustmentCompositeViewModel BuildOptionAdjustmentViewModels<T>(IOptionAdjustmentViewModelFactory<T> viewModelFactory, FittingSide fittingSide, Pair<AdjustmentInfo<T>> adjustmentInfos)
        {
            // No side yielded an adjustment, so nothing is created, not even a mediator.
            if (adjustmentInfos.SupportedSide == FittingSide.None)
            {
                return null;
            }

            var mediator = GetMediator(viewModelFactory, adjustmentInfos);
            var optionVMs = GetOptionAdjustmentViewModels(viewModelFactory, fittingSide, adjustmentInfos, mediator);

            // Runs after the per-side view models exist and before the composite is built; it acts
            // only when the factory is the phone-support factory.
            PerformPhoneSupportMemoryHack(viewModelFactory, fittingSide);

            return CreateBinauralCompositeViewModel(viewModelFactory, mediator, optionVMs);
        }

        private Pair<OptionAdjustmentViewModel<T>> GetOptionAdjustmentViewModels<T>(IOptionAdjustmentViewModelFactory<T> viewModelFactory, FittingSide fittingSide, Pair<AdjustmentInfo<T>> adjustmentInfos, OptionAdjustmentMediator<T> mediator)
        {
            var optionVMs = new Pair<OptionAdjustmentViewModel<T>>();

            // Each per-side view model is bound to that side's instrument and to the one mediator
            // shared by both sides.
            adjustmentInfos.ViewFrom(fittingSide).ForEachSide((adjustmentInfo, singleSide) => optionVMs[singleSide] = viewModelFactory.CreateOptionAdjustmentViewModel(Instruments[singleSide], mediator, adjustmentInfo));

            return optionVMs;
        }

        private OptionAdjustmentMediator<T> GetMediator<T>(IOptionAdjustmentViewModelFactory<T> viewModelFactory, Pair<AdjustmentInfo<T>> optionAdjustmentInfos)
        {
            // ShouldApplyChangesBinaurally is passed as a method group, so the mediator can call
            // it later and see CurrentSide as it is at that moment rather than at build time.
            return viewModelFactory.CreateOptionAdjustmentMediator(ShouldApplyChangesBinaurally, optionAdjustmentInfos, EventTransactionManager);
        }

        private static void PerformPhoneSupportMemoryHack<T>(IOptionAdjustmentViewModelFactory<T> viewModelFactory, FittingSide fittingSide)
        {
            if (viewModelFactory is PhoneSupportPresetEnvironmentOptionAdjustmentViewModelFactory phoneSupportViewModelFactory)
            {
                // Calls the factory's RecalculateChildren entry for each applicable side of
                // fittingSide.
                fittingSide.DoForApplicableDORMEREX2Sides(singleSide => phoneSupportViewModelFactory.RecalculateChildren[singleSide]());
            }

        }

        /// <summary>
        /// Picks the composite's layout from which sides produced a view model. Binaural: the
        /// factory's combined view model becomes active and both sides are kept. One side: that
        /// side is active and the other side's property stays unset. No side: null.
        /// </summary>
        private static BinauralOptionAdjustmentCompositeViewModel CreateBinauralCompositeViewModel<T>(IOptionAdjustmentViewModelFactory<T> viewModelFactory, OptionAdjustmentMediator<T> mediator, Pair<OptionAdjustmentViewModel<T>> optionVMs)
        {
            var binauralVM = new BinauralOptionAdjustmentCompositeViewModel();

            switch (optionVMs.SupportedSide)
            {
                case FittingSide.Binaural:
                    var lrVM = viewModelFactory.CreateBinauralOptionAdjustmentViewModel(optionVMs, mediator);

                    // Without a combined view model the whole composite is dropped, even though
                    // both per-side view models were built.
                    if (lrVM == null)
                    {
                        return null;
                    }

                    binauralVM.CurrentSide = FittingSide.Binaural;

                    binauralVM.ActiveAdjustment = lrVM;
                    binauralVM.RightAdjustment = optionVMs.Right;
                    binauralVM.LeftAdjustment = optionVMs.Left;

                    break;

                case FittingSide.Right:
                    binauralVM.CurrentSide = FittingSide.Right;
                    binauralVM.ActiveAdjustment = optionVMs.Right;
                    binauralVM.RightAdjustment = optionVMs.Right;
                    break;

                case FittingSide.Left:
                    binauralVM.CurrentSide = FittingSide.Left;
                    binauralVM.ActiveAdjustment = optionVMs.Left;
                    binauralVM.LeftAdjustment = optionVMs.Left;
                    break;

                case default(FittingSide):
                case FittingSide.None:
                    return null;
            }

            return binauralVM;
        }

        /// <summary>
        /// Boolean composite counterpart; releases left, right and active, where active is the
        /// separate combined view model in binaural mode.
        /// </summary>
        protected void DisposeAdjustmentViewModel(BinauralBooleanAdjustmentCompositeViewModel viewModel)
        {
            if (viewModel == null)
            {
                return;
            }

            AdjustmentBindingUtilities.AttemptDispose(viewModel.LeftAdjustment);
            AdjustmentBindingUtilities.AttemptDispose(viewModel.RightAdjustment);
            AdjustmentBindingUtilities.AttemptDispose(viewModel.ActiveAdjustment);
        }

        /// <summary>
        /// Returns the virtual hearing aid for Left or Right, or null for any other Side value or
        /// when that instrument is missing.
        /// </summary>
        protected IVirtualHearingAid GetVirtualHearingAid(Side side)
        {
            if (side == Side.Right)
            {
                return ViewModelContext.RightInstrument?.VirtualHearingAid;
            }

            if (side == Side.Left)
            {
                return ViewModelContext.LeftInstrument?.VirtualHearingAid;
            }

            return null;
        }

        /// <summary>
        /// Sets the factory's Name to nameOverride for this build and restores the previous name
        /// afterwards, so the shared factory keeps its own name for other callers. Example: a
        /// factory named A with override B builds while Name is B, then Name is A again.
        /// </summary>
        protected internal BinauralBooleanAdjustmentCompositeViewModel RefreshAdjustmentViewModel(BinauralBooleanAdjustmentCompositeViewModel viewModel, IBooleanAdjustmentViewModelFactory viewModelFactory, GetAdjustment getAdjustment, string nameOverride)
        {
            var factoryName = viewModelFactory.Name;

            viewModelFactory.Name = nameOverride;

            var vm = RefreshAdjustmentViewModel(viewModel, viewModelFactory, getAdjustment);

            viewModelFactory.Name = factoryName;

            return vm;
        }

        /// <summary>
        /// Boolean refresh for the current side, with the same dispose-then-check-IsActive order as
        /// the option overloads.
        /// </summary>
        protected internal BinauralBooleanAdjustmentCompositeViewModel RefreshAdjustmentViewModel(BinauralBooleanAdjustmentCompositeViewModel viewModel, IBooleanAdjustmentViewModelFactory viewModelFactory, GetAdjustment getAdjustment)
        {
            DisposeAdjustmentViewModel(viewModel);

            if (!IsActive)
            {
                return null;
            }

            return CreateBinauralAdjustmentViewModel(viewModelFactory, getAdjustment);
        }

        /// <summary>
        /// With useSupportedSide true the build targets SupportedSide instead of CurrentSide, so
        /// every supported side gets a view model regardless of the side the user selected.
        /// </summary>
        protected internal BinauralBooleanAdjustmentCompositeViewModel RefreshAdjustmentViewModel(BinauralBooleanAdjustmentCompositeViewModel viewModel, IBooleanAdjustmentViewModelFactory viewModelFactory, GetAdjustment getAdjustment, bool useSupportedSide)
        {
            DisposeAdjustmentViewModel(viewModel);

            if (!IsActive)
            {
                return null;
            }

            return CreateBinauralAdjustmentViewModel(viewModelFactory, getAdjustment, useSupportedSide);
        }

        protected virtual BinauralBooleanAdjustmentCompositeViewModel CreateBinauralAdjustmentViewModel(IBooleanAdjustmentViewModelFactory viewModelFactory, GetAdjustment getAdjustment)
        {
            return CreateBinauralAdjustmentViewModel(viewModelFactory, getAdjustment, CurrentSide);
        }

        /// <summary>
        /// Infos are read for the applicable sides of SupportedSide, not of fittingSide. The
        /// mediator therefore sees every supported side, while view models are only created for the
        /// sides seen from fittingSide.
        /// </summary>
        protected BinauralBooleanAdjustmentCompositeViewModel CreateBinauralAdjustmentViewModel(IBooleanAdjustmentViewModelFactory viewModelFactory, GetAdjustment getAdjustment, FittingSide fittingSide)
        {
            var adjustmentInfos = new Pair<AdjustmentInfo<bool>>(null, null);

            SupportedSide.DoForApplicableDORMEREX2Sides(singleSide => adjustmentInfos[singleSide] = getAdjustment(Instruments[singleSide]));

            // One mediator for both sides, given the ShouldApplyChangesBinaurally delegate rather
            // than its current value.
            var mediator = viewModelFactory.CreateBooleanAdjustmentMediator(ShouldApplyChangesBinaurally, adjustmentInfos, EventTransactionManager);
            var booleanVMs = new Pair<BooleanAdjustmentViewModel>(null, null);

            // Each side's view model also receives its own side converted to FittingSide.
            adjustmentInfos.ViewFrom(fittingSide).ForEachSide((adjustmentInfo, singleSide) => booleanVMs[singleSide] = viewModelFactory.CreateBooleanAdjustmentViewModel(Instruments[singleSide], mediator, singleSide.ToFittingSide(), adjustmentInfo));

            var vm = new BinauralBooleanAdjustmentCompositeViewModel();

            // When both sides produced a view model, a combined one is created and made active;
            // otherwise the one existing side is active. If neither exists, the composite is
            // returned empty rather than null, unlike the option path.
            if (booleanVMs.NonDefaultSide == FittingSide.Binaural)
            {
                vm.CurrentSide = FittingSide.Binaural;
                vm.ActiveAdjustment = viewModelFactory.CreateBinauralBooleanAdjustmentViewModel(mediator, booleanVMs.Right, booleanVMs.Left);
                vm.RightAdjustment = booleanVMs.Right;
                vm.LeftAdjustment = booleanVMs.Left;
            }
            else if (booleanVMs.Right != null)
            {
                vm.CurrentSide = FittingSide.Right;
                vm.ActiveAdjustment = booleanVMs.Right;
                vm.RightAdjustment = booleanVMs.Right;
            }
            else if (booleanVMs.Left != null)
            {
                vm.CurrentSide = FittingSide.Left;
                vm.ActiveAdjustment = booleanVMs.Left;
                vm.LeftAdjustment = booleanVMs.Left;
            }

            return vm;
        }

        /// <summary>
        /// Chooses between SupportedSide and CurrentSide as the side to build for.
        /// </summary>
        protected virtual BinauralBooleanAdjustmentCompositeViewModel CreateBinauralAdjustmentViewModel(IBooleanAdjustmentViewModelFactory viewModelFactory, GetAdjustment getAdjustment, bool useSupportedSide)
        {
            return useSupportedSide ? CreateBinauralAdjustmentViewModel(viewModelFactory, getAdjustment, SupportedSide) : CreateBinauralAdjustmentViewModel(viewModelFactory, getAdjustment, CurrentSide);
        }

        /// <summary>
        /// Nullable boolean counterpart of the boolean disposal above.
        /// </summary>
        protected void DisposeAdjustmentViewModel(BinauralNullableBooleanAdjustmentCompositeViewModel viewModel)
        {
            if (viewModel == null)
            {
                return;
            }

            AdjustmentBindingUtilities.AttemptDispose(viewModel.LeftAdjustment);
            AdjustmentBindingUtilities.AttemptDispose(viewModel.RightAdjustment);
            AdjustmentBindingUtilities.AttemptDispose(viewModel.ActiveAdjustment);
        }

        /// <summary>
        /// Same temporary Name swap as the boolean overload, restoring the factory's name once the
        /// build returns.
        /// </summary>
        protected internal BinauralNullableBooleanAdjustmentCompositeViewModel RefreshAdjustmentViewModel(BinauralNullableBooleanAdjustmentCompositeViewModel viewModel, INullableBooleanAdjustmentViewModelFactory viewModelFactory, GetFittingAdjustment<int> getAdjustment, string nameOverride)
        {
            var factoryName = viewModelFactory.Name;

            viewModelFactory.Name = nameOverride;

            var vm = RefreshAdjustmentViewModel(viewModel, viewModelFactory, getAdjustment);

            viewModelFactory.Name = factoryName;

            return vm;
        }

        /// <summary>
        /// Nullable boolean refresh; the delegate yields AdjustmentInfo&lt;int&gt; per instrument.
        /// </summary>
        protected internal BinauralNullableBooleanAdjustmentCompositeViewModel RefreshAdjustmentViewModel(BinauralNullableBooleanAdjustmentCompositeViewModel viewModel, INullableBooleanAdjustmentViewModelFactory viewModelFactory, GetFittingAdjustment<int> getAdjustment)
        {
            DisposeAdjustmentViewModel(viewModel);

            if (!IsActive)
            {
                return null;
            }

            return CreateBinauralAdjustmentViewModel(viewModelFactory, getAdjustment);
        }

        protected internal BinauralNullableBooleanAdjustmentCompositeViewModel RefreshAdjustmentViewModel(BinauralNullableBooleanAdjustmentCompositeViewModel viewModel, INullableBooleanAdjustmentViewModelFactory viewModelFactory, GetFittingAdjustment<int> getAdjustment, bool useSupportedSide)
        {
            DisposeAdjustmentViewModel(viewModel);

            if (!IsActive)
            {
                return null;
            }

            return CreateBinauralAdjustmentViewModel(viewModelFactory, getAdjustment, useSupportedSide);
        }

        protected virtual BinauralNullableBooleanAdjustmentCompositeViewModel CreateBinauralAdjustmentViewModel(INullableBooleanAdjustmentViewModelFactory viewModelFactory, GetFittingAdjustment<int> getAdjustment)
        {
            return CreateBinauralAdjustmentViewModel(viewModelFactory, getAdjustment, CurrentSide);
        }

        /// <summary>
        /// Unlike the boolean overload, infos are read only for the applicable sides of
        /// fittingSide, so with fittingSide Left the mediator receives a null right info.
        /// </summary>
        protected BinauralNullableBooleanAdjustmentCompositeViewModel CreateBinauralAdjustmentViewModel(INullableBooleanAdjustmentViewModelFactory viewModelFactory, GetFittingAdjustment<int> getAdjustment, FittingSide fittingSide)
        {
            var adjustmentInfos = new Pair<AdjustmentInfo<int>>(null, null);

            fittingSide.DoForApplicableDORMEREX2Sides(singleSide => adjustmentInfos[singleSide] = getAdjustment(Instruments[singleSide]));

            var mediator = viewModelFactory.CreateBooleanAdjustmentMediator(ShouldApplyChangesBinaurally, adjustmentInfos, EventTransactionManager);
            var booleanVMs = new Pair<NullableBooleanAdjustmentViewModel>(null, null);

            adjustmentInfos.ViewFrom(fittingSide).ForEachSide((adjustmentInfo, singleSide) => booleanVMs[singleSide] = viewModelFactory.CreateBooleanAdjustmentViewModel(Instruments[singleSide], mediator, singleSide.ToFittingSide(), adjustmentInfo));

            var vm = new BinauralNullableBooleanAdjustmentCompositeViewModel();

            // Same layout rule as the boolean composite: combined when both sides exist, else the
            // single side, else an empty composite.
            if (booleanVMs.NonDefaultSide == FittingSide.Binaural)
            {
                vm.CurrentSide = FittingSide.Binaural;
                vm.ActiveAdjustment = viewModelFactory.CreateBinauralBooleanAdjustmentViewModel(mediator, booleanVMs.Right, booleanVMs.Left);
                vm.RightAdjustment = booleanVMs.Right;
                vm.LeftAdjustment = booleanVMs.Left;
            }
            else if (booleanVMs.Right != null)
            {
                vm.CurrentSide = FittingSide.Right;
                vm.ActiveAdjustment = booleanVMs.Right;
                vm.RightAdjustment = booleanVMs.Right;
            }
            else if (booleanVMs.Left != null)
            {
                vm.CurrentSide = FittingSide.Left;
                vm.ActiveAdjustment = booleanVMs.Left;
                vm.LeftAdjustment = booleanVMs.Left;
            }

            return vm;
        }

        protected virtual BinauralNullableBooleanAdjustmentCompositeViewModel CreateBinauralAdjustmentViewModel(INullableBooleanAdjustmentViewModelFactory viewModelFactory, GetFittingAdjustment<int> getAdjustment, bool useSupportedSide)
        {
            return useSupportedSide ? CreateBinauralAdjustmentViewModel(viewModelFactory, getAdjustment, SupportedSide) : CreateBinauralAdjustmentViewModel(viewModelFactory, getAdjustment, CurrentSide);
        }

        /// <summary>
        /// Releases both sides and the combined up/down view model; it is static because it reads
        /// no instance state.
        /// </summary>
        private static void DisposeAdjustmentViewModel(UpDownBinauralAdjustmentViewModel viewModel)
        {
            if (viewModel == null)
            {
                return;
            }

            AdjustmentBindingUtilities.AttemptDispose(viewModel.LeftAdjustment);
            AdjustmentBindingUtilities.AttemptDispose(viewModel.RightAdjustment);
            AdjustmentBindingUtilities.AttemptDispose(viewModel.BinauralAdjustment);
        }

        /// <summary>
        /// Up/down refresh with a caller-supplied factory; tooltip text comes from
        /// tooltipBaseProvider and no fixed tooltipBase is passed.
        /// </summary>
        protected UpDownBinauralAdjustmentViewModel RefreshAdjustmentViewModel<T>(UpDownBinauralAdjustmentViewModel viewModel, IUpDownAdjustmentViewModelFactory<T> viewModelFactory, GetFittingAdjustment<T> getAdjustment,
            Func<string> tooltipBaseProvider, bool useThreads = false) //Not currently used
        {
            DisposeAdjustmentViewModel(viewModel);

            if (!IsActive)
            {
                return null;
            }
            return CreateBinauralAdjustmentViewModel(viewModelFactory, getAdjustment, null, tooltipBaseProvider, CurrentSide);
        }

        /// <summary>
        /// Reads infos like the option fitting path, skipping sides without a VirtualHearingAid,
        /// and returns null when no side has an adjustment. Unlike the other families no mediator
        /// is built; the combined view model receives both side view models instead.
        /// </summary>
        private UpDownBinauralAdjustmentViewModel CreateBinauralAdjustmentViewModel<T>(IUpDownAdjustmentViewModelFactory<T> viewModelFactory, GetFittingAdjustment<T> getAdjustment, string tooltipBase,
            Func<string> tooltipBaseProvider, FittingSide fittingSide, bool useThreads = false) //Not currently used
        {
            var adjustmentInfos = new Pair<AdjustmentInfo<T>>(LeftFI.VirtualHearingAid == null ? null : getAdjustment(LeftFI),
                RightFI.VirtualHearingAid == null ? null : getAdjustment(RightFI));

            if (adjustmentInfos.SupportedSide == FittingSide.None)
            {
                return null;
            }

            var upDownVMs = GeUpDownAdjustmentViewModels(viewModelFactory, fittingSide, adjustmentInfos, tooltipBase, tooltipBaseProvider, useThreads);

            return CreateUpDownBinauralAdjustmentViewModel(viewModelFactory, upDownVMs);
        }

        private Pair<IUpDownAdjustmentViewModel> GeUpDownAdjustmentViewModels<T>(IUpDownAdjustmentViewModelFactory<T> viewModelFactory, FittingSide fittingSide,  Pair<AdjustmentInfo<T>> adjustmentInfos, string tooltipBase,
            Func<string> tooltipBaseProvider, bool useThreads = false)
        {
            var upDownVMs = new Pair<IUpDownAdjustmentViewModel>();

            // One view model per side seen from fittingSide, each given the tooltip text and
            // provider as received.
            adjustmentInfos.ViewFrom(fittingSide).ForEachSide((adjustmentInfo, singleSide) => upDownVMs[singleSide] = viewModelFactory.CreateUpDownAdjustmentViewModel(Instruments[singleSide], adjustmentInfo, tooltipBase, tooltipBaseProvider));

            return upDownVMs;
        }

        /// <summary>
        /// Builds a new factory with UseTransactionalCommands set on every refresh, and uses a
        /// fixed tooltipBase with no provider.
        /// </summary>
        protected UpDownBinauralAdjustmentViewModel RefreshAdjustmentViewModel<T>(UpDownBinauralAdjustmentViewModel viewModel, GetFittingAdjustment<T> getAdjustment, string tooltipBase)
        {
            DisposeAdjustmentViewModel(viewModel);

            if (!IsActive)
            {
                return null;
            }

            var viewModelFactory = new UpDownAdjustmentViewModelFactory<T>() {UseTransactionalCommands = true};

            return CreateBinauralAdjustmentViewModel(viewModelFactory, getAdjustment, tooltipBase, null, CurrentSide);
        }

        /// <summary>
        /// Binaural when both sides exist: the combined view model, built from the transaction
        /// manager and both sides, is active. Otherwise the existing side is active; with no side
        /// at all ActiveAdjustment is null while the composite itself is still returned.
        /// </summary>
        private UpDownBinauralAdjustmentViewModel CreateUpDownBinauralAdjustmentViewModel<T>(IUpDownAdjustmentViewModelFactory<T> viewModelFactory, Pair<IUpDownAdjustmentViewModel> adjustmentVMs)
        {
            var udVM = new UpDownBinauralAdjustmentViewModel();

            if (adjustmentVMs.NonDefaultSide == FittingSide.Binaural)
            {
                udVM.BinauralAdjustment = viewModelFactory.CreateLeftRightCombinedUpDownAdjustmentViewModel(EventTransactionManager, adjustmentVMs);
                udVM.RightAdjustment = adjustmentVMs.Right;
                udVM.LeftAdjustment = adjustmentVMs.Left;
                udVM.ActiveAdjustment = udVM.BinauralAdjustment;
            }
            else if (adjustmentVMs.Right != null)
            {
                udVM.RightAdjustment = adjustmentVMs.Right;
                udVM.ActiveAdjustment = udVM.RightAdjustment;
            }
            else if (adjustmentVMs.Left != null)
            {
                udVM.LeftAdjustment = adjustmentVMs.Left;
                udVM.ActiveAdjustment = udVM.LeftAdjustment;
            }
            else
            {
                udVM.ActiveAdjustment = null;
            }
            return udVM;
        }

        /// <summary>
        /// Hook called on activation, deactivation, current-preset changes and CurrentSide changes.
        /// It is empty here, so subclasses override it to rebuild their composites through the
        /// Refresh helpers.
        /// </summary>
        protected virtual void RefreshAdjustmentViewModels()
        {
        }

        /// <summary>
        /// Called by mediators through the delegate handed to them; true only when CurrentSide is
        /// Binaural.
        /// </summary>
        protected virtual bool ShouldApplyChangesBinaurally()
        {
            return CurrentSide == FittingSide.Binaural;
        }

        #endregion

        #region Activation

        /// <summary>
        /// Subscribes to both instruments before the refresh, so a preset change from then on
        /// triggers a rebuild.
        /// </summary>
        protected override void SetActive()
        {
            base.SetActive();

            LeftFI.FittingDataChanged += LeftFI_FittingDataChanged;
            RightFI.FittingDataChanged += RightFI_FittingDataChanged;

            RefreshAdjustmentViewModels();
        }

        /// <summary>
        /// Unsubscribes first so no preset event triggers a rebuild during teardown, then refreshes
        /// before base.SetInactive runs.
        /// </summary>
        protected override void SetInactive()
        {
            LeftFI.FittingDataChanged -= LeftFI_FittingDataChanged;
            RightFI.FittingDataChanged -= RightFI_FittingDataChanged;

            RefreshAdjustmentViewModels();

            base.SetInactive();
        }

        /// <summary>
        /// Only a change of the current preset rebuilds; other fitting data changes are ignored
        /// here.
        /// </summary>
        protected virtual void LeftFI_FittingDataChanged(object sender, FittingDataChangedEventArgs e)
        {
            if (!e.CurrentPresetChanged)
            {
                return;
            }

            RefreshAdjustmentViewModels();
        }

        /// <summary>
        /// Right-side twin of the left handler, with the same preset-only filter.
        /// </summary>
        protected virtual void RightFI_FittingDataChanged(object sender, FittingDataChangedEventArgs e)
        {
            if (!e.CurrentPresetChanged)
            {
                return;
            }

            RefreshAdjustmentViewModels();
        }

        #endregion
        /// <summary>
        /// A change of CurrentSide rebuilds the view models before the base method runs, so the
        /// composites already match the new side when the base handles the property name.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            switch (propertyName)
            {
                case nameof(CurrentSide):
                    RefreshAdjustmentViewModels();
                    break;
            }

            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// True when at least one supported instrument comes from a live source; false when none
        /// are supported.
        /// </summary>
        public bool IsAnySideLiveFitting => SupportedInstruments.Any(fi => fi.Source == FittingInstrumentSource.Live);

        /// <summary>
        /// Checks every supported instrument, not only the one on CurrentSide; true when any of
        /// them can communicate with a live instrument.
        /// </summary>
        public bool IsCurrentSideConnectedWithLiveInstrument => SupportedInstruments.Any(fi => fi.CanCommunicateWithLiveInstrument);

        /// <summary>
        /// Iterates the single sides of SupportedSide and is true as soon as one of them supports
        /// E2E control.
        /// </summary>
        public bool SupportsE2eCommunication => SupportedSide.GetSingleDormerex2SideIterator().Any(DoesSideSupportE2eControl);

        /// <summary>
        /// A missing instrument or virtual hearing aid yields null, which the == true comparison
        /// turns into false.
        /// </summary>
        protected bool DoesSideSupportE2eControl(Side side) => Instruments[side]?.VirtualHearingAid?.SupportsE2ECommunication() == true;

        /// <summary>
        /// Every CreateAdjustmentInfo overload returns null for a null adjustment; that null
        /// becomes the missing side in the Pair, which drops the side from the built view models.
        /// This overload uses an empty undo text.
        /// </summary>
        protected static AdjustmentInfo<T> CreateAdjustmentInfo<T>(IAdjustment<T> adjustment) => CreateAdjustmentInfo(adjustment, String.Empty);

        protected static AdjustmentInfo<T> CreateAdjustmentInfo<T>(IAdjustment<T> adjustment, string undoText) => adjustment == null ? null : new AdjustmentInfo<T>(adjustment, undoText);

        /// <summary>
        /// undoSynchronizationIdOverride defaults to null and is passed through unchanged.
        /// </summary>
        protected static AdjustmentInfo<T> CreateAdjustmentInfo<T>(IAdjustment<T> adjustment, string undoText, SessionNotesAdjustmentDetails sessionNotesDetails, Guid? undoSynchronizationIdOverride = null) => adjustment == null ? null : new AdjustmentInfo<T>(adjustment, undoText, sessionNotesDetails, undoSynchronizationIdOverride);

        protected static AdjustmentInfo<T> CreateAdjustmentInfo<T>(IAdjustment<T> adjustment, AdjustmentUndoTextInfo undoTextInfo) => adjustment == null ? null : new AdjustmentInfo<T>(adjustment, undoTextInfo);

        protected static AdjustmentInfo<T> CreateAdjustmentInfo<T>(IAdjustment<T> adjustment, AdjustmentUndoTextInfo undoTextInfo, SessionNotesAdjustmentDetails sessionNotesDetails, Guid? undoSynchronizationIdOverride = null) => adjustment == null ? null : new AdjustmentInfo<T>(adjustment, undoTextInfo, sessionNotesDetails, undoSynchronizationIdOverride);

        /// <summary>
        /// Undo text is computed from two T values by getUndoText instead of being fixed.
        /// </summary>
        protected static AdjustmentInfo<T> CreateAdjustmentInfo<T>(IAdjustment<T> adjustment, Func<T, T, string> getUndoText, SessionNotesAdjustmentDetails sessionNotesDetails) => adjustment == null ? null : new AdjustmentInfo<T>(adjustment, getUndoText, sessionNotesDetails);

        /// <summary>
        /// Preset-bound overloads take an explicit presetIndex, and tracksPresetEnabled defaults to
        /// true.
        /// </summary>
        protected static AdjustmentInfo<T> CreateAdjustmentInfo<T>(IAdjustment<T> adjustment, int presetIndex, string undoText, bool tracksPresetEnabled = true) => adjustment == null ? null : new AdjustmentInfo<T>(adjustment, presetIndex, undoText, tracksPresetEnabled);

        protected static AdjustmentInfo<T> CreateAdjustmentInfo<T>(IAdjustment<T> adjustment, int presetIndex, string undoText, SessionNotesAdjustmentDetails sessionNotesDetails, bool tracksPresetEnabled = true) => adjustment == null ? null : new AdjustmentInfo<T>(adjustment, presetIndex, undoText, sessionNotesDetails, tracksPresetEnabled);

        protected static AdjustmentInfo<T> CreateAdjustmentInfo<T>(IAdjustment<T> adjustment, int presetIndex, AdjustmentUndoTextInfo undoTextInfo, bool tracksPresetEnabled = true) => adjustment == null ? null : new AdjustmentInfo<T>(adjustment, presetIndex, undoTextInfo, tracksPresetEnabled);

        protected static AdjustmentInfo<T> CreateAdjustmentInfo<T>(IAdjustment<T> adjustment, int presetIndex, AdjustmentUndoTextInfo undoTextInfo, SessionNotesAdjustmentDetails sessionNotesDetails, bool tracksPresetEnabled = true) => adjustment == null ? null : new AdjustmentInfo<T>(adjustment, presetIndex, undoTextInfo, sessionNotesDetails, tracksPresetEnabled);

        protected static AdjustmentInfo<T> CreateAdjustmentInfo<T>(IAdjustment<T> adjustment, int presetIndex, Func<T, T, string> getUndoText, SessionNotesAdjustmentDetails sessionNotesDetails, bool tracksPresetEnabled = true) => adjustment == null ? null : new AdjustmentInfo<T>(adjustment, presetIndex, getUndoText, sessionNotesDetails, tracksPresetEnabled);
    }
}
