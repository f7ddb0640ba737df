using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

namespace DalneTec.DALTATO.PresentationLayer.Common
{
    /// <summary>
    /// Creates a gap between a center border of desired width using 3 rectangles
    /// Overlapping the 3 rectangles removes the desired gap 1 and 3
    /// Black rectangleq is layered on top of rectangle 2
    /// Rectangle 2 layered at the top of rectangle 1 and 3
    /// Output is suitable as a brush mask
    /// </summary>
    /// <example>
    ///   <Border BorderThickness="0,1,0,1">
    ///    <Border.BorderBrush>
    ///        <MultiBinding Converter="{convert:CenterBorderGapMaskConverter}">
    ///          <Binding Source="one ITag or ItagRecord" Path="RelativeAlarmCenterBandWidth" Mode="OneWay" NotifyOnTargetUpdated="True" IsAsync="False"></Binding>
    ///          <Binding Source="{x:Reference root}" Path="ActualWidth" Mode="OneWay" NotifyOnTargetUpdated="True" IsAsync="False"></Binding>
    ///          <Binding Source="{x:Reference root}" Path="ActualHeight" Mode="OneWay" NotifyOnTargetUpdated="True" IsAsync="False"></Binding>
    ///        </MultiBinding>
    ///    </Border.BorderBrush>
    /// <Border>
    /// </example>
    
    public class CenterBorderGapMaskConverter : IMultiValueConverter
    {
        /// <summary>
        /// Expects three doubles in order: gap width, control width, control height. Returns
        /// UnsetValue on bad input so the binding falls back, and null when the control has no size
        /// yet.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            Type doubleType = typeof(double);
            // The type test needs a boxed double, so an int or a string bound here is rejected
            // rather than converted.
            if (values == null || values.Length != 3 || values[0] == null || values[1] == null || values[2] == null || !doubleType.IsAssignableFrom(values[0].GetType()) 
                || !doubleType.IsAssignableFrom(values[1].GetType()) || !doubleType.IsAssignableFrom(values[2].GetType()))
            {
                    return DependencyProperty.UnsetValue;
            }

            double gapWidth =  (double) values[0];
            double controlWidth = (double) values[1];
            double controlHeight = (double) values[2];

            // Before layout, ActualWidth and ActualHeight are 0, so no brush is produced until the
            // control has a real size.
            if (controlWidth == 0 || controlHeight == 0)
            {
                return null;
            }

            Grid mask = new Grid {Width = controlWidth, Height = controlHeight};

            ColumnDefinition c1 = new ColumnDefinition();
            ColumnDefinition c2 = new ColumnDefinition();
            ColumnDefinition c3 = new ColumnDefinition();

            // The two star columns share whatever width the gap leaves, e.g. width 100 and gap 20
            // give columns of 40, 20 and 40.
            c1.Width  = new GridLength(1, GridUnitType.Star);
            c2.Width  = new GridLength(gapWidth);
            c3.Width  = new GridLength(1, GridUnitType.Star);
            mask.ColumnDefinitions.Add(c1);
            mask.ColumnDefinitions.Add(c2);
            mask.ColumnDefinitions.Add(c3);

            RowDefinition r1 = new RowDefinition();
            RowDefinition r2 = new RowDefinition();
            // The top row is always half the height. The bottom row takes the rest.
            r1.Height = new GridLength(controlHeight/2.0); // For future for variable gap height
            r2.Height = new GridLength(1, GridUnitType.Star);
            mask.RowDefinitions.Add(r1);
            mask.RowDefinitions.Add(r2);

            Rectangle rectangle1 = new Rectangle();
            Rectangle rectangle2 = new Rectangle();
            Rectangle rectangle3 = new Rectangle();

            rectangle1.Fill = Brushes.Black;
            rectangle2.Fill = Brushes.Black;
            rectangle3.Fill = Brushes.Black;

            Grid.SetRow(rectangle1, 0);
            Grid.SetColumn(rectangle1, 0);
            Grid.SetRowSpan(rectangle1, 2);

            // The centre rectangle fills only the bottom row, so the upper half of the centre
            // column stays empty. That empty area is the gap in the top border, while the bottom
            // border stays whole.
            Grid.SetRow(rectangle2, 1);
            Grid.SetColumn(rectangle2, 1);
            
            Grid.SetRow(rectangle3, 0);
            Grid.SetColumn(rectangle3, 2);
            Grid.SetRowSpan(rectangle3, 2);

            mask.Children.Add(rectangle1);
            mask.Children.Add(rectangle2);
            mask.Children.Add(rectangle3);
            
            // The brush paints black where the rectangles are and nothing elsewhere.
            return new VisualBrush(mask);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Leaves the single source unchanged when the target changes.
            return new object[] { Binding.DoNothing };
        }
    }
}
