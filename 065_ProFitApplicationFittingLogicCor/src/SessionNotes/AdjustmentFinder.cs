using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.HearingAid.Factory;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;


namespace ProFit.Application.FittingLogicCore.SessionNotes
{
	/// <summary>
	/// Builds a map from each adjustment's hash code to a dotted name walked by reflection from the
	/// virtual hearing aid's features.
	/// </summary>
	internal static class AdjustmentFinder
	{
		public static void RecursivelyAddAllFeatureAdjustments(IVirtualHearingAid vha, Dictionary<int, string> adjustmentMap)
		{
			var vhaFeatures = vha.GetComponentsOfType<IFeature>();

			foreach (var feature in vhaFeatures)
			{
				// The feature is named by its first interface, other than IFeature, whose name
				// ends in "Feature"; with none it gets an empty prefix.
				var featureName = feature.GetType().GetInterfaces().FirstOrDefault(i => i.Name != nameof(IFeature) && i.Name.EndsWith("Feature", StringComparison.Ordinal))?.Name ?? "";


				if (featureName == "ITotalGainFeature")
				{
					continue; //Still more work to be done on this feature.
				}


				AddChildrenFromPublicProperties(feature, adjustmentMap, featureName);
			}
		}


		/// <summary>
		/// presetIndex is accepted but not used in the name; only the channel index is appended,
		/// e.g. "X.Gain[3]".
		/// </summary>
		internal static void AddDataRowForAdjustment(int adjustmentHashCode, string fullyQualifiedAdjustmentName, Dictionary<int, string> adjustmentMap, int? presetIndex, int? channelIndex)
		{
			if (fullyQualifiedAdjustmentName.Contains("AllIndicatorsWithIndicatorKeys")) //We don't need this special case indicator for simple rendering of session notes.
				return;

			var sb = new System.Text.StringBuilder(fullyQualifiedAdjustmentName);

			if (channelIndex is { } ci)
			{
				sb.Append(System.Globalization.CultureInfo.InvariantCulture, $"[{ci}]");
			}

			// A later entry with the same hash code replaces the earlier name.
			adjustmentMap[adjustmentHashCode] = sb.ToString();
		}


		static void AddChildrenFromPublicProperties(object objWithProperties, Dictionary<int, string> adjustmentMap, string parentNameInHierarchy, int? presetIndex = null)
		{
			foreach (var property in objWithProperties.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				//Skip these, as we can ignore since they are unused.
				if (property.Name == "MecoPresets" || property.Name == "TinnitusPresets" || property.Name == "EqualizerPresets")
					continue;

				object? value;
				// A property getter that throws is skipped so one failing property does not stop
				// the walk.
				try
				{
					value = property.GetValue(objWithProperties);
				}
				catch
				{
					Console.WriteLine(property.Name + " [ERROR!]:  " + property.PropertyType + " - " + parentNameInHierarchy);
					continue;
				}

				if (value != null)
				{
					// Sub-feature properties are entered directly and add their type name to the
					// path.
					if (property.PropertyType.Name.Contains("SubFeature"))
					{
						var subFeatureName = property.PropertyType.Name;
						AddChildrenFromPublicProperties(value, adjustmentMap, parentNameInHierarchy + "." + subFeatureName, presetIndex);
					}
					else
					{
						RecurseOnOneProperty(value, property.Name, adjustmentMap, parentNameInHierarchy, presetIndex);
					}
				}
			}
		}


		internal static  void RecurseOnOneProperty(object propertyValue, string propertyName, Dictionary<int, string> adjustmentMap, string parentNameInHierarchy, int? presetIndex)
		{
			if (propertyName == "OrderedAdjustments")
				return;


			if (propertyValue == null)
				return;


			var type = propertyValue.GetType();

			// A single adjustment ends the walk here; GenericAdjustment is made per value type so
			// it receives a typed IAdjustment<T>.
			var iAdjustmentInterface = type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IAdjustment<>));
			if (iAdjustmentInterface != null)
			{
				var fullyQualifiedAdjustmentName = parentNameInHierarchy + "." + propertyName;

				var adjustmentValueType = iAdjustmentInterface.GetGenericArguments().Single();
				_ = Activator.CreateInstance(typeof(GenericAdjustment<>).MakeGenericType(adjustmentValueType), propertyValue, fullyQualifiedAdjustmentName, adjustmentMap, presetIndex);
				return;
			}


			if (typeof(IEnumerable).IsAssignableFrom(type))    // Is  IEnumerable
			{
				// This will flatten both dictionaries and lists to a simple enumerable of the type with the values in order for
				// both structures. So we have lost information about the key and it's value, but still have the values.
				// Example: Dictionary<int,IAdjustment<Gain>> becomes IEnumerable<IAdjustment<Gain>>
				var foundGenericList = !typeof(IDictionary).IsAssignableFrom(type) ? ((IEnumerable)propertyValue) : ((IDictionary)propertyValue).Values;
				var enumerable = foundGenericList?.Cast<object>();

				var firstEnumerableItem = enumerable?.FirstOrDefault();

				// An empty or all-null-first collection is skipped, since no item type can be read
				// from it.
				if (firstEnumerableItem == null)
				{
					//This case can exist for the base level features, and we need to handle it
					//by just ignoring it and moving onto the next public property
					return;
				}

				// Presets are walked with their index in the path, e.g. ".IGainFeaturePreset[2]",
				// and then the same value still goes through the steps below.
				if (firstEnumerableItem is IFeaturePreset)
				{
					foreach (IFeaturePreset preset in enumerable!)
					{
						//This is an enumerable of object with property for it's index for later lookups
						var presetName = preset.GetType().GetInterfaces().FirstOrDefault(i => i.Name.EndsWith("FeaturePreset", StringComparison.Ordinal))!.Name;

						AddChildrenFromPublicProperties(preset, adjustmentMap, parentNameInHierarchy + $".{presetName}[{preset.PresetIndex}]", preset.PresetIndex);
					}
				}


				var fullyQualifiedAdjustmentName = parentNameInHierarchy + "." + propertyName; //We are rebuilding the fully qualified adjustment name because we will be calling inner properties with recursion that no longer knows of the proper scope of the adjustment itself (This is the outermost scope of the adjustment)


				if (typeof(IDictionary).IsAssignableFrom(type))    // Is  IDictionary
				{
					// The first and last generic arguments are taken as key and value types, which
					// fits Dictionary<K,T>; GenericDictionary needs that exact type.
					var keyType = type.GetGenericArguments().First();
					var valType = type.GetGenericArguments().Last();

					_ = Activator.CreateInstance(typeof(GenericDictionary<,>).MakeGenericType(keyType, valType), propertyValue, fullyQualifiedAdjustmentName, adjustmentMap, presetIndex);
					return;
				}


				// So then if the adjustment is IEnumerable<IAdjustment<Gain>> then we process that list as an IReadOnlyList<Gain> Collection
				if (firstEnumerableItem
					.GetType().GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IAdjustment<>)))    //If Collection of Children (Starting point for families of common instances of adjustments we are interested in and want numeric output returns to the process)
				{
					// The item type of the first element decides T, so all elements must implement
					// the same IAdjustment<T>.
					var adjustmentValueType = firstEnumerableItem.GetType().GetInterfaces().Single(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IAdjustment<>)).GetGenericArguments().Single();

					_ = Activator.CreateInstance(typeof(GenericAdjustmentCollection<>).MakeGenericType(adjustmentValueType), enumerable, fullyQualifiedAdjustmentName, adjustmentMap, presetIndex);

					return;
				}
			}
		}
	}




	internal class GenericAdjustment<T>
	{
		public GenericAdjustment(IAdjustment<T> adjustment, string fullyQualifiedAdjustmentName, Dictionary<int, string> adjustmentMap, int? presetIndex)
		{
			AdjustmentFinder.AddDataRowForAdjustment(adjustment.GetHashCode(), fullyQualifiedAdjustmentName, adjustmentMap, presetIndex, null);
		}
	}


	internal class GenericAdjustmentCollection<T>
	{
		public GenericAdjustmentCollection(IEnumerable<IAdjustment<T>> adjustments, string fullyQualifiedAdjustmentName, Dictionary<int, string> adjustmentMap, int? presetIndex)
		{
			var position = 0;

			foreach (var adjustment in adjustments)
			{
				// Items are named by their position in the enumeration, starting at 0, not by any
				// key.
				AdjustmentFinder.AddDataRowForAdjustment(adjustment.GetHashCode(), fullyQualifiedAdjustmentName, adjustmentMap, presetIndex, position);

				var childProperties = adjustment.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);

				foreach (var childProperty in childProperties)
				{
					// Child properties are walked with the collection's name as parent, so nested
					// adjustments share its prefix.
					AdjustmentFinder.RecurseOnOneProperty(childProperty.GetValue(adjustment), childProperty.Name, adjustmentMap, fullyQualifiedAdjustmentName, presetIndex);
				}

				position++;
			}
		}
	}

	internal class GenericDictionary<K, T>
	{
		public GenericDictionary(Dictionary<K, T> dictionary, string fullyQualifiedAdjustmentName, Dictionary<int, string> adjustmentMap, int? presetIndex)
		{
			foreach (var kvp in dictionary)
			{
				// The key's text is put in brackets, so a null key gives "[]".
				var fullyQualifiedAdjustmentNameQualified = fullyQualifiedAdjustmentName + "[" + kvp.Key?.ToString() + "]";

				// Only values that have a Position property get a map entry of their own; all
				// values still have their children walked.
				if (kvp.Value.GetType().GetProperty("Position") != null)
				{
					AdjustmentFinder.AddDataRowForAdjustment(kvp.Value.GetHashCode(), fullyQualifiedAdjustmentNameQualified, adjustmentMap, presetIndex, null);
				}

				var childProperties = kvp.Value.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);

				foreach (var childProperty in childProperties)
				{
					AdjustmentFinder.RecurseOnOneProperty(childProperty.GetValue(kvp.Value), childProperty.Name, adjustmentMap, fullyQualifiedAdjustmentNameQualified, presetIndex);
				}
			}
		}
	}
}
