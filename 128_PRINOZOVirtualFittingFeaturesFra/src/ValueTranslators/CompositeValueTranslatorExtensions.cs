/*
 * Lets translators be chained fluently: a.FollowedBy(b) wraps both in a CompositeValueTranslator.
 */
namespace PRINOZO.VirtualFitting.Features.Framework.ValueTranslators
{
    public static class CompositeValueTranslatorExtensions
    {
        /// <summary>
        /// The first translator's output type must match the second's input type. All three type
        /// arguments are inferred from the two arguments.
        /// </summary>
        public static IValueTranslator<TSource, TDestination> FollowedBy<TSource, TIntermediate, TDestination>(
            this IValueTranslator<TSource, TIntermediate> sourceToIntermediateTranslator,
            IValueTranslator<TIntermediate, TDestination> intermediateToDestinationTranslator
        ) => new CompositeValueTranslator<TSource, TIntermediate, TDestination>(sourceToIntermediateTranslator, intermediateToDestinationTranslator);
    }
}
