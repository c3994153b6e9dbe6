/*
 * Holds one or more curves, each a SortedList mapping X to Y, together with a timestamp and a
 * source string. For JSON, the curves are written and read through a private property as lists of
 * point objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Newtonsoft.Json;

namespace ProFit.Application.FittingLogicCore.Managers.AutoRealEar;

public class CurveSetModel<XType,YType> where XType : INumber<XType>
                                        where YType : INumber<YType>
{
    /// <summary>
    /// Replace makes Newtonsoft call the setter with a freshly read list instead of adding items to
    /// the list the getter returns. The setter rebuilds the SortedLists, so the points come back
    /// ordered by X. A duplicate X within one curve makes SortedList.Add throw.
    /// </summary>
    [JsonProperty(PropertyName = nameof(Curves), ObjectCreationHandling = ObjectCreationHandling.Replace)]
    private List<List<CurvePoint<XType,YType>>> CurvesSerialized
    {
        get
        {
            var result = new List<List<CurvePoint<XType,YType>>>();

            foreach (var curve in Curves)
            {
                var list = new List<CurvePoint<XType,YType>>();
                foreach (var pair in curve)
                {
                    list.Add(new CurvePoint<XType,YType>(pair.Key, pair.Value));
                }

                result.Add(list);
            }

            return result;
        }
        set
        {
            var list = new List<SortedList<XType,YType>>();
            foreach (var curve in value)
            {
                var sortedList = new SortedList<XType,YType>();
                foreach (var point in curve) sortedList.Add(point.X, point.Y);

                list.Add(sortedList);
            }

            Curves = list;
        }
    }

    [JsonIgnore]
    public List<SortedList<XType,YType>> Curves { get; private set; } = new();

    public DateTime? Timestamp { get; set; }

    [JsonConstructor]
    private CurveSetModel() { }

    /// <summary>
    /// The given curves are added in order, and the last one becomes Curve.
    /// </summary>
    public CurveSetModel(params SortedList<XType,YType>[] curves)
    {
        Curves.AddRange(curves);
    }
    
    public string Source { get; set; }

    /// <summary>
    /// Returns the last curve, or null when no curves exist.
    /// </summary>
    [JsonIgnore]
    public SortedList<XType,YType> Curve => Curves.LastOrDefault();
}
