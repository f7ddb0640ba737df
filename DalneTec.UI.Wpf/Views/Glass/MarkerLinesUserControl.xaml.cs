using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using DalneTec.Common.Settings.Glass;


namespace DalneTec.UI.Wpf.Views.Glass
{
    public partial class MarkerLinesUserControl : UserControl, IDisposable
    {
        #region DependencyProperties

        public static readonly DependencyProperty NumberMarkersProperty
            = DependencyProperty.Register(nameof(NumberMarkers),
                typeof(ObservableCollection<float>), typeof(MarkerLinesUserControl),
                new PropertyMetadata(new ObservableCollection<float>(), OnCollectionChanged));

        public static readonly DependencyProperty BatchlinePositionProperty
            = DependencyProperty.Register(nameof(BatchlinePosition),
                typeof(float), typeof(MarkerLinesUserControl),
                new PropertyMetadata(default(float), OnBatchlinePosChanged));

        public static readonly DependencyProperty TargetBatchlinePositionProperty
            = DependencyProperty.Register(nameof(TargetBatchlinePosition),
                typeof(int), typeof(MarkerLinesUserControl),
                new PropertyMetadata(0, OnTargetlinePosChanged));

        public static readonly DependencyProperty MaxLeftWallTemperaturePositionProperty
            = DependencyProperty.Register(nameof(MaxLeftWallTemperaturePosition),
                typeof(float), typeof(MarkerLinesUserControl),
                new PropertyMetadata(0f, OnMaxLeftWallTempPosChanged));

        public static readonly DependencyProperty MaxRightWallTemperaturePositionProperty
            = DependencyProperty.Register(nameof(MaxRightWallTemperaturePosition),
                typeof(float), typeof(MarkerLinesUserControl),
                new PropertyMetadata(0f, OnMaxRightWallTempPosChanged));

        public static readonly DependencyProperty MaxLeftWallTemperatureProperty
            = DependencyProperty.Register(nameof(MaxLeftWallTemperature),
                typeof(string), typeof(MarkerLinesUserControl),
                new PropertyMetadata(string.Empty, OnMaxLeftWallTempChanged));

        public static readonly DependencyProperty MaxRightWallTemperatureProperty
            = DependencyProperty.Register(nameof(MaxRightWallTemperature),
                typeof(string), typeof(MarkerLinesUserControl),
                new PropertyMetadata(string.Empty, OnMaxRightWallTempChanged));


        public static readonly DependencyProperty ImageHeightProperty
            = DependencyProperty.Register(nameof(ImageHeight),
                typeof(int), typeof(MarkerLinesUserControl),
                new PropertyMetadata(default(int), OnImageHeightInitialized));

        public static readonly DependencyProperty BatchPercentageDifferenceProperty
            = DependencyProperty.Register(nameof(BatchPercentageDifference),
                typeof(float), typeof(MarkerLinesUserControl),
                new PropertyMetadata(default(float), OnExceededPercentageUpdated));

        public static readonly DependencyProperty BatchlineVisibilityProperty
            = DependencyProperty.Register(nameof(BatchlineVisibility),
                typeof(bool), typeof(MarkerLinesUserControl),
                new PropertyMetadata(true, OnBatchlineVisibilityUpdated));

        public static readonly DependencyProperty MarkerlinesVisibilityProperty
            = DependencyProperty.Register(nameof(MarkerlinesVisibility),
                typeof(bool), typeof(MarkerLinesUserControl),
                new PropertyMetadata(true, OnMarkerlinesVisibilityUpdated));

        public static readonly DependencyProperty MarginSpaceProperty
            = DependencyProperty.Register(nameof(MarginSpace),
                typeof(int), typeof(MarkerLinesUserControl));

        public static readonly DependencyProperty WarningPercentTargetProperty
           = DependencyProperty.Register(nameof(WarningPercentTargetline),
               typeof(int), typeof(MarkerLinesUserControl),
               new PropertyMetadata(default(int), OnAlarmPercentTargetUpdated));

        public static readonly DependencyProperty AlarmPercentTargetProperty
            = DependencyProperty.Register(nameof(AlarmPercentTargetline),
                typeof(int), typeof(MarkerLinesUserControl),
                new PropertyMetadata(default(int), OnAlarmPercentTargetUpdated));

        #endregion

        #region Fields

        private double _userControlWidth;
        private double _userControlHeight;
        private readonly DoubleCollection _dashArray = new DoubleCollection { 2, 2 };
        private readonly DoubleCollection _straightLine = new DoubleCollection { 2, 0 };
        private bool _loaded;
        private bool _disposed;
        private System.Windows.Shapes.Line _batchLine;
        private System.Windows.Shapes.Line _targetLine;
        private System.Windows.Shapes.Line _verticalLine;
        private Image _leftWallTempIcon;
        private Image _rightWallTempIcon;
        private Label _batchlineLabel;
        private Label _targetlineLabel;
        private Label _batchPercentDifflabel;
        private Label _leftWallMaxTempLabel;
        private Label _rightWallMaxTempLabel;
        private const int VerticalLineThickness = 5;
        private List<System.Windows.Shapes.Line> _addedMarkerLines = new();
        private List<Label> _addedMarkerLabels = new();
        private Image LeftMaxTempIcon = new Image();
        private Image RightMaxTempIcon = new Image();
        private int _imageWidth;
        private string _leftMaxTemp = "";
        private string _rightMaxTemp = "";
        private const string TargetlineContainerName = "TargetlineContainer";
        private const string BatchlineContainerName = "BatchlineContainer";
        private const string BatchDiffContainerName = "BatchDiffContainer";
        private const string MarkerContainerName = "MarkerContainer";
        private const string LeftWallMaxTempContainerName = "LeftWallMaxTempContainer";
        private const string RightWallMaxTempContainerName = "RightWallMaxTempContainer";
        private const string LeftWallTempImageName = "LeftWallTempIcon";
        private const string RightWallTempImageName = "RightWallTempIcon";
        private const string BatchPercentDiffLabelName = "BatchPercentDiff";
        private const string TargetlineLabelName = "Targetline";
        private const string VerticalLineName = "VerticalLine";
        private const string BatchlineName = "Batchline";
        private const string LeftWallMaxTempLabelName = "LeftWallMaxTemp";
        private const string RightWallMaxTempLabelName = "RightWallMaxTemp";
        private SolidColorBrush _targetlineBrush = new SolidColorBrush(ConstantColors.TargetlineColor);
        private SolidColorBrush _batchlineBrush = new SolidColorBrush(ConstantColors.BatchlineColor);
        private SolidColorBrush _markerlineBrush = new SolidColorBrush(ConstantColors.MarkerlineColor);

        private ObservableCollection<float> _markerLines = new ObservableCollection<float>();

        #endregion

        #region Constructor

        public MarkerLinesUserControl()
        {
            InitializeComponent();

            // Connect Event Handlers
            Loaded += MarkerLinesUserControl_Loaded;
            SizeChanged += MarkerLinesUserControl_SizeChanged;

            var strAssemName = Assembly.GetExecutingAssembly().GetName().Name;
            var uriSource = new Uri(@$"pack://application:,,,/{strAssemName};component/Images/MarkerLeftMaxTempIcon.png", UriKind.RelativeOrAbsolute);
            LeftMaxTempIcon.Source = new System.Windows.Media.Imaging.BitmapImage(uriSource);

            var uriSource2 = new Uri(@$"pack://application:,,,/{strAssemName};component/Images/MarkerRightMaxTempIcon.png", UriKind.RelativeOrAbsolute);
            RightMaxTempIcon.Source = new System.Windows.Media.Imaging.BitmapImage(uriSource2);
        }

        #endregion

        #region Event Handling Methods

        private void MarkerLinesUserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A zero size, for example before first layout, gives no usable scale factor, so
            // nothing is drawn.
            if (ActualWidth == 0 || ActualHeight == 0)
                return;
            // If the size has not changed, the full rebuild is skipped. _userControlHeight is
            // updated inside AssignWidthAndHeight.
            if (_userControlHeight == ActualHeight && _userControlWidth == ActualWidth)
                return;

            _userControlWidth = ActualWidth;
            AssignWidthAndHeight();
            InvokeAllMethods();
        }

        private void MarkerLinesUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (ActualWidth == 0 || ActualHeight == 0)
                return;
            if (_userControlHeight == ActualHeight && _userControlWidth == ActualWidth)
                return;

            _userControlWidth = ActualWidth;
            AssignWidthAndHeight();
            InvokeAllMethods();

            // _loaded is set only after a draw that had a non-zero size and a changed size.
            _loaded = true;
        }

        private static void OnAlarmPercentTargetUpdated(object d, DependencyPropertyChangedEventArgs e)
        {
            // Both the warning and alarm properties route here. Before the diff label exists there
            // is nothing to recolour; the colour is applied when the label is created.
            var obj = d as MarkerLinesUserControl;
            if (obj._batchPercentDifflabel != null)
                obj.SetLabelColor();
        }

        private static void OnCollectionChanged(object d, DependencyPropertyChangedEventArgs e)
        {
            var obj = d as MarkerLinesUserControl;
            obj._markerLines = e.NewValue as ObservableCollection<float>;

            // We got a new Collection from the View Model/Source
            obj.HandleMarkerListUpdated(obj._markerLines);
        }

        private static void OnBatchlinePosChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var obj = dependencyObject as MarkerLinesUserControl;

            if (obj != null)
            {
                // The first value creates the line and label. Later values only move them,
                // avoiding a rebuild.
                if (obj._batchLine == null)
                {
                    obj.DrawBatchline((float)e.NewValue);
                    return;
                }
                obj.UpdateBatchLine((float)e.NewValue);
            }
                
        }

        private static void OnTargetlinePosChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var obj = dependencyObject as MarkerLinesUserControl;
            if (obj != null)
            {
                int newTargetValue = (int)e.NewValue;
                if (obj._targetLine == null)
                {
                    obj.CreateDrawTargetBatchline(newTargetValue);
                    return;
                }
                    
                obj.UpdateTargetLine((int)e.NewValue);
            }
        }

        private static void OnMaxLeftWallTempPosChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var obj = dependencyObject as MarkerLinesUserControl;

            if (obj != null)
            {
                if (obj._leftWallTempIcon == null)
                {
                    obj.DrawLeftWallTempPos((float)e.NewValue);
                    return;
                }
                
                obj.UpdateMaxLeftTempWallPos((float)e.NewValue);
            }
        }

        private static void OnMaxRightWallTempPosChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var obj = dependencyObject as MarkerLinesUserControl;

            if (obj != null)
            {
                if (obj._rightWallTempIcon == null)
                {
                    obj.DrawRightWallTempPos((float)e.NewValue);
                    return;
                }

                obj.UpdateMaxRightTempWallPos((float)e.NewValue);
            }
                
        }


        private static void OnMaxLeftWallTempChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var obj = dependencyObject as MarkerLinesUserControl;
            if (obj != null)
            {
                if (obj._leftWallTempIcon == null)
                {
                    // Before the icon group exists, the text is only stored. The label picks it up
                    // from _leftMaxTemp when the group is drawn.
                    obj.InitialiseMaxLeftWallTemp((string)e.NewValue);
                    return;
                }

                obj.UpdateMaxLeftWallTemp((string)e.NewValue);
            }
                
        }

        private static void OnMaxRightWallTempChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var obj = dependencyObject as MarkerLinesUserControl;

            if (obj != null)
            {
                if (obj._rightWallTempIcon == null)
                {
                    // As on the left side, the text is only stored until the right-wall group is
                    // built.
                    obj.InitialiseMaxRightWallTemp((string)e.NewValue);
                    return;
                }

                obj.UpdateMaxRightWallTemp((string)e.NewValue);
            }
        }

        private static void OnImageHeightInitialized(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var obj = dependencyObject as MarkerLinesUserControl;
            if (obj != null)
            {
                if ((int)e.NewValue != 0)
                    obj.InvokeAllMethods();
            }
        }

        private static void OnExceededPercentageUpdated(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var obj = dependencyObject as MarkerLinesUserControl;

            if (obj != null)
            {
                if (obj._batchPercentDifflabel == null)
                {
                    obj.CreateBatchPercentDifferenceLabel();
                    return;
                }                    
                obj.UpdateBatchPercentageDiffLabel();
            }
        }

        private static void OnBatchlineVisibilityUpdated(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var obj = dependencyObject as MarkerLinesUserControl;

            if (obj != null && obj._batchLine != null)
                obj.UpdateBatchlineVisibility();
        }

        private static void OnMarkerlinesVisibilityUpdated(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var obj = dependencyObject as MarkerLinesUserControl;

            if ( obj != null  && obj._targetLine != null)
                obj.UpdateMarkerlinesVisibility();
        }

        #endregion

        #region Public properties

        public ObservableCollection<float> NumberMarkers
        {
            get => (ObservableCollection<float>)GetValue(NumberMarkersProperty);
            set => SetValue(NumberMarkersProperty, value);
        }

        public float BatchlinePosition
        {
            get => (float)GetValue(BatchlinePositionProperty);
            set => SetValue(BatchlinePositionProperty, value);
        }

        public int TargetBatchlinePosition
        {
            get => (int)GetValue(TargetBatchlinePositionProperty);
            set
            {
                SetValue(TargetBatchlinePositionProperty, value);
            }

        }

        public float BatchPercentageDifference
        {
            get => (float)GetValue(BatchPercentageDifferenceProperty);
            set => SetValue(BatchPercentageDifferenceProperty, value);
        }

        public int ImageHeight
        {
            get => (int)GetValue(ImageHeightProperty);
            set => SetValue(ImageHeightProperty, value);
        }

        public float MaxLeftWallTemperaturePosition
        {
            get => (float)GetValue(MaxLeftWallTemperaturePositionProperty);
            set => SetValue(MaxLeftWallTemperaturePositionProperty, value);
        }

        public float MaxRightWallTemperaturePosition
        {
            get => (float)GetValue(MaxRightWallTemperaturePositionProperty);
            set => SetValue(MaxRightWallTemperaturePositionProperty, value);
        }

        public string MaxLeftWallTemperature
        {
            get => (string)GetValue(MaxLeftWallTemperatureProperty);
            set => SetValue(MaxLeftWallTemperatureProperty, value);
        }

        public string MaxRightWallTemperature
        {
            get => (string)GetValue(MaxRightWallTemperatureProperty);
            set => SetValue(MaxRightWallTemperatureProperty, value);
        }

        public bool BatchlineVisibility
        {
            get => (bool)GetValue(BatchlineVisibilityProperty);
            set => SetValue(BatchlineVisibilityProperty, value);
        }

        public bool MarkerlinesVisibility
        {
            get => (bool)GetValue(MarkerlinesVisibilityProperty);
            set => SetValue(MarkerlinesVisibilityProperty, value);
        }

        public int MarginSpace
        {
            get => (int)GetValue(MarginSpaceProperty);
            set => SetValue(MarginSpaceProperty, value);
        }

        public int WarningPercentTargetline
        {
            get => (int)GetValue(WarningPercentTargetProperty);
            set => SetValue(WarningPercentTargetProperty, value);
        }

        public int AlarmPercentTargetline
        {
            get => (int)GetValue(AlarmPercentTargetProperty);
            set => SetValue(AlarmPercentTargetProperty, value);
        }

        #endregion

        #region Private methods

        private void InvokeAllMethods()
        {
            // This is a full rebuild, and the order matters. The target line must be drawn before
            // CreateBatchPercentDifferenceLabel, because that label is positioned from
            // _targetlineLabel and returns early while that label is null.
            MarkerGrid.Children.Clear();
            AddVerticalLine();
            CreateDrawTargetBatchline(TargetBatchlinePosition);
            HandleMarkerListUpdated(_markerLines);
            DrawBatchline(BatchlinePosition);
            DrawLeftWallTempPos(MaxLeftWallTemperaturePosition);
            DrawRightWallTempPos(MaxRightWallTemperaturePosition);
            CreateBatchPercentDifferenceLabel();
        }

        private void AssignWidthAndHeight()
        {
            // The image width is the control width minus a margin on each side. For example, 800
            // wide with MarginSpace 40 gives 720. A margin wider than half the control makes this
            // negative.
            _imageWidth = (int) (ActualWidth - (MarginSpace * 2));
            _userControlHeight = ActualHeight;
        }

        private void UpdateTargetLine(int newValue)
        {
            // The diff label is created lazily here, because the target line may have been drawn
            // before the percentage was first set.
            if (_batchPercentDifflabel == null)
                CreateBatchPercentDifferenceLabel();
            if (_targetlineLabel == null || _batchPercentDifflabel == null)
                return;

            if (ImageHeight == 0)
                return;
            // Both operands are cast to float first. Without the casts, int division would make
            // any target above the top row and below ImageHeight come out as 0 (e.g. 240 / 480 =
            // 0).
            var newRelativePosition = (float)newValue / (float)ImageHeight * ActualHeight;

            if (double.IsNaN(newRelativePosition))
                return;

            _targetLine.Y1 = newRelativePosition;
            _targetLine.Y2 = newRelativePosition;
            // MarginSpace * 4 / 3 is integer arithmetic, so it truncates. MarginSpace 30 gives 40,
            // and 31 gives 41 (124 / 3). The same expression is used for the label, the container
            // and the line end, so they stay aligned.
            Canvas.SetLeft(_targetlineLabel, MarginSpace * 4 / 3 + _imageWidth);
            Canvas.SetTop(_targetlineLabel, newRelativePosition - _targetlineLabel.ActualHeight / 2);

            //Label
            double targetLeftPos = Canvas.GetLeft(_targetlineLabel);
            double targetTopPos = Canvas.GetTop(_targetlineLabel);
            var leftPos = targetLeftPos + _targetlineLabel.ActualWidth + 5;
            var topPos = targetTopPos + _targetlineLabel.ActualHeight / 2 - _batchPercentDifflabel.ActualHeight / 2;
            Canvas.SetLeft(_batchPercentDifflabel, leftPos);
            Canvas.SetTop(_batchPercentDifflabel, topPos);
        }
        private void UpdateBatchlineVisibility()
        {
            if (_batchLine == null)
                return;

            // Hidden, rather than Collapsed, keeps the elements' layout space, so nothing shifts
            // when they are toggled.
            _batchLine.Visibility = BatchlineVisibility ? Visibility.Visible : Visibility.Hidden;
            _batchlineLabel.Visibility = BatchlineVisibility ? Visibility.Visible : Visibility.Hidden;

            // Containers are matched by name prefix, case-insensitively, so every batch-line
            // container is toggled.
            var query = from item in MarkerGrid.Children.OfType<Canvas>()
                        where item.Name.StartsWith(BatchlineContainerName, StringComparison.OrdinalIgnoreCase)
                        select item;
            var batchlinelist = query.ToList();
            foreach (var batchline in batchlinelist)
            {
                batchline.Visibility = BatchlineVisibility ? Visibility.Visible : Visibility.Hidden;
            }
        }
        private void UpdateMarkerlinesVisibility()
        {
            Visibility visibility;
            visibility = MarkerlinesVisibility ? Visibility.Visible : Visibility.Hidden;
            _targetLine.Visibility = visibility;
            _targetlineLabel.Visibility = visibility;
            _batchPercentDifflabel.Visibility = visibility;
            _verticalLine.Visibility = visibility;

            var query = from item in MarkerGrid.Children.OfType<Canvas>()
                        where item.Name.StartsWith(MarkerContainerName, StringComparison.OrdinalIgnoreCase)
                        select item;
            var markersOnImageList = query.ToList();
            for (int i = 0; i < markersOnImageList.Count; i++)
            {
                markersOnImageList[i].Visibility = visibility;
            }

            var query2 = from item in MarkerGrid.Children.OfType<Canvas>()
                        where item.Name.StartsWith(BatchDiffContainerName, StringComparison.OrdinalIgnoreCase)
                        select item;
            var batchDiffList = query2.ToList();
            // Only the first matching container is toggled; CreateBatchPercentDifferenceLabel
            // removes the previous one before adding a new one.
            if(batchDiffList.Count != 0)
                batchDiffList[0].Visibility = visibility;

            var query3 = from item in MarkerGrid.Children.OfType<Canvas>()
                           where item.Name.StartsWith(TargetlineContainerName, StringComparison.OrdinalIgnoreCase)
                           select item;
            var targetlinelist = query3.ToList();
            if (targetlinelist.Count != 0)
                targetlinelist[0].Visibility = visibility;
        }

        private void UpdateMaxRightTempWallPos(float newValue)
        {
            if (ImageHeight == 0 || ActualHeight == 0)
                return;

            var relativePos = newValue / ImageHeight * ActualHeight;

            var query = from item in MarkerGrid.Children.OfType<Canvas>()
                        where item.Name.StartsWith(RightWallMaxTempContainerName, StringComparison.OrdinalIgnoreCase)
                        select item;
            var tempIcontainerlist = query.ToList();

            var X1 = MarginSpace + _imageWidth;
            var iconY = relativePos - _rightWallTempIcon.Height / 2;

            Canvas.SetLeft(tempIcontainerlist[0], X1);
            Canvas.SetTop(tempIcontainerlist[0], iconY);
            tempIcontainerlist[0].RenderTransform = new TranslateTransform(X1, iconY);
        }

        private void UpdateMaxLeftTempWallPos(float newValue)
        {
            if (ImageHeight == 0 || ActualHeight == 0)
                return;

            var relativePos = newValue / ImageHeight * ActualHeight;

            var query = from item in MarkerGrid.Children.OfType<Canvas>()
                        where item.Name.StartsWith(LeftWallMaxTempContainerName, StringComparison.OrdinalIgnoreCase)
                        select item;
            var tempIcontainerlist = query.ToList();

            // When repositioning, the container is offset by whichever is wider, icon or label, so
            // the group stays clear of the image edge.
            double _upgradedWidth = _leftWallTempIcon.ActualWidth > _leftWallMaxTempLabel.ActualWidth ? _leftWallTempIcon.ActualWidth : _leftWallMaxTempLabel.ActualWidth;
            var X1 = MarginSpace - _upgradedWidth - 5;
            var iconY = relativePos - _leftWallTempIcon.Height / 2;

            Canvas.SetLeft(tempIcontainerlist[0], X1);
            Canvas.SetTop(tempIcontainerlist[0], iconY);
            tempIcontainerlist[0].RenderTransform = new TranslateTransform(X1, iconY);

        }

        private void InitialiseMaxLeftWallTemp(string newValue)
        {
            _leftMaxTemp = newValue;

        }

        private void UpdateMaxLeftWallTemp(string newValue)
        {
            _leftMaxTemp = newValue;            
            if (_leftWallMaxTempLabel != null)
                _leftWallMaxTempLabel.Content = newValue;
        }

        private void InitialiseMaxRightWallTemp(string newValue)
        {
            _rightMaxTemp = newValue;

        }

        private void UpdateMaxRightWallTemp(string newValue)
        {
            _rightMaxTemp = newValue;
            if (_rightWallMaxTempLabel != null)
                _rightWallMaxTempLabel.Content = newValue;
        }


        private void UpdateBatchLine(float newValue)
        {
            if (_batchLine == null || ImageHeight == 0)
                return;

            // Uses the same image-to-control scaling as the other positions. The label is
            // re-centred on the line using its measured height.
            var newYPos = newValue / ImageHeight * ActualHeight;
            _batchLine.Y1 = newYPos;
            _batchLine.Y2 = newYPos;
            Canvas.SetLeft(_batchlineLabel, MarginSpace * 4 / 3 + _imageWidth);
            Canvas.SetTop(_batchlineLabel, newYPos - _batchlineLabel.ActualHeight / 2);
        }

        private void DrawLeftWallTempPos(float leftTempPos)
        {
            if (_imageWidth == 0 || ImageHeight == 0)
                return;
            double relativeLTempPosition = leftTempPos / ImageHeight * ActualHeight;

            if (double.IsNaN(relativeLTempPosition))
                return;

            var markerUserControl = MarkerGrid.Children.OfType<FrameworkElement>().FirstOrDefault(e => e.Name.Equals(LeftWallMaxTempContainerName, StringComparison.OrdinalIgnoreCase));
            if (markerUserControl != null)
            {
                MarkerGrid.Children.Remove(markerUserControl);
            }

            var container = new Canvas
            {
                Name = LeftWallMaxTempContainerName,
                Background = System.Windows.Media.Brushes.Transparent
            };
            _leftWallTempIcon = new Image
            {
                Name = LeftWallTempImageName,
                Source = LeftMaxTempIcon.Source,
                Width = LeftMaxTempIcon.Width,
                Height = 20,
                Visibility = System.Windows.Visibility.Visible
            };

            // Measure and Arrange are run before the element joins the visual tree, so that
            // ActualWidth and ActualHeight are non-zero when they are used for centring and
            // alignment below.
            _leftWallTempIcon.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
            _leftWallTempIcon.Arrange(new Rect(_leftWallTempIcon.DesiredSize));
            _leftWallTempIcon.UpdateLayout();

            // Max Temp Label
            _leftWallMaxTempLabel = new Label()
            {
                Name = LeftWallMaxTempLabelName,
                Content = _leftMaxTemp ?? "",
                FontSize = 16,
                Width = (_leftMaxTemp.Count() + 12) * 4,    // auto size it
                Height = 40,
                FontWeight = FontWeights.Bold,
                Foreground = Brushes.OrangeRed
            };

            // The icon is shifted right so that its right edge lines up with the label's right
            // edge. If the label is no wider than the icon, the icon sits at x = 1.
            double _upgradedWidth = _leftWallMaxTempLabel.Width > _leftWallTempIcon.ActualWidth ? _leftWallMaxTempLabel.Width - _leftWallTempIcon.ActualWidth : 1;
            Canvas.SetLeft(_leftWallTempIcon, _upgradedWidth);
            Canvas.SetTop(_leftWallTempIcon, 0);

            Canvas.SetLeft(_leftWallMaxTempLabel, 5);
            Canvas.SetTop(_leftWallMaxTempLabel, 22);

            container.Children.Add(_leftWallTempIcon);
            container.Children.Add(_leftWallMaxTempLabel);

            // The container sits left of the image margin: label width plus a 5-pixel gap. With
            // MarginSpace 100 and label width 68, X1 = 27.
            var X1 = MarginSpace - _leftWallMaxTempLabel.Width - 5;
            // The icon is 20 high, so subtracting half its height centres the icon vertically on
            // the scaled position.
            var tempIconY = relativeLTempPosition - _leftWallTempIcon.Height / 2;
            Canvas.SetLeft(container, X1);
            Canvas.SetTop(container, tempIconY);
            // MarkerGrid is a Grid, so Canvas.Left and Canvas.Top on this container are not
            // honoured by its parent. The TranslateTransform is what actually moves the container
            // into place. Children inside the container are on a Canvas, so their Canvas offsets
            // do apply.
            container.RenderTransform = new TranslateTransform(X1, tempIconY);

            MarkerGrid.Children.Add(container);
        }

        private void DrawRightWallTempPos(float rightTempPos)
        {
            if (_imageWidth == 0 || ImageHeight == 0)
                return;
            var relativeRTempPosition = rightTempPos / ImageHeight * ActualHeight;

            if (double.IsNaN(relativeRTempPosition))
                return;

            var markerUserControl = MarkerGrid.Children.OfType<FrameworkElement>().FirstOrDefault(e => e.Name.Equals(RightWallMaxTempContainerName, StringComparison.OrdinalIgnoreCase));
            if (markerUserControl != null)
            {
                MarkerGrid.Children.Remove(markerUserControl);
            }

            var container = new Canvas
            {
                Name = RightWallMaxTempContainerName,
                Background = System.Windows.Media.Brushes.Transparent
            };
            _rightWallTempIcon = new Image
            {
                Name = RightWallTempImageName,
                Source = RightMaxTempIcon.Source,
                Width = RightMaxTempIcon.Width,
                Height = 20,
                Visibility = System.Windows.Visibility.Visible
            };
            _rightWallTempIcon.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
            _rightWallTempIcon.Arrange(new Rect(_rightWallTempIcon.DesiredSize));
            _rightWallTempIcon.UpdateLayout();
            Canvas.SetLeft(_rightWallTempIcon, 2);
            Canvas.SetTop(_rightWallTempIcon, 0);

            var padding = 12;
            // Max Temp Label
            _rightWallMaxTempLabel = new Label()
            {
                Name = RightWallMaxTempLabelName,
                Content = _rightMaxTemp ?? "",
                FontSize = 16,
                Width = (_rightMaxTemp.Count() + padding) * 4,    // auto size it
                Height = 40,
                FontWeight = FontWeights.Bold,
                Foreground = Brushes.OrangeRed
            };
            Canvas.SetLeft(_rightWallMaxTempLabel, 2);
            Canvas.SetTop(_rightWallMaxTempLabel, 22);

            container.Children.Add(_rightWallTempIcon);
            container.Children.Add(_rightWallMaxTempLabel);


            // The right-wall group starts exactly at the image's right edge, MarginSpace +
            // _imageWidth.
            var X1 = MarginSpace + _imageWidth;
            var tempIconY = relativeRTempPosition - _rightWallTempIcon.Height / 2;
            Canvas.SetLeft(container, X1);
            Canvas.SetTop(container, tempIconY);
            container.RenderTransform = new TranslateTransform(X1, tempIconY);

            MarkerGrid.Children.Add(container);
        }

        private void AddVerticalLine()
        {
            // The vertical edge line is centred 2 pixels left of the margin. At thickness 5 it
            // covers roughly MarginSpace - 4.5 to MarginSpace + 0.5.
            var line = new Line
            {
                Name = VerticalLineName,
                X1 = MarginSpace - 2,
                X2 = MarginSpace - 2,
                Y1 = 0,
                Y2 = _userControlHeight,
                StrokeThickness = 5,
                Stroke = _markerlineBrush,
                Visibility = MarkerlinesVisibility ? Visibility.Visible : Visibility.Collapsed,
            };
            _verticalLine = line;
            _verticalLine.UseLayoutRounding = false;
            _verticalLine.SnapsToDevicePixels = false;
            MarkerGrid.Children.Add(_verticalLine);
        }

        private void DrawBatchline(float batchlineYPos)
        {
            var lineThickness = 3;
            if (_imageWidth == 0 || ImageHeight == 0)
                return;
            var markerUserControl = MarkerGrid.Children.OfType<FrameworkElement>().FirstOrDefault(e => e.Name.Equals(BatchlineName, StringComparison.OrdinalIgnoreCase));
            if (markerUserControl != null)
            {
                MarkerGrid.Children.Remove(markerUserControl);
            }
            var batchlineRelativePosition = batchlineYPos / ImageHeight * ActualHeight;

            if (double.IsNaN(batchlineRelativePosition))
                return;

            var container = new Canvas
            {
                Name = BatchlineContainerName,
                Background = System.Windows.Media.Brushes.Transparent,
                Visibility = BatchlineVisibility ? Visibility.Visible : Visibility.Hidden,
            };
            _batchlineLabel = new Label()
            {
                Name = BatchlineName,
                Content = "BL",
                Foreground =  Brushes.White,
                FontSize = 14,
                Width = 30,
                Height = 30,
                Background = _batchlineBrush,
                Visibility = BatchlineVisibility ? Visibility.Visible : Visibility.Hidden,
                FontWeight = FontWeights.Bold,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
                Padding = new Thickness(0)
            };
            _batchlineLabel.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
            _batchlineLabel.Arrange(new Rect(_batchlineLabel.DesiredSize));
            _batchlineLabel.UpdateLayout();

            Canvas.SetLeft(_batchlineLabel, MarginSpace * 4 / 3 + _imageWidth);
            Canvas.SetTop(_batchlineLabel, batchlineRelativePosition - _batchlineLabel.ActualHeight / 2);

            _batchLine = AddLines((float)batchlineRelativePosition, _batchlineBrush, lineThickness, BatchlineName, BatchlineVisibility);

            container.Children.Add(_batchlineLabel);
            container.Children.Add(_batchLine);

            Canvas.SetLeft(container, MarginSpace * 4 / 3 + _imageWidth);
            Canvas.SetTop(container, batchlineRelativePosition - _batchlineLabel.ActualHeight / 2);

            MarkerGrid.Children.Add(container);
        }

        private void SetLabelColor()
        {
            if (_batchPercentDifflabel == null)
                return;
            // The colour thresholds are exclusive at the warning value and inclusive at the alarm
            // value. With warning 5 and alarm 10: 5 uses the target brush, 7 and 10 are orange,
            // and 12 is red.
            if (BatchPercentageDifference > WarningPercentTargetline && BatchPercentageDifference <= AlarmPercentTargetline)
            {
                _batchPercentDifflabel.Background = System.Windows.Media.Brushes.Orange;
            }
            else if (BatchPercentageDifference > AlarmPercentTargetline)
            {
                _batchPercentDifflabel.Background = System.Windows.Media.Brushes.Red;
            }
            else
            {
                _batchPercentDifflabel.Background = _targetlineBrush;
            }                
        }

        /// <summary>
        /// This needs both a computed image width and an existing target label, because its
        /// position is derived from the target label. It removes any previous diff container, so
        /// there is only ever one.
        /// </summary>
        private void CreateBatchPercentDifferenceLabel()
        {
            if (_imageWidth == 0)
                return;
            if (_targetlineLabel == null)
                return;
            var markerUserControl = MarkerGrid.Children.OfType<FrameworkElement>().FirstOrDefault(e => e.Name.Equals(BatchDiffContainerName, StringComparison.OrdinalIgnoreCase));
            if (markerUserControl != null)
            {
                MarkerGrid.Children.Remove(markerUserControl);
            }
            var container = new Canvas
            {
                Name = BatchDiffContainerName,
                Background = System.Windows.Media.Brushes.Transparent,
                Visibility = MarkerlinesVisibility ? Visibility.Visible : Visibility.Hidden
            };

            _batchPercentDifflabel = new Label()
            {
                Name = BatchPercentDiffLabelName,
                Content =  $"{BatchPercentageDifference}",
                Foreground = Brushes.White,
                Background = _targetlineBrush,
                FontSize = 40,
                Height = 60,
                FontWeight = FontWeights.Bold,
                Margin = new Thickness(0),
                VerticalContentAlignment = VerticalAlignment.Center,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                Padding = new Thickness(0),
                BorderThickness = new Thickness(0)
            };
            SetLabelColor();
            _batchPercentDifflabel.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
            _batchPercentDifflabel.Arrange(new Rect(_batchPercentDifflabel.DesiredSize));
            _batchPercentDifflabel.UpdateLayout();

            double targetLeftPos = Canvas.GetLeft(_targetlineLabel);
            double targetTopPos = Canvas.GetTop(_targetlineLabel);

            var leftPos = targetLeftPos + _targetlineLabel.ActualWidth + 5;
            // This vertically centres the diff label on the target label. It is placed 5 pixels to
            // the right of the target label.
            var topPos = targetTopPos + _targetlineLabel.ActualHeight / 2 - _batchPercentDifflabel.ActualHeight / 2;
            Canvas.SetLeft(_batchPercentDifflabel, leftPos);
            Canvas.SetTop(_batchPercentDifflabel, topPos);
            container.Children.Add(_batchPercentDifflabel);

            Canvas.SetLeft(container, leftPos);
            Canvas.SetTop(container, topPos);
            MarkerGrid.Children.Add(container);
            UpdateBatchPercentageDiffLabel();
        }

        private void UpdateBatchPercentageDiffLabel()
        {
            _batchPercentDifflabel.Content = $"{BatchPercentageDifference}";
            SetLabelColor();
        }

        private void CreateDrawTargetBatchline(int targetBatchline)
        {
            var lineThickness = 5;
            if (_imageWidth == 0 || ImageHeight == 0)
                return;
            var batchlineRelativePosition = (float)targetBatchline / (float)ImageHeight * ActualHeight;

            if (double.IsNaN(batchlineRelativePosition))
                return;
            var query = from item in MarkerGrid.Children.OfType<Canvas>()
                        where item.Name.StartsWith(TargetlineContainerName, StringComparison.OrdinalIgnoreCase)
                        select item;
            var targetlineList = query.ToList();
            foreach (var q in targetlineList)
            {
                if (q != null)
                {   
                    q.Children.Clear();
                    // The label reference is cleared with its old container. That way, a failed
                    // rebuild below leaves the label null, and CreateBatchPercentDifferenceLabel
                    // and UpdateTargetLine then skip their work.
                    _targetlineLabel = null;
                    MarkerGrid.Children.Remove(q);
                }
            }
            

            var container = new Canvas
            {
                Name = TargetlineContainerName,
                Background = System.Windows.Media.Brushes.Transparent,
                Visibility = MarkerlinesVisibility ? Visibility.Visible : Visibility.Hidden,
            };

            _targetlineLabel = new Label()
            {
                Name = TargetlineLabelName,
                Content = "TBL",
                Foreground = Brushes.Black,
                FontSize = 14,
                Width = 30,
                Height = 30,
                Background = _targetlineBrush,
                Visibility = MarkerlinesVisibility ? Visibility.Visible : Visibility.Hidden,
                FontWeight = FontWeights.Bold,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
                Padding = new Thickness(0)
            };
            _targetlineLabel.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
            _targetlineLabel.Arrange(new Rect(_targetlineLabel.DesiredSize));
            _targetlineLabel.UpdateLayout();
            Canvas.SetLeft(_targetlineLabel, MarginSpace * 4 / 3 + _imageWidth);
            Canvas.SetTop(_targetlineLabel, batchlineRelativePosition - _targetlineLabel.ActualHeight / 2);

            _targetLine = AddLines((float)batchlineRelativePosition, _targetlineBrush, lineThickness, "Target Batchline", MarkerlinesVisibility);
            // AddLines returns null for a NaN position. Clearing the label keeps the target label
            // and the target line both null together.
            if (_targetLine == null)
            {
                _targetlineLabel = null;
                return;
            }

            container.Children.Add(_targetlineLabel);
            container.Children.Add(_targetLine);

            Canvas.SetLeft(container, MarginSpace * 4 / 3 + _imageWidth);
            Canvas.SetTop(container, batchlineRelativePosition - _targetlineLabel.ActualHeight / 2);

            MarkerGrid.Children.Add(container);
            CreateBatchPercentDifferenceLabel();
        }

        private Label DrawMarkerLabel(int markerNum)
        {
            var lbl = new Label()
            {
                Name = $"M{markerNum}",
                Content = $"{markerNum}",
                Foreground = Brushes.Black,
                FontSize = 14,
                Background = _markerlineBrush,
                FontWeight = FontWeights.Bold,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
                Padding = new Thickness(0)
            };
            return lbl;
        }
        /// <summary>
        /// Returns without drawing while either height is 0, since scaling would divide by zero or
        /// collapse every marker to y = 0. Otherwise all marker containers are removed and
        /// replaced.
        /// </summary>
        private void HandleMarkerListUpdated(ObservableCollection<float> newMarkerList)
        {
            if (ImageHeight == 0 || ActualHeight == 0)
                return;

            var query = from item in MarkerGrid.Children.OfType<Canvas>()
                        where item.Name.StartsWith(MarkerContainerName, StringComparison.OrdinalIgnoreCase)
                        select item;
            var list = query.ToList();
            foreach (var item in list)
            {
                if (item != null)
                {
                    item.Children.Clear();
                    MarkerGrid.Children.Remove(item);
                    // The tracking lists are cleared together with the removed containers, so they
                    // only ever hold the current set of markers.
                    _addedMarkerLines.Clear();
                    _addedMarkerLabels.Clear();
                }
            }

            var newMarkerListCount = newMarkerList?.Count ?? 0;
            var relativeMarkerList = new List<float>(newMarkerListCount);

            for (int i = 0; i < newMarkerListCount; i++)
            {
                // Image pixel rows are scaled to control height. For example, a marker at row 240
                // in a 480-row image, drawn in a 600-high control, lands at y = 240 / 480 * 600 =
                // 300.
                var newmarker = (float)(newMarkerList[i] / ImageHeight * ActualHeight);
                relativeMarkerList.Add(newmarker);
            }

            if (_markerLines != null)
            {
                {
                    int n = 0;
                    foreach (float rnm in relativeMarkerList)
                    {
                        var container = new Canvas
                        {
                            Name = $"{MarkerContainerName}_{n}",
                            Background = System.Windows.Media.Brushes.Transparent,
                            Visibility = MarkerlinesVisibility ? Visibility.Visible : Visibility.Hidden,
                        };

                        // Marker labels are numbered from 1, while container name suffixes start
                        // at 0. For example, the first marker is label "1" in container
                        // MarkerContainer_0.
                        var lbl = DrawMarkerLabel(++n);
                        _addedMarkerLabels.Add(lbl);
                        lbl.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
                        lbl.Arrange(new Rect(lbl.DesiredSize));
                        lbl.UpdateLayout();
                        Canvas.SetLeft(lbl, MarginSpace / 3);
                        Canvas.SetTop(lbl, rnm - lbl.ActualHeight / 2);

                        var markerLine = AddMarkerLines(rnm);
                        _addedMarkerLines.Add(markerLine);

                        container.Children.Add(lbl);
                        container.Children.Add(markerLine);
                        Canvas.SetLeft(container, MarginSpace / 3);
                        Canvas.SetTop(container, rnm - lbl.ActualHeight / 2);

                        MarkerGrid.Children.Add(container);
                    }
                    // Forces a layout pass so that the new markers render with their measured
                    // sizes straight away.
                    MarkerGrid.UpdateLayout();
                }
            }
        }

        private System.Windows.Shapes.Line AddLines(float lineDistance, System.Windows.Media.Brush b, float lineThickness, string tooltip ="", bool visible = false)
        {
            if (float.IsNaN(lineDistance))
                return null;

            var line = new Line()
            {
                X1 = MarginSpace,
                X2 = tooltip == "" ? MarginSpace + _imageWidth : MarginSpace * 4 / 3 + _imageWidth,
                Y1 = lineDistance,
                Y2 = lineDistance,
                StrokeThickness = lineThickness,
                Stroke = b,
                ToolTip = tooltip,
                IsHitTestVisible = visible,
                StrokeDashArray = tooltip.Equals(BatchlineName, StringComparison.OrdinalIgnoreCase) ? _dashArray : _straightLine,
                Visibility = visible ? Visibility.Visible : Visibility.Hidden
            };
            line.UseLayoutRounding = false;
            line.SnapsToDevicePixels = false;
            return line;
        }

        private Line AddMarkerLines(float markerDistance)
        {
            // Each marker tick is a short line that ends at the image's left edge (MarginSpace)
            // and starts 25 pixels further left.
            var lineOffset = 25;
            var lineThickness = 2;
            var line = new Line()
            {
                X1 = MarginSpace - lineOffset,
                X2 = MarginSpace,
                Y1 = markerDistance,
                Y2 = markerDistance,
                StrokeThickness = lineThickness,
                Stroke = _markerlineBrush
            };
            line.UseLayoutRounding = false;
            line.SnapsToDevicePixels = false;
            return line;
        }
        #endregion

        #region IDisposable Support
        public void Dispose()
        {
            // Dispose can be called more than once; calls after the first do nothing.
            if (_disposed)
                return;

            _disposed = true;

            // The drawn children are removed before the event handlers are detached.
            MarkerGrid.Children.Clear();

            // Disconnect Event Handlers
            Loaded -= MarkerLinesUserControl_Loaded;
            SizeChanged -= MarkerLinesUserControl_SizeChanged;
        }
        #endregion
    }
}
