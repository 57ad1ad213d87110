// Stand-in for the game's public lobby of direct-play games (not any real server's code): written
// from the game's client, LobbyClient.cs. Games live in memory and drop out of the list when their
// host stops sending heartbeats (TF_LOBBY_GAME_TTL_SECONDS, default 120).

using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

namespace TacticsFootball.Servers
{
    /// <summary>
    /// GET <c>/tf-lobby/health</c>; GET/POST <c>/tf-lobby/v1/games</c>;
    /// PUT <c>/tf-lobby/v1/games/{id}/heartbeat</c> and DELETE <c>/tf-lobby/v1/games/{id}</c> with
    /// <c>X-Lobby-Secret</c>. A registration with another serverProtocolUuid gets 426.
    /// </summary>
    public sealed class Lobby
    {
        public const string ServerProtocolUuid = "c2de48e3-5ec3-40a6-bc1d-e7a3a45c9f31";

        readonly object _gate = new object();
        readonly Dictionary<string, Game> _games = new Dictionary<string, Game>();
        readonly TimeSpan _ttl;

        public Lobby(IConfiguration configuration)
        {
            _ttl = TimeSpan.FromSeconds(configuration.GetValue("TF_LOBBY_GAME_TTL_SECONDS", 120));
        }

        public void Map(WebApplication app)
        {
            app.MapGet("/tf-lobby/health", context => ServerApp.WriteJson(context, 200, new JsonObject { ["status"] = "ok" }));
            app.MapGet("/tf-lobby/v1/games", ListGames);
            app.MapPost("/tf-lobby/v1/games", Register);
            app.MapPut("/tf-lobby/v1/games/{id}/heartbeat", Heartbeat);
            app.MapDelete("/tf-lobby/v1/games/{id}", Remove);
        }

        Task ListGames(HttpContext context)
        {
            var games = new JsonArray();
            lock (_gate)
            {
                DropExpired();
                foreach (var game in _games.Values)
                {
                    games.Add(new JsonObject
                    {
                        ["id"] = game.Id,
                        ["hostName"] = game.HostName,
                        ["roomName"] = game.RoomName,
                        ["address"] = game.Address,
                        ["port"] = game.Port,
                        ["team"] = game.Team,
                        ["goalLimit"] = game.GoalLimit,
                        ["gameplayBuildUuid"] = game.GameplayBuildUuid
                    });
                }
            }
            return ServerApp.WriteJson(context, 200, new JsonObject { ["games"] = games, ["serverProtocolUuid"] = ServerProtocolUuid });
        }

        async Task Register(HttpContext context)
        {
            var body = await ServerApp.ReadJson(context) as JsonObject;
            if (body == null)
            {
                await ServerApp.WriteJson(context, 400, Error("bad_request", "Nieczytelne zgłoszenie gry."));
                return;
            }
            if (ServerApp.Str(body, "serverProtocolUuid") != ServerProtocolUuid)
            {
                var error = Error("server_protocol_mismatch", "Wymagana jest aktualizacja gry.");
                error["serverProtocolUuid"] = ServerProtocolUuid;
                await ServerApp.WriteJson(context, 426, error);
                return;
            }
            var game = new Game
            {
                Id = Convert.ToHexString(RandomNumberGenerator.GetBytes(8)).ToLowerInvariant(),
                Secret = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant(),
                HostName = ServerApp.Str(body, "hostName"),
                RoomName = ServerApp.Str(body, "roomName"),
                Address = context.Connection.RemoteIpAddress?.ToString() ?? string.Empty,
                Port = ServerApp.Int(body, "port"),
                Team = ServerApp.Int(body, "team"),
                GoalLimit = ServerApp.Int(body, "goalLimit"),
                GameplayBuildUuid = ServerApp.Str(body, "gameplayBuildUuid"),
                LastHeartbeat = DateTime.UtcNow
            };
            lock (_gate)
            {
                _games[game.Id] = game;
            }
            await ServerApp.WriteJson(context, 201, new JsonObject
            {
                ["id"] = game.Id,
                ["secret"] = game.Secret,
                ["serverProtocolUuid"] = ServerProtocolUuid
            });
        }

        Task Heartbeat(HttpContext context)
        {
            int status = Authorize(context, false);
            return ServerApp.WriteJson(context, status, status == 200 ? new JsonObject() : StatusError(status));
        }

        Task Remove(HttpContext context)
        {
            int status = Authorize(context, true);
            return ServerApp.WriteJson(context, status, status == 200 ? new JsonObject() : StatusError(status));
        }

        /// <summary>
        /// 404 for an unknown (or expired) id, 403 for a wrong secret; otherwise refreshes or
        /// removes the game and gives 200.
        /// </summary>
        int Authorize(HttpContext context, bool remove)
        {
            string id = (string)context.Request.RouteValues["id"];
            string secret = context.Request.Headers["X-Lobby-Secret"].ToString();
            lock (_gate)
            {
                DropExpired();
                Game game;
                if (!_games.TryGetValue(id, out game)) return 404;
                if (game.Secret != secret) return 403;
                if (remove) _games.Remove(id);
                else game.LastHeartbeat = DateTime.UtcNow;
                return 200;
            }
        }

        void DropExpired()
        {
            var now = DateTime.UtcNow;
            var expired = new List<string>();
            foreach (var game in _games.Values)
            {
                if (now - game.LastHeartbeat > _ttl) expired.Add(game.Id);
            }
            foreach (var id in expired) _games.Remove(id);
        }

        static JsonObject StatusError(int status)
        {
            return status == 404 ? Error("game_not_found", "Nie ma takiej gry.") : Error("forbidden", "Zły sekret gry.");
        }

        static JsonObject Error(string code, string message)
        {
            return new JsonObject { ["error"] = code, ["message"] = message };
        }

        sealed class Game
        {
            public string Id, Secret, HostName, RoomName, Address, GameplayBuildUuid;
            public int Port, Team, GoalLimit;
            public DateTime LastHeartbeat;
        }
    }
}
