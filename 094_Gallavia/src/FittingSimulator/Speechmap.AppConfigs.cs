/*
 * Builds the speechmap configuration tree from JSON text held inside the method. One document
 * lists the modes, sides and tests, and two more list the targets, stimuli, instruments and RECD
 * choices for each mode. getAppConfigs picks the three strings by _TargetModel, parses them with
 * Newtonsoft's JObject, and walks each nested "data" object into Gallavia.Speechmap item objects
 * in JSON property order. Each mode gets its own lists from the document its key selects, and
 * stimuli can be narrowed to entries flagged as calibrated. The method resets _sides, stores the
 * result in configs, and passes a second SpeechmapConfigs built from the same lists to AppConfigs.
 */
using Gallavia.Speechmap;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace Gallavia.FittingSimulator
{
    public partial class Speechmap : Gallavia.Speechmap.ISpeechmap
    {
        /// <summary>
        /// Rebuilds the whole configuration on every call; _sides and configs are overwritten, not
        /// merged. showCalibratedSpeechOnly only affects stimuli: when true, a stimulus is kept
        /// only if its "calibrated" value prints as "1". Nearly every level of the JSON has the
        /// shape {"title":..., "data":{key:{...}}}. Each walk below takes the property key as the
        /// item's name and the inner "title" as its display text, so a key and a title can differ
        /// in case or wording.
        /// </summary>
        private void getAppConfigs(bool showCalibratedSpeechOnly)
        {
            // The three strings start empty but are always replaced, because both branches of the
            // equipment test assign all three of them.
            String strModes = "";
            // Holds the options document used by the rem mode. It is chosen by mode key further
            // down, not by its id, which is "appConfigs" in both documents.
            String strTargetswResult = "";
            // Holds the options document used by the srem mode. It has the same top-level sections
            // as the rem document, so the same parsing code reads both.
            String strTargetswoResult = "";
            // Only Equipment.VF2 gets the larger option set. Every other value of _TargetModel,
            // whatever it is, falls into the else branch.
            if (_TargetModel == Gallavia.Common.Equipment.VF2)
            {
                // Mode list for VF2: the rem and srem modes, single and dual presentations, left,
                // right and both sides, and tests 1 to 4. Its id, appInfo, is never checked below,
                // and the presentations section is not read by this method.
                strModes = "{\"jsonrpc\":\"2.0\",\"result\":{\"modes\":{\"title\":\"modes\",\"data\":{\"rem\":{\"title\":\"On-ear\"},\"srem\":{\"title\":\"Test box\"}}},\"presentations\":{\"title\":\"presentations\",\"data\":{\"single\":{\"title\":\"Single view\"},\"dual\":{\"title\":\"Dual view\"}}},\"sides\":{\"title\":\"sides\",\"data\":{\"left\":{\"title\":\"Left\"},\"right\":{\"title\":\"Right\"},\"both\":{\"title\":\"Both\"}}},\"tests\":{\"title\":\"Tests\",\"data\":{\"1\":{\"title\":\"1\"},\"2\":{\"title\":\"2\"},\"3\":{\"title\":\"3\"},\"4\":{\"title\":\"4\"}}}},\"id\":\"appInfo\"}";
                // Read for the rem mode. It lists five targets and twelve stimuli, of which mpo
                // and noise carry calibrated 0. It has eight instrument types, with open venting
                // offered on rite, bte and ite, plus the RECD types and earpieces. Speech levels
                // run from soft50 to loud80, and MPO has the single level 85.
                strTargetswResult = "{\"jsonrpc\":\"2.0\",\"result\":{\"targets\":{\"title\":\"Targets\",\"data\":{\"dsladult\":{\"title\":\"DSL adult\",\"data\":{\"hltransducer\":{\"title\":\"HL transducer\",\"data\":{\"headphone\":{\"title\":\"Headphone\"},\"insertfoam\":{\"title\":\"Insert + foam\"},\"insertmold\":{\"title\":\"Insert + mold\"},\"ls0\":{\"title\":\"LS 0\"},\"soundfield\":{\"title\":\"LS 45\"},\"ls90\":{\"title\":\"LS 90\"},\"abrehl\":{\"title\":\"ABR (eHL)\"},\"abrnhl\":{\"title\":\"ABR (nHL)\"}}},\"binaural\":{\"title\":\"Binaural\",\"data\":{\"no\":{\"title\":\"No\"},\"yes\":{\"title\":\"Yes\"}}},\"languagetype\":{\"title\":\"languagetype\",\"data\":{\"nontonal\":{\"title\":\"Non tonal\"}}}}},\"dslchild\":{\"title\":\"DSL child\",\"data\":{\"hltransducer\":{\"title\":\"HL transducer\",\"data\":{\"headphone\":{\"title\":\"Headphone\"},\"insertfoam\":{\"title\":\"Insert + foam\"},\"insertmold\":{\"title\":\"Insert + mold\"},\"ls0\":{\"title\":\"LS 0\"},\"soundfield\":{\"title\":\"LS 45\"},\"ls90\":{\"title\":\"LS 90\"},\"abrehl\":{\"title\":\"ABR (eHL)\"},\"abrnhl\":{\"title\":\"ABR (nHL)\"}}},\"binaural\":{\"title\":\"Binaural\",\"data\":{\"no\":{\"title\":\"No\"}}},\"languagetype\":{\"title\":\"languagetype\",\"data\":{\"nontonal\":{\"title\":\"Non tonal\"}}}}},\"nal-nl1\":{\"title\":\"NAL-NL1\",\"data\":{\"hltransducer\":{\"title\":\"HL transducer\",\"data\":{\"headphone\":{\"title\":\"Headphone\"},\"insertfoam\":{\"title\":\"Insert + foam\"},\"insertmold\":{\"title\":\"Insert + mold\"},\"ls0\":{\"title\":\"LS 0\"},\"soundfield\":{\"title\":\"LS 45\"},\"ls90\":{\"title\":\"LS 90\"}}},\"binaural\":{\"title\":\"Binaural\",\"data\":{\"no\":{\"title\":\"No\"},\"yes\":{\"title\":\"Yes\"}}},\"languagetype\":{\"title\":\"languagetype\",\"data\":{\"nontonal\":{\"title\":\"Non tonal\"}}}}},\"nal-nl2\":{\"title\":\"NAL-NL2\",\"data\":{\"hltransducer\":{\"title\":\"HL transducer\",\"data\":{\"headphone\":{\"title\":\"Headphone\"},\"insertfoam\":{\"title\":\"Insert + foam\"},\"soundfield\":{\"title\":\"LS 45\"}}},\"binaural\":{\"title\":\"Binaural\",\"data\":{\"no\":{\"title\":\"No\"},\"yes\":{\"title\":\"Yes\"}}},\"languagetype\":{\"title\":\"languagetype\",\"data\":{\"nontonal\":{\"title\":\"Non tonal\"},\"tonal\":{\"title\":\"Tonal\"}}}}},\"none\":{\"title\":\"None\",\"data\":{\"hltransducer\":{\"title\":\"HL transducer\",\"data\":{\"headphone\":{\"title\":\"Headphone\"},\"insertfoam\":{\"title\":\"Insert + foam\"},\"insertmold\":{\"title\":\"Insert + mold\"},\"ls0\":{\"title\":\"LS 0\"},\"soundfield\":{\"title\":\"LS 45\"},\"ls90\":{\"title\":\"LS 90\"}}},\"binaural\":{\"title\":\"Binaural\",\"data\":{\"no\":{\"title\":\"No\"},\"yes\":{\"title\":\"Yes\"}}},\"languagetype\":{\"title\":\"languagetype\",\"data\":{\"nontonal\":{\"title\":\"Non tonal\"}}}}}}},\"stimuli\":{\"title\":\"stimuli\",\"data\":{\"mpo\":{\"title\":\"MPO\",\"data\":{\"level\":{\"title\":\"Level\",\"data\":{\"85\":{\"title\":\"85\"}}},\"calibrated\":0}},\"speech-wbcarrots\":{\"title\":\"Speech-std(F)\",\"data\":{\"level\":{\"title\":\"Level\",\"data\":{\"soft50\":{\"title\":\"Soft (50)\"},\"soft55\":{\"title\":\"Soft (55)\"},\"avg60\":{\"title\":\"Avg (60)\"},\"avg65\":{\"title\":\"Avg (65)\"},\"avg70\":{\"title\":\"Avg (70)\"},\"loud75\":{\"title\":\"Loud (75)\"},\"loud80\":{\"title\":\"Loud (80)\"}}},\"calibrated\":1}},\"speech-wbear\":{\"title\":\"Speech-std(M)\",\"data\":{\"level\":{\"title\":\"Level\",\"data\":{\"soft50\":{\"title\":\"Soft (50)\"},\"soft55\":{\"title\":\"Soft (55)\"},\"avg60\":{\"title\":\"Avg (60)\"},\"avg65\":{\"title\":\"Avg (65)\"},\"avg70\":{\"title\":\"Avg (70)\"},\"loud75\":{\"title\":\"Loud (75)\"},\"loud80\":{\"title\":\"Loud (80)\"}}},\"calibrated\":1}},\"speech-ists\":{\"title\":\"Speech-ISTS\",\"data\":{\"level\":{\"title\":\"Level\",\"data\":{\"soft50\":{\"title\":\"Soft (50)\"},\"soft55\":{\"title\":\"Soft (55)\"},\"avg60\":{\"title\":\"Avg (60)\"},\"avg65\":{\"title\":\"Avg (65)\"},\"avg70\":{\"title\":\"Avg (70)\"},\"loud75\":{\"title\":\"Loud (75)\"},\"loud80\":{\"title\":\"Loud (80)\"}}},\"calibrated\":1}},\"speech-fr\":{\"title\":\"Speech(fr)\",\"data\":{\"level\":{\"title\":\"Level\",\"data\":{\"soft50\":{\"title\":\"Soft (50)\"},\"soft55\":{\"title\":\"Soft (55)\"},\"avg60\":{\"title\":\"Avg (60)\"},\"avg65\":{\"title\":\"Avg (65)\"},\"avg70\":{\"title\":\"Avg (70)\"},\"loud75\":{\"title\":\"Loud (75)\"},\"loud80\":{\"title\":\"Loud (80)\"}}},\"calibrated\":1}},\"speech-de\":{\"title\":\"Speech(de)\",\"data\":{\"level\":{\"title\":\"Level\",\"data\":{\"soft50\":{\"title\":\"Soft (50)\"},\"soft55\":{\"title\":\"Soft (55)\"},\"avg60\":{\"title\":\"Avg (60)\"},\"avg65\":{\"title\":\"Avg (65)\"},\"avg70\":{\"title\":\"Avg (70)\"},\"loud75\":{\"title\":\"Loud (75)\"},\"loud80\":{\"title\":\"Loud (80)\"}}},\"calibrated\":1}},\"speech-es\":{\"title\":\"Speech(es)\",\"data\":{\"level\":{\"title\":\"Level\",\"data\":{\"soft50\":{\"title\":\"Soft (50)\"},\"soft55\":{\"title\":\"Soft (55)\"},\"avg60\":{\"title\":\"Avg (60)\"},\"avg65\":{\"title\":\"Avg (65)\"},\"avg70\":{\"title\":\"Avg (70)\"},\"loud75\":{\"title\":\"Loud (75)\"},\"loud80\":{\"title\":\"Loud (80)\"}}},\"calibrated\":1}},\"speech-ptbr\":{\"title\":\"Speech(pt-BR)\",\"data\":{\"level\":{\"title\":\"Level\",\"data\":{\"soft50\":{\"title\":\"Soft (50)\"},\"soft55\":{\"title\":\"Soft (55)\"},\"avg60\":{\"title\":\"Avg (60)\"},\"avg65\":{\"title\":\"Avg (65)\"},\"avg70\":{\"title\":\"Avg (70)\"},\"loud75\":{\"title\":\"Loud (75)\"},\"loud80\":{\"title\":\"Loud (80)\"}}},\"calibrated\":1}},\"speech-cmn\":{\"title\":\"Speech(cmn)\",\"data\":{\"level\":{\"title\":\"Level\",\"data\":{\"soft50\":{\"title\":\"Soft (50)\"},\"soft55\":{\"title\":\"Soft (55)\"},\"avg60\":{\"title\":\"Avg (60)\"},\"avg65\":{\"title\":\"Avg (65)\"},\"avg70\":{\"title\":\"Avg (70)\"},\"loud75\":{\"title\":\"Loud (75)\"},\"loud80\":{\"title\":\"Loud (80)\"}}},\"calibrated\":1}},\"speech-yue\":{\"title\":\"Speech(yue)\",\"data\":{\"level\":{\"title\":\"Level\",\"data\":{\"soft50\":{\"title\":\"Soft (50)\"},\"soft55\":{\"title\":\"Soft (55)\"},\"avg60\":{\"title\":\"Avg (60)\"},\"avg65\":{\"title\":\"Avg (65)\"},\"avg70\":{\"title\":\"Avg (70)\"},\"loud75\":{\"title\":\"Loud (75)\"},\"loud80\":{\"title\":\"Loud (80)\"}}},\"calibrated\":1}},\"speech-ko\":{\"title\":\"Speech(ko)\",\"data\":{\"level\":{\"title\":\"Level\",\"data\":{\"soft50\":{\"title\":\"Soft (50)\"},\"soft55\":{\"title\":\"Soft (55)\"},\"avg60\":{\"title\":\"Avg (60)\"},\"avg65\":{\"title\":\"Avg (65)\"},\"avg70\":{\"title\":\"Avg (70)\"},\"loud75\":{\"title\":\"Loud (75)\"},\"loud80\":{\"title\":\"Loud (80)\"}}},\"calibrated\":1}},\"noise\":{\"title\":\"Pink noise\",\"data\":{\"level\":{\"title\":\"Level\",\"data\":{\"50\":{\"title\":\"50\"},\"55\":{\"title\":\"55\"},\"60\":{\"title\":\"60\"},\"65\":{\"title\":\"65\"},\"70\":{\"title\":\"70\"},\"75\":{\"title\":\"75\"},\"80\":{\"title\":\"80\"}}},\"calibrated\":0}}}},\"instruments\":{\"title\":\"instruments\",\"data\":{\"rite\":{\"title\":\"RITE\",\"data\":{\"venting\":{\"title\":\"venting\",\"data\":{\"occluding\":{\"title\":\"Occluding\"},\"open\":{\"title\":\"Open\"}}}}},\"bte\":{\"title\":\"BTE\",\"data\":{\"venting\":{\"title\":\"venting\",\"data\":{\"occluding\":{\"title\":\"Occluding\"},\"open\":{\"title\":\"Open\"}}}}},\"ite\":{\"title\":\"ITE\",\"data\":{\"venting\":{\"title\":\"venting\",\"data\":{\"occluding\":{\"title\":\"Occluding\"},\"open\":{\"title\":\"Open\"}}}}},\"itc\":{\"title\":\"ITC\",\"data\":{\"venting\":{\"title\":\"venting\",\"data\":{\"occluding\":{\"title\":\"Occluding\"}}}}},\"cic\":{\"title\":\"CIC\",\"data\":{\"venting\":{\"title\":\"venting\",\"data\":{\"occluding\":{\"title\":\"Occluding\"}}}}},\"cic_s\":{\"title\":\"CIC-shallow\",\"data\":{\"venting\":{\"title\":\"venting\",\"data\":{\"occluding\":{\"title\":\"Occluding\"}}}}},\"cros\":{\"title\":\"CROS\",\"data\":{\"venting\":{\"title\":\"venting\",\"data\":{\"occluding\":{\"title\":\"Occluding\"}}}}},\"body\":{\"title\":\"Body\",\"data\":{\"venting\":{\"title\":\"venting\",\"data\":{\"occluding\":{\"title\":\"Occluding\"}}}}}}},\"recd\":{\"title\":\"RECD\",\"data\":{\"recdtype\":{\"title\":\"recdtype\",\"data\":{\"ha1recd\":{\"title\":\"HA-1 RECD\"},\"ha2recd\":{\"title\":\"HA-2 RECD\"},\"wrecd\":{\"title\":\"WRECD\"}}},\"recdearpiece\":{\"title\":\"recdearpiece\",\"data\":{\"foamtip\":{\"title\":\"Foam tip\"},\"earmold\":{\"title\":\"Earmold\"}}}}}},\"id\":\"appConfigs\"}";
                // Read for the srem mode. Targets, stimuli and RECD entries match the rem string
                // except that MPO has level 90. The instruments replace bte with bteha2 and
                // bteha1, nine in all, and each offers occluding venting only.
                strTargetswoResult = "{\"jsonrpc\":\"2.0\",\"result\":{\"targets\":{\"title\":\"Targets\",\"data\":{\"dsladult\":{\"title\":\"DSL adult\",\"data\":{\"hltransducer\":{\"title\":\"HL transducer\",\"data\":{\"headphone\":{\"title\":\"Headphone\"},\"insertfoam\":{\"title\":\"Insert + foam\"},\"insertmold\":{\"title\":\"Insert + mold\"},\"ls0\":{\"title\":\"LS 0\"},\"soundfield\":{\"title\":\"LS 45\"},\"ls90\":{\"title\":\"LS 90\"},\"abrehl\":{\"title\":\"ABR (eHL)\"},\"abrnhl\":{\"title\":\"ABR (nHL)\"}}},\"binaural\":{\"title\":\"Binaural\",\"data\":{\"no\":{\"title\":\"No\"},\"yes\":{\"title\":\"Yes\"}}},\"languagetype\":{\"title\":\"languagetype\",\"data\":{\"nontonal\":{\"title\":\"Non tonal\"}}}}},\"dslchild\":{\"title\":\"DSL child\",\"data\":{\"hltransducer\":{\"title\":\"HL transducer\",\"data\":{\"headphone\":{\"title\":\"Headphone\"},\"insertfoam\":{\"title\":\"Insert + foam\"},\"insertmold\":{\"title\":\"Insert + mold\"},\"ls0\":{\"title\":\"LS 0\"},\"soundfield\":{\"title\":\"LS 45\"},\"ls90\":{\"title\":\"LS 90\"},\"abrehl\":{\"title\":\"ABR (eHL)\"},\"abrnhl\":{\"title\":\"ABR (nHL)\"}}},\"binaural\":{\"title\":\"Binaural\",\"data\":{\"no\":{\"title\":\"No\"}}},\"languagetype\":{\"title\":\"languagetype\",\"data\":{\"nontonal\":{\"title\":\"Non tonal\"}}}}},\"nal-nl1\":{\"title\":\"NAL-NL1\",\"data\":{\"hltransducer\":{\"title\":\"HL transducer\",\"data\":{\"headphone\":{\"title\":\"Headphone\"},\"insertfoam\":{\"title\":\"Insert + foam\"},\"insertmold\":{\"title\":\"Insert + mold\"},\"ls0\":{\"title\":\"LS 0\"},\"soundfield\":{\"title\":\"LS 45\"},\"ls90\":{\"title\":\"LS 90\"}}},\"binaural\":{\"title\":\"Binaural\",\"data\":{\"no\":{\"title\":\"No\"},\"yes\":{\"title\":\"Yes\"}}},\"languagetype\":{\"title\":\"languagetype\",\"data\":{\"nontonal\":{\"title\":\"Non tonal\"}}}}},\"nal-nl2\":{\"title\":\"NAL-NL2\",\"data\":{\"hltransducer\":{\"title\":\"HL transducer\",\"data\":{\"headphone\":{\"title\":\"Headphone\"},\"insertfoam\":{\"title\":\"Insert + foam\"},\"soundfield\":{\"title\":\"LS 45\"}}},\"binaural\":{\"title\":\"Binaural\",\"data\":{\"no\":{\"title\":\"No\"},\"yes\":{\"title\":\"Yes\"}}},\"languagetype\":{\"title\":\"languagetype\",\"data\":{\"nontonal\":{\"title\":\"Non tonal\"},\"tonal\":{\"title\":\"Tonal\"}}}}},\"none\":{\"title\":\"None\",\"data\":{\"hltransducer\":{\"title\":\"HL transducer\",\"data\":{\"headphone\":{\"title\":\"Headphone\"},\"insertfoam\":{\"title\":\"Insert + foam\"},\"insertmold\":{\"title\":\"Insert + mold\"},\"ls0\":{\"title\":\"LS 0\"},\"soundfield\":{\"title\":\"LS 45\"},\"ls90\":{\"title\":\"LS 90\"}}},\"binaural\":{\"title\":\"Binaural\",\"data\":{\"no\":{\"title\":\"No\"},\"yes\":{\"title\":\"Yes\"}}},\"languagetype\":{\"title\":\"languagetype\",\"data\":{\"nontonal\":{\"title\":\"Non tonal\"}}}}}}},\"stimuli\":{\"title\":\"stimuli\",\"data\":{\"mpo\":{\"title\":\"MPO\",\"data\":{\"level\":{\"title\":\"Level\",\"data\":{\"90\":{\"title\":\"90\"}}},\"calibrated\":0}},\"speech-wbcarrots\":{\"title\":\"Speech-std(F)\",\"data\":{\"level\":{\"title\":\"Level\",\"data\":{\"soft50\":{\"title\":\"Soft (50)\"},\"soft55\":{\"title\":\"Soft (55)\"},\"avg60\":{\"title\":\"Avg (60)\"},\"avg65\":{\"title\":\"Avg (65)\"},\"avg70\":{\"title\":\"Avg (70)\"},\"loud75\":{\"title\":\"Loud (75)\"},\"loud80\":{\"title\":\"Loud (80)\"}}},\"calibrated\":1}},\"speech-wbear\":{\"title\":\"Speech-std(M)\",\"data\":{\"level\":{\"title\":\"Level\",\"data\":{\"soft50\":{\"title\":\"Soft (50)\"},\"soft55\":{\"title\":\"Soft (55)\"},\"avg60\":{\"title\":\"Avg (60)\"},\"avg65\":{\"title\":\"Avg (65)\"},\"avg70\":{\"title\":\"Avg (70)\"},\"loud75\":{\"title\":\"Loud (75)\"},\"loud80\":{\"title\":\"Loud (80)\"}}},\"calibrated\":1}},\"speech-ists\":{\"title\":\"Speech-ISTS\",\"data\":{\"level\":{\"title\":\"Level\",\"data\":{\"soft50\":{\"title\":\"Soft (50)\"},\"soft55\":{\"title\":\"Soft (55)\"},\"avg60\":{\"title\":\"Avg (60)\"},\"avg65\":{\"title\":\"Avg (65)\"},\"avg70\":{\"title\":\"Avg (70)\"},\"loud75\":{\"title\":\"Loud (75)\"},\"loud80\":{\"title\":\"Loud (80)\"}}},\"calibrated\":1}},\"speech-fr\":{\"title\":\"Speech(fr)\",\"data\":{\"level\":{\"title\":\"Level\",\"data\":{\"soft50\":{\"title\":\"Soft (50)\"},\"soft55\":{\"title\":\"Soft (55)\"},\"avg60\":{\"title\":\"Avg (60)\"},\"avg65\":{\"title\":\"Avg (65)\"},\"avg70\":{\"title\":\"Avg (70)\"},\"loud75\":{\"title\":\"Loud (75)\"},\"loud80\":{\"title\":\"Loud (80)\"}}},\"calibrated\":1}},\"speech-de\":{\"title\":\"Speech(de)\",\"data\":{\"level\":{\"title\":\"Level\",\"data\":{\"soft50\":{\"title\":\"Soft (50)\"},\"soft55\":{\"title\":\"Soft (55)\"},\"avg60\":{\"title\":\"Avg (60)\"},\"avg65\":{\"title\":\"Avg (65)\"},\"avg70\":{\"title\":\"Avg (70)\"},\"loud75\":{\"title\":\"Loud (75)\"},\"loud80\":{\"title\":\"Loud (80)\"}}},\"calibrated\":1}},\"speech-es\":{\"title\":\"Speech(es)\",\"data\":{\"level\":{\"title\":\"Level\",\"data\":{\"soft50\":{\"title\":\"Soft (50)\"},\"soft55\":{\"title\":\"Soft (55)\"},\"avg60\":{\"title\":\"Avg (60)\"},\"avg65\":{\"title\":\"Avg (65)\"},\"avg70\":{\"title\":\"Avg (70)\"},\"loud75\":{\"title\":\"Loud (75)\"},\"loud80\":{\"title\":\"Loud (80)\"}}},\"calibrated\":1}},\"speech-ptbr\":{\"title\":\"Speech(pt-BR)\",\"data\":{\"level\":{\"title\":\"Level\",\"data\":{\"soft50\":{\"title\":\"Soft (50)\"},\"soft55\":{\"title\":\"Soft (55)\"},\"avg60\":{\"title\":\"Avg (60)\"},\"avg65\":{\"title\":\"Avg (65)\"},\"avg70\":{\"title\":\"Avg (70)\"},\"loud75\":{\"title\":\"Loud (75)\"},\"loud80\":{\"title\":\"Loud (80)\"}}},\"calibrated\":1}},\"speech-cmn\":{\"title\":\"Speech(cmn)\",\"data\":{\"level\":{\"title\":\"Level\",\"data\":{\"soft50\":{\"title\":\"Soft (50)\"},\"soft55\":{\"title\":\"Soft (55)\"},\"avg60\":{\"title\":\"Avg (60)\"},\"avg65\":{\"title\":\"Avg (65)\"},\"avg70\":{\"title\":\"Avg (70)\"},\"loud75\":{\"title\":\"Loud (75)\"},\"loud80\":{\"title\":\"Loud (80)\"}}},\"calibrated\":1}},\"speech-yue\":{\"title\":\"Speech(yue)\",\"data\":{\"level\":{\"title\":\"Level\",\"data\":{\"soft50\":{\"title\":\"Soft (50)\"},\"soft55\":{\"title\":\"Soft (55)\"},\"avg60\":{\"title\":\"Avg (60)\"},\"avg65\":{\"title\":\"Avg (65)\"},\"avg70\":{\"title\":\"Avg (70)\"},\"loud75\":{\"title\":\"Loud (75)\"},\"loud80\":{\"title\":\"Loud (80)\"}}},\"calibrated\":1}},\"speech-ko\":{\"title\":\"Speech(ko)\",\"data\":{\"level\":{\"title\":\"Level\",\"data\":{\"soft50\":{\"title\":\"Soft (50)\"},\"soft55\":{\"title\":\"Soft (55)\"},\"avg60\":{\"title\":\"Avg (60)\"},\"avg65\":{\"title\":\"Avg (65)\"},\"avg70\":{\"title\":\"Avg (70)\"},\"loud75\":{\"title\":\"Loud (75)\"},\"loud80\":{\"title\":\"Loud (80)\"}}},\"calibrated\":1}},\"noise\":{\"title\":\"Pink noise\",\"data\":{\"level\":{\"title\":\"Level\",\"data\":{\"50\":{\"title\":\"50\"},\"55\":{\"title\":\"55\"},\"60\":{\"title\":\"60\"},\"65\":{\"title\":\"65\"},\"70\":{\"title\":\"70\"},\"75\":{\"title\":\"75\"},\"80\":{\"title\":\"80\"}}},\"calibrated\":0}}}},\"instruments\":{\"title\":\"instruments\",\"data\":{\"rite\":{\"title\":\"RITE\",\"data\":{\"venting\":{\"title\":\"venting\",\"data\":{\"occluding\":{\"title\":\"Occluding\"}}}}},\"bteha2\":{\"title\":\"BTE + HA-4\",\"data\":{\"venting\":{\"title\":\"venting\",\"data\":{\"occluding\":{\"title\":\"Occluding\"}}}}},\"bteha1\":{\"title\":\"BTE + mold\",\"data\":{\"venting\":{\"title\":\"venting\",\"data\":{\"occluding\":{\"title\":\"Occluding\"}}}}},\"ite\":{\"title\":\"ITE\",\"data\":{\"venting\":{\"title\":\"venting\",\"data\":{\"occluding\":{\"title\":\"Occluding\"}}}}},\"itc\":{\"title\":\"ITC\",\"data\":{\"venting\":{\"title\":\"venting\",\"data\":{\"occluding\":{\"title\":\"Occluding\"}}}}},\"cic\":{\"title\":\"CIC\",\"data\":{\"venting\":{\"title\":\"venting\",\"data\":{\"occluding\":{\"title\":\"Occluding\"}}}}},\"cic_s\":{\"title\":\"CIC-shallow\",\"data\":{\"venting\":{\"title\":\"venting\",\"data\":{\"occluding\":{\"title\":\"Occluding\"}}}}},\"cros\":{\"title\":\"CROS\",\"data\":{\"venting\":{\"title\":\"venting\",\"data\":{\"occluding\":{\"title\":\"Occluding\"}}}}},\"body\":{\"title\":\"Body\",\"data\":{\"venting\":{\"title\":\"venting\",\"data\":{\"occluding\":{\"title\":\"Occluding\"}}}}}}},\"recd\":{\"title\":\"RECD\",\"data\":{\"recdtype\":{\"title\":\"recdtype\",\"data\":{\"ha1recd\":{\"title\":\"HA-1 RECD\"},\"ha2recd\":{\"title\":\"HA-2 RECD\"},\"wrecd\":{\"title\":\"WRECD\"}}},\"recdearpiece\":{\"title\":\"recdearpiece\",\"data\":{\"foamtip\":{\"title\":\"Foam tip\"},\"earmold\":{\"title\":\"Earmold\"}}}}}},\"id\":\"appConfigs\"}";
            }
            else
            {
                // Mode list for all other equipment. It has the same modes and tests as VF2, but
                // only the single presentation and only the left and right sides, so _sides ends
                // with two entries instead of three.
                strModes = "{\"jsonrpc\":\"2.0\",\"result\":{\"modes\":{\"title\":\"modes\",\"data\":{\"rem\":{\"title\":\"On-ear\"},\"srem\":{\"title\":\"Test box\"}}},\"presentations\":{\"title\":\"presentations\",\"data\":{\"single\":{\"title\":\"Single view\"}}},\"sides\":{\"title\":\"sides\",\"data\":{\"left\":{\"title\":\"Left\"},\"right\":{\"title\":\"Right\"}}},\"tests\":{\"title\":\"Tests\",\"data\":{\"1\":{\"title\":\"1\"},\"2\":{\"title\":\"2\"},\"3\":{\"title\":\"3\"},\"4\":{\"title\":\"4\"}}}},\"id\":\"appInfo\"}";
                // rem document for other equipment. It has the same five targets as VF2 with
                // "Insert+Foam" style transducer titles, but only five stimuli: mpo,
                // speech-carrots, speech-ear, speech-ists and noise. Their levels stop at 75, and
                // the RECD type titles simply repeat their keys.
                strTargetswResult = "{\"jsonrpc\":\"2.0\",\"result\":{\"targets\":{\"title\":\"Targets\",\"data\":{\"dsladult\":{\"title\":\"DSL adult\",\"data\":{\"hltransducer\":{\"title\":\"HL transducer\",\"data\":{\"headphone\":{\"title\":\"Headphone\"},\"insertfoam\":{\"title\":\"Insert+Foam\"},\"insertmold\":{\"title\":\"Insert+Mold\"},\"ls0\":{\"title\":\"LS 0\"},\"soundfield\":{\"title\":\"LS 45\"},\"ls90\":{\"title\":\"LS 90\"},\"abrehl\":{\"title\":\"ABR (eHL)\"},\"abrnhl\":{\"title\":\"ABR (nHL)\"}}},\"binaural\":{\"title\":\"Binaural\",\"data\":{\"no\":{\"title\":\"No\"},\"yes\":{\"title\":\"Yes\"}}},\"languagetype\":{\"title\":\"languagetype\",\"data\":{\"nontonal\":{\"title\":\"Non tonal\"}}}}},\"dslchild\":{\"title\":\"DSL child\",\"data\":{\"hltransducer\":{\"title\":\"HL transducer\",\"data\":{\"headphone\":{\"title\":\"Headphone\"},\"insertfoam\":{\"title\":\"Insert+Foam\"},\"insertmold\":{\"title\":\"Insert+Mold\"},\"ls0\":{\"title\":\"LS 0\"},\"soundfield\":{\"title\":\"LS 45\"},\"ls90\":{\"title\":\"LS 90\"},\"abrehl\":{\"title\":\"ABR (eHL)\"},\"abrnhl\":{\"title\":\"ABR (nHL)\"}}},\"binaural\":{\"title\":\"Binaural\",\"data\":{\"no\":{\"title\":\"No\"}}},\"languagetype\":{\"title\":\"languagetype\",\"data\":{\"nontonal\":{\"title\":\"Non tonal\"}}}}},\"nal-nl1\":{\"title\":\"NAL-NL1\",\"data\":{\"hltransducer\":{\"title\":\"HL transducer\",\"data\":{\"headphone\":{\"title\":\"Headphone\"},\"insertfoam\":{\"title\":\"Insert+Foam\"},\"insertmold\":{\"title\":\"Insert+Mold\"},\"ls0\":{\"title\":\"LS 0\"},\"soundfield\":{\"title\":\"LS 45\"},\"ls90\":{\"title\":\"LS 90\"}}},\"binaural\":{\"title\":\"Binaural\",\"data\":{\"no\":{\"title\":\"No\"},\"yes\":{\"title\":\"Yes\"}}},\"languagetype\":{\"title\":\"languagetype\",\"data\":{\"nontonal\":{\"title\":\"Non tonal\"}}}}},\"nal-nl2\":{\"title\":\"NAL-NL2\",\"data\":{\"hltransducer\":{\"title\":\"HL transducer\",\"data\":{\"headphone\":{\"title\":\"Headphone\"},\"insertfoam\":{\"title\":\"Insert+Foam\"},\"soundfield\":{\"title\":\"LS 45\"}}},\"binaural\":{\"title\":\"Binaural\",\"data\":{\"no\":{\"title\":\"No\"},\"yes\":{\"title\":\"Yes\"}}},\"languagetype\":{\"title\":\"languagetype\",\"data\":{\"nontonal\":{\"title\":\"Non tonal\"},\"tonal\":{\"title\":\"Tonal\"}}}}},\"none\":{\"title\":\"None\",\"data\":{\"hltransducer\":{\"title\":\"HL transducer\",\"data\":{\"headphone\":{\"title\":\"Headphone\"},\"insertfoam\":{\"title\":\"Insert+Foam\"},\"insertmold\":{\"title\":\"Insert+Mold\"},\"ls0\":{\"title\":\"LS 0\"},\"soundfield\":{\"title\":\"LS 45\"},\"ls90\":{\"title\":\"LS 90\"}}},\"binaural\":{\"title\":\"Binaural\",\"data\":{\"no\":{\"title\":\"No\"},\"yes\":{\"title\":\"Yes\"}}},\"languagetype\":{\"title\":\"languagetype\",\"data\":{\"nontonal\":{\"title\":\"Non tonal\"}}}}}}},\"stimuli\":{\"title\":\"stimuli\",\"data\":{\"mpo\":{\"title\":\"MPO\",\"data\":{\"level\":{\"title\":\"Level\",\"data\":{\"85\":{\"title\":\"85\"}}},\"calibrated\":0}},\"speech-carrots\":{\"title\":\"Speech-std(1)\",\"data\":{\"level\":{\"title\":\"Level\",\"data\":{\"soft50\":{\"title\":\"Soft (50)\"},\"soft55\":{\"title\":\"Soft (55)\"},\"avg60\":{\"title\":\"Avg (60)\"},\"avg65\":{\"title\":\"Avg (65)\"},\"avg70\":{\"title\":\"Avg (70)\"},\"loud75\":{\"title\":\"Loud (75)\"}}},\"calibrated\":1}},\"speech-ear\":{\"title\":\"Speech-std(2)\",\"data\":{\"level\":{\"title\":\"Level\",\"data\":{\"soft50\":{\"title\":\"Soft (50)\"},\"soft55\":{\"title\":\"Soft (55)\"},\"avg60\":{\"title\":\"Avg (60)\"},\"avg65\":{\"title\":\"Avg (65)\"},\"avg70\":{\"title\":\"Avg (70)\"},\"loud75\":{\"title\":\"Loud (75)\"}}},\"calibrated\":1}},\"speech-ists\":{\"title\":\"Speech-ISTS\",\"data\":{\"level\":{\"title\":\"Level\",\"data\":{\"soft50\":{\"title\":\"Soft (50)\"},\"soft55\":{\"title\":\"Soft (55)\"},\"avg60\":{\"title\":\"Avg (60)\"},\"avg65\":{\"title\":\"Avg (65)\"},\"avg70\":{\"title\":\"Avg (70)\"},\"loud75\":{\"title\":\"Loud (75)\"}}},\"calibrated\":1}},\"noise\":{\"title\":\"Pink noise\",\"data\":{\"level\":{\"title\":\"Level\",\"data\":{\"50\":{\"title\":\"50\"},\"55\":{\"title\":\"55\"},\"60\":{\"title\":\"60\"},\"65\":{\"title\":\"65\"},\"70\":{\"title\":\"70\"},\"75\":{\"title\":\"75\"}}},\"calibrated\":0}}}},\"instruments\":{\"title\":\"instruments\",\"data\":{\"rite\":{\"title\":\"RITE\",\"data\":{\"venting\":{\"title\":\"venting\",\"data\":{\"occluding\":{\"title\":\"occluding\"},\"open\":{\"title\":\"Open\"}}}}},\"bte\":{\"title\":\"BTE\",\"data\":{\"venting\":{\"title\":\"venting\",\"data\":{\"occluding\":{\"title\":\"occluding\"},\"open\":{\"title\":\"Open\"}}}}},\"ite\":{\"title\":\"ITE\",\"data\":{\"venting\":{\"title\":\"venting\",\"data\":{\"occluding\":{\"title\":\"occluding\"},\"open\":{\"title\":\"Open\"}}}}},\"itc\":{\"title\":\"ITC\",\"data\":{\"venting\":{\"title\":\"venting\",\"data\":{\"occluding\":{\"title\":\"occluding\"}}}}},\"cic\":{\"title\":\"CIC\",\"data\":{\"venting\":{\"title\":\"venting\",\"data\":{\"occluding\":{\"title\":\"occluding\"}}}}},\"cic_s\":{\"title\":\"CIC-shallow\",\"data\":{\"venting\":{\"title\":\"venting\",\"data\":{\"occluding\":{\"title\":\"occluding\"}}}}},\"cros\":{\"title\":\"CROS\",\"data\":{\"venting\":{\"title\":\"venting\",\"data\":{\"occluding\":{\"title\":\"occluding\"}}}}},\"body\":{\"title\":\"Body\",\"data\":{\"venting\":{\"title\":\"venting\",\"data\":{\"occluding\":{\"title\":\"occluding\"}}}}}}},\"recd\":{\"title\":\"RECD\",\"data\":{\"recdtype\":{\"title\":\"recdtype\",\"data\":{\"ha1recd\":{\"title\":\"ha1recd\"},\"ha2recd\":{\"title\":\"ha2recd\"},\"wrecd\":{\"title\":\"wrecd\"}}},\"recdearpiece\":{\"title\":\"recdearpiece\",\"data\":{\"foamtip\":{\"title\":\"Foam tip\"},\"earmold\":{\"title\":\"Earmold\"}}}}}},\"id\":\"appConfigs\"}";
                // srem document for other equipment. It is like the rem one, but MPO has level 90
                // and there are nine occluding-only instruments, with bteha2 titled "BTE + HA-2"
                // here rather than the VF2 title.
                strTargetswoResult = "{\"jsonrpc\":\"2.0\",\"result\":{\"targets\":{\"title\":\"Targets\",\"data\":{\"dsladult\":{\"title\":\"DSL adult\",\"data\":{\"hltransducer\":{\"title\":\"HL transducer\",\"data\":{\"headphone\":{\"title\":\"Headphone\"},\"insertfoam\":{\"title\":\"Insert+Foam\"},\"insertmold\":{\"title\":\"Insert+Mold\"},\"ls0\":{\"title\":\"LS 0\"},\"soundfield\":{\"title\":\"LS 45\"},\"ls90\":{\"title\":\"LS 90\"},\"abrehl\":{\"title\":\"ABR (eHL)\"},\"abrnhl\":{\"title\":\"ABR (nHL)\"}}},\"binaural\":{\"title\":\"Binaural\",\"data\":{\"no\":{\"title\":\"No\"},\"yes\":{\"title\":\"Yes\"}}},\"languagetype\":{\"title\":\"languagetype\",\"data\":{\"nontonal\":{\"title\":\"Non tonal\"}}}}},\"dslchild\":{\"title\":\"DSL child\",\"data\":{\"hltransducer\":{\"title\":\"HL transducer\",\"data\":{\"headphone\":{\"title\":\"Headphone\"},\"insertfoam\":{\"title\":\"Insert+Foam\"},\"insertmold\":{\"title\":\"Insert+Mold\"},\"ls0\":{\"title\":\"LS 0\"},\"soundfield\":{\"title\":\"LS 45\"},\"ls90\":{\"title\":\"LS 90\"},\"abrehl\":{\"title\":\"ABR (eHL)\"},\"abrnhl\":{\"title\":\"ABR (nHL)\"}}},\"binaural\":{\"title\":\"Binaural\",\"data\":{\"no\":{\"title\":\"No\"}}},\"languagetype\":{\"title\":\"languagetype\",\"data\":{\"nontonal\":{\"title\":\"Non tonal\"}}}}},\"nal-nl1\":{\"title\":\"NAL-NL1\",\"data\":{\"hltransducer\":{\"title\":\"HL transducer\",\"data\":{\"headphone\":{\"title\":\"Headphone\"},\"insertfoam\":{\"title\":\"Insert+Foam\"},\"insertmold\":{\"title\":\"Insert+Mold\"},\"ls0\":{\"title\":\"LS 0\"},\"soundfield\":{\"title\":\"LS 45\"},\"ls90\":{\"title\":\"LS 90\"}}},\"binaural\":{\"title\":\"Binaural\",\"data\":{\"no\":{\"title\":\"No\"},\"yes\":{\"title\":\"Yes\"}}},\"languagetype\":{\"title\":\"languagetype\",\"data\":{\"nontonal\":{\"title\":\"Non tonal\"}}}}},\"nal-nl2\":{\"title\":\"NAL-NL2\",\"data\":{\"hltransducer\":{\"title\":\"HL transducer\",\"data\":{\"headphone\":{\"title\":\"Headphone\"},\"insertfoam\":{\"title\":\"Insert+Foam\"},\"soundfield\":{\"title\":\"LS 45\"}}},\"binaural\":{\"title\":\"Binaural\",\"data\":{\"no\":{\"title\":\"No\"},\"yes\":{\"title\":\"Yes\"}}},\"languagetype\":{\"title\":\"languagetype\",\"data\":{\"nontonal\":{\"title\":\"Non tonal\"},\"tonal\":{\"title\":\"Tonal\"}}}}},\"none\":{\"title\":\"None\",\"data\":{\"hltransducer\":{\"title\":\"HL transducer\",\"data\":{\"headphone\":{\"title\":\"Headphone\"},\"insertfoam\":{\"title\":\"Insert+Foam\"},\"insertmold\":{\"title\":\"Insert+Mold\"},\"ls0\":{\"title\":\"LS 0\"},\"soundfield\":{\"title\":\"LS 45\"},\"ls90\":{\"title\":\"LS 90\"}}},\"binaural\":{\"title\":\"Binaural\",\"data\":{\"no\":{\"title\":\"No\"},\"yes\":{\"title\":\"Yes\"}}},\"languagetype\":{\"title\":\"languagetype\",\"data\":{\"nontonal\":{\"title\":\"Non tonal\"}}}}}}},\"stimuli\":{\"title\":\"stimuli\",\"data\":{\"mpo\":{\"title\":\"MPO\",\"data\":{\"level\":{\"title\":\"Level\",\"data\":{\"90\":{\"title\":\"90\"}}},\"calibrated\":0}},\"speech-carrots\":{\"title\":\"Speech-std(1)\",\"data\":{\"level\":{\"title\":\"Level\",\"data\":{\"soft50\":{\"title\":\"Soft (50)\"},\"soft55\":{\"title\":\"Soft (55)\"},\"avg60\":{\"title\":\"Avg (60)\"},\"avg65\":{\"title\":\"Avg (65)\"},\"avg70\":{\"title\":\"Avg (70)\"},\"loud75\":{\"title\":\"Loud (75)\"}}},\"calibrated\":1}},\"speech-ear\":{\"title\":\"Speech-std(2)\",\"data\":{\"level\":{\"title\":\"Level\",\"data\":{\"soft50\":{\"title\":\"Soft (50)\"},\"soft55\":{\"title\":\"Soft (55)\"},\"avg60\":{\"title\":\"Avg (60)\"},\"avg65\":{\"title\":\"Avg (65)\"},\"avg70\":{\"title\":\"Avg (70)\"},\"loud75\":{\"title\":\"Loud (75)\"}}},\"calibrated\":1}},\"speech-ists\":{\"title\":\"Speech-ISTS\",\"data\":{\"level\":{\"title\":\"Level\",\"data\":{\"soft50\":{\"title\":\"Soft (50)\"},\"soft55\":{\"title\":\"Soft (55)\"},\"avg60\":{\"title\":\"Avg (60)\"},\"avg65\":{\"title\":\"Avg (65)\"},\"avg70\":{\"title\":\"Avg (70)\"},\"loud75\":{\"title\":\"Loud (75)\"}}},\"calibrated\":1}},\"noise\":{\"title\":\"Pink noise\",\"data\":{\"level\":{\"title\":\"Level\",\"data\":{\"50\":{\"title\":\"50\"},\"55\":{\"title\":\"55\"},\"60\":{\"title\":\"60\"},\"65\":{\"title\":\"65\"},\"70\":{\"title\":\"70\"},\"75\":{\"title\":\"75\"}}},\"calibrated\":0}}}},\"instruments\":{\"title\":\"instruments\",\"data\":{\"rite\":{\"title\":\"RITE\",\"data\":{\"venting\":{\"title\":\"venting\",\"data\":{\"occluding\":{\"title\":\"occluding\"}}}}},\"bteha2\":{\"title\":\"BTE + HA-2\",\"data\":{\"venting\":{\"title\":\"venting\",\"data\":{\"occluding\":{\"title\":\"occluding\"}}}}},\"bteha1\":{\"title\":\"BTE + mold\",\"data\":{\"venting\":{\"title\":\"venting\",\"data\":{\"occluding\":{\"title\":\"occluding\"}}}}},\"ite\":{\"title\":\"ITE\",\"data\":{\"venting\":{\"title\":\"venting\",\"data\":{\"occluding\":{\"title\":\"occluding\"}}}}},\"itc\":{\"title\":\"ITC\",\"data\":{\"venting\":{\"title\":\"venting\",\"data\":{\"occluding\":{\"title\":\"occluding\"}}}}},\"cic\":{\"title\":\"CIC\",\"data\":{\"venting\":{\"title\":\"venting\",\"data\":{\"occluding\":{\"title\":\"occluding\"}}}}},\"cic_s\":{\"title\":\"CIC-shallow\",\"data\":{\"venting\":{\"title\":\"venting\",\"data\":{\"occluding\":{\"title\":\"occluding\"}}}}},\"cros\":{\"title\":\"CROS\",\"data\":{\"venting\":{\"title\":\"venting\",\"data\":{\"occluding\":{\"title\":\"occluding\"}}}}},\"body\":{\"title\":\"Body\",\"data\":{\"venting\":{\"title\":\"venting\",\"data\":{\"occluding\":{\"title\":\"occluding\"}}}}}}},\"recd\":{\"title\":\"RECD\",\"data\":{\"recdtype\":{\"title\":\"recdtype\",\"data\":{\"ha1recd\":{\"title\":\"ha1recd\"},\"ha2recd\":{\"title\":\"ha2recd\"},\"wrecd\":{\"title\":\"wrecd\"}}},\"recdearpiece\":{\"title\":\"recdearpiece\",\"data\":{\"foamtip\":{\"title\":\"Foam tip\"},\"earmold\":{\"title\":\"Earmold\"}}}}}},\"id\":\"appConfigs\"}";
            }

            // Parsed once. Its modes drive the outer loop, and its sides and tests are read only
            // after that loop has finished.
            JObject objAppInfo = JObject.Parse(strModes);

            // Gains one Mode per entry under modes, in JSON order: rem first, then srem.
            List<IMode> objModeList = new List<IMode>();
            // Filled from the tests section after the mode loop. Like the sides, it applies to the
            // configuration as a whole, not to each mode.
            List<ITestNumber> objTestNumberList = new List<ITestNumber>();

            // _sides is given a new list rather than cleared, so a list obtained from an earlier
            // call keeps its old contents. The new list stays empty until the loop over sides near
            // the end.
            _sides = new List<ISide>();

            // Enumerating a JObject yields its JProperty children in document order, and that
            // order carries straight into objModeList.
            foreach (JToken objMode in objAppInfo["result"]["modes"]["data"])
            {
                // The cast holds because every child of a JObject is a JProperty. If a "data"
                // value were written as an array instead, this cast and the similar ones below
                // would throw InvalidCastException.
                JProperty objModeProperty = (JProperty)objMode;

                // These five lists are allocated for each mode, so rem and srem never share item
                // objects, even where their JSON entries are identical.
                List<IInstrument> objInstrumentList = new List<IInstrument>();
                List<IStimulus> objStimulusList = new List<IStimulus>();
                List<ITarget> objTargetList = new List<ITarget>();
                List<IRECDType> objRECDTypeList = new List<IRECDType>();
                List<IRECDEarpiece> objRECDEarpieceList = new List<IRECDEarpiece>();

                // Stays empty unless the mode key matches one of the two names tested below.
                string strTarget = "";
                // The mode key chooses the document: rem reads strTargetswResult and srem reads
                // strTargetswoResult. With any other key strTarget stays empty and JObject.Parse
                // throws, so a mode added to the mode string also needs a branch here.
                if (objModeProperty.Name == "rem")
                {
                    strTarget = strTargetswResult ;
                }
                if (objModeProperty.Name == "srem")
                {
                    strTarget = strTargetswoResult ;
                }

                // Parsed again on each pass of the mode loop, so each mode walks its own
                // independent token tree.
                JObject objAppConfigs = JObject.Parse(strTarget);

                // Instruments are read first, each with its venting choices. For example, rite in
                // the rem document becomes Instrument("rite", "RITE") with ventings occluding and
                // open, while in srem it has occluding only.
                foreach (JToken objInstrument in objAppConfigs["result"]["instruments"]["data"])
                {
                    // The property name, such as cic_s, becomes the instrument's name, and its
                    // title, such as CIC-shallow, becomes the display text.
                    JProperty objInstrumentProperty = (JProperty)objInstrument;

                    // Allocated for each instrument so that every Instrument holds its own venting
                    // list.
                    List<IVenting> objVentingList = new List<IVenting>();
                    // Reads data.venting.data through the indexer chain. Every instrument in the
                    // shown strings has a venting key. An entry without one would make an indexer
                    // return null, and the next lookup would then throw NullReferenceException.
                    foreach (JToken objVenting in objInstrumentProperty.Value["data"]["venting"]["data"])
                    {
                        JProperty objVentingProperty = (JProperty)objVenting;
                        // Example: the key occluding gives the title "Occluding" for VF2 and
                        // "occluding" for other equipment, while the name stays the same.
                        IVenting objVentingItem = new Gallavia.Speechmap.Venting(objVentingProperty.Name, objVentingProperty.Value["title"].ToString());
                        objVentingList.Add(objVentingItem);
                    }
                    // The venting list must be complete before this constructor runs, because it
                    // is passed in here.
                    IInstrument objInstrumentItem = new Gallavia.Speechmap.Instrument(objInstrumentProperty.Name, objInstrumentProperty.Value["title"].ToString(), objVentingList);
                    objInstrumentList.Add(objInstrumentItem);
                }

                // Stimuli are read next. Each entry holds a level list and, beside it inside data,
                // the calibrated flag that the filter below reads.
                foreach (JToken objStimulus in objAppConfigs["result"]["stimuli"]["data"])
                {
                    JProperty objStimulusProperty = (JProperty)objStimulus;

                    // A new level list for each stimulus, so stimuli never share Level objects.
                    List<ILevel> objLevelList = new List<ILevel>();
                    
                    // Levels keep JSON order from soft to loud. For example, speech-ists in the
                    // other-equipment rem document gives six levels, soft50 through loud75, while
                    // VF2 adds loud80 for seven.
                    foreach (JToken objLevel in objStimulusProperty.Value["data"]["level"]["data"])
                    {
                        JProperty objLevelProperty = (JProperty)objLevel;
                        // Example: the key avg65 becomes Level("avg65", "Avg (65)"). For noise the
                        // key and title are both the bare number, such as "65".
                        ILevel objLevelItem = new Gallavia.Speechmap.Level(objLevelProperty.Name, objLevelProperty.Value["title"].ToString());
                        objLevelList.Add(objLevelItem);
                    }
                    
                    // The Stimulus is built before the filter decides on it. A rejected one is
                    // simply never added to the mode's list.
                    IStimulus objStimulusItem = new Gallavia.Speechmap.Stimulus(objStimulusProperty.Name, objStimulusProperty.Value["title"].ToString(), objLevelList);
                    Boolean boolValid = true;
                    // Without the flag, every stimulus is kept, MPO and pink noise included.
                    if (showCalibratedSpeechOnly)
                    {
                        // calibrated is compared as text: the JSON integer 1 prints as "1" and 0
                        // as "0". Example: the other-equipment document has mpo 0, speech-carrots
                        // 1, speech-ear 1, speech-ists 1 and noise 0, so three stimuli remain, and
                        // VF2 keeps ten of twelve. An entry without calibrated would throw
                        // NullReferenceException here, but only while filtering.
                        if (objStimulusProperty.Value["data"]["calibrated"].ToString()!="1")
                        {
                            boolValid = false;
                        }
                    }
                    // The filter only ever clears boolValid, so with the flag off this test always
                    // passes.
                    if(boolValid)
                    {
                        objStimulusList.Add(objStimulusItem);
                    }
                    
                }

                // Each target gathers three option lists: transducers, language types and binaural
                // choices. These are read by fixed key rather than by iterating data, so all three
                // keys must be present in every target entry.
                foreach (JToken objTarget in objAppConfigs["result"]["targets"]["data"])
                {
                    // The target key, such as nal-nl1, becomes the name, and "NAL-NL1" becomes the
                    // title.
                    JProperty objTargetProperty = (JProperty)objTarget;

                    // Fresh option lists for each target, so targets never share item objects.
                    List<ITransducer> objTransducerList = new List<ITransducer>();
                    List<ILanguageType> objLanguageTypeList = new List<ILanguageType>();
                    List<IBinaural> objBinauralList = new List<IBinaural>();

                    // Example: nal-nl2 gives three transducers (headphone, insertfoam,
                    // soundfield), the dsl targets give eight, and nal-nl1 and none give six.
                    foreach (JToken objHLTransducer in objTargetProperty.Value["data"]["hltransducer"]["data"])
                    {
                        JProperty objHLTransducerProperty = (JProperty)objHLTransducer;
                        // The key soundfield is titled "LS 45", so the name and the shown text of
                        // a transducer can differ.
                        ITransducer objHLTransducerItem = new Gallavia.Speechmap.Transducer(objHLTransducerProperty.Name, objHLTransducerProperty.Value["title"].ToString());
                        objTransducerList.Add(objHLTransducerItem);
                    }

                    // Only nal-nl2 lists tonal next to nontonal. Every other target ends up with a
                    // single language type.
                    foreach (JToken objLanguageType in objTargetProperty.Value["data"]["languagetype"]["data"])
                    {
                        JProperty objLanguageTypeProperty = (JProperty)objLanguageType;
                        ILanguageType objLanguageTypeItem = new Gallavia.Speechmap.LanguageType(objLanguageTypeProperty.Name, objLanguageTypeProperty.Value["title"].ToString());
                        objLanguageTypeList.Add(objLanguageTypeItem);
                    }

                    // dslchild offers only "no", while the other four targets offer "no" and
                    // "yes".
                    foreach (JToken objBinaural in objTargetProperty.Value["data"]["binaural"]["data"])
                    {
                        JProperty objBinauralProperty = (JProperty)objBinaural;
                        IBinaural objBinauralItem = new Gallavia.Speechmap.Binaural(objBinauralProperty.Name, objBinauralProperty.Value["title"].ToString());
                        objBinauralList.Add(objBinauralItem);
                    }

                    // The constructor takes transducers, language types and binaural choices in
                    // that order, which differs from the JSON order hltransducer, binaural,
                    // languagetype.
                    ITarget objTargetItem = new Gallavia.Speechmap.Target(objTargetProperty.Name, objTargetProperty.Value["title"].ToString(), objTransducerList, objLanguageTypeList, objBinauralList);
                    objTargetList.Add(objTargetItem);
                }

                // Unlike the other sections, recd is walked by child name: recdtype and
                // recdearpiece each fill their own list, and any other child under recd is skipped
                // without error.
                foreach (JToken objRECD in objAppConfigs["result"]["recd"]["data"])
                {
                    JProperty objRECDProperty = (JProperty)objRECD;

                    // Names are matched exactly and case-sensitively, so a child spelled
                    // differently would be ignored.
                    if (objRECDProperty.Name == "recdtype")
                    {
                        // Here "data" sits directly under recdtype, one level shallower than the
                        // venting or level walks. Example: ha1recd is titled "HA-1 RECD" for VF2
                        // and "ha1recd" otherwise.
                        foreach (JToken objRECDType in objRECDProperty.Value["data"])
                        {
                            JProperty objRECDTypeProperty = (JProperty)objRECDType;
                            IRECDType objRECDTypeItem = new Gallavia.Speechmap.RECDType(objRECDTypeProperty.Name, objRECDTypeProperty.Value["title"].ToString());
                            objRECDTypeList.Add(objRECDTypeItem);
                        }
                    }

                    // A separate if, not else-if; each child name can match at most one of the two
                    // tests anyway.
                    if (objRECDProperty.Name == "recdearpiece")
                    {
                        // Yields foamtip and earmold, titled "Foam tip" and "Earmold", in all four
                        // documents.
                        foreach (JToken objRECDEarpiece in objRECDProperty.Value["data"])
                        {
                            JProperty objRECDEarpieceProperty = (JProperty)objRECDEarpiece;
                            IRECDEarpiece objRECDEarpieceItem = new Gallavia.Speechmap.RECDEarpiece(objRECDEarpieceProperty.Name, objRECDEarpieceProperty.Value["title"].ToString());
                            objRECDEarpieceList.Add(objRECDEarpieceItem);
                        }
                    }

                }

                // The mode's title, such as "On-ear" or "Test box", comes from the mode string.
                // All five option lists come from the document that the mode key selected.
                IMode objModeItem = new Gallavia.Speechmap.Mode(objModeProperty.Name, objModeProperty.Value["title"].ToString(),
                    objInstrumentList, objStimulusList, objTargetList, objRECDTypeList, objRECDEarpieceList);
                // Only fully built modes are added, so any parse failure above leaves nothing
                // partial in objModeList.
                objModeList.Add(objModeItem);
            }


            // Sides are read only after every mode is built, into the fresh _sides list. They are
            // shared by the whole configuration, not held per mode.
            foreach (JToken objSide in objAppInfo["result"]["sides"]["data"])
            {
                JProperty objSideProperty = (JProperty)objSide;
                // Example: left becomes Side("left", "Left"). VF2 also yields both, titled "Both".
                ISide objSideItem = new Gallavia.Speechmap.Side(objSideProperty.Name, objSideProperty.Value["title"].ToString());
                _sides.Add(objSideItem);
            }

            // Tests 1 to 4 come from the mode string in both equipment branches, and their keys
            // and titles are the same digits.
            foreach (JToken objTestNumber in objAppInfo["result"]["tests"]["data"])
            {
                JProperty objTestNumberProperty = (JProperty)objTestNumber;
                ITestNumber objTestNumberItem = new Gallavia.Speechmap.TestNumber(objTestNumberProperty.Name, objTestNumberProperty.Value["title"].ToString());
                objTestNumberList.Add(objTestNumberItem);
            }

            // configs receives a SpeechmapConfigs built from the mode list, the _sides field and
            // the test list.
            configs = new Gallavia.Speechmap.SpeechmapConfigs(objModeList, _sides, objTestNumberList);

            // A second SpeechmapConfigs is built from the same three list objects, including the
            // _sides field, and passed to AppConfigs. Both instances therefore receive identical
            // list references as constructor arguments.
            AppConfigs(new Gallavia.Speechmap.SpeechmapConfigs(objModeList, _sides, objTestNumberList));

        }

    }
}
