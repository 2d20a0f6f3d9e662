using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;

namespace ZALRAZO.Unity.ThreadSafe
{
    /// <summary>
    /// Application values that worker threads may read: Unity's own properties may only be read on
    /// the main thread, so they are copied there before the first scene loads.
    /// </summary>
    public static class Application
    {
        private static string _unityVersion;

        public static string unityVersion
        {
            get { return _unityVersion ?? (_unityVersion = UnityEngine.Application.unityVersion); }
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void Initialize()
        {
            _unityVersion = UnityEngine.Application.unityVersion;
        }
    }

    /// <summary>
    /// Network values for worker threads.
    /// </summary>
    public static class Network
    {
        private static string _ipAddress;

        /// <summary>
        /// The first IPv4 address of this machine ("127.0.0.1" when it has none).
        /// </summary>
        public static string ipAddress
        {
            get
            {
                if (_ipAddress == null)
                {
                    string address = "127.0.0.1";
                    try
                    {
                        IPAddress found = Dns.GetHostAddresses(Dns.GetHostName()).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
                        if (found != null)
                            address = found.ToString();
                    }
                    catch (SocketException)
                    {
                    }
                    _ipAddress = address;
                }
                return _ipAddress;
            }
        }
    }
}
