/*
 * Wraps the actions recorded for one patient on one day and exposes them either as one action
 * object per record or as one header per action group. The action data passed in at creation is
 * served as it is until ClearCache sets the stale flag. The next read through FetchActionData then
 * reloads the whole day from the data provider under a lock and stores the result for later reads.
 * Both Actions and ActionHeaders go through FetchActionData on every access, so a read right after
 * ClearCache sees reloaded data without any other call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProFit.OfficeSystem.Interface;
using ProFit.OfficeSystem.OfficeSystem.Items;
using ProFit.OfficeSystem.PatientBase.Common;
using ProFit.OfficeSystem.PatientBase.Data;
using ProFit.OfficeSystem.PatientBase.Data.Common;

namespace ProFit.OfficeSystem.PatientBase
{
    /// <summary>
    /// Implementation of the Patient Base Session object
    /// This wraps a session of data and provides lookup methods
    /// Lazy loads the action data, pulling it back when called upon
    /// </summary>
    public class PatientBaseSession : IPatientBaseSession
    {
        #region Private Member Variables

        /// <summary>
        /// Patient Base API used for communication to the database
        /// </summary>
        private IPatientBaseAPI _patientBaseApi = null;

        /// <summary>
        /// Provider for accessing the database
        /// </summary>
        private IPatientBaseDataProvider _patientBaseDataProvider = null;

        /// <summary>
        /// The UI Observer for high level UI events.
        /// </summary>
        private IPatientBaseObserver _uiObserver = null;

        /// <summary>
        /// The id of the patient for the lookup
        /// </summary>
        private Guid _patientId;

        /// <summary>
        /// The list of action data - used for internal lazy
        /// loading of an array of actions - walked down to create
        /// full list of actions
        /// </summary>
        private IEnumerable<IActionData> _actionData = null;

        /// <summary>
        /// Indicator of whether or not the Action data is stale - used
        /// for lazy loading of the data
        /// </summary>
        private bool _isActionDataStale = false;

        /// <summary>
        /// Lock used to lock the cache collection when walking
        /// it down to surface to calling objects
        /// </summary>
        private readonly object _lockActionCache = new object();

        #endregion

        /// <summary>
        /// Hidden constructor for the Patient Base Session.
        /// </summary>
        /// <param name="patientBaseApi">The api to use for communication to the database.</param>
        /// <param name="sessionDate">Date of the session.</param>
        /// <param name="patientId">The patient id.</param>
        /// <param name="actions">List of actions in the session.</param>
        /// <param name="dataProvider">The data provider.</param>
        private PatientBaseSession(IPatientBaseAPI patientBaseApi, IPatientBaseDataProvider dataProvider, IPatientBaseObserver uiObserver,
            DateTime sessionDate, Guid patientId, IEnumerable<IActionData> actions)
        {
            // The stale flag starts false, so the actions given here are returned as they are
            // until ClearCache is called; they are not checked against the database on first read.
            _patientBaseApi = patientBaseApi;
            _patientBaseDataProvider = dataProvider;
            _uiObserver = uiObserver;
            SessionDate = sessionDate;
            _patientId = patientId;
            _actionData = actions;
        }

        /// <summary>
        /// Factory method to create a PatientBaseSession
        /// </summary>
        /// <param name="patientBaseApi">The api to use for communication to the database.</param>
        /// <param name="dataProvider">The data provider.</param>
        /// <param name="sessionDate">Date of the session.</param>
        /// <param name="patientId">The patient id.</param>
        /// <param name="actions">List of actions in the session.</param>
        /// <returns>An instance of a <see cref="IPatientBaseSession"/> object.</returns>
        public static IPatientBaseSession CreateSessionStub(IPatientBaseAPI patientBaseApi, IPatientBaseDataProvider dataProvider, IPatientBaseObserver uiObserver,
            DateTime sessionDate, Guid patientId, IEnumerable<IActionData> actions)
        {
            // Every call builds a new session that shares the given api, provider and observer
            // objects with its caller.
            return new PatientBaseSession(patientBaseApi, dataProvider, uiObserver, sessionDate, patientId, actions);
        }

        #region IPatientBaseSession Implementation

        /// <summary>
        /// Gets the collection of actions for the session.
        /// </summary>
        public IEnumerable<IPatientBaseAction> Actions
        {
            get
            {
                // This is an iterator, so FetchActionData runs on the first MoveNext rather than
                // when the property is read, and runs again on each new enumeration, each time
                // creating new action objects.
                var actionCollection = FetchActionData();

                foreach (var actionData in actionCollection)
                {
                    yield return PatientBaseAction.CreateAction(_patientBaseApi, _patientId, actionData, false);
                }
            }
        }

        public IEnumerable<IPatientBaseAction> ActionHeaders
        {
            get
            {
                // Each read builds a new list, so the result is a sorted snapshot, not a live view
                // of the stored data.
                var actionHeaders = new List<IPatientBaseAction>();

                var actionCollection = FetchActionData();
                // Records that share an ActionGroup value form one header candidate; GroupBy keeps
                // the order in which groups first appear and never yields an empty group.
                var actionGroups = actionCollection.GroupBy(action => action.ActionGroup);

                foreach (var actionGroup in actionGroups)
                {
                    // A converter metadata record, if the group has one, stands for the whole
                    // group, and the group's other records are not examined.
                    var action = actionGroup.FirstOrDefault(a => a.DataTypeCode == ItemRecordType.ConverterMetaData);
                    if (action != null)
                    {
                        // The Description is cleared on the data record itself before the action
                        // is built from it.
                        action.Description = string.Empty;
                        actionHeaders.Add(PatientBaseAction.CreateAction(_patientBaseApi, _patientId, action, false));
                    }
                    else
                    {
                        try
                        {
                            IPatientBaseAction firstAction = null;

							// The group's records are fed one by one into a fitting session, which
							// collects the hearing aids and fittings they convert to; the header
							// values are read from that session afterwards.
							var officeSystemSession = new OfficeSystemFittingSession();
                            foreach (var workingAction in actionGroup)
                            {
                                // firstAction is overwritten on every pass, so after the loop it
                                // holds the action built from the last record of the group; that
                                // action becomes the header.
                                firstAction = PatientBaseAction.CreateAction(_patientBaseApi, _patientId, workingAction, false);

                                // The item record is disposed as soon as the factory has produced
                                // the item that goes into the session.
                                using (var item = new PatientBaseActionItemRecord(new PatientBaseActionWrapper(firstAction)))
                                {
                                    var i = PatientBaseLibrary.Instance.ItemFactory.CreateItem(item);

                                    officeSystemSession.Add(i);
                                }
                            }

                            // A group that yields neither a hearing aid nor a fitting produces no
                            // header.
                            if (officeSystemSession.HearingAids.Any() || officeSystemSession.Fittings.Any())
                            {
                                string[] fields = {officeSystemSession.ProductName?.Trim(), officeSystemSession.UserDescription?.Trim()};
                                // Blank or missing parts are dropped before joining: product name
                                // "A" with user description "  " gives "A", "A" with "B" gives "A
                                // | B", and two blanks give an empty string.
                                firstAction.Description = string.Join(" | ", fields.Where(c => !string.IsNullOrWhiteSpace(c)));
                                firstAction.Side = officeSystemSession.Side.ToString();
                                // The code falls back in order to the first fitting's Type, then
                                // the first hearing aid's Type, then the existing code; with no
                                // fittings and a hearing aid of Type 3, the code becomes 3.
                                firstAction.DataType.Code = (short)((int?)officeSystemSession.Fittings.FirstOrDefault()?.Type ?? (int?)officeSystemSession.HearingAids.FirstOrDefault()?.Type ?? firstAction.DataType.Code);
                                actionHeaders.Add(firstAction);
                            }
                        }
                        catch (Exception)
                        {
                            // Any failure while converting a group skips only that group; the
                            // remaining groups are still processed.
                            continue;
                        }
                    }
                }

                // Newest headers come first, and headers with the same LastModifiedDate are
                // ordered by ascending data type code; ToList fixes that order in the returned
                // list.
                return actionHeaders.OrderByDescending(d => d.LastModifiedDate).
                    ThenBy(d => d.DataType.Code).ToList();
            }
        }

        /// <summary>
        /// Clears the cache - marks the action data as stale so that
        /// it is reloaded on the next access
        /// </summary>
        public void ClearCache()
        {
            // Only the flag is set here; the reload happens on the next read of Actions or
            // ActionHeaders.
            _isActionDataStale = true;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the date of the session.
        /// </summary>
        public DateTime SessionDate { get; set; }

        #endregion

        #region Private Methods

        /// <summary>
        /// Fetches the action data from the cache or the database depending on
        /// the status of the cache.
        /// </summary>
        /// <returns>Collection of Actions for the session.</returns>
        private IEnumerable<IActionData> FetchActionData()
        {
            try
            {
                // The lock makes the flag check, the flag reset and the reload one step, so two
                // threads reading after ClearCache do not both query the provider; the stored
                // sequence is returned and enumerated outside the lock.
                lock (_lockActionCache)
                {
                    if (_isActionDataStale)
                    {
                        // The flag is reset before the query, so if the provider throws, the flag
                        // stays false and the previously stored actions keep being returned until
                        // ClearCache is called again.
                        _isActionDataStale = false;

                        // The range covers the whole calendar day of SessionDate: a session at
                        // 14:30 gives midnight up to one tick before the next midnight
                        // (23:59:59.9999999). OrderBy is deferred, so the sort by LastModifiedDate
                        // runs each time the stored sequence is enumerated.
                        _actionData = _patientBaseDataProvider.GetActionListByActionGroup(_patientBaseApi.SessionToken, _patientId,
                            SessionDate.Date, SessionDate.Date.AddDays(1).AddTicks(-1),false).OrderBy(a => a.LastModifiedDate);
                    }
                }
            }
            catch (PatientBaseSessionTimeoutException)
            {
                // After a timeout the UI is told, and the method still returns whatever was stored
                // before.
                _uiObserver.ShowSessionTimeOutMessage();
            }
            catch (PatientBaseDataException bde)
            {
                // Data errors with any other number are swallowed without a message, and the
                // stored actions are returned.
                if (bde.Number == (int)PatientBaseDataExceptionNumber.DatabaseMarkedForDeletion)
                {
                    _uiObserver.ShowDeactivatedDatabaseMessage();
                }
            }

            return _actionData;
        }

        #endregion
    }
}
