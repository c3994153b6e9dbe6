/*
 * Holds the state that every communications task shares: its side, its status, the recorded
 * exception and whether it writes to the aid. CommunicationsTask sets status and exception around
 * each run. The runner can also set the status directly through ICommunicationsTaskStatusUpdater.
 * After a failure, the disconnection check decides whether the failure is reported as a
 * disconnect.
 */
using ProFit.Framework.Components;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Fitting.HearingAid;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.NoahLinkWired;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.VirtualFitting.Features;
using PRINOZO.VirtualFitting.Features.Indicators;
using ProFit.Framework.Communications.Interfaces;
using System;
using PRINOZO.Common.Logging;
using PRINOZO.Fitting.Services.ResetToFactorySettings.Implementation;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.Fitting.Services.SpeechLanguageLoading;
using PRINOZO.VirtualFitting.Features.Framework;
using System.Diagnostics.CodeAnalysis;
using PRINOZO.Fitting.Services.LEAudioDevice;

namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
    public abstract class CommunicationsTaskWithConnectionCheck : ICommunicationsTaskWithConnectionCheck, ICommunicationsTaskStatusUpdater
    {
        /// <summary>
        /// Keyed on ICommunicationsTask, so every task logs through the same logger.
        /// </summary>
        protected readonly IBasicLog _log = BasicLogManager.GetLogger(typeof(ICommunicationsTask));

        protected CommunicationsTaskWithConnectionCheck(Side side)
        {
            Side = side;
        }

        public virtual bool StartWorkInNewTask => false;

        public Side Side { get; }

        public CommunicationsTaskStatus Status { get; protected set; }

        public Exception Exception { get; protected set; }

        /// <summary>
        /// Explicit implementation, so only callers holding the updater interface can set the
        /// status from outside.
        /// </summary>
        void ICommunicationsTaskStatusUpdater.UpdateStatus(CommunicationsTaskStatus status)
        {
            Status = status;
        }

        public abstract bool IsWriteTask { get; }

        /// <summary>
        /// True only for a write task that has recorded an exception, was not aborted, and whose
        /// device model reports live-disconnected; a missing device model gives false.
        /// </summary>
        public virtual bool CheckForDisconnection(ICommunicationsTaskDataProvider taskDataProvider)
        {
            if (IsWriteTask)
            {
                if (Exception != null && Status != CommunicationsTaskStatus.Aborted)
                {
                    return taskDataProvider.GetDeviceModel(Side)?.CheckIsInLiveDisconnectedModeBasedOnConnectionStatus() ?? false;
                }
            }
            return false;
        }
    }
}
