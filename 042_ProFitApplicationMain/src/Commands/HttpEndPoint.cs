/*
 * Holds a settable URL string paired with an HttpEndPointMethod value, with no validation.
 */
using ProFit.Application.Main.Commands.Navigation;

namespace ProFit.Application.Main.Commands
{
    public class HttpEndPoint
    {
        public string Url { get; set; }
        public HttpEndPointMethod Method { get; set; }
    }
}
