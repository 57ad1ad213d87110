// Stand-in for the game's outside servers (not any real server's code): builds the one web app that
// carries the relay, lobby, stats, downloads feed and UPnP gateway replacements, plus the small JSON
// helpers they share. Responses follow what the game's JsonUtility readers expect: a top-level
// object, exact case-sensitive keys, "" or [] rather than null.

using System;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace TacticsFootball.Servers
{
    /// <summary>
    /// Builds the app; tests can call <see cref="Build"/> and start it in-process
    /// (e.g. with <c>--urls http://127.0.0.1:0 --TF_UPNP_SSDP=127.0.0.1:0</c>).
    /// Each area is a DI singleton: <see cref="Stats"/>, <see cref="Downloads"/>, <see cref="Lobby"/>,
    /// <see cref="Relay"/>, <see cref="UpnpGateway"/>.
    /// </summary>
    public static class ServerApp
    {
        static readonly JsonSerializerOptions WriteOptions = new JsonSerializerOptions
        {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args ?? Array.Empty<string>());
            builder.Services.AddSingleton<Stats>();
            builder.Services.AddSingleton<Downloads>();
            builder.Services.AddSingleton<Lobby>();
            builder.Services.AddSingleton<Relay>();
            builder.Services.AddSingleton<UpnpGateway>();
            var app = builder.Build();
            app.Services.GetRequiredService<Stats>().Map(app);
            app.Services.GetRequiredService<Downloads>().Map(app);
            app.Services.GetRequiredService<Lobby>().Map(app);
            app.Services.GetRequiredService<Relay>().Map(app);
            app.Services.GetRequiredService<UpnpGateway>().Map(app);
            return app;
        }

        /// <summary>
        /// The request body parsed as JSON, or null when it is empty or not JSON.
        /// </summary>
        public static async Task<JsonNode> ReadJson(HttpContext context)
        {
            string text = await ReadText(context);
            try
            {
                return string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        public static async Task<string> ReadText(HttpContext context)
        {
            using (var reader = new StreamReader(context.Request.Body, Encoding.UTF8))
            {
                return await reader.ReadToEndAsync();
            }
        }

        public static Task WriteJson(HttpContext context, int status, JsonNode body)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            return context.Response.WriteAsync((body ?? new JsonObject()).ToJsonString(WriteOptions));
        }

        public static Task WriteText(HttpContext context, int status, string contentType, string text)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            return context.Response.WriteAsync(text ?? string.Empty);
        }

        public static string Str(JsonNode node, string key)
        {
            var value = node is JsonObject obj ? obj[key] as JsonValue : null;
            if (value == null) return string.Empty;
            if (value.TryGetValue(out string text)) return text ?? string.Empty;
            return value.ToJsonString();
        }

        public static long Long(JsonNode node, string key)
        {
            var value = node is JsonObject obj ? obj[key] as JsonValue : null;
            if (value == null) return 0;
            if (value.TryGetValue(out long number)) return number;
            if (value.TryGetValue(out double real)) return (long)real;
            if (value.TryGetValue(out string text) && long.TryParse(text, out number)) return number;
            return 0;
        }

        public static int Int(JsonNode node, string key)
        {
            return (int)Long(node, key);
        }

        /// <summary>
        /// A copy of the child node (a node may have one parent only), or null when absent.
        /// </summary>
        public static JsonNode Copy(JsonNode node, string key)
        {
            var child = node is JsonObject obj ? obj[key] : null;
            return child?.DeepClone();
        }

        /// <summary>
        /// The <c>limit</c> query value, <paramref name="fallback"/> when missing or not positive,
        /// never above <paramref name="max"/>.
        /// </summary>
        public static int Limit(HttpContext context, int fallback, int max)
        {
            int limit;
            if (!int.TryParse(context.Request.Query["limit"], out limit) || limit <= 0) limit = fallback;
            return Math.Min(limit, max);
        }

        public static JsonArray Strings(System.Collections.Generic.IEnumerable<string> values)
        {
            var array = new JsonArray();
            foreach (var value in values) array.Add(value ?? string.Empty);
            return array;
        }
    }
}
