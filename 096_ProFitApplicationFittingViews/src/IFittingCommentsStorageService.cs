/*
 * Contract for reading and replacing the fitting comments as one string.
 */
namespace ProFit.Application.FittingViews
{
    public interface IFittingCommentsStorageService
    {
        string FittingComments { get; set; }
    }

}
