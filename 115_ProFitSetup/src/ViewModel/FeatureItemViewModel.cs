/*
 * Wraps one Feature XML element as a checkable item in a tree of optional install features, and
 * keeps its checked state in the element's Required attribute, so the XML itself carries the
 * user's selection. The constructor picks a starting state from the element's attributes and from
 * the previous installed version held by ProgramArgumentMode. Unchecking an item unchecks its
 * whole subtree, while checking one rechecks each ancestor in turn, and an ancestor turns on when
 * it or any of its children is checked. Every change to the checked state also calls back into the
 * shared Applications object so it can recheck the install location.
 */
using ProFit.Framework.Components;
using ProFit.Setup.InstallProcess;
using ProFit.Setup.Translation;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using ProFitStringEnums;

namespace ProFit.Setup.ViewModel
{
    public class FeatureItemViewModel : NotifyPropertyChanged
    {
        /// <summary>
        /// Attribute holding a version string; an upgrade from any earlier version treats this
        /// feature as new and checks it (see CheckNewFeature).
        /// </summary>
        private const string StartOptionalFeatureKey = "StartOptionalFeature";
        private readonly XElement _element;
        private readonly List<FeatureItemViewModel> _childFeatureList;
        /// <summary>
        /// Null for top-level items; used only to push a checked state up the tree.
        /// </summary>
        private readonly FeatureItemViewModel _parent;
        private readonly Applications _app;

        public FeatureItemViewModel(XElement element, FeatureItemViewModel parent, Applications app)
        {
            _element = element;
            _parent = parent;
            _childFeatureList = new List<FeatureItemViewModel>();
            _app = app;
            // Init runs the IsChecked setter, which calls _app, so _app and _childFeatureList must
            // be assigned before this call.
            Init();
        }

        /// <summary>
        /// Picks the starting IsChecked value. Required items on a fresh install are never assigned
        /// and simply keep Required=true. On an update, or for a non-localized optional item that
        /// is not a default, a feature new since the previous version is checked, otherwise it
        /// follows Installed.
        /// </summary>
        private void Init()
        {
            bool isRequired = GetBoolAttribute("Required");
            bool isProFitInstalled = IsProFitInstalled();
            bool isInstalled = GetBoolAttribute("Installed");
            bool isDefault = GetBoolAttribute("Default");
            bool isUpdate = GetBoolAttribute("PreviouslyInstalled");
            var localization = GetStringAttribute("Local");

            if (!isUpdate)
            {
                if (!isRequired) //required / optional
                {
                    // does optional installer have a local file
                    if (string.IsNullOrEmpty(localization))
                    {
                        // Not a multi-lang installer
                        if (isDefault)
                        {
                            // Default item: when a previous version exists, keep the earlier
                            // choice recorded in Installed; on a first install, preselect it.
                            if (isProFitInstalled)
                            {
                                IsChecked = isInstalled;
                            }
                            else
                            {
                                IsChecked = true;
                            }
                        }
                        else
                        {
                            if (CheckNewFeature())
                            {
                                IsChecked = true;
                            }
                            else
                            {
                                IsChecked = isInstalled;
                            }
                        }
                    }
                    // some parts of multilang installer are installed in a multi-language environment
                    else
                    {
                        // find the required language XML
                        if (isDefault)
                        {
                            // Localized non-default items fall through without any assignment, so
                            // they keep Required, which is false on this path.
                            if (isProFitInstalled)
                            {
                                IsChecked = isInstalled;
                            }
                            else
                            {
                                // Localized default on a first install is checked only when the
                                // current culture's IETF tag contains Local, e.g. tag de-DE with
                                // Local de gives true, while tag en-US gives false.
                                IsChecked = CultureInfo.CurrentCulture.IetfLanguageTag.Contains(localization);
                            }
                        }
                    }
                }
            }
            else
            {
                if (CheckNewFeature())
                {
                    IsChecked = true;
                }
                else
                {
                    IsChecked = isInstalled;
                }
            }
        }

        /// <summary>
        /// True only when a previous version is known, StartOptionalFeature is set, and the
        /// previous version is lower. Example: previous 2.1 against StartOptionalFeature 2.3 gives
        /// CompareTo &lt; 0, so true; previous 2.3 or higher gives false.
        /// </summary>
        private bool CheckNewFeature()
        {
            string startvalue = GetStringAttribute(StartOptionalFeatureKey);
            bool addItem = false;
            if (null != ProgramArgumentMode.Instance.PreviousVersion && !string.IsNullOrEmpty(startvalue))
            {
                var startversion = new Version(startvalue);
                if (ProgramArgumentMode.Instance.PreviousVersion.CompareTo(startversion) < 0)
                {
                    addItem = true;
                }
            }

            return addItem;
        }

        /// <summary>
        /// Items marked AllOptions are enabled whenever the ALLOPTIONS command-line switch is
        /// present; otherwise OptionEnabled alone decides.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                if (GetBoolAttribute("AllOptions") && AllOptionArgument())
                {
                    return true;
                }

                return GetBoolAttribute("OptionEnabled");
            }
        }

        /// <summary>
        /// Same rule as IsEnabled, shown as full opacity for enabled items and half (0.5) for
        /// disabled ones.
        /// </summary>
        public double Opacity
        {
            get
            {
                if(GetBoolAttribute("AllOptions") && AllOptionArgument()) { return 1; }

                return GetBoolAttribute("OptionEnabled")? 1 : .5;
            }
        }

        /// <summary>
        /// Same rule again, returned as the visibility names Visible or Collapsed; FeatureViewModel
        /// filters and tests these exact strings.
        /// </summary>
        public string IsVisible
        {
            get
            {
                if (GetBoolAttribute("AllOptions") && AllOptionArgument()) { return "Visible"; }

                return GetBoolAttribute("OptionEnabled") ? "Visible" : "Collapsed";
            }
        }

        private bool AllOptionArgument()
        {
            return ProgramArgumentMode.Instance.CheckCommandLine("ALLOPTIONS");
        }

        private bool IsProFitInstalled()
        {
            return ProgramArgumentMode.Instance.PreviousVersion != null;
        }

        /// <summary>
        /// Getter and setter share the Required attribute, so the Required value read at the start
        /// of Init is the XML's own value only until the first set.
        /// </summary>
        public bool IsChecked 
        {
            get { return GetBoolAttribute("Required"); }
            set
            {
                // The XML is written first so that the install-location check and the parent
                // recheck below already see the new value.
                SetIsCheck = value;
                _app.CheckInstallLocation();

                foreach (var item in _childFeatureList)
                {
                    // Only unchecking cascades down; each child's own setter carries it further,
                    // so a whole subtree clears. Checking an item leaves its children as they are.
                    if (!value)
                    {
                        item.IsChecked = value;
                    }
                }

                if (_parent != null)
                {
                    // Checking goes up instead: the parent recomputes its state in CheckCheck,
                    // which keeps climbing while results stay true.
                    if (value)
                    {
                        _parent.CheckCheck();
                    }
                }

                OnPropertyChanged("IsChecked");
            }
        }

        /// <summary>
        /// A missing Size attribute makes the Value access throw inside the try and yields 0; a
        /// present value is parsed as an invariant-culture integer.
        /// </summary>
        public int Size
        {
            get
            {
                string sizes = string.Empty;
                int size = 0;
                try
                {
                    sizes = _element.Attribute("Size").Value;
                }
                catch
                {
                    // ignored
                }

                if (!string.IsNullOrEmpty(sizes))
                {
                    size = Convert.ToInt32(sizes, CultureInfo.InvariantCulture);
                }

                return size;
            }
        }

        /// <summary>
        /// Translated through CATID. With no CATID, returns "z_" plus the Name attribute, or
        /// UNKNOWN when Name is missing too; an empty translation also falls back to "z_" plus
        /// Name.
        /// </summary>
        public string Name
        {
            get
            { 
                var id = _element.Attribute("CATID") == null ? string.Empty : _element.Attribute("CATID").Value;
                if (string.IsNullOrEmpty(id))
                {
                    return _element.Attribute("Name") != null ? 
                    "z_" + _element.Attribute("Name").Value : "UNKNOWN";
                }
                string translatedString = InstallerTranslator.GetString(id);
                //if translation returns blank return the default name
                if (string.IsNullOrEmpty(translatedString))
                {
                    translatedString = "z_" + _element.Attribute("Name").Value;
                }

                return translatedString;
            }
        }

        /// <summary>
        /// With a Size attribute, line one is the basic tooltip format filled with Size and line
        /// two the text format filled with _app.TotalInstallSize. Without Size the result is just a
        /// newline.
        /// </summary>
        public string ToolTip
        {
            get
            {
                var sizes = (string)_element.Attribute("Size");
                var toolTipText = string.Empty;
                if (!string.IsNullOrEmpty(sizes))
                {
                    
                    sizes = string.Format(CultureInfo.InvariantCulture, InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_Basic_ToolTip), 
                        (string)_element.Attribute("Size"));
                    var str = InstallerTranslator.GetString(ProFitInstallerStringKeys.Inspire2023_Setup_Basic_ToolTip_Text);
                    toolTipText = string.Format(CultureInfo.InvariantCulture, str, _app.TotalInstallSize);
                }
                return sizes + "\n" + toolTipText;
            }
        }

        public List<FeatureItemViewModel> FeatureList
        {
            get { return _childFeatureList; }
        }

        /// <summary>
        /// Write-only store for the checked state: writes the invariant text True or False, which
        /// GetBoolAttribute reads back because it ignores case, and adds the attribute if absent.
        /// Raises no change notification itself.
        /// </summary>
        private bool SetIsCheck
        {
            set
            {
                var att = _element.Attribute("Required");
                if (att == null)
                {
                    _element.Add(new XAttribute("Required", value.ToString(CultureInfo.InvariantCulture)));
                }
                else
                {
                    att.Value = value.ToString(CultureInfo.InvariantCulture);
                }
            }
        }

        /// <summary>
        /// Recomputes this item as its own value OR any child's. Example: parent unchecked, second
        /// child checked gives true, so the parent is set, notified and its own parent rechecked. A
        /// false result writes false and stops the climb.
        /// </summary>
        private void CheckCheck()
        {
            var check = IsChecked;

            foreach (var item in _childFeatureList)
            {
                if (item.IsChecked)
                {
                    check = true;
                    break;
                }
            }

            SetIsCheck = check;
            OnPropertyChanged("IsChecked");

            if (check && _parent != null)
            {
                _parent.CheckCheck();
            }
        }

        /// <summary>
        /// True only when the attribute exists and equals "true" ignoring case; a missing attribute
        /// or any other text gives false.
        /// </summary>
        private bool GetBoolAttribute(string attributeName)
        {
            return _element.Attribute(attributeName) != null && _element.Attribute(attributeName).Value.Equals("true", StringComparison.CurrentCultureIgnoreCase);
        }

        private string GetStringAttribute(string attributeName)
        {
            return _element.Attribute(attributeName) != null ? _element.Attribute(attributeName).Value : string.Empty;
        }

        internal bool HasChildren()
        {
            return _childFeatureList.Count > 0;
        }

        /// <summary>
        /// Reads ExecSizeKb, a separate attribute from Size; missing gives 0.
        /// </summary>
        internal int GetSize()
        {
            var execSize = GetStringAttribute("ExecSizeKb");
            return execSize == string.Empty ? 0 : Convert.ToInt32(execSize, CultureInfo.InvariantCulture);
        }
    }
}
