/*
 * Loads named listener positions from an XML buffer data file into a dictionary keyed by listener
 * name, for lookup by position name.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace ProFit.Helpers.SoundEnvironments.FMOD
{
  internal class SceneDataManager
  {
    private Dictionary<string, SceneListenerData> m_listeners;
    private string m_dataFile = string.Empty;

    public SceneDataManager(string path) => this.m_dataFile = path;

    public void Dispose() => this.m_listeners.Clear();

    public string DataFile
    {
      set => this.m_dataFile = value;
      get => this.m_dataFile;
    }

    public Dictionary<string, SceneListenerData> SceneListeners => this.m_listeners;

    public void Load()
    {
      XmlDocument xmlDoc = null;
      // A missing file throws FileNotFoundException; a document without BufferData/Listeners
      // returns early and leaves SceneListeners null.
      if (!File.Exists(this.m_dataFile))
        throw new FileNotFoundException("The buffer data file could not be located.", this.m_dataFile);
      xmlDoc = new XmlDocument();
      try
      {
        xmlDoc.Load(this.m_dataFile);
        XmlNode xmlNode1 = xmlDoc.SelectSingleNode("BufferData/Listeners");
        if (xmlNode1 == null)
          return;
        foreach (XmlNode selectNode in xmlNode1.SelectNodes("Listener"))
        {
          // The dictionary is created at the first Listener node, so a Listeners element with no
          // children also leaves it null.
          if (this.m_listeners == null)
            this.m_listeners = new Dictionary<string, SceneListenerData>();
          SceneListenerData sceneListenerData = new SceneListenerData();
          sceneListenerData.Load(selectNode);
          // Two listeners with the same name make Add throw ArgumentException.
          this.m_listeners.Add(sceneListenerData.Name, sceneListenerData);
        }
      }
      catch (XmlException ex)
      {
        throw ex;
      }
    }

    /// <summary>
    /// Throws KeyNotFoundException for an unknown position.
    /// </summary>
    public SceneListenerData GetSceneListenerData(string position) => this.m_listeners[position];
  }
}
