/*
 * Turns JSON error replies into typed exceptions. ExceptionHelper translates between string error
 * codes and ErrorEnum in both directions. GallaviaException parses a reply shaped as
 * {"error":{"code","message"},"id"} into a code, message and id. The three public exception
 * classes carry that enum, the calling method and the reply id as their Command. Codes missing
 * from the table collapse to ErrorEnum.UnknownException.
 */
using Newtonsoft.Json.Linq;
using System;

namespace Gallavia.Exceptions
{
    internal static class ExceptionHelper
    {
        /// <summary>
        /// Matches the code as exact text, so "-32601" maps to InvalidCommand but " -32601" or
        /// "4100.0" fall to UnknownException. A null code also reaches the default branch.
        /// </summary>
        internal static ErrorEnum getErrorEnumFromCode(string errorCode)
        {
            switch (errorCode)
            {
                case "403":
                    return ErrorEnum.Unauthorized;
                case "-32602":
                    return ErrorEnum.InvalidParamters;
                case "-32601":
                    return ErrorEnum.InvalidCommand;
                case "-32003":
                    return ErrorEnum.ApplicationUnavailable;
                case "-32002":
                    return ErrorEnum.IncompatibleVersion;
                case "-32001":
                    return ErrorEnum.ConnectionUnavailable;
                case "-32000":
                    return ErrorEnum.ServerException;
                case "4104":
                    return ErrorEnum.BinauralImbalanceExceedsLimits;
                case "4103":
                    return ErrorEnum.MaxTMSPL;
                case "4102":
                    return ErrorEnum.Overdrive;
                case "4101":
                    return ErrorEnum.NoRefMic;
                case "4100":
                    return ErrorEnum.Cancelled;
                case "4002":
                    return ErrorEnum.Unequalized;
                case "4001":
                    return ErrorEnum.Uncalibrated;
                case "4005":
                    return ErrorEnum.ProbeguideAgeRestriction;
                case "4004":
                    return ErrorEnum.InvalidBinauralEqualization;
                case "4003":
                    return ErrorEnum.SystemBusy;
                case "4000":
                    return ErrorEnum.ApplicationException;
                case "4203":
                    return ErrorEnum.NoTargetsForLevel;
                case "4202":
                    return ErrorEnum.NoTargetsForStimulus;
                case "4201":
                    return ErrorEnum.NoThresholds;
                case "4200":
                    return ErrorEnum.NoFittingFormula;
                case "4301":
                    return ErrorEnum.NALNL2MissingThresholdBC;
                case "4300":
                    return ErrorEnum.NALNL2MissingThresholdAC;
                default:
                    return ErrorEnum.UnknownException;
            }
        }

        /// <summary>
        /// Inverse of getErrorEnumFromCode for each listed member. Any other member, including
        /// UnknownException, returns "1000", which getErrorEnumFromCode maps back to
        /// UnknownException, so a round trip stays stable.
        /// </summary>
        internal static string getErrorCodeFromEnum(ErrorEnum errorEnum)
        {
            switch(errorEnum)
            {
                case ErrorEnum.Unauthorized:
                    return "403";
                case ErrorEnum.InvalidParamters:
                    return "-32602";
                case ErrorEnum.InvalidCommand:
                    return "-32601";
                case ErrorEnum.ApplicationUnavailable:
                    return "-32003";
                case ErrorEnum.IncompatibleVersion:
                    return "-32002";
                case ErrorEnum.ConnectionUnavailable:
                    return "-32001";
                case ErrorEnum.ServerException:
                    return "-32000";
                case ErrorEnum.BinauralImbalanceExceedsLimits:
                    return "4104";
                case ErrorEnum.MaxTMSPL:
                    return "4103";
                case ErrorEnum.Overdrive:
                    return "4102";
                case ErrorEnum.NoRefMic:
                    return "4101";
                case ErrorEnum.Cancelled:
                    return "4100";
                case ErrorEnum.Unequalized:
                    return "4002";
                case ErrorEnum.Uncalibrated:
                    return "4001";
                case ErrorEnum.ProbeguideAgeRestriction:
                    return "4005";
                case ErrorEnum.InvalidBinauralEqualization:
                    return "4004";
                case ErrorEnum.SystemBusy:
                    return "4003";
                case ErrorEnum.ApplicationException:
                    return "4000";
                case ErrorEnum.NoTargetsForLevel:
                    return "4203";
                case ErrorEnum.NoTargetsForStimulus:
                    return "4202";
                case ErrorEnum.NoThresholds:
                    return "4201";
                case ErrorEnum.NoFittingFormula:
                    return "4200";
                case ErrorEnum.NALNL2MissingThresholdBC:
                    return "4301";
                case ErrorEnum.NALNL2MissingThresholdAC:
                    return "4300";
                default:
                    return "1000";
            }
        }
    }

    /// <summary>
    /// Not an Exception itself: an internal holder for the parsed code, message and id, which the
    /// public exception constructors copy into their own fields.
    /// </summary>
    internal class GallaviaException
    {
        internal ErrorEnum Code;
        internal string Message;
        internal string ID;

        internal GallaviaException(string errorString)
        {
            // Throws if errorString is not valid JSON. The "error" member must be present and be
            // an object, because its children are read without checking it first.
            JObject jsonError = JObject.Parse(errorString);

            // A numeric code prints as its digits, so {"code":-32602} and {"code":"-32602"} both
            // become InvalidParamters.
            if (jsonError["error"]["code"] != null)
            {
                Code = ExceptionHelper.getErrorEnumFromCode(jsonError["error"]["code"].ToString());
            }
            else
            {
                Code = ErrorEnum.UnknownException;
            }

            if (jsonError["error"]["message"] != null)
            {
                Message = jsonError["error"]["message"].ToString();
            }
            else
            {
                Message = "";
            }

            // The reply id is kept as text: a numeric id of 7 becomes "7", and an absent id
            // becomes an empty string.
            if (jsonError["id"] != null)
            {
                ID = jsonError["id"].ToString();
            }
            else
            {
                ID = "";
            }
        }

        /// <summary>
        /// Builds the holder directly, with no parsing or defaulting; a null message or id is kept
        /// as given.
        /// </summary>
        internal GallaviaException(ErrorEnum code, string message, string id)
        {
            Code = code;
            Message = message;
            ID = id;
        }
    }

    /// <summary>
    /// Shares its simple name with System.ApplicationException. Inside this namespace the name
    /// means this class, and ErrorEnum.ApplicationException is a separate enum member.
    /// </summary>
    public class ApplicationException : Exception
    {

        public static string DELIMTER = "error";

        public ErrorEnum Error;

        public string Method;

        public string Command;

        public ApplicationException()
        {
        }

        /// <summary>
        /// The base message is the parsed message text, and Command receives the parsed id, not a
        /// command name.
        /// </summary>
        internal ApplicationException(string method, GallaviaException ascanex)
            : base(ascanex.Message)
        {
            Method = method;
            Error = ascanex.Code;
            Command = ascanex.ID;
        }

        /// <summary>
        /// Used when the fields are known without a parsed reply; the error value is taken as
        /// given, with no code lookup.
        /// </summary>
        internal ApplicationException(ErrorEnum error, string method, string command, string message)
            : base(message)
        {
            Error = error;
            Method = method;
            Command = command;
        }

        internal ApplicationException(ErrorEnum error, string method, string command, string message, Exception inner)
            : base(message, inner)
        {
            Error = error;
            Method = method;
            Command = command;
        }
    }

    /// <summary>
    /// Has the same fields and constructor forms as ApplicationException; only the type differs, so
    /// callers choose a handler by which one they catch.
    /// </summary>
    public class ServerException : Exception
    {

        public ErrorEnum Error;

        public string Method;

        public string Command;

        public ServerException()
        {
        }

        // Construct Server Exception from passed in exception
        internal ServerException(string method, GallaviaException ascanex)
            : base(ascanex.Message)
        {
            Method = method;
            Error = ascanex.Code;
            Command = ascanex.ID;
        }

        internal ServerException(ErrorEnum error, string method, string command, string message)
            : base(message)
        {
            Error = error;
            Method = method;
            Command = command;
        }

        internal ServerException(ErrorEnum error, string method, string command, string message, Exception inner)
            : base(message, inner)
        {
            Error = error;
            Method = method;
            Command = command;
        }
    }

    /// <summary>
    /// Has no constructor taking a parsed reply or an inner exception, so it is built only from
    /// explicit values.
    /// </summary>
    public class UnknownException : Exception
    {

        public ErrorEnum Error;

        public string Method;

        public string Command;

        public UnknownException()
        {
        }

        internal UnknownException(ErrorEnum error, string method, string command, string message)
            : base(message)
        {
            Error = error;
            Method = method;
            Command = command;
        }
    }
}
