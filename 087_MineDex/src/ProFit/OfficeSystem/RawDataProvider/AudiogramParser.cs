/*
 * Decodes a binary audiogram session blob into a marshalled structure and pulls hearing-test
 * values out of it. SetBlob must run first, because it replaces the single session field that
 * every getter reads. Tone curves (threshold, MCL, UCL) are picked by signal output, filtered by
 * point status, divided by ten, converted from SPL to HL when their weighting says SPL, and
 * written into a fixed map of eleven frequencies that starts at -32767. Speech getters scan the
 * speech curves for the first one whose output fits the requested side and return one scaled
 * value, or -32767 when none fits. Public wrappers turn the integer status codes into null or
 * -32767.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Win32;

using Zenrovio.AudiogramModule.Data.Audiological200 ;
using ProFit.OfficeSystem.Interface;
using System.IO.Compression ;

namespace ProFit.OfficeSystem.RawDataProvider
{   
    /// <summary>
    /// Summary description for CAudiogramParser.
    /// </summary>
    public class AudiogramParser
    {
        #region constant definition
        /// <summary>
        /// Loop bounds for the searches below: six MCL or UCL audiograms, 24 points per tone curve
        /// and 12 speech curves. Each must stay within the matching array in the marshalled
        /// session, or indexing throws and the caller's catch turns the call into an error code.
        /// </summary>
        private const int MAX_AUDIOGRAM_TONE_CURVES_AC_v100 = 6;
        private const int MAX_AUDIOGRAM_TONE_CURVES_MCL_UCL = 6;
        private const int MAX_AUDIOGRAM_TONE_POINTS = 24;
        /// <summary>
        /// Status codes in COM style: S_OK is 0, E_INVALIDARG is -1, and E_OUTOFMEMORY and E_FAIL
        /// are both -2, so the number alone does not tell those two apart.
        /// </summary>
        private const int E_OUTOFMEMORY = -2;
        private const int MAX_AUDIOGRAM_SPEECH_CURVES = 12 ;
        private const int E_INVALIDARG = -1 ;
        private const int S_OK = 0 ;
        private const int E_FAIL = -2 ;
        #endregion

        #region private members
        /// <summary>
        /// The decoded session that all getters read. SetBlob replaces it on every call, so values
        /// always come from the most recent blob, and two threads calling SetBlob and a getter at
        /// the same time would see a session swapped underneath them.
        /// </summary>
        private Zenrovio.AudiogramModule.Data.Audiological200.TAudioSession m_NoahAudio;
        #endregion


        #region public wrapper methods
        public System.Collections.Generic.Dictionary<int, FrequencyEntry> GetTHRCurve(AudiogramSide eSide, ConductionEnum eConductionType)
        {
            // A new map on each call, so points from one side or conduction type never carry over
            // into another call's result.
            Dictionary<int, FrequencyEntry> scores = InitializeScoreCurve();
            // The map comes back whenever the inner search returns S_OK, even if nothing matched,
            // in which case every score is still -32767. Only an exception caught inside the
            // search yields null.
            if (GetTHRCurve(eSide, eConductionType, scores) == S_OK)
            {
                return scores;
            }
            return null;
        }

        public System.Collections.Generic.Dictionary<int, FrequencyEntry> GetMCLCurve(AudiogramSide eSide)
        {
            // Same pattern as the threshold wrapper. The MCL search stops at the first audiogram
            // for the side that gives an accepted point.
            Dictionary<int, FrequencyEntry> scores = InitializeScoreCurve();
            // A non-S_OK code here means either an unsupported side (E_INVALIDARG) or a caught
            // exception (E_OUTOFMEMORY). Both map to null.
            if (GetMCLCurve(eSide, scores) == S_OK)
            {
                return scores;
            }
            return null;
        }

        public System.Collections.Generic.Dictionary<int, FrequencyEntry> GetUCLCurve(AudiogramSide eSide)
        {
            // UCL points land in a fresh eleven-frequency map. Frequencies with no point keep
            // -32767 and both flags false.
            Dictionary<int, FrequencyEntry> scores = InitializeScoreCurve();
            // The side overload tries outputs in priority order and stops at the first one that
            // gives points, so the map never mixes two outputs.
            if (GetUCLCurve(eSide, scores) == S_OK)
            {
                return scores;
            }
            return null;
        }

        /// <summary>
        /// Returns -32767 both on error and when no speech curve matched. The inner method reports
        /// S_OK with its -32767 default in the second case, so callers cannot tell the two apart.
        /// </summary>
        public double GetSpeechSRTPoint(AudiogramSide eSide)
        {
            double val;

            if (GetSpeechSRTPoint(eSide, out val) == S_OK)
            {
                return val;
            }

            // The same sentinel used for empty map entries and for the inner methods' defaults.
            // Any caller check must compare against exactly -32767.
            return -32767;
        }



        /// <summary>
        /// Masked variant: reads the second intensity of the same first SRT point instead of the
        /// first, so it follows the same curve choice as GetSpeechSRTPoint.
        /// </summary>
        public double GetSpeechSRTPointMasked(AudiogramSide eSide)
        {
            double val;
            if (GetSpeechSRTPointMasked(eSide, out val) == S_OK)
            {
                return val;
            }
            return -32767;
        }

        /// <summary>
        /// UCL speech level for the side, as the first intensity of the first point of the first
        /// matching UCL speech curve, divided by ten.
        /// </summary>
        public double GetSpeechUCLPoint(AudiogramSide eSide)
        {
            double val;
            if (GetSpeechUCLPoint(eSide, out val) == S_OK)
            {
                return val;
            }
            return -32767;
        }

        /// <summary>
        /// MCL speech level for the side, found by the same first-matching-curve rule as the other
        /// speech getters.
        /// </summary>
        public double GetSpeechMCLPoint(AudiogramSide eSide)
        {
            double val;
            if (GetSpeechMCLPoint(eSide, out val) == S_OK)
            {
                return val;
            }
            return -32767;
        }

        /// <summary>
        /// Word-recognition score from the first point of the matching speech curve, divided by 100
        /// rather than 10.
        /// </summary>
        public double GetSpeechWRSPercentPoint(AudiogramSide eSide)//Speech_DL
        {
            double val;
            if (GetSpeechWRSPercentPoint(eSide, out val) == S_OK)
            {
                return val;
            }
            return -32767;
        }
        /// <summary>
        /// Presentation level that goes with the word-recognition score above. It comes from the
        /// same first matching curve but from Intensity1 divided by ten.
        /// </summary>
        public double GetSpeechWRSLevelPoint(AudiogramSide eSide)//Speech_DL
        {
            double val;
            if (GetSpeechWRSLevelPoint(eSide, out val) == S_OK)
            {
                return val;
            }
            return -32767;
        }
        /// <summary>
        /// Reads only binaural-output UCL curves. The side chooses which of the two intensities is
        /// returned, not which curve is used.
        /// </summary>
        public double GetSpeechUCLBinauralPoint(AudiogramSide eSide)
        {
            double val;
            if (GetSpeechUCLBinauralPoint(eSide, out val) == S_OK)
            {
                return val;
            }
            return -32767;
        }
        /// <summary>
        /// Binaural MCL: left or binaural gives Intensity1, right gives Intensity2, both from the
        /// first binaural MCL curve.
        /// </summary>
        public double GetSpeechMCLBinauralPoint(AudiogramSide eSide)
        {
            double val;
            if (GetSpeechMCLBinauralPoint(eSide, out val) == S_OK)
            {
                return val;
            }
            return -32767;
        }
        /// <summary>
        /// Level from the first binaural speech recognition curve, with the side choosing between
        /// its two intensities.
        /// </summary>
        public double GetSpeechWRSLevelBinauralPoint(AudiogramSide eSide)//Speech_DL
        {
            double val;
            if (GetSpeechWRSLevelBinauralPoint(eSide, out val) == S_OK)
            {
                return val;
            }
            return -32767;
        }
        #endregion

        #region Helper methods
        /// <summary>
        /// Initializes the score map
        /// We will always need these frequencies
        /// </summary>
        /// <returns>Dictionary of frequency to FrequencyEntry</returns>
        private Dictionary<int, FrequencyEntry> InitializeScoreCurve()
        {
            Dictionary<int, FrequencyEntry> scores = new Dictionary<int, FrequencyEntry>(10);
            // This list must stay identical to the one in InsertPoint. InsertPoint writes only
            // frequencies it finds in its own list and then indexes scores directly, which throws
            // KeyNotFoundException for any frequency listed there but not added here.
            int[] frequencies = new int[] { 125, 250, 500, 750,
                                                    1000, 1500, 2000, 3000,
                                                    4000, 6000, 8000 };

            // The bound 11 equals the array length. Adding or removing a frequency means changing
            // this count as well.
            for (int index = 0; index < 11; index++)
            {
                // Each frequency starts at -32767 with no-response and masked both false. This is
                // the "no data" state callers see wherever no accepted point lands.
                scores.Add(frequencies[index], new FrequencyEntry(-32767, false, false));

            }
            return scores;
        }

        #endregion


        #region IAudiogramParser Members

        /// <summary>
        /// Loads a new session from the blob and returns whether it was accepted. Only the
        /// HIMSA_FORMAT_200 layout is decoded; other formats and short blobs return false and leave
        /// an empty session in place.
        /// </summary>
        public bool
            SetBlob(OfficeSystemAudiogramFormat format, byte[] blob)
        {
            // Reset first, so a rejected blob leaves a blank session rather than the previous
            // blob's data for later getters to read.
            m_NoahAudio = new TAudioSession();

            if (format == OfficeSystemAudiogramFormat.HIMSA_FORMAT_200)
            {
                // A null blob or one shorter than the marshalled size of the structure is
                // rejected. A longer blob is accepted and its trailing bytes are ignored.
                if (blob == null || blob.Length < Marshal.SizeOf(typeof(TAudioSession)))
                {
                    return false;
                }
                // Pinning keeps the garbage collector from moving the array while its raw address
                // is in use by PtrToStructure.
                GCHandle pinnedPtr = GCHandle.Alloc(blob, GCHandleType.Pinned);
                IntPtr pusBuffer = pinnedPtr.AddrOfPinnedObject();
                // Builds the structure field by field from the bytes, following the layout
                // declared on TAudioSession, so the blob's byte order and packing must match that
                // declaration.
                m_NoahAudio = (TAudioSession)Marshal.PtrToStructure(pusBuffer, typeof(TAudioSession));
                // Releases the pin once the copy is made. The pointer obtained above must not be
                // used after this.
                pinnedPtr.Free();
                return true;
            }
            // Any other format falls through here with the freshly reset session.
            return false;
        }


        #endregion

        /// <summary>
        /// Recieves a Signal Type, and returns true if data is found.
        /// Function searches all audiograms in Noah file to look for the audiogram with the highest preference (ie; AC2 over AC1)
        /// To the extent possible, all data that can be parsed is placed in the scores collection.  That is, even if the data type
        /// Is not specified, we will accept multiple points with the same frequency.
        /// </summary>
        /// <param name="eSignalOutput"></param>
        /// <param name="scores"></param>
        /// <returns></returns>
        private bool GetThrCurveBySignalOutput(TSignalOutput eSignalOutput, Dictionary<int, FrequencyEntry> scores)
        {
            // Stays 0 when no audiogram uses the requested output. The status check after the loop
            // guards against reading audiogram 0 in that case.
            int pointCurveIndex = 0;
            bool found = false;
            // Starting from stEmpty lets the first matching audiogram win as long as its type is
            // not below stEmpty in the enum order; the selection depends on that enum's numeric
            // ordering.
            TSignalType eSignalType = TSignalType.stEmpty;

            //isolate the best curve.  We should always get TWO points from each audiogram point object
            for (int index = 0; index < 18; index++)
            {
                // Only the first signal output decides whether an audiogram belongs to this
                // output. SignalOutput2 is never compared.
                if (m_NoahAudio.ToneTHRAudiogram[index].MeasCond.SignalOutput1 == eSignalOutput)
                {
                    // Both signal types are checked against the running best, and >= gives ties to
                    // the later index. Example: audiogram 2 has types (A, C) and audiogram 5 has
                    // (B, B) with A < B < C. At 2 the best becomes C, at 5 neither B reaches C, so
                    // audiogram 2 is chosen.
                    if (m_NoahAudio.ToneTHRAudiogram[index].MeasCond.SignalType1 >= eSignalType)
                    {
                        pointCurveIndex = index;
                        eSignalType = m_NoahAudio.ToneTHRAudiogram[index].MeasCond.SignalType1;
                    }

                    // The second type can override the first within the same audiogram, so an
                    // audiogram's rank is really the greater of its two types.
                    if (m_NoahAudio.ToneTHRAudiogram[index].MeasCond.SignalType2 >= eSignalType)
                    {
                        pointCurveIndex = index;
                        eSignalType = m_NoahAudio.ToneTHRAudiogram[index].MeasCond.SignalType2;
                    }
                }

            }

            // noah marks unmeasured points to signaloutput=stEmpty. so check only real measured points please
            if (m_NoahAudio.ToneTHRAudiogram[pointCurveIndex].MeasCond.SignalOutput1 == eSignalOutput)
            {
                // Reached only when the chosen audiogram truly uses the requested output. All 24
                // point slots are scanned, and every accepted point is written into scores.
                for (int index = 0; index < MAX_AUDIOGRAM_TONE_POINTS; index++)
                {
                    // Frequencies of -32767 or 0 mark unused point slots and are skipped before
                    // the status is even read.
                    if ((m_NoahAudio.ToneTHRAudiogram[pointCurveIndex].Curve[index].Freq1 != -32767) &&
                        (m_NoahAudio.ToneTHRAudiogram[pointCurveIndex].Curve[index].Freq1 != 0))
                    {
                        int nFrequency;
                        double value;
                        bool isMasked;

                        TPointStatus pointStatus = m_NoahAudio.ToneTHRAudiogram[pointCurveIndex].Curve[index].Status;
                        // Inactive and empty points are always dropped. Clinically indicated
                        // points are dropped only for soConventTEN, soESTip and soTEN outputs and
                        // kept for every other output.
                        if (pointStatus != TPointStatus.psInactive && pointStatus != TPointStatus.psEmpty &&
                            !(pointStatus == TPointStatus.psClinicalIndicated && (eSignalOutput == TSignalOutput.soConventTEN || eSignalOutput == TSignalOutput.soESTip || eSignalOutput == TSignalOutput.soTEN)))
                        {
                            nFrequency = m_NoahAudio.ToneTHRAudiogram[pointCurveIndex].Curve[index].Freq1;

                            // Stored intensity is in tenths: 455 becomes 45.5 after the division
                            // below.
                            value = m_NoahAudio.ToneTHRAudiogram[pointCurveIndex].Curve[index].Intensity1;
                            value /= 10.0;

                            // Any nonzero second intensity marks the point as masked; its actual
                            // value is not carried further.
                            isMasked = (m_NoahAudio.ToneTHRAudiogram[pointCurveIndex].Curve[index].Intensity2 == 0 ? false : true);

                            // Only the first weighting is consulted. Example: 250 Hz at 40.0 SPL
                            // gives 40.0 - 14.5 = 25.5 HL, while 1000 Hz is unchanged because its
                            // table offset is 0.0.
                            if (m_NoahAudio.ToneTHRAudiogram[pointCurveIndex].MeasCond.dBWeighting1 == TdBWeighting.dBWSPL)
                            {
                                double pdfHL = 0;
                                ConvertSPLToHL(nFrequency, (double)value, out pdfHL);
                                value = pdfHL;
                            }
                            // Set before InsertPoint, so a point at a frequency outside the eleven
                            // in the map, such as 1250 Hz, still counts as found and stops the
                            // caller from trying a lower-priority output, even though nothing
                            // lands in scores.
                            found = true;

                            // The cast truncates toward zero: 25.5 becomes 25 and -2.5 becomes -2.
                            // A later point at the same frequency overwrites an earlier one.
                            this.InsertPoint(nFrequency, (int)value, scores, pointStatus == TPointStatus.psNoResponse ? true : false, isMasked ? true : false);
                        }
                    }
                }
            }
            // True when at least one point passed the filters, whether or not it matched a map
            // frequency.
            return found;
        }

        /// <summary>
        /// Iterates the audiograms structures found in the .noah file looking for the preferred THR curve (based on type) and returns
        /// the curve for the preferred device.
        /// </summary>
        /// <param name="eSide"></param>
        /// <param name="eType"></param>
        /// <param name="scores"></param>
        /// <returns></returns>
        private int GetTHRCurve(AudiogramSide eSide, ConductionEnum eType, Dictionary<int, FrequencyEntry> scores)
        {
            // Any exception during the search is caught below and reported as E_INVALIDARG, which
            // the wrapper turns into null.
            try
            {
                // Binaural and any other side value are rejected for tone thresholds; only left
                // and right have output lists here.
                if (eSide != AudiogramSide.sideLeft && eSide != AudiogramSide.sideRight)
                {
                    return E_INVALIDARG;
                }

                if (eSide == AudiogramSide.sideLeft)
                {
                    // Left air conduction tries soESTip, then soESLeft, then soConventTEN, each
                    // only if the one before found nothing, through && short-circuiting. A failed
                    // search adds nothing, so the outputs never mix.
                    if (eType == ConductionEnum.AirConduction)
                    {
                        // if we find phones or earphone data, skip searching tens pts.
                        if (!GetThrCurveBySignalOutput(TSignalOutput.soESTip, scores) &&
                            !GetThrCurveBySignalOutput(TSignalOutput.soESLeft, scores))
                        {
                            // Last resort for the left ear. Its result is ignored because S_OK is
                            // returned either way.
                            GetThrCurveBySignalOutput(TSignalOutput.soConventTEN, scores);
                        }
                    }
                    else if (eType == ConductionEnum.BoneConduction)
                    {
                        // Bone conduction has one output per side and no fallback chain.
                        GetThrCurveBySignalOutput(TSignalOutput.soBCLeft, scores);
                    }
                }
                else if (eSide == AudiogramSide.sideRight)
                {
                    // Right air conduction follows the same fallback order with soESRight,
                    // soPhones and then soTEN.
                    if (eType == ConductionEnum.AirConduction)
                    {
                        // if we find phones or earphone data, skip searching tens pts.
                        if (!GetThrCurveBySignalOutput(TSignalOutput.soESRight, scores) &&
                            !GetThrCurveBySignalOutput(TSignalOutput.soPhones, scores))
                        {
                            GetThrCurveBySignalOutput(TSignalOutput.soTEN, scores);
                        }
                    }
                    else if (eType == ConductionEnum.BoneConduction)
                    {
                        // Any ConductionEnum value other than air or bone reaches no search and
                        // still returns S_OK with an untouched map.
                        GetThrCurveBySignalOutput(TSignalOutput.soBCRight, scores);
                    }

                }
                // Returned whether or not any point was found, so an all -32767 map is the only
                // sign that nothing matched.
                return S_OK;
            }
            catch
            {
                // Note this catch reports E_INVALIDARG, while the MCL and UCL searches report
                // E_OUTOFMEMORY for the same situation.
                return E_INVALIDARG;
            }

        }

        /// <summary>
        /// Gets the MCL curve for the device, iterates the curves to look for points, returns points in the 
        /// scores collection based on their dB weighting.
        /// </summary>
        /// <param name="eSide"></param>
        /// <param name="scores"></param>
        /// <returns></returns>
        public int GetMCLCurve(AudiogramSide eSide, Dictionary<int, FrequencyEntry> scores)
        {
            // Checked before the try, so a bad side is reported without touching the session.
            if (eSide != AudiogramSide.sideLeft && eSide != AudiogramSide.sideRight)
            {
                return E_INVALIDARG;
            }

            // Shared across audiograms: the outer loop stops after the first audiogram that gives
            // any accepted point.
            bool found = false;
            try
            {
                // Only audiograms whose first output belongs to the requested side are read: ES tip
                // or ES left for the left ear, ES right or phones for the right ear.
                for (int audiogramIndex = 0; audiogramIndex < MAX_AUDIOGRAM_TONE_CURVES_MCL_UCL; audiogramIndex++)
                {
                    // Only SignalOutput1 decides the side, as in the threshold search.
                    TSignalOutput signalOutput = m_NoahAudio.ToneMCLAudiogram[audiogramIndex].MeasCond.SignalOutput1;
                    if (eSide == AudiogramSide.sideLeft
                        ? (signalOutput == TSignalOutput.soESTip || signalOutput == TSignalOutput.soESLeft)
                        : (signalOutput == TSignalOutput.soESRight || signalOutput == TSignalOutput.soPhones))
                    {
                        for (int index = 0; index < MAX_AUDIOGRAM_TONE_POINTS; index++)
                        {
                            // Slots with frequency -32767 or 0 are empty and skipped.
                            if ((m_NoahAudio.ToneMCLAudiogram[audiogramIndex].Curve[index].Freq1 != -32767) && (m_NoahAudio.ToneMCLAudiogram[audiogramIndex].Curve[index].Freq1 != 0))
                            {
                                TPointStatus pointStatus = m_NoahAudio.ToneMCLAudiogram[audiogramIndex].Curve[index].Status;

                                // MCL filtering is looser than threshold or UCL filtering: only
                                // risky points are dropped, so inactive, empty and clinically
                                // indicated points are all kept.
                                if (pointStatus != TPointStatus.psRisky)
                                {
                                    double nFrequency = m_NoahAudio.ToneMCLAudiogram[audiogramIndex].Curve[index].Freq1;

                                    // Intensity is stored in tenths and divided by ten here. The
                                    // result is truncated to int when it is inserted.
                                    double value = m_NoahAudio.ToneMCLAudiogram[audiogramIndex].Curve[index].Intensity1 / 10;

                                    // Nonzero second intensity means masked, the same rule used
                                    // for thresholds.
                                    bool isMasked = (m_NoahAudio.ToneMCLAudiogram[audiogramIndex].Curve[index].Intensity2 == 0) ? false : true;

                                    // SPL-weighted curves go through the same table correction as
                                    // thresholds; frequencies missing from the table pass through
                                    // unchanged.
                                    if (m_NoahAudio.ToneMCLAudiogram[audiogramIndex].MeasCond.dBWeighting1 == TdBWeighting.dBWSPL)
                                    {
                                        double dfHL = 0;
                                        ConvertSPLToHL((int)nFrequency, value, out dfHL);
                                        value = dfHL;
                                    }
                                    // The frequency was read as a double and is cast back to int
                                    // here, which is exact for whole-number frequencies.
                                    this.InsertPoint((int)nFrequency, (int)value, scores, pointStatus == TPointStatus.psNoResponse ? true : false, isMasked);
                                    found = true;
                                }
                            }
                        }
                    }
                    // Checked after each audiogram, so later audiograms for the same side are
                    // ignored once one has given points, unlike the threshold search, which ranks
                    // by signal type.
                    if (found)
                    {
                        break;
                    }
                }
                // S_OK even when no audiogram matched, leaving every entry at -32767.
                return S_OK;
            }
            catch
            {
                // Any exception inside the scan, including an index outside the session's arrays,
                // comes back as E_OUTOFMEMORY.
                return E_OUTOFMEMORY;
            }
        }

        /// <summary>
        /// Same as above, only adds points of a certain signal type (as this is nested in the above function)
        /// </summary>
        /// <param name="eSignalOutput"></param>
        /// <param name="scores"></param>
        /// <returns></returns>
        public bool GetUCLCurve(TSignalOutput eSignalOutput, Dictionary<int, FrequencyEntry> scores)
        {
            // Returns true once any point from the first matching audiogram passed the filters.
            // The side overload uses this to stop its fallback chain.
            bool found = false;

            // Scans up to six UCL audiograms in index order and keeps only the first one with an
            // accepted point.
            for (int audiogramIndex = 0; audiogramIndex < MAX_AUDIOGRAM_TONE_CURVES_MCL_UCL; audiogramIndex++)
            {
                // Matched against SignalOutput1 only; an audiogram with the output in its second
                // slot is not found.
                if (m_NoahAudio.ToneUCLAudiogram[audiogramIndex].MeasCond.SignalOutput1 == eSignalOutput)
                {
                    for (int index = 0; index < MAX_AUDIOGRAM_TONE_POINTS; index++)
                    {
                        if ((m_NoahAudio.ToneUCLAudiogram[audiogramIndex].Curve[index].Freq1 != -32767) && (m_NoahAudio.ToneUCLAudiogram[audiogramIndex].Curve[index].Freq1 != 0))
                        {
                            TPointStatus pointStatus = m_NoahAudio.ToneUCLAudiogram[audiogramIndex].Curve[index].Status;

                            // UCL drops inactive, clinically indicated and risky points, but keeps
                            // empty ones that have a real frequency.
                            if ((pointStatus != TPointStatus.psInactive) && (pointStatus != TPointStatus.psClinicalIndicated) && (pointStatus != TPointStatus.psRisky))
                            {
                                double nFrequency = m_NoahAudio.ToneUCLAudiogram[audiogramIndex].Curve[index].Freq1;

                                // Divided by ten and later truncated to int on insertion, as in
                                // the MCL path.
                                double value = m_NoahAudio.ToneUCLAudiogram[audiogramIndex].Curve[index].Intensity1 / 10;

                                bool isMasked = (m_NoahAudio.ToneUCLAudiogram[audiogramIndex].Curve[index].Intensity2 == 0) ? false : true;

                                // SPL weighting is converted point by point using the audiogram's
                                // first weighting. Example: 6000 Hz at 50.0 SPL gives 50.0 -
                                // (-2.5) = 52.5 HL, inserted as 52.
                                if (m_NoahAudio.ToneUCLAudiogram[audiogramIndex].MeasCond.dBWeighting1 == TdBWeighting.dBWSPL)
                                {
                                    double dfHL = 0;
                                    ConvertSPLToHL((int)nFrequency, value, out dfHL);
                                    value = dfHL;
                                }

                                // No-response is taken from the point status; masking from the
                                // second intensity.
                                this.InsertPoint((int)nFrequency, (int)value, scores, pointStatus == TPointStatus.psNoResponse ? true : false, isMasked);
                                found = true;
                            }
                        }
                    }
                }
                // Stops at the first audiogram that gave points, so later matching audiograms are
                // never merged in.
                if (found)
                {
                    break;
                }
            }
            // There is no try block here, so exceptions reach the side overload, which catches
            // them.
            return found;

        }

        /// <summary>
        /// Same as above functions, determines preferred UCL audigram.
        /// </summary>
        /// <param name="eSide"></param>
        /// <param name="scores"></param>
        /// <returns></returns>
        public int GetUCLCurve(AudiogramSide eSide, Dictionary<int, FrequencyEntry> scores)
        {
            // Only left and right are accepted; binaural is rejected with E_INVALIDARG.
            if (eSide != AudiogramSide.sideLeft && eSide != AudiogramSide.sideRight)
            {
                return E_INVALIDARG;
            }

            try
            {
                if (eSide == AudiogramSide.sideLeft)
                {
                    // Left ear order is soESTip, then soESLeft, then soConventTEN, each tried only
                    // if the one before added nothing.
                    if (
                        !GetUCLCurve(TSignalOutput.soESTip, scores) &&
                        !GetUCLCurve(TSignalOutput.soESLeft, scores))
                    {
                        // Its return value is ignored; S_OK follows whether or not it found
                        // points.
                        GetUCLCurve(TSignalOutput.soConventTEN, scores);
                    }
                }
                else if (eSide == AudiogramSide.sideRight)
                {
                    // Right ear order is soESRight, then soPhones, then soTEN.
                    if (!GetUCLCurve(TSignalOutput.soESRight, scores)
                        && !GetUCLCurve(TSignalOutput.soPhones, scores))
                    {
                        GetUCLCurve(TSignalOutput.soTEN, scores);
                    }
                }
                // S_OK regardless of whether any output gave points.
                return S_OK;
            }
            catch
            {
                // Catches exceptions thrown from the boolean overload, which has no handler of its
                // own.
                return E_OUTOFMEMORY;
            }
        }

        /// <summary>
        /// Returns value of speech audioimetry point of specific side
        /// </summary>
        /// <param name="eSide"></param>
        /// <param name="pVal"></param>
        /// <returns></returns>
        public int GetSpeechSRTPoint(AudiogramSide eSide, out double pVal)
        {
            // Binaural is valid here, unlike for tone curves. Any other side returns -32767 with
            // E_INVALIDARG.
            if (eSide != AudiogramSide.sideLeft && eSide != AudiogramSide.sideRight && eSide != AudiogramSide.sideBinaural)
            {
                pVal = -32767;
                return E_INVALIDARG;
            }

            // The default that comes back with S_OK when no curve matches. It is never divided, so
            // the sentinel stays exactly -32767.
            double value = -32767;
            bool found = false;

            try
            {
                int speechCurveIndex;
                // Only the first point of the chosen curve is read; the other point slots are
                // never examined.
                int dataIndex = 0;   // get HL by default
                switch (eSide)
                {
                    case AudiogramSide.sideLeft:
                        // Scans up to twelve SRT curves and takes the first whose first output is
                        // soESTip or soESLeft.
                        for (speechCurveIndex = 0; speechCurveIndex < MAX_AUDIOGRAM_SPEECH_CURVES; speechCurveIndex++)
                        {
                            TSignalOutput signalOutput = m_NoahAudio.SpeechSRTAudiogram[speechCurveIndex].MeasCond.SignalOutput1;
                            if (signalOutput == TSignalOutput.soESTip || signalOutput == TSignalOutput.soESLeft)
                            {
                                // Stored in tenths: 350 becomes 35.0. No status or frequency check
                                // is made on this point.
                                value = m_NoahAudio.SpeechSRTAudiogram[speechCurveIndex].Curve[dataIndex].Intensity1;
                                value /= 10.0;
                                found = true;
                            }
                            // The break on found ends the scan at the first matching curve, so
                            // later curves for the same side are ignored.
                            if (found)
                            {
                                break;
                            }
                        }
                        break;
                    case AudiogramSide.sideRight:
                        for (speechCurveIndex = 0; speechCurveIndex < MAX_AUDIOGRAM_SPEECH_CURVES; speechCurveIndex++)
                        {
                            TSignalOutput signalOutput = m_NoahAudio.SpeechSRTAudiogram[speechCurveIndex].MeasCond.SignalOutput1;
                            if (signalOutput == TSignalOutput.soESRight || signalOutput == TSignalOutput.soPhones)
                            {
                                value = m_NoahAudio.SpeechSRTAudiogram[speechCurveIndex].Curve[dataIndex].Intensity1;
                                value /= 10.0;
                                found = true;
                            }
                            if (found)
                            {
                                break;
                            }
                        }
                        break;
                    case AudiogramSide.sideBinaural:
                        for (speechCurveIndex = 0; speechCurveIndex < MAX_AUDIOGRAM_SPEECH_CURVES; speechCurveIndex++)
                        {
                            TSignalOutput signalOutput = m_NoahAudio.SpeechSRTAudiogram[speechCurveIndex].MeasCond.SignalOutput1;
                            // Binaural uses its own outputs, soESBinaural or soBinaural, and never
                            // falls back to a single ear.
                            if (signalOutput == TSignalOutput.soESBinaural || signalOutput == TSignalOutput.soBinaural)
                            {
                                value = m_NoahAudio.SpeechSRTAudiogram[speechCurveIndex].Curve[dataIndex].Intensity1;
                                value /= 10.0;
                                found = true;
                            }
                            if (found)
                            {
                                break;
                            }
                        }
                        break;
                }
                // Reached whether or not a curve matched, so S_OK here does not mean a value was
                // found.
                pVal = value;
                return S_OK;
            }
            catch
            {
                // The value may still be the -32767 default if the exception happened before any
                // match.
                pVal = value;
                return E_OUTOFMEMORY;
            }
        }

        /// <summary>
        /// Same curve selection as GetSpeechSRTPoint, but returns the second intensity of that
        /// first point, so both methods always read the same curve.
        /// </summary>
        public int GetSpeechSRTPointMasked(AudiogramSide eSide, out double pVal)
        {
            if (eSide != AudiogramSide.sideLeft && eSide != AudiogramSide.sideRight && eSide != AudiogramSide.sideBinaural)
            {
                pVal = -32767;
                return E_INVALIDARG;
            }

            // The -32767 default is returned unchanged when no SRT curve matches the side.
            double value = -32767;
            bool found = false;

            try
            {
                int speechCurveIndex;
                int dataIndex = 0;   // get masked threshold
                switch (eSide)
                {
                    case AudiogramSide.sideLeft:
                        for (speechCurveIndex = 0; speechCurveIndex < MAX_AUDIOGRAM_SPEECH_CURVES; speechCurveIndex++)
                        {
                            TSignalOutput signalOutput = m_NoahAudio.SpeechSRTAudiogram[speechCurveIndex].MeasCond.SignalOutput1;
                            if (signalOutput == TSignalOutput.soESTip || signalOutput == TSignalOutput.soESLeft)
                            {
                                // Intensity2 is in tenths as well: 200 becomes 20.0. A zero here
                                // returns 0.0, not the sentinel.
                                value = m_NoahAudio.SpeechSRTAudiogram[speechCurveIndex].Curve[dataIndex].Intensity2;
                                value /= 10.0;
                                found = true;
                            }
                            if (found)
                            {
                                break;
                            }
                        }
                        break;
                    case AudiogramSide.sideRight:
                        for (speechCurveIndex = 0; speechCurveIndex < MAX_AUDIOGRAM_SPEECH_CURVES; speechCurveIndex++)
                        {
                            TSignalOutput signalOutput = m_NoahAudio.SpeechSRTAudiogram[speechCurveIndex].MeasCond.SignalOutput1;
                            if (signalOutput == TSignalOutput.soESRight || signalOutput == TSignalOutput.soPhones)
                            {
                                value = m_NoahAudio.SpeechSRTAudiogram[speechCurveIndex].Curve[dataIndex].Intensity2;
                                value /= 10.0;
                                found = true;
                            }
                            if (found)
                            {
                                break;
                            }
                        }
                        break;
                    case AudiogramSide.sideBinaural:
                        for (speechCurveIndex = 0; speechCurveIndex < MAX_AUDIOGRAM_SPEECH_CURVES; speechCurveIndex++)
                        {
                            TSignalOutput signalOutput = m_NoahAudio.SpeechSRTAudiogram[speechCurveIndex].MeasCond.SignalOutput1;
                            if (signalOutput == TSignalOutput.soESBinaural || signalOutput == TSignalOutput.soBinaural)
                            {
                                value = m_NoahAudio.SpeechSRTAudiogram[speechCurveIndex].Curve[dataIndex].Intensity2;
                                value /= 10.0;
                                found = true;
                            }
                            if (found)
                            {
                                break;
                            }
                        }
                        break;
                }
                // S_OK with -32767 means no matching curve was found.
                pVal = value;
                return S_OK;
            }
            catch
            {
                pVal = value;
                return E_OUTOFMEMORY;
            }
        }

        /// <summary>
        /// Returns value of speech audioimetry MCL (L3) point of specific side
        /// </summary>
        /// <param name="eSide"></param>
        /// <param name="pVal"></param>
        /// <returns></returns>
        public int GetSpeechMCLPoint(AudiogramSide eSide, out double pVal)
        {
            // Same three-side validation as the other speech getters. The MCL speech curves are
            // searched with the same per-side outputs as SRT.
            if (eSide != AudiogramSide.sideLeft && eSide != AudiogramSide.sideRight && eSide != AudiogramSide.sideBinaural)
            {
                pVal = -32767;
                return E_INVALIDARG;
            }

            double value = -32767;
            bool found = false;

            try
            {
                int speechCurveIndex;
                int dataIndex = 0;   // get HL by default
                switch (eSide)
                {
                    case AudiogramSide.sideLeft:
                        for (speechCurveIndex = 0; speechCurveIndex < MAX_AUDIOGRAM_SPEECH_CURVES; speechCurveIndex++)
                        {
                            // First MCL speech curve whose first output belongs to the requested
                            // side; later matches are ignored.
                            TSignalOutput signalOutput = m_NoahAudio.SpeechMCLAudiogram[speechCurveIndex].MeasCond.SignalOutput1;
                            if (signalOutput == TSignalOutput.soESTip || signalOutput == TSignalOutput.soESLeft)
                            {
                                // Intensity1 of point 0, divided by ten below: 650 becomes 65.0.
                                value = m_NoahAudio.SpeechMCLAudiogram[speechCurveIndex].Curve[dataIndex].Intensity1;
                                value /= 10.0;
                                found = true;
                            }
                            if (found)
                            {
                                break;
                            }
                        }
                        break;
                    case AudiogramSide.sideRight:
                        for (speechCurveIndex = 0; speechCurveIndex < MAX_AUDIOGRAM_SPEECH_CURVES; speechCurveIndex++)
                        {
                            TSignalOutput signalOutput = m_NoahAudio.SpeechMCLAudiogram[speechCurveIndex].MeasCond.SignalOutput1;
                            if (signalOutput == TSignalOutput.soESRight || signalOutput == TSignalOutput.soPhones)
                            {
                                value = m_NoahAudio.SpeechMCLAudiogram[speechCurveIndex].Curve[dataIndex].Intensity1;
                                value /= 10.0;
                                found = true;
                            }
                            if (found)
                            {
                                break;
                            }
                        }
                        break;
                    case AudiogramSide.sideBinaural:
                        for (speechCurveIndex = 0; speechCurveIndex < MAX_AUDIOGRAM_SPEECH_CURVES; speechCurveIndex++)
                        {
                            TSignalOutput signalOutput = m_NoahAudio.SpeechMCLAudiogram[speechCurveIndex].MeasCond.SignalOutput1;
                            if (signalOutput == TSignalOutput.soESBinaural || signalOutput == TSignalOutput.soBinaural)
                            {
                                value = m_NoahAudio.SpeechMCLAudiogram[speechCurveIndex].Curve[dataIndex].Intensity1;
                                value /= 10.0;
                                found = true;
                            }
                            if (found)
                            {
                                break;
                            }
                        }
                        break;
                }
                // The wrapper cannot tell S_OK with the default apart from a real value of -32767.
                pVal = value;
                return S_OK;
            }
            catch
            {
                pVal = value;
                return E_OUTOFMEMORY;
            }
        }

        /// <summary>
        /// Returns value of speech audioimetry UCL (L5) point of specific side
        /// </summary>
        /// <param name="eSide"></param>
        /// <param name="pVal"></param>
        /// <returns></returns>
        public int GetSpeechUCLPoint(AudiogramSide eSide, out double pVal)
        {
            // Reads UCL speech curves with the same side-to-output mapping as the SRT and MCL
            // speech getters.
            if (eSide != AudiogramSide.sideLeft && eSide != AudiogramSide.sideRight && eSide != AudiogramSide.sideBinaural)
            {
                pVal = -32767;
                return E_INVALIDARG;
            }

            double value = -32767;
            bool found = false;

            try
            {
                int speechCurveIndex;
                int dataIndex = 0;   // get HL by default
                switch (eSide)
                {
                    case AudiogramSide.sideLeft:
                        for (speechCurveIndex = 0; speechCurveIndex < MAX_AUDIOGRAM_SPEECH_CURVES; speechCurveIndex++)
                        {
                            // Selection uses SignalOutput1 only; the first matching curve wins.
                            TSignalOutput signalOutput = m_NoahAudio.SpeechUCLAudiogram[speechCurveIndex].MeasCond.SignalOutput1;
                            if (signalOutput == TSignalOutput.soESTip || signalOutput == TSignalOutput.soESLeft)
                            {
                                // Point 0's first intensity in tenths: 1000 becomes 100.0.
                                value = m_NoahAudio.SpeechUCLAudiogram[speechCurveIndex].Curve[dataIndex].Intensity1;
                                value /= 10.0;
                                found = true;
                            }
                            if (found)
                            {
                                break;
                            }
                        }
                        break;
                    case AudiogramSide.sideRight:
                        for (speechCurveIndex = 0; speechCurveIndex < MAX_AUDIOGRAM_SPEECH_CURVES; speechCurveIndex++)
                        {
                            TSignalOutput signalOutput = m_NoahAudio.SpeechUCLAudiogram[speechCurveIndex].MeasCond.SignalOutput1;
                            if (signalOutput == TSignalOutput.soESRight || signalOutput == TSignalOutput.soPhones)
                            {
                                value = m_NoahAudio.SpeechUCLAudiogram[speechCurveIndex].Curve[dataIndex].Intensity1;
                                value /= 10.0;
                                found = true;
                            }
                            if (found)
                            {
                                break;
                            }
                        }
                        break;
                    case AudiogramSide.sideBinaural:
                        for (speechCurveIndex = 0; speechCurveIndex < MAX_AUDIOGRAM_SPEECH_CURVES; speechCurveIndex++)
                        {
                            TSignalOutput signalOutput = m_NoahAudio.SpeechUCLAudiogram[speechCurveIndex].MeasCond.SignalOutput1;
                            if (signalOutput == TSignalOutput.soESBinaural || signalOutput == TSignalOutput.soBinaural)
                            {
                                value = m_NoahAudio.SpeechUCLAudiogram[speechCurveIndex].Curve[dataIndex].Intensity1;
                                value /= 10.0;
                                found = true;
                            }
                            if (found)
                            {
                                break;
                            }
                        }
                        break;
                }
                pVal = value;
                return S_OK;
            }
            catch
            {
                pVal = value;
                return E_OUTOFMEMORY;
            }
        }

        /// <summary>
        /// Returns value of speech audioimetry WRS percent point of specific side
        /// </summary>
        /// <param name="eSide"></param>
        /// <param name="pVal"></param>
        /// <returns></returns>
        public int GetSpeechWRSPercentPoint(AudiogramSide eSide, out double pVal)
        {
            // Reads the speech recognition curves, which hold a percentage score per point rather
            // than only levels.
            if (eSide != AudiogramSide.sideLeft && eSide != AudiogramSide.sideRight && eSide != AudiogramSide.sideBinaural)
            {
                pVal = -32767;
                return E_INVALIDARG;
            }

            double value = -32767;
            bool found = false;

            try
            {
                int speechCurveIndex;
                int dataIndex = 0;   // get HL by default
                switch (eSide)
                {
                    case AudiogramSide.sideLeft:
                        for (speechCurveIndex = 0; speechCurveIndex < MAX_AUDIOGRAM_SPEECH_CURVES; speechCurveIndex++)
                        {
                            // Same side-to-output mapping as the other speech getters, applied to
                            // the recognition curves.
                            TSignalOutput signalOutput = m_NoahAudio.SpeechDLAudiogram[speechCurveIndex].MeasCond.SignalOutput1;
                            if (signalOutput == TSignalOutput.soESTip || signalOutput == TSignalOutput.soESLeft)
                            {
                                // ScorePct is divided by 100, not 10: a stored 9200 becomes 92.0.
                                value = m_NoahAudio.SpeechDLAudiogram[speechCurveIndex].Curve[dataIndex].ScorePct;
                                value /= 100.0;
                                found = true;
                            }
                            if (found)
                            {
                                break;
                            }
                        }
                        break;
                    case AudiogramSide.sideRight:
                        for (speechCurveIndex = 0; speechCurveIndex < MAX_AUDIOGRAM_SPEECH_CURVES; speechCurveIndex++)
                        {
                            TSignalOutput signalOutput = m_NoahAudio.SpeechDLAudiogram[speechCurveIndex].MeasCond.SignalOutput1;
                            if (signalOutput == TSignalOutput.soESRight || signalOutput == TSignalOutput.soPhones)
                            {
                                value = m_NoahAudio.SpeechDLAudiogram[speechCurveIndex].Curve[dataIndex].ScorePct;
                                value /= 100.0;
                                found = true;
                            }
                            if (found)
                            {
                                break;
                            }
                        }
                        break;
                    case AudiogramSide.sideBinaural:
                        for (speechCurveIndex = 0; speechCurveIndex < MAX_AUDIOGRAM_SPEECH_CURVES; speechCurveIndex++)
                        {
                            TSignalOutput signalOutput = m_NoahAudio.SpeechDLAudiogram[speechCurveIndex].MeasCond.SignalOutput1;
                            if (signalOutput == TSignalOutput.soESBinaural || signalOutput == TSignalOutput.soBinaural)
                            {
                                value = m_NoahAudio.SpeechDLAudiogram[speechCurveIndex].Curve[dataIndex].ScorePct;
                                value /= 100.0;
                                found = true;
                            }
                            if (found)
                            {
                                break;
                            }
                        }
                        break;
                }
                pVal = value;
                return S_OK;
            }
            catch
            {
                pVal = value;
                return E_OUTOFMEMORY;
            }
        }

        /// <summary>
        /// Shares curve selection with GetSpeechWRSPercentPoint, so the level and the percentage it
        /// returns come from the same curve and point.
        /// </summary>
        public int GetSpeechWRSLevelPoint(AudiogramSide eSide, out double pVal)
        {
            if (eSide != AudiogramSide.sideLeft && eSide != AudiogramSide.sideRight && eSide != AudiogramSide.sideBinaural)
            {
                pVal = -32767;
                return E_INVALIDARG;
            }

            double value = -32767;
            bool found = false;

            try
            {
                int speechCurveIndex;
                int dataIndex = 0;
                switch (eSide)
                {
                    case AudiogramSide.sideLeft:
                        for (speechCurveIndex = 0; speechCurveIndex < MAX_AUDIOGRAM_SPEECH_CURVES; speechCurveIndex++)
                        {
                            // First recognition curve whose first output fits the side.
                            TSignalOutput signalOutput = m_NoahAudio.SpeechDLAudiogram[speechCurveIndex].MeasCond.SignalOutput1;
                            if (signalOutput == TSignalOutput.soESTip || signalOutput == TSignalOutput.soESLeft)
                            {
                                // The level is Intensity1 in tenths: 550 becomes 55.0.
                                value = m_NoahAudio.SpeechDLAudiogram[speechCurveIndex].Curve[dataIndex].Intensity1;
                                value /= 10.0;
                                found = true;
                            }
                            if (found)
                            {
                                break;
                            }
                        }
                        break;
                    case AudiogramSide.sideRight:
                        for (speechCurveIndex = 0; speechCurveIndex < MAX_AUDIOGRAM_SPEECH_CURVES; speechCurveIndex++)
                        {
                            TSignalOutput signalOutput = m_NoahAudio.SpeechDLAudiogram[speechCurveIndex].MeasCond.SignalOutput1;
                            if (signalOutput == TSignalOutput.soESRight || signalOutput == TSignalOutput.soPhones)
                            {
                                value = m_NoahAudio.SpeechDLAudiogram[speechCurveIndex].Curve[dataIndex].Intensity1;
                                value /= 10.0;
                                found = true;
                            }
                            if (found)
                            {
                                break;
                            }
                        }
                        break;
                    case AudiogramSide.sideBinaural:
                        for (speechCurveIndex = 0; speechCurveIndex < MAX_AUDIOGRAM_SPEECH_CURVES; speechCurveIndex++)
                        {
                            TSignalOutput signalOutput = m_NoahAudio.SpeechDLAudiogram[speechCurveIndex].MeasCond.SignalOutput1;
                            if (signalOutput == TSignalOutput.soESBinaural || signalOutput == TSignalOutput.soBinaural)
                            {
                                value = m_NoahAudio.SpeechDLAudiogram[speechCurveIndex].Curve[dataIndex].Intensity1;
                                value /= 10.0;
                                found = true;
                            }
                            if (found)
                            {
                                break;
                            }
                        }
                        break;
                }
                pVal = value;
                return S_OK;
            }
            catch
            {
                pVal = value;
                return E_OUTOFMEMORY;
            }
        }

        /// <summary>
        /// Returns value of speech audioimetry MCL (L3) Binaural point 
        /// </summary>
        /// <param name="eSide"></param>
        /// <param name="pVal"></param>
        /// <returns></returns>
        public int GetSpeechMCLBinauralPoint(AudiogramSide eSide, out double pVal)
        {
            // Accepts all three sides, but only binaural-output MCL curves are searched; the side
            // picks which intensity of that curve is returned.
            if (eSide != AudiogramSide.sideLeft && eSide != AudiogramSide.sideRight && eSide != AudiogramSide.sideBinaural)
            {
                pVal = -32767;
                return E_INVALIDARG;
            }

            double value = -32767;
            bool found = false;

            try
            {
                int speechCurveIndex;
                int dataIndex = 0;   // get HL by default

                // Stops at the first MCL speech curve with a binaural output, regardless of the
                // side asked for.
                for (speechCurveIndex = 0; speechCurveIndex < MAX_AUDIOGRAM_SPEECH_CURVES; speechCurveIndex++)
                {
                    TSignalOutput signalOutput = m_NoahAudio.SpeechMCLAudiogram[speechCurveIndex].MeasCond.SignalOutput1;
                    if (signalOutput == TSignalOutput.soESBinaural || signalOutput == TSignalOutput.soBinaural)
                    {
                        // The side was already checked to be left, right or binaural, so one of
                        // these cases always sets value before the division.
                        switch (eSide)
                        {
                            case AudiogramSide.sideLeft:
                            case AudiogramSide.sideBinaural:
                                value = m_NoahAudio.SpeechMCLAudiogram[speechCurveIndex].Curve[dataIndex].Intensity1;
                                break;
                            case AudiogramSide.sideRight:
                                // Right reads the second intensity; left and binaural share the
                                // first.
                                value = m_NoahAudio.SpeechMCLAudiogram[speechCurveIndex].Curve[dataIndex].Intensity2;
                                break;
                        }
                        // Scaling happens after the switch, once for whichever intensity was
                        // picked: 700 becomes 70.0.
                        value /= 10.0;
                        found = true;
                    }
                    if (found)
                    {
                        break;
                    }
                }

                pVal = value;
                return S_OK;
            }
            catch
            {
                pVal = value;
                return E_OUTOFMEMORY;
            }
        }


        /// <summary>
        /// Returns value of speech audioimetry UCL (L5) Binaural point 
        /// </summary>
        /// <param name="eSide"></param>
        /// <param name="pVal"></param>
        /// <returns></returns>
        public int GetSpeechUCLBinauralPoint(AudiogramSide eSide, out double pVal)
        {
            // Mirrors GetSpeechMCLBinauralPoint but reads the UCL speech curves.
            if (eSide != AudiogramSide.sideLeft && eSide != AudiogramSide.sideRight && eSide != AudiogramSide.sideBinaural)
            {
                pVal = -32767;
                return E_INVALIDARG;
            }

            double value = -32767;
            bool found = false;

            try
            {
                int speechCurveIndex;
                int dataIndex = 0;   // get HL by default

                for (speechCurveIndex = 0; speechCurveIndex < MAX_AUDIOGRAM_SPEECH_CURVES; speechCurveIndex++)
                {
                    // Non-binaural UCL curves are skipped here even when the side is left or
                    // right.
                    TSignalOutput signalOutput = m_NoahAudio.SpeechUCLAudiogram[speechCurveIndex].MeasCond.SignalOutput1;
                    if (signalOutput == TSignalOutput.soESBinaural || signalOutput == TSignalOutput.soBinaural)
                    {
                        switch (eSide)
                        {
                            case AudiogramSide.sideLeft:
                            case AudiogramSide.sideBinaural:
                                value = m_NoahAudio.SpeechUCLAudiogram[speechCurveIndex].Curve[dataIndex].Intensity1;
                                break;
                            case AudiogramSide.sideRight:
                                // Right ear value taken from the second intensity of the binaural
                                // curve's first point.
                                value = m_NoahAudio.SpeechUCLAudiogram[speechCurveIndex].Curve[dataIndex].Intensity2;
                                break;
                        }
                        value /= 10.0;
                        found = true;
                    }
                    if (found)
                    {
                        break;
                    }
                }

                pVal = value;
                return S_OK;
            }
            catch
            {
                pVal = value;
                return E_OUTOFMEMORY;
            }
        }

        /// <summary>
        /// Level from the first binaural speech recognition curve; the percentage score is not read
        /// here.
        /// </summary>
        public int GetSpeechWRSLevelBinauralPoint(AudiogramSide eSide, out double pVal)
        {
            if (eSide != AudiogramSide.sideLeft && eSide != AudiogramSide.sideRight && eSide != AudiogramSide.sideBinaural)
            {
                pVal = -32767;
                return E_INVALIDARG;
            }

            double value = -32767;
            bool found = false;

            try
            {
                int speechCurveIndex;
                int dataIndex = 0;
                for (speechCurveIndex = 0; speechCurveIndex < MAX_AUDIOGRAM_SPEECH_CURVES; speechCurveIndex++)
                {
                    // Only soESBinaural or soBinaural curves qualify.
                    TSignalOutput signalOutput = m_NoahAudio.SpeechDLAudiogram[speechCurveIndex].MeasCond.SignalOutput1;
                    if (signalOutput == TSignalOutput.soESBinaural || signalOutput == TSignalOutput.soBinaural)
                    {
                        switch (eSide)
                        {
                            case AudiogramSide.sideLeft:
                            case AudiogramSide.sideBinaural:
                                value = m_NoahAudio.SpeechDLAudiogram[speechCurveIndex].Curve[dataIndex].Intensity1;
                                break;
                            case AudiogramSide.sideRight:
                                // Right reads Intensity2, while left and binaural read Intensity1
                                // above.
                                value = m_NoahAudio.SpeechDLAudiogram[speechCurveIndex].Curve[dataIndex].Intensity2;
                                break;
                        }
                        // Shared scaling to whole units: 600 becomes 60.0.
                        value /= 10.0;
                        found = true;
                    }
                    if (found)
                    {
                        break;
                    }
                }
                pVal = value;
                return S_OK;
            }
            catch
            {
                pVal = value;
                return E_OUTOFMEMORY;
            }
        }

        /// <summary>
        /// Subtracts a per-frequency offset from an SPL value. Frequencies missing from the table
        /// come back unchanged, and the return value is always S_OK.
        /// </summary>
        public int ConvertSPLToHL(long nFrequency, double dfSPL, out double pdfHL)
        {
            // 23 frequencies paired by index with the 23 offsets below; the two arrays must keep
            // the same length and order.
            int[] TONE_FREQ = {
                125,160,200,250,315,
                400,500,630,750,800,
                1000,1250,1500,1600,2000,
                2500,3000,3150,4000,5000,
                6000,6300,8000
            };

            // Offset at position i belongs to TONE_FREQ[i]. Example: 4000 Hz is position 18 with
            // 0.0, and 8000 Hz is position 22 with -3.5, so 30.0 SPL at 8000 Hz becomes 33.5.
            double[] LEVEL = {
                26.5,22.0,19.5,14.5,15.0,
                10.5, 6.0, 4.5, 2.0, 1.5,
                0.0,1.0, 0.0, 1.5, 2.5,
                4.5, 2.5, 2.5, 0.0, 1.5,
                -2.5,-2.0,-3.5
            };

            // Starts from the input so an unmatched frequency such as 1100 Hz leaves the value as
            // given.
            double df = dfSPL;
            for (int i = 0; i < TONE_FREQ.Length; i++)
            {
                // Requires an exact match. There is no interpolation between neighbouring
                // frequencies.
                if (TONE_FREQ[i] == nFrequency)
                {
                    // A negative offset raises the result: 6000 Hz at 50.0 gives 52.5.
                    df = df - LEVEL[i];
                    break;
                }
            }
            // Written on every path, as the out parameter requires.
            pdfHL = df;
            return S_OK;
        }

        /// <summary>
        /// Insert an Audiometry point into Import Result List
        /// </summary>
        /// <param name="nFrequency"></param>
        /// <param name="nValue"></param>
        /// <param name="scores"></param>
        /// <param name="noResponse"></param>
        /// <param name="isMasked"></param>
        private void InsertPoint(int nFrequency, int nValue, Dictionary<int, FrequencyEntry> scores, bool noResponse, bool isMasked)
        {
            // Must match the list in InitializeScoreCurve. A frequency found here is read from
            // scores directly, so a key missing there would throw.
            int[] frequencies = new int[] { 125, 250, 500, 750,
                                                    1000, 1500, 2000, 3000,
                                                    4000, 6000, 8000 };

            // Frequencies absent from this list, such as 1250 or 3150 Hz, are silently dropped.
            foreach (int frequency in frequencies)
            {
                if (frequency == nFrequency)
                {
                    // The entry is read from scores and its fields are then set in place; the
                    // whole entry is overwritten, so the last point inserted for a frequency wins.
                    FrequencyEntry entry = scores[nFrequency];
                    // All three fields are replaced together, so a later point that responded
                    // clears an earlier no-response flag.
                    entry.IsNoResponse = noResponse;
                    entry.Score = nValue;
                    entry.IsMasked = isMasked;
                }
            }
        }
    }
}
