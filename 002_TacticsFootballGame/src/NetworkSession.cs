using System;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using TacticsFootball.Core;
using UnityEngine;

namespace TacticsFootball.Game
{
    /// <summary>
    /// Direct network play over UDP, the protocol the host's router forwarding maps: the host
    /// listens on a port and plays TeamA, the guest greets it by address and plays TeamB. Kept
    /// across scene loads; socket reads run on a background thread and every received message is
    /// handled on the main thread in Update.
    /// </summary>
    public sealed class NetworkSession : MonoBehaviour, ILatencyProbe
    {
        // One datagram a message. One byte opens it; hello, ready, snapshot and match messages then
        // carry a sequence number and are resent until acknowledged; strings follow BinaryWriter's
        // length prefix.
        private const byte HelloMessage = 1;
        private const byte FullMessage = 2;
        private const byte ReadyMessage = 3;
        private const byte SnapshotMessage = 4;
        private const byte MatchMessage = 5;
        private const byte PingMessage = 6;
        private const byte PongMessage = 7;
        private const byte AckMessage = 8;
        private const byte LeaveMessage = 9;

        /// <summary>A sample not answered within this many seconds counts as failed.</summary>
        private const float LatencyTimeoutSeconds = 5f;

        /// <summary>A side that sends nothing for this long (keep-alives go every 2 s) is gone.</summary>
        private const float PeerTimeoutSeconds = 10f;

        private const float KeepAliveSeconds = 2f;

        private const float ResendSeconds = 0.2f;

        public static NetworkSession Active { get; private set; }

        private readonly ConcurrentQueue<Action> _inbox = new ConcurrentQueue<Action>();
        private readonly ConcurrentQueue<int[]> _matchMessages = new ConcurrentQueue<int[]>();
        // Sent and not yet acknowledged, oldest first; the receive thread removes acknowledged ones.
        private readonly List<byte[]> _unacked = new List<byte[]>();
        private Socket _socket;
        private volatile IPEndPoint _peer;
        private volatile bool _closed;
        private volatile bool _heard;
        private bool _peerGone;
        private int _sendSequence;
        private int _receiveSequence;
        private float _lastHeardAt;
        private float _resendAt;
        private float _keepAliveAt;
        private int _pingId;
        private float _pingSentAt = -1f;

        public bool IsHost { get; private set; }

        /// <summary>The host always plays TeamA and the guest TeamB.</summary>
        public Team LocalTeam => NetworkRules.TeamFor(IsHost ? NetworkRole.Host : NetworkRole.Guest);

        /// <summary>Port the host listens on; 0 asked for a free one, which is reported here.</summary>
        public int Port { get; private set; }

        public string LocalNickname { get; private set; } = "";

        public string OpponentNickname { get; private set; } = "";

        public string GuestNickname => IsHost ? OpponentNickname : LocalNickname;

        /// <summary>True once the other side's greeting arrived, until it leaves or goes silent.</summary>
        public bool OpponentConnected { get; private set; }

        public bool GuestReadyReceived { get; private set; }

        /// <summary>The host's router forwarding, removed when the session ends.</summary>
        public UpnpPortMapping PortMapping { get; set; }

        public int CurrentLatencyMs { get; private set; } = -1;

        public int LatencySampleRevision { get; private set; }

        /// <summary>Host: the guest has greeted. Guest: the host accepted and greeted back.</summary>
        public event Action Connected;

        /// <summary>Guest only: the host did not answer or turned it away.</summary>
        public event Action<string> JoinFailed;

        public event Action GuestReady;

        public event Action GuestLeft;

        public event Action HostLeft;

        public event Action<MatchSnapshot> SnapshotReceived;

        /// <summary>
        /// Opens a host on the port and makes it Active; the caller ends any earlier session. A port
        /// already taken throws the SocketException.
        /// </summary>
        public static NetworkSession Host(int port, string nickname)
        {
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            try
            {
                socket.Bind(new IPEndPoint(IPAddress.Any, port));
            }
            catch (SocketException)
            {
                socket.Close();
                throw;
            }
            NetworkSession session = Spawn("NetworkSession (host)", nickname);
            session.IsHost = true;
            session._socket = socket;
            session.Port = ((IPEndPoint)socket.LocalEndPoint).Port;
            StartThread(() => session.ReceiveLoop(socket));
            Debug.Log($"[Sieć] Gospodarz nasłuchuje na porcie {session.Port}.");
            return session;
        }

        /// <summary>
        /// Starts greeting a host and makes the session Active; Connected or JoinFailed tells how it
        /// went.
        /// </summary>
        public static NetworkSession Join(string address, int port, string nickname)
        {
            NetworkSession session = Spawn("NetworkSession (guest)", nickname);
            session.Port = port;
            StartThread(() => session.JoinLoop(address, port));
            return session;
        }

        public static void DestroyActive()
        {
            if (Active == null)
            {
                return;
            }
            Active.Shutdown();
            Destroy(Active.gameObject);
            Active = null;
        }

        private static NetworkSession Spawn(string name, string nickname)
        {
            var go = new GameObject(name);
            DontDestroyOnLoad(go);
            NetworkSession session = go.AddComponent<NetworkSession>();
            session.LocalNickname = nickname ?? "";
            session._lastHeardAt = Time.realtimeSinceStartup;
            Active = session;
            return session;
        }

        private static void StartThread(ThreadStart body)
        {
            new Thread(body) { IsBackground = true, Name = "NetworkSession" }.Start();
        }

        // ---- Messages out -------------------------------------------------------------------

        public void SendReadyToHost()
        {
            Send(ReadyMessage, null, null);
        }

        /// <summary>One datagram: the text is about 60 bytes a player (0.5 KB for the default match).</summary>
        public void SendSnapshotToGuest(MatchSnapshot snapshot)
        {
            Send(SnapshotMessage, snapshot.Serialize(), null);
        }

        /// <summary>A match message is a few ints (a kind, a command's five, a checksum).</summary>
        public void SendMatchMessage(int[] values)
        {
            Send(MatchMessage, null, values);
        }

        /// <summary>Match messages wait here, in arrival order, until the match link takes them.</summary>
        public bool TryTakeMatchMessage(out int[] values)
        {
            return _matchMessages.TryDequeue(out values);
        }

        /// <summary>Times one ping to the other side; only one sample runs at once.</summary>
        public void RequestLatencySample()
        {
            if (_pingSentAt >= 0f || !OpponentConnected)
            {
                return;
            }
            _pingSentAt = Time.realtimeSinceStartup;
            Send(PingMessage, null, new[] { ++_pingId });
        }

        private void Send(byte kind, string text, int[] values)
        {
            if (_peer == null || _peerGone)
            {
                return;
            }
            bool reliable = kind != PingMessage && kind != PongMessage;
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream, Encoding.UTF8);
            writer.Write(kind);
            if (reliable)
            {
                writer.Write(_sendSequence++);
            }
            if (text != null)
            {
                writer.Write(text);
            }
            if (values != null)
            {
                writer.Write(values.Length);
                foreach (int value in values)
                {
                    writer.Write(value);
                }
            }
            byte[] datagram = stream.ToArray();
            if (reliable)
            {
                lock (_unacked)
                {
                    _unacked.Add(datagram);
                }
            }
            SendDatagram(datagram, _peer);
        }

        private void SendDatagram(byte[] datagram, IPEndPoint to)
        {
            try
            {
                _socket.SendTo(datagram, to);
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
            {
                // A lost datagram is resent, or the silence ends the session.
                Debug.LogWarning("[Sieć] Wysyłanie nie powiodło się: " + e.Message);
            }
        }

        // ---- Socket thread ------------------------------------------------------------------

        private void JoinLoop(string address, int port)
        {
            IPAddress target;
            try
            {
                IPAddress[] addresses = Dns.GetHostAddresses(address);
                target = Array.Find(addresses, a => a.AddressFamily == AddressFamily.InterNetwork) ?? addresses[0];
            }
            catch (Exception e) when (e is SocketException || e is ArgumentException || e is IndexOutOfRangeException)
            {
                _inbox.Enqueue(() => Fail("Nie udało się połączyć z " + address + ":" + port + " (" + e.Message + ")."));
                return;
            }
            var socket = new Socket(target.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
            socket.Bind(new IPEndPoint(target.AddressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any, 0));
            _socket = socket;
            if (_closed)
            {
                socket.Close();
                return;
            }
            _peer = new IPEndPoint(target, port);
            _inbox.Enqueue(() => Send(HelloMessage, LocalNickname, null));
            ReceiveLoop(socket);
        }

        private void ReceiveLoop(Socket socket)
        {
            var buffer = new byte[65536];
            while (true)
            {
                EndPoint from = new IPEndPoint(socket.AddressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any, 0);
                int length;
                try
                {
                    length = socket.ReceiveFrom(buffer, ref from);
                }
                catch (SocketException e) when (e.SocketErrorCode == SocketError.ConnectionReset)
                {
                    continue; // Windows reports here that an earlier datagram found no port
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
                {
                    return; // socket closed
                }
                try
                {
                    Receive((IPEndPoint)from, new BinaryReader(new MemoryStream(buffer, 0, length), Encoding.UTF8));
                }
                catch (IOException)
                {
                    // A short or garbled datagram is dropped.
                }
            }
        }

        private void Receive(IPEndPoint from, BinaryReader reader)
        {
            byte kind = reader.ReadByte();
            IPEndPoint peer = _peer;
            if (peer == null || !peer.Equals(from))
            {
                // Only a host takes a greeting from a new address. It is one connection itself, so
                // a guest makes two and a second guest is turned away.
                if (!IsHost || kind != HelloMessage)
                {
                    return;
                }
                if (!NetworkRules.CanAcceptNewConnection(peer == null ? 1 : 2))
                {
                    SendDatagram(new[] { FullMessage }, from);
                    return;
                }
                _peer = from;
                _inbox.Enqueue(() => Send(HelloMessage, LocalNickname, null));
            }
            _heard = true;
            switch (kind)
            {
                case FullMessage:
                    _inbox.Enqueue(() => OnPeerGone("Gospodarz ma już komplet graczy."));
                    return;
                case LeaveMessage:
                    _inbox.Enqueue(() => OnPeerGone("Gospodarz zamknął połączenie."));
                    return;
                case AckMessage:
                    int acknowledged = reader.ReadInt32();
                    lock (_unacked)
                    {
                        while (_unacked.Count > 0 && BinaryPrimitives.ReadInt32LittleEndian(new ReadOnlySpan<byte>(_unacked[0], 1, 4)) <= acknowledged)
                        {
                            _unacked.RemoveAt(0);
                        }
                    }
                    return;
                case PingMessage:
                    int[] ping = ReadInts(reader);
                    _inbox.Enqueue(() => Send(PongMessage, null, ping));
                    return;
                case PongMessage:
                    int[] pong = ReadInts(reader);
                    _inbox.Enqueue(() => OnPong(pong[0]));
                    return;
            }
            // Reliable messages are taken in order: a repeat is acknowledged again, one past the
            // next expected is dropped and comes again with the resends.
            int sequence = reader.ReadInt32();
            if (sequence > _receiveSequence)
            {
                return;
            }
            if (sequence == _receiveSequence)
            {
                switch (kind)
                {
                    case HelloMessage:
                        string nickname = reader.ReadString();
                        _inbox.Enqueue(() => OnHello(nickname));
                        break;
                    case ReadyMessage:
                        _inbox.Enqueue(OnReady);
                        break;
                    case SnapshotMessage:
                        string text = reader.ReadString();
                        _inbox.Enqueue(() => OnSnapshot(text));
                        break;
                    case MatchMessage:
                        _matchMessages.Enqueue(ReadInts(reader));
                        break;
                    default:
                        return;
                }
                _receiveSequence++;
            }
            var ack = new byte[5];
            ack[0] = AckMessage;
            BinaryPrimitives.WriteInt32LittleEndian(new Span<byte>(ack, 1, 4), _receiveSequence - 1);
            SendDatagram(ack, from);
        }

        private static int[] ReadInts(BinaryReader reader)
        {
            var values = new int[reader.ReadInt32()];
            for (int index = 0; index < values.Length; index++)
            {
                values[index] = reader.ReadInt32();
            }
            return values;
        }

        // ---- Main thread --------------------------------------------------------------------

        private void Update()
        {
            // A handler may end the session (e.g. back to the menu); what is left is then dropped.
            while (!_closed && _inbox.TryDequeue(out Action message))
            {
                message();
            }
            if (_pingSentAt >= 0f && Time.realtimeSinceStartup - _pingSentAt > LatencyTimeoutSeconds)
            {
                EndLatencySample(-1);
            }
            if (_closed || _peerGone || _peer == null)
            {
                return;
            }
            float now = Time.realtimeSinceStartup;
            if (_heard)
            {
                _heard = false;
                _lastHeardAt = now;
            }
            else if (now - _lastHeardAt > PeerTimeoutSeconds)
            {
                OnPeerGone("Nie udało się połączyć z " + _peer + " (brak odpowiedzi).");
                return;
            }
            if (now >= _resendAt)
            {
                _resendAt = now + ResendSeconds;
                lock (_unacked)
                {
                    foreach (byte[] datagram in _unacked)
                    {
                        SendDatagram(datagram, _peer);
                    }
                }
            }
            if (OpponentConnected && now >= _keepAliveAt)
            {
                // Ping 0 is never a latency sample; its pong only keeps the other side hearing us.
                _keepAliveAt = now + KeepAliveSeconds;
                Send(PingMessage, null, new[] { 0 });
            }
        }

        private void OnHello(string nickname)
        {
            OpponentNickname = nickname;
            OpponentConnected = true;
            Debug.Log($"[Sieć] Połączono z {(IsHost ? "gościem" : "gospodarzem")} {nickname}.");
            Connected?.Invoke();
        }

        private void OnReady()
        {
            GuestReadyReceived = true;
            GuestReady?.Invoke();
        }

        private void OnSnapshot(string text)
        {
            if (!MatchSnapshot.TryDeserialize(text, out MatchSnapshot snapshot))
            {
                Debug.LogError("[Sieć] Nieczytelny stan meczu od gospodarza.");
                return;
            }
            SnapshotReceived?.Invoke(snapshot);
        }

        private void OnPong(int id)
        {
            if (id == _pingId && _pingSentAt >= 0f)
            {
                // At least 1 ms, so -1 stays the only failure value.
                EndLatencySample(Mathf.Max(1, Mathf.RoundToInt((Time.realtimeSinceStartup - _pingSentAt) * 1000f)));
            }
        }

        private void EndLatencySample(int milliseconds)
        {
            _pingSentAt = -1f;
            CurrentLatencyMs = milliseconds;
            LatencySampleRevision++;
        }

        /// <summary>
        /// The other side left, went silent or turned this guest away; a guest that never got the
        /// host's greeting fails with the reason. One guest per hosted game: the socket closes, so
        /// the match it joined cannot be handed to another.
        /// </summary>
        private void OnPeerGone(string joinFailure)
        {
            if (_peerGone)
            {
                return;
            }
            _peerGone = true;
            _socket.Close();
            bool wasConnected = OpponentConnected;
            OpponentConnected = false;
            if (_pingSentAt >= 0f)
            {
                EndLatencySample(-1);
            }
            if (IsHost)
            {
                Debug.Log("[Sieć] Gość rozłączył się.");
                GuestLeft?.Invoke();
            }
            else if (wasConnected)
            {
                Debug.Log("[Sieć] Gospodarz rozłączył się.");
                HostLeft?.Invoke();
            }
            else
            {
                Fail(joinFailure);
            }
        }

        private void Fail(string message)
        {
            Debug.LogWarning("[Sieć] " + message);
            JoinFailed?.Invoke(message);
        }

        // ---- Lifecycle ----------------------------------------------------------------------

        private void OnDestroy()
        {
            // Clears Active only if it still points here, so a stale object leaves a newer session alone.
            Shutdown();
            if (Active == this)
            {
                Active = null;
            }
        }

        private void Shutdown()
        {
            if (_closed)
            {
                return;
            }
            _closed = true;
            PortMapping?.DeleteAndForget();
            if (_peer != null && !_peerGone)
            {
                SendDatagram(new[] { LeaveMessage }, _peer);
            }
            _socket?.Close();
        }
    }
}
