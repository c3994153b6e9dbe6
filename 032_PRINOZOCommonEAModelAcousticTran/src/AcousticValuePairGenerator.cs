using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters;
using JetBrains.Annotations;

namespace PRINOZO.Common.EAModel.AcousticTranslations
{
	/// <summary>
	/// The AcousticValuePairGenerator creates and caches one Acoustic Translation per component and generates the AcousticValuePairs on demand.
	/// </summary>
	public class AcousticValuePairGenerator : IAcousticValuePairGenerator
	{
		/// <summary>
		/// Maps a parameter name to its definition; a parameter is acoustic only when its name is a
		/// key here.
		/// </summary>
		[NeedsDependency]
		[NotNull]
		[UsedImplicitly]
		private readonly IAcousticParamNameToDefinitionMap _acousticParamNameToDefinitionMap;

		[NeedsDependency]
		[UsedImplicitly]
		[NotNull]
		private readonly IAcousticEnumToTranslatorTypeMap _acousticEnumToTranslatorTypeMap;

		/// <summary>
		/// Optional; when present it is handed to every new translator during dependency
		/// resolution.
		/// </summary>
		[NeedsDependency(Required = false)]
		[UsedImplicitly]
		[CanBeNull]
		private readonly IParameterPropertyExtendedProvider _parameterPropertyProvider;

		/// <summary>
		/// CategorizedLogger for this component
		/// </summary>
		[NotNull]
		private readonly ICategorizedLogger _categorizedLogger;

		/// <summary>
		/// A cache of all of the translators that have been created by this generator.
		/// </summary>
		[NotNull]
		private readonly Dictionary<ParameterIdentifier, AcousticParameterTranslator> _acousticTranslatorCache =
			new Dictionary<ParameterIdentifier, AcousticParameterTranslator>();

	    /// <summary>
	    /// Creates an instance of AcousticValuePairGenerator.
	    /// </summary>
	    /// <param name="logger">Logger</param>
		public AcousticValuePairGenerator([NotNull] Logger logger)
		{
			_categorizedLogger = logger.ThrowIfNull(nameof(logger)).BindCategory(this);
		}

		/// <summary>
		/// Given a list of parameter IDs, return the subset of parameters that are in the Digital domain.
		/// </summary>
		/// <param name="sourceList">The full list of parameter IDs</param>
		/// <param name="eaModel">The EAModel is required in case the AcousticParamNameToDefinitionMap doesn't know about the parameter ID.  In that case we can ask the component if it knows.</param>
		/// <returns></returns>
		[NotNull]
		public IReadOnlyCollection<ParameterIdentifier> GetDigitalParametersFromList(
			[NotNull] IReadOnlyCollection<ParameterIdentifier> sourceList, [NotNull] IElectroAcousticModel eaModel)
		{
			// Translators must be created first, because being in the cache is what marks a
			// parameter as acoustic.
			CreateAllAcousticTranslators(eaModel, sourceList);
			// Parameters whose name has no definition never enter the cache and so count as
			// digital; the list order of the source is kept.
			return sourceList.Where(param => !_acousticTranslatorCache.ContainsKey(param)).ToList();
		}

		/// <summary>
		/// Given a list of parameter IDs, return the subset of parameters that are in the Acoustic domain.
		/// </summary>
		/// <param name="sourceList">The full list of parameter IDs</param>
		/// <param name="eaModel">The EAModel is required in case the AcousticParamNameToDefinitionMap doesn't know about the parameter ID.  In that case we can ask the component if it knows.</param>
		/// <returns></returns>
		[NotNull]
		public IReadOnlyCollection<ParameterIdentifier> GetAcousticParametersFromList(
			[NotNull] IReadOnlyCollection<ParameterIdentifier> sourceList, [NotNull] IElectroAcousticModel eaModel)
		{
			CreateAllAcousticTranslators(eaModel, sourceList);
			return sourceList.Where(param => _acousticTranslatorCache.ContainsKey(param)).ToList();
		}

		/// <summary>
		/// Given a parameter identifier and digital value, create an AcousticValuePair.
		/// </summary>
		/// <param name="parameterIdentifier"></param>
		/// <param name="digitalValue"></param>
		/// <returns>An AcousticValuePair, or null if the AcousticParameterSource file specifies that the parameterIdentifer is not an acoustic parameter.</returns>
		[CanBeNull]
		public object GenerateAcousticValuePairFromDigital([NotNull] IElectroAcousticModel eaModel,
			ParameterIdentifier parameterIdentifier, [NotNull] object digitalValue)
		{
			// Creates and resolves the translator on first use, so the cache check below reflects
			// the definition map.
			CreateAllAcousticTranslators(eaModel, new ParameterIdentifier[] { parameterIdentifier });

			// Null means not acoustic; the caller must handle it.
			if (!_acousticTranslatorCache.ContainsKey(parameterIdentifier))
			{
				return null;
			}

			AcousticParameterTranslator translator = _acousticTranslatorCache[parameterIdentifier];
			AcousticParamNameDefinition paramDef =
				_acousticParamNameToDefinitionMap.ParamNameToDefinitionMap[parameterIdentifier.Name];

			// The definition's anchoring is passed through, so the pair records which side is
			// authoritative.
			return translator.CreatePairFromDigitalValue(digitalValue, paramDef.AnchoredAcousticProperty);
		}

		/// <summary>
		/// Given a parameter identifier and acoustic value, create an AcousticValuePair.
		/// </summary>
		/// <param name="parameterIdentifier"></param>
		/// <param name="acousticValue"></param>
		/// <returns>An AcousticValuePair, or null if the AcousticParameterSource file specifies that the parameterIdentifer is not an acoustic parameter.</returns>
		[CanBeNull]
		public object GenerateAcousticValuePairFromAcoustic([NotNull] IElectroAcousticModel eaModel,
			ParameterIdentifier parameterIdentifier, [NotNull] object acousticValue)
		{
			CreateAllAcousticTranslators(eaModel, new ParameterIdentifier[] { parameterIdentifier });

			if (!_acousticTranslatorCache.ContainsKey(parameterIdentifier))
			{
				return null;
			}

			AcousticParameterTranslator translator = _acousticTranslatorCache[parameterIdentifier];
			AcousticParamNameDefinition paramDef =
				_acousticParamNameToDefinitionMap.ParamNameToDefinitionMap[parameterIdentifier.Name];

			return translator.CreatePairFromAcousticValue(acousticValue, paramDef.AnchoredAcousticProperty);
		}

		/// <summary>
		/// Convert the digital list of values/parameter IDs into a ModeledInstrumentValues.
		/// </summary>
		/// <param name="eaModel">The eaModel.</param>
		/// <param name="div">The DigitalInstrumentValues.</param>
		/// <param name="alsoIncludeNonAcousticParamsInResult">If true (default), then the returned ModeledInstrumentValues will include parameters that don't have an acoustic translation (like LogOutputEarM61).  If false, the returned ModeledInstrumentValues will only include the acoustic parameters.</param>
		/// <returns>A list of AcousticValuePairs</returns>
		[NotNull]
		public ModeledInstrumentValues ConvertDigitalInstrumentValuesToModeled([NotNull] IElectroAcousticModel eaModel,
			[NotNull] DigitalInstrumentValues div, bool alsoIncludeNonAcousticParamsInResult = true)
		{
			//Spin up the ditigal translators
			CreateAllAcousticTranslators(eaModel, div.Select(kvp => kvp.Key));

			ModeledInstrumentValues returnValue = new ModeledInstrumentValues();

			// Duplicate keys are not possible here, since the input is enumerated as a keyed
			// collection.
			foreach (KeyValuePair<ParameterIdentifier, object> keyValuePair in div)
			{
				if (_acousticTranslatorCache.ContainsKey(keyValuePair.Key))
				{
					try
					{
						AcousticParamNameDefinition paramDef =
							_acousticParamNameToDefinitionMap.ParamNameToDefinitionMap[keyValuePair.Key.Name];
						returnValue.Add(keyValuePair.Key, _acousticTranslatorCache[keyValuePair.Key]
							.CreatePairFromDigitalValue(keyValuePair.Value, paramDef.AnchoredAcousticProperty));
					}
					catch (Exception ex)
					{
						// The original exception is wrapped so the message names the parameter and
						// the value that failed.
						throw new InvalidOperationException("Error converting from Digital to Acoustic for parameter " +
						                                    keyValuePair.Key + ", DigitalValue = " +
						                                    keyValuePair.Value +
						                                    ", ERROR:  " + ex.Message, ex);
					}
				}
				else // no translator for this value...
				{
					// A parameter with no translator is copied unchanged, or dropped when only
					// acoustic parameters are wanted.
					if (alsoIncludeNonAcousticParamsInResult)
					{
						returnValue.Add(keyValuePair.Key, keyValuePair.Value);
					}
				}
			}
			return returnValue;
		}

		/// <summary>
		/// Convert the Anchored list of values/parameter IDs into a ModeledInstrumentValues.
		/// </summary>
		/// <param name="eaModel">The eaModel.</param>
		/// <param name="uiv">The AnchoredInstrumentValues.</param>
		/// <param name="alsoIncludeNonAcousticParamsInResult">If true (default), then the returned ModeledInstrumentValues will include parameters that don't have an acoustic translation (like LogOutputEarM61).  If false, the returned ModeledInstrumentValues will only include the acoustic parameters.</param>
		/// <returns>A list of AcousticValuePairs</returns>
		[NotNull]
		public ModeledInstrumentValues ConvertAnchoredInstrumentValuesToModeled([NotNull] IElectroAcousticModel eaModel,
			[NotNull] AnchoredInstrumentValues uiv, bool alsoIncludeNonAcousticParamsInResult = true)
		{
			//Spin up the ditigal translators
			CreateAllAcousticTranslators(eaModel, uiv.Select(kvp => kvp.Key));

			ModeledInstrumentValues returnValue = new ModeledInstrumentValues();

			//Go through the list of Anchored instrument parameters
			foreach (KeyValuePair<ParameterIdentifier, object> keyValuePair in uiv)
			{
				// see if we have a translator for this one...
				if (_acousticTranslatorCache.ContainsKey(keyValuePair.Key))
				{
					// The input is anchored, so its value is read as acoustic or digital according
					// to the definition.
					AcousticParamNameDefinition paramDef =
						_acousticParamNameToDefinitionMap.ParamNameToDefinitionMap[keyValuePair.Key.Name];
					try
					{
						if (paramDef.AnchoredAcousticProperty == AnchoredAcousticProperty.Acoustic)
						{
							returnValue.Add(keyValuePair.Key,
								_acousticTranslatorCache[keyValuePair.Key]
									.CreatePairFromAcousticValue(keyValuePair.Value, AnchoredAcousticProperty.Acoustic));
						}
						else
						{
							returnValue.Add(keyValuePair.Key,
								_acousticTranslatorCache[keyValuePair.Key]
									.CreatePairFromDigitalValue(keyValuePair.Value, AnchoredAcousticProperty.Digital));
						}
					}
					catch (Exception ex)
					{
						throw new InvalidOperationException(
							FormattableString.Invariant($"Acoustic translation failed for parameter {keyValuePair.Key}."),
							ex);
					}
				}
				// No Translator Available for this parameter, so add it to the Result as well.
				else if (alsoIncludeNonAcousticParamsInResult)
				{
					returnValue.Add(keyValuePair.Key, keyValuePair.Value);
				}
			}
			return returnValue;
		}

		/// <summary>
		/// A ReadOnlyModeledInstrumentValues is a Dictionary of ParameterIdentifiers and values.  It is a hybrid between Digital and Anchored.
		/// Convert it to a ModeledInstrumentValues.
		/// </summary>
		/// <param name="eaModel">The eaModel.</param>
		/// <param name="rmiv">The ReadOnlyModeledInstrumentValues.</param>
		/// <param name="alsoIncludeNonAcousticParamsInResult">If true (default), then the returned ModeledInstrumentValues will include parameters that don't have an acoustic translation (like LogOutputEarM61).  If false, the returned ModeledInstrumentValues will only include the acoustic parameters.</param>
		/// <returns>A list of AcousticValuePairs</returns>
		[NotNull]
		public ModeledInstrumentValues ConvertReadOnlyModeledInstrumentValuesToModeled(
			[NotNull] IElectroAcousticModel eaModel, [NotNull] ReadOnlyModeledInstrumentValues rmiv,
			bool alsoIncludeNonAcousticParamsInResult = true)
		{
			// Spin up the ditigal translators
			CreateAllAcousticTranslators(eaModel, rmiv.Select(kvp => kvp.Key));

			// HACK for CLoud Persisted Data
			List<string> badParamsForReadOnlyModelParams = null;

			ModeledInstrumentValues returnValue = new ModeledInstrumentValues();
			foreach (KeyValuePair<ParameterIdentifier, object> keyValuePair in rmiv)
			{
				//See if we have a translator for this parameter.
				if (_acousticTranslatorCache.ContainsKey(keyValuePair.Key))
				{
					AcousticParamNameDefinition paramDef =
						_acousticParamNameToDefinitionMap.ParamNameToDefinitionMap[keyValuePair.Key.Name];
					// Collection values holding an IAcousticValueCollectionConversion element are
					// first converted into a plain list on the anchored side; only the first such
					// element is used.
					if (keyValuePair.Value is IEnumerable enumerable && enumerable.OfType<IAcousticValueCollectionConversion>()
						    .FirstOrDefault() is { } conversion)
					{
						if (paramDef.AnchoredAcousticProperty == AnchoredAcousticProperty.Acoustic)
						{
							List<object> acousticCollection =
								(conversion.ToAcousticCollection(keyValuePair.Value) as IEnumerable).OfType<object>()
								.ToList();
							object convert = _acousticTranslatorCache[keyValuePair.Key].CreatePairFromAcousticValue(
								acousticCollection, AnchoredAcousticProperty.Acoustic);
							returnValue.Add(keyValuePair.Key, convert);
						}
						else
						{
							List<object> digitalCollection =
								(conversion.ToDigitalCollection(keyValuePair.Value) as IEnumerable).OfType<object>()
								.ToList();
							object convert = _acousticTranslatorCache[keyValuePair.Key].CreatePairFromDigitalValue(
								digitalCollection, AnchoredAcousticProperty.Digital);
							returnValue.Add(keyValuePair.Key, convert);
						}
					}
					else
					{
						// A value may already be a pair; its anchored side is taken, and otherwise
						// the raw value is used.
						IReadOnlyAcousticValuePair apv = keyValuePair.Value as IReadOnlyAcousticValuePair;

						if (paramDef.AnchoredAcousticProperty == AnchoredAcousticProperty.Acoustic)
						{
							object value = apv != null ? apv.AcousticValue : keyValuePair.Value;
							returnValue.Add(keyValuePair.Key,
								_acousticTranslatorCache[keyValuePair.Key]
									.CreatePairFromAcousticValue(value, AnchoredAcousticProperty.Acoustic));
						}
						else
						{
							object value = apv != null ? apv.DigitalValue : keyValuePair.Value;
							returnValue.Add(keyValuePair.Key,
								_acousticTranslatorCache[keyValuePair.Key]
									.CreatePairFromDigitalValue(value, AnchoredAcousticProperty.Digital));
						}
					}
				} // If there's not a translator for the parameter, is it actually a parametured because DORMEREXTool didn't resolve this value?
				else if (keyValuePair.Value is IReadOnlyAcousticValuePair)
				{
					if (badParamsForReadOnlyModelParams == null)
					{
						badParamsForReadOnlyModelParams = new List<string>();
					}

					// Assumes the pair type is generic; its first type argument names the value
					// type in the report.
					badParamsForReadOnlyModelParams.Add(
						keyValuePair.Key + " ==> " + keyValuePair.Value.GetType().GetGenericArguments()[0].Name);
				}
				else
				{
					if (alsoIncludeNonAcousticParamsInResult)
					{
						returnValue.Add(keyValuePair.Key, keyValuePair.Value);
					}
				}
			}

			// Thrown after the loop, so a single error lists every misconfigured parameter.
			if (badParamsForReadOnlyModelParams != null)
			{
				string badParamList = string.Join(Environment.NewLine, badParamsForReadOnlyModelParams);
				throw new InvalidOperationException(
					"The following ParameterIdentifiers should be identified as Acoustic in the AcousticParameterSource.xml file:  " +
					Environment.NewLine + badParamList);
			}

			return returnValue;
		}

		/// <summary>
		/// Create a translator for each parameter identifier and cache in a dictionary.
		/// </summary>
		/// <param name="eaModel">The eaModel.</param>
		/// <param name="parameterIdentifiers">The parameters for which translators should be created.</param>
		private void CreateAllAcousticTranslators([NotNull] IElectroAcousticModel eaModel,
			[NotNull] IEnumerable<ParameterIdentifier> parameterIdentifiers)
		{
			List<AcousticParameterTranslator> newTranslators = new List<AcousticParameterTranslator>();

			foreach (ParameterIdentifier parameterIdentifier in parameterIdentifiers)
			{
				// Skips cached parameters and parameters with no definition, so repeat calls only
				// add what is new.
				if (!_acousticTranslatorCache.ContainsKey(parameterIdentifier) &&
				    _acousticParamNameToDefinitionMap.ParamNameToDefinitionMap.ContainsKey(parameterIdentifier
					    .Name))
				{
					AcousticParameterTranslator translator = CreateAcousticTranslator(parameterIdentifier);
					// The translator is cached before dependency resolution; if resolution throws,
					// it stays cached unresolved.
					_acousticTranslatorCache.Add(parameterIdentifier, translator);
					newTranslators.Add(translator);
				}
			}

			if (newTranslators.Count > 0)
			{
				// New translators are resolved together with the model, the parent logger and the
				// optional provider, so they can receive these as dependencies.
				List<object> unresolvedDependenciesList = new List<object>(newTranslators) { eaModel, _categorizedLogger.ParentLogger };
				if (_parameterPropertyProvider != null)
				{
					unresolvedDependenciesList.Add(_parameterPropertyProvider);
				}

				DependencyResolver.Resolve(unresolvedDependenciesList,
					logger: _categorizedLogger);
			}
		}

		/// <summary>
		/// Create a translator using the information from the AcousticParamNameDefinition.  The information on the Acoustic Param Name definition
		/// tells you the AcousticTranslatorType and also the Anchored Property.  So you can convert a Digital/Anchored parameter to Acoustic, and vice versa.
		/// </summary>
		/// <param name="parameterIdentifier">The parameter identifier, which is used as a key in the ParamNameToDefinitionMap</param>
		/// <returns>A translator specific to this parameter identifier and the information in the ParamNameToDefinitionMap.</returns>
		[NotNull]
		private AcousticParameterTranslator CreateAcousticTranslator(ParameterIdentifier parameterIdentifier)
		{
			AcousticParamNameDefinition paramDef =
				_acousticParamNameToDefinitionMap.ParamNameToDefinitionMap[parameterIdentifier.Name];

			// A definition naming a translator type with no mapping is a configuration error, not
			// a digital parameter.
			if (!_acousticEnumToTranslatorTypeMap.EnumToTypeMap.ContainsKey(paramDef.AcousticTranslatorType))
			{
				throw new InvalidOperationException(
					FormattableString.Invariant(
						$"Cannot map AcousticTranslatorType.{paramDef.AcousticTranslatorType} to a Translator class.  Check your IAcousticEnumToTranslatorTypeMap Factory."));
			}

			Type translatorType = _acousticEnumToTranslatorTypeMap.EnumToTypeMap[paramDef.AcousticTranslatorType];
			// Each translator class must have a public constructor that takes only a
			// ParameterIdentifier.
			System.Reflection.ConstructorInfo ctorInfo =
				translatorType.GetConstructor(new Type[] { typeof(ParameterIdentifier) });

			if (ctorInfo == null)
			{
				throw new ArgumentException("Translator " + translatorType +
				                            " does not have a constructor that takes a parameter identifier: " +
				                            parameterIdentifier.Name);
			}

			// 'as' yields null for a type that does not derive from AcousticParameterTranslator,
			// which is reported below.
			AcousticParameterTranslator retVal =
				ctorInfo.Invoke(new object[] { parameterIdentifier }) as AcousticParameterTranslator;

			if (retVal == null)
			{
				throw new InvalidCastException("Could not cast translator " + translatorType +
				                               " to common base AcousticParameterTranslator");
			}

			return retVal;
		}
	}
}
