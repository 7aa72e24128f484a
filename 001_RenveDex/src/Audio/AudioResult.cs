/*
 * Reachability result for an audio host that turns its stored service key back into a message for
 * display. The key comes from Reachability.serviceName as the host followed by the transport mode
 * number in brackets; DisplayService splits it apart again and, for non-WebSocket modes, replaces
 * the port with the one the audio client derives from it.
 */
using System;
using System.Linq;
using static RenveDex.Audio.AudioClient;

namespace RenveDex.Audio
{
    public class AudioResult : RenveDex.Managers.Reachability.ReachabilityManager.Result
    {
        public AudioResult(string host, XtlTransportMode mode, bool success)
            : base(Reachability.serviceName(host, (int)mode), success)
        {
        }
        public override string DisplayService
        {
            get
            {
                /**
                    Service looks like   host:port[XtlTransportMode]

                    For WebSocket transport we just want to show the host.
                    For the other transport modes we show the host together with
                    the port the audio client derives from the base port.
                    */

                String serviceToDisplay;
                // For "h:5000[2]" this gives the parts "h:5000" and "2]"; a key without '[' keeps
                // the whole string as the host.
                String[] parts = this.Service.Split('[');
                String host = parts[0];
                if (parts.Length > 1)
                {
                    XtlTransportMode mode = (XtlTransportMode)int.Parse(parts[1].Split(']')[0]);
                    if ((mode == XtlTransportMode.XTL_TRANSPORT_WEBSOCKET_SSL) ||
                        (mode == XtlTransportMode.XTL_TRANSPORT_WEBSOCKET))
                    {
                        serviceToDisplay = host;
                    }
                    else
                    {
                        // Needs a ':' followed by a number in the host part, otherwise the
                        // indexing or int.Parse throws.
                        String[] parts2 = host.Split(':');
                        int port = int.Parse(parts2[1]);

                        port = EvmevoAudioClient.AudioClientPortFromBasePort((audio_client_transport_mode_t)mode, port);
                        serviceToDisplay = parts2[0] + ":" + port;
                    }
                }
                else
                {
                    serviceToDisplay = host;
                }

                return String.Format("Connecting to audio host {0}", serviceToDisplay);
            }
        }

        /// <summary>
        /// Fixed identifier strings rather than formatted text; they do not vary with the host.
        /// </summary>
        protected override string ErrorEffect
        {
            get { return "ReachabilityErrAudioEffect"; }
        }

        protected override string ErrorCause
        {
            get { return "ReachabilityErrAudioCause"; }
        }
    }
}
