/*
 * Attached properties that push values onto a RadDiagramConnection. When StartPoint, EndPoint or
 * ConnectionPoints changes on a connection, the matching callback writes the value to it; targets
 * of any other type are ignored. For ConnectionPoints the callback copies the current items, then
 * listens to the collection so later adds and removes are mirrored onto
 * connection.ConnectionPoints.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;

namespace DalneTec.UI.Wpf.AOI;
using Telerik.Windows.Controls;

/// <summary>
/// This class binds Points of the Connection to DependencyProperty.
/// </summary>
public class DiagramUtilities
{
    /// <summary>
    /// Defaults to null, so GetConnectionPoints returns null until a collection is set.
    /// </summary>
    public static readonly DependencyProperty ConnectionPointsProperty = DependencyProperty.RegisterAttached(
        "ConnectionPoints", typeof(ObservableCollection<Point>), typeof(DiagramUtilities),
        new PropertyMetadata(null, OnConnectionPointsChanged));
    
    public static ObservableCollection<Point> GetConnectionPoints(DependencyObject obj)
    {
        return (ObservableCollection<Point>)obj.GetValue(ConnectionPointsProperty);
    }

    public static void SetConnectionPoints(DependencyObject obj, ObservableCollection<Point> value)
    {
        obj.SetValue(ConnectionPointsProperty, value);
    }

    /// <summary>
    /// Start and end default to (0,0); like any WPF change callback, OnStartPointChanged runs only
    /// when the new value differs from the old.
    /// </summary>
    public static readonly DependencyProperty StartPointProperty = DependencyProperty.RegisterAttached(
        "StartPoint", typeof(Point), typeof(DiagramUtilities), new PropertyMetadata(default(Point), OnStartPointChanged));

    public static Point GetStartPoint(DependencyObject obj)
    {
        return (Point)obj.GetValue(StartPointProperty);
    }

    public static void SetStartPoint(DependencyObject obj, Point value)
    {
        obj.SetValue(StartPointProperty, value);
    }

    public static readonly DependencyProperty EndPointProperty = DependencyProperty.RegisterAttached(
        "EndPoint", typeof(Point), typeof(DiagramUtilities), new PropertyMetadata(default(Point), OnEndPointChanged));

    public static Point GetEndPoint(DependencyObject obj)
    {
        return (Point)obj.GetValue(EndPointProperty);
    }

    public static void SetEndPoint(DependencyObject obj, Point value)
    {
        obj.SetValue(EndPointProperty, value);
    }

    private static void OnConnectionPointsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is RadDiagramConnection connection && e.NewValue is ObservableCollection<Point> connectionPoints)
        {
            foreach (var point in connectionPoints)
            {
                connection.AddConnectionPoint(point);
            }
            
            // The lambda captures this connection, so each later Add or Remove on the collection
            // is replayed on it.
            connectionPoints.CollectionChanged += (s, args) => OnCollectionChanged(connection, args);
        }
    }

    /// <summary>
    /// Only Add and Remove are mirrored; Replace, Move and Reset actions leave the connection's
    /// points unchanged.
    /// </summary>
    private static void OnCollectionChanged(RadDiagramConnection connection, NotifyCollectionChangedEventArgs args)
    {
        if (args.Action == NotifyCollectionChangedAction.Add)
        {
            foreach (Point newPoint in args.NewItems!)
            {
                connection.ConnectionPoints.Add(newPoint);
            }
        }
        else if (args.Action == NotifyCollectionChangedAction.Remove)
        {
            foreach (Point newPoint in args.OldItems!)
            {
                // Points are matched by value, so with duplicates one equal point goes, not
                // necessarily the one at the removed index.
                connection.ConnectionPoints.Remove(newPoint);
            }
        }
    }

    private static void OnStartPointChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is RadDiagramConnection connection)
        {
            connection.StartPoint = (Point)e.NewValue;
        }
    }

    private static void OnEndPointChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is RadDiagramConnection connection)
        {
            connection.EndPoint = (Point)e.NewValue;
        }
    }
}
