/*
 * Adds an input-level category and an integer level to a curve set, so that measurements can be
 * grouped by category.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ProFit.Application.FittingLogicCore.Managers.AutoRealEar;

public class LevelCurveSetModel<XType,YType> : CurveSetModel<XType,YType> where XType : INumber<XType>
                                                                              where YType : INumber<YType>
{
    /// <summary>
    /// The JSON constructor starts with no curves. Curves, category and level are then filled by
    /// the serializer through the private setters.
    /// </summary>
    [JsonConstructor]
    private LevelCurveSetModel() : base(Array.Empty<SortedList<XType, YType>>()) { }

    /// <summary>
    /// The category is written as its enum name rather than its number.
    /// </summary>
    [JsonProperty]
    [JsonConverter(typeof(StringEnumConverter))]
    public InputLevelCategory InputLevelCategory { get; private set; }

    [JsonProperty]
    public int Level { get; private set; }
    
    public LevelCurveSetModel(InputLevelCategory inputLevelCategory, int level, params SortedList<XType,YType>[] curves) : base(curves)
    {
        this.InputLevelCategory = inputLevelCategory;
        this.Level = level;
    }
}
