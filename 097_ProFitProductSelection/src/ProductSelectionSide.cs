using System.Linq;
using System.Globalization;
using System;
using System.ComponentModel;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;
using ProFit.Framework.Components;
using ProFit.Framework.Components.Xml;
using ProFit.Framework.Configuration;
using ProFit.Framework.Utils;
using ProFit.ProductSelection.Data;
using ProFit.Resources.GlobalResources;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using Zenrovio.Shared.Framework.MVVM;
using PRINOZO.App.HearingAid;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.DataAccess;

namespace ProFit.ProductSelection
{
	/// <summary>
	/// Each instance serves one Side and reaches the other side's instance through the parent's
	/// Selections, indexed by the side computed once in the constructor; the parent also supplies
	/// the catalog ID, the product groups and the audiogram thresholds used for ranking.
	/// </summary>
	public class ProductSelectionSide : BaseNotifyPropertyChanged, IXmlTextSerializable, IDisposable, ISelectionSide
	{
		/// <summary>
		/// Handed to every HearingAidSelectionConfiguration built here and to the firmware lookups;
		/// ReadXml builds its marketed configuration with NGDataUtils.RepositoryContainer instead
		/// of this one.
		/// </summary>
		private RepositoryContainer _repositoryContainer;

		public Side Side { get; private set; }
		/// <summary>
		/// Raised only by the outermost OkayToChangeState call; a handler that sets Cancel vetoes
		/// the whole change, and nested calls never ask again.
		/// </summary>
		public event CancelEventHandler StateChanging;
		private void OnStateChanging(CancelEventArgs e)
		{
			this.StateChanging?.Invoke(this, e);
		}

		private IBasicLog _logger = BasicLogManager.GetLogger(typeof(ProductSelectionSide));

		/// <summary>
		/// When false, DoneChangingState still unwinds the counter to zero but StateChanged isn't
		/// raised; the event passes this side's Side as its argument.
		/// </summary>
		public bool RaiseStateChangedEvent { get; set; } = true;
		public event EventHandler<Side> StateChanged;
		private void OnStateChanged()
		{
			this.StateChanged?.Invoke(this, this.Side);
		}

		/// <summary>
		/// The ListChanged events carry no data, so handlers must re-read the matching collection;
		/// the style, user control, receiver-type and matrix lists are cleared and refilled in
		/// place, so items held from before a rebuild may no longer be members.
		/// </summary>
		public event EventHandler StylesListChanged;
		private void OnStylesListChanged()
		{
			this.StylesListChanged?.Invoke(this, EventArgs.Empty);
		}

		public event EventHandler UserControlsListChanged;
		private void OnUserControlsListChanged()
		{
			this.UserControlsListChanged?.Invoke(this, EventArgs.Empty);
		}

		public event EventHandler CircuitOptionsListChanged;
		private void OnCircuitOptionsListChanged()
		{
			this.CircuitOptionsListChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Fires when a Circuit Option is toggled
		/// </summary>
		public event EventHandler CircuitOptionsCheckedChanged;

		/// <summary>
		/// Trigger for <see cref="ProductSelectionSide.CircuitOptionsCheckedChanged"/>
		/// </summary>
		private void OnCircuitOptionsCheckedChanged()
		{
			this.CircuitOptionsCheckedChanged?.Invoke(this, EventArgs.Empty);
		}

		public event EventHandler MatricesListChanged;
		private void OnMatricesListChanged()
		{
			this.MatricesListChanged?.Invoke(this, EventArgs.Empty);
		}

		public event EventHandler ReceiverTypeListChanged;
		private void OnReceiverTypeListChanged()
		{
			this.ReceiverTypeListChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Fired with DueToMatrixChange true when a matrix selection changes the selected
		/// instrument, and false when the selection is cleared or a load finishes; it is held back
		/// while m_suppressSelectedInstrumentChangedEvent is set.
		/// </summary>
		public event EventHandler<InstrumentChangedEventArgs> SelectedInstrumentChanged;

		public class InstrumentChangedEventArgs : EventArgs
		{
			public bool DueToMatrixChange { get; set; }
		}

		private void OnSelectedInstrumentChanged(InstrumentChangedEventArgs e)
		{
			this.SelectedInstrumentChanged?.Invoke(this, e);
		}

		private const string ASSEMBLY = "Assembly";
		private const string XML_ERROR = "The object cannot be deserialized from the XML provided.";

		/// <summary>
		/// Element names written by WriteXml and matched by ReadXmlElement with exact,
		/// case-sensitive comparison, so renaming one stops previously written selections from
		/// being read; each element carries its data in a Value attribute.
		/// </summary>
		private const string TAG_SERIALIZATIONVERSION = "SerializationVersion";
		private const string TAG_RICRecieverType = "RICRecieverType";
		private const string TAG_CatalogId = "CatalogId";
		private const string TAG_MasterMarketingLineId = "MasterMarketingLineId";
		private const string TAG_HearingAidConfigurationId = "HearingAidConfigurationId";
		private const string TAG_CrosDeviceType = "CrosDeviceType";
		private const string TAG_Side = "Side";
		private const string TAG_HardwareParameterSetStyle = "HardwareParameterSetStyle";
		private const string TAG_VALUE = "Value";


		/// <summary>
		/// Starts true so a side that never loaded reports success; LoadInstrumentConfig sets it
		/// false for a catalog the parent may not read, a product or style that can't be found, or
		/// a selected instrument whose HacID differs from the saved one.
		/// </summary>
		private bool m_attemptedDeserializationSuccessful = true;

		private readonly Side _oppositeSide;
		private readonly ProductSelectionManager m_parent;
		/// <summary>
		/// Assigned by LoadInstrumentConfig after the catalog check passes and before the product
		/// lookup, so it holds the last attempted configuration even when that load fails.
		/// </summary>
		private ProductSelectionConfiguration m_attemptedDeserializationInstrumentConfig;
		/// <summary>
		/// Stored as a positive ID: ChooseProductItem negates a negative argument before saving it.
		/// Zero until a product item is chosen.
		/// </summary>
		private int m_chosenProductItemID;

		/// <summary>
		/// Circuit options are added by AddCircuitOptionsIfNeeded only when missing and are never
		/// recreated, so their checked states carry over from one product item to the next.
		/// </summary>
		private readonly SelectionInputs m_circuitOptions;
		private readonly SelectionInputs m_userControls;
		private readonly SelectionInputs m_ricRcvrType;
		/// <summary>
		/// The four receiver-type inputs live as long as this object; m_ricRcvrType is refilled
		/// from them on each narrowing pass, so a receiver-type check survives the refill. CustomHR
		/// is never added to the list, though LoadInstrumentConfig may check it and
		/// DetermineDefaultRICReceiverType unchecks it.
		/// </summary>
		private readonly SelectionInput m_ricRcvrTypeStockWithMic;
		private readonly SelectionInput m_ricRcvrTypeStock;
		private readonly SelectionInput m_ricRcvrTypeCustom;
		private readonly SelectionInput m_ricRcvrTypeCustomHR;
		/// <summary>
		/// True only inside LoadInstrumentConfig; Matrix_SelectedChanged passes its negation to the
		/// opposite side so that, during a load, the other side refreshes its recommendation
		/// without reselecting its matrix.
		/// </summary>
		private bool m_currentlyLoadingConfig;
		private SelectionMatrix2 m_currentTextMatrixShouldReturnThisPrivateMatrix;
		/// <summary>
		/// Rows of the chosen product item and the source for every filter; an empty list when
		/// nothing is chosen, and null only after Dispose.
		/// </summary>
		private List<ProductSelectionConfiguration> m_instrumentListForCurrentProductItem;
		/// <summary>
		/// Matrices built from the last narrowed rows and carrying the Recommended flags set by
		/// ranking. The public Matrices list holds separate objects made from the same
		/// configurations; those carry the user's selection and are the ones wired to
		/// Matrix_SelectedChanged.
		/// </summary>
		private SelectionMatrices m_matricesToUseForRanking = new SelectionMatrices();
		private readonly SelectionMatrices m_matrices;
		/// <summary>
		/// Nesting depth of state changes, raised by OkayToChangeState and lowered by
		/// DoneChangingState.
		/// </summary>
		private int m_requestCountToChangeState;
		private ProductSelectionConfiguration m_selectedInstrumentConfig;
		private FittingRange m_selectedInstrumentFittingRange;
		private System.Windows.Media.ImageSource m_selectedInstrumentImage;
		private string m_selectedInstrumentProductName;
		private SelectionInputs m_styles;
		/// <summary>
		/// Set only around the narrowing passes that follow a style or product item change; while
		/// true, FilterOutRowsForThisSelectionInput applies default checks to some user controls
		/// and to PDI and IndCoil.
		/// </summary>
		private bool m_styleWasJustSet;
		/// <summary>
		/// Held true during LoadInstrumentConfig so the many intermediate selections raise
		/// SelectedInstrumentChanged once, at the end.
		/// </summary>
		private bool m_suppressSelectedInstrumentChangedEvent;
		/// <summary>
		/// Set while a narrowing pass runs; the checked-changed handlers return early while it is
		/// set, so the Checked values the pass assigns don't start another pass inside the current
		/// one.
		/// </summary>
		private bool m_suppressSelectionInputCheckedChangedEvents;
		/// <summary>
		/// Overwritten by the SerializationVersion element read in ReadXmlElement; WriteXml writes
		/// 3.
		/// </summary>
		private int m_versionOfLastDeserialization = 2;

		/// <summary>
		/// Set in each narrowing pass from the first row left after the circuit options: true only
		/// if that row exists, lacks the SignatureWired connectivity flag and has a ProductProfile
		/// other than the three listed values. Read by
		/// PbOrDigVcShouldBeDefaultedOnForCurrentSituation for four style keys.
		/// </summary>
		private bool m_currentProductItemIsWiredSignatureOrLater;

		/// <summary>
		/// Mirrors the chooseDefaultReceiver argument of the last narrowing pass: true after a
		/// product item or style change, false after a user toggles a circuit option, user control
		/// or receiver type.
		/// </summary>
		private bool _isDefaultReceiverSelected;

		internal ProductSelectionSide(ProductSelectionManager parent, Side side, PRINOZO.Common.DataAccess.RepositoryContainer repositoryContainer)
		{
			_repositoryContainer = repositoryContainer.ThrowIfNull(nameof(repositoryContainer));
			m_parent = parent;
			this.Side = side;
			// Used to index m_parent.Selections when this side's selection changes the facts for
			// the other side.
			_oppositeSide = side.GetOtherSide();
			m_styles = new SelectionInputs();
			m_circuitOptions = new SelectionInputs();
			m_userControls = new SelectionInputs();
			m_matrices = new SelectionMatrices();
			m_ricRcvrType = new SelectionInputs();
			// Starts the side with no selected instrument; no outside handler can have subscribed
			// yet, so the SelectedInstrumentChanged it fires reaches no one.
			ClearSelectedInstrumentVariables();
			// These keys must match the string indexers used elsewhere, such as
			// m_ricRcvrType["StockWithMic"]; only the display text comes from the translator.
			m_ricRcvrTypeStockWithMic = new SelectionInput(this, "StockWithMic", UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.StockWithMic), true, false, "");
			m_ricRcvrTypeStock = new SelectionInput(this, "Stock", UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Stock), false, false, "");
			m_ricRcvrTypeCustom = new SelectionInput(this, "Custom", UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Custom), false, false, "");
			m_ricRcvrTypeCustomHR = new SelectionInput(this, "CustomHR", UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.CustomHighReliability), false, false, "");
			// An empty instrument list makes the first rebuild produce no styles and no matrices
			// while still creating the three circuit options and the four user controls.
			SetInstrumentListToEmptyDataTable();
			ReloadStylesAndAllChildSelections();
			foreach (SelectionInput selectionInput in m_circuitOptions)
			{
				selectionInput.CheckedChanged += SelectionInput_CircuitOption_CheckedChanged;
			}
			m_ricRcvrTypeStockWithMic.CheckedChanged += SelectionInput_RICRcvrType_CheckedChanged;
			m_ricRcvrTypeStock.CheckedChanged += SelectionInput_RICRcvrType_CheckedChanged;
			m_ricRcvrTypeCustom.CheckedChanged += SelectionInput_RICRcvrType_CheckedChanged;
			m_ricRcvrTypeCustomHR.CheckedChanged += SelectionInput_RICRcvrType_CheckedChanged;
		}

		/// <summary>
		/// When set, WriteXml writes this value instead of the selected configuration's own CROS
		/// device type; ReadXml doesn't set it.
		/// </summary>
		public CrosDeviceType? CrosDeviceType { get; set; }

		public bool IsDefaultReceiverSelected
		{
			get
			{
				return _isDefaultReceiverSelected;
			}
		}

		public string SelectedInstrumentProductName
		{
			get
			{
				return m_selectedInstrumentProductName;
			}
			set
			{
				SetProperty(ref m_selectedInstrumentProductName, value, "SelectedInstrumentProductName");
			}
		}

		public SelectionInputs Styles
		{
			get
			{
				return m_styles;
			}
			set
			{
				SetProperty(ref m_styles, value, "Styles");
			}
		}

		private SelectionInput _selectedStyle;
		/// <summary>
		/// The getter repairs a stale cache: if no style is cached or the cached one is no longer
		/// in Styles, as after a product item change replaced the list, the first style becomes the
		/// only checked one, or null when Styles is empty. The setter needs a non-null value; it
		/// rebuilds the user controls and the narrowing with style defaults, re-ranks, reloads the
		/// public matrices selecting the recommended one, then notifies the dependent properties.
		/// </summary>
		public SelectionInput SelectedStyle
		{
			get
			{
				if (_selectedStyle == null || !Styles.Contains(_selectedStyle))
				{
					_selectedStyle = Styles.FirstOrDefault();
					foreach (var style in Styles)
					{
						style.Checked = false;
					}
					if (_selectedStyle != null)
					{
						_selectedStyle.Checked = true;
					}
				}
				return _selectedStyle;
			}
			set
			{
				_selectedStyle = value;
				foreach (var style in Styles)
				{
					style.Checked = false;
				}
				_selectedStyle.Checked = true;
				OnPropertyChanged("SelectedStyle");
				SetSelectedUserControl(true);
				RankMatricesAndSetRecommended();
				ReloadPublicMatricesListFromPrivateMatricesList(null);
				OnPropertyChanged("RICReceiverType");
				OnPropertyChanged("SelectedRICReceiverType");
				OnPropertyChanged("Matrices");
				OnPropertyChanged("SelectedMatrix");
			}
		}

		public SelectionInputs CircuitOptions
		{
			get
			{
				return m_circuitOptions;
			}
		}

		public SelectionInputs UserControls
		{
			get
			{
				return m_userControls;
			}
		}

		public SelectionMatrices Matrices
		{
			get
			{
				return m_matrices;
			}
		}

		private SelectionMatrix2 _selectedMatrix;
		/// <summary>
		/// Same repair as SelectedStyle: a missing or stale cached matrix falls back to the first
		/// in Matrices, made the only one with Selected set, or null when empty. The setter raises
		/// PropertyChanged before updating the flags and needs a non-null value; the selected
		/// instrument itself changes through Matrix_SelectedChanged, which listens to each public
		/// matrix.
		/// </summary>
		public SelectionMatrix2 SelectedMatrix
		{
			get
			{
				if (_selectedMatrix == null || !Matrices.Contains(_selectedMatrix))
				{
					_selectedMatrix = Matrices.FirstOrDefault();
					foreach (var matrix in Matrices)
					{
						matrix.Selected = false;
					}
					if (_selectedMatrix != null)
					{
						_selectedMatrix.Selected = true;
					}
				}
				return _selectedMatrix;
			}
			set
			{
				_selectedMatrix = value;
				OnPropertyChanged("SelectedMatrix");

				foreach (var matrix in Matrices)
				{
					matrix.Selected = false;
				}
				_selectedMatrix.Selected = true;
			}
		}

		public System.Windows.Media.ImageSource SelectedInstrumentImage
		{
			get
			{
				return m_selectedInstrumentImage;
			}
			set
			{
				SetProperty(ref m_selectedInstrumentImage, value, "SelectedInstrumentImage");
			}
		}

		public FittingRange SelectedInstrumentFittingRange
		{
			get
			{
				return m_selectedInstrumentFittingRange;
			}
		}

		public ProductSelectionConfiguration SelectedInstrumentConfig
		{
			get
			{
				return m_selectedInstrumentConfig;
			}
		}

		public bool HasSelectedInstrument
		{
			get
			{
				return m_selectedInstrumentConfig != null;
			}
		}

		public SelectionInputs RICReceiverType
		{
			get
			{
				return m_ricRcvrType;
			}
		}

		private SelectionInput _selectedRICReceiverType;
		/// <summary>
		/// Unlike the other getters, a null cache triggers a reset only when RICReceiverType has
		/// entries, and a reset also re-ranks and reloads the public matrices, so reading this
		/// property can change the selected matrix. Example: list [StockWithMic, Stock] and a null
		/// cache make StockWithMic the only checked entry and reselect the recommended matrix.
		/// </summary>
		public SelectionInput SelectedRICReceiverType
		{
			get
			{
				if (_selectedRICReceiverType == null ? RICReceiverType.Any() : !RICReceiverType.Contains(_selectedRICReceiverType))
				{
					_selectedRICReceiverType = RICReceiverType.FirstOrDefault();
					foreach (var style in RICReceiverType)
					{
						style.Checked = false;
					}
					if (_selectedRICReceiverType != null)
					{
						_selectedRICReceiverType.Checked = true;
					}

					RankMatricesAndSetRecommended();
						ReloadPublicMatricesListFromPrivateMatricesList(null);
					OnPropertyChanged("Matrices");
					OnPropertyChanged("SelectedMatrix");
					OnPropertyChanged("RICReceiverType");
					OnPropertyChanged("SelectedRICReceiverType");
				}
				return _selectedRICReceiverType;
			}
			// A null value unchecks every receiver type and only notifies; a non-null value is
			// checked and then runs the same rebuild as the SelectedStyle setter.
			set
			{
				_selectedRICReceiverType = value;
				
				OnPropertyChanged("SelectedRICReceiverType");
				
				foreach (var style in RICReceiverType)
				{
					style.Checked = false;
				}
				if (value != null)
				{
					_selectedRICReceiverType.Checked = true;
					
					SetSelectedUserControl(true);
					RankMatricesAndSetRecommended();
					ReloadPublicMatricesListFromPrivateMatricesList(null);
					OnPropertyChanged("Matrices");
					OnPropertyChanged("SelectedMatrix");
				}
			}
		}

		public bool HasSelection
		{
			get
			{
				return this.HasSelectedInstrument;
			}
		}

		public bool AttemptedDeserializationSuccessful
		{
			get
			{
				return m_attemptedDeserializationSuccessful;
			}
		}

		/// <summary>
		/// A negative ID asks for the marketed-series-only read of that item: the search uses the
		/// ID as given, then its positive value filters the configurations and is stored. Example:
		/// -42 must match an item ID in the parent's groups; configurations are then fetched with
		/// the flag set and filtered to ProductItemId 42. An unknown ID throws
		/// ProductSelectionDeserializedProductNotFoundException before any state changes, and a
		/// vetoed state change leaves everything as it was.
		/// </summary>
		public void ChooseProductItem(int productItemID)
		{
			IGroupItem item = null;
			foreach (ProductGroup group in m_parent.ProductGroups)
			{
				foreach (IGroupItem candidate in group.ProductItems)
				{
					if (candidate.ID == productItemID)
					{
						item = candidate;
						break;
					}
				}
				if (item != null)
				{
					break;
				}
			}
			if (item == null)
			{
				throw new ProductSelectionDeserializedProductNotFoundException(string.Format(CultureInfo.InvariantCulture, "You cannot choose the ProductItem with ID of {0} because it does not exist.", productItemID));
			}

			bool marketedProductSeriesOnlyRead = false;
			if (productItemID < 0)
			{
				productItemID *= -1;
				marketedProductSeriesOnlyRead = true;
			}
			// The nested ClearSelection finds the counter already raised, so it neither asks
			// StateChanging again nor raises StateChanged; the finally below unwinds the counter
			// even if loading the configurations throws.
			if (this.OkayToChangeState())
			{
				try
				{
					this.ClearSelection();
					m_chosenProductItemID = productItemID;
					var firstReadGroupIdList = FirstReadTracker.GetListOfFirstReadGroupIdsReadByThisMachine();
					// Fetches every configuration of the parent's catalog and filters them in
					// memory; this machine's first-read group IDs are passed along to the data
					// provider.
					var allConfigurations = ProductSelectionDataManager.Common.DataProvider.GetAllConfigurations(m_parent.m_catalogID, marketedProductSeriesOnlyRead, firstReadGroupIdList);
					m_instrumentListForCurrentProductItem = allConfigurations.Where((c) => { return c.ProductItemId == productItemID; }).ToList(); //select all of the instruments in this product item
					this.ReloadStylesAndAllChildSelections();
				}
				finally
				{
					this.DoneChangingState();
				}
			}
			else
			{
				 Debug.Assert(false, "Attempted to change the ProductItem dropdown in ProductSelection, and the call was silently ignored!");
			}
		}

		/// <summary>
		/// Old style inputs are unhooked before the list is cleared so discarded inputs can't call
		/// back. The new first style is checked before its handler is attached, so that check
		/// triggers no extra pass. The user controls are recreated, losing their checks, while the
		/// circuit options are kept.
		/// </summary>
		private void ReloadStylesAndAllChildSelections()
		{
			foreach (SelectionInput selectionInput in this.Styles)
			{
				selectionInput.CheckedChanged -= SelectionInput_Style_CheckedChanged;
			}
			this.Styles.Clear();
			foreach (SelectionInput selectionInput in this.CreateStyleSelectionsForThisProductItemAndSelectFirstOne())
			{
				selectionInput.CheckedChanged += SelectionInput_Style_CheckedChanged;
				m_styles.Add(selectionInput);
			}

			InitializeUserControls();

			// Narrows with style defaults and a default receiver type; both flags are reset in
			// finally so an exception can't leave the handlers muted.
			m_suppressSelectionInputCheckedChangedEvents = true;
			m_styleWasJustSet = true;
			try
			{
				SetEnabledStatesOfAllSelectionInputs(true);
			}
			finally
			{
				m_suppressSelectionInputCheckedChangedEvents = false;
				m_styleWasJustSet = false;
			}
			this.OnStylesListChanged();
			this.OnCircuitOptionsListChanged();
			this.OnUserControlsListChanged();
			OnPropertyChanged("Styles");
			OnPropertyChanged("CircuitOptions");
			OnPropertyChanged("UserControls");
			OnPropertyChanged("RICReceiverType");
			OnPropertyChanged("SelectedStyle");
		}

		/// <summary>
		/// Narrows the product item's rows in a fixed order, first style, then each circuit option,
		/// then the user control, then the receiver type, updating each input's enabled and checked
		/// state on the way. The surviving rows become candidate matrices, and the ranked and
		/// public lists are rebuilt only when the candidates differ from the current ones.
		/// chooseDefaultReceiver lets ranking pick a receiver type; the handlers pass false so the
		/// user's receiver choice stands.
		/// </summary>
		private void SetEnabledStatesOfAllSelectionInputs(bool chooseDefaultReceiver = false)
		{
			_isDefaultReceiverSelected = chooseDefaultReceiver;

			if (m_instrumentListForCurrentProductItem != null)
			{
				IReadOnlyList<ProductSelectionConfiguration> arbitraryControlledContextForOutputHeader = null;
				IReadOnlyList<ProductSelectionConfiguration> arbitraryRowContextForOutputHeader = null;

				// Each style is enabled only when it has rows, and a disabled style is unchecked.
				// The rows of the first enabled style are kept as a fallback, and the rows of the
				// last checked style drive the rest of the pass.
				foreach (SelectionInput selectionInput in Styles)
				{
					IReadOnlyList<ProductSelectionConfiguration> selectedLevelAndProgramFilteredRows = this.FilterProductsBasedOnStyleKey(selectionInput.Key);
					if (selectedLevelAndProgramFilteredRows.Count == 0)
					{
						selectionInput.SetEnabled(false);
						selectionInput.Checked = false;
					}
					else
					{
						selectionInput.SetEnabled(true);
						if (arbitraryRowContextForOutputHeader == null)
						{
							arbitraryRowContextForOutputHeader = selectedLevelAndProgramFilteredRows;
						}
					}
					if (selectionInput.Checked)
					{
						arbitraryControlledContextForOutputHeader = selectedLevelAndProgramFilteredRows;
					}
				}

				// With no style checked, the first enabled style is checked and its rows used;
				// with no enabled style the pass continues on an empty list. Example: styles A (0
				// rows), B (5 rows) and C (3 rows), none checked: A is disabled, B is checked and
				// its 5 rows are narrowed.
				if (arbitraryControlledContextForOutputHeader == null)
				{
					if (arbitraryRowContextForOutputHeader != null)
					{
						foreach (SelectionInput selectionInput in m_styles)
						{
							if (selectionInput.Enabled)
							{
								selectionInput.Checked = true;
								arbitraryControlledContextForOutputHeader = arbitraryRowContextForOutputHeader;
								break;
							}
						}
					}
					else
					{
						arbitraryControlledContextForOutputHeader = new List<ProductSelectionConfiguration>();
					}
				}

				// Ensures PDI, IndCoil and ATR exist, in that order, before they filter.
				AddCircuitOptionsIfNeeded();

				List<ProductSelectionConfiguration> filteredListOfRows = new List<ProductSelectionConfiguration>(arbitraryControlledContextForOutputHeader);

				// The circuit options chain: each filters the result of the one before. Example:
				// 10 rows, 4 of them with a telecoil, IndCoil enabled and unchecked: the 6 rows
				// without a telecoil pass on to ATR.
				foreach (SelectionInput selectionInput in m_circuitOptions)
				{
					filteredListOfRows = this.FilterOutRowsForThisSelectionInput(filteredListOfRows, selectionInput);
				}
				this.OnCircuitOptionsListChanged();
				OnPropertyChanged("CircuitOptions");

				// Re-adds any user control a previous pass removed, so a control can come back
				// when the rows change; re-added controls go to the end of the list.
				this.AddAllUserControls();
				ProductSelectionConfiguration currentlyCheckedCircuitConfigPrototypeRow = filteredListOfRows.FirstOrDefault();
				m_currentProductItemIsWiredSignatureOrLater = currentlyCheckedCircuitConfigPrototypeRow != null && !currentlyCheckedCircuitConfigPrototypeRow.MarketedHearingAidConfiguration.ConnectivityCapabilities.HasFlag(ConnectivityCapabilities.SignatureWired) && currentlyCheckedCircuitConfigPrototypeRow?.MarketedHearingAidConfiguration.ProductProfile != "Goober" && currentlyCheckedCircuitConfigPrototypeRow?.MarketedHearingAidConfiguration.ProductProfile != "Yak" && currentlyCheckedCircuitConfigPrototypeRow?.MarketedHearingAidConfiguration.ProductProfile != "Zucchini";

				List<ProductSelectionConfiguration> currentRows = filteredListOfRows;
				List<ProductSelectionConfiguration> matrixRows = null;
				SelectionInput userControlWithCheckedRow = null;

				// Unlike the circuit options, every user control is tested against the same
				// circuit-option result, so each one's enabled state reflects all those rows; the
				// rows of the checked control become the candidate matrix rows, and the last
				// checked control wins if several are checked.
				foreach (SelectionInput userControl in m_userControls)
				{
					List<ProductSelectionConfiguration> rows = this.FilterOutRowsForThisSelectionInput(currentRows, userControl);
					if (userControl.Checked)
					{
						matrixRows = this.FilterOutRowsForThisSelectionInput(currentRows, userControl);
						userControlWithCheckedRow = userControl;
					}
				}

				if (m_instrumentListForCurrentProductItem.Count > 0)
				{
					// Controls that are disabled and unchecked are dropped. Example: every row has
					// a digital volume control without a push button: DigVC matches every row, so
					// it is disabled but checked, while None, PB and DigVC_PB match none, so they
					// are disabled, unchecked and removed.
					this.RemoveUserControlIfDisabledAndNotChecked("None");
					this.RemoveUserControlIfDisabledAndNotChecked("DigVC");
					this.RemoveUserControlIfDisabledAndNotChecked("PB");
					this.RemoveUserControlIfDisabledAndNotChecked("DigVC_PB");
					// If no control ended up checked, the first remaining one is checked and its
					// rows taken.
					if (userControlWithCheckedRow == null)
					{
						foreach (SelectionInput userControl in m_userControls)
						{
							userControl.Checked = true;
							matrixRows = this.FilterOutRowsForThisSelectionInput(currentRows, userControl);
							break;
						}
					}
				}
				OnUserControlsListChanged();
				OnPropertyChanged("UserControls");

				// Receiver types are judged on the circuit-option result, not on the user-control
				// result; the list is emptied and refilled from the shared inputs on every pass.
				List<ProductSelectionConfiguration> rowsForReceiverType = currentRows;

				m_ricRcvrType.Clear();
				if (rowsForReceiverType.Count > 0)
				{
					bool atLeastOneReceiverTypeIsAvailable = false;
					// Receiver types are offered only when the first row has shell code C2569, and
					// each type is listed only if some row has it. In this branch the user-control
					// rows are always replaced: by the rows of the checked receiver type, with
					// Custom and CustomHR both taking the Custom rows, or, with none checked, by
					// the rows reduced to one per output and gain pair.
					if (rowsForReceiverType[0].MarketedHearingAidConfiguration.ShellCode == ShellCode.C2569)
					{
						atLeastOneReceiverTypeIsAvailable = true;

						if (FilterOutRowsForRICReceiverTypeSelectionInput(rowsForReceiverType, PRINOZO.TeldeLia.Definition.ProductStructures.RICReceiverType.StockWithMic).Count > 0)
						{
							m_ricRcvrType.Add(m_ricRcvrTypeStockWithMic);
						}

						if (FilterOutRowsForRICReceiverTypeSelectionInput(rowsForReceiverType, PRINOZO.TeldeLia.Definition.ProductStructures.RICReceiverType.Stock).Count > 0)
						{
							m_ricRcvrType.Add(m_ricRcvrTypeStock);
						}

						bool selectedRowsHasAnyCustomVariants = FilterOutRowsForRICReceiverTypeSelectionInput(rowsForReceiverType, PRINOZO.TeldeLia.Definition.ProductStructures.RICReceiverType.Custom).Count > 0;
						if (selectedRowsHasAnyCustomVariants)
						{
							m_ricRcvrType.Add(m_ricRcvrTypeCustom);
						}

						if (chooseDefaultReceiver)
							DetermineDefaultRICReceiverType(rowsForReceiverType);

						if ((m_ricRcvrType["StockWithMic"]?.Checked).GetValueOrDefault())
						{
							matrixRows = this.FilterOutRowsForRICReceiverTypeSelectionInput(rowsForReceiverType, PRINOZO.TeldeLia.Definition.ProductStructures.RICReceiverType.StockWithMic);
						}
						else if ((m_ricRcvrType["Stock"]?.Checked).GetValueOrDefault())
						{
							matrixRows = this.FilterOutRowsForRICReceiverTypeSelectionInput(rowsForReceiverType, PRINOZO.TeldeLia.Definition.ProductStructures.RICReceiverType.Stock);
						}
						else if ((m_ricRcvrType["Custom"]?.Checked).GetValueOrDefault() || (m_ricRcvrType["CustomHR"]?.Checked).GetValueOrDefault())
						{
							matrixRows = this.FilterOutRowsForRICReceiverTypeSelectionInput(rowsForReceiverType, PRINOZO.TeldeLia.Definition.ProductStructures.RICReceiverType.Custom);
						}
						else
						{
							matrixRows = this.FilterOutRowsForDuplicateMatrices(rowsForReceiverType);
						}
					}

					foreach (SelectionInput selectionInput in m_ricRcvrType)
					{
						selectionInput.SetEnabled(atLeastOneReceiverTypeIsAvailable);
					}
				}
				this.OnReceiverTypeListChanged();
				if (matrixRows == null && filteredListOfRows.Count > 0 && filteredListOfRows[0].MarketedHearingAidConfiguration.ShellCode == ShellCode.C2568)
				{
					//filter out receiver types; there should be none because the filteredRows above has already been filtered for BTE
					//and it is not allowed to specify BTE's which have someting other than Stock for receiver type.
					matrixRows = filteredListOfRows;
				}

				// One candidate matrix per row, built fresh on every pass.
				SelectionMatrices newMatrices = new SelectionMatrices();
				if (matrixRows != null)
				{
					foreach (var row in matrixRows)
					{
						var smNew = new SelectionMatrix2(this, row);
						newMatrices.Add(smNew);
					}
				}

				//Only rebuild the matrix list when it's actually been changed.
				bool needToRebuild = m_matricesToUseForRanking.Count != newMatrices.Count;
				// An equal count isn't enough while a C2569 instrument is selected: the rebuild is
				// forced when its receiver type differs from Stock if the Stock input is checked,
				// or from Custom otherwise. Example: selected instrument Custom, user checks
				// Stock, same number of rows: rebuilt.
				if (!needToRebuild && SelectedInstrumentConfig != null && SelectedInstrumentConfig.MarketedHearingAidConfiguration.ShellCode == ShellCode.C2569)
				{
					var selection = m_ricRcvrTypeStock.Checked ? PRINOZO.TeldeLia.Definition.ProductStructures.RICReceiverType.Stock : PRINOZO.TeldeLia.Definition.ProductStructures.RICReceiverType.Custom;

					if (m_selectedInstrumentConfig.RICReceiverType != selection)
					{
						needToRebuild = true;
					}
				}

				if (!needToRebuild)
				{
					// Compares position by position on HacID and circuit configuration name, so
					// the same candidates in a different order also force a rebuild.
					for (int i = 0; i < m_matricesToUseForRanking.Count; i++)
					{
						var aHacID = m_matricesToUseForRanking[i].InstrumentDataThisMatrixRepresents.MarketedHearingAidConfiguration.HearingAidConfigurationId;
						var bHacID = newMatrices[i].InstrumentDataThisMatrixRepresents.MarketedHearingAidConfiguration.HearingAidConfigurationId;
						var aCircuitID = m_matricesToUseForRanking[i].InstrumentDataThisMatrixRepresents.MarketedHearingAidConfiguration.CircuitConfiguration.Name;
						var bCircuitID = newMatrices[i].InstrumentDataThisMatrixRepresents.MarketedHearingAidConfiguration.CircuitConfiguration.Name;
						if (aHacID != bHacID || aCircuitID != bCircuitID)
						{
							needToRebuild = true;
							break;
						}
					}
				}

				// A rebuild re-ranks and reloads the public list selecting the recommended matrix,
				// which can change the selected instrument; without one, the user's current matrix
				// stays selected.
				if (needToRebuild)
				{
					m_matricesToUseForRanking = newMatrices;
					this.RankMatricesAndSetRecommended();
					this.ReloadPublicMatricesListFromPrivateMatricesList(null);
				}
			}
		}

		/// <summary>
		/// Exact match on the untranslated style key; returns a new list on each call.
		/// </summary>
		private IReadOnlyList<ProductSelectionConfiguration> FilterProductsBasedOnStyleKey(string styleKey)
		{
			return m_instrumentListForCurrentProductItem.Where((c) => { return c.MarketedStyleUntranslatedKey == styleKey; }).ToList(); //select all of the instruments in this product item
		}

		/// <summary>
		/// One input per distinct untranslated key, in the order the keys first appear in the rows,
		/// with the translated style as text; the first is checked. Example: row keys A, B, A, C
		/// give inputs A (checked), B and C; no rows give an empty list.
		/// </summary>
		private List<SelectionInput> CreateStyleSelectionsForThisProductItemAndSelectFirstOne()
		{
			var keysEncountered = new HashSet<string>();
			var newSelectionsList = new List<SelectionInput>();
			foreach (var row in m_instrumentListForCurrentProductItem)
			{
				if (!keysEncountered.Contains(row.MarketedStyleUntranslatedKey))
				{
					var selectionInput = new SelectionInput(this, row.MarketedStyleUntranslatedKey, row.MarketedStyle, false, true, "");
					keysEncountered.Add(selectionInput.Key);
					newSelectionsList.Add(selectionInput);
				}
			}

			if (keysEncountered.Count > 0)
			{
				newSelectionsList[0].Checked = true;
			}
			return newSelectionsList;
		}

		/// <summary>
		/// Exact match on receiver type, so CustomHighReliability rows are not returned when asking
		/// for Custom.
		/// </summary>
		private List<ProductSelectionConfiguration> FilterOutRowsForRICReceiverTypeSelectionInput(List<ProductSelectionConfiguration> startingList, RICReceiverType ricReceiverType)
		{
			List<ProductSelectionConfiguration> newRows = new List<ProductSelectionConfiguration>();
			foreach (ProductSelectionConfiguration row in startingList)
			{
				if (row.RICReceiverType == ricReceiverType)
				{
					newRows.Add(row);
				}
			}
			return newRows;
		}

		/// <summary>
		/// Keeps the first row for each matrix output and gain pair, in order. Example: rows with
		/// (output, gain) (P, G1), (P, G1), (Q, G2) keep the first and third. Each row is checked
		/// against all rows kept so far, so the work grows with the square of the row count.
		/// </summary>
		private List<ProductSelectionConfiguration> FilterOutRowsForDuplicateMatrices(List<ProductSelectionConfiguration> startingList)
		{
			List<ProductSelectionConfiguration> newRows = new List<ProductSelectionConfiguration>();
			foreach (ProductSelectionConfiguration row in startingList)
			{
				bool needToAddToList = true;
				foreach (ProductSelectionConfiguration existingRow in newRows)
				{
					if (existingRow.MarketedHearingAidConfiguration.Matrix.Output == row.MarketedHearingAidConfiguration.Matrix.Output && existingRow.MarketedHearingAidConfiguration.Matrix.Gain == row.MarketedHearingAidConfiguration.Matrix.Gain)
					{
						needToAddToList = false;
						break;
					}
				}
				if (needToAddToList)
				{
					newRows.Add(row);
				}
			}
			return newRows;
		}

		/// <summary>
		/// Splits the rows by the key's predicate and sets the input's state from the split: no row
		/// matches, disabled and unchecked; every row matches, disabled and checked; otherwise
		/// enabled with its check kept. It returns the matching rows when checked and the others
		/// when not, so an unchecked enabled option means without the feature, and a disabled
		/// option passes every row through. An unknown key throws from GetDelegateForKey.
		/// </summary>
		private List<ProductSelectionConfiguration> FilterOutRowsForThisSelectionInput(IEnumerable<ProductSelectionConfiguration> startingList, SelectionInput si)
		{
			var rowsThatMeetCriteria = new List<ProductSelectionConfiguration>(); //list to return; no matter which state this selection input is in, this WILL determine how to spawn viable matrix objects
			var rowsThatDoNotMeetCriteria = new List<ProductSelectionConfiguration>(); //list to return; no matter which state this selection input is in, this has "no bearing on anything" when a value in the category is selected.
			Func<CircuitConfiguration, bool> predicateEvaluator = GetDelegateForKey(si.Key); //this will be the thing that determines whether something is ruled "possible" or "not" when it comes to its filter report data item.

			foreach (ProductSelectionConfiguration row in startingList)
			{
				if (predicateEvaluator(row.MarketedHearingAidConfiguration.CircuitConfiguration))
				{
					rowsThatMeetCriteria.Add(row);
				}
				else
				{
					rowsThatDoNotMeetCriteria.Add(row);
				}
			}

			if (rowsThatMeetCriteria.Count == 0)
			{
				si.SetEnabled(false);
				si.Checked = false;
			}
			else if (rowsThatDoNotMeetCriteria.Count == 0)
			{
				si.SetEnabled(false);
				si.Checked = true;
			}
			else
			{
				si.SetEnabled(true);
				// Right after a style change some user controls take their default check from
				// PbOrDigVcShouldBeDefaultedOnForCurrentSituation, and a control defaulted on
				// unchecks every other user control, keeping them exclusive. These defaults apply
				// only when the rows are mixed, since the two branches above already fix the
				// check.
				if (m_styleWasJustSet && m_userControls.Contains(si))
				{
					SelectionInput selectedStyleFrame = this.FigureOutSelectedStyle();
					if ((selectedStyleFrame.Key == "PC_STYLE_4" || selectedStyleFrame.Key == "PC_STYLE_4_R" || selectedStyleFrame.Key == "PC_STYLE_301" || selectedStyleFrame.Key == "PC_STYLE_4_312") && si.Key == "PB" || si.Key == "DigVC")
					{
						si.Checked = this.PbOrDigVcShouldBeDefaultedOnForCurrentSituation();
						if (si.Checked)
						{
							foreach (SelectionInput userControl in m_userControls.Where(item => item.Key != si.Key))
							{
								userControl.Checked = false;
							}
						}
					}
				}
				else if (m_styleWasJustSet && si.Key == "PDI")
				{
					// After a style change PDI defaults on for the style key BTE 312 and, when
					// enabled, for the data provider's custom style keys.
					var styleInputFrame = this.FigureOutSelectedStyle();
					if (styleInputFrame != null)
					{
						if (styleInputFrame.Key == "BTE 312")
						{
							si.Checked = true;
						}
						else if (ProductSelectionDataManager.Common.DataProvider.CustomStyleKeys.Contains(styleInputFrame.Key) && si.Enabled)
						{
							si.Checked = true;
						}
					}
				}
				else if (m_styleWasJustSet && si.Key == "IndCoil")
				{
					// After a style change IndCoil defaults off for the data provider's custom
					// style keys.
					var styleInputFrame = this.FigureOutSelectedStyle();
					if (styleInputFrame != null)
					{
						if (ProductSelectionDataManager.Common.DataProvider.CustomStyleKeys.Contains(styleInputFrame.Key) && si.Enabled)
						{
							si.Checked = false;
						}
					}

				}
			}
			return si.Checked ? rowsThatMeetCriteria : rowsThatDoNotMeetCriteria;
		}

		/// <summary>
		/// The four user-control predicates exclude each other: None needs no volume control and no
		/// switch, PB a push button without a digital volume control, DigVC a digital volume
		/// control without a push button, DigVC_PB both. The circuit-option predicates each test
		/// one flag. Any other key throws NotImplementedException.
		/// </summary>
		private Func<CircuitConfiguration, bool> GetDelegateForKey(string key)
		{
			switch (key)
			{
				case "None":
				{
					return (c => (c.PhysicalVolumeControlType == PhysicalVolumeControlType.None && c.SwitchType == SwitchType.None));
				}
				case "PB":
				{
					return (c => (c.SwitchType == SwitchType.PushButton && c.PhysicalVolumeControlType != PhysicalVolumeControlType.Digital));
				}
				case "DigVC":
				{
					return (c => (c.PhysicalVolumeControlType == PhysicalVolumeControlType.Digital && c.SwitchType != SwitchType.PushButton));
				}
				case "DigVC_PB":
				{
					return (c => (c.PhysicalVolumeControlType == PhysicalVolumeControlType.Digital && c.SwitchType == SwitchType.PushButton));
				}

				case "PDI":
				{
					return (c => c.IsDirectional);
				}
				case "IndCoil":
				{
					return (c => c.HasTelecoil);
				}
				case "ATR":
				{
					return (c => c.HasGmr);
				}
				default:
				{
					throw new NotImplementedException("Code doesn't handle key of " + key);
				}
			}
		}

		/// <summary>
		/// Returns false with no checked style. The listed catalog IDs, and three target-audience
		/// checks, one of them only with locale it, switch to another rule: the ten listed style
		/// keys get false and every other style true. Otherwise the four listed keys get
		/// m_currentProductItemIsWiredSignatureOrLater and every other style true. Example: catalog
		/// 720 with PC_STYLE_2 gives false; a catalog outside the list, no matching audience and
		/// PC_STYLE_2 give true.
		/// </summary>
		private bool PbOrDigVcShouldBeDefaultedOnForCurrentSituation()
		{
			SelectionInput checkedStyle = this.FigureOutSelectedStyle();
			if (checkedStyle != null)
			{
				bool styleShouldAlwaysBeDefaultedOn = false;
				switch (m_parent.m_catalogID)
				{
					case 18:
					case 720:
					case 728:
					case 775:
					case 778:
					{
						styleShouldAlwaysBeDefaultedOn = true;
						break;
					}
				}

				if (TranslationContext.CurrentTargetAudience == (string)TargetAudience.ZenrovioItaly || TranslationContext.CurrentTargetAudience == (string)TargetAudience.TaldaVanItaly || (TranslationContext.CurrentTargetAudience == (string)TargetAudience.BrarilioPartnerEMEA && TranslationContext.CurrentLocale == "it"))
				{
					styleShouldAlwaysBeDefaultedOn = true;
				}

				if (styleShouldAlwaysBeDefaultedOn)
				{
					if (checkedStyle.Key == "PC_STYLE_4" || checkedStyle.Key == "PC_STYLE_4_R" || checkedStyle.Key == "PC_STYLE_4_312" || checkedStyle.Key == "PC_STYLE_301" || checkedStyle.Key == "PC_STYLE_2" || checkedStyle.Key == "PC_STYLE_2_R" || checkedStyle.Key == "PC_STYLE_1" || checkedStyle.Key == "PC_STYLE_1_R" || checkedStyle.Key == "PC_STYLE_7" || checkedStyle.Key == "PC_STYLE_7_R")
					{
						return false;
					}
					else
					{
						return true;
					}
				}
				else
				{
					if (checkedStyle.Key == "PC_STYLE_4" || checkedStyle.Key == "PC_STYLE_4_R" || checkedStyle.Key == "PC_STYLE_301" || checkedStyle.Key == "PC_STYLE_4_312")
					{
						return m_currentProductItemIsWiredSignatureOrLater;
					}
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// First checked style or null; unlike the SelectedStyle getter it changes nothing.
		/// </summary>
		private SelectionInput FigureOutSelectedStyle()
		{
			SelectionInput checkedLevelAndProgramSelection = null;
			foreach (SelectionInput selection in m_styles)
			{
				if (selection.Checked)
				{
					checkedLevelAndProgramSelection = selection;
					break;
				}
			}
			return checkedLevelAndProgramSelection;
		}

		/// <summary>
		/// Public matrices are rebuilt as new objects from the ranked list's configurations, so
		/// none carries an old Selected flag, and the old ones are unhooked first. With a matrix
		/// given, the one with the same output, gain and slope is selected and the recommended one
		/// only marked; with null the recommended one is selected. If nothing ends up selected, the
		/// selected instrument is cleared and SelectedInstrumentChanged fires.
		/// </summary>
		private void ReloadPublicMatricesListFromPrivateMatricesList(SelectionMatrix2 privateMatrixToSelectOrNullToUseRecommended)
		{
			foreach (var matrix in m_matrices)
			{
				matrix.SelectedChanged -= Matrix_SelectedChanged;
			}
			m_matrices.Clear();
			if (m_matricesToUseForRanking.Count > 0)
			{
				foreach (var privateMatrix in m_matricesToUseForRanking)
				{
					var publicMatrix = new SelectionMatrix2(this, privateMatrix.InstrumentDataThisMatrixRepresents);
					publicMatrix.SelectedChanged += Matrix_SelectedChanged;
					m_matrices.Add(publicMatrix);
				}
			}
			if (privateMatrixToSelectOrNullToUseRecommended != null)
			{
				TransferRecommendedMatrixFromPrivateToPublicList(false);
				SelectSpecificPublicMatrix(privateMatrixToSelectOrNullToUseRecommended);
			}
			else
			{
				TransferRecommendedMatrixFromPrivateToPublicList(true);
			}
			bool anythingSelected = false;
			foreach (var matrix in m_matrices)
			{
				if (matrix.Selected)
				{
					anythingSelected = true;
					break;
				}
			}
			if (!anythingSelected)
			{
				this.ClearSelectedInstrumentVariables();
			}

			this.OnMatricesListChanged();
		}

		/// <summary>
		/// Clears Recommended on the public list, then takes the first recommended ranked matrix
		/// and marks the public matrix with the same full matrix string, selecting it if asked. The
		/// method stops after that first recommended matrix even when no public matrix matches it.
		/// </summary>
		private void TransferRecommendedMatrixFromPrivateToPublicList(bool selectTheRecommendedMatrix)
		{
			foreach (SelectionMatrix2 privateMatrix in m_matrices)
			{
				privateMatrix.SetRecommended(false);
			}
			foreach (SelectionMatrix2 publicMatrix in m_matricesToUseForRanking)
			{
				if (publicMatrix.Recommended)
				{
					foreach (SelectionMatrix2 privateMatrix in m_matrices)
					{
						if (privateMatrix.MatrixFull == publicMatrix.MatrixFull)
						{
							privateMatrix.SetRecommended(true);
							if (selectTheRecommendedMatrix)
							{
								privateMatrix.Selected = true;
								return;
							}
							else
							{
								break;
							}
						}
					}
					return;
				}
			}
		}

		/// <summary>
		/// Matches on peak output, gain and slope, not on the full matrix string; the first match
		/// is selected, and no match leaves the list unselected.
		/// </summary>
		private void SelectSpecificPublicMatrix(SelectionMatrix2 privateMatrixToMatch)
		{
			foreach (SelectionMatrix2 privateMatrix in m_matrices)
			{
				if (privateMatrix.PeakOutput == privateMatrixToMatch.PeakOutput && privateMatrix.Gain == privateMatrixToMatch.Gain && privateMatrix.Slope == privateMatrixToMatch.Slope)
				{
					privateMatrix.Selected = true;
					return;
				}
			}
		}



		/// <summary>
		/// Keeps the current instrument selected across the reload by finding the ranked matrix
		/// whose full string equals the selected configuration's matrix; if none is found, the
		/// recommended one is selected instead. The counter is raised and lowered directly, so an
		/// OkayToChangeState made during the reload skips StateChanging, and this refresh raises no
		/// StateChanged itself.
		/// </summary>
		internal void RefreshMatrixListDueToPreferenceChange()
		{
			if (this.HasSelectedInstrument)
			{
				SelectionMatrix2 privateMatrixToSelect = null;
				foreach (var candidate in m_matricesToUseForRanking)
				{
					if (candidate.MatrixFull == m_selectedInstrumentConfig.MarketedHearingAidConfiguration.Matrix.ToString())
					{
						privateMatrixToSelect = candidate;
						break;
					}
				}

				this.m_requestCountToChangeState++;
				try
				{
					this.ReloadPublicMatricesListFromPrivateMatricesList(privateMatrixToSelect);
				}
				finally
				{
					this.m_requestCountToChangeState--;
				}
			}
			else
			{
				this.ReloadPublicMatricesListFromPrivateMatricesList(null);
			}
		}

		internal void RefreshMatrixListDueToTargetChange()
		{
			RefreshMatrixListDueToTargetChange(true);
		}

		/// <summary>
		/// Remembers which ranked matrix was recommended, re-ranks, and only marks the new
		/// recommendation on the public list, which isn't rebuilt. If the same matrix is still
		/// recommended, the argument is overridden so the current selection stays. Example: X
		/// recommended before, new thresholds recommend Y: Y is marked and, with true, selected.
		/// </summary>
		internal void RefreshMatrixListDueToTargetChange(bool selectTheRecommended)
		{
			SelectionMatrix2 matrixToSelect = null;
			foreach (var candidate in m_matricesToUseForRanking)
			{
				if (candidate.Recommended)
				{
					matrixToSelect = candidate;
					break;
				}
			}

			this.RankMatricesAndSetRecommended();
			if (matrixToSelect != null && matrixToSelect.Recommended)
				selectTheRecommended = false;
			this.TransferRecommendedMatrixFromPrivateToPublicList(selectTheRecommended);
		}

		/// <summary>
		/// Ranks every row's matrix against this side's air-conduction thresholds, using the first
		/// row's style, which yields a chosen matrix and a preferred receiver kind. Custom is
		/// checked only when the ranking prefers Custom and a Custom row carries the chosen matrix;
		/// otherwise StockWithMic if listed and enabled, else Stock. CustomHR is unchecked in every
		/// case. Both callers of the narrowing pass that request this run it with the
		/// checked-changed handlers muted.
		/// </summary>
		private void DetermineDefaultRICReceiverType(List<ProductSelectionConfiguration> possibleRows)
		{
			if (possibleRows.Count > 0)
			{
				List<SelectionMatrix2> matrices = possibleRows.Select(x => new SelectionMatrix2(this, x)).ToList();

				Style selectedStyle = matrices[0].InstrumentDataThisMatrixRepresents.MarketedHearingAidConfiguration.Style;
				var possibleMatrixStrings = matrices.Select(fm => fm.MatrixFull).AsArray();
				var possibleNaturalMatrices = possibleMatrixStrings.Select(m => new Matrix(m)).AsList();

				MatrixRank.Rank(m_parent.AudiogramChangedProvider.GetAirConductionThresholdsForSide(this.Side.ToFittingSide()), possibleNaturalMatrices, selectedStyle, out var chosenMatrixIndex, out var allMatricesFailedCriteria, out RicReceiverType desiredReceiverType);

				// The ranking's Stock maps to Stock; any other result maps to Custom.
				var nrt = desiredReceiverType == RicReceiverType.Stock ? PRINOZO.TeldeLia.Definition.ProductStructures.RICReceiverType.Stock : PRINOZO.TeldeLia.Definition.ProductStructures.RICReceiverType.Custom;

				bool desiredReceiverIsAlsoTuned = matrices.Where(m => m.InstrumentDataThisMatrixRepresents.RICReceiverType == nrt && m.MatrixFull == possibleMatrixStrings[chosenMatrixIndex]).Any();
				if (nrt == PRINOZO.TeldeLia.Definition.ProductStructures.RICReceiverType.Custom && desiredReceiverIsAlsoTuned)
				{
					m_ricRcvrTypeCustom.Checked = true;
				}
				else if (m_ricRcvrType["StockWithMic"] != null && m_ricRcvrTypeStockWithMic.Enabled)
				{
					m_ricRcvrTypeStockWithMic.Checked = true;
				}
				else
				{
					m_ricRcvrTypeStock.Checked = true;
				}

				m_ricRcvrTypeCustomHR.Checked = false;
			}
		}

		/// <summary>
		/// A single matrix is recommended outright, and an empty list changes nothing. Otherwise
		/// all flags are cleared, matrices with peak output 107 and gain 40 are left out of
		/// ranking, the first matrix's style is used, and the first ranked matrix whose full string
		/// equals the chosen one is marked. More than one checked user control throws, as the
		/// user-control handlers keep them exclusive.
		/// </summary>
		private void RankMatricesAndSetRecommended()
		{
			if (m_matricesToUseForRanking.Count > 0)
			{
				if (m_matricesToUseForRanking.Count == 1)
				{
					m_matricesToUseForRanking[0].SetRecommended(true);
					return;
				}

				List<SelectionMatrix2> privateMatricesToConsider = new List<SelectionMatrix2>();
				foreach (SelectionMatrix2 matrix in m_matricesToUseForRanking)
				{
					matrix.SetRecommended(false);
					privateMatricesToConsider.Add(matrix);
				}
				if (privateMatricesToConsider.Count == 0)
				{
					m_matricesToUseForRanking[0].SetRecommended(true);
					return;
				}
				else if (privateMatricesToConsider.Count == 1)
				{
					privateMatricesToConsider[0].SetRecommended(true);
					return;
				}
				List<string> levelsToTest = new List<string>();
				foreach (SelectionMatrix2 candidate in privateMatricesToConsider)
				{
					if (!(candidate.PeakOutput == 107 && candidate.Gain == 40))
					{
						levelsToTest.Add(candidate.MatrixFull);
					}
				}

				int numberOfUserControlsChecked = m_userControls.Where(item => item.Checked).Count();
				if (numberOfUserControlsChecked > 1)
				{
					throw new Exception("User Controls are mutually exclusive; cannot have more than one selected user control (including None).");
				}

				Style selectedStyle = m_matricesToUseForRanking[0].InstrumentDataThisMatrixRepresents.MarketedHearingAidConfiguration.Style;
				AudiogramSpectrum world = m_parent.AudiogramChangedProvider.GetAirConductionThresholdsForSide(this.Side.ToFittingSide());

				var matrices = levelsToTest.SelectToList(m => new Matrix(m));

				MatrixRank.Rank(world, matrices, selectedStyle, out int chosenMatrixIndex, out bool allMatricesFailedCriteria, out RicReceiverType desiredReceiverType);
				foreach (SelectionMatrix2 candidate in m_matricesToUseForRanking)
				{
					if (candidate.MatrixFull == levelsToTest[chosenMatrixIndex])
					{
						candidate.SetRecommended(true);
						return;
					}
				}
			}
		}

		/// <summary>
		/// Returns the last public matrix with Selected set, or null when none is.
		/// </summary>
		private SelectionMatrix2 GetCorrectMatrixObjectRepresentingPublicSelectedMatrix()
		{
			SelectionMatrix2 matrix = null;
			SelectionMatrix2 selected = null;

			foreach (SelectionMatrix2 selectedCandidate in m_matrices)
			{
				if (selectedCandidate.Selected)
				{
					selected = selectedCandidate;
				}
				bool isRecommended = selectedCandidate.Recommended;
			}
			if (selected != null)
			{
				matrix = selected;
			}
			return matrix;
		}

		/// <summary>
		/// Checking a style makes it the only checked one and rebuilds the user controls and the
		/// narrowing with style defaults; unchecking alone does nothing, and changes made during a
		/// narrowing pass are ignored.
		/// </summary>
		private void SelectionInput_Style_CheckedChanged(object sender, EventArgs e)
		{
			if (!m_suppressSelectionInputCheckedChangedEvents)
			{
				SelectionInput style = (SelectionInput)sender;
				if (style.Checked)
				{
					//All other style radio buttons need to be unchecked.
					foreach (SelectionInput candidate in m_styles)
					{
						if (candidate != style)
						{
							candidate.Checked = false;
						}
					}
					SetSelectedUserControl(true);
				}
			}
		}

		/// <summary>
		/// Recreates the four user controls, losing their checks, then narrows with a default
		/// receiver type. styleChanged decides whether the style defaults apply; every caller in
		/// this class passes true.
		/// </summary>
		private void SetSelectedUserControl(bool styleChanged)
		{
			InitializeUserControls();

			m_suppressSelectionInputCheckedChangedEvents = true;
			if (styleChanged) m_styleWasJustSet = true;
			try
			{
				SetEnabledStatesOfAllSelectionInputs(true);
			}
			finally
			{
				m_suppressSelectionInputCheckedChangedEvents = false;
				if (styleChanged) m_styleWasJustSet = false;
			}
			this.OnUserControlsListChanged();
			OnPropertyChanged("UserControls");
		}

		/// <summary>
		/// Unhooks the old controls before clearing so discarded inputs can't call back.
		/// </summary>
		private void InitializeUserControls()
		{
			foreach (SelectionInput selectionInput in m_userControls)
			{
				selectionInput.CheckedChanged -= SelectionInput_UserControl_CheckedChanged;
			}

			m_userControls.Clear();
			AddAllUserControls();
			this.OnUserControlsListChanged();
		}

		/// <summary>
		/// Adds only missing keys, appended in the order None, DigVC, PB, DigVC_PB and each wired
		/// to the exclusive user-control handler; this order decides which control is checked first
		/// when none is.
		/// </summary>
		private void AddAllUserControls()
		{
			if (m_userControls["None"] == null)
			{
				m_userControls.Add(new SelectionInput(this, "None", UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.NoneNoLevelVisibleToTheWearer), false, false, ""));
				m_userControls["None"].CheckedChanged += SelectionInput_UserControl_CheckedChanged;
			}
			if (m_userControls["DigVC"] == null)
			{
				m_userControls.Add(new SelectionInput(this, "DigVC", UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.DigitalVolumeControl), false, false, ""));
				m_userControls["DigVC"].CheckedChanged += SelectionInput_UserControl_CheckedChanged;
			}
			if (m_userControls["PB"] == null)
			{
				var sel = new SelectionInput(this, "PB", UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.MultipleProgramButton), false, false, "");
				m_userControls.Add(sel);
				m_userControls["PB"].CheckedChanged += SelectionInput_UserControl_CheckedChanged;
			}
			if (m_userControls["DigVC_PB"] == null)
			{
				m_userControls.Add(new SelectionInput(this, "DigVC_PB", UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.DigitalVolumeControl) + " + " + UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.MultipleProgramButton), false, false, ""));
				m_userControls["DigVC_PB"].CheckedChanged += SelectionInput_UserControl_CheckedChanged;
			}
		}

		/// <summary>
		/// A disabled control that filtering checked, because every row matches it, stays listed; a
		/// key not in the list is ignored.
		/// </summary>
		private void RemoveUserControlIfDisabledAndNotChecked(string volumeControlKey)
		{
			SelectionInput sUseless = m_userControls[volumeControlKey];
			if (sUseless != null && !sUseless.Enabled && !sUseless.Checked)
			{
				RemoveUserControl(sUseless);
			}
		}

		private void RemoveUserControl(SelectionInput userControl)
		{
			userControl.CheckedChanged -= SelectionInput_UserControl_CheckedChanged;
			m_userControls.Remove(userControl);
		}

		private void AddCircuitOptionsIfNeeded()
		{
			this.AddPDICircuitOption();
			this.AddInductionCoilCircuitOption();
			this.AddATRCircuitOption();
		}

		private void AddPDICircuitOption()
		{
			string key = "PDI";
			string text = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.PatientDefaultInterfaceSimpleDotMarker);
			this.AddCircuitOption(key, text, 0);
		}

		private void AddInductionCoilCircuitOption()
		{
			string key = "IndCoil";
			string text = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.InductionCoilSimpleDotMarker);
			AddCircuitOption(key, text, 1);
		}

		private void AddATRCircuitOption()
		{
			string key = "ATR";
			string text = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.AutomaticTelephoneTurnSimpleDotMarker);
			AddCircuitOption(key, text, 2);
		}

		/// <summary>
		/// Inserts at a fixed index only when the key is missing, so repeated passes add nothing;
		/// AddCircuitOptionsIfNeeded calls it in index order.
		/// </summary>
		private void AddCircuitOption(string key, string text, int index)
		{
			if (!m_circuitOptions.Any(circuitOption => circuitOption.Key == key))
			{
				var si = new SelectionInput(this, key, text, false, false, string.Empty);
				si.CheckedChanged += SelectionInput_CircuitOption_CheckedChanged;
				m_circuitOptions.Insert(index, si);
			}
		}

		/// <summary>
		/// Runs on both check and uncheck, and unlike the other handlers unchecks nothing else,
		/// since circuit options are not exclusive. The rerun keeps the user's receiver type, and
		/// CircuitOptionsCheckedChanged is raised only after the muting ends.
		/// </summary>
		private void SelectionInput_CircuitOption_CheckedChanged(object sender, EventArgs e)
		{
			if (!m_suppressSelectionInputCheckedChangedEvents)
			{
				m_suppressSelectionInputCheckedChangedEvents = true;
				try
				{
					SetEnabledStatesOfAllSelectionInputs(false);
				}
				finally
				{
					m_suppressSelectionInputCheckedChangedEvents = false;
				}

				OnCircuitOptionsCheckedChanged();
			}
		}

		/// <summary>
		/// Only a check acts: the others are unchecked first, each of those changes reentering this
		/// handler and doing nothing because it is an uncheck, then one muted pass narrows without
		/// choosing a receiver type.
		/// </summary>
		private void SelectionInput_UserControl_CheckedChanged(object sender, EventArgs e)
		{
			if (!m_suppressSelectionInputCheckedChangedEvents)
			{
				SelectionInput userControl = (SelectionInput)sender;
				if (userControl.Checked)
				{
					//All other selections need to be unchecked.
					foreach (SelectionInput candidate in m_userControls)
					{
						if (candidate != userControl)
						{
							candidate.Checked = false;
						}
					}

					m_suppressSelectionInputCheckedChangedEvents = true;
					try
					{
						this.SetEnabledStatesOfAllSelectionInputs(false);
					}
					finally
					{
						m_suppressSelectionInputCheckedChangedEvents = false;
					}
				}
			}
		}

		/// <summary>
		/// Same pattern as the user-control handler, with the muting test after the cast; the
		/// uncheck loop walks only the listed receiver types.
		/// </summary>
		private void SelectionInput_RICRcvrType_CheckedChanged(object sender, EventArgs e)
		{
			SelectionInput selectionInput = (SelectionInput)sender;
			if (!m_suppressSelectionInputCheckedChangedEvents && selectionInput.Checked)
			{
				//All other selections need to be unchecked.
				foreach (SelectionInput candidate in m_ricRcvrType)
				{
					if (candidate != selectionInput)
					{
						candidate.Checked = false;
					}
				}

				m_suppressSelectionInputCheckedChangedEvents = true;
				try
				{
					this.SetEnabledStatesOfAllSelectionInputs(false);
				}
				finally
				{
					m_suppressSelectionInputCheckedChangedEvents = false;
				}
			}
		}

		/// <summary>
		/// Selecting a public matrix makes it the only selected one and, when its configuration
		/// differs from the current one, updates the product name, fitting range and image and
		/// fires SelectedInstrumentChanged with DueToMatrixChange true. When this is the side's
		/// first selected instrument and the other side already has one, the other side re-ranks;
		/// during a load it does so without reselecting. Deselecting does nothing.
		/// </summary>
		private void Matrix_SelectedChanged(object sender, EventArgs e)
		{
			SelectionMatrix2 changedMatrix = (SelectionMatrix2)sender;
			if (changedMatrix.Selected)
			{
				//Go through each matrix to reset its Selected status (so only one is Selected at a time).
				foreach (var matrix in m_matrices)
				{
					if (changedMatrix != matrix)
					{
						matrix.Selected = false;
					}
				}

				var newSelectedInstrumentConfig = this.GetCorrectMatrixObjectRepresentingPublicSelectedMatrix().InstrumentDataThisMatrixRepresents;
				if (m_selectedInstrumentConfig != newSelectedInstrumentConfig)
				{
					var firstMatrixSelectedHandlerIndicator = m_selectedInstrumentConfig == null && newSelectedInstrumentConfig != null;
					m_selectedInstrumentConfig = newSelectedInstrumentConfig;
					SelectedInstrumentProductName = m_selectedInstrumentConfig.MarketedHearingAidConfiguration.MarketedProductNameStringKey.GetMelverexString();
					m_selectedInstrumentFittingRange = GetFittingRange(newSelectedInstrumentConfig);
					var selConfig = GetSelectedHearingAidSelectionConfiguration();
					// The image is looked up by the HacID and parameter set style of a
					// configuration object built from the new selection.
					SelectedInstrumentImage = ProductImageUtils.GetStandardDeviceImage(selConfig.HearingAidConfiguration.HearingAidConfigurationId, Side, selConfig.HearingAidConfiguration.HardwareParameterSetStyle);
					FireSelectedInstrumentChangedEvent(true);

					if (firstMatrixSelectedHandlerIndicator)
					{
						var otherSelection = m_parent.Selections[_oppositeSide];
						if (otherSelection.HasSelectedInstrument)
						{
							//Changes to the matrices we support this changed the facts for the other side's matrices.
							otherSelection.RefreshMatrixListDueToTargetChange(!this.m_currentlyLoadingConfig);
						}
					}
				}
			}
		}

		/// <summary>
		/// Parses the configuration's matrix string back into a Matrix and looks the range up by
		/// style, receiver type and matrix.
		/// </summary>
		private static FittingRange GetFittingRange(ProductSelectionConfiguration config)
		{
			var matrix = new Matrix(config.MarketedHearingAidConfiguration.Matrix.ToString());
			return FittingRangeData.GetFittingRange(config.MarketedHearingAidConfiguration.Style, config.RICReceiverType, matrix);
		}

		private void FireSelectedInstrumentChangedEvent(bool dueToMatrixChange = false)
		{
			if (!m_suppressSelectedInstrumentChangedEvent)
			{
				OnSelectedInstrumentChanged(new InstrumentChangedEventArgs { DueToMatrixChange = dueToMatrixChange });
			}
		}

		public void ClearSelection()
		{
			ClearSelection(true);
		}

		/// <summary>
		/// Does nothing when no instrument is selected, not even the StateChanging check. Emptying
		/// the instrument list leaves the narrowing pass no candidate matrices; when that differs
		/// from the ranked list, both lists are rebuilt empty and the selected instrument is
		/// cleared. The opposite side is refreshed after DoneChangingState, and
		/// affectOppositeSideMatrix decides whether it reselects its recommendation.
		/// </summary>
		internal void ClearSelection(bool affectOppositeSideMatrix)
		{
			if (this.HasSelectedInstrument)
			{
				if (this.OkayToChangeState())
				{
					try
					{
						this.SetInstrumentListToEmptyDataTable();
						this.ReloadStylesAndAllChildSelections();
					}
					finally
					{
						this.DoneChangingState();
					}

					ProductSelectionSide oppositeSideSelection = m_parent.Selections[_oppositeSide];
					if (oppositeSideSelection.HasSelectedInstrument)
					{
						//Changes to the matrices we support changed the facts for the other side's matrices.
						oppositeSideSelection.RefreshMatrixListDueToTargetChange(affectOppositeSideMatrix);
					}
				}
				else
				{
					 Debug.Assert(false, "ProductSelection attempted to clear its state, but the clear was silently ignored!");
				}
			}
		}

		/// <summary>
		/// An empty list rather than null, so the narrowing pass and the style builder still run
		/// and simply find nothing.
		/// </summary>
		private void SetInstrumentListToEmptyDataTable()
		{
			m_instrumentListForCurrentProductItem = new List<ProductSelectionConfiguration>();
		}

		/// <summary>
		/// Image and name go through their setters and raise PropertyChanged, while the fitting
		/// range and configuration are reset without notification; the closing
		/// SelectedInstrumentChanged is held back during a load.
		/// </summary>
		private void ClearSelectedInstrumentVariables()
		{
			this.SelectedInstrumentImage = null;
			m_selectedInstrumentFittingRange = null;
			m_selectedInstrumentConfig = null;
			SelectedInstrumentProductName = "";
			this.FireSelectedInstrumentChangedEvent(false);
		}

		/// <summary>
		/// Drops outside subscribers, unhooks this side's handlers from circuit options, user
		/// controls and matrices, and empties the lists. Styles, the ranked list and the instrument
		/// list are null afterwards, so the side must not be used again.
		/// </summary>
		public void Dispose()
		{
			StylesListChanged = null;
			UserControlsListChanged = null;
			MatricesListChanged = null;
			ReceiverTypeListChanged = null;
			SelectedInstrumentChanged = null;
			StateChanging = null;
			StateChanged = null;

			if (m_styles != null)
			{
				m_styles.Clear();
				m_styles = null;
			}

			foreach (SelectionInput selectionInput in m_circuitOptions)
			{
				selectionInput.CheckedChanged -= SelectionInput_CircuitOption_CheckedChanged;
			}
			m_circuitOptions.Clear();

			foreach (SelectionInput selectionInput in m_userControls)
			{
				selectionInput.CheckedChanged -= SelectionInput_UserControl_CheckedChanged;
			}
			m_userControls.Clear();

			foreach (SelectionMatrix2 selectionMatrix in m_matrices)
			{
				selectionMatrix.SelectedChanged -= Matrix_SelectedChanged;
			}
			m_matrices.Clear();
			m_selectedInstrumentFittingRange = null;

			if (m_matricesToUseForRanking != null)
			{
				foreach (SelectionMatrix2 selectionMatrix in m_matricesToUseForRanking)
				{
					selectionMatrix.SelectedChanged -= Matrix_SelectedChanged;
				}
				m_matricesToUseForRanking.Clear();
				m_matricesToUseForRanking = null;
			}

			if (m_instrumentListForCurrentProductItem != null)
			{
				m_instrumentListForCurrentProductItem.Clear();
				m_instrumentListForCurrentProductItem = null;
			}
			if (m_currentTextMatrixShouldReturnThisPrivateMatrix != null)
			{
				m_currentTextMatrixShouldReturnThisPrivateMatrix.SelectedChanged -= Matrix_SelectedChanged;
				m_currentTextMatrixShouldReturnThisPrivateMatrix = null;
			}
		}

		/// <summary>
		/// Needs a selected instrument, since the configuration is dereferenced without a check.
		/// Writes eight sibling elements, each holding its value in a Value attribute, with enums
		/// as integers and the version as 3; the enclosing element is left to the caller.
		/// </summary>
		public void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement(TAG_SERIALIZATIONVERSION);
			writer.WriteAttributeString(TAG_VALUE, "3");
			writer.WriteEndElement();
			
			writer.WriteStartElement(TAG_RICRecieverType);
			writer.WriteAttributeString(TAG_VALUE, XmlConvert.ToString((int)m_selectedInstrumentConfig.RICReceiverType));
			writer.WriteEndElement();
			
			writer.WriteStartElement(TAG_CatalogId);
			writer.WriteAttributeString(TAG_VALUE, XmlConvert.ToString(m_selectedInstrumentConfig.MarketedHearingAidConfiguration.CatalogId));
			writer.WriteEndElement();

			writer.WriteStartElement(TAG_MasterMarketingLineId);
			writer.WriteAttributeString(TAG_VALUE, XmlConvert.ToString(m_selectedInstrumentConfig.MarketedHearingAidConfiguration.MasterMarketingLineId));
			writer.WriteEndElement();
			
			writer.WriteStartElement(TAG_HearingAidConfigurationId);
			writer.WriteAttributeString(TAG_VALUE, XmlConvert.ToString(m_selectedInstrumentConfig.MarketedHearingAidConfiguration.HearingAidConfigurationId));
			writer.WriteEndElement();
			
			writer.WriteStartElement(TAG_CrosDeviceType);
			writer.WriteAttributeString(TAG_VALUE, XmlConvert.ToString((int)(this.CrosDeviceType ?? m_selectedInstrumentConfig.MarketedHearingAidConfiguration.CrosDeviceType)));
			writer.WriteEndElement();

			writer.WriteStartElement(TAG_Side);
			writer.WriteAttributeString(TAG_VALUE, XmlConvert.ToString((int)m_selectedInstrumentConfig.MarketedHearingAidConfiguration.Side));
			writer.WriteEndElement();

			// Write HardwareParameterSetStyle as a child XML element.
			writer.WriteStartElement(TAG_HardwareParameterSetStyle);
			writer.WriteAttributeString(TAG_VALUE, m_selectedInstrumentConfig.MarketedHearingAidConfiguration.HardwareParameterSetStyle);
			writer.WriteEndElement();
		}

		/// <summary>
		/// Expects the reader on this object's element: its name plus the optional Assembly
		/// attribute must resolve to exactly this type, or SerializationException is thrown. Child
		/// elements are read until the matching end element, which is then stepped past, and
		/// unknown elements are skipped. A series missing from the catalog's sort orders gets
		/// int.MaxValue as its sort index.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			SelectionSerializationEntity selectionEntity = new SelectionSerializationEntity();
			string name = reader.Name;
			if (GetType() != XmlTextSerializer.ResolveType(reader.MoveToAttribute(ASSEMBLY) ? reader.Value : null, name))
			{
				throw new System.Runtime.Serialization.SerializationException(XML_ERROR);
			}

			while (!reader.EOF)
			{
				reader.Read();
				if (reader.Name == name && reader.NodeType == XmlNodeType.EndElement)
				{
					reader.Read();
					break;
				}
				else
				{
					if (reader.NodeType == XmlNodeType.Element)
						ReadXmlElement(reader, selectionEntity);
				}
			}

			// The saved IDs are turned back into a full marketed configuration, which
			// LoadInstrumentConfig then replays through the normal inputs.
			var key = selectionEntity.ToMarketedHearingAidConfigurationKey();
			var marketedHac = MarketedHearingAidConfigurationFactory.Common.CreateMarketedHearingAidConfiguration(key, NGDataUtils.RepositoryContainer);
			IDictionary<string, int> sortOrders = ProductSelectionDataManager.Common.DataProvider.GetMarketingSeriesSortOrders(key.CatalogId);
			int marketedProductSeriesSortIndex = int.MaxValue;
			if (sortOrders.ContainsKey(marketedHac.MarketedProductSeriesStringKey))
			{
				marketedProductSeriesSortIndex = sortOrders[marketedHac.MarketedProductSeriesStringKey];
			}
			var config = new ProductSelectionConfiguration(marketedHac, (RICReceiverType)selectionEntity.RICRecieverType, marketedProductSeriesSortIndex);

			this.LoadInstrumentConfig(config);
		}


		//SelectionSerializationEntity, included as a reference parameter, will be populated with data read off the stream.
		//All case sensitivity enforced through string constants.
		private bool ReadXmlElement(XmlReader reader, SelectionSerializationEntity entityToPopulate)
		{
			// Each known element reads its Value attribute, and XmlConvert.ToInt32 throws
			// FormatException on text that isn't an integer. The version goes to a field and the
			// rest to the entity; the return value tells whether the element was known.
			if (reader.Name == TAG_SERIALIZATIONVERSION)
			{
				reader.MoveToAttribute(TAG_VALUE);
				m_versionOfLastDeserialization = XmlConvert.ToInt32(reader.Value);
				return true;
			}
			else if (reader.Name == TAG_RICRecieverType)
			{
				reader.MoveToAttribute(TAG_VALUE);
				entityToPopulate.RICRecieverType = XmlConvert.ToInt32(reader.Value);
				return true;
			}
			else if (reader.Name == TAG_CatalogId)
			{
				reader.MoveToAttribute(TAG_VALUE);
				entityToPopulate.CatalogId = XmlConvert.ToInt32(reader.Value);
				return true;
			}
			else if (reader.Name == TAG_MasterMarketingLineId)
			{
				reader.MoveToAttribute(TAG_VALUE);
				entityToPopulate.MasterMarketingLineId = XmlConvert.ToInt32(reader.Value);
				return true;
			}
			else if (reader.Name == TAG_HearingAidConfigurationId)
			{
				reader.MoveToAttribute(TAG_VALUE);
				entityToPopulate.HearingAidConfigurationId = XmlConvert.ToInt32(reader.Value);
				return true;
			}
			else if (reader.Name == TAG_CrosDeviceType)
			{
				reader.MoveToAttribute(TAG_VALUE);
				entityToPopulate.CrosDeviceType = XmlConvert.ToInt32(reader.Value);
				return true;
			}
			else if (reader.Name == TAG_Side)
			{
				reader.MoveToAttribute(TAG_VALUE);
				entityToPopulate.Side = XmlConvert.ToInt32(reader.Value);
				return true;
			}
			else if (reader.Name == TAG_HardwareParameterSetStyle)
			{
				reader.MoveToAttribute(TAG_VALUE);
				entityToPopulate.HardwareParameterSetStyle = reader.Value;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Replays a saved configuration through the same inputs a user would click, then checks
		/// the outcome. A foreign catalog is refused, unless the readability rules allow it, with a
		/// log entry and no exception. The product item is tried by its ID and, if it doesn't exist
		/// or lacks the style, by the negated ID, which ChooseProductItem reads as the
		/// marketed-series-only view. SelectedInstrumentChanged stays suppressed until the end and
		/// fires once.
		/// </summary>
		private void LoadInstrumentConfig(ProductSelectionConfiguration config)
		{
			if (m_parent.m_catalogID != config.MarketedHearingAidConfiguration.CatalogId && !CatalogCanBeReadByParent(config.MarketedHearingAidConfiguration))
			{
				_logger.Info(FormattableString.Invariant($"{LoggingExtensions.MakeSummaryString("ProductSelection Load Error")} Attempted to load Selection from a CatalogID of {config.MarketedHearingAidConfiguration.CatalogId} which does not match how the Pro Fit was launched with a CatalogID of {m_parent.m_catalogID}."));
				m_attemptedDeserializationSuccessful = false;
				return;
			}
			m_attemptedDeserializationInstrumentConfig = config;
			FirstReadTracker.RegisterInstrumentBeingReadOrOpened(config.MarketedHearingAidConfiguration, m_parent.CatalogID);
			m_suppressSelectedInstrumentChangedEvent = true;
			m_currentlyLoadingConfig = true;
			try
			{
				m_chosenProductItemID = config.ProductItemId;
				bool stillNeedToSelectStyle = false;
				if (CheckIfProductItemExists(m_chosenProductItemID))
				{
					this.ChooseProductItem(m_chosenProductItemID);
					stillNeedToSelectStyle = SetStyleIfFound(config);
				}
				// stillNeedToSelectStyle is true when the style was found and checked.
				if (!stillNeedToSelectStyle)
				{
					// The negated ID must itself be an item ID in the parent's groups, otherwise
					// ChooseProductItem throws the not-found exception caught below.
					this.ChooseProductItem(m_chosenProductItemID * -1);
					stillNeedToSelectStyle = SetStyleIfFound(config);
				}
				if (!stillNeedToSelectStyle)
				{
					throw new ProductSelectionDeserializedProductNotFoundException(string.Format(CultureInfo.InvariantCulture, "You cannot find the product under the ProductItem with ID of {0} because it does not exist.", m_chosenProductItemID));
				}

				//Circuit Options
				if (m_circuitOptions["PDI"] != null && m_circuitOptions["PDI"].Enabled)
				{
					// Only enabled inputs are set from the saved circuit, since a disabled one
					// already has the check filtering forced on it; each assignment may start the
					// checked-changed handlers and another narrowing pass.
					var delegatePredicate = GetDelegateForKey("PDI");
					m_circuitOptions["PDI"].Checked = delegatePredicate(config.MarketedHearingAidConfiguration.CircuitConfiguration);
				}
				if (m_circuitOptions["IndCoil"] != null && m_circuitOptions["IndCoil"].Enabled)
				{
					var delegatePredicate = GetDelegateForKey("IndCoil");
					m_circuitOptions["IndCoil"].Checked = delegatePredicate(config.MarketedHearingAidConfiguration.CircuitConfiguration);
				}
				if (m_circuitOptions["ATR"] != null && m_circuitOptions["ATR"].Enabled)
				{
					var delegatePredicate = GetDelegateForKey("ATR");
					m_circuitOptions["ATR"].Checked = delegatePredicate(config.MarketedHearingAidConfiguration.CircuitConfiguration);
				}

				//Volume Controls
				if (m_userControls["None"] != null && m_userControls["None"].Enabled)
				{
					var delegatePredicate = GetDelegateForKey("None");
					// The user controls use the same predicates, which exclude each other, so at
					// most one of these assignments sets true.
					m_userControls["None"].Checked = delegatePredicate(config.MarketedHearingAidConfiguration.CircuitConfiguration);
				}
				if (m_userControls["DigVC"] != null && m_userControls["DigVC"].Enabled)
				{
					var delegatePredicate = GetDelegateForKey("DigVC");
					m_userControls["DigVC"].Checked = delegatePredicate(config.MarketedHearingAidConfiguration.CircuitConfiguration);
				}

				if (m_userControls["PB"] != null && m_userControls["PB"].Enabled)
				{
					var delegatePredicate = GetDelegateForKey("PB");
					m_userControls["PB"].Checked = delegatePredicate(config.MarketedHearingAidConfiguration.CircuitConfiguration);
				}
				if (m_userControls["DigVC_PB"] != null && m_userControls["DigVC_PB"].Enabled)
				{
					var delegatePredicate = GetDelegateForKey("DigVC_PB");
					m_userControls["DigVC_PB"].Checked = delegatePredicate(config.MarketedHearingAidConfiguration.CircuitConfiguration);
				}

				if (config.MarketedHearingAidConfiguration.ShellCode == ShellCode.C2569)
				{
					// The receiver-type list is refilled in the order Custom, Stock, StockWithMic
					// and the saved type checked; CustomHighReliability checks CustomHR, which
					// isn't listed.
					m_ricRcvrType.Clear();

					m_ricRcvrType.Add(m_ricRcvrTypeCustom);
					m_ricRcvrType.Add(m_ricRcvrTypeStock);
					m_ricRcvrType.Add(m_ricRcvrTypeStockWithMic);

					if (config.RICReceiverType == PRINOZO.TeldeLia.Definition.ProductStructures.RICReceiverType.Custom)
					{
						m_ricRcvrTypeCustom.Checked = true;
					}
					else if (config.RICReceiverType == PRINOZO.TeldeLia.Definition.ProductStructures.RICReceiverType.Stock)
					{
						m_ricRcvrTypeStock.Checked = true;
					}
					else if (config.RICReceiverType == PRINOZO.TeldeLia.Definition.ProductStructures.RICReceiverType.StockWithMic)
					{
						m_ricRcvrTypeStockWithMic.Checked = true;
					}
					else if (config.RICReceiverType == PRINOZO.TeldeLia.Definition.ProductStructures.RICReceiverType.CustomHighReliability)
					{
						m_ricRcvrTypeCustomHR.Checked = true;
					}
				}

				//Matrix - Set this one last.
				SelectionMatrix2 matrixToSelect = null;
				// The matrix comes last so the earlier checks have settled the candidates; the
				// saved matrix string picks the ranked matrix, and its public twin is then found
				// by output, gain and slope.
				foreach (var matrix in m_matricesToUseForRanking)
				{
					if (matrix.MatrixFull == config.MarketedHearingAidConfiguration.Matrix.ToString())
					{
						matrixToSelect = matrix;
						break;
					}
				}
				if (matrixToSelect != null)
				{
					SelectSpecificPublicMatrix(matrixToSelect);
				}

				// Success means the screen ended on the saved HacID; otherwise the selection is
				// kept but reported as failed.
				if (m_selectedInstrumentConfig.MarketedHearingAidConfiguration.HearingAidConfigurationId == config.MarketedHearingAidConfiguration.HearingAidConfigurationId)
				{
					m_attemptedDeserializationSuccessful = true;
				}
				else
				{
					_logger.Info(FormattableString.Invariant($"{LoggingExtensions.MakeSummaryString("ProductSelection Load Error")} Attempted to load Selection with HacID {config.MarketedHearingAidConfiguration.HearingAidConfigurationId} ({config.MarketedHearingAidConfiguration.ProductProfile}) but screen selected HacID {m_selectedInstrumentConfig.MarketedHearingAidConfiguration.HearingAidConfigurationId} ({m_selectedInstrumentConfig.MarketedHearingAidConfiguration.ProductProfile}).  This usually means Selection is from a previous Program and that aid is now Readonly."));
					m_attemptedDeserializationSuccessful = false;
				}
				m_suppressSelectedInstrumentChangedEvent = false;
				this.FireSelectedInstrumentChangedEvent(false);
				return;
			}
			catch (ProductSelectionDeserializedProductNotFoundException exc)
			{
				// Only the not-found exception is absorbed here; any other exception propagates
				// after the finally clears the load flags.
				_logger.Info(FormattableString.Invariant($"{LoggingExtensions.MakeSummaryString("ProductSelection Load Error")} {exc.Message}"));
				m_attemptedDeserializationSuccessful = false;
			}
			finally
			{
				m_suppressSelectedInstrumentChangedEvent = false;
				m_currentlyLoadingConfig = false;
			}
		}

		/// <summary>
		/// Delegates to the readability rules with the parent's catalog ID.
		/// </summary>
		private bool CatalogCanBeReadByParent(IMarketedHearingAidConfiguration marketedHearingAidConfiguration)
		{
			return ReadabilityRules.ApplicationCatalogIsAllowedToRead(m_parent.CatalogID, marketedHearingAidConfiguration);
		}

		/// <summary>
		/// Exact ID match, so a negative ID is found only if an item carries that negative ID.
		/// </summary>
		private bool CheckIfProductItemExists(int productItemID)
		{
			foreach (var group in m_parent.ProductGroups)
			{
				foreach (var item in group.ProductItems)
				{
					if (item.ID == productItemID)
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Checks the style whose untranslated key matches the configuration's and reports whether
		/// one was found; nothing else is unchecked here.
		/// </summary>
		private bool SetStyleIfFound(ProductSelectionConfiguration config)
		{
			var style = m_styles.FirstOrDefault(s => s.Key == config.MarketedStyleUntranslatedKey);
			if (style != null)
			{
				style.Checked = true;
				return true;
			}
			else
			{
				return false;
			}
		}

		public int GetChosenProductItemID()
		{
			return m_chosenProductItemID;
		}

		/// <summary>
		/// Only the outermost call asks StateChanging; a veto returns false without touching the
		/// counter, so the caller must not call DoneChangingState. Every true result needs exactly
		/// one DoneChangingState. Example: ChooseProductItem raises the count to 1, its
		/// ClearSelection to 2 and back to 1 without events, and its final DoneChangingState
		/// reaches 0 and raises StateChanged.
		/// </summary>
		public bool OkayToChangeState()
		{
			if (m_requestCountToChangeState == 0)
			{
				CancelEventArgs cea = new System.ComponentModel.CancelEventArgs();
				OnStateChanging(cea);
				if (cea.Cancel)
				{
					 Debug.Assert(false, "ProFit indicated that you cannot change Product Selection state right now.");
					return false;
				}
				else
				{
					//We WON'T call DoneChangingState from our side...it's up to anyone who calls us to do this.
					m_requestCountToChangeState++;
					return true;
				}
			}
			else
			{
				//We WON'T call DoneChangingState from our side...it's up to anyone who calls us to do this.
				m_requestCountToChangeState++;
				return true;
			}
		}

		/// <summary>
		/// StateChanged is raised whenever the count returns to zero, even if nothing changed. An
		/// unpaired call takes the count below zero, after which the next OkayToChangeState brings
		/// it back to zero without asking StateChanging.
		/// </summary>
		public void DoneChangingState()
		{
			m_requestCountToChangeState--;
			if (m_requestCountToChangeState == 0)
			{
				//Do this even if the state didn't change.
				if (RaiseStateChangedEvent)
				{
					this.OnStateChanged();
				}
			}
		}

		/// <summary>
		/// Returns null without a selection, otherwise a new object on each call, built from the
		/// selected configuration, the firmware version property and the shared parameter-set-style
		/// dictionary.
		/// </summary>
		public IHearingAidSelectionConfiguration GetSelectedHearingAidSelectionConfiguration()
		{
			if (!HasSelection)
			{
				return null;
			}

			return new HearingAidSelectionConfiguration(_repositoryContainer, Side, SelectedInstrumentConfig, SelectedFirmwareConfigurationVersion, _parameterSetStyleCache);
		}

		/// <summary>
		/// One dictionary per side, handed to every configuration object built by
		/// GetSelectedHearingAidSelectionConfiguration.
		/// </summary>
		private Dictionary<int, string> _parameterSetStyleCache = new Dictionary<int, string>();

		/// <summary>
		/// Needs a selection: with none, GetSelectedHearingAidSelectionConfiguration returns null
		/// and the member access throws; the same holds for GetDefaultFirmwareConfiguration.
		/// </summary>
		public IReadOnlyList<FirmwareConfigurationVersion> GetMappedFirmwareConfigurations()
		{
			return GetSelectedHearingAidSelectionConfiguration().HearingAidConfigurationKey.GetMappedFirmwareConfigurationVersions(_repositoryContainer);
		}

		public FirmwareConfigurationVersion GetDefaultFirmwareConfiguration()
		{
			return GetSelectedHearingAidSelectionConfiguration().HearingAidConfigurationKey.GetDefaultFirmwareConfigurationVersion(_repositoryContainer);
		}

		/// <summary>
		/// Compares a parent product group's display text with "ALL", exactly and case-sensitively;
		/// which group is read depends on this side.
		/// </summary>
		public bool IsALLGroupChosen()
		{
			if (Side == Side.Right)
			{
				return m_parent.SelectedProductGroupLeft.Text == "ALL";
			}
			else
			{
				return m_parent.SelectedProductGroupRight.Text == "ALL";
			}
		}

		/// <summary>
		/// Passed unchanged into each configuration built by
		/// GetSelectedHearingAidSelectionConfiguration.
		/// </summary>
		public FirmwareConfigurationVersion SelectedFirmwareConfigurationVersion { get; set; }
	}
}
