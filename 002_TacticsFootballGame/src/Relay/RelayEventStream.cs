/*
 * Keeps a RelaySession fed with events by running a polling coroutine on the session itself. Each
 * round sends one PollEvents request starting from the session's LastSeq. A successful response
 * goes to Receive, and the next poll starts at once. A failure either triggers a Reconnect-based
 * resync (410, 401 or 404) or falls through to an exponential backoff. State moves among
 * Connected, Resyncing, Reconnecting and Closed, and StateChanged is raised only when it actually
 * changes. Every resume point rechecks _running, so Stop can be called in the middle of a request.
 */
using System;
using System.Collections;
using UnityEngine;

namespace TacticsFootball.Game.Relay
{
    public sealed class RelayEventStream
    {
        private readonly RelaySession _session;
        private Coroutine _loop;
        /// <summary>
        /// Handle of the poll now awaiting a reply. It is null between rounds, and Stop aborts it
        /// so the coroutine does not wait on a pending request.
        /// </summary>
        private RelayRequestHandle _inFlight;
        private bool _running;
        /// <summary>
        /// Counts failed rounds in a row. Any successful poll or resync resets it, and it serves as
        /// the backoff exponent.
        /// </summary>
        private int _consecutiveFailures;
        public RelayConnectionState State { get; private set; }
        public event Action<RelayConnectionState> StateChanged;
        public event Action<string> Lost;

        public RelayEventStream(RelaySession session)
        {
            _session = session;
        }

        public void Start()
        {
            // A second Start while running would launch a parallel poll loop over the same
            // LastSeq, so it is ignored.
            if (_running)
            {
                return;
            }
            _running = true;
            _loop = _session.StartCoroutine(Run());
        }

        public void Stop()
        {
            _running = false;
            _inFlight?.Abort();
            _inFlight = null;
            if (_loop != null && _session != null)
            {
                _session.StopCoroutine(_loop);
                _loop = null;
            }
            SetState(RelayConnectionState.Closed);
        }

        private void SetState(RelayConnectionState state)
        {
            if (State == state)
            {
                return;
            }
            State = state;
            StateChanged?.Invoke(state);
        }

        private IEnumerator Run()
        {
            while (_running)
            {
                RelayEventsResponse response = null;
                RelayFailure? failure = null;
                _inFlight = new RelayRequestHandle();
                yield return RelayMultiplayerClient.PollEvents(
                    _session.Credentials, _session.LastSeq, 25, _inFlight,
                    ok => response = ok, err => failure = err);
                _inFlight = null;

                if (!_running)
                {
                    yield break;
                }

                if (response != null)
                {
                    _consecutiveFailures = 0;
                    SetState(RelayConnectionState.Connected);
                    _session.Receive(response);
                    continue;
                }

                // Neither callback fired, so the coroutine ends here and leaves State unchanged.
                if (!failure.HasValue)
                {
                    yield break;
                }

                var error = failure.Value;
                // These statuses are not retried as plain polls. The session is rebuilt from a
                // Reconnect snapshot instead.
                if (error.IsResyncRequired || error.IsUnauthorized || error.Status == 404)
                {
                    SetState(RelayConnectionState.Resyncing);
                    bool resynced = false;
                    bool gone = false;
                    yield return RelayMultiplayerClient.Reconnect(
                        _session.Credentials.SessionId,
                        snapshot => { _session.ApplyReconnect(snapshot); resynced = true; },
                        err => { gone = err.Status == 404 || err.Status == 403; Debug.LogWarning($"[Relay] Reconnect failed: {err}"); });
                    if (!_running)
                    {
                        yield break;
                    }
                    if (resynced)
                    {
                        _consecutiveFailures = 0;
                        SetState(RelayConnectionState.Connected);
                        continue;
                    }
                    // Only a 404 or 403 from Reconnect ends the stream. Any other reconnect
                    // failure falls through to the backoff, and the next round polls again.
                    if (gone)
                    {
                        _running = false;
                        SetState(RelayConnectionState.Closed);
                        Lost?.Invoke("Sesja relay już nie istnieje.");
                        yield break;
                    }
                }
                else
                {
                    Debug.LogWarning($"[Relay] Poll failed: {error}");
                }

                _consecutiveFailures++;
                SetState(RelayConnectionState.Reconnecting);
                // The delay doubles per failure and is capped at 10 seconds: 1, 2, 4, 8, then 10
                // for the fifth and later failures. Waiting in realtime keeps it independent of
                // Time.timeScale.
                float delay = Mathf.Min(10f, Mathf.Pow(2f, _consecutiveFailures - 1));
                yield return new WaitForSecondsRealtime(delay);
            }
        }
    }
}
