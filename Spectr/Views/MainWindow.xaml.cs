/*
 * Routes mouse, keyboard and menu events from the signal, spectrum and seismic charts into
 * MainViewModel, which it reaches through DataContext. A left-button release snaps the trackball
 * point to a nearby extremum and adds it as a marker. A right-button release enables context-menu
 * items and copies the point that a later Delete will remove. Holding Ctrl over MainChart turns
 * mouse moves into horizontal shifts of the plotted lines. Two dispatcher timers tell clicks from
 * drags and single clicks from double clicks, using shared flags and the current seismic chart.
 * Settings load from a file beside the executable at construction and are written back on closing.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using IpFuncLib;
using IpFuncLib.Helpers;
using IpMathCharts;
using MaterialDesignThemes.Wpf;
using Serilog;
using Spectr.Config;
using Spectr.Functions;
using Spectr.Helpers;
using Spectr.Misc;
using Spectr.Models;
using Spectr.ViewModels;
using Syncfusion.UI.Xaml.Charts;
using Xceed.Wpf.Toolkit;

namespace Spectr.Views
{
  // ReSharper disable once InconsistentNaming
  public partial class MainWindow : Window
  {
    /// <summary>
    /// Win32 message and virtual-key codes read by WndProc, which together match a system key-down
    /// of the Alt key.
    /// </summary>
    private const int WM_SYSKEYDOWN = 0x0104;
    private const int VK_MENU = 0x12;

    /// <summary>
    /// A seismic chart's first click starts this timer. If 250 ms pass without a double click, its
    /// tick sets the range minimum; otherwise the double-click handler stops it and sets the
    /// maximum instead.
    /// </summary>
    private readonly DispatcherTimer _oneClickWaitTimer;
    /// <summary>
    /// A left button down starts this timer, and its tick after 100 ms sets _isMouseDownMove, so
    /// moves with the button held past that count as a drag. Left-button releases stop it.
    /// </summary>
    private readonly DispatcherTimer _zoomingMouseMoveTimer;
    /// <summary>
    /// X of the attraction point captured at the latest seismic left-button press, shared by the
    /// single- and double-click paths; 0 when the trackball had no point.
    /// </summary>
    private double _currentSeismicAttractionPoint;
    private SfChart _currentSeismicChart;
    /// <summary>
    /// Copies taken at right-button release, so the Delete items remove the point that was under
    /// the trackball when the menu opened.
    /// </summary>
    private Point3D _deletedPoint;
    private Point3D _deletedSpectrLinePoint;
    private Point3D _deletedSpectrBarPoint;
    /// <summary>
    /// True while either Ctrl key is down. It blocks marker adds and seismic range edits, and
    /// together with _mainChartInFocus it enables line shifting.
    /// </summary>
    private bool _controlPress;
    private bool _isMouseDownMove;
    /// <summary>
    /// Null until the first Ctrl key-down, which records whether the mouse was over MainChart then.
    /// Key repeats keep that answer until Ctrl up or a right-button release clears it.
    /// </summary>
    private bool? _mainChartInFocus;
    private readonly string _settingsFilePath;

    public MainWindow()
    {
      // Serilog class logger
      Log.Logger = new LoggerConfiguration()
        .WriteTo.File(DefaultSettings.LogPath)
        .CreateLogger();

      DispatcherHelper.Initialize();
      InitializeComponent();
      // Both timers start disabled, at background priority on the current dispatcher, and only the
      // mouse handlers start them.
      _oneClickWaitTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(250), DispatcherPriority.Background, OneClickWaitTimer_Tick, Dispatcher.CurrentDispatcher) {IsEnabled = false};
      _zoomingMouseMoveTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(100), DispatcherPriority.Background, ZoomingMouseMoveTimer_Tick, Dispatcher.CurrentDispatcher) {IsEnabled = false};
      // Model casts DataContext, which this class never sets, so DataContext must already be a
      // MainViewModel once InitializeComponent returns.
      Model.SetView(this);
      Model.EscapeCommandExecuted += Model_EscapeCommandExecuted;

      // Файл настроек для локальной среды, находится рядом с exe
      _settingsFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.xml");

      // The path is kept in a field so Window_Closing writes back to the same file.
      var settings = XmlSettingsHolder.LoadFromXml(_settingsFilePath);
      Model.SetSettings(settings);

      // Install any language translation if language was different in tags of viewModel
      SetGraphTitles();
      // On each language change the titles are read again, and Model.DrawIfOpen is called with the
      // same (true, false) arguments that NumSoil_LostFocus uses.
      App.LanguageChanged += delegate
      {
        SetGraphTitles();
        Model.DrawIfOpen(true, false);
      };

      // The converter is a XAML resource, so it receives the view model here;
      // ChangeChartsButton_Click later hands it the known marker points.
      var labelYConverter = (LabelSignalYConverter)MainForm.Resources["LabelYConverter"];
      labelYConverter.ViewModel = Model;
    }

    #region Parent VM

    private MainViewModel Model => (MainViewModel)DataContext;

    #endregion

    #region Подписи

    /// <summary>
    /// Sets the localized axis title and default object name, then raises change notifications for
    /// three properties so bindings read them again in the current language.
    /// </summary>
    private void SetGraphTitles()
    {
      Model.XTitle = LocalizationHelper.ResourceText("graph_length");
      Model.ObjectName = LocalizationHelper.ResourceText("init_obj");
      Model.NotifyPropertyChanged(nameof(Model.SignalSource));
      Model.NotifyPropertyChanged(nameof(Model.IsLengthScale));
      Model.NotifyPropertyChanged(nameof(Model.IsAverage));
    }

    #endregion

    #region Кнопки (Контролы)

    private void ChangeChartsButton_Click(object sender, RoutedEventArgs e)
    {
      // Баг графиков, нужно всегда обновлять полноэкранный режим, иначе рисуется криво.
      ScaleReset_Click(null, null);
      // The two spectrum resets act on named zoom behaviors and need no sender, unlike
      // ScaleReset_Click.
      SpectrBarScaleReset_Click(null, null);
      SpectrLineScaleReset_Click(null, null);

      var labelYConverter = (LabelSignalYConverter)MainForm.Resources["LabelYConverter"];
      labelYConverter.KnownPoints = Model.KnownMarkerPoints;
    }

    #endregion

    #region Графики. События

    /// <summary>
    /// During a drag (button held past the 100 ms timer), this calls ResetCurrentPoint on every
    /// spectrum trackball, then lets the chart adjust its zoom mode for the move.
    /// </summary>
    private void SpectrChart_MouseMove(object sender, MouseEventArgs e)
    {
      var chart = (SfChart)sender;
      if (e.LeftButton == MouseButtonState.Pressed && _isMouseDownMove)
        foreach (var behavior in chart.Behaviors.OfType<TrackBallBehaviorSpectr>())
          behavior.ResetCurrentPoint();
      chart.DropZoomModeIfNeeded(e);
    }

    /// <summary>
    /// Snaps xValue to the nearest multiple of velocity / (2 * sampleRate) by comparing the grid
    /// value at the truncated index with its neighbour. Example: velocity 93 750 and sampleRate 46
    /// 875 give a step of 1. For xValue 2.3, round is 2 and the value is 2, which is below 2.3, so
    /// the neighbour is 3. Since 0.3 &lt; 0.7, the result stays 2.
    /// </summary>
    private static void CorrectXvalue(ref double xValue, double sampleRate, int velocity)
    {
      int round = (int)(2 * xValue * sampleRate / velocity);
      var valueThisStep = velocity / sampleRate * round / 2;
      // When xValue sits exactly on a step, the lower neighbour is compared, and the exact value
      // still wins because its distance is 0.
      round = valueThisStep < xValue ? round + 1 : round - 1;
      var valueNextStep = velocity / sampleRate * round / 2;
      xValue = Math.Abs(xValue - valueThisStep) < Math.Abs(xValue - valueNextStep) ? valueThisStep : valueNextStep;
    }

    private void SpectrLineChart_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      _zoomingMouseMoveTimer.Stop();

      if (!Model.IsFileOpened)
        return;
      // A null context menu counts as visible, so a chart without one never adds points.
      if (((SfChart)sender).ContextMenu?.IsVisible ?? true)
        return;
      if (SpectrLineTrackBallBehavior.CurrentPoint == null)
        return;
      Model.AddSpectrLineCustomPoint(SpectrLineTrackBallBehavior.CurrentPoint);
    }

    private void SpectrBarChart_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      _zoomingMouseMoveTimer.Stop();

      if (!Model.IsFileOpened)
        return;
      if (((SfChart)sender).ContextMenu?.IsVisible ?? true)
        return;
      if (SpectrBarTrackBallBehavior.CurrentPoint == null)
        return;
      Model.AddSpectrBarCustomPoint(SpectrBarTrackBallBehavior.CurrentPoint);
    }

    #region Пункты контекстого меню

    /// <summary>
    /// Delete is enabled only when the trackball point is an existing custom bar marker, which is
    /// then copied for DelSpectrBarPoint_Click. Delete all needs at least one marker.
    /// </summary>
    private void SpectrBarChart_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
    {
      if (!Model.IsFileOpened)
        return;

      SpectrBarDelPoint.IsEnabled = SpectrBarTrackBallBehavior.CurrentPoint != null;
      if (SpectrBarTrackBallBehavior.CurrentPoint != null)
      {
        if (Model.IsExistSpectrBarCustomPoint(SpectrBarTrackBallBehavior.CurrentPoint))
        {
          SpectrBarDelPoint.IsEnabled = true;
          _deletedSpectrBarPoint = new Point3D(SpectrBarTrackBallBehavior.CurrentPoint);
        }
        else
        {
          SpectrBarDelPoint.IsEnabled = false;
        }
      }

      SpectrBarDelAllPoints.IsEnabled = !Model.IsSpectrBarMarkerPointsEmpty();
    }

    /// <summary>
    /// Shared by the charts: clears the drag flag and starts the 100 ms timer that turns a held
    /// press into a drag.
    /// </summary>
    private void Charts_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      _isMouseDownMove = false;
      _zoomingMouseMoveTimer.Start();
    }

    /// <summary>
    /// Every release restores XY zoom before any early return. A marker is added only when a file
    /// is open, Ctrl is not held (Ctrl moves lines instead) and the menu is closed.
    /// </summary>
    private void SignalCharts_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      _isMouseDownMove = false;
      _zoomingMouseMoveTimer.Stop();

      var chart = (SfChart)sender;

      SetDefaultZoomBehavior(chart);

      if (!Model.IsFileOpened)
        return;
      if (_controlPress)
        return;

      if (MainChartContextMenu.IsVisible)
        return;

      // First throws when the chart has no TrackBallBehaviorSignal, so every chart wired to this
      // handler needs one.
      var behavior = chart.Behaviors.OfType<TrackBallBehaviorSignal>().First();
      var currentPoint = behavior.CurrentPoint;
      if (currentPoint == null)
        return;

      // The clicked point is replaced by the nearest extremum in the search window before it
      // becomes the current point and a marker.
      SeеAttractionPoint((SignalPoints)behavior.CurrentPointInfo.Series.ItemsSource, ref currentPoint);

      Model.CurrentPoint = currentPoint;
      Model.AddCustomPoint(currentPoint);
    }

    /// <summary>
    /// Looks for a maximum and a minimum index around the point, passing 20 as the search argument,
    /// and moves currPoint to whichever is closer. A tie goes to the maximum; if neither is found,
    /// the point stays unchanged. Example: idx 50, maximum at 55 and minimum at 47 give 5 &lt;= 3
    /// as false, so the minimum at 47 wins.
    /// </summary>
    private static void SeеAttractionPoint(SignalPoints points, ref Point3D currPoint)
    {
      var idx = points.IndexOf(currPoint);
      var idxMax = MathUtils.FindIdxMaximum(points, idx, 20);
      var idxMin = MathUtils.FindIdxMinimum(points, idx, 20);
      var attractionIdx = -1;
      if (idxMax != -1 && idxMin != -1)
        attractionIdx = Math.Abs(idxMax - idx) <= Math.Abs(idxMin - idx) ? idxMax : idxMin;
      else if (idxMax == -1 && idxMin != -1)
        attractionIdx = idxMin;
      else if (idxMax != -1 && idxMin == -1)
        attractionIdx = idxMax;

      if (attractionIdx == -1)
        return;

      currPoint = points[attractionIdx];
    }

    private void SignalCharts_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
    {
      // Clearing this makes the next Ctrl press test the mouse position again.
      _mainChartInFocus = null;
      if (!Model.IsFileOpened)
        return;

      var chart = (SfChart)sender;
      var ctxMenu = chart.ContextMenu;
      if (ctxMenu == null)
        return;

      var behavior = chart.Behaviors.OfType<TrackBallBehaviorSignal>().First();
      var item = GetMenuItem(ctxMenu, ContextMenuItems.Delete);
      // Without a point under the trackball Delete stays off, so no earlier copied point is removed.
      item.IsEnabled = behavior.CurrentPoint != null;
      if (behavior.CurrentPoint != null)
      {
        if (Model.IsExistCustomPoint(behavior.CurrentPoint))
        {
          item.IsEnabled = true;
          _deletedPoint = new Point3D(behavior.CurrentPoint);
        }
        else
        {
          item.IsEnabled = false;
        }
      }

      // Delete all needs at least one known marker, and Measure needs at least two.
      var itemDelAll = GetMenuItem(ctxMenu, ContextMenuItems.DeleteAll);
      var itemMeasure = GetMenuItem(ctxMenu, ContextMenuItems.Measure);
      itemDelAll.IsEnabled = Model.KnownMarkerPoints.Count > 0;
      itemMeasure.IsEnabled = Model.KnownMarkerPoints.Count > 1;
    }

    /// <summary>
    /// Matches a menu item by its ContextMenuItems tag. Untagged items are skipped, and the result
    /// is null when none matches.
    /// </summary>
    private static MenuItem GetMenuItem(ContextMenu contextMenu, ContextMenuItems itemTag) =>
      contextMenu.Items
        .OfType<MenuItem>()
        .Where(a => a.Tag != null)
        .FirstOrDefault(a => (ContextMenuItems)a.Tag == itemTag);

    /// <summary>
    /// Same rules as the bar chart, applied to line markers and DelSpectrLinePoint_Click.
    /// </summary>
    private void SpectrLineChart_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
    {
      if (!Model.IsFileOpened)
        return;

      SpectrLineDelPoint.IsEnabled = SpectrLineTrackBallBehavior.CurrentPoint != null;
      if (SpectrLineTrackBallBehavior.CurrentPoint != null)
      {
        if (Model.IsExistSpectrLineCustomPoint(SpectrLineTrackBallBehavior.CurrentPoint))
        {
          SpectrLineDelPoint.IsEnabled = true;
          _deletedSpectrLinePoint = new Point3D(SpectrLineTrackBallBehavior.CurrentPoint);
        }
        else
        {
          SpectrLineDelPoint.IsEnabled = false;
        }
      }

      SpectrLineDelAllPoints.IsEnabled = !Model.IsSpectrLineMarkerPointsEmpty();
    }

    #endregion

    #region Контекстное меню графиков

    // Удалить текущую
    private void DelPoint_Click(object sender, RoutedEventArgs e) => Model.RemoveCustomPoint(_deletedPoint);

    // Удалить текущую
    private void DelSpectrLinePoint_Click(object sender, RoutedEventArgs e) => Model.RemoveSpectrLineCustomPoint(_deletedSpectrLinePoint);

    // Удалить текущую
    private void DelSpectrBarPoint_Click(object sender, RoutedEventArgs e) => Model.RemoveSpectrBarCustomPoint(_deletedSpectrBarPoint);

    private void ScaleReset_Click(object sender, RoutedEventArgs e)
    {
      // A null sender gives no chart to find, so this does nothing. Calls from code reset only the
      // charts behind SpectrBarZoomBehavior and SpectrLineZoomBehavior.
      if (sender == null)
        return;
      
      // The menu item's parent ContextMenu is placed on the chart that opened it, so one handler
      // serves any chart; PrintGraph_Click finds its chart the same way.
      var chart = (SfChart)((ContextMenu)((MenuItem)sender).Parent).PlacementTarget;
      
      MiscHelper.ScaleReset(chart);
    }

    private void SpectrBarScaleReset_Click(object sender, RoutedEventArgs e) => SpectrBarZoomBehavior.Reset();

    private void SpectrLineScaleReset_Click(object sender, RoutedEventArgs e) => SpectrLineZoomBehavior.Reset();

    private static void SetDefaultZoomBehavior(SfChart chart)
    {
      // Returns the chart to XY zooming after a move; First throws if the chart has no
      // ChartZoomPanBehavior.
      var zoomBehavior = chart.Behaviors.OfType<ChartZoomPanBehavior>().First();
      zoomBehavior.ZoomMode = ZoomMode.XY;
    }

    private void Chart_SelectionZoomingDelta(object sender, SelectionZoomingDeltaEventArgs e)
    {
      // Selection rectangles less than 10 units wide are cancelled, so a near-click does not zoom
      // into a sliver.
      if (e.ZoomRect.Width < 10)
        e.Cancel = true;
    }

    private void PrintGraph_Click(object sender, RoutedEventArgs e)
    {
      var chart = (SfChart)((ContextMenu)((MenuItem)sender).Parent).PlacementTarget;
      chart.Print();
    }
    
    #endregion

    #endregion

    #region Контроллы

    /// <summary>
    /// Only Ctrl matters here. The first key-down records whether the mouse is over MainChart, and
    /// while that holds, the main trackball line stays hidden until Ctrl is released.
    /// </summary>
    private void Window_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key != Key.LeftCtrl && e.Key != Key.RightCtrl)
        return;

      _controlPress = true;
      var p = Mouse.GetPosition(MainChart);
      var result = VisualTreeHelper.HitTest(MainChart, p);
      if (_mainChartInFocus == null)
      {
        _mainChartInFocus = result != null;
      }

      if ((bool)_mainChartInFocus) 
        MainTrackBall.ShowLine = false;
    }

    private void Window_KeyUp(object sender, KeyEventArgs e)
    {
      if (e.Key != Key.LeftCtrl && e.Key != Key.RightCtrl)
        return;

      _controlPress = false;
      _mainChartInFocus = null;
      MainTrackBall.ShowLine = true;
    }

    /// <summary>
    /// Escape resets the zoom of the chart under the mouse. The hit test walks the window's
    /// visuals, FilterCallback stores the first hit-test-visible SfChart and ends the walk, and the
    /// field is cleared first so an earlier target is never reused.
    /// </summary>
    private void Model_EscapeCommandExecuted(object sender, EventArgs e)
    {
      _targetChart = null;

      Point pt = Mouse.GetPosition(MainForm);

      VisualTreeHelper.HitTest(
        this,
        FilterCallback, 
        ResultCallback, 
        new PointHitTestParameters(pt));

      var chart = _targetChart;
      if (chart == null)
        return;
    
      MiscHelper.ScaleReset(chart);
    }

    private SfChart _targetChart;

    private HitTestResultBehavior ResultCallback(HitTestResult result)
    {
      // Did we get the control yet? If so, stop hit testing and return the result.
      if (_targetChart != null)
        return HitTestResultBehavior.Stop;

      return HitTestResultBehavior.Continue;
    }

    private HitTestFilterBehavior FilterCallback(DependencyObject target)
    {
      // Check whether the target of the hit test is a chart.
      if (target.GetType() != typeof(SfChart) || !target.To<SfChart>().IsHitTestVisible)
        return HitTestFilterBehavior.Continue;

      _targetChart = (SfChart)target;

      return HitTestFilterBehavior.Stop;
    }


    #region Масштабирование колесиком

    /// <summary>
    /// Applies the same drag rule as the spectrum charts, without any zoom-mode change.
    /// </summary>
    private void AverageChart_MouseMove(object sender, MouseEventArgs e)
    {
      if (e.LeftButton == MouseButtonState.Pressed && _isMouseDownMove)
        ((SfChart)sender).Behaviors.OfType<TrackBallBehaviorSignal>().ForEach(a => a.ResetCurrentPoint());
    }

    /// <summary>
    /// With Ctrl held and the focus test passed, each move shifts the lines left by the chart X
    /// value under the mouse.
    /// </summary>
    private void SingleChart_MouseMove(object sender, MouseEventArgs e)
    {
      var chart = (SfChart)sender;

      if (e.LeftButton == MouseButtonState.Pressed && _isMouseDownMove)
        chart.Behaviors.OfType<TrackBallBehaviorSignal>().ForEach(a => a.ResetCurrentPoint());

      if (!_controlPress || !_mainChartInFocus.GetValueOrDefault())
        return;

      var p = SfChartsHelper.MouseCoordinateToChartAxis(chart, e);
      var xValue = p.X;
      chart.DropZoomModeIfNeeded(p);

      // Перемещение данных самой линии, по ней происходит расчет Х0 при контрл+лкм.
      if (Model.DataLine1 != null)
      {
        // xValue is snapped again before each data line is shifted. MarkerPoints use the value as
        // it stands after the snaps above, and the extra series below get one more snap.
        CorrectXvalue(ref xValue, 46_875, Model.Velocity);
        Model.DataLine1 = new SignalPoints(Model.DataLine1.Select(t => new Point3D(t.X - xValue, t.Y, nameof(Model.DataLine1))));
      }

      if (Model.DataLine2 != null)
      {
        CorrectXvalue(ref xValue, 46_875, Model.Velocity);
        Model.DataLine2 = new SignalPoints(Model.DataLine2.Select(t => new Point3D(t.X - xValue, t.Y, nameof(Model.DataLine2))));
      }

      if (Model.DataLineSpectr != null)
      {
        CorrectXvalue(ref xValue, 46_875, Model.Velocity);
        Model.DataLineSpectr = new SignalPoints(Model.DataLineSpectr.Select(t => new Point3D(t.X - xValue, t.Y, nameof(Model.DataLineSpectr))));
      }

      // Перемещение меток конечных точек.
      if (Model.MarkerPoints != null)
      {
        Model.MarkerPoints = new SignalPoints(Model.MarkerPoints.Select(t => new Point3D(t.X - xValue, t.Y, nameof(Model.MarkerPoints), t.LabelNum)));
      }

      // Series from index 14 onward are rebuilt point by point into new SignalPoints, keeping only
      // X and Y.
      if (MainChart.Series.Count > 14)
      {
        CorrectXvalue(ref xValue, 46_875, Model.Velocity);
        for (int i = 14; i < MainChart.Series.Count; i++)
        {
          var points = new SignalPoints();
          foreach (var point in (SignalPoints)MainChart.Series[i].ItemsSource)
            points.AddPoint(point.X - xValue, point.Y);
          MainChart.Series[i].ItemsSource = points;
        }
      }
    }

    #endregion

    private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // SelectionChanged also bubbles up from nested selectors, so only events raised by a
      // TabControl with a TabItem selected are handled.
      if ((e.Source as TabControl)?.SelectedItem is not TabItem selectedItem)
        return;
        
      if (selectedItem.Tag == null)
      {
        // An untagged tab shows the chart grid; the Soil, Tracing and Seismic tabs hide it.
        GraphsGrid.Visibility = Visibility.Visible;
        return;
      }

      var tagValue = (TabTag)selectedItem.Tag;
      GraphsGrid.Visibility = tagValue switch
      {
        TabTag.Soil => Visibility.Collapsed,
        TabTag.Tracing => Visibility.Collapsed,
        TabTag.Seismic => Visibility.Collapsed,
        _ => Visibility.Visible
      };
    }

    #endregion

    #region Меню

    private void Window_Closing(object sender, CancelEventArgs e)
    {
      // Soil data is saved to the model's current directory first, then settings go back to
      // settings.xml; the serializer's out value is discarded.
      SoilDataHolder.Instance().SaveSoilDataAndClose(Model.GetCurrentDir());
      SerializeHelper.SerializeToXml(XmlSettingsHolder.SaveSettings(Model), _settingsFilePath, out _);
    }

    #endregion

    #region Панели закрепления по выбору

    /// <summary>
    /// Picking a recent file closes the drop-down, resets the charts and hands the path to the
    /// model. An event with nothing added only closes the drop-down.
    /// </summary>
    private void Last_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      DropDownButtonLast.IsOpen = false;
      if (e.AddedItems.Count <= 0)
        return;

      ChangeChartsButton_Click(null, null);
      Model.RecentFile = (string)e.AddedItems[0];
    }

    private void NumSoil_LostFocus(object sender, RoutedEventArgs e) => Model.DrawIfOpen(true, false);

    private void importFromExcel_Click(object sender, RoutedEventArgs e) => ChangeChartsButton_Click(null, null);

    /// <summary>
    /// Opens the list only when recent files exist.
    /// </summary>
    private void LastFiles_Click(object sender, RoutedEventArgs e) => DropDownButtonLast.IsOpen = !Model.RecentFiles.IsEmpty;

    #endregion

    #region Сейсмограмма

    private void Chart_PreviewMouseWheel(object sender, MouseWheelEventArgs e) => ((SfChart)sender).ChartByAxisZooming(e);

    /// <summary>
    /// Swallows every key that IsNeedKey rejects with false; DoubleUpDown_PreviewKeyDown passes
    /// true instead.
    /// </summary>
    private void OnPreviewKeyDown(object sender, KeyEventArgs e) => e.Handled = !e.Key.IsNeedKey(false);

    /// <summary>
    /// Returns the X of the attraction point under the trackball, or 0 when the trackball has no
    /// point.
    /// </summary>
    private static double GetAttractionPointValue(SfChart chart)
    {
      var behavior = chart.Behaviors.OfType<TrackBallBehaviorSignal>().First();

      var currentPoint = behavior.CurrentPoint;
      if (currentPoint == null)
        return 0;

      SeеAttractionPoint((SignalPoints)behavior.CurrentPointInfo.Series.ItemsSource, ref currentPoint);
      return currentPoint.X;
    }

    /// <summary>
    /// Stopping the one-click timer cancels the pending Min update, so a double click only moves
    /// Max to the point captured at the press.
    /// </summary>
    private void SeismicGraph_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      _oneClickWaitTimer.Stop();
      if (_controlPress || _currentSeismicChart == null || !Model.IsFileOpened)
        return;

      var minmax = GetCurrentSeismicRange();
      minmax.Max = _currentSeismicAttractionPoint;
      e.Handled = true;
    }

    /// <summary>
    /// Each press records the chart and its attraction point again; only the first press of a click
    /// sequence starts the timer.
    /// </summary>
    private void SeismicGraph_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      _currentSeismicChart = (SfChart)sender;
      _currentSeismicAttractionPoint = GetAttractionPointValue(_currentSeismicChart);
      if (e.ClickCount < 2)
        _oneClickWaitTimer.Start();
    }

    private void OneClickWaitTimer_Tick(object sender, EventArgs e)
    {
      _oneClickWaitTimer.Stop();
      if (_controlPress || _currentSeismicChart == null || !Model.IsFileOpened)
        return;

      var minmax = GetCurrentSeismicRange();
      minmax.Min = _currentSeismicAttractionPoint;
    }

    private void ZoomingMouseMoveTimer_Tick(object sender, EventArgs e)
    {
      _zoomingMouseMoveTimer.Stop();
      _isMouseDownMove = true;
    }

    private MinMax GetCurrentSeismicRange()
    {
      // Chart tags are 1-based indices into SeismicCharts; the click handlers set Min and Max on
      // the returned range.
      var idx = (int)_currentSeismicChart.Tag;
      return Model.SeismicCharts[idx-1].Range;
    }

    #endregion

    #region Первая TabItem задачи

    private void DevicesTreeViewItem_MouseUp(object sender, MouseButtonEventArgs e)
    {
      // Clicking a device row toggles the mark on the device item in its header.
      var item = ((MediaDeviceItem)((TreeViewItem)sender).Header);
      item.IsMarked = !item.IsMarked;
    }
    
    private void ButtonOpenMedia_Click(object sender, RoutedEventArgs e) => DevicesTree.ScrollToTop();
    #endregion

    /// <summary>
    /// The window handle exists only after loading, so the message hook is added here.
    /// </summary>
    private void MainWindow_Loaded(object sender, RoutedEventArgs e)
    {
      var hs = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
      hs?.AddHook(WndProc);
    }

    /// <summary>
    /// Marks an Alt system key-down as handled so default processing skips it; all other messages
    /// pass through with handled unchanged.
    /// </summary>
    private static IntPtr WndProc(
      IntPtr hWnd,
      int msg,
      IntPtr wParam,
      IntPtr lParam,
      ref bool handled)
    {
      if ((msg == WM_SYSKEYDOWN) && (wParam.ToInt32() == VK_MENU))
        handled = true;

      return IntPtr.Zero;
    }

    /// <summary>
    /// Each button resets the zoom of its own chart.
    /// </summary>
    private void MainChartButton_PreviewMouseDown(object sender, MouseButtonEventArgs e) => MiscHelper.ScaleReset(MainChart);

    private void AverageChartButton_PreviewMouseDown(object sender, MouseButtonEventArgs e) => MiscHelper.ScaleReset(AverageChart);

    private void SpectrBarChartButton_PreviewMouseDown(object sender, MouseButtonEventArgs e) => MiscHelper.ScaleReset(SpectrBarChart);

    private void SpectrLineChartButton_PreviewMouseDown(object sender, MouseButtonEventArgs e) => MiscHelper.ScaleReset(SpectrLineChart);

    /// <summary>
    /// Each 100 units of wheel delta, rounded, moves TraceEnd by 0.1 in length scale or by 100
    /// otherwise. Example: one notch of 120 gives 1.2, which rounds to 1; a notch of -120 lowers
    /// TraceEnd by the same amount.
    /// </summary>
    private void SeismogramChart_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
      double delta = Math.Round(e.Delta/100.0);
      Model.TraceEnd += Model.IsLengthScale ? delta / 10.0 : delta * 100;
    }

    private void DoubleUpDown_PreviewKeyDown(object sender, KeyEventArgs e) => e.Handled = !e.Key.IsNeedKey(true);

    private void ExportButton_Click(object sender, RoutedEventArgs e)
    {
      ((DropDownButton) sender).IsOpen = true;
    }

    private void Report_ButtonUp(object sender, MouseButtonEventArgs e)
    {
      // Each export item runs its model command with the clicked element as the parameter.
      Model.CmdReport.Execute(e.Source);
    }

    private void ExportTxt_ButtonUp(object sender, MouseButtonEventArgs e)
    {
      Model.CmdExportTxt.Execute(e.Source);
    }

    private void ExportSgy_ButtonUp(object sender, MouseButtonEventArgs e)
    {
      Model.CmdExportSgy.Execute(e.Source);
    }

    private void ExportExcel_ButtonUp(object sender, MouseButtonEventArgs e)
    {
      Model.CmdExportExcel.Execute(e.Source);
    }
  }
}
