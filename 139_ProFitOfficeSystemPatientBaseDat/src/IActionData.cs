using System;
using System.Runtime.Serialization;
using ProFit.Framework.Components;
using ProFit.OfficeSystem.Interface;

namespace ProFit.OfficeSystem.PatientBase.Data.Common
{
    /// <summary>
    /// Data contract for a single fitting session (an action) of a client.
    /// </summary>
    public interface IActionData
    {
        /// <summary>
        /// The Id of this Action
        /// </summary>
        [DataMember]
        Guid Id { get; set; }

        /// <summary>
        /// The Id of the Client whom this Action
        /// belongs to.  
        /// </summary>
        [DataMember]
        Guid ClientId { get; set; }

        /// <summary>
        /// The Id that this action had when it was created.
        /// Action may have been merged, and getting merged
        /// back will require that we know the old Id.
        ///
        /// This will never change after Action creation.
        /// </summary>
        [DataMember]
        Guid OriginalId { get; set; }

        /// <summary>
        /// Information about who modified
        /// this Action last.
        /// </summary>
        [DataMember]
        ILastModifiedBy LastModifiedBy { get; set; }

        /// <summary>
        /// The timestamp of the last time that
        /// this action was modified.
        /// </summary>
        [DataMember]
        DateTime LastModifiedDate { get; set; }

        /// <summary>
        /// In all cases except discernuity due to clock settings, same as LastModifiedDate.
        /// When no generic way exists to set a value in common code to global date time
        /// across time zone discrepities, this field is set in Patient Base common code and
        /// lastly to Critter_2.ActionGroup if available, reset in Patient Base code when
        /// actions are passed back in.
        /// </summary>
        [DataMember]
        DateTime ActionGroup { get; set; }

        /// <summary>
        /// Description, saved from the Critter module
        /// as the Description columns contains a PresetId.
        ///
        /// This can be used to lookup a list of descriptions by 
        /// same PresetId.
        /// </summary>
        [DataMember]
        string Description { get; set; }

        /// <summary>
        /// The module from which this Action was written.
        /// </summary>
        [DataMember]
        int ModuleId { get; set; }

        /// <summary>
        /// The type of the Action's data, within
        /// the Format setting.
        /// </summary>
        [DataMember]
        ItemRecordType DataTypeCode { get; set; }

        /// <summary>
        /// This specifies the data format of the Action.
        /// </summary>
        [DataMember]
        int DataTypeFormat { get; set; }

        /// <summary>
        /// This specifies the external data format of the Action
        /// </summary>
        [DataMember]
        int DataTypeFormatExt { get; set; }

        /// <summary>
        /// The public settings for this action, in base64 format.
        /// </summary>
        [DataMember]
        string PublicData { get; set; }

        /// <summary>
        /// The private settings for this action, in base64 format.
        /// </summary>
        [DataMember]
        string PrivateData { get; set; }

        /// <summary>
        /// Indicates whether this Action is for a hearing aid that
        /// fits to the left or right side or belongs to both sides.
        /// </summary>
        [DataMember]
        FittingSide Side { get; set; }

        /// <summary>
        /// The Serial# of the device type that produced this action.
        /// </summary>
        [DataMember]
        string SerialNumber { get; set; }

    }
}
