using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TacticsFootball.Game.Relay
{
    /// <summary>
    /// A small corner panel over the match with the relay session's state: join code, revision,
    /// phase, peers, connection, and the ping with a sparkline of recent samples. It sits on the
    /// session's object, so it lives and dies with the session, and shows once the match scene
    /// binds its link; until then it stays hidden.
    /// </summary>
    public sealed class RelayDevOverlay : MonoBehaviour
    {
        /// <summary>The text is rebuilt twice a second, on unscaled time so pauses do not freeze it.</summary>
        private const float RefreshInterval = 0.5f;
        /// <summary>One ping every two seconds; the session runs at most one at a time anyway.</summary>
        private const float SampleInterval = 2f;
        /// <summary>The sparkline holds the last minute of samples.</summary>
        private const int SampleCount = 30;

        private readonly List<int> _samples = new List<int>();
        private RelaySession _session;
        private RelayMatchLink _link;
        private GameObject _canvasObject;
        private Text _state;
        private Text _ping;
        private PingSparkline _sparkline;
        private int _seenSampleRevision;
        private float _nextRefresh;
        private float _nextSample;

        /// <summary>
        /// Shows the overlay of the active session for the match's link; a null link hides it
        /// again. Does nothing without an active session.
        /// </summary>
        public static void Bind(RelayMatchLink link)
        {
            RelaySession session = RelaySession.Active;
            RelayDevOverlay overlay = session != null ? session.GetComponent<RelayDevOverlay>() : null;
            if (overlay == null) return;
            overlay._link = link;
            overlay._canvasObject.SetActive(link != null);
            overlay._nextRefresh = 0f;
        }

        private void Awake()
        {
            _session = GetComponent<RelaySession>();
            Canvas canvas = UiSupport.CreateCanvas("RelayDevOverlay", CanvasScaleProfile.Match);
            // Parented to the session's object, so it survives scene loads with the session.
            canvas.transform.SetParent(transform, false);
            // Above the match HUD, below the loading screen (30000).
            canvas.sortingOrder = 500;
            _canvasObject = canvas.gameObject;

            Image panel = UiSupport.CreateRetroPanel(canvas.transform, "RelayState", Vector2.zero, new Vector2(430f, 150f),
                new Color(UiSupport.Panel.r, UiSupport.Panel.g, UiSupport.Panel.b, 0.82f));
            // Bottom-left corner, 18 units in from both edges.
            RectTransform rect = panel.rectTransform;
            rect.anchorMin = rect.anchorMax = rect.pivot = Vector2.zero;
            rect.anchoredPosition = new Vector2(18f, 18f);

            _state = Label(panel.transform, TextAnchor.UpperLeft, new Vector2(12f, -10f), new Vector2(406f, 96f), UiSupport.Ink);
            _state.lineSpacing = 1.15f;
            _ping = Label(panel.transform, TextAnchor.MiddleLeft, new Vector2(12f, -114f), new Vector2(170f, 26f), UiSupport.Gold);

            var line = new GameObject("PingSparkline", typeof(RectTransform), typeof(CanvasRenderer), typeof(PingSparkline));
            RectTransform lineRect = (RectTransform)line.transform;
            lineRect.SetParent(panel.transform, false);
            lineRect.anchorMin = lineRect.anchorMax = lineRect.pivot = new Vector2(0f, 1f);
            lineRect.anchoredPosition = new Vector2(190f, -112f);
            lineRect.sizeDelta = new Vector2(226f, 30f);
            _sparkline = line.GetComponent<PingSparkline>();
            _sparkline.raycastTarget = false;

            _canvasObject.SetActive(false);
        }

        private void Update()
        {
            if (_link == null) return;
            float now = Time.unscaledTime;
            ILatencyProbe probe = LatencyProbes.Active;
            if (probe != null)
            {
                if (now >= _nextSample)
                {
                    _nextSample = now + SampleInterval;
                    probe.RequestLatencySample();
                }
                // A new revision means a sample finished; failed ones (-1) leave a gap in the
                // history rather than a dip to zero.
                if (probe.LatencySampleRevision != _seenSampleRevision)
                {
                    _seenSampleRevision = probe.LatencySampleRevision;
                    if (probe.CurrentLatencyMs >= 0) AddSample(probe.CurrentLatencyMs);
                    _nextRefresh = 0f;
                }
            }
            if (now < _nextRefresh) return;
            _nextRefresh = now + RefreshInterval;
            _state.text = Describe();
            int latency = probe != null ? probe.CurrentLatencyMs : -1;
            _ping.text = latency >= 0 ? "ping " + latency + " ms" : "ping —";
            _ping.color = PingColor(latency);
        }

        private void AddSample(int latencyMs)
        {
            if (_samples.Count == SampleCount) _samples.RemoveAt(0);
            _samples.Add(latencyMs);
            _sparkline.SetSamples(_samples.ToArray(), PingColor(latencyMs));
        }

        /// <summary>
        /// Four lines, e.g. "RELAY K7QX2M · Pokój Ala", "rev 12 · INPUT · seq 40 · połączono",
        /// the link's own label, and the opponent with the peer count.
        /// </summary>
        private string Describe()
        {
            int connected = 0;
            foreach (RelayPeerDto peer in _session.Peers)
            {
                if (peer.connected) connected++;
            }
            string opponent = _session.OpponentPresent
                ? _session.OpponentNickname + (_session.OpponentConnected ? " · połączony" : " · rozłączony")
                : "— czekamy na gracza";
            string waiting = _link.WaitingForPeers ? " · prezentacja " + _session.OpenPresentationId : "";
            return "RELAY " + _session.JoinCode + " · " + _session.RoomName + "\n"
                + "rev " + _session.CurrentRevision + " · " + _session.CurrentPhase + " · seq " + _session.LastSeq
                + " · " + ConnectionLabel(_session.ConnectionState) + waiting + "\n"
                + _link.TranscriptLabel + "\n"
                + "rywal: " + opponent + " · gracze " + connected + "/" + _session.Peers.Count;
        }

        private static string ConnectionLabel(RelayConnectionState state)
        {
            switch (state)
            {
                case RelayConnectionState.Connecting: return "łączenie";
                case RelayConnectionState.Connected: return "połączono";
                case RelayConnectionState.Reconnecting: return "ponawianie";
                case RelayConnectionState.Resyncing: return "synchronizacja";
                default: return "zamknięte";
            }
        }

        /// <summary>Green up to 80 ms, gold up to 200 ms, red above that or without a sample.</summary>
        private static Color PingColor(int latencyMs)
        {
            if (latencyMs < 0 || latencyMs > 200) return new Color(0.91f, 0.36f, 0.34f);
            return latencyMs <= 80 ? new Color(0.29f, 0.83f, 0.53f) : UiSupport.Gold;
        }

        /// <summary>A mono label placed from the panel's top-left corner.</summary>
        private static Text Label(Transform parent, TextAnchor alignment, Vector2 position, Vector2 size, Color color)
        {
            Vector2 topLeft = new Vector2(0f, 1f);
            Text text = UiSupport.CreateText(parent, "", 14, alignment, topLeft, topLeft, topLeft, position, size, color);
            text.font = UiSupport.MonoFont;
            return text;
        }
    }
}
