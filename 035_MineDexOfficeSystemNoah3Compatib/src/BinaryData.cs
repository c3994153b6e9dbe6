/*
 * Holds the two byte arrays that make up an action's private data blob: the UTF-8 XML of the
 * item's token and info, and the compressed XML of the item itself. NoahSerializer fills it when
 * saving and restores it with a binary formatter when loading.
 */
using System;
using System.Xml;

namespace MineDex.OfficeSystem.Noah3Compatibility
{
	/// <summary>
	/// We can't add attributes to existing fields... so we are going to serialize a struct with two array fields
	/// as a single concatenated blob. We can unpack that case at the data layers to puck out the private data.
	/// </summary>
	[Serializable] // No need to add all its members because we are flattinging it, see struct fields must be defined
	public struct BinaryData
	{
		// This is the serialized Xml of the item's token and info.
		private byte[] InfoArray;

		// This is the compressed item data.
		private byte[] ItemArray;

		public /* required */ Byte[] Info { get { return this.InfoArray; } set { this.InfoArray = value; } }

		public /* required */ Byte[] Item { get { return this.ItemArray; } set { this.ItemArray = value; } }
	} // End of class / struct definition
}
