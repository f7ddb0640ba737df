using SharpDX;
using SharpDX.Direct2D1;
using System;
using System.Security.Policy;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace DalneTec.UI.Wpf.D2D
{
    /// <summary>
    /// Abstract class that enables one layer of functionality when drawing to a D2D device
    /// render target.  They are extensions of the Direct2D device context.  In addition 
    /// they are informed of mouse events or potentially touch events using a MouseButtonEvent
    /// structure that contains the important information for mouse event callback functions
    /// </summary>
    public abstract class D2DLayer : IDisposable
    {
        /// <summary>
        /// Stays null until SetOwningCollection is called, and while it is null layer lookups
        /// return null.
        /// </summary>
        private D2DLayerCollection _layerCollection = null;

        /// <summary>
        /// Gives a layer access to a sibling layer of type T in the same collection, or null when
        /// the layer is not yet attached.
        /// </summary>
        protected T GetLayerFromCollection<T>() where T : D2DLayer
        {
            if (_layerCollection == null)
                return null;

            return (_layerCollection.GetLayer<T>());
        }
        public abstract bool Visible { get; set; }
        public abstract bool RequiresRender { get; }

        /// <summary>
        /// Called when the device context changes, so the layer can rebuild anything it created on
        /// the previous context.
        /// </summary>
        internal abstract void D2DRenderTargetChanged(DeviceContext deviceContext);
        internal abstract void D2DDraw(DeviceContext deviceContext);
        internal abstract void OnMouseEvent(MouseEvent mouseEvent);
        internal void SetOwningCollection(D2DLayerCollection collection)
        {
            _layerCollection = collection;
        }
        public abstract void Dispose();
    }
}
