/*
 * Holds a received payload of type T, plus its method name and JSON text, each set independently.
 */
namespace Telriria.Programmer.Core.Signaling.EventArguments;

internal class ReceivedEventArgs<T>
{
    public ReceivedEventArgs(T t)
    {
        Data = t;
    }

    public ReceivedEventArgs()
    {
    }

    public string MethodName { get; set; }
    public T Data { get; set; }
    public string Json { get; set; }
}
