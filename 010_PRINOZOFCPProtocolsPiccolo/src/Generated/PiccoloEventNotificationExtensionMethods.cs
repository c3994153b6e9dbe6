/*
 * Turns a Piccolo event notification into a short readable label, and
 * PiccoloEventNotification.ToString returns this label. The single extension method first switches
 * on the notification's group. It then casts the raw event byte to that group's own event enum and
 * switches again, so the same byte value can name a different event in each group. A matched event
 * yields the enum member's bare name, and the two parity-error events also append a count read
 * from the first argument byte. Event bytes a group does not list, and groups not listed at all,
 * are handed to ToBadEventIdDetails.
 */
using System.Collections.Immutable;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.LogicalDefinitions;
using PRINOZO.Common.Parameters.LogicalModel;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated {
    public static class PiccoloEventNotificationExtensionMethods {
        /// <summary>
        /// Reads only GroupId, EventId and, for two events, ArgumentBytes, and rebuilds the string
        /// on every call. Argument bytes are ignored for every event except AccelParityError and
        /// SensorsParityError, so no other label shows argument values.
        /// </summary>
        public static string ToEventDetails(this IPiccoloEventNotification evt) {
            // Every group arm returns directly, so no case falls through into the next; group
            // values not named here reach the default arm at the end.
            switch (evt.GroupId) {
            	case PiccoloEventGroupId.AnalogInterface:
            		// Casting a byte to an enum does not throw in C#, even for values with no
            		// named member, so an unknown event byte lands in the discard arm. nameof
            		// yields only the member name without the enum type prefix, so this arm
            		// produces "TransducerMalfunction", not a qualified name.
            		return ((PiccoloAnalogInterfaceEventGroupEventId)evt.EventId) switch {
						PiccoloAnalogInterfaceEventGroupEventId.TransducerMalfunction => $"{nameof(PiccoloAnalogInterfaceEventGroupEventId.TransducerMalfunction)}",
						PiccoloAnalogInterfaceEventGroupEventId.TransducerParityError => $"{nameof(PiccoloAnalogInterfaceEventGroupEventId.TransducerParityError)}",
						PiccoloAnalogInterfaceEventGroupEventId.TransducerSkewed => $"{nameof(PiccoloAnalogInterfaceEventGroupEventId.TransducerSkewed)}",
						_ => evt.EventId.ToBadEventIdDetails(),
            		};
            	case PiccoloEventGroupId.Accel:
            		// Trace: GroupId Accel, EventId equal to AccelParityError and ArgumentBytes
            		// [3] give "AccelParityError, ErrorCount: 3". Only this arm touches
            		// ArgumentBytes, so this event must arrive with at least one argument byte;
            		// the other two Accel events read none.
            		return ((PiccoloAccelEventGroupEventId)evt.EventId) switch {
            			PiccoloAccelEventGroupEventId.AccelMalfunction => $"{nameof(PiccoloAccelEventGroupEventId.AccelMalfunction)}",
            			PiccoloAccelEventGroupEventId.AccelParityError => $"{nameof(PiccoloAccelEventGroupEventId.AccelParityError)}, ErrorCount: {evt.ArgumentBytes[0]}",
            			PiccoloAccelEventGroupEventId.AccelSkewed => $"{nameof(PiccoloAccelEventGroupEventId.AccelSkewed)}",
            			_ => evt.EventId.ToBadEventIdDetails(),
            		};
            	case PiccoloEventGroupId.Deployment:
					// Deployment lists the most events, and none of them reads argument bytes, so
					// even PostDeploymentFailureDebugInfo is rendered as its name only.
					return ((PiccoloDeploymentEventGroupEventId)evt.EventId) switch {
						PiccoloDeploymentEventGroupEventId.Armed => $"{nameof(PiccoloDeploymentEventGroupEventId.Armed)}",
						PiccoloDeploymentEventGroupEventId.Disarmed => $"{nameof(PiccoloDeploymentEventGroupEventId.Disarmed)}",
						PiccoloDeploymentEventGroupEventId.PostDeploymentFailureDebugInfo => $"{nameof(PiccoloDeploymentEventGroupEventId.PostDeploymentFailureDebugInfo)}",
						PiccoloDeploymentEventGroupEventId.StageDeploymentCommandTimedOut => $"{nameof(PiccoloDeploymentEventGroupEventId.StageDeploymentCommandTimedOut)}",
						PiccoloDeploymentEventGroupEventId.MainDeploymentTimerTimedOut => $"{nameof(PiccoloDeploymentEventGroupEventId.MainDeploymentTimerTimedOut)}",
						PiccoloDeploymentEventGroupEventId.DrogueDeploymentFailedContinuity => $"{nameof(PiccoloDeploymentEventGroupEventId.DrogueDeploymentFailedContinuity)}",
						PiccoloDeploymentEventGroupEventId.GDeploymentFailedContinuity => $"{nameof(PiccoloDeploymentEventGroupEventId.GDeploymentFailedContinuity)}",
						PiccoloDeploymentEventGroupEventId.MainDeploymentFailedContinuity => $"{nameof(PiccoloDeploymentEventGroupEventId.MainDeploymentFailedContinuity)}",
						PiccoloDeploymentEventGroupEventId.VelocityDeploymentFailedContinuity => $"{nameof(PiccoloDeploymentEventGroupEventId.VelocityDeploymentFailedContinuity)}",
						PiccoloDeploymentEventGroupEventId.RecoveryDeploymentFailedContinuity => $"{nameof(PiccoloDeploymentEventGroupEventId.RecoveryDeploymentFailedContinuity)}",
						PiccoloDeploymentEventGroupEventId.TimeDeploymentFailedContinuity => $"{nameof(PiccoloDeploymentEventGroupEventId.TimeDeploymentFailedContinuity)}",
						PiccoloDeploymentEventGroupEventId.AltitudeDeploymentFailedContinuity => $"{nameof(PiccoloDeploymentEventGroupEventId.AltitudeDeploymentFailedContinuity)}",
						_ => evt.EventId.ToBadEventIdDetails(),
					};
            	case PiccoloEventGroupId.EventDriven:
					return ((PiccoloEventDrivenEventGroupEventId)evt.EventId) switch {
						PiccoloEventDrivenEventGroupEventId.CommandParityCheckError => $"{nameof(PiccoloEventDrivenEventGroupEventId.CommandParityCheckError)}",
						PiccoloEventDrivenEventGroupEventId.TimerRegisterCleared => $"{nameof(PiccoloEventDrivenEventGroupEventId.TimerRegisterCleared)}",
						_ => evt.EventId.ToBadEventIdDetails(),
					};
            	case PiccoloEventGroupId.MemoryInterface:
					// MemoryWriteBlockResult and MemoryWriteCommitResult print only their names;
					// no argument bytes are read anywhere in this group.
					return ((PiccoloMemoryInterfaceEventGroupEventId)evt.EventId) switch {
						PiccoloMemoryInterfaceEventGroupEventId.MemoryInitialized => $"{nameof(PiccoloMemoryInterfaceEventGroupEventId.MemoryInitialized)}",
						PiccoloMemoryInterfaceEventGroupEventId.MemoryReferenced => $"{nameof(PiccoloMemoryInterfaceEventGroupEventId.MemoryReferenced)}",
						PiccoloMemoryInterfaceEventGroupEventId.MemoryRestored => $"{nameof(PiccoloMemoryInterfaceEventGroupEventId.MemoryRestored)}",
						PiccoloMemoryInterfaceEventGroupEventId.MemoryEraseDone => $"{nameof(PiccoloMemoryInterfaceEventGroupEventId.MemoryEraseDone)}",
						PiccoloMemoryInterfaceEventGroupEventId.MemoryRestoreDone => $"{nameof(PiccoloMemoryInterfaceEventGroupEventId.MemoryRestoreDone)}",
						PiccoloMemoryInterfaceEventGroupEventId.MemoryWriteBlockResult => $"{nameof(PiccoloMemoryInterfaceEventGroupEventId.MemoryWriteBlockResult)}",
						PiccoloMemoryInterfaceEventGroupEventId.MemoryWriteCommitResult => $"{nameof(PiccoloMemoryInterfaceEventGroupEventId.MemoryWriteCommitResult)}",
						_ => evt.EventId.ToBadEventIdDetails(),
					};
            	case PiccoloEventGroupId.Radio:
					return ((PiccoloRadioEventGroupEventId)evt.EventId) switch {
						PiccoloRadioEventGroupEventId.RadioMalfunction => $"{nameof(PiccoloRadioEventGroupEventId.RadioMalfunction)}",
						PiccoloRadioEventGroupEventId.Initializing => $"{nameof(PiccoloRadioEventGroupEventId.Initializing)}",
						PiccoloRadioEventGroupEventId.Initialized => $"{nameof(PiccoloRadioEventGroupEventId.Initialized)}",
						_ => evt.EventId.ToBadEventIdDetails(),
					};
            	case PiccoloEventGroupId.SelfTestReport:
					return ((PiccoloSelfTestReportEventGroupEventId)evt.EventId) switch {
						PiccoloSelfTestReportEventGroupEventId.SelfTestDone => $"{nameof(PiccoloSelfTestReportEventGroupEventId.SelfTestDone)}",
						PiccoloSelfTestReportEventGroupEventId.SelfTestResult => $"{nameof(PiccoloSelfTestReportEventGroupEventId.SelfTestResult)}",
						_ => evt.EventId.ToBadEventIdDetails(),
					};
            	case PiccoloEventGroupId.Sensors:
					// Mirrors the Accel group: only the parity error reads ArgumentBytes[0] as an
					// error count, with the same need for at least one argument byte.
					return ((PiccoloSensorsEventGroupEventId)evt.EventId) switch {
						PiccoloSensorsEventGroupEventId.SensorsMalfunction => $"{nameof(PiccoloSensorsEventGroupEventId.SensorsMalfunction)}",
						PiccoloSensorsEventGroupEventId.SensorsParityError => $"{nameof(PiccoloSensorsEventGroupEventId.SensorsParityError)}, ErrorCount: {evt.ArgumentBytes[0]}",
						PiccoloSensorsEventGroupEventId.SensorsSkewed => $"{nameof(PiccoloSensorsEventGroupEventId.SensorsSkewed)}",
						_ => evt.EventId.ToBadEventIdDetails(),
					};
            	case PiccoloEventGroupId.StateTransition:
					// StateChange is the only named event in this group, and it is rendered
					// without any argument bytes.
					return ((PiccoloStateTransitionEventGroupEventId)evt.EventId) switch {
						PiccoloStateTransitionEventGroupEventId.StateChange => $"{nameof(PiccoloStateTransitionEventGroupEventId.StateChange)}",
						_ => evt.EventId.ToBadEventIdDetails(),
					};

            	// The event byte alone is passed on here, so the unrecognized group value itself
            	// cannot appear in the resulting text.
            	default:
            		return evt.EventId.ToBadEventIdDetails();
            }
        }
    }
}
