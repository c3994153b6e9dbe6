/*
 * Describes one discovered device: its model, the server version and serial it reported, its
 * network address and, optionally, one service it offers. Model pairs a Symbol with a display
 * label, and NetworkScanner assigns only the four static models. Identity rests on the serial
 * alone, compared without regard to letter case, so two records for the same unit that carry
 * different services compare equal.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net;
using System.Reflection;

namespace Gallavia.Common
{
    internal class Equipment : IEquipment
    {
        public class Model : IModel
        {
            private ISymbol _symbol;
            private string _name;

            public ISymbol symbol
            {
                get { return _symbol; }
            }

            public string label
            {
                get { return _name; }
            }

            /// <summary>
            /// Compares only the symbols, through Symbol.isEqual, so the label plays no part; a
            /// null argument throws.
            /// </summary>
            public bool isEqual(IModel model)
            {
                return model.symbol.isEqual(symbol);
            }

            public override string ToString()
            {
                return _symbol.name;
            }

            internal Model(ISymbol symbol, string name)
            {

                _symbol = symbol;
                _name = name;
            }
        }

        public static readonly Model VF1;
        public static readonly Model VF2;
        public static readonly Model AXIOM;
        public static readonly Model RM500SL;

        private IModel _model;


        public IModel model
        {
            get { return _model; }
        }
        private IService _service;


        private string _serverversion;


        private string _serial;


        public string serverversion
        {
            get { return _serverversion; }
        }
        private IPAddress _ipaddress;


        public string serial
        {
            get { return _serial; }
        }

        public IPAddress ipaddress
        {
            get { return _ipaddress; }
        }

        public IService service
        {
            get { return _service; }
        }

        /// <summary>
        /// Reports the version of the assembly that contains this class, read on each call, not
        /// anything received from the device.
        /// </summary>
        public string apiversion
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }

        /// <summary>
        /// Leaves service null; use the five-argument form when the record stands for a particular
        /// service.
        /// </summary>
        public Equipment(IModel model, string serverVersion, string serial, IPAddress ipaddress)
        {

            _model = model;
            _serverversion = serverVersion;
            _serial = serial;
            _ipaddress = ipaddress;
        }

        public Equipment(IModel model, string serverVersion, string serial, IPAddress ipaddress, IService service)
        {

            _model = model;
            _serverversion = serverVersion;
            _serial = serial;
            _ipaddress = ipaddress;
            _service = service;
        }

        /// <summary>
        /// Runs before the first use of Equipment, so VF1 through RM500SL exist by the time
        /// NetworkScanner picks one for a parsed model string.
        /// </summary>
        static Equipment()
        {
            VF1 = new Model(new Symbol("vf1"), "Verifit");
            VF2 = new Model(new Symbol("vf2"), "Verifit2");
            AXIOM = new Model(new Symbol("axiom"), "Axiom");
            RM500SL = new Model(new Symbol("rm500sl"), "RM500SL");
        }

        /// <summary>
        /// Holds one service entry: a short symbol used for matching, a display name, a port and
        /// two flags.
        /// </summary>
        public class Service : IService
        {
            private string _symbol;
            private string _name;
            private int _port;
            private bool _avail;
            private bool _enabled;


            public string symbol
            {
                get { return _symbol; }
            }

            public string name
            {
                get { return _name; }
            }

            public int port
            {
                get { return _port; }
            }

            public bool enabled
            {
                get { return _enabled; }
            }

            public override string ToString()
            {
                return name;
            }

            internal Service(string symbol, string name, int port, bool avail, bool enabled)
            {
                this._symbol = symbol;
                this._name = name;
                this._port = port;
                this._avail = avail;
                this._enabled = enabled;
            }

            /// <summary>
            /// Both flags start false; the scanner uses this form only for its built-in filter
            /// list.
            /// </summary>
            internal Service(string symbol, string name, int port)
            {
                this._symbol = symbol;
                this._name = name;
                this._port = port;
                this._avail = false;
                this._enabled = false;
            }
        }

        /// <summary>
        /// Accepts only Equipment instances. Another IEquipment implementation with the same serial
        /// gives false here, though the typed overload below would accept it.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (!(obj is Equipment))
            {
                return false;
            }

            return Equals((IEquipment)(Equipment)obj);
        }

        /// <summary>
        /// Lowercases both serials before comparing, so ABC123 and abc123 match; a null serial on
        /// either side throws.
        /// </summary>
        public bool Equals(IEquipment equipment)
        {
            if (equipment == null)
            {
                return false;
            }
            return this._serial.ToLower().Equals(equipment.serial.ToLower());
        }

        public override int GetHashCode()
        {
            return this._serial.GetHashCode();
        }

    }
}
