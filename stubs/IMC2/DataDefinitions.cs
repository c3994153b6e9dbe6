// Stand-in for the office system's IMC2 data definitions (Himsa.IMC2.DataDefinitions), the host SDK's types that
// the real-ear measurement tools of part 096 (AutoRealEar/IMC) exchange with a measurement module through the
// office system's IMC server (131's IIMCServerEx). Outside code that can't be had: only the members the tools use,
// as plain data; the numbers are this stand-in's own. It is compiled into App beside the tools.
using System.Collections.Generic;

namespace Himsa.IMC2.DataDefinitions
{
    /// <summary>The result a measurement module gives a command. The spellings of the success result name one value.</summary>
    public enum IMC2RetParam
    {
        Ok = 0,
        Ng = 1,
        RetNotSupported = 2,
        RetParamFailure = 3,
        RetIncompatibleAmrpVersion = 4,
        REPLY_REJECTED = 5,
        Revised = 6,
        RetOK = Ok,
        RetSuccess = Ok,
        RetParamSuccess = Ok,
    }

    /// <summary>The commands a measurement module takes; both spellings of a command name one value.</summary>
    public enum IMCCommandEnum
    {
        ClearCurves = 1,
        CmdExecuteCompleteCalibration,
        CmdExecuteInSituCalibration,
        CmdExecuteProbes,
        CmdGetListOfSignals,
        CmdGetSupportedMeasurementTypes,
        CmdGetSystemPrepared,
        CmdGotoSystemUnPrepared,
        CmdSetMeasurementCalibrationMode,
        CmdStartAidedMeasurementPr,
        CmdStopMeasurement,
        GetMeasMode,
        GetMeasurementInProgress,
        SetMaximumSoundLevel,
        SetMeasurementConditions,
        StoreData,
        startInSitu,
        stopInSitu,
        CmdGotoSystemPrepared,
        setMeasurementConditions = SetMeasurementConditions,
    }

    /// <summary>What a module's data-ready message reports.</summary>
    public enum DataReadyType
    {
        Success,
        HeartBeat,
        DrDataPoints,
        DrError,
        DrProbeStatus,
        DrProbeStatusFinished,
        DrSystemPrepared,
        endInSitu,
        gotData,
        measuringInSitu,
        measuringViaCommand,
    }

    /// <summary>The SDK's error code type; the tools only name it in an alias.</summary>
    public enum IMCError
    {
    }

    public enum IMCErrorType

    {
        General,
        Information,
        BeyondOutputLimitation,
        FitInvalid,
        GoToPosition,
        IllegalIMC2Command,
        UnsuportedIMC2Command,
        InstFile,
        Interference,
        InternalMeasurement,
        OutputFile,
        UnknownUnitCommandError,
        UserCancelled,
    }

    public enum TSide
    {
        Left,
        Right,
        Both,
    }

    public enum TMeasurementIdentification
    {
        REAR,
        Noise,
        OtioAcousticsRealEar,
        Unit,
    }

    public enum TSignalType
    {
        AmbientNoise,
        Frog,
        Pulse,
        ReScanSSN,
        sensoVoiceSSN,
        reScanSSN = ReScanSSN,
    }

    public enum TVocalEffort
    {
        NotSet,
        None,
        NoSpeech,
        Normal,
        Loud,
    }

    public enum TCouplerType
    {
        Occlude,
    }

    public enum TMeasurementMode
    {
        OctavePoint,
    }

    public enum TMeasurementResolution
    {
        TenHz,
    }

    public enum TSignalOutput
    {
        FrontEarPhoneDriveCircuit,
    }

    public enum TReferenceMicrophonePosition
    {
        EarphoneReference,
    }

    public enum TAveragingType
    {
        ManualUntilStop,
    }

    public enum TCurveTypeCode
    {
        REUG,
        Aided,
        MPO,
        AidedCurve = Aided,
    }

    /// <summary>The status of one measured point; the modules' spellings of success name one value.</summary>
    public enum TPointStatus
    {
        Success,
        Completed,
        MP_Success = Success,
        Reply_OK = Success,
        Successfull = Success,
    }

    /// <summary>An error a module reports, or the tool records for a command's unexpected result.</summary>
    public struct ErrorInfo
    {
        public IMCErrorType ErrorType { get; set; }

        public string StatusText { get; set; }
    }

    /// <summary>One point of a measurement or of a sound level limit: its frequency, the input and output levels.</summary>
    public class MeasurementPoint
    {
        public TPointStatus Status { get; set; }

        public int Frequency { get; set; }

        public decimal Input { get; set; }

        public decimal Output { get; set; }
    }

    /// <summary>A module's message that data, a status or an error is ready for one side.</summary>
    public class DataReady
    {
        public DataReadyType Status { get; set; }

        public string StatusText { get; set; }

        public TSide Side { get; set; }

        public List<MeasurementPoint> Data { get; set; }
    }

    /// <summary>A module's message about targets it holds.</summary>
    public class TargetData
    {
        public int EventType { get; set; }

        public string StatusText { get; set; }
    }

    /// <summary>A target point handed to a module: the frequency, the stimulus level and the response.</summary>
    public class TargetPoint
    {
        public int Frequency { get; set; }

        public int Stimulus { get; set; }

        public decimal Response { get; set; }
    }

    /// <summary>The conditions of one measurement.</summary>
    public class MeasurementConditions
    {
        public TSide Side { get; set; }

        public TCouplerType CouplerType { get; set; }

        public TMeasurementIdentification MeasurementIdentification { get; set; }

        public TMeasurementMode MeasurementMode { get; set; }

        public TMeasurementResolution MeasurementResolution { get; set; }

        public TSignalType SignalType { get; set; }

        public int SignalLevel { get; set; }

        public int SignalDuration { get; set; }

        public TSignalOutput SignalOutput { get; set; }

        public int FreeFieldAngle { get; set; }

        public TReferenceMicrophonePosition ReferenceMicrophonePostion { get; set; }

        public TAveragingType AveragingType { get; set; }

        public int AveragingTime { get; set; }

        public TVocalEffort VocalEffort { get; set; }

        public int[] Percentiles { get; set; }

        public int CouplerAdapter { get; set; }

        public int EarPiece { get; set; }

        public int TransducerType { get; set; }

        public string TransducerId { get; set; }
    }

    /// <summary>The curves a module is asked to clear: each curve's index and type.</summary>
    public class ClearCurves
    {
        public List<System.Tuple<int, TCurveTypeCode>> Curves { get; set; }
    }

    /// <summary>The maximum sound level, per point, a module may present on one side.</summary>
    public class SoundLevel
    {
        public TSide Side { get; set; }

        public List<MeasurementPoint> MeasurePoints { get; set; }
    }

    public enum ShowMode
    {
        SHM__WAIT,
    }

    /// <summary>A probe-tube calibration request for one side.</summary>
    public class ProbeCalibration
    {
        public ShowMode UIStatus { get; set; }

        public TSide Side { get; set; }
    }

    public enum SubSystemPrepareSystem
    {
        SUBS_PREP_WHOLE,
    }

    public enum ShowModePrepareSystem
    {
        SHOWPRE_WAIT,
    }

    /// <summary>A request to prepare (or unprepare) a module's measurement system.</summary>
    public class PrepareSystem
    {
        public SubSystemPrepareSystem SubSystem { get; set; }

        public ShowModePrepareSystem UIStatus { get; set; }
    }

    /// <summary>The calibration mode of a measurement; the tools pass it by number (0 open, 1 occluded).</summary>
    public enum TMeasurementCalibrationMode
    {
    }
}

namespace Himsa.IMC2.DataDefinitions.Extensions
{
}
