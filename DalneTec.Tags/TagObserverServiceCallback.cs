/*
 * Receives the server's pushed calls on the duplex channel and forwards tag changes to
 * TagObserver's handler. Only NotifyTagValue does anything; SetTagValue and KeepAlive are empty.
 */
using System.ServiceModel;
using DalneTec.DALTATO.Common;

namespace DalneTec.Tags
{
    /// <summary>
    /// Multiple concurrency without a synchronization context lets callbacks run in parallel on WCF
    /// threads instead of the UI thread.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple,
                      UseSynchronizationContext = false)]
    internal class TagObserverServiceCallback : ITagServerCallback
    {
        private ObservedTagDataChangedDelegate _tagDataChangedHandler;

        public void SubscribeForTagDataChanged(ObservedTagDataChangedDelegate handler)
        {
            _tagDataChangedHandler = handler;
        }

        public void NotifyTagValue(string tagId, string value)
        {
            // BeginInvoke starts the handler asynchronously and does not wait for it, so the
            // server's call returns at once. It needs a handler to have been set first.
            _tagDataChangedHandler.BeginInvoke(tagId, value, null, null);
        }

        public void SetTagValue(string tagId, object value, string dataType)
        {
        }

        public void KeepAlive() { }
    }
}
