using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.NameResolvers;
using PRINOZO.Common.Parameters.PhysicalDefinitions;
using PRINOZO.FCP.Parameters.ParameterMapping;
using PRINOZO.FCP.Protocols;
using System;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Factory
{
	/// <summary>
	/// The default <see cref="IParameterNameConflictResolver"/> that should be used the majority of the time.
	/// </summary>
	public class DefaultParameterNameConflictResolverFactory : IParameterNameConflictResolverFactory
	{
		private readonly IProtocol _protocol;
		private readonly int? _activeApplicationImage;
		private readonly int? _activeParameterSection;

		/// <summary>
		/// Constructor for the conflict resolver factory.
		/// </summary>
		/// <param name="protocol">The protocol used to construct the paramter name conflict resolver</param>
		/// <param name="overrideActiveApplicationImage">The active application image to use when resolving dual image parameter access collisions.</param>
		/// <param name="overrideActiveParameterSection">The active parameter image to use when resolving dual image parameter access collisions.</param>
		public DefaultParameterNameConflictResolverFactory(IProtocol protocol, int? overrideActiveApplicationImage = null, int? overrideActiveParameterSection = null)
		{
			// The protocol is required here because every resolver this factory creates needs it.
			_protocol = protocol.ThrowIfNull(nameof(protocol));

			// This rejects the case where only one override is given. The second test can never be
			// false when exactly one of them is null.
			if ((overrideActiveApplicationImage.HasValue ^ overrideActiveParameterSection.HasValue) &&
				(overrideActiveParameterSection != overrideActiveApplicationImage))
			{
				throw new InvalidOperationException("Cannot override just one active parameter. Both overrides should be null or not null.");
			}

			_activeApplicationImage = overrideActiveApplicationImage;
			_activeParameterSection = overrideActiveParameterSection;
		}

		/// <inheritdoc />
		public IParameterNameConflictResolver CreateConflictResolver(IParameterDefinitionStorage definitionStorage)
		{
			// With no overrides, the composite tries the dual-image resolvers first and falls back
			// to fully qualified names.
			if (!_activeApplicationImage.HasValue || !_activeParameterSection.HasValue)
			{
				return new CompositeParameterNameConflictResolver(
					new MorseDualImageConflictResolver(_protocol, definitionStorage),
					new FaradayDualImageConflictResolver(_protocol, definitionStorage),
					FullyQualifiedParameterNameConflictResolver.Common);
			}

			// With both overrides set, the supplied image and section are forced in place of the
			// ones the device-specific resolvers work out.
			return new CompositeParameterNameConflictResolver(
				new ForcedDualImageConflictResolver(_protocol, definitionStorage, _activeApplicationImage.Value, _activeParameterSection.Value),
				FullyQualifiedParameterNameConflictResolver.Common);
		}
	}
}
