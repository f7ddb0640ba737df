/*
 * Bindable pair of integer temperature and count values, both zero unless passed to the
 * constructor; each property notifies bindings when it is set.
 */
namespace DalneTec.UI.Wpf.HelperClasses
{
    public class ProfileLinePoint : Prism.Mvvm.BindableBase
    {
        public ProfileLinePoint()
        {
            Temperature = 0;
            Count = 0;
        }

        public ProfileLinePoint(int temperature, int count)
        {
            Temperature = temperature;
            Count = count;
        }

        #region Properties

        private int _temperature;
        public int Temperature
        {
            get => _temperature;
            // RaisePropertyChanged fires on every set, even when the new value equals the old one.
            set { _temperature = value; RaisePropertyChanged(); }
        }

        private int _count;
        public int Count
        {
            get => _count;
            set { _count = value; RaisePropertyChanged(); }
        }

        #endregion
    }
}
