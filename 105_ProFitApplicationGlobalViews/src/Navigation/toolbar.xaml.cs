/*
 * Backs toolbar-area warnings, workflow button groups and Get Started image sizing. Each warning
 * class gives a translated Header, Content text, and a Commands list that its constructor fills,
 * mostly with navigation commands taken from NavViewModel. Optional (side, text) tuples passed to
 * the base constructor become SideSpecificWarnings. WarningsViewModel holds a copied list of built
 * warnings. In the second namespace, Workflow groups navigation buttons and shows only those whose
 * IsAvailable is true. In the third, two converters map a distance linearly onto a clamped output
 * range.
 */
namespace ProFit.Application.GlobalViews.Navigation
{
	using ProFit.Application.MVC;
	using ProFit.Framework.Components;
	using ProFitStringEnums;
	using System;
	using System.Linq;
	using System.Windows.Data;

	/// <summary>
	/// Interaction logic for Toolbar.xaml
	/// </summary>
	public partial class Toolbar
	{
		public Toolbar()
		{
			InitializeComponent();
		}
	}

	/// <summary>
	/// Subclasses override Header, and either override the Content getter, which translates again
	/// on every read, or assign Content once in their constructor; if they do neither, Content
	/// keeps its default value.
	/// </summary>
	public abstract class WarningBase
	{
		/// <summary>
		/// Starts empty and is filled only by subclass constructors, so the order of Add calls
		/// there is the order the commands are stored in.
		/// </summary>
		public System.Collections.Generic.List<Zenrovio.Shared.Framework.MVVM.IButtonCommand> Commands { get; } = [];

		protected WarningBase(System.Collections.Generic.IEnumerable<System.Tuple<FittingSide, string>>? warnings = null)
		{
			// Select is deferred, so each enumeration of SideSpecificWarnings walks the caller's
			// sequence again and creates new WarningSideItem objects; a null argument leaves the
			// property null rather than empty.
			SideSpecificWarnings = warnings?
				.Select(t => new WarningSideItem(t.Item1, t.Item2));
		}

		public abstract string Header { get; }

		public virtual System.Collections.Generic.IEnumerable<WarningSideItem>? SideSpecificWarnings { get; }

		public virtual string Content { get; protected set; }
	}

	/// <summary>
	/// Mutable pair of a side and its text, built from one input tuple's Item1 and Item2.
	/// </summary>
	public class WarningSideItem
	{
		public FittingSide Side { get; set; }
		public string Text { get; set; }

		public WarningSideItem(FittingSide side, string text)
		{
			Side = side;
			Text = text;
		}
	}

	public class MemoryIntentWarning : WarningBase
	{
		public override string Header => UITranslator.GetString(ProFitStringKeys.ConnectionMemoryChangedHeader);

		public override string Content => UITranslator.GetString(ProFitStringKeys.ConnectionMemoryChangedMessage);

		/// <summary>
		/// Adds a single command that navigates to the Initial view.
		/// </summary>
		public MemoryIntentWarning(System.Collections.Generic.IEnumerable<System.Tuple<FittingSide, string>> warnings, NavViewModel navViewModel) : base(warnings)
		{
			Commands.Add(navViewModel.GetNavigationCommand(FittingViewId.Initial));
		}
	}

	public class DuplicateIndicatorWarning : WarningBase
	{
		public override string Header => UITranslator.GetString(ProFitStringKeys.ConnectionDuplicateWarningHeader);

		public override string Content => UITranslator.GetString(ProFitStringKeys.AdvertisementDuplicateConnectionMessage);

		public DuplicateIndicatorWarning(System.Collections.Generic.IEnumerable<System.Tuple<FittingSide, string>> warnings, NavViewModel navViewModel) : base(warnings)
		{
			Commands.Add(navViewModel.GetNavigationCommand(FittingViewId.Duplicate));
		}
	}

	public class DeviceReadRuleNotEqualWarning : WarningBase
	{
		public DeviceReadRuleNotEqualWarning(FittingSide side, NavViewModel navViewModel) : base(null)
		{
			// Computed once at construction in the current culture. FittingSide.Binaural inserts
			// the binaural label, and every other side value inserts the monaural label.
			Content = string.Format(System.Globalization.CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringKeys.ConnectionGeneralDeviceReadRuleNotEqualAlertMessageFormat),
			 side == FittingSide.Binaural ? UITranslator.GetString(ProFitStringKeys.General_Binaural) : UITranslator.GetString(ProFitStringKeys.General_Monaural));

			// Uses the device access settings command rather than a view navigation command; this
			// warning passes no side entries to the base.
			Commands.Add(navViewModel.OpenDeviceAccessSettingsCommand);
		}

		public override string Header => UITranslator.GetString(ProFitStringKeys.ConnectionGeneralDeviceReadRuleNotEqualAlertHeader);
	}

	public class FeedbackPotentialWarning : WarningBase
	{
		public override string Header => UITranslator.GetString(ProFitStringKeys.RealAcousticsFeedbackPotentialHeader);

		public override string Content => UITranslator.GetString(ProFitStringKeys.ConnectionRealAcousticsFeedbackPotentialMessage);

		public FeedbackPotentialWarning(System.Collections.Generic.IEnumerable<System.Tuple<FittingSide, string>> warnings, NavViewModel navViewModel) : base(warnings)
		{
			Commands.Add(navViewModel.GetNavigationCommand(FittingViewId.RealAcoustics));
		}
	}

	public class FirmwareUpdateWarning : WarningBase
	{
		public override string Header => UITranslator.GetString(ProFitStringKeys.ConnectionChangedFirmwareHeader);

		public override string Content
		{
			get
			{
				// When the current programmer is a remote fitting programmer, the
				// remote-programmer message is shown instead of the standard one.
				if (_programmerSupportsUpdate == false)
					return UITranslator.GetString(ProFitStringKeys.ConnectionChangedFirmwareMessageRemoteProgrammer);

				return UITranslator.GetString(ProFitStringKeys.ConnectionChangedFirmwareMessage);
			}
		}

		/// <summary>
		/// Set once in the constructor and read by Content, so both stay consistent for the life of
		/// the warning.
		/// </summary>
		private readonly bool _programmerSupportsUpdate;

		public FirmwareUpdateWarning(System.Collections.Generic.IEnumerable<System.Tuple<FittingSide, string>> warnings, NavViewModel navViewModel) : base(warnings)
		{
			// Read through the application controller singleton at construction time; later
			// programmer changes do not affect this instance.
			_programmerSupportsUpdate =
				ProFit.Application.MVC.AppController
				.Instance
				.CommunicationsController
				.ProgrammerManager
				.CurrentProgrammer
				.IsAnyRemoteFittingProgrammer == false;

			// With a remote fitting programmer, no update command is added and Commands stays
			// empty.
			if (_programmerSupportsUpdate == true)
			{
				Commands.Add(navViewModel.UpdateFirmwareCommand);
			}
		}
	}

	public class TinnitusStimulusWarning : WarningBase
	{
		public override string Header => UITranslator.GetString(ProFitStringKeys.ConnectionTinnitusStimulusDifferentHeader);

		public override string Content => UITranslator.GetString(ProFitStringKeys.ConnectionTinnitusStimulusDifferentMessage);

		public TinnitusStimulusWarning(System.Collections.Generic.IEnumerable<System.Tuple<FittingSide, string>> warnings, NavViewModel navViewModel) : base(warnings)
		{
			Commands.Add(navViewModel.GetNavigationCommand(FittingViewId.Tinnitus));
		}
	}

	public class BalanceControlWarning : WarningBase
	{
		public override string Header => UITranslator.GetString(ProFitStringKeys.ConnectionBalanceControlExceedThresholdsHeader);

		public override string Content => UITranslator.GetString(ProFitStringKeys.ConnectionBalanceControlExceedThresholdsMessage);

		public BalanceControlWarning(System.Collections.Generic.IEnumerable<System.Tuple<FittingSide, string>> warnings, NavViewModel navViewModel) : base(warnings)
		{
			Commands.Add(navViewModel.GetNavigationCommand(FittingViewId.Programs));
		}
	}

	public class TinnitusUserControlWarning : WarningBase
	{
		public override string Header => UITranslator.GetString(ProFitStringKeys.ConnectionTinnitusUserControlAlertUnavailableHeader);

		public TinnitusUserControlWarning(System.Collections.Generic.IEnumerable<System.Tuple<FittingSide, string>> warnings, NavViewModel navViewModel, bool useMobileApp) : base(warnings)
		{
			// Content is fixed at construction and chosen by useMobileApp between two translated
			// strings.
			Content = useMobileApp
				? UITranslator.GetString(ProFitStringKeys.ConnectionTinnitusUserControlAlertHeader)
				: UITranslator.GetString(ProFitStringKeys.ConnectionTinnitusUserControlAlertGfpHeader);

			Commands.Add(navViewModel.GetNavigationCommand(FittingViewId.Initial));
		}
	}

	public class TinnitusOffInTinnitusEnvironmentWarning : WarningBase
	{
		public override string Header => UITranslator.GetString(ProFitStringKeys.ConnectionTinnitusOffInTinnitusEnvironmentWarningHeader);

		public TinnitusOffInTinnitusEnvironmentWarning(System.Collections.Generic.IEnumerable<System.Tuple<FittingSide, string>> warnings, NavViewModel navViewModel) : base(warnings)
		{
			// Enumerates warnings, so the argument must be non-null here. Two or more entries
			// select the binaural message; one or zero select the monaural message.
			Content = warnings.Count() > 1
				? UITranslator.GetString(ProFitStringKeys.ConnectionTinnitusOffInTinnitusEnvironmentWarningBinauralMessage)
				: UITranslator.GetString(ProFitStringKeys.ConnectionTinnitusOffInTinnitusEnvironmentWarningMonauralMessage);

			Commands.Add(navViewModel.GetNavigationCommand(FittingViewId.Tinnitus));
		}
	}

	public class TinnitusPausedInTinnitusEnvironmentWarning : WarningBase
	{
		public override string Header => UITranslator.GetString(ProFitStringKeys.ConnectionTinnitusPausedInTinnitusEnvironmentWarningHeader);

		public TinnitusPausedInTinnitusEnvironmentWarning(System.Collections.Generic.IEnumerable<System.Tuple<FittingSide, string>> warnings, NavViewModel navViewModel) : base(warnings)
		{
			// Same rule as the off-state warning: more than one entry gives the binaural message,
			// otherwise the monaural one.
			Content = warnings.Count() > 1
				? UITranslator.GetString(ProFitStringKeys.ConnectionTinnitusPausedInTinnitusEnvironmentWarningBinauralMessage)
				: UITranslator.GetString(ProFitStringKeys.ConnectionTinnitusPausedInTinnitusEnvironmentWarningMonauralMessage);

			Commands.Add(navViewModel.GetNavigationCommand(FittingViewId.Tinnitus));
		}
	}

	public class MicrophoneOffT2Warning : WarningBase
	{
		/// <summary>
		/// Assigned at the end of the constructor and only read by Content, which evaluates lazily.
		/// </summary>
		private readonly PRINOZO.VirtualFitting.Features.UserControls.T2RemoteControlType _t2RemoteControlType;

		public override string Header => UITranslator.GetString(ProFitStringKeys.ConnectionT2MicrophoneOffHeader);

		public override string? Content
		{
			get
			{
				// None yields null content; the two handled values yield their messages. Any other
				// enum value throws when Content is read, not when the warning is built.
				return _t2RemoteControlType switch
				{
					PRINOZO.VirtualFitting.Features.UserControls.T2RemoteControlType.None => null,

					PRINOZO.VirtualFitting.Features.UserControls.T2RemoteControlType.MicsOff
						=> UITranslator.GetString(ProFitStringKeys.ConnectionT2MicrophoneOffMessage),

					PRINOZO.VirtualFitting.Features.UserControls.T2RemoteControlType.TinnitusUnavailableMicsOff
						=> UITranslator.GetString(ProFitStringKeys.ConnectionT2MicrophoneOffTinnitusAudioRelayRequiredMessage),

					_ => throw new System.NotImplementedException($"Unhandled {nameof(PRINOZO.VirtualFitting.Features.UserControls.T2RemoteControlType)}: {_t2RemoteControlType}."),
				};
			}
		}

		public MicrophoneOffT2Warning(System.Collections.Generic.IEnumerable<System.Tuple<FittingSide, string>> warnings, NavViewModel navViewModel, bool t2RemoteControlTinnitusMicOff, bool t2RemoteControlCoilMicOff, PRINOZO.VirtualFitting.Features.UserControls.T2RemoteControlType t2RemoteControlType) : base(warnings)
		{
			// Commands are added in this order: Tinnitus, then Telecoil, then Initial. For
			// example, both flags true gives three commands; only the coil flag gives Telecoil and
			// Initial; both false gives none.
			if (t2RemoteControlTinnitusMicOff == true)
				Commands.Add(navViewModel.GetNavigationCommand(FittingViewId.Tinnitus));

			if (t2RemoteControlCoilMicOff == true)
				Commands.Add(navViewModel.GetNavigationCommand(FittingViewId.Telecoil));

			// Initial is appended once whenever at least one flag is set, always after the
			// feature-specific commands.
			if (t2RemoteControlTinnitusMicOff || t2RemoteControlCoilMicOff)
				Commands.Add(navViewModel.GetNavigationCommand(FittingViewId.Initial));

			_t2RemoteControlType = t2RemoteControlType;
		}
	}

	public class PowerOffWarning : WarningBase
	{
		public override string Header => UITranslator.GetString(ProFitStringKeys.ConnectionHearingAidsPoweredOffHeader);

		public override string Content => UITranslator.GetString(ProFitStringKeys.ConnectionHearingAidsPoweredOffMessage);

		public PowerOffWarning(System.Collections.Generic.IEnumerable<System.Tuple<FittingSide, string>> warnings, NavViewModel navViewModel) : base(warnings)
		{
			Commands.Add(navViewModel.GetNavigationCommand(FittingViewId.Initial));
		}
	}

	public class SelfCheckInSafeModeWarning : WarningBase
	{
		public override string Header => UITranslator.GetString(ProFitStringKeys.ConnectionAlertSafeModeHeader);
		public override string Content => UITranslator.GetString(ProFitStringKeys.ConnectionAlertSafeModeMessage);

		public SelfCheckInSafeModeWarning(System.Collections.Generic.IEnumerable<System.Tuple<FittingSide, string>> warnings, NavViewModel navViewModel) : base(warnings)

		{
			Commands.Add(navViewModel.GetNavigationCommand(FittingViewId.SelfCheck));
		}
	}

	public class TVStreamerWarning : WarningBase
	{
		public override string Header => UITranslator.GetString(ProFitStringKeys.ConnectionTvStreamerAlertHeader);

		/// <summary>
		/// Formatted on every read with the mobile application name taken from the UI
		/// configuration.
		/// </summary>
		public override string Content => UITranslator.GetFormattedString(ProFitStringKeys.LimitAccessoryTvStreamerMessageFormat, ProFit.Resources.GlobalResources.UIConfigurationManager.GetMobileApplication());

		public TVStreamerWarning(System.Collections.Generic.IEnumerable<System.Tuple<FittingSide, string>> warnings, NavViewModel navViewModel) : base(warnings)
		{
			Commands.Add(navViewModel.GetNavigationCommand(FittingViewId.Initial));
		}
	}

	/// <summary>
	/// Inherits the firmware warning's programmer check and its conditional update command, but
	/// overrides Content, so the remote-programmer message branch is never used here.
	/// </summary>
	public class AftonMicAccessoriesWarning : FirmwareUpdateWarning
	{
		public override string Header => UITranslator.GetString(ProFitStringKeys.ConnectionAftonMicAccessoriesAlertHeader);

		public override string Content => UITranslator.GetString(ProFitStringKeys.ConnectionAftonMicAccessoriesAlertMessage);

		public AftonMicAccessoriesWarning(System.Collections.Generic.IEnumerable<System.Tuple<FittingSide, string>> warnings, NavViewModel navViewModel) : base(warnings, navViewModel)
		{ }
	}

	public class SessionNotesWarning : WarningBase
	{
		public override string Header => UITranslator.GetString(ProFitStringKeys.ConnectionSessionNotesAlertHeader);

		public override string Content => UITranslator.GetString(ProFitStringKeys.SessionNotesAlertMessage);

		/// <summary>
		/// Passes no side entries. The Documents navigation command is wrapped so that a click is
		/// tracked before navigation happens.
		/// </summary>
		public SessionNotesWarning(NavViewModel navViewModel) : base(null)
		{
			var navigateCommand = navViewModel.GetNavigationCommand(FittingViewId.Documents);

			Commands.Add(
				new Zenrovio.Shared.Framework.MVVM.WrappedButtonCommand<Zenrovio.Shared.Framework.MVVM.IButtonCommand>
				(
					navigateCommand,
					executeOverride: _ =>
					{
						// The tracking call runs first, then the same parameter is passed on to
						// the original navigation command.
						ProFit.DataTracking.TrackData.TrackSessionNotesLinkClicked("Alert");
						navigateCommand.Execute(_);
					}
				)
			);
		}
	}

	public class AutomaticEdgeModePlusWarning : WarningBase
	{
		public override string Header => UITranslator.GetString(ProFitStringKeys.ConnectionAlertAutomaticEdgeModePlusHeader);

		public AutomaticEdgeModePlusWarning(System.Collections.Generic.IEnumerable<System.Tuple<FittingSide, string>> warnings, NavViewModel navViewModel, bool isWireless) : base(warnings)
		{
			// Wireless devices format the message with the mobile application name; other devices
			// format it with the translated edge mode label.
			Content = isWireless
				? string.Format(System.Globalization.CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringKeys.ConnectionRealAcousticsAlertEvolvWirelessMessageFormat), ProFit.Resources.GlobalResources.UIConfigurationManager.GetMobileApplication())
				: string.Format(System.Globalization.CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringKeys.ConnectionRealAcousticsAlertNonWirelessMessageFormat), UITranslator.GetString(ProFitStringKeys.General_EdgeMode));

			Commands.Add(navViewModel.GetNavigationCommand(FittingViewId.Initial));
		}
	}

	public class WarningsViewModel : Zenrovio.Shared.Framework.MVVM.PropertyChangedViewModel
	{
		private readonly System.Collections.Generic.List<WarningBase> _warnings;

		public WarningsViewModel(System.Collections.Generic.IEnumerable<WarningBase> warnings)
		{
			// Copies the sequence once, so later changes to the caller's source do not show;
			// WarningsList returns this same list instance.
			_warnings = [.. warnings];
		}

		public System.Collections.Generic.List<WarningBase> WarningsList
		{
			get { return _warnings; }
		}
	}
}

namespace ProFit.Application.GlobalViews.Navigation
{
	using ProFit.Application.MVC;
	using ProFit.Framework.Components;
	using Zenrovio.Shared.Framework.MVVM;
	using System;
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// A named group of navigation buttons whose visible subset follows each button's IsAvailable
	/// flag.
	/// </summary>
	public class Workflow : Zenrovio.Shared.Framework.MVVM.PropertyChangedViewModel
	{
		/// <summary>
		/// Holds every added item, whether or not it is available; AvailableItems filters this
		/// list.
		/// </summary>
		List<CommandButtonViewModel<IFittingViewNavigationButtonCommand>> _items = [];

		private WorkflowId _id;
		public WorkflowId Id
		{
			get { return _id; }
			set { SetProperty(ref _id, value); }
		}

		private string _name = default!;
		public string Name
		{
			get { return _name; }
			set { SetProperty(ref _name, value); }
		}

		public IEnumerable<CommandButtonViewModel<IFittingViewNavigationButtonCommand>> AvailableItems
		{
			// Filters again on every enumeration; no filtered list is stored.
			get { return _items.Where(i => i.IsAvailable); }
		}

		public string AutomationId
		{
			get
			{
				// Built from the enum member's Description attribute when one exists, otherwise
				// from the member name, always behind this prefix.
				string automationIdPrefix = "Workflow_";

				// A value that matches no named member returns an empty array, so the code falls
				// through to ToString.
				System.Reflection.MemberInfo[] memInfo = Id.GetType().GetMember(Id.ToString());
				if (memInfo != null && memInfo.Length > 0)
				{
					object[] attributes = memInfo[0].GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);
					if (attributes != null && attributes.Length > 0)
						return automationIdPrefix + ((System.ComponentModel.DescriptionAttribute)attributes[0]).Description;
				}

				return automationIdPrefix + Id.ToString();
			}
		}

		/// <summary>
		/// Each call appends and subscribes, so adding the same item twice lists it twice and
		/// raises AvailableItems twice per change.
		/// </summary>
		public void AddItem(CommandButtonViewModel<IFittingViewNavigationButtonCommand> item)
		{
			_items.Add(item);
			item.PropertyChanged += Item_PropertyChanged;
		}

		private void Item_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Only IsAvailable changes re-raise AvailableItems, so bindings query the filter
			// again; other item property changes are ignored.
			if (e.PropertyName == nameof(CommandButtonViewModel<IFittingViewNavigationButtonCommand>.IsAvailable))
				RaisePropertyChanged(nameof(AvailableItems));
		}
	}
}

namespace ProFit.Application.GlobalViews.GetStarted
{
	using System;
	using System.Windows.Data;

	/// <summary>
	/// Interaction logic for GetStartedView.xaml
	/// </summary>
	public partial class GetStartedView
	{
		public GetStartedView()
		{
			InitializeComponent();
		}
	}

	/// <summary>
	/// Maps a distance into [ValueForMinDistance, ValueForMaxDistance] and clamps outside
	/// [MinDistance, MaxDistance]. For example, with Min 0, Max 100, values 1 to 2: distance 50
	/// gives 0.5 * 1 + 1 = 1.5, distance -5 gives 1, and distance 150 gives 2. The interpolation
	/// assumes MaxDistance is greater than MinDistance.
	/// </summary>
	public class MouseDistanceToImageSizeConverter : System.Windows.Data.IValueConverter
	{
		public double ValueForMinDistance { get; set; }
		public double ValueForMaxDistance { get; set; }
		public double MinDistance { get; set; }
		public double MaxDistance { get; set; }

		public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// The value must be a boxed double; unboxing any other type throws
			// InvalidCastException.
			var distance = (double)value;

			if (distance < MinDistance)
				return ValueForMinDistance;

			if (distance > MaxDistance)
				return ValueForMaxDistance;

			// The fraction of the input range covered, scaled to the output span and offset by the
			// lower output value; input exactly at either bound lands here and returns that
			// bound's value.
			return (distance - MinDistance) / (MaxDistance - MinDistance) * (ValueForMaxDistance - ValueForMinDistance) + ValueForMinDistance;
		}

		/// <summary>
		/// One-way only; binding back from target to source throws.
		/// </summary>
		public object ConvertBack(object? value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new System.NotImplementedException();
		}
	}

	/// <summary>
	/// Uses the same clamped linear mapping and properties as MouseDistanceToImageSizeConverter.
	/// </summary>
	public class ViewConverter : System.Windows.Data.IValueConverter
	{
		public double ValueForMinDistance { get; set; }
		public double ValueForMaxDistance { get; set; }
		public double MinDistance { get; set; }
		public double MaxDistance { get; set; }

		public object Convert(object value, System.Type targetType, object? parameter, System.Globalization.CultureInfo culture)
		{
			// Same precondition: the bound value must be a boxed double.
			var distance = (double)value;

			if (distance < MinDistance)
				return ValueForMinDistance;

			if (distance > MaxDistance)
				return ValueForMaxDistance;

			return (distance - MinDistance) / (MaxDistance - MinDistance) * (ValueForMaxDistance - ValueForMinDistance) + ValueForMinDistance;
		}

		public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new System.NotImplementedException();
		}
	}
}
