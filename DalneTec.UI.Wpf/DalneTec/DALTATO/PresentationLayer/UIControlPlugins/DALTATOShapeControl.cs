/*
 * Builds simple WPF shapes by name for placement on a layout and keeps static text descriptions of
 * the properties that can be edited on them. GetShape returns a Rectangle, Ellipse or Line, each
 * with a black stroke five units thick. Event, EventAction and TagBinding are plain settable
 * attributes carried with the control.
 */
namespace DalneTec.DALTATO.PresentationLayer.UIControlPlugins
{
    #region Using Directives

    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using DalneTec.DALTATO.Common;

    #endregion

    public class DALTATOShapeControl : FrameworkElement
    {
        public DALTATOShapeControl()
        {

            // PropertyNames is static, so all instances share one dictionary, which each
            // constructor replaces with the same seven name-to-description entries.
            PropertyNames = new Dictionary<string, string>
            {
            {"Name", "Gets or sets the Name of a FrameworkElement"},
            {"Height", "Gets or sets the height of a FrameworkElement"},
            {"Width", "Gets or sets the width of a System.Windows.FrameworkElement"},
            {"Foreground", "Gets or sets a brush that describes the foreground colour of an element"},
            {"Background", "Gets or sets a brush that describes the background colour of an element"},
            {"BorderBrush", "Gets or sets a brush that describes the border background of an element"},
            {"BorderThickness", "Gets or sets the border thickness of a control"}
            };
        }

        public static Dictionary<string, string> PropertyNames;

        #region Properties, Attributes and Events
       

        /// <summary>
        /// Gets or sets event attribute of the control
        /// </summary>
        public EventEnum Event { get; set; }

        /// <summary>
        /// Gets or sets the action attribute of the control
        /// </summary>
        public ActionEnum EventAction { get; set; }

        /// <summary>
        /// Gets or sets tag binding attribute of the control
        /// </summary>
        public TagType TagBinding { get; set; }
        #endregion

        public FrameworkElement GetShape(string name)
        {
            // This Line is what is returned when name matches no case. String switch matching is
            // ordinal and case-sensitive, so "rectangle" also gives this default line.
            Shape shape = new Line();
            shape.StrokeThickness = 5;
            shape.Stroke = System.Windows.Media.Brushes.Black;
            switch (name)
            {
                case "Rectangle":
                    {
                        shape = new Rectangle();
                        shape.StrokeThickness = 5;
                        shape.Stroke = System.Windows.Media.Brushes.Black;
                        break;
                    }
                case "Ellipse":
                    {
                        shape = new Ellipse();
                        shape.StrokeThickness = 5;
                        shape.Stroke = System.Windows.Media.Brushes.Black;
                        break;
                    }
                case "Line":
                    {
                        Line line = new Line();
                        line.X1 = 0d;
                        line.Y1 = 0d;
                        // X2 and Y2 are bound to the line's own Width and Height, so it runs
                        // diagonally from the top-left corner. With Width 100 and Height 40 it
                        // ends at (100, 40) and follows later size changes.
                        line.SetBinding(Line.X2Property, new Binding("Width") { Source = line });
                        line.SetBinding(Line.Y2Property, new Binding("Height") { Source = line });
                        line.StrokeThickness = 5;
                        line.Stroke = System.Windows.Media.Brushes.Black;
                        line.RenderTransform = new System.Windows.Media.ScaleTransform(1, 1);
                        shape = line;
                        break;
                    }
            }
            return shape;
        }
    }
}
