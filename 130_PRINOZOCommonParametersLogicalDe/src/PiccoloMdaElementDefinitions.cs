/*
 * Builds, once and in a fixed order, the table of element definitions for the Piccolo MDA, which
 * callers read through Elements. List position and parameter index are separate counters. Each Add
 * takes one list slot. Each null is a slot that has no element and no parameter index.
 * parameterIndex advances once per parameter, so every element of an array parameter shares one
 * index. The table is append-only: putting a row anywhere but the end shifts the list position and
 * parameter index of every later row.
 */
using System.Collections.Generic;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.Common.Parameters.LogicalDefinitions
{
   /// <summary>
   /// ----------------------------------------------------------------- Context 0 -----------------------------------------------------------------
   /// </summary>
   internal static class PiccoloMdaElementDefinitions
   {
      /// <summary>
      /// Filled only by the static constructor. Its order is the lookup order: entry n describes
      /// list slot n, and null entries are kept so that the slots after them stay in place.
      /// </summary>
      private static readonly List<MdaElementData> _elements;

      /// <summary>
      /// Exposes the same list instance read-only. Callers must expect null entries, for example at
      /// positions 1 to 8 and 11.
      /// </summary>
      public static IReadOnlyList<MdaElementData> Elements => _elements;

      /// <summary>
      /// Runs once, before the first access to Elements, so every reader sees the complete table.
      /// </summary>
      static PiccoloMdaElementDefinitions()
      {
         _elements = new List<MdaElementData>();

         // The logical parameter number handed to each definition. It starts at 0 and is
         // incremented by hand: post-increment inside the call for single-element parameters, and
         // one increment after the loop for arrays.
         ushort parameterIndex       = 0;
         
         //Piccolo MDA                        parameter Type                      par   el  el  el  min                                         max             checked
         //                                                                            Index  Num Max
         _elements.Add(new MdaElementData("VersionMajor",                              ParameterType.UnsignedInt, parameterIndex++, 0, 8, 0, null, null));
         
         //here are 8 elements of the VersionMinor (unused)
         for(int i=0;i<8;i++)
         {
            // Eight empty slots, positions 1 to 8, that do not consume a parameter index.
            // IsFirmwareUpdateInProgress therefore lands at list position 9 with parameter index
            // 1.
            _elements.Add(null);
         }
         _elements.Add(new MdaElementData("IsFirmwareUpdateInProgress",                ParameterType.Bool, parameterIndex++, 0, 1, 0, null, null));         
         _elements.Add(new MdaElementData("IsResetSettingsInProgress",                 ParameterType.Bool, parameterIndex++, 0, 1, 0, null, null));
         // One empty slot at position 11, again without an index. HearingAidConfigurationId
         // becomes position 12 with parameter index 3.
         _elements.Add(null);
         
         // From here the arguments after the type are: parameter index, position inside the
         // parameter, the column the header calls 'el Num', the element count (0 for
         // single-element parameters), then min and max (null here).
         _elements.Add(new MdaElementData("HearingAidConfigurationId",                 ParameterType.UnsignedInt, parameterIndex++, 0, 21, 0, null, null));
         _elements.Add(new MdaElementData("IsDemoUnit",                                ParameterType.Bool, parameterIndex++, 0, 1, 0, null, null));
         _elements.Add(new MdaElementData("AllowedToBeReadByAnyZenrovioInspire",        ParameterType.Bool, parameterIndex++, 0, 1, 0, null, null));
         _elements.Add(new MdaElementData("FittingProgress",                           ParameterType.UnsignedInt, parameterIndex++, 0, 2, 0, null, null));
         _elements.Add(new MdaElementData("IsBrandedBySuite",                          ParameterType.Bool, parameterIndex++, 0, 1, 0, null, null));
         _elements.Add(new MdaElementData("CatalogId",                                 ParameterType.UnsignedInt, parameterIndex++, 0, 11, 0, null, null));
         _elements.Add(new MdaElementData("MasterMarketingLineId",                     ParameterType.UnsignedInt, parameterIndex++, 0, 16, 0, null, null));
         _elements.Add(new MdaElementData("IsScifAllowed",                             ParameterType.Bool, parameterIndex++, 0, 1, 0, null, null));
         _elements.Add(new MdaElementData("IsScifEnabled",                             ParameterType.Bool, parameterIndex++, 0, 1, 0, null, null));
         _elements.Add(new MdaElementData("FittingFormula",                            ParameterType.UnsignedInt, parameterIndex++, 0, 6, 0, null, null));
         
         for(int i = 0; i < 40; i++)
         {
            // PatientName is one parameter of 40 Utf8 elements. It gets parameter index 13,
            // positions 0 to 39 within the parameter and list slots 22 to 61, each with 8 in the
            // 'el Num' column.
            _elements.Add(new MdaElementData("PatientName", ParameterType.Utf8, parameterIndex, i, 8, 40, null, null));
         }
         // Incremented only after the loop, because every PatientName element must carry the same
         // parameter index. Moving this into the Add would give each element its own parameter.
         parameterIndex++;
         
         // DateTime rows put 32 in the 'el Num' column, where every Bool row puts 1.
         _elements.Add(new MdaElementData("BrandTime",                                  ParameterType.DateTime, parameterIndex++, 0, 32, 0, null, null));
         _elements.Add(new MdaElementData("MobileModificationTime",                     ParameterType.DateTime, parameterIndex++, 0, 32, 0, null, null));
         _elements.Add(new MdaElementData("FittingTime",                                ParameterType.DateTime, parameterIndex++, 0, 32, 0, null, null));
         _elements.Add(new MdaElementData("DataLogClearedTime",                         ParameterType.DateTime, parameterIndex++, 0, 32, 0, null, null));
         _elements.Add(new MdaElementData("PediatricGroup",                             ParameterType.UnsignedInt, parameterIndex++, 0, 2, 0, null, null));
         _elements.Add(new MdaElementData("AudiogramAclSource",                         ParameterType.UnsignedInt, parameterIndex++, 0, 2, 0, null, null));
         _elements.Add(new MdaElementData("AudiogramBclSource",                         ParameterType.UnsignedInt, parameterIndex++, 0, 2, 0, null, null));
         _elements.Add(new MdaElementData("AudiogramUclSource",                         ParameterType.UnsignedInt, parameterIndex++, 0, 2, 0, null, null));
         _elements.Add(new MdaElementData("FitDepth",                                   ParameterType.UnsignedInt, parameterIndex++, 0, 2, 0, null, null));         
         _elements.Add(new MdaElementData("ManufacturingState",                        ParameterType.UnsignedInt, parameterIndex++, 0, 4, 0, null, null));
         
         for(int i = 0; i < 11; i++)
         {
            // Each of the array blocks below follows the same pattern: a loop that adds count
            // elements sharing the current index, then a single increment.
            _elements.Add(new MdaElementData("AirConductionNoResponses", ParameterType.Bool, parameterIndex, i, 1, 11, null, null));
         }
         parameterIndex++;   
         
         for(int i = 0; i < 11; i++)
         {
            _elements.Add(new MdaElementData("AirConductionThresholds", ParameterType.UnsignedInt, parameterIndex, i, 6, 11, null, null));
         }
         parameterIndex++;      
         
         for(int i = 0; i < 11; i++)
         {
            _elements.Add(new MdaElementData("BoneConductionNoResponses", ParameterType.Bool, parameterIndex, i, 1, 11, null, null));
         }
         parameterIndex++;   
         
         for(int i = 0; i < 11; i++)
         {
            _elements.Add(new MdaElementData("BoneConductionThresholds", ParameterType.UnsignedInt, parameterIndex, i, 6, 11, null, null));
         }
         parameterIndex++;      
         
         for(int i = 0; i < 11; i++)
         {
            _elements.Add(new MdaElementData("UncomfortableThresholds", ParameterType.UnsignedInt, parameterIndex, i, 6, 11, null, null));
         }
         parameterIndex++;   
         
         for(int i = 0; i < 8; i++)
         {
            _elements.Add(new MdaElementData("MemoryEnvironments", ParameterType.UnsignedInt, parameterIndex, i, 7, 8, null, null));
         }
         parameterIndex++;     
         
         for(int i = 0; i < 2; i++)
         {
            // Two more empty list slots after MemoryEnvironments, again without a parameter index.
            _elements.Add(null);
         }
         _elements.Add(new MdaElementData("ExperienceManagerLevel",        ParameterType.UnsignedInt, parameterIndex++, 0, 3, 0, null, null));
         _elements.Add(new MdaElementData("HearingAidLockCode",            ParameterType.UnsignedInt, parameterIndex++, 0, 14, 0, null, null));
         _elements.Add(new MdaElementData("RicReceiverType",               ParameterType.UnsignedInt, parameterIndex++, 0, 4, 0, null, null));
         _elements.Add(new MdaElementData("VentId",                        ParameterType.UnsignedInt, parameterIndex++, 0, 4, 0, null, null));
         _elements.Add(new MdaElementData("EarbudId",                      ParameterType.UnsignedInt, parameterIndex++, 0, 4, 0, null, null));
         _elements.Add(new MdaElementData("EarpieceId",                    ParameterType.UnsignedInt, parameterIndex++, 0, 3, 0, null, null));
         _elements.Add(new MdaElementData("BteConnectorId",                ParameterType.UnsignedInt, parameterIndex++, 0, 3, 0, null, null));

         _elements.Add(new MdaElementData("BteTubeSizeId",                 ParameterType.UnsignedInt, parameterIndex++, 0, 5, 0, null, null));

         _elements.Add(new MdaElementData("IsChangedByBestFitPro",         ParameterType.Bool, parameterIndex++, 0, 1, 0, null, null));
         _elements.Add(new MdaElementData("CanSleepBeChangedByOppositeSide",           ParameterType.Bool, parameterIndex++, 0, 1, 0, null, null));
         _elements.Add(new MdaElementData("AutoAcclimatizationStartLevel",             ParameterType.Bool, parameterIndex++, 0, 1, 0, null, null));
         _elements.Add(new MdaElementData("IsMeasuredVentCorrectionEnabled",           ParameterType.Bool, parameterIndex++, 0, 1, 0, null, null));
         _elements.Add(new MdaElementData("AcousticOptionsPromptOccurred",             ParameterType.Bool, parameterIndex++, 0, 1, 0, null, null));
         _elements.Add(new MdaElementData("ReceiverChangeInProgress",                  ParameterType.Bool, parameterIndex++, 0, 1, 0, null, null));
         _elements.Add(new MdaElementData("InUserTestMode",                            ParameterType.Bool, parameterIndex++, 0, 1, 0, null, null));
         _elements.Add(new MdaElementData("IsAidInTestMode",                           ParameterType.Bool, parameterIndex++, 0, 1, 0, null, null));
         _elements.Add(new MdaElementData("IsRemoteProgrammingEnabled",                ParameterType.Bool, parameterIndex++, 0, 1, 0, null, null));
         _elements.Add(new MdaElementData("CanAccessoryStreamBeChangedByOppositeSide", ParameterType.Bool, parameterIndex++, 0, 1, 0, null, null));
         _elements.Add(new MdaElementData("CanMemoryBeChangedByOppositeSide",          ParameterType.Bool, parameterIndex++, 0, 1, 0, null, null));
         _elements.Add(new MdaElementData("CanMuteBeChangedByOppositeSide",            ParameterType.Bool, parameterIndex++, 0, 1, 0, null, null));
         _elements.Add(new MdaElementData("CanTinnitusLevelBeChangedByOppositeSide",   ParameterType.Bool, parameterIndex++, 0, 1, 0, null, null));
         _elements.Add(new MdaElementData("CanVolumeBeChangedByOppositeSide",          ParameterType.Bool, parameterIndex++, 0, 1, 0, null, null));
         _elements.Add(new MdaElementData("CheckForFittingFormulaConflict", ParameterType.Bool, parameterIndex++, 0, 1, 0, null, null));

         // Unlike the rows above, these two arrays pass explicit bounds, an sbyte minimum of -127
         // and a byte maximum of 0. They also pass a trailing true, which the header labels
         // 'checked'; no other row passes it.
         const sbyte unsetTinnitusMinScale = (sbyte)-127; //This is the max-(-value) However, isSigned di is set to true, so it caclulates is as 2^7-1 + 2^6 -1 = -127
         const byte unsetTinnitusMaxScale = 0;

         for(int i = 0; i < 16; i++)
         {
            // Sixteen 7-bit elements that share one parameter index.
            _elements.Add(new MdaElementData("TinnitusMinimumDetectionLevels", ParameterType.UnsignedInt, parameterIndex, i, 7, 16, unsetTinnitusMinScale, unsetTinnitusMaxScale, true));
         }
         parameterIndex++;

         for(int i = 0; i < 16; i++)
         {
            _elements.Add(new MdaElementData("TinnitusMinimumMaskingLevels", ParameterType.UnsignedInt, parameterIndex, i, 7, 16, unsetTinnitusMinScale, unsetTinnitusMaxScale, true));
         }
         parameterIndex++;

         for(int i = 0; i < 8; i++)
         {
            _elements.Add(new MdaElementData("TinnitusStimulusShapingAlgorithms", ParameterType.UnsignedInt, parameterIndex, i, 2, 8, null, null));
         }
         parameterIndex++;

         _elements.Add(new MdaElementData("CatalogUsedDuringLastFitting",       ParameterType.UnsignedInt, parameterIndex++, 0, 11, 0, null, null));
         
         for(int i = 0; i < 16; i++)
         {
            _elements.Add(new MdaElementData("TinnitusCouldNotTestMinimumMaskingLevels", ParameterType.Bool, parameterIndex, i, 1, 16, null, null));
         }
         parameterIndex++;

         _elements.Add(new MdaElementData("TinnitusCustomStimulusWizardHasRun",      ParameterType.Bool, parameterIndex++, 0, 1, 0, null, null));

         // For a 7-bit signed value, one bit holds the sign: (1 << 6) - 1 = 63.
         const int maxQuantizedValue = (1 << (7 - 1)) - 1; // One bit is reserved for the signedness, hence we need to subtract -1.
         // The two's-complement minimum: -(63 + 1) = -64. Elements of the two Integer arrays below
         // are bounded to -64 through 63.
         const int minQuantizedValue = -(maxQuantizedValue + 1);
         for(int i = 0; i < 24; i++)
         {
            // Twenty-four Integer elements, 7 bits each, that share one parameter index. The same
            // bounds are reused by MeasuredModelError.
            _elements.Add(new MdaElementData("MeasuredRealEarUnaidedGain", ParameterType.Integer, parameterIndex, i, 7, 24, minQuantizedValue, maxQuantizedValue));
         }
         parameterIndex++;

         for(int i = 0; i < 24; i++)
         {
            _elements.Add(new MdaElementData("MeasuredModelError", ParameterType.Integer, parameterIndex, i, 7, 24, minQuantizedValue, maxQuantizedValue));
         }
         parameterIndex++;

         _elements.Add(new MdaElementData("UseMeasuredModelError", ParameterType.Bool, parameterIndex++, 0, 1, 0, null, null));
         _elements.Add(new MdaElementData("UseMeasuredRealEarUnaidedGain", ParameterType.Bool, parameterIndex++, 0, 1, 0, null, null));
         _elements.Add(new MdaElementData("VentOutCorrectionVectorIndex",    ParameterType.UnsignedInt, parameterIndex++, 0, 4, 0, null, null));

         _elements.Add(new MdaElementData("IsDataLogViewableInFitting",         ParameterType.Bool, parameterIndex++, 0, 1, 0, null, null));

         for(int i = 0; i < 8; i++)
         {
            _elements.Add(new MdaElementData("TinnitusStimulusOtherShapingAlgorithms", ParameterType.UnsignedInt, parameterIndex, i, 4, 8, null, null));
         }
         parameterIndex++;

         // The call spans two lines, but it is still one single-element parameter with its own
         // index.
         _elements.Add(new MdaElementData("TalnomexBasedAcousticModelingVersionNumber",  ParameterType.UnsignedInt, 
            parameterIndex++, 0, 2, 0, null, null));         
         _elements.Add(new MdaElementData("TalnomexBasedAcousticModelingIndex",          ParameterType.UnsignedInt, parameterIndex++, 0, 8, 0, null, null));
         _elements.Add(new MdaElementData("IsTalnomexBasedAcousticModelingEnabled",         ParameterType.Bool, parameterIndex++, 0, 1, 0, null, null));
         _elements.Add(new MdaElementData("ManufacturingVariationPackageId",         ParameterType.UnsignedInt, parameterIndex++, 0, 10, 0, null, null));
         _elements.Add(new MdaElementData("AutoFitModelingDataActive",         ParameterType.Bool, parameterIndex++, 0, 1, 0, null, null));
         for(int i = 0; i < 8; i++)
         {
            // Eight one-bit Bool elements under one parameter index. The increment that follows
            // leaves parameterIndex one past the last index used.
            _elements.Add(new MdaElementData("IsFastCompressorChannelMaskEnabled", ParameterType.Bool, parameterIndex, i, 1, 8, null, null));
         }
         parameterIndex++;
      }
   }
}
