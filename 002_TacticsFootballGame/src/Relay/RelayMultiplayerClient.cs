/*
 * Wraps a relay server's JSON-over-HTTP session API as static helpers for a Unity game. Each
 * public coroutine builds a UnityWebRequest, either a GET or a JSON body made by Json, then yields
 * SendWebRequest and hands the finished request to Deliver. Deliver either parses the body into
 * the expected DTO with JsonUtility and calls success, or builds a RelayFailure through Failure
 * and calls failure. Calls on an existing session put the session id in the path and pass the
 * request through credentials.Apply before sending. The coroutines send nothing until a caller
 * iterates them, for example with StartCoroutine; SendLeaveAndForget is the one method that sends
 * immediately.
 */
using System;
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

namespace TacticsFootball.Game.Relay
{
    /// <summary>
    /// Cienki klient HTTP/JSON do serwera relay (<c>/tf-lobby/v2</c>).
    ///
    /// Wszystkie metody sieciowe poza <see cref="SendLeaveAndForget"/> to korutyny zwracające
    /// <see cref="IEnumerator"/>; nie blokują wątku gry.
    /// </summary>
    public static class RelayMultiplayerClient
    {
        private const string BaseUrl = "https://relay.example/tf-lobby/v2";
        /// <summary>
        /// Sent inside every identity built by Identity.
        /// </summary>
        private const string GameplayBuildUuid = "2b573b54-e42f-4aa1-b9ed-14f3aa983d6b";
        /// <summary>
        /// Sent with create, join and reconnect requests, and compared with the value returned by
        /// ListSessions.
        /// </summary>
        private const string MultiplayerProtocolUuid = "c4b7e2a9-51d3-4f8e-9a6b-7d2c0e1f3a58";

        /// <summary>
        /// A null or whitespace name becomes "Gracz"; any other name is trimmed, so "  Ala " is
        /// sent as "Ala". CreateSession and JoinSession copy these fields into their own request
        /// types.
        /// </summary>
        private static RelayIdentityRequest Identity(string playerName)
        {
            return new RelayIdentityRequest
            {
                clientId = RelayProtocol.LocalClientId(),
                playerName = string.IsNullOrWhiteSpace(playerName) ? "Gracz" : playerName.Trim(),
                platform = RelayProtocol.LocalPlatform(),
                gameplayBuildUuid = GameplayBuildUuid,
                multiplayerProtocolUuid = MultiplayerProtocolUuid,
                capabilities = RelayProtocol.LocalCapabilities(),
            };
        }

        /// <summary>
        /// The body is UTF-8 encoded, and a buffered download handler lets Deliver and Failure read
        /// the response text. The timeout is in seconds. The caller owns and must dispose the
        /// returned request.
        /// </summary>
        private static UnityWebRequest Json(string url, string method, string json, int timeout)
        {
            var request = new UnityWebRequest(url, method)
            {
                uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(json)),
                downloadHandler = new DownloadHandlerBuffer(),
                timeout = timeout
            };
            request.SetRequestHeader("Content-Type", "application/json");
            return request;
        }

        /// <summary>
        /// Checks run in a fixed order: transport or HTTP failure first, then parse errors, then a
        /// null result. Success is called only with a non-null parsed value, and at most one
        /// callback fires.
        /// </summary>
        private static void Deliver<T>(UnityWebRequest request, Action<T> success, Action<RelayFailure> failure)
        {
            // Any result other than Success, including HTTP error statuses, is routed through
            // Failure so the server's error body can be read.
            if (request.result != UnityWebRequest.Result.Success)
            {
                failure?.Invoke(Failure(request));
                return;
            }
            T value;
            try
            {
                // Malformed JSON throws here and is reported as "unreadable". The HTTP status is
                // kept and the exception message is passed along.
                value = JsonUtility.FromJson<T>(request.downloadHandler.text);
            }
            catch (Exception exception)
            {
                failure?.Invoke(new RelayFailure(request.responseCode, "unreadable", exception.Message, 0, 0));
                return;
            }
            // A null parse result is also reported as unreadable rather than handed to success.
            if (value == null)
            {
                failure?.Invoke(new RelayFailure(request.responseCode, "unreadable", "empty body", 0, 0));
                return;
            }
            success?.Invoke(value);
        }

        /// <summary>
        /// Maps a failed request to a RelayFailure, preferring the server's structured error body
        /// over the generic request error text.
        /// </summary>
        private static RelayFailure Failure(UnityWebRequest request)
        {
            var status = request.responseCode;
            // A response code of zero or less means no HTTP response arrived. This is reported
            // with status 0 and an empty code, using request.error or the fallback text.
            if (status <= 0)
            {
                return new RelayFailure(0, "", request.error ?? "connection failed", 0, 0);
            }
            RelayErrorDto error = null;
            try
            {
                // The download handler may be null, so the null-conditional leaves body null and
                // skips parsing.
                var body = request.downloadHandler?.text;
                if (!string.IsNullOrEmpty(body))
                {
                    error = JsonUtility.FromJson<RelayErrorDto>(body);
                }
            }
            catch (Exception)
            {
                // A body that is not valid error JSON is treated as absent, which falls through to
                // the generic failure below.
                error = null;
            }
            if (error != null)
            {
                // The server's error code, message, currentRevision and lastSeq are carried over
                // for callers that need to resync.
                return new RelayFailure(status, error.error, error.message, error.currentRevision, error.lastSeq);
            }
            // If there was no readable error body, the real status is kept with an empty code and
            // Unity's error text.
            return new RelayFailure(status, "", request.error, 0, 0);
        }

        // -------- Discovery ---------------------------------------------------------------------------

        /// <summary>
        /// Discovery bez tożsamości: lista otwartych pokoi. Odpowiedź z innym
        /// multiplayerProtocolUuid kończy się błędem <c>multiplayer_protocol_mismatch</c>.
        /// </summary>
        public static IEnumerator ListSessions(Action<RelayRoomDto[]> success, Action<RelayFailure> failure)
        {
            using var request = UnityWebRequest.Get($"{BaseUrl}/sessions");
            request.timeout = 10;
            yield return request.SendWebRequest();
            // The list response is parsed first; the protocol check then runs inside the success
            // lambda.
            Deliver<RelayRoomListResponse>(request, list =>
            {
                if (list.multiplayerProtocolUuid != MultiplayerProtocolUuid)
                {
                    // A mismatched protocol is turned into a synthetic 426 failure carrying the
                    // server's UUID as its message. FriendlyMessage maps its code to an update
                    // prompt.
                    failure?.Invoke(new RelayFailure(426, "multiplayer_protocol_mismatch", list.multiplayerProtocolUuid, 0, 0));
                }
                else
                {
                    // A missing sessions array becomes an empty array, so success never receives
                    // null from this path.
                    success?.Invoke(list.sessions ?? Array.Empty<RelayRoomDto>());
                }
            }, failure);
        }

        // -------- Sesje (HTTP) -------------------------------------------------------------------------

        public static IEnumerator CreateSession(string playerName, string roomName, int team, int goalLimit, Action<RelaySessionDto> success, Action<RelayFailure> failure)
        {
            var identity = Identity(playerName);
            var request = new RelayCreateRequest
            {
                clientId = identity.clientId,
                playerName = identity.playerName,
                platform = identity.platform,
                gameplayBuildUuid = identity.gameplayBuildUuid,
                multiplayerProtocolUuid = identity.multiplayerProtocolUuid,
                capabilities = identity.capabilities,
                roomName = string.IsNullOrWhiteSpace(roomName) ? identity.playerName : roomName.Trim(),
                team = team,
                goalLimit = goalLimit
            };
            using var http = Json($"{BaseUrl}/sessions", "POST", JsonUtility.ToJson(request), 10);
            yield return http.SendWebRequest();
            Deliver(http, success, failure);
        }

        /// <summary>
        /// The join code is sent exactly as passed, without trimming. Server codes such as
        /// unknown_join_code or session_full reach failure through Failure.
        /// </summary>
        public static IEnumerator JoinSession(string joinCode, string playerName, Action<RelaySessionDto> success, Action<RelayFailure> failure)
        {
            var identity = Identity(playerName);
            var request = new RelayJoinRequest
            {
                joinCode = joinCode,
                clientId = identity.clientId,
                playerName = identity.playerName,
                platform = identity.platform,
                gameplayBuildUuid = identity.gameplayBuildUuid,
                multiplayerProtocolUuid = identity.multiplayerProtocolUuid,
                capabilities = identity.capabilities
            };
            using var http = Json($"{BaseUrl}/sessions/join", "POST", JsonUtility.ToJson(request), 10);
            yield return http.SendWebRequest();
            Deliver(http, success, failure);
        }

        /// <summary>
        /// Identifies the player only by local client id and protocol UUID; no credentials are
        /// applied. sessionId is interpolated into the path unescaped.
        /// </summary>
        public static IEnumerator Reconnect(string sessionId, Action<RelaySessionDto> success, Action<RelayFailure> failure)
        {
            var request = new RelayReconnectRequest
            {
                clientId = RelayProtocol.LocalClientId(),
                multiplayerProtocolUuid = MultiplayerProtocolUuid
            };
            using var http = Json($"{BaseUrl}/sessions/{sessionId}/reconnect", "POST", JsonUtility.ToJson(request), 10);
            yield return http.SendWebRequest();
            Deliver(http, success, failure);
        }

        /// <summary>
        /// Fetches the current session state using stored credentials, with the same 10-second
        /// timeout as the other session calls.
        /// </summary>
        public static IEnumerator GetSession(RelayCredentials credentials, Action<RelaySessionDto> success, Action<RelayFailure> failure)
        {
            using var request = UnityWebRequest.Get($"{BaseUrl}/sessions/{credentials.SessionId}");
            request.timeout = 10;
            credentials.Apply(request);
            yield return request.SendWebRequest();
            Deliver(request, success, failure);
        }

        // -------- Zdarzenia i komendy ------------------------------------------------------------------

        /// <summary>
        /// Odpytuje zdarzenia sesji (long-poll). Serwer trzyma zapytanie do
        /// <paramref name="waitSeconds"/> sekund i zwraca zdarzenia po <paramref name="after"/>.
        ///
        /// Zapytanie przerwane przez <paramref name="handle"/> nie wywołuje żadnego callbacku.
        /// </summary>
        public static IEnumerator PollEvents(RelayCredentials credentials, long after, int waitSeconds,
            RelayRequestHandle handle, Action<RelayEventsResponse> success, Action<RelayFailure> failure)
        {
            // after is the last event sequence the caller already holds, and wait is how long the
            // server may hold the request open.
            var url = $"{BaseUrl}/sessions/{credentials.SessionId}/events?after={after}&wait={waitSeconds}";
            using var request = UnityWebRequest.Get(url);
            // The client timeout stays longer than the server's hold, so wait 25 gives 40 seconds.
            // An empty long-poll then ends normally instead of timing out locally.
            request.timeout = waitSeconds + 15;
            credentials.Apply(request);
            // The handle is attached only for the duration of the send so the caller can abort
            // this request; it is detached as soon as the send completes.
            handle.Attach(request);
            yield return request.SendWebRequest();
            handle.Detach();
            // Checked after Detach, so an aborted poll ends the coroutine silently, without
            // success or failure.
            if (handle.Aborted)
            {
                // Przerwane celowo — bez callbacku.
                yield break;
            }
            Deliver(request, success, failure);
        }

        /// <summary>
        /// Wysyła komendę do sesji.
        /// </summary>
        public static IEnumerator SendCommand(RelayCredentials credentials, RelayCommandRequest command,
            Action<RelayCommandResponse> success, Action<RelayFailure> failure)
        {
            // The command DTO is serialized as given; the response DTO goes to success.
            var json = JsonUtility.ToJson(command);
            using var request = Json($"{BaseUrl}/sessions/{credentials.SessionId}/command", "POST", json, 10);
            credentials.Apply(request);
            yield return request.SendWebRequest();
            Deliver(request, success, failure);
        }

        /// <summary>
        /// Deklaruje wynik strony.
        /// </summary>
        public static IEnumerator SendResult(RelayCredentials credentials, RelayResultRequest result,
            Action<RelayResultResponse> success, Action<RelayFailure> failure)
        {
            // The result declaration is serialized as given and posted to the session's result
            // endpoint.
            var json = JsonUtility.ToJson(result);
            using var request = Json($"{BaseUrl}/sessions/{credentials.SessionId}/result", "POST", json, 10);
            credentials.Apply(request);
            yield return request.SendWebRequest();
            Deliver(request, success, failure);
        }

        /// <summary>
        /// Najlepszy wysiłek na odejście gracza; nie czeka na potwierdzenie, bo proces
        /// może właśnie się zamykać.
        /// </summary>
        public static void SendLeaveAndForget(RelayCredentials credentials)
        {
            // A null credentials value means there is no session to leave, so nothing is sent.
            if (credentials == null)
            {
                return;
            }
            // Not wrapped in using because this method returns before the request finishes.
            var request = Json($"{BaseUrl}/sessions/{credentials.SessionId}/leave", "POST", "{}", 10);
            credentials.Apply(request);
            var operation = request.SendWebRequest();
            // Disposal is tied to completion instead, and the response is never read.
            operation.completed += _ => request.Dispose(); // samozwalnianie bez callbacku odpowiedzi
        }

        public static IEnumerator SendPresentationDone(RelayCredentials credentials, string presentationId,
            Action<RelayPresentationDoneResponse> success, Action<RelayFailure> failure)
        {
            // Wraps the presentation id in its request DTO before posting it.
            var request = new RelayPresentationDoneRequest { presentationId = presentationId };
            using var http = Json($"{BaseUrl}/sessions/{credentials.SessionId}/presentation/done", "POST", JsonUtility.ToJson(request), 10);
            credentials.Apply(http);
            yield return http.SendWebRequest();
            Deliver(http, success, failure);
        }

        /// <summary>
        /// Komunikat dla gracza. Celowo krótki i bez żargonu technicznego.
        /// </summary>
        public static string FriendlyMessage(RelayFailure failure)
        {
            // Known server codes get fixed messages; the comparison is exact and case-sensitive.
            switch (failure.Code)
            {
                case "multiplayer_protocol_mismatch":
                    return "Wymagana jest aktualizacja gry, aby korzystać z trybu sieciowego.";
                case "gameplay_build_mismatch":
                    return "Nie można dołączyć: gracze mają różne wersje gry. Zaktualizuj grę.";
                case "session_full":
                    return "Ta sesja ma już dwóch graczy.";
                case "unknown_join_code":
                    return "Nie ma sesji o takim kodzie.";
                case "session_not_found":
                    return "Sesja już nie istnieje.";
                case "too_many_sessions":
                    return "Serwer ma za dużo otwartych sesji — spróbuj później.";
                default:
                    // Unlisted codes show a connection message when IsTransport is set; otherwise
                    // they show the HTTP status, for example "błędem 500".
                    if (failure.IsTransport)
                    {
                        return "Nie udało się połączyć z serwerem relay.";
                    }
                    return $"Serwer relay odpowiedział błędem {failure.Status}.";
            }
        }
    }
}
