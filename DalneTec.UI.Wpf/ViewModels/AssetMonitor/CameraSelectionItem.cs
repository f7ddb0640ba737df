/*
 * Holds one camera's name and whether it is ticked. Each assignment raises a change notification,
 * so bound check boxes and lists update.
 */
using Prism.Mvvm;

namespace DalneTec.UI.Wpf.ViewModels.AssetMonitor
{
    public class CameraSelectionItem: BindableBase
    {
        private bool _isSelected;
        private string _name;

        /// <summary>
        /// Assigns through the properties, so change notifications also fire during construction.
        /// </summary>
        public CameraSelectionItem(bool isSelected, string name)
        {
            IsSelected = isSelected;
            Name = name;
        }

        public bool IsSelected
        {
            get => _isSelected;

            set
            {
                _isSelected = value;
                RaisePropertyChanged();
            }
        }

        public string Name
        {
            get => _name;

            set
            {
                _name = value;
                RaisePropertyChanged();
            }
        }
    }
}
