/*
 * Two priorities for communications tasks: Normal is 0 and High is 1.
 */
namespace ProFit.Framework.Communications
{
    public enum CommunicationsTaskPriority
    {
        Normal,
        High
    }
}
