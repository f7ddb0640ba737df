/*
 * Maps each alarm status to a Direct2D solid brush and owns those brushes: disposing the map or
 * calling Clear on it disposes every stored brush, so a brush taken from it stays valid only until
 * then.
 */
using System;
using System.Collections.Generic;
using SharpDX;
using SharpDX.Direct2D1;
using SharpDX.DXGI;
using DalneTec.Common.Enumerations;

namespace DalneTec.UI.Wpf.D2D
{
    internal sealed class AlarmBrushMap : Dictionary<AlarmStatus, SolidColorBrush>, IDisposable
    {
        private bool _disposed; //to detect redundant calls

        ~AlarmBrushMap()
        {
            this.Dispose();
        }

        public void Dispose()
        {
            if (this._disposed)
            {
                return;
            }
            this._disposed = true;
            foreach (var item in this)
            {
                item.Value.Dispose();
            }
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Hides the base Clear so brushes are disposed before entries drop; a call through a
        /// Dictionary reference skips this.
        /// </summary>
        public new void Clear()
        {
            foreach (var item in this)
            {
                item.Value.Dispose();
            }
            base.Clear();
        }
    }
}
