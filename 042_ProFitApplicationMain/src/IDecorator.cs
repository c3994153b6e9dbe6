
/*
 * Defines a reversible step: Decorate applies it and UnDecorate undoes it.
 */
namespace ProFit.Application.Main
{
    public interface IDecorator
    {
        void Decorate();

        void UnDecorate();
    }
}
