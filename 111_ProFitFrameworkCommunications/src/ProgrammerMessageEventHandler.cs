/*
 * Standard sender-and-arguments delegate for programmer message events.
 */
namespace ProFit.Framework.Communications
{
    public delegate void ProgrammerMessageEventHandler(object sender, ProgrammerMessageEventArgs e);
}
