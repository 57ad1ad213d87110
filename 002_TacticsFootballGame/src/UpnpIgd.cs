using System;
using System.Xml;

namespace TacticsFootball.Game
{
    // Client side of UPnP Internet Gateway Device: the host asks the home router to forward a port.
    // This class is the pure half - the SSDP datagram, the description parsing and the SOAP envelopes -
    // so the parsing can be tested without a router.
    public static class UpnpIgd
    {
        // SSDP M-SEARCH, sent to the UPnP multicast group.
        public static string BuildSearchRequest(string searchTarget)
        {
            return "M-SEARCH * HTTP/1.1\r\n" +
                   "HOST: 239.255.255.250:1900\r\n" +
                   "MAN: \"ssdp:discover\"\r\n" +
                   "MX: 2\r\n" +
                   "ST: " + searchTarget + "\r\n" +
                   "\r\n";
        }

        // The LOCATION header of an SSDP response: where the gateway's device description lives.
        public static bool TryParseLocation(string ssdpResponse, out string location)
        {
            location = null;
            if (string.IsNullOrEmpty(ssdpResponse) || !ssdpResponse.StartsWith("HTTP/1.1 200", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            // Splitting on '\n' leaves a trailing '\r' on each line, which the Trim calls below
            // remove.
            foreach (var line in ssdpResponse.Split('\n'))
            {
                var separator = line.IndexOf(':');
                if (separator <= 0 || !line.Substring(0, separator).Trim().Equals("LOCATION", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                var value = line.Substring(separator + 1).Trim();
                // A LOCATION whose value is not an http(s) URL is passed over in case a later
                // header line supplies one.
                if (value.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                {
                    location = value;
                    return true;
                }
            }

            return false;
        }

        // Finds the WAN connection service (IP or PPP kind) in a device description and resolves its
        // control URL against the description URL. Routers nest these under WANConnectionDevice, so this
        // searches the whole document rather than a fixed path.
        public static bool TryFindWanService(string deviceXml, string descriptionUrl, out string serviceType, out string controlUrl)
        {
            serviceType = null;
            controlUrl = null;

            XmlDocument document;
            try
            {
                document = new XmlDocument();
                // With no resolver, loading never fetches an external DTD or entity named by the
                // document.
                document.XmlResolver = null;
                document.LoadXml(deviceXml);
            }
            catch (XmlException)
            {
                return false;
            }

            // The first WAN connection service with a usable control URL is taken.
            foreach (XmlNode service in document.GetElementsByTagName("service"))
            {
                var type = ChildText(service, "serviceType");
                var control = ChildText(service, "controlURL");
                // Matching uses Contains, so any version suffix such as ":1" or ":2" is accepted.
                if (type == null || control == null ||
                    !(type.Contains("WANIPConnection") || type.Contains("WANPPPConnection")))
                {
                    continue;
                }

                try
                {
                    controlUrl = new Uri(new Uri(descriptionUrl), control).AbsoluteUri;
                }
                catch (UriFormatException)
                {
                    continue; // a malformed control URL on this service; try the next one
                }

                // The full serviceType string is returned because it must be echoed exactly in the
                // SOAP envelope namespace and SOAPAction.
                serviceType = type;
                return true;
            }

            return false;
        }

        /// <summary>
        /// The action becomes an element bound to the service type's namespace. Action and
        /// arguments are inserted verbatim, so they must already be valid XML.
        /// </summary>
        public static string BuildSoapEnvelope(string serviceType, string action, string argumentsXml)
        {
            return "<?xml version=\"1.0\"?>" +
                   "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\" s:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\">" +
                     "<s:Body>" +
                       "<u:" + action + " xmlns:u=\"" + serviceType + "\">" + argumentsXml + "</u:" + action + ">" +
                     "</s:Body>" +
                   "</s:Envelope>";
        }

        // NewRemoteHost is left empty (any host) and NewProtocol is always UDP.
        public static string BuildAddPortMappingArguments(ushort externalPort, ushort internalPort, string internalClient, int leaseSeconds)
        {
            // Element order follows the AddPortMapping argument list, which some routers enforce.
            return "<NewRemoteHost></NewRemoteHost>" +
                   $"<NewExternalPort>{externalPort}</NewExternalPort>" +
                   "<NewProtocol>UDP</NewProtocol>" +
                   $"<NewInternalPort>{internalPort}</NewInternalPort>" +
                   "<NewInternalClient>" + internalClient + "</NewInternalClient>" +
                   "<NewEnabled>1</NewEnabled>" +
                   "<NewPortMappingDescription>TacticsFootball</NewPortMappingDescription>" +
                   $"<NewLeaseDuration>{leaseSeconds}</NewLeaseDuration>";
        }

        public static string BuildDeletePortMappingArguments(ushort externalPort)
        {
            // A mapping is identified by remote host, external port and protocol, so these must
            // match the values used when it was added.
            return "<NewRemoteHost></NewRemoteHost>" +
                   $"<NewExternalPort>{externalPort}</NewExternalPort>" +
                   "<NewProtocol>UDP</NewProtocol>";
        }

        public static bool TryParseExternalIp(string soapResponse, out string externalIp)
        {
            externalIp = null;
            if (string.IsNullOrEmpty(soapResponse))
            {
                return false;
            }

            // Any element of that name counts, wherever it is nested in the envelope.
            try
            {
                var document = new XmlDocument();
                document.XmlResolver = null;
                document.LoadXml(soapResponse);
                foreach (XmlNode element in document.GetElementsByTagName("NewExternalIPAddress"))
                {
                    // Elements holding only whitespace are skipped in favour of a later non-empty
                    // one.
                    var value = element.InnerText?.Trim();
                    if (!string.IsNullOrEmpty(value))
                    {
                        externalIp = value;
                        return true;
                    }
                }
            }
            catch (XmlException)
            {
                // A malformed response carries no address.
            }

            return false;
        }

        // Routers declare element namespaces inconsistently in their device descriptions, so child
        // lookups go by local name.
        private static string ChildText(XmlNode parent, string childName)
        {
            foreach (XmlNode child in parent.ChildNodes)
            {
                // Only direct children are examined, and the first one with the name wins.
                if (child.LocalName == childName)
                {
                    return child.InnerText?.Trim();
                }
            }

            return null;
        }
    }
}
