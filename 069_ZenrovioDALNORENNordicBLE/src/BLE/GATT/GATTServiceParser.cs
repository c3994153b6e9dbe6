/*
 * Walks a payload of table rows, each a two-byte GATTServiceTableRowHeader (entry type and length)
 * followed by its body. AddCharacteristic reads one characteristic row and hands the bytes after
 * its body to FillDescriptorList. That method consumes descriptor rows until it meets another
 * entry type, the end of the data or a parse error. It returns what is left so the caller can
 * continue from there. ParsedServices exposes whatever the constructor's StartNewService call
 * returns.
 */
using System;
using System.Collections.Generic;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;

namespace Zenrovio.DALNOREN.NordicBLE.BLE.GATT
{
    public class GATTServiceParser
    {
        #region Private Fields
        private List<IGATTService> _parsedServices;
        #endregion

        #region Public Properties
        public IReadOnlyList<IGATTService> ParsedServices => _parsedServices;
        #endregion

        #region Ctors
        public GATTServiceParser(ReadOnlySpan<byte> nordicPayload, int offset = 0)
        {
            _parsedServices = StartNewService(nordicPayload, offset);
        }
        #endregion

        #region Private Methods
        private List<IGATTService> StartNewService(ReadOnlySpan<byte> nordicPayload,
                                                   int offset = 0)
        {
            return null;
        }

        // Return value is remaining, if length of 0, then none
        private ReadOnlySpan<byte> AddCharacteristic(List<IGATTCharacteristic> fillList,
                                                     ReadOnlySpan<byte> nordicPayload,
                                                     int offset = 0)
        {
            var descList = new List<IGATTDescriptor>();
            var remainder = nordicPayload.Slice(offset);
            var tableHeader = new GATTServiceTableRowHeader();
            ((IWireStructure)tableHeader).FillFromBuffer(remainder, 0);
            // A row that is not a characteristic is left unconsumed, with the slice starting at
            // its header, for the caller to handle.
            if (tableHeader.EntryType != ha_service_table_header_type.hi_chr)
            {
                return remainder;
            }
            remainder = remainder.Slice(tableHeader.WireSizeInBytes);
            if (remainder.IsEmpty)
            {
                return remainder;
            }
            // Descriptor rows begin Len bytes after the header. For example, Len 28 with the
            // header at byte 0 puts the first descriptor header at byte 30.
            var descPayload = remainder.Slice(tableHeader.Len);
            var remDescriptors = FillDescriptorList(descList, descPayload, 0);
            var ch = new GATTCharacteristic(remainder, descList);
            fillList.Add(ch);
            return remDescriptors;
        }

        private ReadOnlySpan<byte> FillDescriptorList(List<IGATTDescriptor> fillList,
                                                      ReadOnlySpan<byte> nordicPayload,
                                                      int offset = 0)
        {
            var remainder = nordicPayload.Slice(offset);
            IGATTServiceTableRowHeader tableRowHeader = null;
            IGATTDescriptor newDesc = null;
            // deafult return value if somethins goes wrong
            var exceptionRetVal = remainder;
            do
            {
                try
                {
                    // Records the start of the current row before parsing it, so a failed row is
                    // handed back whole rather than partly consumed.
                    exceptionRetVal = remainder;
                    tableRowHeader = new GATTServiceTableRowHeader();
                    ((IWireStructure)tableRowHeader).FillFromBuffer(remainder, 0);
                    // A non-descriptor row ends the list and is returned unconsumed for the
                    // caller.
                    if (tableRowHeader.EntryType != ha_service_table_header_type.hi_dsc)
                    {
                        return remainder;
                    }
                    remainder = remainder.Slice(tableRowHeader.WireSizeInBytes);
                    if (remainder.IsEmpty)
                    {
                        return remainder;
                    }
                    newDesc = new GATTDescriptor();
                    ((IWireStructure)newDesc).FillFromBuffer(remainder, 0);
                    fillList.Add(newDesc);
                    // Advances by the row's Len, not by the descriptor's wire size, so the
                    // header's length decides where the next row begins.
                    remainder = remainder.Slice(tableRowHeader.Len);
                }
                catch (ArgumentException)
                {
                    // An ArgumentOutOfRangeException from the header's type check, or from a slice
                    // past the end, is an ArgumentException and lands here.
                    return exceptionRetVal;
                }
            }
            while (!remainder.IsEmpty);
            return remainder;
        }

        #endregion
    }
}
