/*
 * Tracks live RTSP client sessions by session id and tears them down either when a session raises
 * SessionEnded or when StopAll runs at shutdown. Both paths end in CleanupSession, which disposes
 * the session and drops its stream processor from the shared StreamManager once no clients remain
 * on it.
 */
using System.Collections.Concurrent;

namespace DalneTec.Streaming.Processors.Rtsp
{
    public class ClientManager(StreamManager streamManager)
    {
        private readonly ConcurrentDictionary<string, ClientSession> _clientSessions = new ();

        public StreamManager StreamManager { get; } = streamManager;

        public void AddClient(ClientSession? client)
        {
            if (client == null)
                return;

            client.SessionEnded += HandleSessionEnded;
            _clientSessions.TryAdd(client.SessionId, client);
        }

        /// <summary>
        /// Removal uses the key-and-value overload, so an entry is removed only if the id still
        /// maps to this same session object; cleanup runs whether or not it was removed.
        /// </summary>
        private void HandleSessionEnded(ClientSession session)
        {
            // Remove from manager
            _clientSessions.TryRemove(new KeyValuePair<string, ClientSession>(session.SessionId, session));
            CleanupSession(session);
        }

        public void StopAll()
        {
            // Safely retrieve and remove all sessions
            var sessionsToStop = _clientSessions.Keys.ToList();
            
            foreach (var sessionId in sessionsToStop)
            {
                // Try to remove and get session
                if (!_clientSessions.TryRemove(sessionId, out var session)) continue;
                
                // Cleanup session
                CleanupSession(session);
            }
        }

        private void CleanupSession(ClientSession? session)
        {
            // Defensive null and validation check
            if (session == null || string.IsNullOrEmpty(session.SessionId))
                return;

            // Unsubscribe from session ended event
            session.SessionEnded -= HandleSessionEnded;

            try
            {
                session.Dispose(); // Ensure TCP client is closed
            }
            catch (Exception)
            {
            }

            // session.Dispose has already removed this client from its processor, so a count of
            // zero here means it was the last viewer.
            if (session.StreamProcessor is { ClientCount: 0 })
            {
                StreamManager.RemoveProcessor(session.StreamProcessor);
            }
        }
    }
}
