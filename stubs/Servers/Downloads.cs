// Stand-in for the game's download index (not any real server's code): written from the game's
// client, UpdateChecker.cs (PublishedBuild, PublishedBuildsResponse). The builds come from a JSON
// file named by the TF_DOWNLOADS_FEED setting; unset or unreadable means nothing is published.

using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace TacticsFootball.Servers
{
    /// <summary>
    /// GET <c>/tf-lobby/v1/downloads</c> → <c>{"builds":[{platform,uuid,buildTime,filename,sizeBytes}]}</c>.
    /// The feed file holds either that object or a bare array of builds; it is read on every
    /// request, so editing it changes the answer at once.
    /// </summary>
    public sealed class Downloads
    {
        readonly string _feedPath;
        readonly ILogger<Downloads> _log;

        public Downloads(IConfiguration configuration, ILogger<Downloads> log)
        {
            _feedPath = configuration["TF_DOWNLOADS_FEED"];
            _log = log;
        }

        public void Map(WebApplication app)
        {
            app.MapGet("/tf-lobby/v1/downloads", context => ServerApp.WriteJson(context, 200, new JsonObject { ["builds"] = Builds() }));
        }

        JsonArray Builds()
        {
            var builds = new JsonArray();
            if (string.IsNullOrWhiteSpace(_feedPath)) return builds;
            JsonNode feed;
            try
            {
                feed = JsonNode.Parse(File.ReadAllText(_feedPath));
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException || exception is JsonException)
            {
                _log.LogWarning("Downloads feed {Path} unreadable: {Message}", _feedPath, exception.Message);
                return builds;
            }
            var list = feed as JsonArray ?? (feed as JsonObject)?["builds"] as JsonArray;
            if (list == null) return builds;
            foreach (var build in list)
            {
                if (!(build is JsonObject)) continue;
                builds.Add(new JsonObject
                {
                    ["platform"] = ServerApp.Str(build, "platform"),
                    ["uuid"] = ServerApp.Str(build, "uuid"),
                    ["buildTime"] = ServerApp.Str(build, "buildTime"),
                    ["filename"] = ServerApp.Str(build, "filename"),
                    ["sizeBytes"] = ServerApp.Long(build, "sizeBytes")
                });
            }
            return builds;
        }
    }
}
