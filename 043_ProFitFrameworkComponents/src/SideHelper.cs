/*
 * Tracks which fitting sides are in use as one FittingSide value, where Binaural stands for both
 * Left and Right and None for neither. Add and Remove treat that value like a two-element set, and
 * GetIntersection, GetComplement and DoesSideIntersect build set operations on top of it. The Side
 * overloads ignore Dormerex2Side.None and otherwise convert with ToFittingSide before delegating.
 */
using PRINOZO.Common.ComponentFramework.Data;
using System.Collections;
using System.Collections.Generic;

namespace ProFit.Framework.Components
{
public class SideHelper
{
    public SideHelper()
    {
        this.Side = FittingSide.None;
    }
    public SideHelper(FittingSide side)
    {
        this.Side = side;
    }

    private FittingSide _Side;
    public FittingSide Side
    {
        get
        {
            return _Side;
        }
        set
        {
            _Side = value;
        }
    }

    /// <summary>
    /// True when the stored value covers the requested side: Binaural covers Left, Right and
    /// itself, a single side covers only itself, and None covers nothing and is never covered.
    /// Example: stored Left, asking about Binaural gives false.
    /// </summary>
    public bool IsSideIncluded(FittingSide side)
    {
        if (this.IsNone)
            return false;
        if (side == FittingSide.None)
            return false;
        if (this.Side == side)
            return true;
        if (this.Side == FittingSide.Binaural)       
            return true;


        return false;
    }

    public bool IsSideIncluded(Side side)
    {
        if (side == Dormerex2Side.None)
            return false;

        return this.IsSideIncluded(side.ToFittingSide());
    }

    /// <summary>
    /// Merges a side into the set: adding the other single side widens it to Binaural (Left plus
    /// Right gives Binaural), and adding the same side again changes nothing. Adding None is
    /// ignored.
    /// </summary>
    public void Add(FittingSide side)
    {
        switch (side)
        {
            case FittingSide.Left:
            case FittingSide.Right:
                if (this.Side == FittingSide.None || this.Side == default(FittingSide))
                {
                    this.Side = side;
                }
                else
                {
                    if (side != this.Side)
                    {
                        this.Side = FittingSide.Binaural;
                    }
                }
                break;
            case FittingSide.Binaural:
                this.Side = side;                
                break;            
            default:
                break;
        }
    }

    public void Add(Side side)
    {
        if (side == Dormerex2Side.None)
            return;

        this.Add(side.ToFittingSide());
    }

    /// <summary>
    /// Takes a side out of the set: removing Left from Binaural leaves Right, removing the stored
    /// single side leaves None, and removing a side that is not held changes nothing. Removing
    /// Binaural clears to None.
    /// </summary>
    public void Remove(FittingSide side)
    {
        switch (side)
        {
            case FittingSide.Left:
                if(this.Side == FittingSide.Binaural)
                {
                    this.Side = FittingSide.Right;
                }
                else if (this.Side == FittingSide.Left)
                {
                    this.Side = FittingSide.None;
                }
                break;
            case FittingSide.Right:                
                if (this.Side == FittingSide.Binaural)
                {
                    this.Side = FittingSide.Left;
                }
                else if (this.Side == FittingSide.Right)
                {
                    this.Side = FittingSide.None;
                }
                break;
            case FittingSide.Binaural:
                this.Side = FittingSide.None;
                break;
            default:
                break;
        }
    }

    public void Remove(Side side)
    {
        if(side == Dormerex2Side.None)
            return;

        this.Remove(side.ToFittingSide());
    }

    /// <summary>
    /// Returns the sides held by both this helper and the argument. Example: stored Left with
    /// Binaural gives Left; stored Binaural with Right gives Right; stored Right with Left gives
    /// None.
    /// </summary>
    public FittingSide GetIntersection(FittingSide side)
    {
        switch(this.Side)
        {
            case FittingSide.Left:
            case FittingSide.Right:
                return  (side == this.Side || side == FittingSide.Binaural) ? this.Side : FittingSide.None;
            case FittingSide.Binaural:
                return (side == FittingSide.Left || side == FittingSide.Right || side == FittingSide.Binaural) ? side : FittingSide.None;
            default:
                return FittingSide.None;
        }
    }

    /// <summary>
    /// Works on a copy, so the stored side is untouched. Example: stored Binaural, complement of
    /// Left removes the intersection Left and returns Right; stored Left, complement of Right has
    /// intersection None, so Left comes back unchanged.
    /// </summary>
    public FittingSide GetComplement(FittingSide side)
    {
        var completedSide = new SideHelper(this.Side);
        completedSide.Remove(this.GetIntersection(side));

        return completedSide.Side;
    }

    public bool DoesSideIntersect(FittingSide side)
    {
        return (this.GetIntersection(side) != FittingSide.None);
    }

    public bool IsSingleSide
    {
        get
        {
            return ((this.Side == FittingSide.Left) || (this.Side == FittingSide.Right));
        }
    }

    /// <summary>
    /// Iterator to iterate from right to left of side(s) 
    /// </summary>
    public IEnumerable<FittingSide> SingleSideIterator
    {
        // Yields Right before Left; Binaural yields both, a single side yields one, None yields
        // nothing.
        get
        {
            if(this.IsSideIncluded(FittingSide.Right))
                yield return FittingSide.Right;
            if(this.IsSideIncluded(FittingSide.Left))
                yield return FittingSide.Left;     
        }
    }

    public IEnumerable<Side> SingleDormerex2SideIterator
    {
        get
        {
            if(this.IsSideIncluded(FittingSide.Right))
                yield return Dormerex2Side.Right;
            if(this.IsSideIncluded(FittingSide.Left))
                yield return Dormerex2Side.Left;     
        }
    }

    public bool IsNone
    {
        get { return (this.Side == FittingSide.None); }
    }

    /// <summary>
    /// Iterate between left and right without having to return FittingSide.Left after FittingSide.Right
    /// </summary>
    public static IEnumerable BinauralSingleSideIterator
    {
        // Yields Left then Right whatever the instance holds, as untyped objects.
        get
        {
            yield return Dormerex2Side.Left;
            yield return Dormerex2Side.Right;
        }
    }

    /// <summary>
    /// Iterate between left and right without having to return FittingSide.Left after FittingSide.Right
    /// </summary>
    public static IEnumerable<FittingSide> GenericBinauralSingleSideIterator
    {
        get
        {
            yield return FittingSide.Left;
            yield return FittingSide.Right;
        }
    }
}
}
