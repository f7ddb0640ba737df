/*
 * Shows or collapses an element by checking whether the bound value's text is one of a set of
 * camera type names. The set comes from a comma-separated string property, which is split each
 * time it is assigned. Convert then looks for an exact match among those entries, and converting
 * back is not supported.
 */
using DalneTec.Common.Enumerations;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DalneTec.UI.Wpf.Converters
{ 
    public class CameraTypeToFeatureVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// By default only the Point name is accepted, so just values whose text is "Point" are
        /// shown.
        /// </summary>
        private string[] _cameraTypes = new[] { Cameras.Point.ToString() };
        private string _cameraTypeCombination = Cameras.Point.ToString();

        public string CameraTypeCombination
        {
            get { return _cameraTypeCombination; }
            set
            {
                _cameraTypeCombination = value;
                // Entries are not trimmed, so a space after a comma stays part of the next name,
                // and that entry never matches.
                _cameraTypes = _cameraTypeCombination.Split(',');
            }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            // The value must be non-null. The comparison is case-sensitive and uses the value's
            // ToString text.
            if (Array.Exists(_cameraTypes, s => s.Equals(value.ToString())))
            {
                return Visibility.Visible;
            }

            return Visibility.Collapsed;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
