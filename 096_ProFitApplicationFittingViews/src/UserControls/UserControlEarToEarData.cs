/*
 * Three per-side E2E flags (supported, enabled, selected), each serialized as an XML attribute.
 */
using System.Xml.Serialization;

namespace ProFit.Application.FittingViews.UserControls;

public class UserControlEarToEarData
{
    [XmlAttribute]
    public bool IsE2ESupported { get; set; }

    [XmlAttribute]
    public bool IsE2EEnabled { get; set; }

    [XmlAttribute]
    public bool IsE2ESelected { get; set; }
}
