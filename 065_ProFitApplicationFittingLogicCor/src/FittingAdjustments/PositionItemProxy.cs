using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace ProFit.Application.FittingLogicCore.FittingAdjustments
{
    /// <summary>
    /// Forwards to a wrapped position item; until Initialize is called, Enabled reads false and
    /// subscriptions to Changed are silently dropped.
    /// </summary>
    public class PositionItemProxy : IPositionItem
    {
        private string _labelStringKey;

        //used for slider positions i.e. down, left-right, right.
        //the overriden labelstringkeys are only applicable if there is another implementation of PositionItemProxy's
        //instantiation classes that is transforming a larger posmap down into specific indexes.
        public IPositionItem RealPositionItem { get; private set; }

        public PositionItemProxy()
        {

        }

        public void Initialize(IPositionItem realPosItem)
        {
            RealPositionItem = realPosItem;
        }


        /// <summary>
        /// Only handlers added after Initialize are attached; handlers added before are lost, and
        /// replacing the wrapped item leaves earlier handlers on the old one.
        /// </summary>
        public virtual event EventHandler Changed
        {
            add
            {
                if (RealPositionItem != null)
                {
                    RealPositionItem.Changed += value;
                }
            }
            remove
            {
                if (RealPositionItem != null)
                {
                    RealPositionItem.Changed -= value;
                }
            }
        }

        public IReadOnlyList<object> ParameterValues => null;

        // we only need this if we're only using a subset of the available map positions (i.e. slider)
        // otherwise the labelstringkey is already set in the image fitting adjustment constructor that will use this proxy.
        public string LabelStringKey
        {
            get
            {
                // A local label overrides the wrapped item's label; set it to null to fall back to
                // the wrapped item.
                return _labelStringKey ?? RealPositionItem?.LabelStringKey;
            }
            set
            {
                _labelStringKey = value;
            }
        }

        public virtual bool Enabled
        {
            get
            {
                return RealPositionItem?.Enabled ?? false;
            }
            set
            {
                if (RealPositionItem != null)
                {
                    RealPositionItem.Enabled = value;
                }
            }
        }

        // used in the environment screen for tooltipping of environment images
        public string ToolTip { get; set; }

        /// <summary>
        /// The clone wraps a clone of the wrapped item but keeps neither the local label nor the
        /// tooltip, and its type is always the base proxy, even for subclasses.
        /// </summary>
        public virtual IPositionItem Clone()
        {
            if(RealPositionItem != null)
            {
                return new PositionItemProxy()
                {
                    RealPositionItem = RealPositionItem.Clone()
                };
            }
            return null;
        }
    }
}
