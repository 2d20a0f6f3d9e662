/*
 * Queries a local pad service over UDP on loopback and keeps a list of per-pad details for other
 * code to read. Update refreshes that list at a fixed interval by sending a two-byte request for
 * each pad from the server socket and waiting a short time for each reply; socket failures
 * lengthen the interval. A second socket, bound to a fixed local port, receives streamed packets
 * through Poll, which callers drive with OPEN, then POLLING, then CLOSE. In debug mode it shows
 * service status text, logs held joystick buttons, and sends a promote request for pad 2 when
 * space is pressed. Errors go to a logger resolved lazily on first use.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using ZALRAZO.Utils.Log;
using ZALRAZO.Utils;

using ZALRAZO.Unity.PSMove;

using UnityEngine;
using System.Collections.Generic;

namespace ZALRAZO.Unity.XR
{
    [AddComponentMenu("ZALRAZO/XR/PSMove Scp Client")]
    public class PSMoveClient : MonoBehaviour, IPSMove_Wrapper
    {
        public bool debug = false;

        /// <summary>
        /// Extra seconds added to pollTime; each socket failure adds one and a success resets it to
        /// 0, e.g. pollTime 0.5 after three failures gives 3.5 seconds between attempts.
        /// </summary>
        int WaitBeforeRetry = 0; 

        /// <summary>
        /// The server timeout bounds the wait for each request reply and is set in Start; the
        /// client timeout bounds each Poll receive and is set on OPEN.
        /// </summary>
        private const int SERVER_TIMEOUT = 250; // ms
        private const int CLIENT_TIMEOUT = 500; // ms

        private string debugText;
        public float pollTime = 0.5f;
        private float lastPoll = 0;

        private static ZALRAZO.Utils.Log.ILogger _logger;

        /// <summary>
        /// Rebuilt under a lock by UpdateDetails; the dsDetails getter hands out this live list,
        /// not a copy.
        /// </summary>
        private List<DsDetail> _dsDetails = new List<DsDetail>();
        public List<DsDetail> dsDetails
        {
            get
            {
                return _dsDetails;
            }
        }

        /// <summary>
        /// Requests go to this loopback endpoint; the server socket is never bound explicitly, so
        /// its first Send binds it to a system-chosen local port.
        /// </summary>
        IPEndPoint ipServer = new IPEndPoint(IPAddress.Loopback, 26760);
        UdpClient server = new UdpClient();

        /// <summary>
        /// The local endpoint that the poll socket binds to on OPEN; the unbound client created
        /// here is replaced there.
        /// </summary>
        IPEndPoint ipClient = new IPEndPoint(IPAddress.Loopback, 26761);
        UdpClient client = new UdpClient();

        
        void Start()
        {
            // Without this timeout, Receive in Detail and StatusData could block the main thread
            // indefinitely; with it, a missing reply throws SocketException after 250 ms.
            server.Client.ReceiveTimeout = SERVER_TIMEOUT;
        }

        void OnGUI()
        {
            if (debug == true)
            {
                GUI.Label(new Rect(0, 0, Screen.width, Screen.height), debugText);
            }
        }

        void Update()
        {
            // Uses unscaled time so refreshes continue while Time.timeScale is zero or slowed.
            if (Time.unscaledTime - lastPoll > pollTime + WaitBeforeRetry)
            {
                lastPoll = Time.unscaledTime;

                UpdateDetails();

                if (debug)
                {
                    debugText = DsDebug();

                    // Checks Unity's named joystick buttons 0 to 19 on joysticks 1 to 4, only on
                    // poll frames, so short presses between polls are not logged.
                    for(int joy=1; joy<=4; joy++)
                    {
                        for(int btn=0; btn<=19; btn++)
                        {
                            DebugJoystickButton(btn, joy);
                        }
                    }

                    if(Input.GetKeyDown(KeyCode.Space) == true)
                    {
                        Promote(DsPadId.JOYSTICK_2);
                    }
                }
            }
        }

        private string formatJB(int buttonNum, int joystickId)
        {
            return string.Format("joystick {0} button {1}", joystickId, buttonNum);
        }

        private void DebugJoystickButton(int buttonNum, int joystickId = 1)
        {
            string name = formatJB(buttonNum, joystickId);
            if (Input.GetKey(name) == true)
            {
                logger.Info(name, gameObject);
            }
        }

        /// <summary>
        /// Clears the list, then asks for each pad from JOYSTICK_1 up to but not including INVALID;
        /// if a request throws, the list keeps only the pads added before it, and only
        /// SocketException increases the backoff.
        /// </summary>
        private void UpdateDetails()
        {
            lock (_dsDetails)
            {
                try
                {
                    _dsDetails.Clear();

                    for (DsPadId pad = DsPadId.JOYSTICK_1; pad < DsPadId.INVALID; pad++)
                    {
                        DsDetail detail = Detail(pad);
                        _dsDetails.Add(detail);
                    }

                    WaitBeforeRetry = 0;
                }
                catch (Exception e)
                {
                    logger.Exception(e, "Update details failed", gameObject);

                    if(e is SocketException)
                    {
                        WaitBeforeRetry++;
                        logger.Warn("Wait {0} seconds before retrying", WaitBeforeRetry);
                    }
                }
            }
        }

        /// <summary>
        /// Linear search that returns null when no entry has that pad, for instance before the
        /// first refresh.
        /// </summary>
        public DsDetail GetDetail(DsPadId id)
        {
            foreach(DsDetail d in _dsDetails)
            {
                if(d!=null && d.pad == id)
                {
                    return d;
                }
            }

            return null;
        }

        /// <summary>
        /// Sends the pad and a command byte, then reads one reply: byte 0 pad, 1 state, 2 model, 3
        /// connection, 4 battery, 5 to 10 the six-byte address; a reply shorter than 11 bytes makes
        /// Array.Copy throw, and a timeout throws to the caller.
        /// </summary>
        public DsDetail Detail(DsPadId Pad)
        {
            DsDetail detail = null;

            byte[] data = { (byte)Pad, 0x0A /* See .h */ };

            if (server.Send(data, data.Length, ipServer) == data.Length)
            {
                // Receive overwrites this with the reply's real source, so the initial value is
                // only a placeholder.
                IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                data = server.Receive(ref sender); //sender gets affected

                if (data.Length > 0)
                {
                    byte[] Address = new byte[6];
                    Array.Copy(data, 5, Address, 0, Address.Length);

                    detail = new DsDetail((DsPadId)data[0],
                        (DsState)data[1],
                        (DsModel)data[2],
                        Address,
                        (DsConnection)data[3],
                        (DsBattery)data[4]
                        );
                }
            }

            return detail;
        }

        /// <summary>
        /// Puts the first five status fields on separate lines; fewer fields throw inside the try,
        /// and the lines built so far are still returned.
        /// </summary>
        public string DsDebug()
        {
            string debug = string.Empty;

            try
            {
                string[] ds = StatusData();
                if (ds != null && ds.Length > 0)
                {
                    debug = string.Format("{0}\n", ds[0]);
                    debug += string.Format("{0}\n", ds[1]);
                    debug += string.Format("{0}\n", ds[2]);
                    debug += string.Format("{0}\n", ds[3]);
                    debug += string.Format("{0}\n", ds[4]);
                }
            }
            catch (Exception e)
            {
                logger.Exception(e, "Debug error", gameObject);
            }

            return debug;
        }

        /// <summary>
        /// The reply is decoded as UTF-16 little-endian and split on '^' with empty pieces dropped,
        /// e.g. "a^^b^" gives ["a","b"]; it returns null on any exception, including a receive
        /// timeout.
        /// </summary>
        public string[] StatusData()
        {
            string[] debug = null;

            try
            {
                byte[] data = { 0x00 /* ps move index */, 0x02 /* See .h */ };

                if (server.Send(data, data.Length, ipServer) == data.Length)
                {
                    IPEndPoint sender = new IPEndPoint(IPAddress.Loopback, 0);
                    data = server.Receive(ref sender); //sender gets affected

                    if (data.Length > 0)
                    {
                        string debugMessage = System.Text.Encoding.Unicode.GetString(data);
                        string[] debugArray = debugMessage.Split(new char[] { '^' }, StringSplitOptions.RemoveEmptyEntries);
                        debug = debugArray;
                    }
                    else
                    {
                        // A real receive timeout throws and goes to the catch; this branch handles
                        // only a zero-length reply.
                        Debug.Log("Timeout");
                    }
                }
            }
            catch (Exception e)
            {
                logger.Exception(e, "Status update failed", gameObject);
            }

            return debug;
        }

        /// <summary>
        /// Sends without waiting for a reply; true only means that Send did not throw.
        /// </summary>
        public bool Rumble(DsPadId Pad, byte Large, byte Small)
        {
            bool ok = false;

            try
            {
                byte[] data = { (byte)Pad, 0x01, Large, Small };

                server.Send(data, data.Length, ipServer);
                ok = true;
            }
            catch (Exception e)
            {
                logger.Exception(e, "Rumble pad failed", gameObject);
            }

            return ok;
        }

        /// <summary>
        /// Unlike Detail, the pad goes in the third byte and the first byte is 0.
        /// </summary>
        public void Promote(DsPadId Pad)
        {
            try
            {
                byte[] data = { 0x00, 0x05, (byte)Pad };

                server.Send(data, data.Length, ipServer);
            }
            catch (Exception e)
            {
                logger.Exception(e, "Promote pad failed", gameObject);
            }
        }

        /// <summary>
        /// OPEN binds a new socket to ipClient and fails if the port is taken; POLLING reads one
        /// datagram into a 96-byte buffer and parses it, waiting up to the client timeout; CLOSE
        /// closes the socket and clears it. Only a successful POLLING returns a packet, and every
        /// other case returns null.
        /// </summary>
        public DsPacket Poll(PollState state)
        {
            DsPacket packet = null;

            try
            {
                switch (state)
                {
                    case PollState.OPEN:

                        client = new UdpClient(ipClient);
                        client.Client.ReceiveTimeout = CLIENT_TIMEOUT;

                        break;
                    case PollState.POLLING:

                        if (client != null)
                        {
                            DsPacket p = new DsPacket();
                            byte[] data = new byte[96];

                            client.Client.Receive(data);

                            packet = p.Load(data);
                        }

                        break;
                    case PollState.CLOSE:

                        if (client != null)
                        {
                            client.Client.Close();
                            client = null;
                        }

                        break;
                }
            }
            catch (Exception e)
            {
                logger.Exception(e, "Polling failed", gameObject);
            }

            return packet;
        }

        /// <summary>
        /// Fetched once from Implementator and cached in a static shared by all instances; until an
        /// ILogging implementation is available it returns null, and the lookup is retried on each
        /// access.
        /// </summary>
        public static ZALRAZO.Utils.Log.ILogger logger
        {
            get
            {
                if (_logger == null)
                {
                    ILogging logging = Implementator.Get<ILogging>();
                    if (logging != null)
                    {
                        _logger = logging.Get("UnityLogger", "PSMOVE");
                    }
                }

                return _logger;
            }
        }


    }
}
