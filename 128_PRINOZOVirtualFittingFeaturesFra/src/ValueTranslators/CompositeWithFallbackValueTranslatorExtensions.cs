/*
 * Three-argument FollowedBy overload: a.FollowedBy(b, fallback) chains a and b and sends the input
 * to fallback whenever a returns null.
 */
namespace PRINOZO.VirtualFitting.Features.Framework.ValueTranslators
{
    public static class CompositeWithFallbackValueTranslatorExtensions
    {
        /// <summary>
        /// The class constraint is repeated because the fallback composite requires it. Passing a
        /// third argument is what selects this overload over the two-argument one.
        /// </summary>
        public static IValueTranslator<TSource, TDestination> FollowedBy<TSource, TIntermediate, TDestination>(
            this IValueTranslator<TSource, TIntermediate> sourceToIntermediateTranslator,
            IValueTranslator<TIntermediate, TDestination> intermediateToDestinationTranslator,
            IValueTranslator<TSource, TDestination> fallbackTranslator
        )
            where TIntermediate : class
        => new CompositeWithFallbackValueTranslator<TSource, TIntermediate, TDestination>
            (
                sourceToIntermediateTranslator,
                intermediateToDestinationTranslator,
                fallbackTranslator
            );
    }
}
