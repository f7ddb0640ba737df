/*
 * Lets listeners receive TagLogged events from a LogProcessBase through weak references, so a
 * subscription does not keep the listener alive. One manager is created on first use and
 * registered with SetCurrentManager. WeakEventManager calls StartListening to hook the real event
 * on a source and StopListening to unhook it. Each raised event is forwarded to the live listeners
 * through DeliverEvent.
 */
using System;
using System.Windows;

namespace DalneTec.Processors.Logging
{

    public class TagLogEventManager : WeakEventManager
    {
        private TagLogEventManager() { }

        public static void AddHandler(LogProcessBase source, EventHandler<TagLogEventArgs> handler)
        {
            // Both arguments are checked before registration; a null throws ArgumentNullException.
            if (source == null)
                throw new ArgumentNullException("source");
            if (handler == null)
                throw new ArgumentNullException("handler");

            CurrentManager.ProtectedAddHandler(source, handler);
        }

        public static void RemoveHandler(LogProcessBase source, EventHandler<TagLogEventArgs> handler)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            if (handler == null)
                throw new ArgumentNullException("handler");

            CurrentManager.ProtectedRemoveHandler(source, handler);
        }

        private static TagLogEventManager CurrentManager
        {
            get
            {
                Type managerType = typeof(TagLogEventManager);
                TagLogEventManager manager = (TagLogEventManager)GetCurrentManager(managerType);

                // at first use, create and register a new manager
                if (manager == null)
                {
                    manager = new TagLogEventManager();
                    SetCurrentManager(managerType, manager);
                }

                return manager;
            }
        }

        /// <summary>
        /// A typed list, so listeners are stored as EventHandler&lt;TagLogEventArgs&gt;.
        /// </summary>
        protected override ListenerList NewListenerList()
        {
            return new ListenerList<TagLogEventArgs>();
        }

        protected override void StartListening(object source)
        {
            // The cast holds because AddHandler accepts only LogProcessBase sources.
            LogProcessBase typedSource = (LogProcessBase)source;
            typedSource.TagLogged += TypedSource_TagLogged;
        }

        protected override void StopListening(object source)
        {
            LogProcessBase typedSource = (LogProcessBase)source;
            typedSource.TagLogged -= TypedSource_TagLogged;
        }

        void TypedSource_TagLogged(object sender, TagLogEventArgs e)
        {
            // Forwards the event to the listeners still alive for this sender.
            DeliverEvent(sender, e);
        }
    }
}
