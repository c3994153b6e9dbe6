/*
 * Sends text commands to the fitting server over TCP and returns the newline-terminated reply, one
 * command at a time across the whole process. The socket and the pending-command list are static,
 * so every Transceiver instance shares them. command enqueues through holdingPattern, waits its
 * turn, opens a fresh connection, sends and reads, then closes the socket and dequeues in finally,
 * which releases the next caller. generateCommand frames requests as plain text or JSON-RPC, and
 * optional debug output goes to an allocated console and a log file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using Newtonsoft.Json.Linq;
using System.Threading;
using Newtonsoft.Json;
using Gallavia.Exceptions;
using Microsoft.Win32.SafeHandles;

namespace Gallavia.FittingSystem {
    /// <summary>
    /// Pairs a request's text with an id; the id is informational only, because the queue compares
    /// entries by reference.
    /// </summary>
    class Command {
        private int _id;
        private string _sendString;

        internal Command(int id, string sendString) {
            _id = id;
            _sendString = sendString;
        }

        internal int ID => _id;
        internal string SendString => _sendString;
    }

    class Transceiver {
        /// <summary>
        /// Static, so one connection slot is shared by all instances; it is closed and reset to
        /// null after every command.
        /// </summary>
        private static Socket _socket = null;
        private IPEndPoint _ipEndPoint;
        private string _apiKey;
        /// <summary>
        /// A per-instance counter, so two Transceiver objects each start their own sequence of
        /// JSON-RPC ids.
        /// </summary>
        private int _cmdID;

        ////////////////////////////////////////////////////////////////////////////////////
        // consts...
        private static int COMMAND_TIMEOUT { get { return 60000; } }      // in milliseconds
        private static int CONNECTION_TIMEOUT { get { return 60000; } }   // in milliseconds
        /// <summary>
        /// Used both as the socket buffer sizes and as the size of each receive chunk.
        /// </summary>
        private static int BUFFER { get { return 1024; } }
        /// <summary>
        /// Marks the end of a message in both directions: appended to each request and awaited at
        /// the end of each reply.
        /// </summary>
        private const string END_OF_TAG = "\n";

        ////////////////////////////////////////////////////////////////////////////////////
        //static
        static List<Command> _commands = new List<Command>();

        ////////////////////////////////////////////////////////////////////////////////////
        //important.  /SHOULD/ BE FALSE IN PERSISTANCE!!!!!!!!
        internal readonly bool _SHOWDEBUGOUTPUT = false;
        internal readonly bool _OUTPUTTOFILE = false;
        internal readonly string _OUTPUTFILE = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\" + "logfile.txt";

        ////////////////////////////////////////////////////////////////////////////////////
        // console aliasing...
        const int STD_OUTPUT_HANDLE = -11;
        const int MY_CODE_PAGE = 437;
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern IntPtr GetStdHandle(int nStdHandle);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern int AllocConsole();


        
        
        internal Transceiver(IPEndPoint ipEndPoint, string apiKey) {
            _ipEndPoint = ipEndPoint;
            _apiKey = apiKey;

            // Has an effect only when debug output is enabled.
            showConsole();
        }
        ~Transceiver() {
        }
        internal IPEndPoint getIPEndPoint() {
            return _ipEndPoint;
        }

        ////////////////////////////////////////////////////////////////////////////////////
        // accessors
        internal bool SHOWDEBUGOUTPUT() {
            return _SHOWDEBUGOUTPUT;
        }

        ////////////////////////////////////////////////////////////////////////////////////
        // write console and log file functionality
        private void showConsole() {
            // Allocates a console for the process, wraps its standard-output handle in a stream
            // that writes code page 437 with autoflush, and redirects Console to it, so trace
            // lines appear immediately.
            if (_SHOWDEBUGOUTPUT) {
                AllocConsole();
                IntPtr stdHandle = GetStdHandle(STD_OUTPUT_HANDLE);
                SafeFileHandle safeFileHandle = new SafeFileHandle(stdHandle, true);
                FileStream fileStream = new FileStream(safeFileHandle, FileAccess.Write);
                Encoding encoding = System.Text.Encoding.GetEncoding(MY_CODE_PAGE);
                StreamWriter standardOutput = new StreamWriter(fileStream, encoding);
                standardOutput.AutoFlush = true;
                Console.SetOut(standardOutput);
            }
        }
        private void writeToFile(string _line) {
            // The first write creates the file with a two-line header; later writes only append,
            // opening and closing the file each time.
            if (!File.Exists(_OUTPUTFILE)) {
                using (StreamWriter sw = File.CreateText(_OUTPUTFILE)) {
                    sw.WriteLine("---- SelmeMex Log --- ");
                    sw.WriteLine("---- " + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() + " --- ");
                }
            }
            using (StreamWriter sw = File.AppendText(_OUTPUTFILE)) {
                sw.WriteLine(_line);
            }
        }
        /// <summary>
        /// Replaces every occurrence of the API key before an outgoing line is logged; with no key
        /// set, the line comes back unchanged. Replies are logged without this step.
        /// </summary>
        private string hideKey(string line) {
            if (string.IsNullOrEmpty(_apiKey) || line == null) {
                return line;
            }
            return line.Replace(_apiKey, "***");
        }

        /// <summary>
        /// Blocks until earlier queued commands finish, then performs one full
        /// connect-send-receive-close cycle. With replyOptional true it returns null right after
        /// sending. A socket failure, including a 60-second send or receive timeout, becomes a
        /// ServerException. Other exceptions pass through unchanged, and the finally block still
        /// closes the socket and dequeues the command.
        /// </summary>
        internal string command(string sendString, bool replyOptional = false) {
            string replyString = null;

            Command mycommand = decodeCommand(sendString);
            holdingPattern(mycommand);

            try {
                // Because finally always nulls the socket, this branch runs for every command, so
                // each command uses its own TCP connection.
                if ((_socket == null) || !_socket.Connected) {
                    _socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    _socket.SendTimeout = COMMAND_TIMEOUT;
                    _socket.ReceiveTimeout = COMMAND_TIMEOUT;
                    _socket.SendBufferSize = BUFFER;
                    _socket.ReceiveBufferSize = BUFFER;
                    _socket.LingerState = new LingerOption(false, 0);
                    _socket.Connect(_ipEndPoint);
                }

                if (_socket.Connected) {
                    // Encoded as ASCII, so characters outside ASCII are sent as "?".
                    byte[] sb = Encoding.ASCII.GetBytes(sendString + END_OF_TAG);
                    _socket.Send(sb);

                    if (_SHOWDEBUGOUTPUT) {
                        string tempString = 
                            System.DateTime.Now.ToString("hh:mm:ss.fff tt") + "\t---> " + hideKey(sendString);
                        Console.WriteLine(tempString);
                        if (_OUTPUTTOFILE) {
                            writeToFile(tempString);
                        }
                    }

                    if (!replyOptional) {
                        byte[] buffer = new byte[BUFFER];
                        // Reads until the text ends with a newline; a connection closed before
                        // then returns 0 bytes and is reported as a socket error.
                        do {
                            int size = _socket.Receive(buffer, Transceiver.BUFFER, SocketFlags.None);   //this is a blocking thread!
                            if (size == 0) {
                                throw new SocketException((int)SocketError.ConnectionReset);
                            }
                            // replyString starts as null, and appending to null yields just the
                            // chunk; chunks accumulate until the text ends with the newline.
                            replyString += Encoding.ASCII.GetString(buffer, 0, size);
                        } while (!replyString.EndsWith(END_OF_TAG));
                        // Trim removes the terminating newline and any surrounding whitespace
                        // before the reply is logged and returned.
                        replyString = replyString.Trim();

                        if (_SHOWDEBUGOUTPUT) {
                            string tempString = 
                                System.DateTime.Now.ToString("hh:mm:ss.fff tt") + "\t<--- " + replyString;
                            Console.WriteLine(tempString);
                            if (_OUTPUTTOFILE) {
                                writeToFile(tempString);
                            }
                        }
                    }
                }
            } catch (SocketException e) {
                // A socket failure leaves the queue to the finally block, so the threads waiting
                // in holdingPattern are released only after the socket is closed.
                throw new ServerException(
                    ErrorEnum.ConnectionUnavailable,
                    "Transceiver.command",
                    sendString,
                    e.Message
                );
            } finally {
                // After a failed Connect the socket exists but is not connected, so only Close
                // runs; the command is removed last, after the socket is gone.
                if (_socket.Connected) {
                    _socket.Shutdown(SocketShutdown.Both);
                }
                _socket.Close();
                _socket = null;
                lock (_commands) {
                    _commands.Remove(mycommand);
                }
            }

            return replyString;
        }

        /// <summary>
        /// Polls every 100 ms until this command is at the head of the list. Commands are compared
        /// as objects, so two commands sharing an id are still told apart.
        /// </summary>
        internal void holdingPattern(Command myCommand) {
            lock (_commands) {
                // The entry stays in the list until command's finally removes it, so commands run
                // in the order they were added here.
                _commands.Add(myCommand);
            }
            while (true) {
                lock (_commands) {
                    if (_commands[0] == myCommand) {
                        break;
                    }
                }
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// With no prefix, (null, "serverInfo", null) gives "serverInfo"; with arguments, the
        /// format adds a space before the already space-prefixed list, so "configure" with
        /// ["-maxtmspl", "x"] gives "configure  -maxtmspl x". With prefix "VerifitLink3" and
        /// ["3.2.11"], the result is one-line JSON: jsonrpc "2.0", method "VerifitLink3", params
        /// holding the key, command "checkVersion 3.2.11" and a current-culture timestamp, plus the
        /// id.
        /// </summary>
        internal string generateCommand(string version, string method, string[] args) {
            DateTime time = DateTime.Now;

            // Incremented even for plain-text commands, which carry no id.
            ++_cmdID;
            string  returnString;

            string arguments = null;
            if ((args != null) && (args.Length > 0)) {
                arguments = "";
                foreach (string token in args) {
                    arguments += string.Format(" {0}", token);
                }
            }

            if (string.IsNullOrEmpty(version)) {
                if (string.IsNullOrEmpty(arguments)) {
                    returnString = string.Format("{0}", method);
                } else {
                    returnString = string.Format("{0} {1}", method, arguments);
                }
            } else {
                JObject posted = new JObject(
                    new JProperty("jsonrpc", "2.0"),
                    new JProperty("method", version)
                );

                JObject parameters = new JObject();
                parameters.Add("key", _apiKey);
                parameters.Add("command", string.Format("{0}{1}", method, arguments));
                parameters.Add("timestamp", time.ToString());

                posted.Add("params", parameters);
                posted.Add("id", _cmdID);

                returnString = posted.ToString(Formatting.None);
            }
            return returnString;
        }

        /// <summary>
        /// JSON requests reuse their own id; plain-text ones fail to parse and get a random id,
        /// which does not matter because the queue matches entries by reference.
        /// </summary>
        internal Command decodeCommand(string cmd) {
            int id = 0;
            try {
                JObject returnObject = new JObject();
                JObject parsedCommand = JObject.Parse(cmd);
                id = int.Parse(parsedCommand["id"].ToString());
            } catch (Exception) {
                id = (new Random()).Next();
            }
            return new Command(id, cmd);
        }
    }
}
