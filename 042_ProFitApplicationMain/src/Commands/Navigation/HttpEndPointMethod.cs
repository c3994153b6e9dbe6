/*
 * Names the two HTTP request methods an endpoint may use: GET and POST.
 */
namespace ProFit.Application.Main.Commands.Navigation
{
    public enum HttpEndPointMethod
    {
        Get,
        Post,
    }
}
