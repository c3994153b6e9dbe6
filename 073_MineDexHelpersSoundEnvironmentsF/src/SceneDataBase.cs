/*
 * Base for scene items read from XML, holding a name and typed attribute readers that fall back to
 * a default instead of throwing.
 */
using System;
using System.Xml;

namespace ProFit.Helpers.SoundEnvironments.FMOD
{
  public abstract class SceneDataBase
  {
    private string m_name = string.Empty;

    public string Name
    {
      get => this.m_name;
      set => this.m_name = value;
    }

    public abstract void Load(XmlNode node);

    /// <summary>
    /// Each reader returns defaultValue when the node is null, the attribute is absent, or reading
    /// or parsing throws, since every exception is swallowed.
    /// </summary>
    protected string GetStringFromAttribute(XmlNode node, string attrName, string defaultValue)
    {
      string stringFromAttribute = defaultValue;
      try
      {
        if (node != null && node.Attributes[attrName] != null)
          stringFromAttribute = node.Attributes[attrName].Value;
      }
      catch
      {
      }
      return stringFromAttribute;
    }

    protected bool GetBoolFromAttribute(XmlNode node, string attrName, bool defaultValue)
    {
      bool boolFromAttribute = defaultValue;
      try
      {
        // bool.Parse accepts only true or false, in any letter case.
        if (node != null && node.Attributes[attrName] != null)
          boolFromAttribute = bool.Parse(node.Attributes[attrName].Value);
      }
      catch
      {
      }
      return boolFromAttribute;
    }

    protected float GetFloatFromAttribute(XmlNode node, string attrName, float defaultValue)
    {
      float floatFromAttribute = defaultValue;
      try
      {
        // Parsing uses the invariant culture, so a period is the decimal separator whatever the
        // machine culture, e.g. "0.5" reads as 0.5.
        if (node != null && node.Attributes[attrName] != null)
          floatFromAttribute = float.Parse(node.Attributes[attrName].Value, System.Globalization.CultureInfo.InvariantCulture);
      }
      catch
      {
      }
      return floatFromAttribute;
    }

    protected int GetIntFromAttribute(XmlNode node, string attrName, int defaultValue)
    {
      int intFromAttribute = defaultValue;
      try
      {
        // A value such as "2.5" fails int.Parse and gives the default.
        if (node != null && node.Attributes[attrName] != null)
          intFromAttribute = int.Parse(node.Attributes[attrName].Value, System.Globalization.CultureInfo.InvariantCulture);
      }
      catch
      {
      }
      return intFromAttribute;
    }
  }
}
