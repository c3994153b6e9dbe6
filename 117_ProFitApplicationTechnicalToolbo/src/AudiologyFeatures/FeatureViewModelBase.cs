/*
 * Defines the node contract for the feature tree and a shared base that builds nodes by
 * reflection. PopulateChildrenFromPublicProperties turns each public property into a child: a null
 * value or a throwing getter gives a placeholder, a type named as a sub-feature recurses through
 * FeatureViewModel, and anything else goes to CreateAdjustmentViewModel, falling back to
 * FeaturePresetViewModel.CreateFromCollection. CreateAdjustmentViewModel reads the position type
 * from the IAdjustment<T> interface and creates the matching generic view model with Activator.
 * Dispose cascades through children and positions.
 */
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Indicators;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;

namespace ProFit.Application.TechnicalToolbox.AudiologyFeatures
{
    public interface IFeatureViewModel
    {
        string Name { get; }
        bool IsExpanded { get; set; }
        bool Enabled { get; }
        bool ArePositionsVisible { get; }
        IPositionViewModel SelectedPosition { get; set; }
        IReadOnlyCollection<IFeatureViewModel> Children { get; }
        ObservableCollection<IPositionViewModel> Positions { get; }
        /// <summary>
        /// True only for placeholder nodes that stand in for a null or unreadable value.
        /// </summary>
        bool IsNull { get; }
    }

    public abstract class FeatureViewModelBase : ViewModelBase, IFeatureViewModel
    {
        private bool _isExpanded;
        /// <summary>
        /// Defaults to true; the shown code changes it only from an adjustment's own flag or to
        /// false in placeholders.
        /// </summary>
        private bool _enabled = true;
        /// <summary>
        /// Lets subclasses set the selection without the public setter's enabled check; they must
        /// raise the SelectedPosition notification themselves.
        /// </summary>
        protected IPositionViewModel SelectedPositionProtected;

        protected FeatureViewModelBase()
        {
        }

        public bool IsExpanded
        {
            get => _isExpanded;
            set => this.SetProperty(ref _isExpanded, value, nameof(IsExpanded));
        }

        public string Name { get; protected set; }

        public virtual bool IsNull => false;

        public bool Enabled
        {
            get => _enabled;
            // Raises the notification on every assignment, even an unchanged value, unlike
            // IsExpanded, which goes through SetProperty.
            protected set
            {
                _enabled = value;
                OnPropertyChanged(nameof(Enabled));
            }
        }

        public IReadOnlyCollection<IFeatureViewModel> Children { get; protected set; }

        public ObservableCollection<IPositionViewModel> Positions { get; } = new ObservableCollection<IPositionViewModel>();

        public IPositionViewModel SelectedPosition
        {
            get => SelectedPositionProtected;
            set
            {
                // A null value, or a position whose adjustment is disabled, is ignored and the
                // previous selection stays.
                if (value != null && value.IsAdjustmentEnabled)
                {
                    SelectedPositionProtected = value;
                    // Setting IsSelected on a position writes it into the adjustment, which fires
                    // PositionChanged and makes AdjustmentViewModel<T> derive the selection again.
                    SelectedPositionProtected.IsSelected = true;
                    OnPropertyChanged(nameof(SelectedPosition));
                }
            }
        }

        public bool ArePositionsVisible => Positions.Any();

        protected override void Dispose(bool disposing)
        {
            // Children can be null, as in placeholders for non-sub-feature types, and only
            // children that implement IDisposable are disposed.
            if (Children != null)
            {
                foreach (var child in Children)
                    (child as IDisposable)?.Dispose();
            }

            foreach (var position in Positions)
                (position as IDisposable)?.Dispose();

            Positions.Clear();

            base.Dispose(disposing);
        }

        protected static void PopulateChildrenFromPublicProperties(object objWithProperties, List<IFeatureViewModel> children)
        {
            foreach (var property in objWithProperties.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                // These two properties are skipped by name, so they never appear in the tree.
                if (property.Name == "MecoPresets" || property.Name == "TinnitusPresets")
                    continue;

                object value;
                // A throwing getter is caught and shown as a placeholder with an " [ERROR!]"
                // suffix, so one bad property does not abort the whole walk.
                try
                {
                    value = property.GetValue(objWithProperties);
                }
                catch
                {
                    children.Add(new NullAdjustmentViewModel(property.Name + " [ERROR!]", property.PropertyType));
                    continue;
                }

                if (value == null)
                {
                    children.Add(new NullAdjustmentViewModel(property.Name, property.PropertyType));
                }
                else if (IsSubFeatureType(property.PropertyType))
                {
                    children.Add(new FeatureViewModel(value));
                }
                else
                {
                    var adjustmentViewModel = CreateAdjustmentViewModel(value, property.Name);
                    // An adjustment or adjustment collection gives one child; otherwise a
                    // collection of presets gives one child per preset, and anything else gives an
                    // empty array, so the property is left out.
                    IFeatureViewModel[] viewModels = adjustmentViewModel != null
                        ? new[] { adjustmentViewModel }
                        : FeaturePresetViewModel.CreateFromCollection(value).Cast<IFeatureViewModel>().ToArray();
                    children.AddRange(viewModels);
                }
            }
        }

        protected static IFeatureViewModel CreateAdjustmentViewModel(object nodeObject, string adjustmentName)
        {
            // Returning null here makes PopulateChildrenFromPublicProperties try the preset
            // fallback and makes FeaturePresetViewModel skip the property.
            if (adjustmentName == "OrderedAdjustments")
                return null;

            // The placeholder gets typeof(object), so it is never expanded as a sub-feature.
            if (nodeObject == null)
                return new NullAdjustmentViewModel(adjustmentName, typeof(object));

            Type nodeType = nodeObject.GetType();
            // If a type implements IAdjustment<T> for several T, whichever GetInterfaces lists
            // first is used.
            Type adjustmentInterface = nodeType.GetInterfaces().FirstOrDefault(IsAdjustmentInterface);

            if (adjustmentInterface != null)
            {
                // Sub-adjustments are public properties whose type implements
                // IReadOnlyAdjustment<>; GetProperties() without flags also includes static
                // properties.
                PropertyInfo[] subAdjustmentProperties = nodeType.GetProperties()
                    .Where(property => property.PropertyType.GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IReadOnlyAdjustment<>)))
                    .ToArray();

                var subAdjustments = new ObservableCollection<IFeatureViewModel>();
                foreach (var property in subAdjustmentProperties)
                {
                    // The property type must itself be generic with exactly one type argument, or
                    // Single throws InvalidOperationException.
                    Type subPositionType = property.PropertyType.GetGenericArguments().Single();
                    Type subViewModelType = typeof(AdjustmentViewModel<>).MakeGenericType(subPositionType);

                    if (property.GetValue(nodeObject) == null)
                        subAdjustments.Add(new NullAdjustmentViewModel(property.Name, typeof(object)));
                    else
                        subAdjustments.Add((AdjustmentViewModel)Activator.CreateInstance(subViewModelType, new object[] { property.GetValue(nodeObject), property.Name }));
                }

                Type positionType = adjustmentInterface.GetGenericArguments().Single();
                Type viewModelType = typeof(AdjustmentViewModel<>).MakeGenericType(positionType);

                // Without sub-adjustments the two-argument constructor supplies an empty child
                // list; otherwise the sub-adjustment nodes become the node's Children.
                if (subAdjustmentProperties.Length == 0)
                    return (IFeatureViewModel)Activator.CreateInstance(viewModelType, new object[] { nodeObject, adjustmentName });

                return (IFeatureViewModel)Activator.CreateInstance(viewModelType, new object[] { nodeObject, adjustmentName, subAdjustments });
            }

            if (typeof(IEnumerable).IsAssignableFrom(nodeType))
            {
                bool isDictionary = typeof(IDictionary).IsAssignableFrom(nodeType);

                // For a dictionary the values are shown, and its keys, turned into strings, serve
                // as labels matched to values by position.
                IEnumerable source = isDictionary ? ((IDictionary)nodeObject).Values : (IEnumerable)nodeObject;
                IEnumerable<object> items = source.Cast<object>();

                IEnumerable<string> keys = Enumerable.Empty<string>();
                if (isDictionary)
                    keys = ((IDictionary)nodeObject).Keys.OfType<object>().Select(key => key.ToString());

                object firstItem = items.FirstOrDefault();
                // An empty collection or a null first element gives null, which sends the caller
                // on to the preset fallback.
                if (firstItem == null)
                    return null;

                // Only the first item's type is inspected, and its position type is used for the
                // whole collection.
                if (firstItem.GetType().GetInterfaces().Any(IsAdjustmentInterface))
                {
                    // Single throws if the first item implements IAdjustment<> for more than one
                    // position type.
                    Type positionType = firstItem.GetType().GetInterfaces().Single(IsAdjustmentInterface).GetGenericArguments().Single();
                    Type collectionViewModelType = typeof(AdjustmentCollectionViewModel<>).MakeGenericType(positionType);

                    if (!isDictionary)
                        return (IFeatureViewModel)Activator.CreateInstance(collectionViewModelType, new object[] { items, adjustmentName });

                    return (IFeatureViewModel)Activator.CreateInstance(collectionViewModelType, new object[] { items, adjustmentName, keys });
                }
            }

            return null;
        }

        protected static bool IsSubFeatureType(Type type)
        {
            // A plain name test: any type whose name contains "SubFeature", such as
            // "FooSubFeatureSettings", counts.
            return type.Name.Contains("SubFeature");
        }

        private static bool IsAdjustmentInterface(Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IAdjustment<>);
        }
    }
}
