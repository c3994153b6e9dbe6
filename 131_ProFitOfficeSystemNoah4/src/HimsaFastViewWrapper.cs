/*
 * Adapts a Himsa FastView to the IFastView interface, translating its format enum to
 * Noah4FastViewDataFormat and back. ActionWrapper.SetFastView builds one with the parameterless
 * constructor, sets the PNG format and the data, then passes it to the Noah action.
 */
using System;
using Himsa.Noah.Modules;

namespace ProFit.OfficeSystem.Noah4
{
    public class HimsaFastViewWrapper : IFastView
    {
        /// <summary>
        /// This is null when the first constructor is given null; IsSet reports that case, and Data
        /// and Format then return null and Unknown.
        /// </summary>
        private FastView _fastView;

        public HimsaFastViewWrapper(FastView fastView)
        {
            _fastView = fastView;
        }

        public HimsaFastViewWrapper()
        {
            _fastView = new FastView();
        }

        #region IFastView Members

        public DateTime CreateDate
        {
            get { return _fastView.CreateDate; }
        }

        public byte[] Data
        {
            get
            {
                if (_fastView != null)
                { return _fastView.Data; }
                else return null;
            }
            set
            {
                _fastView.Data = value;
            }
        }

        public Noah4FastViewDataFormat Format
        {
            get
            {
                if (_fastView == null) { return Noah4FastViewDataFormat.Unknown; }

                // Each Himsa format maps to the Noah4 member of the same name; any value outside
                // the four listed falls back to Unknown instead of failing.
                switch (_fastView.Format)
                {
                    case FastViewDataFormat.Unknown:
                        return Noah4FastViewDataFormat.Unknown;
                    case FastViewDataFormat.PNG:
                        return Noah4FastViewDataFormat.PNG;
                    case FastViewDataFormat.Other:
                        return Noah4FastViewDataFormat.Other;
                    case FastViewDataFormat.WangSoundsView:
                        return Noah4FastViewDataFormat.WangSoundsView;
                    default:
                        return Noah4FastViewDataFormat.Unknown;
                }
            }
            set
            {
                // With no underlying FastView the assignment is ignored; a value outside the four
                // listed is stored as Unknown.
                if (_fastView == null) { return; }

                switch (value)
                {
                    case Noah4FastViewDataFormat.Unknown:
                        _fastView.Format = FastViewDataFormat.Unknown;
                        break;
                    case Noah4FastViewDataFormat.PNG:
                        _fastView.Format = FastViewDataFormat.PNG;
                        break;
                    case Noah4FastViewDataFormat.Other:
                        _fastView.Format = FastViewDataFormat.Other;
                        break;
                    case Noah4FastViewDataFormat.WangSoundsView:
                        _fastView.Format = FastViewDataFormat.WangSoundsView;
                        break;
                    default:
                        _fastView.Format = FastViewDataFormat.Unknown;
                        break;
                }
            }
        }

        public DateTime LastModifiedDate
        {
            get { return _fastView.LastModifiedDate; }
        }

        public int Version
        {
            get { return _fastView.Version; }
        }

        /// <summary>
        /// True whenever a FastView is held, which follows the same IsSet convention that
        /// ActionWrapper checks on actions.
        /// </summary>
        public bool IsSet()
        {
            return _fastView != null;
        }

        #endregion
    }
}
