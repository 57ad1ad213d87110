/*
 * Talks to the lobby HTTP service through Unity coroutines: each public method returns an
 * IEnumerator that the caller must drive (for example with StartCoroutine), sends one
 * UnityWebRequest and disposes it when the coroutine ends. CheckCompatibility and Register compare
 * the protocol UUID echoed by the service with the constant built into the client, and report a
 * mismatch as an update requirement. Register hands back an id and a secret. Heartbeat and Remove
 * put that id in the URL path and send the secret in the X-Lobby-Secret header. Results reach the
 * caller only through callback arguments, and Ping also stores its result in LastLatencyMs.
 */
using System;
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

namespace TacticsFootball.Game
{
    /// <summary>
    /// Wire shapes for the public lobby HTTP service. JsonUtility wants public
    /// fields and no inheritance, so these stay plain and close to the JSON.
    /// </summary>
    [Serializable]
    public sealed class LobbyGame
    {
    }

    [Serializable]
    internal sealed class LobbyRegisterRequest
    {
        /// <summary>
        /// JsonUtility.ToJson serializes these fields under their exact names, so renaming one
        /// changes the JSON key sent to the service.
        /// </summary>
        public string hostName;
        public string roomName;
        public int port;
        public int team;
        public int goalLimit;
        public string serverProtocolUuid;
        public string gameplayBuildUuid;
    }

    [Serializable]
    internal sealed class LobbyRegisterResponse
    {
        /// <summary>
        /// Defaults to empty so that a key missing from the JSON leaves an empty string, which
        /// Register's IsNullOrEmpty checks then reject.
        /// </summary>
        public string id = string.Empty;
        public string secret = string.Empty;
        public string serverProtocolUuid = string.Empty;
    }

    [Serializable]
    internal sealed class LobbyGamesResponse
    {
        /// <summary>
        /// The empty-array default means a response without a games key still yields a non-null
        /// array.
        /// </summary>
        public LobbyGame[] games = Array.Empty<LobbyGame>();
        public string serverProtocolUuid = string.Empty;
    }

    public static class LobbyClient
    {
        private const string GamesUrl = "https://lobby.example/tf-lobby/v1/games";
        /// <summary>
        /// Sent with every registration and compared against the value the service returns;
        /// changing it makes this client report a required update against any service still
        /// returning the old value.
        /// </summary>
        private const string ServerProtocolUuid = "c2de48e3-5ec3-40a6-bc1d-e7a3a45c9f31";
        private const string GameplayBuildUuid = "2b573b54-e42f-4aa1-b9ed-14f3aa983d6b";

        /// <summary>
        /// Milliseconds of the last Ping; -1 before any ping has finished and after a failed one.
        /// </summary>
        public static int LastLatencyMs { get; private set; } = -1;

        /// <summary>
        /// Round-trip time of the lobby service itself, measured with GET /health.
        /// </summary>
        public static IEnumerator Ping(Action<int> done = null)
        {
            using (UnityWebRequest request = UnityWebRequest.Get("https://lobby.example/tf-lobby/health"))
            {
                request.timeout = 5;
                // realtimeSinceStartup keeps counting when Time.timeScale changes, so pausing the
                // game does not distort the measurement; for example, 0.0834 s elapsed becomes 83
                // ms.
                float started = Time.realtimeSinceStartup;
                yield return request.SendWebRequest();
                LastLatencyMs = request.result == UnityWebRequest.Result.Success
                    ? Mathf.RoundToInt((Time.realtimeSinceStartup - started) * 1000f)
                    : -1;
                done?.Invoke(LastLatencyMs);
            }
        }

        /// <summary>
        /// Calls exactly one of the three callbacks, any of which may be null. compatible is called
        /// only when the GET succeeds, its body parses, and its serverProtocolUuid matches the
        /// built-in constant.
        /// </summary>
        public static IEnumerator CheckCompatibility(
            Action compatible,
            Action<string> updateRequired,
            Action<string> unavailable)
        {
            using (UnityWebRequest request = UnityWebRequest.Get(GamesUrl))
            {
                request.timeout = 8;
                yield return request.SendWebRequest();

                if (request.result != UnityWebRequest.Result.Success)
                {
                    // UnityWebRequest counts a 426 answer as a failed request, so it is checked
                    // here and routed to updateRequired rather than unavailable.
                    if (request.responseCode == 426) updateRequired?.Invoke("HTTP 426");
                    else unavailable?.Invoke(FriendlyError(request));
                    yield break;
                }

                LobbyGamesResponse response = null;
                // A parse exception is swallowed and treated like a null result, that is, as an
                // update being required.
                try { response = JsonUtility.FromJson<LobbyGamesResponse>(request.downloadHandler.text); }
                catch (Exception) { }
                if (response == null)
                {
                    updateRequired?.Invoke("odpowiedź nieczytelna");
                    yield break;
                }
                if (response.serverProtocolUuid != ServerProtocolUuid)
                {
                    updateRequired?.Invoke(string.IsNullOrEmpty(response.serverProtocolUuid)
                        ? "brak UUID w odpowiedzi"
                        : response.serverProtocolUuid);
                    yield break;
                }
                compatible?.Invoke();
            }
        }

        /// <summary>
        /// On success, passes the assigned id and secret, in that order, to success; the caller
        /// must keep both for Heartbeat and Remove. Every failure path reports a user-facing
        /// message through failure instead.
        /// </summary>
        public static IEnumerator Register(
            string roomName,
            string hostName,
            ushort externalPort,
            int team,
            int goalLimit,
            Action<string, string> success,
            Action<string> failure)
        {
            var body = new LobbyRegisterRequest
            {
                hostName = hostName,
                roomName = roomName,
                port = externalPort,
                team = team,
                goalLimit = goalLimit,
                serverProtocolUuid = ServerProtocolUuid,
                gameplayBuildUuid = GameplayBuildUuid
            };

            using (UnityWebRequest request = JsonRequest(GamesUrl, "POST", body))
            {
                yield return request.SendWebRequest();
                if (request.result != UnityWebRequest.Result.Success)
                {
                    failure?.Invoke(FriendlyError(request));
                    yield break;
                }
                LobbyRegisterResponse response = JsonUtility.FromJson<LobbyRegisterResponse>(request.downloadHandler.text);
                // A missing or different protocol UUID is reported as a required update even
                // though the POST itself succeeded.
                if (response == null || response.serverProtocolUuid != ServerProtocolUuid)
                {
                    failure?.Invoke("Wymagana jest aktualizacja gry, aby korzystać z trybu sieciowego.");
                    yield break;
                }
                if (string.IsNullOrEmpty(response.id) || string.IsNullOrEmpty(response.secret))
                {
                    failure?.Invoke("Serwer lobby zwrócił błędną odpowiedź.");
                    yield break;
                }
                success?.Invoke(response.id, response.secret);
            }
        }

        public static IEnumerator Heartbeat(string id, string secret)
        {
            using (var request = new UnityWebRequest(GamesUrl + "/" + id + "/heartbeat", "PUT"))
            {
                // The PUT is sent with an empty body, and the response is not inspected, so the
                // outcome is not reported to the caller.
                request.uploadHandler = new UploadHandlerRaw(Array.Empty<byte>());
                request.downloadHandler = new DownloadHandlerBuffer();
                request.timeout = 8;
                request.SetRequestHeader("X-Lobby-Secret", secret);
                yield return request.SendWebRequest();
            }
        }

        public static IEnumerator Remove(string id, string secret)
        {
            using (UnityWebRequest request = UnityWebRequest.Delete(GamesUrl + "/" + id))
            {
                request.timeout = 5;
                request.SetRequestHeader("X-Lobby-Secret", secret);
                yield return request.SendWebRequest();
            }
        }

        /// <summary>
        /// The returned request has not been sent yet and belongs to the caller, which must dispose
        /// it; Register wraps it in using.
        /// </summary>
        private static UnityWebRequest JsonRequest(string url, string method, object value)
        {
            byte[] data = Encoding.UTF8.GetBytes(JsonUtility.ToJson(value));
            var request = new UnityWebRequest(url, method)
            {
                uploadHandler = new UploadHandlerRaw(data),
                downloadHandler = new DownloadHandlerBuffer(),
                timeout = 8
            };
            request.SetRequestHeader("Content-Type", "application/json");
            return request;
        }

        private static string FriendlyError(UnityWebRequest request)
        {
            // A 426 only arrives here from Register, because CheckCompatibility handles 426 itself
            // before calling this method.
            if (request.responseCode == 426)
                return "Wymagana jest aktualizacja gry, aby korzystać z trybu sieciowego.";
            // responseCode is 0 when no HTTP response arrived, such as when the connection could
            // not be made, and that case yields the connection message; any other code is shown as
            // a server error.
            return request.responseCode > 0
                ? $"Serwer lobby odpowiedział błędem {request.responseCode}."
                : "Nie udało się połączyć z serwerem lobby.";
        }
    }
}
