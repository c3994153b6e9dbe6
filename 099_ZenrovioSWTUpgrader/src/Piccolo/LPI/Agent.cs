/*
 * LPI agent whose documents are recognised by an "INTERFACE" namespace segment.
 */
namespace Zenrovio.SWT.Upgrader.Piccolo.LPI
{
    public class Agent : AgentBase
    {
        protected override string UpgradeType => "INTERFACE";
    }
}
