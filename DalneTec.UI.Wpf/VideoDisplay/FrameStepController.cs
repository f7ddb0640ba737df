using System;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace DalneTec.UI.Wpf.VideoDisplay
{
    /// <summary>
    /// Steps one frame each time its button is clicked; disposing detaches it from the button.
    /// </summary>
    internal class FrameStepController : IDisposable
    {
        readonly Action _step;
        ButtonBase _button;

        public FrameStepController(Action step)
        {
            _step = step;
        }

        public void AttachButton(ButtonBase button)
        {
            Dispose();
            _button = button;
            _button.Click += OnClick;
        }

        private void OnClick(object sender, RoutedEventArgs e)
        {
            _step();
        }

        public void Dispose()
        {
            if (_button != null)
                _button.Click -= OnClick;
            _button = null;
        }
    }
}
