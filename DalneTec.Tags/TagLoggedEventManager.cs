using System;
using System.Windows;

namespace DalneTec.Tags
{
    /// <summary>
    ///  (Works as a EventManager that stores Lists of Delgates(Handlers) for each eventType(KeyValue class) object
    ///   and can call them when the event happens
    /// </summary>
    public class TagLoggedEventManager : WeakEventManager
    {
        /// <summary>
        /// Private, so all access goes through the shared instance from CurrentManager.
        /// </summary>
        private TagLoggedEventManager()
        {
            // enforce usage through AddHandler() method instead 
            // of the standard construct() method 
        }

        /// <summary>
        /// Listeners are held weakly, so subscribing does not keep a handler's owner alive for as
        /// long as the DataLogService lives.
        /// </summary>
        public static void AddHandler(DataLogService source, EventHandler<TagLoggedEventArgs> handler)
        {
            if (source == null)
                throw new ArgumentNullException("source");

            if (handler == null)
                throw new ArgumentNullException("handler");

            CurrentManager.ProtectedAddHandler(source, handler);
        }

        public static void RemoveHandler(DataLogService source, EventHandler<TagLoggedEventArgs> handler)
        {
            if (source == null)
                throw new ArgumentNullException("source");

            if (handler == null)
                throw new ArgumentNullException("handler");

            CurrentManager.ProtectedRemoveHandler(source, handler);
        }

        /// <summary>
        /// Lazily creates the single registered manager for this type. WeakEventManager keeps this
        /// per dispatcher thread.
        /// </summary>
        private static TagLoggedEventManager CurrentManager
        {
            get
            {
                var managerType = typeof(TagLoggedEventManager);

                // Get the current Manager 
                var manager = (TagLoggedEventManager)GetCurrentManager(managerType);

                // if there is no current manager, 
                // create a new manager and set it as the current manager 

                if (manager == null)
                {
                    manager = new TagLoggedEventManager();
                    SetCurrentManager(managerType, manager);
                }
                return manager;
            }
        }

        protected override ListenerList NewListenerList()
        {
            // Typed list, used together with ProtectedAddHandler when registering the generic
            // handlers.
            return new ListenerList<TagLoggedEventArgs>();
        }

        /// <summary>
        /// Subscribes to the source only once, no matter how many weak listeners are registered on
        /// it.
        /// </summary>
        protected override void StartListening(object source)
        {
            ((DataLogService)source).TagLogged += TypedSource_TagLogged;
        }

        protected override void StopListening(object source)
        {
            ((DataLogService)source).TagLogged -= TypedSource_TagLogged;
        }

        private void TypedSource_TagLogged(object sender, TagLoggedEventArgs e)
        {
            DeliverEvent(sender, e);
        }
    }
}
