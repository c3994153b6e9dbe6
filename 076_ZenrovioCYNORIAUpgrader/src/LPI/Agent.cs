/*
 * LPI agent; its documents are matched by the INTERFACE namespace segment.
 */
using System.Xml.Schema;
using System.Xml.Xsl;
using Zenrovio.CYNORIA.Upgrader.Extensions;

namespace Zenrovio.CYNORIA.Upgrader.LPI
{
    public class Agent : AgentBase
    {
        protected override string UpgradeType => "INTERFACE";
    }
}
