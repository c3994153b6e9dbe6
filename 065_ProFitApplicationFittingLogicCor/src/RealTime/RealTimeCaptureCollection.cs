using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Xml;
using ProFit.Application.FittingLogicCore.RealTime;
using ProFit.Framework.Components;
using Shared.Framework.Components;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingLogicCore.RealTime;
/// <summary>
/// Ordered set of capture composites that binds to the UI through collection change notifications
/// and saves as a "RealTimeCaptureCollection" element holding one "Item" per capture.
/// </summary>
public class RealTimeCaptureCollection :
    ObservableCollection<RealTimeCaptureCompositeData>,
    Framework.Components.Xml.IXmlTextSerializable
{
    /// <summary>
    /// Local tag names used to identify XML blocks.
    /// </summary>
    private const string TAGNAME_COLLECTION = "RealTimeCaptureCollection";
    private const string TAGNAME_ITEM = "Item";

    //==========================================================================
    #region Public Methods

    public RealTimeCaptureCollection() : base() { }

    public RealTimeCaptureCollection(List<RealTimeCaptureCompositeData> list) : base(list) { }

    #region IXmlSerializable Members

    /// <summary>
    /// Shallow copy: the new collection holds the same composite objects, so changing a label or
    /// colour through either collection shows in both.
    /// </summary>
    public RealTimeCaptureCollection Copy()
    {
        RealTimeCaptureCollection newCollection = new RealTimeCaptureCollection();
        ForEach((RealTimeCaptureCompositeData item) => { newCollection.Add(item); });
        return newCollection;
    }

    internal void ForEach(Action<RealTimeCaptureCompositeData> a)
    {
        foreach (var item in this)
        {
            a(item);
        }
    }

    /// <summary>
    /// Returns a new collection holding the same matching objects, not copies. An empty result is
    /// an empty collection, never null.
    /// </summary>
    internal RealTimeCaptureCollection FindAll(Predicate<RealTimeCaptureCompositeData> pred)
    {
        RealTimeCaptureCollection newCollection = new RealTimeCaptureCollection();
        foreach (var item in this)
        {
            if (pred(item))
            {
                newCollection.Add(item);
            }
        }
        return newCollection;
    }

    /// <summary>
    /// Fills this collection from XML data.
    /// </summary>
    /// <param name="reader">Xml text reader object.</param>
    /// <exception cref="SerializationException">
    /// Thrown if the <paramref name="reader"/> parameter is not positioned on a capture collection element.
    /// </exception>
    public void ReadXml(XmlReader reader)
    {
        // Accepts input wrapped in an element named after this type's full name and steps into it,
        // so the same reader works with or without that wrapper.
        if (string.Equals(reader.Name, this.GetType().FullName))
        {
            reader.ReadStartElement();
        }

        if (!TAGNAME_COLLECTION.Equals(reader.Name))
        {
            throw new SerializationException("This object cannot be deserialized from the XML provided.");
        }

        // An empty <RealTimeCaptureCollection/> has no end tag for the loop below to find.
        // Returning here leaves the collection unchanged and the reader still on that element.
        if ((reader.NodeType == XmlNodeType.Element) && reader.IsEmptyElement) return;

        // Reads forward one node at a time until the collection's end tag. It stops at end of
        // input if that tag never comes.
        do
        {
            reader.Read();
            if ((TAGNAME_COLLECTION.Equals(reader.Name)) && (reader.NodeType == XmlNodeType.EndElement))
            {
                // Moves past the end tag so the caller's reader is left on the node after this
                // collection.
                reader.Read();
                break;
            }

            if (reader.NodeType == XmlNodeType.Element)
            {
                ReadXmlElement(reader);
            }
        } while (!reader.EOF);


    }

    /// <summary>
    /// Generates XML output from this collection.
    /// </summary>
    /// <param name="writer">The XML writer instance to use for output.</param>
    public void WriteXml(XmlWriter writer)
    {
        writer.WriteStartElement(TAGNAME_COLLECTION);

        foreach (var element in this)
        {
            // Each capture is wrapped in an Item element, which ReadXmlElement expects when
            // loading.
            writer.WriteStartElement(TAGNAME_ITEM);
            element.WriteXml(writer);
            writer.WriteEndElement();
        }

        writer.WriteEndElement();
    }

    #endregion

    #endregion

    //==========================================================================
    #region Private Methods

    private bool ReadXmlElement(XmlReader reader)
    {
        // Moves off the Item start tag so the composite constructor sees its own CompositeData
        // element. An Item whose read fails adds nothing.
        if ((TAGNAME_ITEM.Equals(reader.Name)) && (reader.Read()))
        {
            // Once this element has been read, we need to go back to the top of the
            // loop to safely detect the end of this parent node otherwise
            // we'll blow past it and cannot detect it.
            RealTimeCaptureCompositeData capData = new RealTimeCaptureCompositeData(reader);
            Add(capData);
            return true;
        }
        return false;
    }

    #endregion


}
