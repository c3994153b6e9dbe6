using System.Collections.Generic;

namespace PRINOZO.Common.EAModel.AcousticTranslations
{
	/// <summary>
	/// Defines a component that takes the name of a parameter, and returns the <see cref="AcousticTranslatorType"/> that should be used to translate the parameter between acoustic and digital.
	/// </summary>
	public interface IAcousticParamNameToDefinitionMap
	{
        /// <summary>
        /// Gets the map from parameter name to the acoustic parameter definition for that parameter.
        /// </summary>
        /// <returns>The parameter name to definition map.</returns>
		IDictionary<string, AcousticParamNameDefinition> ParamNameToDefinitionMap { get; }
	}
}
