/*
 * Carries one fitting action read from the source: its source ids, the ids assigned on import,
 * modification stamps, module and data-type codes, and the public and private payloads.
 * ImportFittingActions fills Id from SourceId and ClientId from the owning client before
 * InsertFittingAction binds the fields.
 */
using System;
using ProFit.Framework.Components;
using ProFit.OfficeSystem.Interface;
using ProFit.OfficeSystem.PatientBase.Data.Common;

namespace ProFit.OfficeSystem.PatientBase.Data.Import;

public class PbActionData : IPbActionData
{
    public string SourceId { get; set; }
    public string SourceClientId { get; set; }

    // System columns
    public Guid Id { get; set; }
    public Guid ClientId { get; set; }
    public Guid OriginalId { get; set; }
    public ILastModifiedBy LastModifiedBy { get; set; }

    public DateTime LastModifiedDate { get; set; }

    public DateTime ActionGroup { get; set; }

    public string Description { get; set; }

    public int ModuleId { get; set; }

    public ItemRecordType DataTypeCode { get; set; }

    public int DataTypeFormat { get; set; }

    public int DataTypeFormatExt { get; set; }

    /// <summary>
    /// When true, InsertFittingAction leaves out the dataTypeFormatExt parameter.
    /// </summary>
    public bool DataTypeFormatExtWasNull { get; set; }

    public string PublicData { get; set; }

    public string PrivateData { get; set; }

    public FittingSide Side { get; set; }

    public string SerialNumber { get; set; }
    public Guid MachineId { get; set; }

    public Guid OriginalClientId { get; set; }
}
