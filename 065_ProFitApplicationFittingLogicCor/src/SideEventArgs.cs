/*
 * Event data naming one fitting side, built either from a FittingSide directly or from a Side
 * converted with ToFittingSide.
 */
using System;
using ProFit.Framework.Components;
using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Application.FittingLogicCore
{
    public class SideEventArgs : EventArgs
    {
        /// <summary>
        /// The Undefined initializer is always overwritten by either constructor.
        /// </summary>
        private readonly FittingSide _side = FittingSide.Undefined;

        public SideEventArgs(FittingSide side)
        {
            _side = side;
        }

        public SideEventArgs(Side side)
        {
            _side = side.ToFittingSide();
        }

        public FittingSide Side { get { return _side; } }
    }
}
