/*
 * Serializes a per-side autofit outcome to XML as an AutoFitData element and converts it to and
 * from AdaptedAutoFitResult. CreateFromResult captures state, anomaly flags, completion flags and
 * acoustic model spectra from a result and a data manager. ApplyToResult writes the same fields
 * back onto an existing result but leaves the spectra out.
 */
#nullable enable

using System.Xml;
using System.Xml.Serialization;

using ProFit.Application.FittingLogicCore.Managers;
using ProFit.Framework.Components.Xml;
using ProFit.Framework.Utils;

using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Application.FittingLogicCore.AutoFit;

[Serializable]
[XmlRoot(ElementName = "AutoFitData", Namespace = "uri:zenrovio.com")]
public class MonauralAutoFitOperationSessionData : XmlSerializableBase<MonauralAutoFitOperationSessionData>
{
    /// <summary>
    /// The XML element names, not the property names, set the serialized form, so renaming an
    /// element stops previously written XML from binding to its property.
    /// </summary>
    [XmlElement("ErrorPathLast")]
    public AutoFitAnomalyFlags FoundFlags { get; set; }

    [XmlElement("ErrorPathPrior")]
    public AutoFitAnomalyFlags PreviouslyFoundFlags { get; set; }

    /// <summary>
    /// Defaults to NotRun so a document without this element reads as an autofit that never ran.
    /// </summary>
    [XmlElement("SimpleState")]
    public AutoFitState SimpleState { get; set; } = AutoFitState.NotRun;

    [XmlElement("ModelUpdated")]
    public bool ModelUpdated { get; set; }

    [XmlElement("TargetMatchCompleted")]
    public bool TargetMatchCompleted { get; set; }

    [XmlElement("AcousticModelSpectra")]
    public AcousticModelSpectraSessionData AcousticModelSpectra { get; set; } = AcousticModelSpectraSessionData.CreateFromManager(null);

    public static bool TryReadXml(XmlReader reader, out MonauralAutoFitOperationSessionData? dto)
    {
        return TryReadXmlBase(reader, out dto);
    }

    /// <summary>
    /// The with-expression returns a new record that copies every unlisted member from result; the
    /// anomaly pair is rebuilt from the two flag sets.
    /// </summary>
    public AdaptedAutoFitResult ApplyToResult(AdaptedAutoFitResult result)
    {
        return result with
               {
                       State = SimpleState,
                       AnomalyInfo = new AdaptedAutofitAnomalies(FoundFlags, PreviouslyFoundFlags),
                       ModelUpdated = ModelUpdated,
                       TargetMatchCompleted = TargetMatchCompleted
               };
    }

    /// <summary>
    /// A null result gives null rather than an empty object; dataManager is only used to build the
    /// spectra.
    /// </summary>
    public static MonauralAutoFitOperationSessionData? CreateFromResult(AdaptedAutoFitResult? result, AcousticModelUpdateDataManager dataManager)
    {
        if (result is null)
        {
            return null;
        }

        return new MonauralAutoFitOperationSessionData
               {
                       SimpleState = result.State,
                       FoundFlags = result.AnomalyInfo.FoundAnomalyFlags,
                       PreviouslyFoundFlags = result.AnomalyInfo.PreviouslySeenFlags,
                       ModelUpdated = result.ModelUpdated,
                       TargetMatchCompleted = result.TargetMatchCompleted,
                       AcousticModelSpectra = AcousticModelSpectraSessionData.CreateFromManager(dataManager)
               };
    }
}
