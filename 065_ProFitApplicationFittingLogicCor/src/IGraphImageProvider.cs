using System.Windows;
using System.Windows.Media;

using PRINOZO.Common.EAModel;

using ProFit.Framework.Components;

namespace ProFit.Application.FittingLogicCore
{
    /// <summary>
    /// Provides graph images for Real Ear Models
    /// </summary>
    public interface IGraphImageProvider
    {
        /// <summary>
        /// Gets the graph image.
        /// </summary>
        /// <param name="size">The size.</param>
        /// <param name="side">The side.</param>
        /// <param name="inputSource">The input source.</param>
        /// <returns>ImageSource.</returns>
        ImageSource GetGraphImage(Size size, FittingSide side, MecoModelInputSource inputSource);

        /// <summary>
        /// Gets the graph legend.
        /// </summary>
        /// <param name="size">The size.</param>
        /// <param name="side">The side.</param>
        /// <returns>ImageSource.</returns>
        ImageSource GetGraphLegend(Size size, FittingSide side);
    }
}
