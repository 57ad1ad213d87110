using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace TacticsFootball.Game
{
    /// <summary>
    /// The sending half of UpnpIgd: an SSDP search to the gateway, its device description, then
    /// SOAP AddPortMapping for the hosted port and DeletePortMapping when hosting ends. The search
    /// goes to TF_UPNP_SSDP (host:port, default 127.0.0.1:1900). Every failure is only logged: a
    /// game can still be joined where no forwarding is needed.
    /// </summary>
    public sealed class UpnpPortMapping
    {
        private const string SearchTarget = "urn:schemas-upnp-org:device:InternetGatewayDevice:1";
        private const string DefaultSearchEndpoint = "127.0.0.1:1900";
        private const int SearchTimeoutMs = 3000;
        private const int LeaseSeconds = 3600;

        private string _serviceType;
        private string _controlUrl;
        private ushort _port;

        /// <summary>True once the gateway is asked to forward, until that fails or is undone.</summary>
        public bool IsMapped => _controlUrl != null;

        /// <summary>Asks the gateway to forward the external port to the same port on this machine.</summary>
        public IEnumerator Add(ushort port)
        {
            string setting = Environment.GetEnvironmentVariable("TF_UPNP_SSDP");
            if (string.IsNullOrEmpty(setting))
            {
                setting = DefaultSearchEndpoint;
            }
            int colon = setting.LastIndexOf(':');
            if (colon <= 0 || !IPAddress.TryParse(setting.Substring(0, colon).Trim('[', ']'), out IPAddress address)
                || !int.TryParse(setting.Substring(colon + 1), out int searchPort) || searchPort <= 0 || searchPort > 65535)
            {
                Debug.LogWarning("[UPnP] Niepoprawny adres wyszukiwania TF_UPNP_SSDP: " + setting);
                yield break;
            }
            var gateway = new IPEndPoint(address, searchPort);

            Task<string[]> search = Task.Run(() => Search(gateway));
            while (!search.IsCompleted)
            {
                yield return null;
            }
            string[] found = search.Result;
            if (found == null || !UpnpIgd.TryParseLocation(found[0], out string location))
            {
                Debug.LogWarning("[UPnP] Brak odpowiedzi bramy na wyszukiwanie SSDP (" + gateway + ").");
                yield break;
            }

            string serviceType;
            string controlUrl;
            using (UnityWebRequest description = UnityWebRequest.Get(location))
            {
                description.timeout = 5;
                yield return description.SendWebRequest();
                if (description.result != UnityWebRequest.Result.Success
                    || !UpnpIgd.TryFindWanService(description.downloadHandler.text, location, out serviceType, out controlUrl))
                {
                    Debug.LogWarning("[UPnP] Opis bramy bez usługi WAN: " + location + " (" + description.error + ").");
                    yield break;
                }
            }

            // Kept before the answer, so hosting ended meanwhile still deletes what may be added.
            _serviceType = serviceType;
            _controlUrl = controlUrl;
            _port = port;
            string arguments = UpnpIgd.BuildAddPortMappingArguments(port, port, found[1], LeaseSeconds);
            using (UnityWebRequest request = Soap(controlUrl, serviceType, "AddPortMapping", arguments))
            {
                yield return request.SendWebRequest();
                if (request.result != UnityWebRequest.Result.Success)
                {
                    _controlUrl = null;
                    Debug.LogWarning($"[UPnP] AddPortMapping {port} odrzucone: {request.error} {request.downloadHandler.text}");
                    yield break;
                }
            }
            Debug.Log($"[UPnP] Przekierowano port {port} na {found[1]}.");
        }

        /// <summary>Removes the mapping without waiting; the request disposes itself when done.</summary>
        public void DeleteAndForget()
        {
            if (!IsMapped)
            {
                return;
            }
            UnityWebRequest request = Soap(_controlUrl, _serviceType, "DeletePortMapping", UpnpIgd.BuildDeletePortMappingArguments(_port));
            ushort port = _port;
            _controlUrl = null;
            request.SendWebRequest().completed += _ =>
            {
                if (request.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogWarning($"[UPnP] DeletePortMapping {port} nie powiodło się: {request.error}");
                }
                request.Dispose();
            };
        }

        /// <summary>
        /// Sends the M-SEARCH and waits for one answer; returns it with this machine's address on
        /// the route to the gateway, or null.
        /// </summary>
        private static string[] Search(IPEndPoint gateway)
        {
            try
            {
                using (var udp = new UdpClient(gateway.AddressFamily))
                {
                    udp.Client.ReceiveTimeout = SearchTimeoutMs;
                    udp.Connect(gateway);
                    byte[] request = Encoding.ASCII.GetBytes(UpnpIgd.BuildSearchRequest(SearchTarget));
                    udp.Send(request, request.Length);
                    IPEndPoint from = null;
                    string response = Encoding.ASCII.GetString(udp.Receive(ref from));
                    return new[] { response, ((IPEndPoint)udp.Client.LocalEndPoint).Address.ToString() };
                }
            }
            catch (SocketException)
            {
                return null;
            }
        }

        private static UnityWebRequest Soap(string controlUrl, string serviceType, string action, string arguments)
        {
            byte[] body = Encoding.UTF8.GetBytes(UpnpIgd.BuildSoapEnvelope(serviceType, action, arguments));
            var request = new UnityWebRequest(controlUrl, "POST")
            {
                uploadHandler = new UploadHandlerRaw(body),
                downloadHandler = new DownloadHandlerBuffer(),
                timeout = 5
            };
            request.SetRequestHeader("Content-Type", "text/xml; charset=\"utf-8\"");
            request.SetRequestHeader("SOAPAction", "\"" + serviceType + "#" + action + "\"");
            return request;
        }
    }
}
