using System;
using System.Collections.Concurrent;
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
    /// Direct network play over one TCP connection: the host listens on a port and plays TeamA,
    /// the guest connects by address and plays TeamB. Kept across scene loads; socket reads run on
    /// background threads and every received message is handled on the main thread in Update.
    /// </summary>
    public sealed class NetworkSession : MonoBehaviour, ILatencyProbe
    {
        // One byte opens each message; strings follow BinaryWriter's length prefix.
        private const byte HelloMessage = 1;
        private const byte FullMessage = 2;
        private const byte ReadyMessage = 3;
        private const byte SnapshotMessage = 4;
        private const byte MatchMessage = 5;
        private const byte PingMessage = 6;
        private const byte PongMessage = 7;

        /// <summary>A sample not answered within this many seconds counts as failed.</summary>
        private const float LatencyTimeoutSeconds = 5f;

        public static NetworkSession Active { get; private set; }

        private readonly ConcurrentQueue<Action> _inbox = new ConcurrentQueue<Action>();
        private readonly ConcurrentQueue<int[]> _matchMessages = new ConcurrentQueue<int[]>();
        private TcpListener _listener;
        private volatile TcpClient _client;
        private BinaryWriter _writer;
        private volatile bool _closed;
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

        /// <summary>True once the other side's greeting arrived, until its connection closes.</summary>
        public bool OpponentConnected { get; private set; }

        public bool GuestReadyReceived { get; private set; }

        /// <summary>The host's router forwarding, removed when the session ends.</summary>
        public UpnpPortMapping PortMapping { get; set; }

        public int CurrentLatencyMs { get; private set; } = -1;

        public int LatencySampleRevision { get; private set; }

        /// <summary>Host: the guest has greeted. Guest: the host accepted and greeted back.</summary>
        public event Action Connected;

        /// <summary>Guest only: the connection could not be made or the host turned it away.</summary>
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
            var listener = new TcpListener(IPAddress.Any, port);
            listener.Start();
            NetworkSession session = Spawn("NetworkSession (host)", nickname);
            session.IsHost = true;
            session._listener = listener;
            session.Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            StartThread(session.AcceptLoop);
            Debug.Log($"[Sieć] Gospodarz nasłuchuje na porcie {session.Port}.");
            return session;
        }

        /// <summary>
        /// Starts connecting to a host and makes the session Active; Connected or JoinFailed tells
        /// how it went.
        /// </summary>
        public static NetworkSession Join(string address, int port, string nickname)
        {
            NetworkSession session = Spawn("NetworkSession (guest)", nickname);
            session.Port = port;
            StartThread(() => session.ConnectLoop(address, port));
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
            BinaryWriter writer = _writer;
            if (writer == null)
            {
                return;
            }
            try
            {
                writer.Write(kind);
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
                writer.Flush();
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
                // The read side sees the same broken connection and reports it.
                Debug.LogWarning("[Sieć] Wysyłanie nie powiodło się: " + e.Message);
            }
        }

        // ---- Socket threads -----------------------------------------------------------------

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return; // listener stopped
                }
                // The host is one connection itself, so a guest makes two and a second guest is
                // turned away.
                int connections = _client == null ? 1 : 2;
                if (!NetworkRules.CanAcceptNewConnection(connections))
                {
                    try
                    {
                        client.GetStream().WriteByte(FullMessage);
                    }
                    catch (IOException)
                    {
                    }
                    client.Close();
                    continue;
                }
                Attach(client);
                StartThread(() => ReadLoop(client));
            }
        }

        private void ConnectLoop(string address, int port)
        {
            var client = new TcpClient();
            try
            {
                client.Connect(address, port);
            }
            catch (Exception e) when (e is SocketException || e is ArgumentException)
            {
                client.Close();
                _inbox.Enqueue(() => Fail("Nie udało się połączyć z " + address + ":" + port + " (" + e.Message + ")."));
                return;
            }
            Attach(client);
            ReadLoop(client);
        }

        private void Attach(TcpClient client)
        {
            if (_closed)
            {
                client.Close();
                return;
            }
            client.NoDelay = true;
            _writer = new BinaryWriter(new BufferedStream(client.GetStream()), Encoding.UTF8);
            _client = client;
            _inbox.Enqueue(() => Send(HelloMessage, LocalNickname, null));
        }

        private void ReadLoop(TcpClient client)
        {
            bool refused = false;
            try
            {
                var reader = new BinaryReader(client.GetStream(), Encoding.UTF8);
                while (!refused)
                {
                    byte kind = reader.ReadByte();
                    switch (kind)
                    {
                        case HelloMessage:
                            string nickname = reader.ReadString();
                            _inbox.Enqueue(() => OnHello(nickname));
                            break;
                        case FullMessage:
                            // The host turned this guest away and closes the connection.
                            refused = true;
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
                        case PingMessage:
                            int[] ping = ReadInts(reader);
                            _inbox.Enqueue(() => Send(PongMessage, null, ping));
                            break;
                        case PongMessage:
                            int[] pong = ReadInts(reader);
                            _inbox.Enqueue(() => OnPong(pong[0]));
                            break;
                        default:
                            throw new IOException("nieznany komunikat " + kind);
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is SocketException)
            {
                // End of stream or a closed socket ends the connection.
            }
            _inbox.Enqueue(() => OnClosed(client, refused));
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

        private void OnClosed(TcpClient client, bool refused)
        {
            if (client != _client)
            {
                return;
            }
            bool wasConnected = OpponentConnected;
            _client = null;
            _writer = null;
            client.Close();
            OpponentConnected = false;
            if (_pingSentAt >= 0f)
            {
                EndLatencySample(-1);
            }
            if (IsHost && !wasConnected)
            {
                // Something that never greeted (not a game): keep waiting for a guest.
                return;
            }
            if (IsHost)
            {
                // One guest per hosted game: the match it joined cannot be handed to another.
                _listener?.Stop();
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
                Fail(refused ? "Gospodarz ma już komplet graczy." : "Gospodarz zamknął połączenie.");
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
            _listener?.Stop();
            _client?.Close();
            _client = null;
            _writer = null;
        }
    }
}
