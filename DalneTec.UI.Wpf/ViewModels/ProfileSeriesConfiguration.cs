/*
 * Groups the profile line series shown for one device and carries a selection flag for binding.
 * Series are added and removed by matching their region of interest, so AddProfileSeries lets each
 * ROI appear at most once.
 */
using Prism.Mvvm;
using SciChart.Charting.Model.ChartSeries;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

namespace DalneTec.UI.Wpf.ViewModels
{
    public class ProfileSeriesConfiguration : BindableBase
    {
        private bool _isSelected;

        public ProfileSeriesConfiguration(string deviceName)
        {
            DeviceName = deviceName;
            ProfileDataSeries = new ObservableCollection<IRenderableSeriesViewModel>();
        }

        public string DeviceName { get; set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                RaisePropertyChanged(nameof(IsSelected));
            }
        }

        public ObservableCollection<IRenderableSeriesViewModel> ProfileDataSeries { get; set; }

        public void AddProfileSeries(ProfileLineRenderableSeriesViewModel profileSeries)
        {
            // Each item is cast to the profile series type and compared by Roi with ==; a series
            // whose ROI is already present is ignored.
            if (!ProfileDataSeries.Any(x=> ((ProfileLineRenderableSeriesViewModel)x).Roi == profileSeries.Roi))
            {
                ProfileDataSeries.Add(profileSeries);
            }
        }

        public void RemoveProfileSeries(ProfileLineRenderableSeriesViewModel profileSeries)
        {
            // The ROI check only decides whether Remove is called, and Remove then looks for this
            // exact series instance.
            if (ProfileDataSeries.Any(x => ((ProfileLineRenderableSeriesViewModel)x).Roi == profileSeries.Roi))
            {
                ProfileDataSeries.Remove(profileSeries);
            }
        }
    }
}
