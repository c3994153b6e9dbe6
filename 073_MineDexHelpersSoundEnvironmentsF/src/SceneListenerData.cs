/*
 * Holds one listener's name, position and orientation as read by Load from a Listener XML node,
 * exposing each coordinate through a read-only property.
 */
using System;
using System.Xml;

namespace ProFit.Helpers.SoundEnvironments.FMOD
{
  public class SceneListenerData : SceneDataBase
  {
    private float m_positionX;
    private float m_positionY;
    private float m_positionZ;
    private float m_forwardX;
    private float m_forwardY;
    private float m_forwardZ;
    private float m_topX;
    private float m_topY;
    private float m_topZ;
    private float m_velocityX;
    private float m_velocityY;
    private float m_velocityZ;
    private string m_name;

    /// <summary>
    /// This Name is read from the name attribute and is the key SceneDataManager uses; it is
    /// separate from the settable Name in SceneDataBase.
    /// </summary>
    public string Name => this.m_name;

    public float PositionX => this.m_positionX;

    public float PositionY => this.m_positionY;

    public float PositionZ => this.m_positionZ;

    public float ForwardX => this.m_forwardX;

    public float ForwardY => this.m_forwardY;

    public float ForwardZ => this.m_forwardZ;

    public float TopX => this.m_topX;

    public float TopY => this.m_topY;

    public float TopZ => this.m_topZ;

    public float VelocityX => this.m_velocityX;

    public float VelocityY => this.m_velocityY;

    public float VelocityZ => this.m_velocityZ;

    public override void Load(XmlNode node)
    {
      // A null node throws ArgumentException; a missing Position, Front or Top child leaves its
      // coordinates at 0, because the attribute readers return the default for a null node.
      if (node == null)
        throw new ArgumentException("The SceneListenerData node data cannot be null.");
      this.m_name = this.GetStringFromAttribute(node, "name", string.Empty);
      XmlNode positionNode = node.SelectSingleNode("Position");
      // Coordinates go through the invariant-culture float reader of SceneDataBase.
      this.m_positionX = this.GetFloatFromAttribute(positionNode, "X", 0.0f);
      this.m_positionY = this.GetFloatFromAttribute(positionNode, "Y", 0.0f);
      this.m_positionZ = this.GetFloatFromAttribute(positionNode, "Z", 0.0f);
      XmlNode orientationNode = node.SelectSingleNode("Orientation");
      // Orientation must be present, since both child lookups are made on it directly.
      XmlNode frontNode = orientationNode.SelectSingleNode("Front");
      this.m_forwardX = this.GetFloatFromAttribute(frontNode, "X", 0.0f);
      this.m_forwardY = this.GetFloatFromAttribute(frontNode, "Y", 0.0f);
      this.m_forwardZ = this.GetFloatFromAttribute(frontNode, "Z", 0.0f);
      XmlNode topNode = orientationNode.SelectSingleNode("Top");
      this.m_topX = this.GetFloatFromAttribute(topNode, "X", 0.0f);
      this.m_topY = this.GetFloatFromAttribute(topNode, "Y", 0.0f);
      this.m_topZ = this.GetFloatFromAttribute(topNode, "Z", 0.0f);
    }
  }
}
