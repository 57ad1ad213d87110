/*
 * Describes a failed relay request. Status 0 marks a transport error with no HTTP response, 410
 * means resync-required and 401 means unauthorized. A null code or message becomes an empty string
 * so ToString can format it directly; for example, status 500 with neither prints "HTTP 500" once
 * TrimEnd drops the trailing spaces.
 */
using System;
using TacticsFootball.Core;

namespace TacticsFootball.Game.Relay
{
    public readonly struct RelayFailure
    {
        public readonly long Status;
        public readonly string Code;
        public readonly string Message;
        public readonly long CurrentRevision;
        public readonly long LastSeq;

        public RelayFailure(long status, string code, string message, long currentRevision = 0, long lastSeq = 0)
        {
            Status = status;
            Code = code ?? "";
            Message = message ?? "";
            CurrentRevision = currentRevision;
            LastSeq = lastSeq;
        }

        public bool IsTransport => Status == 0;
        public bool IsResyncRequired => Status == 410;
        public bool IsUnauthorized => Status == 401;

        public override string ToString()
        {
            return Status == 0 ? $"transport: {Message}" : $"HTTP {Status} {Code} {Message}".TrimEnd();
        }
    }
}
