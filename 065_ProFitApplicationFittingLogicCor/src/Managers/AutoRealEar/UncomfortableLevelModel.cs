/*
 * Pairs an uncomfortable-level curve set with its type. The type is written to JSON as the enum
 * name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ProFit.Application.FittingLogicCore.Managers.AutoRealEar;

public class UncomfortableLevelModel
{
    [JsonConstructor]
    private UncomfortableLevelModel() { }

    public UncomfortableLevelModel(CurveSetModel<int, double> data, UncomfortableLevelType type)
    {
        this.Data = data;
        this.Type = type;
    }

    public CurveSetModel<int, double> Data { get; set; }

    [JsonConverter(typeof(StringEnumConverter))]
    public UncomfortableLevelType Type { get; set; }
}
