// Stand-in for a home router's UPnP Internet Gateway Device (not any device's code): a plain
// gateway written from what the game's UpnpIgd.cs sends and parses - an SSDP M-SEARCH answered with
// a LOCATION, a device description holding a WANIPConnection service with its controlURL, and the
// SOAP actions AddPortMapping, DeletePortMapping and GetExternalIPAddress. Mappings live in memory.

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace TacticsFootball.Servers
{
    /// <summary>
    /// SSDP on UDP at TF_UPNP_SSDP (default 127.0.0.1:1900; loopback addresses only, "off" turns it
    /// off, port 0 picks a free one, see <see cref="SsdpEndpoint"/>). Over HTTP:
    /// GET <c>/upnp/description.xml</c>, POST <c>/upnp/control/WANIPConn1</c> (SOAP),
    /// GET <c>/upnp/mappings</c> (JSON list for checking). GetExternalIPAddress answers
    /// TF_UPNP_EXTERNAL_IP (default 127.0.0.1).
    /// </summary>
    public sealed class UpnpGateway
    {
        const string DescriptionPath = "/upnp/description.xml";
        const string ControlPath = "/upnp/control/WANIPConn1";
        const string DeviceType = "urn:schemas-upnp-org:device:InternetGatewayDevice:1";
        const string ServiceType = "urn:schemas-upnp-org:service:WANIPConnection:1";
        const string SoapOpen = "<?xml version=\"1.0\"?><s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\" s:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\"><s:Body>";
        const string SoapClose = "</s:Body></s:Envelope>";

        readonly object _gate = new object();
        readonly Dictionary<string, Mapping> _mappings = new Dictionary<string, Mapping>();
        readonly string _ssdpSetting;
        readonly string _externalIp;
        readonly string _deviceUuid = Guid.NewGuid().ToString();
        readonly ILogger<UpnpGateway> _log;
        UdpClient _udp;
        CancellationTokenSource _stop;
        string _baseUrl = "http://127.0.0.1";

        /// <summary>
        /// Where the SSDP listener is bound, once the app has started; null when it is off.
        /// </summary>
        public IPEndPoint SsdpEndpoint { get; private set; }

        public UpnpGateway(IConfiguration configuration, ILogger<UpnpGateway> log)
        {
            _ssdpSetting = configuration["TF_UPNP_SSDP"] ?? "127.0.0.1:1900";
            _externalIp = configuration["TF_UPNP_EXTERNAL_IP"] ?? "127.0.0.1";
            _log = log;
        }

        public void Map(WebApplication app)
        {
            IPEndPoint endpoint = null;
            if (!string.Equals(_ssdpSetting, "off", StringComparison.OrdinalIgnoreCase))
            {
                if (!IPEndPoint.TryParse(_ssdpSetting, out endpoint) || !IPAddress.IsLoopback(endpoint.Address))
                {
                    throw new InvalidOperationException("TF_UPNP_SSDP must be a loopback address and port (e.g. 127.0.0.1:1900) or \"off\": " + _ssdpSetting);
                }
            }
            app.MapGet(DescriptionPath, context => ServerApp.WriteText(context, 200, "text/xml; charset=\"utf-8\"", Description()));
            app.MapPost(ControlPath, Control);
            app.MapGet("/upnp/mappings", ListMappings);
            app.Lifetime.ApplicationStarted.Register(() =>
            {
                var addresses = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()?.Addresses;
                string http = addresses?.FirstOrDefault(a => a.StartsWith("http://", StringComparison.OrdinalIgnoreCase));
                if (http != null) _baseUrl = LoopbackUrl(http);
                if (endpoint != null) StartSsdp(endpoint);
            });
            app.Lifetime.ApplicationStopping.Register(() =>
            {
                _stop?.Cancel();
                _udp?.Dispose();
            });
        }

        // ---- SSDP ---------------------------------------------------------------------------------

        void StartSsdp(IPEndPoint endpoint)
        {
            try
            {
                _udp = new UdpClient(endpoint);
            }
            catch (SocketException exception)
            {
                _log.LogError("SSDP listener not started on {Endpoint}: {Message}", endpoint, exception.Message);
                return;
            }
            SsdpEndpoint = (IPEndPoint)_udp.Client.LocalEndPoint;
            _stop = new CancellationTokenSource();
            _log.LogInformation("SSDP listener on udp://{Endpoint}, description {Url}", SsdpEndpoint, _baseUrl + DescriptionPath);
            _ = ListenSsdp(_udp, _stop.Token);
        }

        async Task ListenSsdp(UdpClient udp, CancellationToken stop)
        {
            while (!stop.IsCancellationRequested)
            {
                UdpReceiveResult datagram;
                try
                {
                    datagram = await udp.ReceiveAsync(stop);
                }
                catch (Exception exception) when (exception is OperationCanceledException || exception is ObjectDisposedException)
                {
                    return;
                }
                catch (SocketException)
                {
                    continue;
                }
                string answer = AnswerSearch(Encoding.UTF8.GetString(datagram.Buffer));
                if (answer == null) continue;
                try
                {
                    var bytes = Encoding.UTF8.GetBytes(answer);
                    await udp.SendAsync(bytes, bytes.Length, datagram.RemoteEndPoint);
                }
                catch (SocketException exception)
                {
                    _log.LogWarning("SSDP answer to {Endpoint} failed: {Message}", datagram.RemoteEndPoint, exception.Message);
                }
            }
        }

        /// <summary>
        /// The answer to an M-SEARCH for the gateway (or ssdp:all / upnp:rootdevice / one of its
        /// devices or the WAN connection service); null for anything else.
        /// </summary>
        string AnswerSearch(string request)
        {
            var lines = request.Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
            if (lines.Length == 0 || !lines[0].StartsWith("M-SEARCH ", StringComparison.OrdinalIgnoreCase)) return null;
            string man = Header(lines, "MAN");
            string st = Header(lines, "ST");
            if (man == null || !man.Trim('"').Equals("ssdp:discover", StringComparison.OrdinalIgnoreCase) || st == null) return null;
            bool matches = st == "ssdp:all" || st == "upnp:rootdevice"
                || st.StartsWith("urn:schemas-upnp-org:device:InternetGatewayDevice:", StringComparison.Ordinal)
                || st.StartsWith("urn:schemas-upnp-org:device:WANDevice:", StringComparison.Ordinal)
                || st.StartsWith("urn:schemas-upnp-org:device:WANConnectionDevice:", StringComparison.Ordinal)
                || st.StartsWith("urn:schemas-upnp-org:service:WANIPConnection:", StringComparison.Ordinal);
            if (!matches) return null;
            string target = st == "ssdp:all" ? DeviceType : st;
            return "HTTP/1.1 200 OK\r\n" +
                   "CACHE-CONTROL: max-age=120\r\n" +
                   "EXT:\r\n" +
                   "LOCATION: " + _baseUrl + DescriptionPath + "\r\n" +
                   "SERVER: Linux UPnP/1.1 TacticsFootballStandIn/1.0\r\n" +
                   "ST: " + target + "\r\n" +
                   "USN: uuid:" + _deviceUuid + "::" + target + "\r\n" +
                   "\r\n";
        }

        static string Header(string[] lines, string name)
        {
            foreach (var line in lines.Skip(1))
            {
                int colon = line.IndexOf(':');
                if (colon > 0 && line.Substring(0, colon).Trim().Equals(name, StringComparison.OrdinalIgnoreCase)) return line.Substring(colon + 1).Trim();
            }
            return null;
        }

        static string LoopbackUrl(string address)
        {
            var uri = new Uri(address.Replace("://+", "://127.0.0.1").Replace("://*", "://127.0.0.1"));
            string host = uri.Host == "0.0.0.0" || uri.Host == "[::]" || uri.Host == "localhost" ? "127.0.0.1" : uri.Host;
            return uri.Scheme + "://" + host + ":" + uri.Port;
        }

        // ---- Description and SOAP control ---------------------------------------------------------

        string Description()
        {
            // The description lists an SCPDURL and an eventSubURL, but Map registers no route for
            // either path. A real gateway serves its service description and event subscriptions
            // at those URLs.
            return "<?xml version=\"1.0\"?>" +
                   "<root xmlns=\"urn:schemas-upnp-org:device-1-0\">" +
                   "<specVersion><major>1</major><minor>0</minor></specVersion>" +
                   "<device>" +
                   "<deviceType>" + DeviceType + "</deviceType>" +
                   "<friendlyName>Stand-in gateway</friendlyName>" +
                   "<UDN>uuid:" + _deviceUuid + "</UDN>" +
                   "<deviceList><device>" +
                   "<deviceType>urn:schemas-upnp-org:device:WANDevice:1</deviceType>" +
                   "<friendlyName>WAN</friendlyName>" +
                   "<deviceList><device>" +
                   "<deviceType>urn:schemas-upnp-org:device:WANConnectionDevice:1</deviceType>" +
                   "<friendlyName>WAN connection</friendlyName>" +
                   "<serviceList><service>" +
                   "<serviceType>" + ServiceType + "</serviceType>" +
                   "<serviceId>urn:upnp-org:serviceId:WANIPConn1</serviceId>" +
                   "<controlURL>" + ControlPath + "</controlURL>" +
                   "<eventSubURL>/upnp/event/WANIPConn1</eventSubURL>" +
                   "<SCPDURL>/upnp/WANIPConn1.xml</SCPDURL>" +
                   "</service></serviceList>" +
                   "</device></deviceList>" +
                   "</device></deviceList>" +
                   "</device>" +
                   "</root>";
        }

        /// <summary>
        /// Reads the action from the envelope body (the element's local name; its namespace is the
        /// service type echoed in the answer).
        /// </summary>
        async Task Control(HttpContext context)
        {
            string text = await ServerApp.ReadText(context);
            XmlElement action = null;
            try
            {
                var document = new XmlDocument { XmlResolver = null };
                document.LoadXml(text);
                var body = document.GetElementsByTagName("Body", "http://schemas.xmlsoap.org/soap/envelope/").OfType<XmlElement>().FirstOrDefault();
                action = body?.ChildNodes.OfType<XmlElement>().FirstOrDefault();
            }
            catch (XmlException)
            {
                action = null;
            }
            if (action == null)
            {
                await Fault(context, 401, "Invalid Action");
                return;
            }
            var args = action.ChildNodes.OfType<XmlElement>().ToDictionary(e => e.LocalName, e => e.InnerText.Trim(), StringComparer.Ordinal);
            string service = string.IsNullOrEmpty(action.NamespaceURI) ? ServiceType : action.NamespaceURI;
            switch (action.LocalName)
            {
                case "AddPortMapping":
                    await AddPortMapping(context, service, args);
                    break;
                case "DeletePortMapping":
                    await DeletePortMapping(context, service, args);
                    break;
                case "GetExternalIPAddress":
                    // The answer is the fixed configured value, not an address read from a WAN
                    // interface as on a real gateway.
                    await Answer(context, service, "GetExternalIPAddress", "<NewExternalIPAddress>" + SecurityElement.Escape(_externalIp) + "</NewExternalIPAddress>");
                    break;
                default:
                    await Fault(context, 401, "Invalid Action");
                    break;
            }
        }

        async Task AddPortMapping(HttpContext context, string service, Dictionary<string, string> args)
        {
            int externalPort = Port(args, "NewExternalPort");
            int internalPort = Port(args, "NewInternalPort");
            string protocol = Arg(args, "NewProtocol").ToUpperInvariant();
            string client = Arg(args, "NewInternalClient");
            int lease;
            int.TryParse(Arg(args, "NewLeaseDuration"), out lease);
            if (externalPort == 0 || internalPort == 0 || client.Length == 0 || (protocol != "UDP" && protocol != "TCP") || lease < 0)
            {
                await Fault(context, 402, "Invalid Args");
                return;
            }
            bool conflict = false;
            lock (_gate)
            {
                DropExpired();
                Mapping existing;
                string key = protocol + ":" + externalPort;
                if (_mappings.TryGetValue(key, out existing) && existing.InternalClient != client)
                {
                    conflict = true;
                }
                else
                {
                    // The mapping is only recorded in memory and no traffic is forwarded, so
                    // NewEnabled and NewRemoteHost are stored but have no effect. On a real
                    // gateway, the mapping changes how inbound packets are routed.
                    _mappings[key] = new Mapping
                    {
                        RemoteHost = Arg(args, "NewRemoteHost"),
                        ExternalPort = externalPort,
                        Protocol = protocol,
                        InternalPort = internalPort,
                        InternalClient = client,
                        Enabled = Arg(args, "NewEnabled") != "0",
                        Description = Arg(args, "NewPortMappingDescription"),
                        LeaseSeconds = lease,
                        ExpiresAt = lease > 0 ? DateTime.UtcNow.AddSeconds(lease) : DateTime.MaxValue
                    };
                }
            }
            if (conflict) await Fault(context, 718, "ConflictInMappingEntry");
            else await Answer(context, service, "AddPortMapping", string.Empty);
        }

        async Task DeletePortMapping(HttpContext context, string service, Dictionary<string, string> args)
        {
            string key = Arg(args, "NewProtocol").ToUpperInvariant() + ":" + Port(args, "NewExternalPort");
            bool removed;
            lock (_gate)
            {
                DropExpired();
                removed = _mappings.Remove(key);
            }
            if (removed) await Answer(context, service, "DeletePortMapping", string.Empty);
            else await Fault(context, 714, "NoSuchEntryInArray");
        }

        Task ListMappings(HttpContext context)
        {
            var list = new JsonArray();
            lock (_gate)
            {
                DropExpired();
                foreach (var m in _mappings.Values.OrderBy(m => m.ExternalPort))
                {
                    list.Add(new JsonObject
                    {
                        ["remoteHost"] = m.RemoteHost,
                        ["externalPort"] = m.ExternalPort,
                        ["protocol"] = m.Protocol,
                        ["internalPort"] = m.InternalPort,
                        ["internalClient"] = m.InternalClient,
                        ["enabled"] = m.Enabled,
                        ["description"] = m.Description,
                        ["leaseSeconds"] = m.LeaseSeconds
                    });
                }
            }
            return ServerApp.WriteJson(context, 200, new JsonObject { ["externalIp"] = _externalIp, ["mappings"] = list });
        }

        void DropExpired()
        {
            var now = DateTime.UtcNow;
            foreach (var key in _mappings.Where(pair => pair.Value.ExpiresAt <= now).Select(pair => pair.Key).ToList()) _mappings.Remove(key);
        }

        static string Arg(Dictionary<string, string> args, string name)
        {
            string value;
            return args.TryGetValue(name, out value) ? value : string.Empty;
        }

        static int Port(Dictionary<string, string> args, string name)
        {
            int port;
            return int.TryParse(Arg(args, name), out port) && port > 0 && port <= 65535 ? port : 0;
        }

        static Task Answer(HttpContext context, string service, string action, string argumentsXml)
        {
            string xml = SoapOpen + "<u:" + action + "Response xmlns:u=\"" + SecurityElement.Escape(service) + "\">" + argumentsXml + "</u:" + action + "Response>" + SoapClose;
            return ServerApp.WriteText(context, 200, "text/xml; charset=\"utf-8\"", xml);
        }

        static Task Fault(HttpContext context, int code, string description)
        {
            string xml = SoapOpen +
                         "<s:Fault><faultcode>s:Client</faultcode><faultstring>UPnPError</faultstring><detail>" +
                         "<UPnPError xmlns=\"urn:schemas-upnp-org:control-1-0\"><errorCode>" + code + "</errorCode>" +
                         "<errorDescription>" + description + "</errorDescription></UPnPError>" +
                         "</detail></s:Fault>" + SoapClose;
            return ServerApp.WriteText(context, 500, "text/xml; charset=\"utf-8\"", xml);
        }

        sealed class Mapping
        {
            public string RemoteHost, Protocol, InternalClient, Description;
            public int ExternalPort, InternalPort, LeaseSeconds;
            public bool Enabled;
            public DateTime ExpiresAt;
        }
    }
}
