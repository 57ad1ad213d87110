/*
 * Lets a caller cancel a relay web request while it runs. Attach and Detach bind the current
 * request, and Abort sets Aborted, then aborts any attached request and swallows any exception
 * that call throws.
 */
using System;
using UnityEngine.Networking;

namespace TacticsFootball.Game.Relay
{
    public sealed class RelayRequestHandle
    {
        private UnityWebRequest _request;

        public bool Aborted { get; private set; }

        internal void Attach(UnityWebRequest request)
        {
            _request = request;
        }

        internal void Detach()
        {
            _request = null;
        }

        public void Abort()
        {
            Aborted = true;
            try
            {
                _request?.Abort();
            }
            catch (Exception)
            {
            }
        }
    }
}
