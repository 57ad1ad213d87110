/*
 * Holds the session and peer identity issued by the relay and stamps web requests with peer id and
 * secret headers. ToString prints only the session and peer, so the secret stays out of text such
 * as RelaySession's open log line.
 */
using UnityEngine.Networking;

namespace TacticsFootball.Game.Relay
{
    public sealed class RelayCredentials
    {
        private readonly string _secret;

        public string SessionId { get; }

        public string PeerId { get; }

        public RelayCredentials(string sessionId, string peerId, string secret)
        {
            SessionId = sessionId;
            PeerId = peerId;
            _secret = secret;
        }

        public void Apply(UnityWebRequest request)
        {
            request.SetRequestHeader("X-Peer-Id", PeerId);
            request.SetRequestHeader("X-Peer-Secret", _secret);
        }

        public override string ToString()
        {
            return "session=" + SessionId + " peer=" + PeerId;
        }
    }
}
