/*
 * Exposes the running application to an out-of-process automation client over gRPC, overriding the
 * generated ProFitAutomationServiceGrpcBase handlers. Every handler moves onto the WPF UI thread
 * with Dispatcher.Invoke, reads live fitting objects reached through the ProFitController given at
 * construction, copies what it needs into one of the private snapshot types, and serializes that
 * with Newtonsoft as indented JSON. Parameter calls build a fresh FirmwareParametersViewModel for
 * the requested side on each request; graph calls read the response curves of the active fitting
 * view's main graph decorator. When there is no session or no matching view, handlers return an
 * empty payload or a false result instead of a gRPC error.
 */
using Grpc.Core;
using Newtonsoft.Json;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.FittingGraphs;
using ProFit.Application.Main.Directors;
using ProFit.Application.Main.RealTimeCapture;
using ProFit.Application.TechnicalToolbox.Parameters.ViewModels;
using ProFit.AutomationService;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.OfficeSystem;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace ProFit.Application.Main.Automation
{
    /// <summary>
    /// Handlers are synchronous: each returns an already-completed Task, so the gRPC thread stays
    /// blocked until the UI thread has built and serialized the reply.
    /// </summary>
    internal class ProFitAutomationService : ProFit.AutomationService.ProFitAutomationServiceGrpc.ProFitAutomationServiceGrpcBase
    {
        /// <summary>
        /// Entry point to all session, fitting model and active view state; it is read only inside
        /// dispatcher calls.
        /// </summary>
        private readonly ProFitController _controller;

        public ProFitAutomationService(ProFitController controller)
        {
            _controller = controller;
        }

        #region Single Session Commands

        /// <summary>
        /// Reports whether a fitting session is open and whether it is remote, plus office system
        /// and patient details captured by FittingState.
        /// </summary>
        public override Task<JsonReply> GetFittingState(NoParams request, ServerCallContext context)
        {
            // Fitting objects are owned by the UI thread, so they are read through Invoke, which
            // also hands the lambda's Task back to the gRPC caller.
            return System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                // Any missing link in the chain, such as no session controller yet, makes the
                // remote flag false rather than throwing.
                var isRemoteFitting = _controller.SessionController?.FittingController?.Model.IsRemoteFitting ?? false;
               
                return Task.FromResult(new JsonReply
                {
                    Json = JsonConvert.SerializeObject(new FittingState(_controller.IsInFittingSession, isRemoteFitting), Formatting.Indented),
                });
            });
        }

        /// <summary>
        /// Returns the left and right instrument descriptions plus one programmer description, all
        /// as a single JSON object.
        /// </summary>
        public override Task<JsonReply> GetFittingInstruments(NoParams request, ServerCallContext context)
        {
            return System.Windows.Application.Current.Dispatcher.Invoke(() =>
           {
               // Outside a session the model is null, so both instruments and the programmer are
               // null; a reply is still serialized rather than an empty string.
               var fittingModel = _controller.IsInFittingSession ? _controller.SessionController?.FittingController?.Model : null;
               var leftInstrument = fittingModel?.LeftFittingInstrument;
               var rightInstrument = fittingModel?.RightFittingInstrument;
               var leftProgrammerInfo = leftInstrument?.CommServices?.CommunicationsManager?.ProgrammerModel.ProgrammerInformation;
               var rightProgrammerInfo = rightInstrument?.CommServices?.CommunicationsManager?.ProgrammerModel.ProgrammerInformation;
               // The left programmer wins whenever it is non-null; the right one is used only when
               // the left instrument or any link in its chain is missing, e.g. a right-only
               // fitting.
               var programmerInfo = leftProgrammerInfo ?? rightProgrammerInfo;
               return Task.FromResult(new JsonReply
               {
                   Json = JsonConvert.SerializeObject(new BinauralInstrumentState(leftInstrument, rightInstrument, programmerInfo), Formatting.Indented),
               });
           });
        }

        #endregion

        #region Single Side Commands

        /// <summary>
        /// Accepts only Left and Right; any other enum value, such as an unset default sent by a
        /// client, throws ArgumentOutOfRangeException, which escapes the dispatcher call and fails
        /// the whole request.
        /// </summary>
        private static PRINOZO.Common.ComponentFramework.Data.Side ToDormerex2Side(AutomationSingleSide side)
        {
            return side switch
            {
                AutomationSingleSide.Left => PRINOZO.Common.ComponentFramework.Data.Side.Left,
                AutomationSingleSide.Right => PRINOZO.Common.ComponentFramework.Data.Side.Right,
                _ => throw new ArgumentOutOfRangeException(nameof(side), side, null)
            };
        }

        /// <summary>
        /// Returns null outside a fitting session; otherwise a new view model initialized for one
        /// side, so any show-all toggling done on it later lasts only for the current request.
        /// </summary>
        private FirmwareParametersViewModel GetParametersViewModel(AutomationSingleSide side)
        {
            var model = _controller.IsInFittingSession ? _controller.SessionController?.FittingController?.Model : null;
            if (model is not null)
            {
                var vm = new FirmwareParametersViewModel(model);
                // The automation side is converted twice: first to the component framework Side,
                // then to the FittingSide that Initialize expects.
                vm.Initialize(SideConversions.ToFittingSide(ToDormerex2Side(side)));
                return vm;
            }

            return null;
        }

        /// <summary>
        /// Sends the full parameter set compressed, because the indented JSON for every parameter
        /// can be large.
        /// </summary>
        public override Task<CompressedJsonReply> GetSingleSideParameters(GetSingleSideParams request, ServerCallContext context)
        {
            return System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                // Null here means no fitting session, which leads to the empty reply below.
                var vm = GetParametersViewModel(request.Side);
                if (vm is not null)
                {
                    // ParametersState captures whichever of the left and right parameter
                    // collections the view model exposes; a side that is absent serializes as
                    // null.
                    var state = new ParametersState(vm);
                    var json = JsonConvert.SerializeObject(state, Formatting.Indented);
                    return Task.FromResult(new CompressedJsonReply
                    {
                        CompressedBytes = Google.Protobuf.ByteString.CopyFrom(CompressionHelper.CompressString(json)),
                    });
                }

                // A zero-length byte string is the signal for "no session"; the client must check
                // for it before decompressing.
                return Task.FromResult(new CompressedJsonReply
                {
                    CompressedBytes = Google.Protobuf.ByteString.Empty
                });
            });
        }

        // return a dictionary of the requested parameters by param name
        public override Task<JsonReply> GetSingleSideParametersByName(GetSingleSideByNameParams request, ServerCallContext context)
        {
            // Unmatched names are simply absent from the resulting dictionary, so the client must
            // check for each key it asked for.
            return System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                var vm = GetParametersViewModel(request.Side);
                if (vm is not null)
                {
                    // Only the requested side's collection is searched, even though the view model
                    // exposes both.
                    var sideVm = request.Side == AutomationSingleSide.Left
                        ? vm.LeftFirmwareParameters
                        : vm.RightFirmwareParameters;
                    var allParams = sideVm?.Parameters;
                    if (allParams is not null)
                    {
                        var parameterDictionary = new Dictionary<string, ParameterViewModel>();
                        // Ensures the show-all command runs at most once per request, however many
                        // names fail to match.
                        var toggled = false;
                        // enumerate the requested parameters by name and lookup the param in the vm
                        // add that ParameterViewModel to the dictionary
                        foreach (var paramName in request.ParameterNames)
                        {
                            // the parameters are stored with a context prefix and '[0]' in the name if its an array item
                            var results = allParams.Where(p => string.Equals(paramName, $"{p.Context}.{p.Name}", StringComparison.InvariantCultureIgnoreCase));
                            // may not find the param on the first try because it might be hidden. If it doesn't its worth
                            // trying by showing all params first before giving up.
                            if (!results.Any() && !toggled)
                            {
                                // Once set, the flag stays set, so later misses in the same
                                // request query again without executing the command a second time.
                                toggled = true;
                                sideVm.ToggleIsShowingAllParametersCommand.Execute(true);
                                // The query is rebuilt after the command runs; being lazy, it is
                                // evaluated by the Any check above and by the loop below.
                                results = allParams.Where(p => string.Equals(paramName, $"{p.Context}.{p.Name}", StringComparison.InvariantCultureIgnoreCase));
                            }

                            // should only iterate once if we find the param
                            foreach (var result in results)
                            {
                                // The key keeps the caller's spelling. For example, a request for
                                // ctx.gain that matches items with Index 0 and 1 yields keys
                                // ctx.gain[0] and ctx.gain[1]; without an index the key is
                                // ctx.gain.
                                var key = paramName;
                                if (result.Index.HasValue)
                                {
                                    // append the index as [n]
                                    key += $"[{result.Index.Value}]";

                                }
                                // Indexer assignment rather than Add, so a name requested twice
                                // overwrites its earlier entry instead of throwing.
                                parameterDictionary[key] = result;
                            }
                        }
                        return Task.FromResult(new JsonReply
                        {
                            Json = JsonConvert.SerializeObject(parameterDictionary, Formatting.Indented),
                        });
                    }
                }

                // An empty string, not an empty JSON object, means there was no session or no
                // parameter collection for the side.
                return Task.FromResult(new JsonReply
                {
                    Json = string.Empty
                });
            });
        }

        /// <summary>
        /// Writes one side's parameters as comma-delimited text with headers to a path on the
        /// machine running this application, reporting success and any error text.
        /// </summary>
        public override Task<BoolReplyWithMessage> ExportParametersPerSide(ExportSingleSideParams request, ServerCallContext context)
        {
            return System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                var vm = GetParametersViewModel(request.Side);
                if (vm is not null)
                {
                    var sideVM = request.Side == AutomationSingleSide.Left
                        ? vm.LeftFirmwareParameters
                        : vm.RightFirmwareParameters;
                    var allParams = sideVM?.Parameters;
                    if (allParams is not null)
                    {
                        // Stays empty unless a step below throws, so an empty message is what
                        // marks success.
                        var error = string.Empty;
                        try
                        {
                            // Runs before the parameters are read, so the request's AllParameters
                            // flag decides whether hidden parameters are included in the export.
                            sideVM.ToggleIsShowingAllParametersCommand.Execute(request.AllParameters);

                            var exportData = FirmwareParametersSideViewModel.GetDelimitedParametersWithHeaders(allParams, ",");
                            // For a bare file name the directory part is empty, so no directory is
                            // created and the file lands in the process's current directory.
                            var dir = Path.GetDirectoryName(request.FileName);
                            if(!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                            {
                                Directory.CreateDirectory(dir);
                            }
                            // Overwrites any existing file at that path.
                            File.WriteAllText(request.FileName, exportData);
                        }
                        catch (Exception ex)
                        {
                            // Any failure, from the command, path handling or the write, is turned
                            // into Success false carrying the exception message.
                            error = ex.Message;
                        }
                        return Task.FromResult(new BoolReplyWithMessage
                        {
                            Success = string.IsNullOrEmpty(error),
                            Message = error
                        });
                    }
                }

                // False with an empty message means there was no session or no parameter
                // collection, as opposed to a failed write, which always carries a message.
                return Task.FromResult(new BoolReplyWithMessage
                {
                    Success = false,
                    Message = string.Empty
                });
            });
        }

        /// <summary>
        /// Works only while the active view is a FittingDirectorView driven by a
        /// FittingMainDirector; any other screen yields an empty Json string.
        /// </summary>
        public override Task<JsonReply> GetSingleSideGraphData(GetSingleSideParams request, ServerCallContext context)
        {
            return System.Windows.Application.Current.Dispatcher.Invoke(() =>
           {
               var fittingView = _controller.ActiveView as FittingDirectorView;
               if (fittingView?.Director is FittingMainDirector director)
               {
                    var decorator = director.GetWpfMainGraphDecorator();
                    if (decorator is not null)
                    {
                        // A side whose graph view model is null yields null here and falls through
                        // to the empty reply.
                        var vm = request.Side == AutomationSingleSide.Left
                            ? decorator.LeftGraphViewModel?.ResponseCurves
                            : decorator.RightGraphViewModel?.ResponseCurves;

                        if (vm is not null)
                        {
                            // ignore the target curves for library reasons. The curve is -99 for unsupported freqs
                            // and its just more work to parse that out.
                            GraphCurves curves = new GraphCurves();
                            // The four curves are always added in this order; GraphCurve accepts a
                            // null CurveViewModel and produces a named curve with no points, so
                            // all names are always present.
                            curves.AddCurve(new GraphCurve("Average", vm.Average));
                            curves.AddCurve(new GraphCurve("Loud", vm.Loud));
                            curves.AddCurve(new GraphCurve("Soft", vm.Soft));
                            curves.AddCurve(new GraphCurve("MaxOutput", vm.MaxOutput));

                            return Task.FromResult(new JsonReply
                            {
                                Json = JsonConvert.SerializeObject(curves, Formatting.Indented),
                            });
                        }
                    }
                }

               return Task.FromResult(new JsonReply
               {
                   Json = string.Empty
               });
           });
        }

        #endregion

        #region Private Types
        
        /// <summary>
        /// Snapshot taken at construction from the static OfficeSystemManager.CurrentRoot and its
        /// current client.
        /// </summary>
        private class FittingState
        {
            public FittingState(bool isInFittingSession, bool isRemoteFitting)
            {
                IsInFittingSession = isInFittingSession;
                IsRemoteFitting = isRemoteFitting;
                IOfficeSystemRoot currentRoot = OfficeSystemManager.CurrentRoot;

                // With no root, the office and patient string fields stay null, the birth date is
                // DateTime.MinValue and the gender is its zero value.
                if (currentRoot is not null)
                {
                    OfficeSystemName = currentRoot.OfficeSystemName.ToString();
                    OfficeSystemVersion = currentRoot.Version;
                    IOfficeSystemClient officeSystemClient = currentRoot.CurrentClient;

                    if (officeSystemClient is not null)
                    {
                        PatientBirthDate = officeSystemClient.BirthDate;
                        PatientFirstName = officeSystemClient.FirstName;
                        PatientLastName = officeSystemClient.LastName;
                        PatientGender = officeSystemClient.Gender;
                    }
                }
            }

            public string OfficeSystemName { get; }
            public string OfficeSystemVersion { get; }
            public string PatientLastName { get; }
            public string PatientFirstName { get; }
            public DateTime PatientBirthDate { get; }
            public OfficeSystemClientGender PatientGender { get; }
            public bool IsInFittingSession { get; }
            public bool IsRemoteFitting { get; }
        }

        /// <summary>
        /// Programmer is the tooltip text of the chosen programmer, or null; Left and Right are
        /// built even when an instrument is null.
        /// </summary>
        private class BinauralInstrumentState
        {
            public string Programmer { get; }

            public BinauralInstrumentState(IFittingInstrument left, IFittingInstrument right, ProFit.Framework.Communications.Interfaces.IProgrammerInformation programmerInfo)
            {
                Programmer = programmerInfo?.ToolTip;
                Left = new GraphInstrumentInfoViewModel(left);
                Right = new GraphInstrumentInfoViewModel(right);
            }

            public GraphInstrumentInfoViewModel Left { get; }
            public GraphInstrumentInfoViewModel Right { get; }
        }

        /// <summary>
        /// Keeps the enumerable reference rather than a copy; it is enumerated only when
        /// JsonConvert serializes it, which still happens inside the dispatcher call.
        /// </summary>
        private class ParametersPerSideState
        {
            public ParametersPerSideState(IEnumerable<ParameterViewModel> parameters)
            {
                Parameters = parameters;
            }

            public IEnumerable<ParameterViewModel> Parameters { get; }
        }

        /// <summary>
        /// A side whose firmware parameters are null is left null and serialized as null.
        /// </summary>
        private class ParametersState
        {
            public ParametersState(FirmwareParametersViewModel vm)
            {
                if (vm.LeftFirmwareParameters is not null)
                {
                    Left = new ParametersPerSideState(vm.LeftFirmwareParameters.Parameters);
                }

                if (vm.RightFirmwareParameters is not null)
                {
                    Right = new ParametersPerSideState(vm.RightFirmwareParameters.Parameters);
                }
            }

            public ParametersPerSideState Left { get; }
            public ParametersPerSideState Right { get; }
        }

        private class GraphPoint
        {
            public GraphPoint(int frequency, double level)
            {
                Frequency = frequency;
                Level = level;
            }

            public int Frequency { get; }
            public double Level { get; }
        }

        /// <summary>
        /// Points keep the enumeration order of viewModel.Curve, which is a sequence of frequency
        /// and level pairs.
        /// </summary>
        private class GraphCurve
        {
            public string Name { get; }
            /// <summary>
            /// Read-only view over the same list, so the JSON shows Name plus a Points array of
            /// Frequency and Level objects.
            /// </summary>
            public IReadOnlyList<GraphPoint> Points => _points;

            private readonly List<GraphPoint> _points = new List<GraphPoint>();

            public GraphCurve(string name, CurveViewModel viewModel)
            {
                Name = name;
                if (viewModel is not null)
                {
                    foreach(var pair in viewModel.Curve)
                    {
                        AddPoint(pair.Key, pair.Value);
                    }
                }
            }

            public void AddPoint(int frequency, double level)
            {
                _points.Add(new GraphPoint(frequency, level));
            }
        }

        /// <summary>
        /// Wrapper that makes the reply a single object with one Curves array rather than a bare
        /// JSON array.
        /// </summary>
        private class GraphCurves
        {
            public IReadOnlyList<GraphCurve> Curves => _curves;

            private readonly List<GraphCurve> _curves = new List<GraphCurve>();

            public void AddCurve(GraphCurve curve)
            {
               _curves.Add(curve);
            }
        }
        
        #endregion
    }
}
