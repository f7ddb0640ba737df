/*
 * Bindable selectable option with a key of any type, a caption and a group label. Key, Caption,
 * IsSelected and IsEnabled notify bindings on every set, while Group and ShowGroup are fixed at
 * construction.
 */
using Prism.Mvvm;

namespace DalneTec.UI.Wpf.ViewModels.AssetMonitor
{
    public class Toggle<T> : BindableBase
    {
        private T _key;
        private string _caption;
        private bool _isSelected;
        /// <summary>
        /// Options start enabled and unselected.
        /// </summary>
        private bool _isEnabled = true;

        public Toggle(T key, string caption, string group = "", bool showGroup = false)
        {
            _key = key;
            _caption = caption;
            Group = group;
            ShowGroup = showGroup;
        }

        public T Key { get => _key; set { _key = value; RaisePropertyChanged(); } }
        public string Caption { get => _caption; set { _caption = value; RaisePropertyChanged(); } }
        public bool IsSelected { get => _isSelected; set { _isSelected = value; RaisePropertyChanged(); } }
        public bool IsEnabled { get => _isEnabled; set { _isEnabled = value; RaisePropertyChanged(); } }
        public string Group { get; }
        public bool ShowGroup { get; }
    }
}
