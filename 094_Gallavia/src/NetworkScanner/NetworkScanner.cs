/*
 * Discovers devices on an IPv4 range by pinging each address on its own background thread, then
 * fetching an XML services listing from each host that answers. Each listed service that is
 * available and matches the optional filter becomes an Equipment record. The record is added to a
 * shared list under a lock and announced through onFoundServer. onStart blocks its caller until
 * every worker thread has finished, then raises onDone; cancelScan only stops further addresses
 * from being launched.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using Gallavia.Common;
using System.Xml;
using System.IO;
using System.Threading;
using System.Net.NetworkInformation;

namespace Gallavia.NetworkScanner
{ 
    public class NetworkScanner : INetworkScanner
    {

        // where to go to get the list
        private string _modelServices = "http://<address>/services";

        // how long to wait for web service to respond
        private int _WEBTIMEOUT = 2500;
        //how long to wait for a positive ping
        private int _SCANNERPINGTIMEOUT = 1000;

        // private store for the list of threads. 
        private List<Thread> _myThreads = new List<Thread>();
        private List<IEquipment> _myGallaviaServers = new List<IEquipment>();
        private readonly object _serverLock = new object();
        /// <summary>
        /// Set by the range overload of onStart and read by every worker; null means any available
        /// service is kept.
        /// </summary>
        private string _Filter;
        private volatile bool _cancelRequested;

        // the Service descriptions for the services we are looking for
        private List<IService> GALLAVIAFILTERS = new List<IService>{
                new Equipment.Service("noah", "Gallavia NOAH Module", 8080),
                new Equipment.Service("remoteop", "Gallavia Remote App", 5900),
                new Equipment.Service("teleaud", "Gallavia TeleAudiology App", 5950),
                new Equipment.Service("clfs", "Gallavia Closed-Loop Fitting System", 8040)};

        /// <summary>
        /// Returns the list itself. onStart does not read it and matches services only on the
        /// servicefilter string.
        /// </summary>
        public List<IService> getFilters()
        {
            return GALLAVIAFILTERS;
        }

        /// <summary>
        /// Expects dotted IPv4 addresses; an IPv6 address makes the octet parsing or indexing throw
        /// before any thread starts.
        /// </summary>
        public void onStart(IPAddress ipFrom, IPAddress ipTo, string servicefilter)
        {

            _cancelRequested = false;
            string[] ipStartOctaves = ipFrom.ToString().Split('.');
            string[] ipEndOctaves = ipTo.ToString().Split('.');

            // allow just filtering by service name if they want
            if (servicefilter != null) { _Filter = servicefilter; } else { _Filter = null; }
            // iterate every address from the start to the end address and send off a thread for each address.
            for (int i = int.Parse(ipStartOctaves[0]); i <= int.Parse(ipEndOctaves[0]); i++)
            {
                for (int ii = (i == int.Parse(ipStartOctaves[0])) ? int.Parse(ipStartOctaves[1]) : 0; ii <= ((i == int.Parse(ipEndOctaves[0])) ? int.Parse(ipEndOctaves[1]) : 255); ii++)
                {
                    for (int iii = (i == int.Parse(ipStartOctaves[0]) && ii == int.Parse(ipStartOctaves[1])) ? int.Parse(ipStartOctaves[2]) : 0; iii <= ((i == int.Parse(ipEndOctaves[0]) && ii == int.Parse(ipEndOctaves[1])) ? int.Parse(ipEndOctaves[2]) : 255); iii++)
                    {
                        for (int iiii = (i == int.Parse(ipStartOctaves[0]) && ii == int.Parse(ipStartOctaves[1]) && iii == int.Parse(ipStartOctaves[2])) ? int.Parse(ipStartOctaves[3]) : 0; iiii <= ((i == int.Parse(ipEndOctaves[0]) && ii == int.Parse(ipEndOctaves[1]) && iii == int.Parse(ipEndOctaves[2])) ? int.Parse(ipEndOctaves[3]) : 255); iiii++)
                        {
                            // Cancelling does not leave the loops: remaining addresses are skipped
                            // one by one, and threads already started still run and are joined
                            // below.
                            if (_cancelRequested)
                            {
                                continue;
                            }
                            // Built as a fresh local inside the innermost loop, so each lambda
                            // captures its own address rather than the loop counters, which later
                            // iterations change.
                            string _address = i.ToString() + "." + ii.ToString() + "." + iii.ToString() + "." + iiii.ToString();
                            Thread t = new Thread(() => scanAddress(IPAddress.Parse(_address)));
                            t.IsBackground = true;
                            t.Start();
                            _myThreads.Add(t);
                            System.Threading.Thread.Sleep(1);
                        }
                    }
                }
            }
            // wait for all the threads to finish, then signal completion.
            foreach(Thread thr in _myThreads)
            {
                // Joining here makes onStart return only after every ping and detail fetch has
                // ended, so onDone follows all onFoundServer events of this scan.
                thr.Join();
            }
            ScanCompleted();
        }

        public void cancelScan()
        {
            _cancelRequested = true;
        }

        public void onStart(IPAddress ipFrom, IPAddress ipTo)
        {
            onStart(ipFrom, ipTo, null);
        }

        /// <summary>
        /// Scans one address through the same path and waits for it. It leaves _Filter as it is, so
        /// matching uses the filter from the last range scan, or none before any.
        /// </summary>
        public void onStart(IPAddress ipAddress)
        {

            Thread t = new Thread(() => scanAddress(ipAddress));
            t.IsBackground = true;
            t.Start();
            t.Join();
            ScanCompleted();
        }

        /// <summary>
        /// Hands out the shared list, not a copy; workers may still be adding to it while a scan
        /// runs.
        /// </summary>
        public List<IEquipment> getServerList()
        {
            return _myGallaviaServers;
        }

        private void scanAddress(IPAddress _myAddress)
        {
            try
            {
                Ping p = new Ping();
                // Only a Success status leads on to the services request, so a host that does not
                // answer ping is never queried.
                PingReply pr = p.Send(_myAddress, _SCANNERPINGTIMEOUT);
                if ( pr.Status == IPStatus.Success)
                {
                    // Joined at once, so this ping thread stays alive until the detail fetch, with
                    // its own request timeout, is done.
                    Thread t = new Thread(() => getServerDetails(_myAddress));
                    t.IsBackground = true;
                    t.Start();
                    t.Join();
                }
            }
            catch (Exception)
            {
                // this is thrown if no host is found at the address. Nothing to do.
            }
        }

        private void getServerDetails(IPAddress _address) {
            try
            {
               // The <address> token is replaced by the host's address. DownloadXML returns an
               // empty document rather than null when the request fails, so a failed host passes
               // the check below and finds no elements.
               System.Xml.XmlDocument _xmlcontext = DownloadXML(_modelServices.Replace("<address>", _address.ToString()), _WEBTIMEOUT);

                if (_xmlcontext != null)
                {

                    XmlNodeList gallaviaServer = _xmlcontext.GetElementsByTagName("GallaviaServer");

                    // get system info
                    IModel modelFound = null;
                    string serverversion = null;
                    string serial = null;
                    // When there are several GallaviaServer elements, the last one wins. A missing
                    // model, serial or version attribute throws, and the outer catch drops the
                    // host.
                    foreach (XmlNode serverName in gallaviaServer)
                    {
                        // Compared case-sensitively: any value other than vf1, vf2 or axiom,
                        // including VF1 in capitals, is recorded as RM500SL. With no
                        // GallaviaServer element, model, serial and version stay null on each
                        // record.
                        modelFound = (String.Equals(serverName.Attributes["model"].InnerText.ToString(), "vf1")) ? Equipment.VF1 :
                                                (String.Equals(serverName.Attributes["model"].InnerText.ToString(), "vf2")) ? Equipment.VF2 :
                                                (String.Equals(serverName.Attributes["model"].InnerText.ToString(), "axiom")) ? Equipment.AXIOM : 
                                                Equipment.RM500SL;
                        serial = serverName.Attributes["serial"].InnerText.ToString();
                        serverversion = serverName.Attributes["version"].InnerText.ToString();
                    }

                    // iterate through the list of services. There is one service element for each available service
                    XmlNodeList _xmlcontextList = _xmlcontext.GetElementsByTagName("Service");
                    foreach (XmlNode xmlnode in _xmlcontextList)
                    {
                        // parse and gather each service
                        string symbol = null;
                        string name = null;
                        string port = null;
                        bool avail = false;
                        bool enabled = false;
                        if (xmlnode.Attributes["symbol"] != null) {
                            symbol = xmlnode.Attributes["symbol"].InnerText.ToString();
                        }
                        if (xmlnode.Attributes["name"] != null) {
                            name = xmlnode.Attributes["name"].InnerText.ToString();
                        }
                        if (xmlnode.Attributes["port"] != null) {
                            port = xmlnode.Attributes["port"].InnerText.ToString();
                        }
                        if (xmlnode.Attributes["avail"] != null)
                        {
                            if (xmlnode.Attributes["avail"].InnerText.ToString() == "1" || xmlnode.Attributes["avail"].InnerText.ToString().ToLower() == "true") {
                                avail = true;
                            }
                        }
                        if (xmlnode.Attributes["enabled"] != null) { 
                            if (xmlnode.Attributes["enabled"].InnerText.ToString() == "1" || xmlnode.Attributes["enabled"].InnerText.ToString().ToLower() == "true") {
                                enabled = true;
                            }
                        }                 
                        // A service lacking symbol, name or port is dropped quietly. A port that
                        // is not a whole number makes int.Parse throw, which ends parsing for this
                        // host, though services already added stay in the list.
                        if (symbol != null && name != null && port != null)
                        {
                            IService service = new Equipment.Service(symbol, name, int.Parse(port), avail, enabled);
                            
                            // check if a filter was entered and either the service is not avilable or the service and filter do not match.
                            bool skip = false;
                            // With filter "noah", an available remoteop service is skipped and an
                            // available noah service is kept; with no filter, each available
                            // service is kept. enabled plays no part in the choice.
                            if (!avail || (_Filter != symbol && _Filter != null))
                            {
                                skip = true;
                            }
                             
                            // the service matches - report the server with it.
                            if (!skip)
                            {
                                // Adds one record per matching service, so a host offering two
                                // matching services appears twice with the same serial, and the
                                // two records compare equal.
                                addFoundServer(new Equipment(modelFound, serverversion, serial, _address, service));
                            }
                         }
                     }
                 }
            }
            catch (Exception)
            {
                // this is thrown if no Gallavia services are found. Nothing to do.
            }
        }

        private static XmlDocument DownloadXML(string textUri, int timeOutMilliseconds)
        {
            WebRequest myWebRequest = WebRequest.Create(textUri);
            myWebRequest.Timeout = timeOutMilliseconds;
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;

            try
            {
                string getTheString = null;
                StreamReader getTheStream = new StreamReader(myWebRequest.GetResponse().GetResponseStream());
                getTheString = getTheStream.ReadToEnd();
                getTheStream.Close();
                Stream input = new MemoryStream(Encoding.Default.GetBytes(getTheString));
                xmlDoc.Load(input);


            }
            catch (Exception)
            {
                // Timeout exception.
            }
            // Any failure, from a timeout to malformed XML, is swallowed, and the document is
            // returned as it stands, never null.
            return xmlDoc;
        }

        public event EventHandler<IEquipment> onFoundServer;
        /// <summary>
        /// Copies the delegate to a local before the null check, so a handler removed between check
        /// and call cannot cause a null invocation. Called from worker threads, so handlers run on
        /// those threads.
        /// </summary>
        public void FoundServer(IEquipment _myGallaviaServer)
        {
            EventHandler<IEquipment> handler = this.onFoundServer;
            if (handler != null)
            {
                handler(this, _myGallaviaServer);
            }
        }

        /// <summary>
        /// Raises the event after releasing the lock, so a slow handler does not keep other workers
        /// waiting to add their servers.
        /// </summary>
        private void addFoundServer(Equipment _myGallaviaServer) {
            lock (_serverLock)
            {
                _myGallaviaServers.Add(_myGallaviaServer);
            }
            FoundServer(_myGallaviaServer);
        }

        public event EventHandler onDone;
        public void ScanCompleted() {
            EventHandler handler = this.onDone;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
