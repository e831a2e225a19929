/*
 * Drives the main window: it loads one hit recording or a folder of them, draws the signal and
 * spectrum charts, averages the checked files of a folder, keeps user marker points and measured
 * lengths, and fills the soil, tracing and seismic tabs. Nearly every setting setter ends in
 * DrawIfOpen, which takes a fresh PileHitGraphParams snapshot from MakePileHitGraphParams and
 * redraws whichever view applies. The shared state is _currentPileHit, FolderFiles and the
 * SignalPoints collections bound to the charts; these collections are cleared and refilled in
 * place, never replaced. SetView must run before the first draw, because series trimming and
 * report screenshots read the window. Exports to Excel, sgy, txt, wav and PDF, copying from media
 * devices and the debug mail run their slow parts through DoWithWait or Task.Run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Threading.Tasks;
using System.Windows;
using ClosedXML.Excel;
using IpFuncLib.Helpers;
using IpFuncLib.Misc;
using IpMaterialDesign;
using IpMaterialDesign.Misc;
using IpMathCharts;
using MaterialDesignThemes.Wpf;
using MediaDevices;
using Ookii.Dialogs.Wpf;
using Serilog;
using Spectr.Config;
using Spectr.Functions;
using Spectr.Helpers;
using Spectr.Misc;
using Spectr.Models;
using Spectr.Views;
using Syncfusion.UI.Xaml.Charts;
using FastLineSeries = Syncfusion.UI.Xaml.Charts.FastLineSeries;

namespace Spectr.ViewModels {
    /// <summary>
    /// One instance serves every tab. The regions group members by feature, but they share fields
    /// freely: soil, tracing and seismic code reads FolderFiles and the signal settings, and most
    /// setters trigger a redraw.
    /// </summary>
    public class MainViewModel : IDialogHostProvider, INotifyPropertyChanged {
        #region Main

        /// <summary>
        /// The single loaded hit file. It is null while no file is open or after loading failed.
        /// Comment, export, report and drawing code dereferences it, so those paths depend on
        /// commands whose CanExecute checks IsFileOpened.
        /// </summary>
        private PileHitSingle _currentPileHit;

        private TabTag _selectedTab;

        /// <summary>
        /// Starts at -1, a value outside the enum that means "not set yet". The setter treats a
        /// negative value as "toggle", and toggling from -1 throws, so the first real assignment
        /// must be a named language, as SetSettings does.
        /// </summary>
        private LanguageEnum _language = (LanguageEnum)(-1);

        private string _pileNum = "1";

        /// <summary>
        /// Read from the resources when the view model is constructed, so it follows whatever
        /// language is active at that moment. OpenFile later replaces it from the file metadata or
        /// resets it to this same default.
        /// </summary>
        private string _objectName = LocalizationHelper.ResourceText("init_obj");

        private string _hitNum = "1";

        private object _dialogHostContent;

        private bool _isDialogOpen;

        private bool _isDrawerOpen;

        private DialogClosingEventHandler _dialogClosingEvent;

        private DialogClosingEventArgs _dialogResultArgs;

        /// <summary>
        /// The init steps only create commands, defaults and collections. InitGraphViewModel runs
        /// last and creates the chart collections. None of the earlier steps draws, because
        /// DrawIfOpen does nothing until a file or folder is open.
        /// </summary>
        public MainViewModel() {
            InitFileViewModel();
            InitModeViewModel();
            InitHelpViewModel();
            InitSoilViewModel();
            InitTracingViewModel();
            InitSeismicViewModel();
            InitGraphViewModel();
        }

        /// <summary>
        /// The window is needed by LimitSeriesCount (main chart series) and by the report
        /// screenshots. Both paths fail until SetView has been called.
        /// </summary>
        private MainWindow View { get; set; }

        public void SetView(MainWindow view) {
            View = view;
        }

        public TabTag SelectedTab {
            get => _selectedTab;
            set {
                if (_selectedTab == value) {
                    return;
                }

                _selectedTab = value;
                NotifyPropertyChanged("SelectedTab");
                // Runs after the notification, so the view already shows the new tab when the
                // redraw starts.
                OnSelectedTab(value);
            }
        }

        /// <summary>
        /// DrawIfOpen decides what the tab needs: a single-file draw for signal and spectrum tabs,
        /// and FillTracingTab for Tracing and Seismic. On the Seismic tab, a two-channel file
        /// switches to Sensor2, and the SignalSource setter then redraws again if the source
        /// actually changed.
        /// </summary>
        private void OnSelectedTab(TabTag tabItemTag) {
            DrawIfOpen();
            if (tabItemTag == TabTag.Seismic && HasTwoChannels) {
                SignalSource = SignalSource.Sensor2;
            }
        }

        public LanguageEnum Language {
            get => _language;
            set {
                if (_language == value) {
                    return;
                }

                // A negative value means "switch to the other language". With English current,
                // assigning (LanguageEnum)(-1) stores Russian, and the reverse. The setter's
                // equality check runs first, so assigning -1 while still at -1 returns without
                // change.
                if ((int)value < 0) {
                    switch (_language) {
                        case LanguageEnum.Russian:
                            value = LanguageEnum.English;
                            break;
                        case LanguageEnum.English:
                            value = LanguageEnum.Russian;
                            break;
                        default:
                            // Reached when the current value is neither language, for example the
                            // -1 start value, so a toggle is only valid after a real language has
                            // been set.
                            throw new ArgumentOutOfRangeException();
                    }
                }

                _language = value;
                NotifyPropertyChanged("Language");
                // The application-wide switch runs after the property notification, with the value
                // already stored.
                App.SetLanguage(_language);
            }
        }

        public string PileNum {
            get => _pileNum;
            set {
                // Ordinal comparison treats two nulls as equal, so setting null twice raises only
                // one notification.
                if (string.Equals(_pileNum, value, StringComparison.Ordinal)) {
                    return;
                }

                _pileNum = value;
                NotifyPropertyChanged("PileNum");
            }
        }

        public string ObjectName {
            get => _objectName;
            set {
                if (string.Equals(_objectName, value, StringComparison.Ordinal)) {
                    return;
                }

                _objectName = value;
                NotifyPropertyChanged("ObjectName");
            }
        }

        public string HitNum {
            get => _hitNum;
            set {
                if (string.Equals(_hitNum, value, StringComparison.Ordinal)) {
                    return;
                }

                _hitNum = value;
                NotifyPropertyChanged("HitNum");
            }
        }

        public object DialogHostContent {
            get => _dialogHostContent;
            set {
                // object.Equals falls back to reference equality unless the type overrides Equals,
                // so assigning the same content object again raises no notification.
                if (Equals(_dialogHostContent, value)) {
                    return;
                }

                _dialogHostContent = value;
                NotifyPropertyChanged("DialogHostContent");
            }
        }

        public bool IsDialogOpen {
            get => _isDialogOpen;
            set {
                if (_isDialogOpen == value) {
                    return;
                }

                _isDialogOpen = value;
                NotifyPropertyChanged("IsDialogOpen");
            }
        }

        public bool IsDrawerOpen {
            get => _isDrawerOpen;
            set {
                if (_isDrawerOpen == value) {
                    return;
                }

                _isDrawerOpen = value;
                NotifyPropertyChanged("IsDrawerOpen");
            }
        }

        public DialogClosingEventHandler DialogClosingEvent {
            get => _dialogClosingEvent;
            set {
                if (Equals(_dialogClosingEvent, value)) {
                    return;
                }

                _dialogClosingEvent = value;
                NotifyPropertyChanged("DialogClosingEvent");
            }
        }

        public DialogClosingEventArgs DialogResultArgs {
            get => _dialogResultArgs;
            set {
                if (Equals(_dialogResultArgs, value)) {
                    return;
                }

                _dialogResultArgs = value;
                NotifyPropertyChanged("DialogResultArgs");
            }
        }

        #endregion Main

        #region Graph

        /// <summary>
        /// DrawGraph and MakeAverageGraph write Min and Max on these existing objects instead of
        /// replacing them, so the property setters below do not run for those updates.
        /// </summary>
        private MinMax _signalXAxisBounds = new MinMax();

        private MinMax _signalYAxisBounds = new MinMax();

        private MinMax _signalYAxis2Bounds = new MinMax();

        private MinMax _signalYAxisSpectrBounds = new MinMax();

        private MinMax _spectrYAxisBounds = new MinMax();

        /// <summary>
        /// The strings are grid row sizes for the graph rows: "*" takes the free space and "auto"
        /// collapses to content. ChangeMode hands "*" to whichever graphs are visible.
        /// </summary>
        private string _graph1Height = "*";

        private string _graph2Height = "auto";

        private string _graph3Height = "auto";

        private string _averageGraphHeight = "auto";

        private string _y2Title = "";

        private string _y2SpectrTitle = "";

        private string _xTitle = "";

        /// <summary>
        /// Keyed by the integer part of a marker's X. It is handed by reference to
        /// MeasureLengthWindow. ResetPointNum clears it, and RemoveCustomPoint removes a key when
        /// its marker is removed.
        /// </summary>
        public Dictionary<int, string> KnownMarkerPoints { get; } = new Dictionary<int, string>();

        /// <summary>
        /// Sets the start layout: only the signal graph is visible. It overrides the true start
        /// value of _isGraph3Visible, and it creates every chart collection that later drawing
        /// clears and refills in place.
        /// </summary>
        private void InitGraphViewModel() {
            CmdMeasureLength = new RelayCommand(PerformCmdMeasureLength);
            CmdDeleteAllDots = new RelayCommand(PerformCmdDeleteAllDots);
            CmdChangeScale = new RelayCommand(PerformCmdChangeScale);
            IsGraph1Visible = true;
            IsGraph2Visible = false;
            IsGraph3Visible = false;
            IsSpectrLengthVisible = false;
            Graph1Height = "*";
            Graph2Height = "auto";
            Graph3Height = "auto";
            AverageGraphHeight = "auto";
            DataLine1 = new SignalPoints();
            DataLine2 = new SignalPoints();
            DataLineSpectr = new SignalPoints();
            DataSpectrBar1 = new SignalPoints();
            DataSpectrBar2 = new SignalPoints();
            DataSpectrLine1 = new SignalPoints();
            DataSpectrLine2 = new SignalPoints();
            MarkerPoints = new SignalPoints();
            SpectrBarMarkerPoints = new SignalPoints();
            SpectrLineMarkerPoints = new SignalPoints();
        }

        public MinMax SignalXAxisBounds {
            get { return _signalXAxisBounds; }
            set {
                if (Equals(_signalXAxisBounds, value)) {
                    return;
                }
                _signalXAxisBounds = value;
                NotifyPropertyChanged("SignalXAxisBounds");
            }
        }

        public MinMax SignalYAxisBounds {
            get { return _signalYAxisBounds; }
            set {
                if (Equals(_signalYAxisBounds, value)) {
                    return;
                }
                _signalYAxisBounds = value;
                NotifyPropertyChanged("SignalYAxisBounds");
            }
        }

        public MinMax SignalYAxis2Bounds {
            get { return _signalYAxis2Bounds; }
            set {
                if (Equals(_signalYAxis2Bounds, value)) {
                    return;
                }
                _signalYAxis2Bounds = value;
                NotifyPropertyChanged("SignalYAxis2Bounds");
            }
        }

        public MinMax SignalYAxisSpectrBounds {
            get { return _signalYAxisSpectrBounds; }
            set {
                if (Equals(_signalYAxisSpectrBounds, value)) {
                    return;
                }
                _signalYAxisSpectrBounds = value;
                NotifyPropertyChanged("SignalYAxisSpectrBounds");
            }
        }

        public MinMax SpectrYAxisBounds {
            get { return _spectrYAxisBounds; }
            set {
                if (Equals(_spectrYAxisBounds, value)) {
                    return;
                }
                _spectrYAxisBounds = value;
                NotifyPropertyChanged("SpectrYAxisBounds");
            }
        }

        private RelayCommand _cmdMeasureLength;

        public RelayCommand CmdMeasureLength {
            get => _cmdMeasureLength;
            set {
                if (Equals(_cmdMeasureLength, value)) {
                    return;
                }
                _cmdMeasureLength = value;
                NotifyPropertyChanged("CmdMeasureLength");
            }
        }

        private RelayCommand _cmdDeleteAllDots;

        public RelayCommand CmdDeleteAllDots {
            get => _cmdDeleteAllDots;
            set {
                if (Equals(_cmdDeleteAllDots, value)) {
                    return;
                }
                _cmdDeleteAllDots = value;
                NotifyPropertyChanged("CmdDeleteAllDots");
            }
        }

        private RelayCommand _cmdChangeScale;

        public RelayCommand CmdChangeScale {
            get { return _cmdChangeScale; }
            set {
                if (Equals(_cmdChangeScale, value)) {
                    return;
                }
                _cmdChangeScale = value;
                NotifyPropertyChanged("CmdChangeScale");
            }
        }

        /// <summary>
        /// InitGraphViewModel sets this to false during construction, so the initializer never
        /// shows through.
        /// </summary>
        private bool _isGraph1Visible = true;

        private bool _isGraph2Visible;

        private bool _isGraph3Visible = true;

        private bool _isSpectrLengthVisible;

        private SignalPoints _dataLine1;

        private SignalPoints _dataLine2;

        private SignalPoints _dataLineSpectr;

        private SignalPoints _dataSpectrBar1;

        private SignalPoints _dataSpectrBar2;

        private SignalPoints _dataSpectrLine1;

        private SignalPoints _dataSpectrLine2;

        private SignalPoints _markerPoints;

        private SignalPoints _spectrBarMarkerPoints;

        private SignalPoints _spectrLineMarkerPoints;

        /// <summary>
        /// Counts the labels handed out by AddCustomPoint. It is not decremented on removal, so
        /// labels keep rising until ResetPointNum runs on the next redraw.
        /// </summary>
        private int _userPointNumSignal;

        /// <summary>
        /// One counter serves both the bar and the line spectrum markers. SelectedSpectrType and
        /// ResetPointNum reset it.
        /// </summary>
        private int _userPointNumSpectr;

        private Point3D _currentPoint;

        /// <summary>
        /// Holds the main chart screenshot taken for the PDF report. PerformCmdCreateReport
        /// reassigns it on each report.
        /// </summary>
        private MemoryStream _chartMemoryStream;

        private MemoryStream _spectrMemoryStream;

        /// <summary>
        /// The number of fixed series at the start of AverageGraphSeries: one average line, one
        /// spectrum-length line, one user-point series and ten soil lines (1 + 1 + 1 + 10 = 13).
        /// The thin line for folder file i sits at index i + 13.
        /// </summary>
        private const int AverageFixedGraphsCount = 13;

        private ChartSeriesCollection _averageGraphSeries = new ChartSeriesCollection();

        public ChartSeriesCollection AverageGraphSeries {
            get => _averageGraphSeries;
            set {
                if (Equals(_averageGraphSeries, value)) {
                    return;
                }

                _averageGraphSeries = value;
                NotifyPropertyChanged("AverageGraphSeries");
            }
        }

        /// <summary>
        /// The callback MeasureLengthWindow uses to add text to the comment. The text is appended
        /// after a space, so an empty comment plus "L=5" becomes " L=5". Only the status bar copy
        /// loses its line breaks; the stored comment keeps them. The file is saved at once, and a
        /// failure is only shown.
        /// </summary>
        private void CommentClick(string text) {
            var pileMetadata = _currentPileHit.Metadata;
            if (pileMetadata == null) {
                // A file without metadata gets a fresh set filled from the current object, pile
                // and hit fields before the text is appended.
                pileMetadata = new PileHitMetadata();
                _currentPileHit.Metadata = pileMetadata;
                FillSnapshotMetadata(pileMetadata);
            }

            pileMetadata.Comment = pileMetadata.Comment + " " + text;
            StatusComment = pileMetadata.Comment.Replace("\r", "").Replace("\n", "");
            if (!_currentPileHit.SavePile(out string error)) {
                MessageBox.Show(error, LocalizationHelper.ResourceText("error_mess_title"), MessageBoxButton.OK,
                                MessageBoxImage.Hand);
            }
        }

        private void PerformCmdMeasureLength() {
            // The dialog is modal and works on the same KnownMarkerPoints instance, so removals in
            // the dialog and here affect one dictionary.
            new MeasureLengthWindow(KnownMarkerPoints, CommentClick).ShowDialog();
        }

        private void PerformCmdDeleteAllDots() {
            // Clearing is done by redrawing. DrawGraph and MakeAverageGraph both start with
            // DrawEmptyGraph, which empties every marker collection and resets the label counters.
            DrawIfOpen();
        }

        private void PerformCmdChangeScale() {
            // _scaleChanging is set only by the IsLengthScale setter. Without this guard, a
            // repeated command would convert TraceEnd and the seismic ranges a second time.
            if (!_scaleChanging) {
                return;
            }

            XTitle = IsLengthScale ? LocalizationHelper.ResourceText("scale_length") : LocalizationHelper.ResourceText("scale_time");
            // TraceEnd is converted in place from the old axis unit to the new one. The seismic
            // chart ranges are converted the same way on the next line.
            TraceEnd = AxisScaleConvertor.ConvertToCurrentScale(this, TraceEnd);

            SeismicCharts.ForEach(a => a.Range.ConvertToCurrentAxisScale(this));

            // Clearing the flag makes the conversion happen once per scale switch.
            _scaleChanging = false;
        }

        private void ResetPointNum() {
            KnownMarkerPoints.Clear();
            _userPointNumSignal = 0;
            _userPointNumSpectr = 0;
        }

        /// <summary>
        /// Rebuilds every single-file chart from _currentPileHit. With saveMarkerPoints set, the
        /// user's signal markers survive the redraw: they are copied before DrawEmptyGraph clears
        /// them, then added back with Y values read from the new data at the same X.
        /// </summary>
        private void DrawGraph(bool saveMarkerPoints) {
            List<Point3D> oldMarkerPoints = null;
            if (saveMarkerPoints && MarkerPoints.Count > 0) {
                oldMarkerPoints = MarkerPoints.ToList();
            }

            // Must run before FillGraphData, which adds to the collections rather than replacing
            // them. Without it, the points of the previous draw would remain.
            DrawEmptyGraph();

            MeasureLength = 0;
            PileHitGraphParams graphParams = MakePileHitGraphParams();
            // MakePileHitGraphParams leaves the sample width unset, so each caller fills it from
            // the file being drawn.
            graphParams.SignalBitsPerSample = _currentPileHit.SignalBitsPerSample;

            // Fills the bound collections and the soil graphs, and reports value ranges for both
            // channels, the frequency-axis range and the spectrum peak. The returned index is only
            // passed on to Draw3Signals.
            var startNullIdx = _currentPileHit.FillGraphData(DataLine1, DataLine2, DataLineSpectr, DataSpectrBar1, DataSpectrBar2, DataSpectrLine1,
                                                             DataSpectrLine2, _soilGraphs, graphParams, out var min1, out var max1,
                                                             out var min2, out var max2, out var minFreq, out var maxFreq,
                                                             out var maxSpectr, out var tpf);
            switch (graphParams.Source) {
                case SignalSource.Sensor1:
                    // Pads the range by 5% on each side before rounding outward. For min1 = -2 and
                    // max1 = 8, add is 0.5, giving about -2.5 to 8.5 before
                    // FloorToSignificantDigits and CeilingToSignificantDigits.
                    var add = (max1 - min1) * 0.05;
                    SignalYAxisBounds.Min = (min1 - add).FloorToSignificantDigits();
                    SignalYAxisBounds.Max = (max1 + add).CeilingToSignificantDigits();
                    // With a single sensor, the second axis collapses to zero.
                    SignalYAxis2Bounds.Min = 0;
                    SignalYAxis2Bounds.Max = 0;
                    break;
                case SignalSource.Sensor12:
                    add = (max1 - min1) * 0.05;
                    SignalYAxisBounds.Min = (min1 - add).FloorToSignificantDigits();
                    SignalYAxisBounds.Max = (max1 + add).CeilingToSignificantDigits();
                    // Both channels then share one padded range, so their curves are drawn on the
                    // same scale. For example, min1 = -1, max1 = 3, min2 = -4 and max2 = 2 give -4
                    // to 3; add is 0.35, so the bounds are -4.35 to 3.35 before rounding.
                    if (_currentPileHit.HasSecondChannel()) {
                        var min = Math.Min(min1, min2);
                        var max = Math.Max(max1, max2);
                        add = (max - min) * 0.05;
                        SignalYAxisBounds.Min = (min - add).FloorToSignificantDigits();
                        SignalYAxisBounds.Max = (max + add).CeilingToSignificantDigits();
                        SignalYAxis2Bounds.Min = SignalYAxisBounds.Min;
                        SignalYAxis2Bounds.Max = SignalYAxisBounds.Max;
                        Y2Title = LocalizationHelper.ResourceTextCommaSeparator(new[] {
                                                                                    "graph_sensor2",
                                                                                    graphParams.IsIntegrator
                                                                                        ? "graph_velocity_dim"
                                                                                        : "graph_acceleration_dim"
                                                                                });
                        Y2SpectrTitle = LocalizationHelper.ResourceTextCommaSeparator(new[] {
                                                                                          "graph_sensor2",
                                                                                          "graph_acceleration_dim"
                                                                                      });
                        SpectrYAxisBounds.Min = 0;
                    }

                    break;
                // Here the second axis takes the second channel's own range, rounded outward but
                // without the 5% padding.
                case SignalSource.SensorHummer:
                    add = (max1 - min1) * 0.05;
                    SignalYAxisBounds.Min = (min1 - add).FloorToSignificantDigits();
                    SignalYAxisBounds.Max = (max1 + add).CeilingToSignificantDigits();
                    if (_currentPileHit.HasSecondChannel()) {
                        SignalYAxis2Bounds.Min = min2.FloorToSignificantDigits();
                        SignalYAxis2Bounds.Max = max2.CeilingToSignificantDigits();
                        Y2Title = LocalizationHelper.ResourceTextCommaSeparator(new[] {
                                                                                    "graph_sensor3", "graph_acceleration_dim"
                                                                                });
                        Y2SpectrTitle = LocalizationHelper.ResourceTextCommaSeparator(new[] {
                                                                                          "graph_sensor3",
                                                                                          "graph_acceleration_dim"
                                                                                      });
                        SpectrYAxisBounds.Min = 0;
                    }

                    break;
                // Only the first axis is set. The second axis keeps the bounds from the previous
                // draw.
                case SignalSource.Sensor2:
                    add = (max1 - min1) * 0.05;
                    SignalYAxisBounds.Min = (min1 - add).FloorToSignificantDigits();
                    SignalYAxisBounds.Max = (max1 + add).CeilingToSignificantDigits();
                    break;
                default:
                    // Any SignalSource value outside the four handled cases stops the draw here,
                    // after the collections were already cleared and filled.
                    throw new ArgumentOutOfRangeException();
            }

            // Shifts the lower end of the frequency-axis range so that its zero sits at the same
            // height as the signal axis zero. For signal bounds -2 to 8 and maxFreq 40, mult is
            // 0.2 and minFreq becomes -10, the same -1:4 ratio. If either maximum is zero, minFreq
            // stays as FillGraphData returned it.
            if (SignalYAxisBounds.Max != 0 && maxFreq != 0) {
                var mult = SignalYAxisBounds.Max / maxFreq;
                minFreq = SignalYAxisBounds.Min / mult;
            }

            SignalYAxisSpectrBounds.Min = minFreq;
            SignalYAxisSpectrBounds.Max = maxFreq;

            IsSpectrLengthVisible = graphParams.IsSpectrumLength;

            // Removes any average-signal series left by the previous draw before new ones may be
            // added, so they do not pile up across redraws.
            var chart = LimitSeriesCount();
            if (graphParams.IsAverageSignal) {
                Draw3Signals(chart, _currentPileHit, startNullIdx, graphParams);
            }

            // IsHand is the manual-mode flag, so the result labels are updated only in automatic
            // mode. A MeasuredLength equal to double.MinValue marks a failed measurement; the
            // tolerance check turns it into the failure text and a MeasureLength of 0. "f02"
            // prints two decimals, so 12.345 prints as 12.35.
            if (!graphParams.IsHand) {
                FinalLength = Math.Abs(graphParams.MeasuredLength - double.MinValue) >= 0.001
                                  ? LocalizationHelper.ResourceText("calculated_length") + ": L = " +
                                    graphParams.MeasuredLength.ToString("f02") + LocalizationHelper.ResourceText("meter")
                                  : LocalizationHelper.ResourceText("pile_length_failed");
                MeasureLength = Math.Abs(graphParams.MeasuredLength - double.MinValue) >= 0.001 ? graphParams.MeasuredLength : 0;
                FinalMarker1 = graphParams.FinalMarker1;
                FinalMarker2 = graphParams.FinalMarker2;
            }

            // Each saved marker gets its Y back from the series named in LineSeriesName, matched
            // by exact X. A marker whose X no longer occurs, or which belongs to another series,
            // is added back with its old Y.
            if (oldMarkerPoints != null) {
                foreach (var oldMarkerPoint in oldMarkerPoints) {
                    switch (oldMarkerPoint.LineSeriesName) {
                        case "DataLine1":
                            foreach (var dataLine1Point in DataLine1) {
                                if (dataLine1Point.X.Equals(oldMarkerPoint.X)) {
                                    oldMarkerPoint.SetY(dataLine1Point.Y);
                                }
                            }

                            break;
                        case "DataLine2":
                            foreach (var dataLine2Point in DataLine2) {
                                if (dataLine2Point.X.Equals(oldMarkerPoint.X)) {
                                    oldMarkerPoint.SetY(dataLine2Point.Y);
                                }
                            }

                            break;
                    }

                    MarkerPoints.Add(oldMarkerPoint);
                }
            }

            // Adds 5% headroom above the spectrum peak and rounds up: a peak of 12.3 gives 12.915,
            // which becomes 13. A zero peak gives 0.
            SpectrYAxisBounds.Max = Math.Ceiling(maxSpectr * 0.05f + maxSpectr);
        }

        /// <summary>
        /// Adds three thin red series, tagged AverageSignal1 to AverageSignal3, after the trimmed
        /// fixed series. The next LimitSeriesCount removes them again.
        /// </summary>
        private static void Draw3Signals(ChartSeriesCollection chart, PileHitSingle pileHit, int startNullIndex,
                                         PileHitGraphParams parameters) {
            var lpAverageSignal1 = new SignalPoints();
            var lpAverageSignal2 = new SignalPoints();
            var lpAverageSignal3 = new SignalPoints();

            // The start index from FillGraphData tells Fill3GraphData where the three traces
            // begin.
            pileHit.Fill3GraphData(lpAverageSignal1, lpAverageSignal2, lpAverageSignal3, startNullIndex, parameters);

            chart.Add(new FastLineSeries {
                           ItemsSource = lpAverageSignal1, XBindingPath = "X", YBindingPath = "Y", Interior = System.Windows.Media.Brushes.Red,
                           StrokeThickness = 0.2, Tag = "AverageSignal1"
                       });
            chart.Add(new FastLineSeries {
                           ItemsSource = lpAverageSignal2, XBindingPath = "X", YBindingPath = "Y", Interior = System.Windows.Media.Brushes.Red,
                           StrokeThickness = 0.2, Tag = "AverageSignal2"
                       });
            chart.Add(new FastLineSeries {
                           ItemsSource = lpAverageSignal3, XBindingPath = "X", YBindingPath = "Y", Interior = System.Windows.Media.Brushes.Red,
                           StrokeThickness = 0.2, Tag = "AverageSignal3"
                       });
        }

        /// <summary>
        /// Empties every bound collection in place, so the chart keeps the same instances. It also
        /// trims extra chart series and resets the marker label counters. The soil graphs are
        /// cleared too, because FillGraphData and FillSoilGraphs refill them.
        /// </summary>
        private void DrawEmptyGraph() {
            LimitSeriesCount();
            DataLine1.Clear();
            DataLine2.Clear();
            DataLineSpectr.Clear();
            DataSpectrBar1.Clear();
            DataSpectrBar2.Clear();
            DataSpectrLine1.Clear();
            DataSpectrLine2.Clear();
            MarkerPoints.Clear();
            SpectrBarMarkerPoints.Clear();
            SpectrLineMarkerPoints.Clear();
            ResetPointNum();
            foreach (var soilGraph in _soilGraphs) {
                soilGraph.Clear();
            }
        }

        /// <summary>
        /// Keeps the first AverageFixedGraphsCount + 1 = 14 series of the main chart and removes
        /// the rest from the end. It returns the trimmed collection so the caller can add to it.
        /// This reads View, so SetView must have run.
        /// </summary>
        private ChartSeriesCollection LimitSeriesCount() {
            var chart = View.MainChart.Series;
            while (chart.Count > AverageFixedGraphsCount + 1) {
                chart.RemoveAt(chart.Count - 1);
            }

            return chart;
        }

        /// <summary>
        /// The central redraw. changeMode set to false skips the layout step (the invert command
        /// uses this). Average mode rebuilds the folder average. Otherwise an open file is drawn on
        /// every tab except Tracing and Seismic, and an open folder on those two tabs refills the
        /// tracing and seismic charts.
        /// </summary>
        public void DrawIfOpen(bool changeMode = true, bool saveMarkerPoints = false) {
            if (changeMode) {
                ChangeMode();
            }

            if (IsAverageDraw) {
                // RefreshGraphList is async void and returns at its first await, so the file
                // thumbnails are refreshed after MakeAverageGraph has already run.
                RefreshGraphList();
                MakeAverageGraph();
            }
            else if (IsFileOpened) {
                var tab = SelectedTab;
                // Tracing and Seismic take their data from the folder, not from the single file,
                // so the single-file draw is skipped there.
                if (tab != TabTag.Tracing && tab != TabTag.Seismic) {
                    DrawGraph(saveMarkerPoints);
                }
            }

            if (IsFolderOpened) {
                var tab = SelectedTab;
                if (tab == TabTag.Tracing || tab == TabTag.Seismic) {
                    FillTracingTab();
                }
            }
        }

        /// <summary>
        /// Builds the averaged view of the folder. Each checked file gets its own thin line. The
        /// X-wise sum of the files' average curves, divided by the number of checked files, becomes
        /// the thick average line. Its spectrum fills the bar and line spectra, and its range
        /// scales the soil graphs.
        /// </summary>
        private void MakeAverageGraph() {
            PileHitGraphParams graphParams = MakePileHitGraphParams();

            DrawEmptyGraph();

            // The average line, the spectrum-length line and the user points stay hidden if the
            // method returns early because no folder is open or no file is checked.
            AverageGraphSeries.Take(3).ForEach(a => a.Visibility = Visibility.Collapsed);

            if (!IsFolderOpened) {
                return;
            }

            // The number of checked files is both the early-exit test and the divisor of the
            // summed curves.
            var selected = FolderFiles.Count(a => a.GraphData.NeedAdd);
            if (selected <= 0) {
                return;
            }

            if (AverageGraphSeries.Count >= 3) {
                AverageGraphSeries[0].Visibility = Visibility.Visible;
                // The spectrum-length line is shown only while IsSpectrumLength is on.
                // FillAverageSpectrLine gives it data only in that case.
                AverageGraphSeries[1].Visibility = IsSpectrumLength.ToVisibility();
                AverageGraphSeries[2].Visibility = Visibility.Visible;
            }

            // Makes sure the series exist before they are indexed with i + AverageFixedGraphsCount
            // below.
            SyncAverageGraphSeriesWithCount(FolderFiles.Count);

            var averages = new SortedDictionary<int, double>();
            // Converts a sample index to the X unit. On the time axis it is microseconds per
            // sample: 1000000 / 46875 ≈ 21.33. On the length axis it is Velocity / 2 / SampleRate,
            // for example 3800 / 2 / 46875 ≈ 0.0405 per sample.
            var xPerSample = graphParams.IsTimeAxis ? 1000000.0 / graphParams.SampleRate : graphParams.Velocity / 2.0 / graphParams.SampleRate;

            // Ends up as the point count of the shortest checked file. The average line is cut to
            // that count below.
            var minCount = int.MaxValue;
            var maxAverage = double.MinValue;
            var minAverage = double.MaxValue;

            for (var i = 0; i < FolderFiles.Count; i++) {
                var file = FolderFiles[i];
                var addGraph = file.GraphData.NeedAdd;
                // File i's thin line follows its checkbox, so unchecked files are hidden but keep
                // their series.
                AverageGraphSeries[i + AverageFixedGraphsCount].Visibility = addGraph.ToVisibility();

                if (!addGraph) {
                    continue;
                }

                // Files without data for the chosen channel are skipped. They still count in
                // selected, which divides the sums below.
                var signal = file.DataForChannel(graphParams.Source);
                if (signal == null) {
                    continue;
                }

                // Sample width can differ between files, so it is set before each file is
                // processed.
                graphParams.SignalBitsPerSample = file.HitData.SignalBitsPerSample;
                var points = PileHitProcess.FillOneGraph(signal, graphParams, out var currentAverage);

                // The extremes are still taken in ADC codes. They are converted to acceleration
                // after the loop.
                var maxCur = points.Max(a => a.Y);
                var minCur = points.Min(a => a.Y);
                maxAverage = Math.Max(maxAverage, maxCur);
                minAverage = Math.Min(minAverage, minCur);
                minCount = Math.Min(minCount, points.Count);
                // Суммируем средние графики
                foreach (var point2D in currentAverage) {
                    // TryGetValue yields 0 for an X not seen yet, so the first file starts each
                    // sum at its own value.
                    averages.TryGetValue(point2D.X, out var value);
                    averages[point2D.X] = point2D.Y + value;
                }

                // Converts this file's points in place: X from sample index to time or length, Y
                // from ADC code to acceleration.
                foreach (var point3D in points) {
                    point3D.SetX(point3D.X * xPerSample);
                    point3D.SetY(WaveFileFunc.ConvertFromAdcCodeToAcceleration(point3D.Y, graphParams));
                }

                ((FastLineSeries)AverageGraphSeries[i + AverageFixedGraphsCount]).ItemsSource = points;
            }

            // At most 2048 summed values are used, in ascending X order because the dictionary is
            // sorted. Each is divided by the checked-file count and converted. All of them feed
            // the spectrum, but only the first minCount feed the visible line. With files of 1500,
            // 1800 and 2000 points, the line has 1500 points while the spectrum gets up to 2048.
            var accAverage = new SignalPoints();
            var frqAverage = new List<Point2D>();
            var idx = 0;
            foreach (var item in averages.Take(2048)) {
                var val = WaveFileFunc.ConvertFromAdcCodeToAcceleration(item.Value / selected, graphParams);
                frqAverage.Add(new Point2D(item.Key, val));
                if (idx < minCount) {
                    accAverage.AddPoint(item.Key * xPerSample, val);
                }

                idx++;
            }

            ((FastLineSeries)AverageGraphSeries[0]).ItemsSource = accAverage;
            // The X axis spans exactly the average line, so the longer thin lines run past its
            // right edge.
            accAverage.MinMax(a => a.X, out var minX, out var maxX);
            SignalXAxisBounds.Min = minX;
            SignalXAxisBounds.Max = maxX;
            // Converted here because the per-file extremes were gathered in ADC codes.
            maxAverage = WaveFileFunc.ConvertFromAdcCodeToAcceleration(maxAverage, graphParams);
            minAverage = WaveFileFunc.ConvertFromAdcCodeToAcceleration(minAverage, graphParams);

            // The spectrum uses the converted peak of all checked files as its scaling target. The
            // soil graphs are fitted between the converted minimum and maximum.
            FillAverageSpectrLine(frqAverage, graphParams, maxAverage);
            PileHitProcess.FillSoilGraphs(accAverage, _soilGraphs, graphParams, minAverage, maxAverage);
        }

        /// <summary>
        /// Always computes the averaged spectrum, which also refills the bar and line spectrum
        /// collections. Only with spectrum-length on does it turn frequency bins into lengths for
        /// series 1, using length = Velocity / (2 × bin spacing × i). With a 22.9 Hz spacing, bin
        /// 10 and Velocity 3800 give about 8.3. Each amplitude is rescaled so the spectrum peak
        /// reaches maxYAll.
        /// </summary>
        private void FillAverageSpectrLine(IEnumerable<Point2D> averagesAll, PileHitGraphParams parameters, double maxYAll) {
            double[] avgSpectr = FillAverageSpectrGraph(averagesAll, parameters, out var maxSpectr);

            if (!parameters.IsSpectrumLength) {
                return;
            }

            // As in FillAverageSpectrGraph, the line stops where the spectrum ends.
            var count = Math.Min(MiscHelper.GetSpectrLinesCount(parameters), avgSpectr.Length);

            // Lengths above 1.5 × TdEnd are dropped. For TdEnd = 10, only lengths up to 15 are
            // plotted.
            var yMax = parameters.TdEnd * 1.5;
            var spectrSignal = new SignalPoints();
            // Starts at bin 1, since bin 0 would divide by zero. If the spectrum failed and came
            // back empty, count is 0 and nothing is plotted, so maxSpectr is never used as a
            // divisor.
            for (var i = 1; i < count; i++) {
                var length = parameters.Velocity / (2.0 * FftSharp.FFT.FrequencyResolution(avgSpectr.Length, parameters.SampleRate) * i);
                if (length <= yMax) {
                    spectrSignal.AddPoint(length, avgSpectr[i] * maxYAll / maxSpectr);
                }
            }

            ((FastLineSeries)AverageGraphSeries[1]).ItemsSource = spectrSignal;
        }

        /// <summary>
        /// Returns the averaged raw samples of one channel, for saving as a WAV file. The
        /// integrator is forced off for this. It returns null when no folder is open or no file is
        /// checked. The result is cut to the shortest file's average-curve length, and each sum is
        /// divided by the checked-file count.
        /// </summary>
        private double[] GetAverageSignal(SignalSource channel) {
            PileHitGraphParams graphParams = MakePileHitGraphParams();
            graphParams.Source = channel;
            graphParams.IsIntegrator = false;
            if (!IsFolderOpened) {
                return null;
            }

            var selected = FolderFiles.Count(a => a.GraphData.NeedAdd);
            if (selected <= 0) {
                return null;
            }

            var averages = new SortedDictionary<int, double>();
            var minCount = int.MaxValue;

            // Only checked files take part. A checked file without this channel is skipped but
            // still counts in the divisor.
            foreach (var file in FolderFiles.Where(a => a.GraphData.NeedAdd)) {
                var signal = file.DataForChannel(channel);
                if (signal == null) {
                    continue;
                }

                graphParams.SignalBitsPerSample = file.HitData.SignalBitsPerSample;
                PileHitProcess.FillOneGraph(signal, graphParams, out var currentAverage);
                minCount = Math.Min(minCount, currentAverage.Count);
                // Суммируем средние графики
                foreach (var point2D in currentAverage) {
                    averages.TryGetValue(point2D.X, out var value);
                    // 16-bit samples are multiplied by 255 before summing: a value of 10 from a
                    // 16-bit file adds 2550, and from any other width it adds 10.
                    averages[point2D.X] = value + point2D.Y * (graphParams.SignalBitsPerSample == 16 ? 255 : 1);
                }
            }

            // If every checked file lacked the channel, minCount stays int.MaxValue, the
            // dictionary is empty, and an empty array comes back.
            return averages.Take(minCount).Select(a => a.Value / selected).ToArray();
        }

        /// <summary>
        /// On first use, creates the 13 fixed series in index order: average line, spectrum-length
        /// line, user points bound to MarkerPoints, then the ten soil lines bound to Soil1Data to
        /// Soil10Data with the colours current at that moment. After that it either hides the
        /// surplus thin lines or adds new ones.
        /// </summary>
        private void SyncAverageGraphSeriesWithCount(int thinGraphsCount) {
            if (AverageGraphSeries.Count < AverageFixedGraphsCount) {
                AverageGraphSeries.AddLineWithTemplate("AverageGraphTemplate", true);
                AverageGraphSeries.AddLineWithTemplate("SpectrLengthTemplate", false);
                AverageGraphSeries.AddPointsWithTemplate("UserPointsTemplate", MarkerPoints);
                AverageGraphSeries.AddLineWithTemplate("SoilDataTemplate", false, Soil1Data, SoilColor1);
                AverageGraphSeries.AddLineWithTemplate("SoilDataTemplate", false, Soil2Data, SoilColor2);
                AverageGraphSeries.AddLineWithTemplate("SoilDataTemplate", false, Soil3Data, SoilColor3);
                AverageGraphSeries.AddLineWithTemplate("SoilDataTemplate", false, Soil4Data, SoilColor4);
                AverageGraphSeries.AddLineWithTemplate("SoilDataTemplate", false, Soil5Data, SoilColor5);
                AverageGraphSeries.AddLineWithTemplate("SoilDataTemplate", false, Soil6Data, SoilColor6);
                AverageGraphSeries.AddLineWithTemplate("SoilDataTemplate", false, Soil7Data, SoilColor7);
                AverageGraphSeries.AddLineWithTemplate("SoilDataTemplate", false, Soil8Data, SoilColor8);
                AverageGraphSeries.AddLineWithTemplate("SoilDataTemplate", false, Soil9Data, SoilColor9);
                AverageGraphSeries.AddLineWithTemplate("SoilDataTemplate", false, Soil10Data, SoilColor10);
            }

            // With enough thin lines already present, those beyond the needed count are hidden and
            // stay in the collection.
            if (AverageGraphSeries.Count - AverageFixedGraphsCount >= thinGraphsCount) {
                for (var i = thinGraphsCount + AverageFixedGraphsCount; i < AverageGraphSeries.Count; i++) {
                    AverageGraphSeries[i].Visibility = Visibility.Collapsed;
                }
            }
            else {
                // This branch adds thinGraphsCount lines, not only the missing ones. With 5
                // present and 8 needed, 8 are added, leaving 13 thin lines.
                for (var i = 0; i < thinGraphsCount; i++) {
                    AverageGraphSeries.AddLineWithTemplate("OneOfAverGraphTemplate", false);
                }
            }
        }

        /// <summary>
        /// Converts the summed curve to acceleration and computes its spectrum. In integrator mode
        /// it differentiates first, with a time step of 1 / SampleRate. The bins are written into
        /// the channel's bar and line collections: channel 1 for Sensor1, channel 2 for Sensor2,
        /// both for Sensor12. maxValue returns the largest bin drawn. On failure it shows a message
        /// and returns an empty array, leaving the collections as they were.
        /// </summary>
        private double[] FillAverageSpectrGraph(IEnumerable<Point2D> averages, PileHitGraphParams parameters, out double maxValue) {
            maxValue = 0;
            double[] srcSignal = averages.Select(a => WaveFileFunc.ConvertFromAdcCodeToAcceleration(a.Y, parameters))
                                        .ToArray();
            double[] avgSpectr;
            bool isSpectrCalculated;
            if (parameters.IsIntegrator) {
                var derivative = new double[srcSignal.Length];
                MathUtils.DifferentiateSignal(srcSignal, derivative, 1.0 / parameters.SampleRate);
                isSpectrCalculated = MathUtils.CalculateAmplifierSpectr(derivative, out avgSpectr, parameters);
            }
            else {
                isSpectrCalculated = MathUtils.CalculateAmplifierSpectr(srcSignal, out avgSpectr, parameters);
            }

            if (!isSpectrCalculated) {
                MessageBox.Show("Ошибка расчета CAS2");
                return Array.Empty<double>();
            }

            // The number of bins to draw comes from the settings. The loop below also stops at the
            // spectrum length, whichever is smaller.
            var count = MiscHelper.GetSpectrLinesCount(parameters);

            if (parameters.Source is SignalSource.Sensor1 or SignalSource.Sensor12) {
                // Notifications are suspended while the collections are cleared and refilled.
                // RestoreNotifications after the loop re-enables them for exactly the same
                // collections.
                DataSpectrBar1.SuppressNotifications();
                DataSpectrLine1.SuppressNotifications();
                DataSpectrBar1.Clear();
                DataSpectrLine1.Clear();
            }

            if (parameters.Source is SignalSource.Sensor2 or SignalSource.Sensor12) {
                DataSpectrBar2.SuppressNotifications();
                DataSpectrLine2.SuppressNotifications();
                DataSpectrBar2.Clear();
                DataSpectrLine2.Clear();
            }

            for (var i = 0; i < count; i++) {
                if (i >= avgSpectr.Length) {
                    break;
                }

                // Bin i lies at SampleRate * i / N for the N-point transform, e.g. bin 10 of 2048 is
                // near 229.
                var val = FftSharp.FFT.FrequencyResolution(avgSpectr.Length, parameters.SampleRate) * i;
                // Tracked for every source, including SensorHummer, for which no collection is
                // filled.
                maxValue = Math.Max(maxValue, avgSpectr[i]);
                if (parameters.Source is SignalSource.Sensor1 or SignalSource.Sensor12) {
                    DataSpectrBar1.AddPoint(val, avgSpectr[i]);
                    DataSpectrLine1.AddPoint(val, avgSpectr[i]);
                }

                if (parameters.Source is SignalSource.Sensor2 or SignalSource.Sensor12) {
                    DataSpectrBar2.AddPoint(val, avgSpectr[i]);
                    DataSpectrLine2.AddPoint(val, avgSpectr[i]);
                }
            }

            if (parameters.Source is SignalSource.Sensor1 or SignalSource.Sensor12) {
                DataSpectrBar1.RestoreNotifications();
                DataSpectrLine1.RestoreNotifications();
            }

            if (parameters.Source is SignalSource.Sensor2 or SignalSource.Sensor12) {
                DataSpectrBar2.RestoreNotifications();
                DataSpectrLine2.RestoreNotifications();
            }

            return avgSpectr;
        }

        /// <summary>
        /// Removes the marker and its KnownMarkerPoints entry, whose key is the truncated X (12.7
        /// becomes 12). The other markers keep their labels.
        /// </summary>
        public void RemoveCustomPoint(Point3D point) {
            if (point == null) {
                return;
            }

            MarkerPoints.Remove(point);
            KnownMarkerPoints.Remove((int)point.X);
        }

        /// <summary>
        /// Line spectrum markers are then renumbered and the length is recomputed from the first
        /// two that remain.
        /// </summary>
        public void RemoveSpectrLineCustomPoint(Point3D point) {
            if (point == null) {
                return;
            }

            SpectrLineMarkerPoints.Remove(point);
            RefreshPointsNums(SpectrLineMarkerPoints, 2);
        }

        /// <summary>
        /// Labels the first pointsCount markers 1, 2, and so on. The markers after them keep their
        /// old labels. Then it recomputes MeasureLength, which becomes 0 if fewer than pointsCount
        /// markers are left.
        /// </summary>
        private void RefreshPointsNums(SignalPoints signalPoints, int pointsCount) {
            var chartMarkerPoints = signalPoints.Take(pointsCount).ToArray();
            for (var i = 0; i < chartMarkerPoints.Length; i++) {
                chartMarkerPoints[i].LabelNum = i + 1;
            }

            CalculateMeasureLength(signalPoints, pointsCount);
        }

        public void RemoveSpectrBarCustomPoint(Point3D point) {
            if (point == null) {
                return;
            }

            SpectrBarMarkerPoints.Remove(point);
            RefreshPointsNums(SpectrBarMarkerPoints, 1);
        }

        public bool IsExistCustomPoint(Point3D point) {
            // Contains uses the collection's equality, so whether an equal but different point
            // counts depends on how Point3D compares.
            return MarkerPoints.Contains(point);
        }

        public bool IsExistSpectrLineCustomPoint(Point3D point) {
            return SpectrLineMarkerPoints.Contains(point);
        }

        public bool IsExistSpectrBarCustomPoint(Point3D point) {
            return SpectrBarMarkerPoints.Contains(point);
        }

        /// <summary>
        /// Ignored when no file is loaded or when the same point is already marked. Otherwise the
        /// point gets the next label, for example 4 after three additions, even if some were
        /// removed in between.
        /// </summary>
        public void AddCustomPoint(Point3D point) {
            if (_currentPileHit == null) {
                return;
            }

            if (MarkerPoints.Contains(point)) {
                return;
            }

            _userPointNumSignal++;
            point.LabelNum = _userPointNumSignal;

            MarkerPoints.Add(point);
        }

        /// <summary>
        /// Only the first bar marker gets a label. Later markers are appended without one, and the
        /// length is always computed from the first marker alone.
        /// </summary>
        public void AddSpectrBarCustomPoint(Point3D point) {
            if (_currentPileHit == null) {
                return;
            }

            if (SpectrBarMarkerPoints.Count < 1) {
                _userPointNumSpectr++;
                point.LabelNum = _userPointNumSpectr;
            }

            SpectrBarMarkerPoints.Add(point);
            CalculateMeasureLength(SpectrBarMarkerPoints, 1);
        }

        /// <summary>
        /// Uses the distance between the X values of the first two markers, or between the first
        /// marker and 0 when only one is required. With markers at 400 and 600, the delta is 200
        /// and goes to CalculateLengthByDeltaFreq with the current Velocity. Too few markers reset
        /// MeasureLength to 0.
        /// </summary>
        private void CalculateMeasureLength(SignalPoints spectrMarkerPoints, int pointsCount) {
            if (spectrMarkerPoints.Count < pointsCount) {
                MeasureLength = 0;
                return;
            }

            var first = spectrMarkerPoints.First().X;
            var second = pointsCount > 1 ? spectrMarkerPoints.Skip(1).First().X : 0.0;

            MeasureLength = MathUtils.CalculateLengthByDeltaFreq(Velocity, Math.Abs(first - second));
        }

        /// <summary>
        /// The line spectrum uses two markers. The first two added are labelled, and the length
        /// needs both of them.
        /// </summary>
        public void AddSpectrLineCustomPoint(Point3D point) {
            if (_currentPileHit == null) {
                return;
            }

            if (SpectrLineMarkerPoints.Count < 2) {
                _userPointNumSpectr++;
                point.LabelNum = _userPointNumSpectr;
            }

            SpectrLineMarkerPoints.Add(point);
            CalculateMeasureLength(SpectrLineMarkerPoints, 2);
        }

        public bool IsSpectrLineMarkerPointsEmpty() {
            return SpectrLineMarkerPoints.IsEmpty();
        }

        public bool IsSpectrBarMarkerPointsEmpty() {
            return SpectrBarMarkerPoints.IsEmpty();
        }

        /// <summary>
        /// Filled by PerformCmdCreateReport with a screenshot and passed to the PDF builder. It is
        /// replaced, not reused, on each report.
        /// </summary>
        public MemoryStream ChartMemoryStream {
            get { return _chartMemoryStream; }
            set {
                if (Equals(_chartMemoryStream, value)) {
                    return;
                }
                _chartMemoryStream = value;
                NotifyPropertyChanged("ChartMemoryStream");
            }
        }

        public MemoryStream SpectrMemoryStream {
            get { return _spectrMemoryStream; }
            set {
                if (Equals(_spectrMemoryStream, value)) {
                    return;
                }
                _spectrMemoryStream = value;
                NotifyPropertyChanged("SpectrMemoryStream");
            }
        }

        public string Graph1Height {
            get { return _graph1Height; }
            set {
                if (string.Equals(_graph1Height, value, StringComparison.Ordinal)) {
                    return;
                }
                _graph1Height = value;
                NotifyPropertyChanged("Graph1Height");
            }
        }

        public string Graph2Height {
            get { return _graph2Height; }
            set {
                if (string.Equals(_graph2Height, value, StringComparison.Ordinal)) {
                    return;
                }
                _graph2Height = value;
                NotifyPropertyChanged("Graph2Height");
            }
        }

        public string Graph3Height {
            get { return _graph3Height; }
            set {
                if (string.Equals(_graph3Height, value, StringComparison.Ordinal)) {
                    return;
                }
                _graph3Height = value;
                NotifyPropertyChanged("Graph3Height");
            }
        }

        public string AverageGraphHeight {
            get { return _averageGraphHeight; }
            set {
                if (string.Equals(_averageGraphHeight, value, StringComparison.Ordinal)) {
                    return;
                }
                _averageGraphHeight = value;
                NotifyPropertyChanged("AverageGraphHeight");
            }
        }

        public string Y2Title {
            get { return _y2Title; }
            set {
                if (string.Equals(_y2Title, value, StringComparison.Ordinal)) {
                    return;
                }
                _y2Title = value;
                NotifyPropertyChanged("Y2Title");
            }
        }

        public string Y2SpectrTitle {
            get { return _y2SpectrTitle; }
            set {
                if (string.Equals(_y2SpectrTitle, value, StringComparison.Ordinal)) {
                    return;
                }
                _y2SpectrTitle = value;
                NotifyPropertyChanged("Y2SpectrTitle");
            }
        }

        public string XTitle {
            get { return _xTitle; }
            set {
                if (string.Equals(_xTitle, value, StringComparison.Ordinal)) {
                    return;
                }
                _xTitle = value;
                NotifyPropertyChanged("XTitle");
            }
        }

        public bool IsGraph1Visible {
            get { return _isGraph1Visible; }
            set {
                if (_isGraph1Visible == value) {
                    return;
                }
                _isGraph1Visible = value;
                NotifyPropertyChanged("IsGraph1Visible");
            }
        }

        public bool IsGraph2Visible {
            get { return _isGraph2Visible; }
            set {
                if (_isGraph2Visible == value) {
                    return;
                }
                _isGraph2Visible = value;
                NotifyPropertyChanged("IsGraph2Visible");
            }
        }

        public bool IsGraph3Visible {
            get { return _isGraph3Visible; }
            set {
                if (_isGraph3Visible == value) {
                    return;
                }
                _isGraph3Visible = value;
                NotifyPropertyChanged("IsGraph3Visible");
            }
        }

        public bool IsSpectrLengthVisible {
            get { return _isSpectrLengthVisible; }
            set {
                if (_isSpectrLengthVisible == value) {
                    return;
                }
                _isSpectrLengthVisible = value;
                NotifyPropertyChanged("IsSpectrLengthVisible");
            }
        }

        public SignalPoints DataLine1 {
            get { return _dataLine1; }
            set {
                if (Equals(_dataLine1, value)) {
                    return;
                }
                _dataLine1 = value;
                NotifyPropertyChanged("DataLine1");
            }
        }

        public SignalPoints DataLine2 {
            get { return _dataLine2; }
            set {
                if (Equals(_dataLine2, value)) {
                    return;
                }
                _dataLine2 = value;
                NotifyPropertyChanged("DataLine2");
            }
        }

        public SignalPoints DataLineSpectr {
            get { return _dataLineSpectr; }
            set {
                if (Equals(_dataLineSpectr, value)) {
                    return;
                }
                _dataLineSpectr = value;
                NotifyPropertyChanged("DataLineSpectr");
            }
        }

        public SignalPoints DataSpectrBar1 {
            get { return _dataSpectrBar1; }
            set {
                if (Equals(_dataSpectrBar1, value)) {
                    return;
                }
                _dataSpectrBar1 = value;
                NotifyPropertyChanged("DataSpectrBar1");
            }
        }

        public SignalPoints DataSpectrBar2 {
            get { return _dataSpectrBar2; }
            set {
                if (Equals(_dataSpectrBar2, value)) {
                    return;
                }
                _dataSpectrBar2 = value;
                NotifyPropertyChanged("DataSpectrBar2");
            }
        }

        public SignalPoints DataSpectrLine1 {
            get { return _dataSpectrLine1; }
            set {
                if (Equals(_dataSpectrLine1, value)) {
                    return;
                }
                _dataSpectrLine1 = value;
                NotifyPropertyChanged("DataSpectrLine1");
            }
        }

        public SignalPoints DataSpectrLine2 {
            get { return _dataSpectrLine2; }
            set {
                if (Equals(_dataSpectrLine2, value)) {
                    return;
                }
                _dataSpectrLine2 = value;
                NotifyPropertyChanged("DataSpectrLine2");
            }
        }

        public SignalPoints MarkerPoints {
            get { return _markerPoints; }
            set {
                if (Equals(_markerPoints, value)) {
                    return;
                }
                _markerPoints = value;
                NotifyPropertyChanged("MarkerPoints");
            }
        }

        public SignalPoints SpectrBarMarkerPoints {
            get { return _spectrBarMarkerPoints; }
            set {
                if (Equals(_spectrBarMarkerPoints, value)) {
                    return;
                }
                _spectrBarMarkerPoints = value;
                NotifyPropertyChanged("SpectrBarMarkerPoints");
            }
        }

        public SignalPoints SpectrLineMarkerPoints {
            get { return _spectrLineMarkerPoints; }
            set {
                if (Equals(_spectrLineMarkerPoints, value)) {
                    return;
                }
                _spectrLineMarkerPoints = value;
                NotifyPropertyChanged("SpectrLineMarkerPoints");
            }
        }

        public Point3D CurrentPoint {
            get { return _currentPoint; }
            set {
                if (Equals(_currentPoint, value)) {
                    return;
                }
                _currentPoint = value;
                NotifyPropertyChanged("CurrentPoint");
            }
        }

        /// <summary>
        /// A fixed start text. The first automatic draw replaces it with a localized result or
        /// failure text.
        /// </summary>
        private string _finalLength = "Не удалось вычислить длину";

        private bool _isAverage;

        private bool _isAverageDraw;

        public string FinalLength {
            get { return _finalLength; }
            set {
                if (string.Equals(_finalLength, value, StringComparison.Ordinal)) {
                    return;
                }
                _finalLength = value;
                NotifyPropertyChanged("FinalLength");
            }
        }

        /// <summary>
        /// True when the loaded file is itself an averaged recording. PerformCmdChangeAverageMode
        /// then refuses to switch to folder averaging.
        /// </summary>
        public bool IsAverage {
            get => _isAverage;
            set {
                if (_isAverage == value) {
                    return;
                }

                _isAverage = value;
                NotifyPropertyChanged("IsAverage");
            }
        }

        /// <summary>
        /// Turning folder averaging on or off redraws at once, so callers that also call DrawIfOpen
        /// draw twice.
        /// </summary>
        public bool IsAverageDraw {
            get => _isAverageDraw;
            set {
                if (_isAverageDraw == value) {
                    return;
                }

                _isAverageDraw = value;
                NotifyPropertyChanged("IsAverageDraw");
                DrawIfOpen();
            }
        }

        /// <summary>
        /// Along with FinalMarker2, this is overwritten from the graph parameters after each
        /// automatic draw.
        /// </summary>
        private double _finalMarker1 = 1;

        public double FinalMarker1 {
            get => _finalMarker1;
            set {
                if (_finalMarker1 == value) {
                    return;
                }

                _finalMarker1 = value;
                NotifyPropertyChanged("FinalMarker1");
            }
        }

        private double _finalMarker2;

        public double FinalMarker2 {
            get => _finalMarker2;
            set {
                if (_finalMarker2 == value) {
                    return;
                }

                _finalMarker2 = value;
                NotifyPropertyChanged("FinalMarker2");
            }
        }

        #endregion Graph

        #region FileOpen

        /// <summary>
        /// The list is created with the number 10, and every opened file is added. SetSettings
        /// refills it through InnerAdd.
        /// </summary>
        public FixedStringList RecentFiles { get; } = new FixedStringList(10);

        /// <summary>
        /// One entry per hit file of the opened folder. Its order gives both the thin-line index in
        /// AverageGraphSeries and IdxSelectedFiles.
        /// </summary>
        public ObservableCollection<PileHitFolder> FolderFiles { get; } = new ObservableCollection<PileHitFolder>();

        public ObservableCollection<MediaDeviceItem> ConnectedDevices { get; } = new ObservableCollection<MediaDeviceItem>();

        /// <summary>
        /// The commands whose CanExecute depends on the open file. UpdateObservers re-queries all
        /// of them after a file is opened, fails to open or is closed.
        /// </summary>
        private RelayCommand[] _observerCommands;

        private void InitFileViewModel() {
            CmdOpenFile = new RelayCommand(PerformCmdOpenFile);
            CmdSelectFolder = new RelayCommand(PerformCmdSelectFolder);
            // Several commands take a CanExecute lambda. Only the setters of IsFolderOpened,
            // IsExcelExporting and IsDevicesOpening, plus UpdateObservers, tell the UI to
            // re-evaluate them.
            CmdCloseFile = new RelayCommand(PerformCmdCloseFile, () => IsFileOpened);
            CmdCloseFolder = new RelayCommand(PerformCmdCloseFolder, () => IsFolderOpened);
            CmdPrevFolder = new RelayCommand(PerformCmdPrevFolder);
            CmdNextFolder = new RelayCommand(PerformCmdNextFolder);
            CmdOpenMedia = new RelayCommand(PerformCmdOpenMedia, () => !IsDevicesOpening);
            CmdCopyMedia = new RelayCommand(PerformCmdCopyMedia);
            CmdDeleteFile = new RelayCommand(PerformCmdDeleteFile, () => IsFileOpened);
            CmdSilentDeleteFile = new RelayCommand(PerformCmdSilentDeleteFile, () => IsFileOpened);
            CmdReport = new RelayCommand(PerformCmdCreateReport, () => IsFileOpened);
            CmdComment = new RelayCommand(PerformCmdEditComment, () => IsFileOpened && IsWavFile());
            CmdExportExcel = new RelayCommand(PerformCmdExportExcel, () => IsFileOpened && !IsExcelExporting);
            CmdImportExcel = new RelayCommand(PerformCmdImportExcel);
            CmdExportSgy = new RelayCommand(PerformCmdExportSgy, () => IsFileOpened);
            CmdExportTxt = new RelayCommand(PerformCmdExportTxt, () => IsFileOpened);
            // Enabled while a file name is shown, which OpenFile sets on success and clears on
            // failure or close.
            CmdOpenFileLocation = new RelayCommand(PerformCmdOpenFileLocation, () => !StatusFileName.IsNullOrEmpty());
            CmdExit = new RelayCommand(PerformCmdExit);
            _observerCommands = new[] {
                                          CmdCloseFile, CmdDeleteFile, CmdReport, CmdComment, CmdExportExcel, CmdExportSgy,
                                          CmdOpenFileLocation, CmdExportTxt, CmdSilentDeleteFile
                                      };
            // Starts as true, which blocks the average-mode toggle until a folder with at least
            // two files is loaded.
            JustOneFileOpened = true;
        }

        private RelayCommand _cmdOpenFile;

        public RelayCommand CmdOpenFile {
            get => _cmdOpenFile;
            set {
                if (Equals(_cmdOpenFile, value)) {
                    return;
                }
                _cmdOpenFile = value;
                NotifyPropertyChanged("CmdOpenFile");
            }
        }

        private RelayCommand _cmdExit;

        public RelayCommand CmdExit {
            get => _cmdExit;
            set {
                if (Equals(_cmdExit, value)) {
                    return;
                }
                _cmdExit = value;
                NotifyPropertyChanged("CmdExit");
            }
        }

        private RelayCommand _cmdCloseFile;

        public RelayCommand CmdCloseFile {
            get => _cmdCloseFile;
            set {
                if (Equals(_cmdCloseFile, value)) {
                    return;
                }
                _cmdCloseFile = value;
                NotifyPropertyChanged("CmdCloseFile");
            }
        }

        private RelayCommand _cmdCloseFolder;

        public RelayCommand CmdCloseFolder {
            get => _cmdCloseFolder;
            set {
                if (Equals(_cmdCloseFolder, value)) {
                    return;
                }
                _cmdCloseFolder = value;
                NotifyPropertyChanged("CmdCloseFolder");
            }
        }

        private RelayCommand _cmdPrevFolder;

        public RelayCommand CmdPrevFolder {
            get => _cmdPrevFolder;
            set {
                if (Equals(_cmdPrevFolder, value)) {
                    return;
                }
                _cmdPrevFolder = value;
                NotifyPropertyChanged("CmdPrevFolder");
            }
        }

        private RelayCommand _cmdNextFolder;

        public RelayCommand CmdNextFolder {
            get => _cmdNextFolder;
            set {
                if (Equals(_cmdNextFolder, value)) {
                    return;
                }
                _cmdNextFolder = value;
                NotifyPropertyChanged("CmdNextFolder");
            }
        }

        private RelayCommand _cmdDeleteFile;

        public RelayCommand CmdDeleteFile {
            get => _cmdDeleteFile;
            set {
                if (Equals(_cmdDeleteFile, value)) {
                    return;
                }
                _cmdDeleteFile = value;
                NotifyPropertyChanged("CmdDeleteFile");
            }
        }

        private RelayCommand _cmdSilentDeleteFile;

        public RelayCommand CmdSilentDeleteFile {
            get => _cmdSilentDeleteFile;
            set {
                if (Equals(_cmdSilentDeleteFile, value)) {
                    return;
                }
                _cmdSilentDeleteFile = value;
                NotifyPropertyChanged("CmdSilentDeleteFile");
            }
        }

        private RelayCommand _cmdOpenMedia;

        public RelayCommand CmdOpenMedia {
            get => _cmdOpenMedia;
            set {
                if (Equals(_cmdOpenMedia, value)) {
                    return;
                }
                _cmdOpenMedia = value;
                NotifyPropertyChanged("CmdOpenMedia");
            }
        }

        private RelayCommand _cmdCopyMedia;

        public RelayCommand CmdCopyMedia {
            get => _cmdCopyMedia;
            set {
                if (Equals(_cmdCopyMedia, value)) {
                    return;
                }
                _cmdCopyMedia = value;
                NotifyPropertyChanged("CmdCopyMedia");
            }
        }

        private RelayCommand _cmdSelectFolder;

        public RelayCommand CmdSelectFolder {
            get => _cmdSelectFolder;
            set {
                if (Equals(_cmdSelectFolder, value)) {
                    return;
                }
                _cmdSelectFolder = value;
                NotifyPropertyChanged("CmdSelectFolder");
            }
        }

        private RelayCommand _cmdReport;

        public RelayCommand CmdReport {
            get => _cmdReport;
            set {
                if (Equals(_cmdReport, value)) {
                    return;
                }
                _cmdReport = value;
                NotifyPropertyChanged("CmdReport");
            }
        }

        private RelayCommand _cmdComment;

        public RelayCommand CmdComment {
            get => _cmdComment;
            set {
                if (Equals(_cmdComment, value)) {
                    return;
                }
                _cmdComment = value;
                NotifyPropertyChanged("CmdComment");
            }
        }

        private RelayCommand _cmdExportExcel;

        public RelayCommand CmdExportExcel {
            get => _cmdExportExcel;
            set {
                if (Equals(_cmdExportExcel, value)) {
                    return;
                }
                _cmdExportExcel = value;
                NotifyPropertyChanged("CmdExportExcel");
            }
        }

        private RelayCommand _cmdImportExcel;

        public RelayCommand CmdImportExcel {
            get => _cmdImportExcel;
            set {
                if (Equals(_cmdImportExcel, value)) {
                    return;
                }
                _cmdImportExcel = value;
                NotifyPropertyChanged("CmdImportExcel");
            }
        }

        private RelayCommand _cmdExportSgy;

        public RelayCommand CmdExportSgy {
            get => _cmdExportSgy;
            set {
                if (Equals(_cmdExportSgy, value)) {
                    return;
                }
                _cmdExportSgy = value;
                NotifyPropertyChanged("CmdExportSgy");
            }
        }

        private RelayCommand _cmdExportTxt;

        public RelayCommand CmdExportTxt {
            get => _cmdExportTxt;
            set {
                if (Equals(_cmdExportTxt, value)) {
                    return;
                }
                _cmdExportTxt = value;
                NotifyPropertyChanged("CmdExportTxt");
            }
        }

        private RelayCommand _cmdOpenFileLocation;

        public RelayCommand CmdOpenFileLocation {
            get => _cmdOpenFileLocation;
            set {
                if (Equals(_cmdOpenFileLocation, value)) {
                    return;
                }
                _cmdOpenFileLocation = value;
                NotifyPropertyChanged("CmdOpenFileLocation");
            }
        }

        private bool _isFileOpened;

        public bool IsFileOpened {
            get => _isFileOpened;
            set {
                if (_isFileOpened == value) {
                    return;
                }

                _isFileOpened = value;
                // IsAuto, IsLengthMeasured and IsControlsEnabled are computed from IsFileOpened,
                // so they are announced here for the bindings to re-read.
                NotifyPropertyChanged("IsAuto");
                NotifyPropertyChanged("IsLengthMeasured");
                NotifyPropertyChanged("IsControlsEnabled");
                // Announced even though its value is unchanged, so bindings that read it with the
                // file state refresh together.
                NotifyPropertyChanged("JustOneFileOpened");
                NotifyPropertyChanged("IsFileOpened");
            }
        }

        private bool _justOneFileOpened;

        public bool JustOneFileOpened {
            get { return _justOneFileOpened; }
            set {
                if (_justOneFileOpened == value) {
                    return;
                }
                _justOneFileOpened = value;
                NotifyPropertyChanged("JustOneFileOpened");
            }
        }

        private bool _isFolderOpened;

        public bool IsFolderOpened {
            get => _isFolderOpened;
            set {
                if (_isFolderOpened == value) {
                    return;
                }

                _isFolderOpened = value;
                NotifyPropertyChanged("IsFolderOpened");
                // CmdCloseFolder's CanExecute reads IsFolderOpened, so the button state follows
                // this value.
                CmdCloseFolder.NotifyCanExecuteChanged();
            }
        }

        private bool _isExcelExporting;

        public bool IsExcelExporting {
            get { return _isExcelExporting; }
            set {
                if (_isExcelExporting == value) {
                    return;
                }
                _isExcelExporting = value;
                NotifyPropertyChanged("IsExcelExporting");
                // Disables the export command while an export runs. PerformCmdExportExcel also
                // checks the flag itself.
                CmdExportExcel.NotifyCanExecuteChanged();
            }
        }

        private string _statusFileName;

        public string StatusFileName {
            get { return _statusFileName; }
            set {
                if (string.Equals(_statusFileName, value, StringComparison.Ordinal)) {
                    return;
                }
                _statusFileName = value;
                NotifyPropertyChanged("StatusFileName");
            }
        }

        private string _statusComment;

        public string StatusComment {
            get { return _statusComment; }
            set {
                if (string.Equals(_statusComment, value, StringComparison.Ordinal)) {
                    return;
                }
                _statusComment = value;
                NotifyPropertyChanged("StatusComment");
            }
        }

        private string _lastFolder = "";

        public string LastFolder {
            get { return _lastFolder; }
            set {
                if (string.Equals(_lastFolder, value, StringComparison.Ordinal)) {
                    return;
                }
                _lastFolder = value;
                NotifyPropertyChanged("LastFolder");
            }
        }

        private int _idxSelectedFiles;

        public int IdxSelectedFiles {
            get { return _idxSelectedFiles; }
            set {
                if (_idxSelectedFiles == value) {
                    return;
                }
                _idxSelectedFiles = value;
                NotifyPropertyChanged("IdxSelectedFiles");
            }
        }

        private bool _isDevicesBrowsing;

        /// <summary>
        /// True when any connected device has at least one data directory. After scanning,
        /// PerformCmdOpenMedia opens the device drawer from this value.
        /// </summary>
        private bool IsDevicesBrowsing {
            get => _isDevicesBrowsing;
            set {
                if (_isDevicesBrowsing == value) {
                    return;
                }

                _isDevicesBrowsing = value;
                NotifyPropertyChanged("IsDevicesBrowsing");
            }
        }

        private bool _isDevicesOpening;

        public bool IsDevicesOpening {
            get { return _isDevicesOpening; }
            set {
                if (_isDevicesOpening == value) {
                    return;
                }
                _isDevicesOpening = value;
                NotifyPropertyChanged("IsDevicesOpening");
                CmdOpenMedia.NotifyCanExecuteChanged();
            }
        }

        private bool _hasModelDuplicates;

        public bool HasModelDuplicates {
            get { return _hasModelDuplicates; }
            set {
                if (_hasModelDuplicates == value) {
                    return;
                }
                _hasModelDuplicates = value;
                NotifyPropertyChanged("HasModelDuplicates");
            }
        }

        private PileHitFolder _selectedFile;

        /// <summary>
        /// Picking an entry opens that file from LastFolder at once. A null selection only
        /// notifies. FillFolderList and OnDeleteFile set this property to open a file as well.
        /// </summary>
        public PileHitFolder SelectedFile {
            get { return _selectedFile; }
            set {
                if (Equals(_selectedFile, value)) {
                    return;
                }

                _selectedFile = value;
                NotifyPropertyChanged("SelectedFile");
                if (value != null) {
                    OpenFile(Path.Combine(LastFolder, value.FileName));
                }
            }
        }

        private string _recentFile;

        /// <summary>
        /// Choosing an entry leaves folder mode first, then opens the file. Setting null, for
        /// example when the list is cleared, does nothing more.
        /// </summary>
        public string RecentFile {
            get { return _recentFile; }
            set {
                if (string.Equals(_recentFile, value, StringComparison.Ordinal)) {
                    return;
                }
                _recentFile = value;
                NotifyPropertyChanged("RecentFile");
                if (value == null) {
                    return;
                }

                BeforeFileOpen();
                OpenFile(_recentFile);
            }
        }

        /// <summary>
        /// Copies the marked device folders into a folder the user chooses. With no devices
        /// connected nothing happens, and cancelling the folder dialog only closes the drawer.
        /// </summary>
        private void PerformCmdCopyMedia() {
            var devices = MediaDevice.GetDevices().ToArray();
            if (devices.IsEmpty()) {
                return;
            }

            var dialog = new VistaFolderBrowserDialog {
                                                          Description = LocalizationHelper.ResourceText("dialog_select_media_folder"),
                                                          UseDescriptionForTitle = true
                                                      };
            if (dialog.ShowDialog() == true) {
                CopySelectionDirectory(dialog, devices);
            }
            else {
                IsDrawerOpen = false;
            }
        }

        /// <summary>
        /// Collects the marked folders of every device. If none of their short names already exists
        /// in the target folder, copying starts at once with Replace, which has no clash to act on.
        /// Otherwise the user picks Replace, Rename or Skip. For example, a target holding "A" and
        /// "B" with "B" and "C" selected asks, because "B" clashes.
        /// </summary>
        private void CopySelectionDirectory(VistaFolderBrowserDialog dialog, MediaDevice[] devices) {
            var selectedDirectories = ConnectedDevices.SelectMany(a => a.Directories).Where(a => a.IsMarked).ToArray();
            if (!Directory.GetDirectories(dialog.SelectedPath).Select(Path.GetFileName)
                          .Intersect(selectedDirectories.Select(a => a.DirectoryShort)).Any()) {
                this.DoWithWait(CopySelectedFoldersAsync(dialog.SelectedPath, devices, selectedDirectories,
                                                         DirectoryCopyOptions.Replace));
                return;
            }

            this.ShowDialogWithOptions<DirectoryCopyOptions>(
                                                             true,
                                                             copyVariant => {
                                                                 this.DoWithWait(
                                                                                 CopySelectedFoldersAsync(
                                                                                                          dialog.SelectedPath,
                                                                                                          devices,
                                                                                                          selectedDirectories,
                                                                                                          copyVariant));
                                                             },
                                                             new DynamicResource("dialog_directories_duplicate"));
        }

        /// <summary>
        /// Runs on a worker thread. Folders are grouped by model and serial, so each physical
        /// device is connected once for all of its folders. A device that cannot be found, or any
        /// folder that fails, is reported on the UI thread and makes the result false.
        /// </summary>
        private async Task<bool> CopySelectedFoldersAsync(string targetPath, MediaDevice[] mediaDevices,
                                                          MediaDeviceItem[] mediaDeviceItems,
                                                          DirectoryCopyOptions copyOption) {
            return await Task.Run(() => {
                var result = true;
                foreach (var devGroup in from a in mediaDeviceItems group a by (a.ModelName, a.SerialNumber)) {
                    var dev = FindDevice(mediaDevices, devGroup.Key);
                    if (dev == null) {
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                                                  this.ShowMessage(
                                                                                   new DynamicResource(
                                                                                                       "message_replace_files",
                                                                                                       devGroup.Key.Item1,
                                                                                                       devGroup.Key.Item2)));
                        result = false;
                    }
                    else {
                        // Each folder that fails to download is reported and makes the result
                        // false; the others still copy.
                        foreach (var dir in devGroup.Where(a => !DownloadDirectory(targetPath, copyOption, a, dev))) {
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                                                      this.ShowMessage(
                                                                                       new DynamicResource(
                                                                                                           "message_copy_failed",
                                                                                                           dir.DirectoryShort)));
                            result = false;
                        }
                        // FindDevice hands back the device connected, so it is disconnected here
                        // after all of its folders.
                        dev.Disconnect();
                    }
                }

                return result;
            });
        }

        /// <summary>
        /// Downloads one device folder below targetPath under its short name. When that name is
        /// taken, Skip returns success without copying, and Rename picks the first free "name(n)".
        /// Returns false only when the download throws.
        /// </summary>
        private static bool DownloadDirectory(string targetPath, DirectoryCopyOptions copyOption,
                                              MediaDeviceItem directory,
                                              MediaDevice dev) {
            // Builds the candidate names tried by Rename: with "Data" and "Data(1)" present, the
            // loop stops at "Data(2)".
            string NewDirName(string path, int i) => path + $"({i})";

            var dirPath = Path.Combine(targetPath, directory.DirectoryShort);
            string replacedPath = null;

            if (Directory.Exists(dirPath)) {
                switch (copyOption) {
                    case DirectoryCopyOptions.Replace:
                        // Replace downloads under a free name as Rename does, and removes the
                        // existing folder and its contents only once the download has succeeded.
                        replacedPath = dirPath;
                        goto case DirectoryCopyOptions.Rename;
                    case DirectoryCopyOptions.Rename:
                        var i = 1;
                        while (Directory.Exists(NewDirName(dirPath, i))) i++;
                        dirPath = NewDirName(dirPath, i);
                        break;
                    case DirectoryCopyOptions.Skip:
                        return true;
                }
            }

            try {
                // A failed download returns false, leaving any folder it was to replace in place.
                dev.DownloadFolder(directory.DirectoryPath, dirPath, true);
            }
            catch (Exception ex) {
                Log.Error(ex.ToString());
                return false;
            }

            if (replacedPath != null) {
                // The old folder and its contents are deleted, then the new download is moved to
                // the old name.
                Directory.Delete(replacedPath, true);
                Directory.Move(dirPath, replacedPath);
            }

            return true;
        }

        /// <summary>
        /// Among devices whose FriendlyName equals the model name, connects each one to read its
        /// serial and disconnects those that do not match. The match is returned still connected.
        /// Any exception ends the search and yields null.
        /// </summary>
        private static MediaDevice FindDevice(IEnumerable<MediaDevice> mediaDevices, (string, string) devId) {
            var (modelName, serial) = devId;
            var devices = mediaDevices.Where(a => a.FriendlyName == modelName);
            MediaDevice result = null;
            try {
                foreach (var device in devices) {
                    device.Connect();
                    if (device.SerialNumber == serial) {
                        result = device;
                        break;
                    }

                    device.Disconnect();
                }
            }
            catch { }

            return result;
        }

        /// <summary>
        /// Scans devices on a worker thread, connecting each briefly to list its data folders. The
        /// results and flags are applied on the UI thread. When no device is connected, the method
        /// returns early and leaves ConnectedDevices and the flags unchanged.
        /// </summary>
        private async Task UpdateConnectedDevicesAsync() {
            await Task.Run(() => {
                var connectedDevices = MediaDevice.GetDevices().ToArray();
                if (connectedDevices.IsEmpty()) {
                    return;
                }

                var result = new List<MediaDeviceItem>();
                foreach (var device in connectedDevices) {
                    device.Connect();
                    var directories = GetDeviceDirectories(device);
                    result.Add(new MediaDeviceItem(device, directories));
                    device.Disconnect();
                }

                DispatcherHelper.CheckBeginInvokeOnUI(() => {
                                                          IsDevicesBrowsing = result.SelectMany(a => a.Directories)
                                                                                    .Any();
                                                          // True when two or more connected devices share
                                                          // manufacturer and model, which FindDevice can only
                                                          // tell apart by serial.
                                                          HasModelDuplicates = result
                                                                              .GroupBy(a =>
                                                                                           new {
                                                                                                   a.Manufacturer,
                                                                                                   a.ModelName
                                                                                               })
                                                                              .Any(a => a.Count() > 1);
                                                          ConnectedDevices.Clear();
                                                          ConnectedDevices.AddRange(result);
                                                      });
            });
        }

        /// <summary>
        /// async void, guarded by IsDevicesOpening. That flag also disables the command through its
        /// CanExecute until the scan finishes. The drawer opens only if some device folder was
        /// found.
        /// </summary>
        private async void PerformCmdOpenMedia() {
            if (IsDevicesOpening) {
                return;
            }

            IsDevicesOpening = true;
            await UpdateConnectedDevicesAsync();
            IsDevicesOpening = false;
            IsDrawerOpen = IsDevicesBrowsing;
        }

        /// <summary>
        /// For each top-level directory on the device that contains "Spectr", lists the immediate
        /// subfolders of its "Spectr\data" as full paths. An error stops the scan and returns what
        /// was collected up to that point.
        /// </summary>
        private static IEnumerable<string> GetDeviceDirectories(MediaDevice device) {
            var result = new List<string>();

            try {
                foreach (var directory in device.GetDirectories("\\")) {
                    if (device.DirectoryExists($"{directory}\\Spectr")) {
                        var dataDirs = device.GetDirectoryInfo($"{directory}\\Spectr\\data")
                                             .EnumerateDirectories("*.*", SearchOption.TopDirectoryOnly);
                        result.AddRange(dataDirs.Select(a => a.FullName));
                    }
                }
            }
            catch { }

            return result;
        }

        private bool IsWavFile() {
            var file = _currentPileHit;
            return file != null && file.IsWavFile;
        }

        /// <summary>
        /// Clears the folder list and leaves folder mode. If averaging was on, switching it off
        /// redraws through the IsAverageDraw setter, and the layout update and DrawEmptyGraph then
        /// leave an empty chart even when a file is still loaded.
        /// </summary>
        private void PerformCmdCloseFolder() {
            FolderFiles.Clear();
            IsFolderOpened = false;
            if (IsAverageDraw) {
                IsAverageDraw = false;
                ChangeMode();
                DrawEmptyGraph();
            }
        }

        /// <summary>
        /// async void, guarded by IsExcelExporting, which also disables the command until the
        /// export ends.
        /// </summary>
        private async void PerformCmdExportExcel() {
            if (IsExcelExporting) {
                return;
            }

            IsExcelExporting = true;
            await ExcelExportAsync(_currentPileHit);
            IsExcelExporting = false;
        }

        /// <summary>
        /// The save dialog and the data gathering run on the UI thread, and the workbook is built
        /// and written on a worker thread. The signal columns come from ExcelHelper. After them the
        /// sheet gets a header row and one row per spectrum bin: frequency (format "0"), sensor 1
        /// power and sensor 2 power (format "0.00000"). An IOException is shown, and fileName is
        /// nulled, which skips the success dialog.
        /// </summary>
        private async Task ExcelExportAsync(PileHitSingle targetPile) {
            var saveDialog = new VistaSaveFileDialog {
                                                         Filter = LocalizationHelper.ResourceText("filter_excel"),
                                                         DefaultExt = "xlsx"
                                                     };
            if (saveDialog.ShowDialog() != true) {
                return;
            }

            var freq = targetPile.Freq;
            targetPile.GetSignalsForExport(IsInvertSignal, out var signal1, out var signal2);
            var data1 = new SignalPoints();
            var data2 = new SignalPoints();
            // The spectra are always taken for both sensors in manual mode, whatever channel and
            // mode the window shows (see MakePileHitGraphParamsForExcel).
            _currentPileHit.FillExportSpectrData(MakePileHitGraphParamsForExcel(SignalSource.Sensor12), data1, data2);
            var iData1 = new SignalPoints(data1);
            var iData2 = new SignalPoints(data2);

            string fileName = null;
            await Task.Run(() => {
                using (var workbook = new XLWorkbook()) {
                    var sheet = workbook.Worksheets.Add("Лист1");
                    ExcelHelper.ExportToExcel(sheet, signal1, signal2, freq, _currentPileHit.SignalBitsPerSample);

                    if (iData1.Count > 0) {
                        sheet.SetCell(0, 4, "Частота, Гц");
                        sheet.SetCell(0, 5, "Датчик 1, мощн. спектра");
                        for (var i = 0; i < iData1.Count; i++) {
                            sheet.SetCell(i + 1, 4, iData1[i].X, "0");
                        }

                        for (var i = 0; i < iData1.Count; i++) {
                            sheet.SetCell(i + 1, 5, iData1[i].Y, "0.00000");
                        }
                    }

                    if (iData2.Count > 0) {
                        sheet.SetCell(0, 6, "Датчик 2, мощн. спектра");
                        for (var i = 0; i < iData2.Count; i++) {
                            sheet.SetCell(i + 1, 6, iData2[i].Y, "0.00000");
                        }
                    }

                    // Widens the first seven columns, the ones the sheet uses, to fit their
                    // contents.
                    sheet.Columns(1, 7).AdjustToContents();
                    try {
                        fileName = saveDialog.FileName;
                        // FileMode.Create overwrites an existing file of that name.
                        using (var stream = new FileStream(fileName, FileMode.Create)) {
                            workbook.SaveAs(stream);
                        }
                    }
                    catch (IOException ex) {
                        fileName = null;
                        MessageBox.Show(ex.Message, LocalizationHelper.ResourceText("export_error"), MessageBoxButton.OK,
                                        MessageBoxImage.Hand);
                    }
                }
            });

            if (fileName == null) {
                return;
            }

            MessagesHelper.ShowExportDialogWithShowDirectory(this, fileName,
                                                             new DynamicResource("export_fine", "Excel", fileName));
        }

        /// <summary>
        /// Imports an Excel sheet as a hit file, with metadata taken from the current object, pile
        /// and hit fields. The import runs under the wait indicator, and the file it produces is
        /// opened on the UI thread. A FormatException gets its own message; any other error is
        /// logged and shown.
        /// </summary>
        private void PerformCmdImportExcel() {
            var openFileDialog = new VistaOpenFileDialog {
                                                             Filter = LocalizationHelper.ResourceText("filter_excel")
                                                         };

            if (openFileDialog.ShowDialog() != true) {
                return;
            }

            this.DoWithWait(() => {
                try {
                    var metadata = new PileHitMetadata();
                    FillSnapshotMetadata(metadata);
                    var fileName = ExcelHelper.ImportFromExcel(openFileDialog.FileName, metadata);
                    DispatcherHelper.CheckBeginInvokeOnUI(() => OpenFile(fileName));
                }
                catch (FormatException) {
                    MessageBox.Show(LocalizationHelper.ResourceText("excel_import_error_message"),
                                    LocalizationHelper.ResourceText("excel_import_error"), MessageBoxButton.OK,
                                    MessageBoxImage.Hand);
                }
                catch (Exception ex) {
                    Log.Error(ex.ToString());
                    MessageBox.Show(ex.Message, LocalizationHelper.ResourceText("excel_import_error"),
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Hand);
                }
            });
        }

        private void PerformCmdExportSgy() {
            // The export helper returns the written file name, which the second callback passes to
            // the success dialog.
            this.DoWithWait(() => ExportHelper.ExportToSgy(_currentPileHit, IsInvertSignal),
                            fileName => {
                                MessagesHelper.ShowExportDialogWithShowDirectory(this, fileName,
                                                                                 new DynamicResource("export_fine", "sgy",
                                                                                  fileName));
                            });
        }

        private void PerformCmdExportTxt() {
            this.DoWithWait(() => ExportHelper.ExportToTxt(_currentPileHit, IsInvertSignal),
                            fileName => {
                                MessagesHelper.ShowExportDialogWithShowDirectory(this, fileName,
                                                                                 new DynamicResource("export_fine", "txt",
                                                                                  fileName));
                            });
        }

        /// <summary>
        /// Cancelling keeps the current state. Otherwise folder mode is left before the chosen file
        /// is opened.
        /// </summary>
        private void PerformCmdOpenFile() {
            var openFileDialog = new VistaOpenFileDialog {
                                                             Filter = LocalizationHelper.ResourceText("filter_file_open")
                                                         };
            if (openFileDialog.ShowDialog() != true) {
                return;
            }

            BeforeFileOpen();
            OpenFile(openFileDialog.FileName);
        }

        /// <summary>
        /// Switches to single-file mode. Setting JustOneFileOpened blocks the average toggle, and
        /// averaging is turned off. The folder list is cleared both here and in
        /// PerformCmdCloseFolder.
        /// </summary>
        private void BeforeFileOpen() {
            PerformCmdCloseFolder();
            IsAverageDraw = false;
            JustOneFileOpened = true;
            FolderFiles.Clear();
            IsFolderOpened = false;
        }

        private static void PerformCmdExit() {
            // Shuts the application down. Closing hooks outside this class may still run.
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Clears state first, then re-queries the file commands, then empties the charts. The soil
        /// and folder state are left as they are.
        /// </summary>
        private void PerformCmdCloseFile() {
            StatusFileName = default;
            StatusComment = default;
            _currentPileHit = null;
            IsFileOpened = false;
            UpdateObservers();
            DrawEmptyGraph();
        }

        private void PerformCmdPrevFolder() {
            SetSiblingFolder(FolderOrderDirection.Before);
        }

        private void PerformCmdNextFolder() {
            SetSiblingFolder(FolderOrderDirection.Next);
        }

        /// <summary>
        /// Moves to the previous or next sibling of LastFolder, in FolderComparer order, by adding
        /// the enum's integer value to the current index. At either end the index stays, so the
        /// same folder reloads. Soil data of the folder being left is saved before LastFolder
        /// changes. If the current folder is not found among its siblings, LastFolder stays and
        /// SelectFolder reloads it.
        /// </summary>
        private void SetSiblingFolder(FolderOrderDirection direction) {
            if (LastFolder.IsNullOrEmpty()) {
                return;
            }

            var curDir = new DirectoryInfo(LastFolder);
            var parent = curDir.Parent;
            if (parent == null) {
                return;
            }

            if (!Directory.Exists(parent.FullName)) {
                // The parent folder has disappeared since LastFolder was set, so the user is told
                // and nothing changes.
                this.ShowMessage(new DynamicResource("message_no_directory", parent.FullName));
                return;
            }

            var folders = parent.GetDirectories().OrderBy(a => a.Name, new FolderComparer()).ToArray();
            for (var i = 0; i < folders.Length; i++) {
                if (curDir.FullName != folders[i].FullName) {
                    continue;
                }

                var newIdx = i + (int)direction;
                if (newIdx < 0 || newIdx > folders.Length - 1) {
                    newIdx = i;
                }

                SoilDataHolder.Instance().SaveSoilDataAndClose(LastFolder);
                LastFolder = folders[newIdx].FullName;
                break;
            }

            SelectFolder();
        }

        /// <summary>
        /// Moves the shown file to the recycle bin. OnDeleteFile runs even if the move failed and
        /// was reported, so the entry leaves the recent list and the view either way.
        /// </summary>
        private void SilentDelete() {
            try {
                FileSystemHelper.MoveFileToRecycleBin(StatusFileName);
            }
            catch (Exception ex) {
                Log.Error(ex.ToString());
                MessageBox.Show(ex.Message, LocalizationHelper.ResourceText("error_mess_title"), MessageBoxButton.OK,
                                MessageBoxImage.Hand);
            }

            OnDeleteFile();
        }

        private void PerformCmdSilentDeleteFile() {
            SilentDelete();
        }

        private void PerformCmdDeleteFile() {
            // Asks for confirmation first and then runs the same path as the silent delete.
            this.DoWithConfirmation(new DynamicResource("file_deletion_confirmation", StatusFileName),
                                    SilentDelete);
        }

        private void UpdateObservers() {
            _observerCommands.ForEach(a => a.NotifyCanExecuteChanged());
        }

        /// <summary>
        /// Removes the file from the recent list. In folder mode, the entry at IdxSelectedFiles is
        /// removed, the list is reloaded from disk (which selects and opens the first file), and
        /// then the previous neighbour is selected. Deleting index 3 of 5 ends on index 2; deleting
        /// index 0 stays on 0. An emptied folder leaves folder mode and closes the file.
        /// </summary>
        private void OnDeleteFile() {
            RecentFiles.Remove(StatusFileName);
            if (IsFolderOpened) {
                var idx = IdxSelectedFiles;
                FolderFiles.RemoveAt(idx);
                if (FolderFiles.Count == 0) {
                    IsFolderOpened = false;
                    PerformCmdCloseFile();
                }
                else {
                    FillFolderList(LastFolder);
                    if (idx > 0) {
                        idx--;
                    }

                    SelectedFile = FolderFiles[idx];
                    IdxSelectedFiles = idx;
                }
            }
            else {
                PerformCmdCloseFile();
            }
        }

        /// <summary>
        /// Loads the file into a new PileHitSingle. On success it fills the status, the recent list
        /// and the object, pile and hit fields from the metadata, with defaults where values are
        /// missing, and draws unless folder averaging is on. On failure it shows the loader's
        /// message and clears the file state. Either way, IsFileOpened and the dependent commands
        /// are refreshed.
        /// </summary>
        private void OpenFile(string fileName) {
            _currentPileHit = new PileHitSingle(fileName);
            if (_currentPileHit.LoadFileData()) {
                StatusFileName = fileName;
                RecentFiles.Add(fileName);
                var metadata = _currentPileHit.Metadata;

                StatusComment = metadata?.Comment.Replace("\r", "").Replace("\n", "") ?? "";
                if (metadata != null) {
                    ObjectName = metadata.ObjectName ?? LocalizationHelper.ResourceText("init_obj");
                    // An empty or null pile number falls back to "1". The hit number falls back
                    // only when it is null.
                    PileNum = !metadata.PileNum.IsNullOrEmpty() ? metadata.PileNum : "1";
                    HitNum = metadata.HitNum ?? "1";
                }
                else {
                    ObjectName = LocalizationHelper.ResourceText("init_obj");
                    PileNum = "1";
                    HitNum = "1";
                }

                IsAverage = _currentPileHit.IsAverageMode;
                // A one-channel file resets SignalSource to Sensor1, and that setter redraws
                // before the DrawGraph call below.
                HasTwoChannels = _currentPileHit.NumOfChannels == 2;
                if (!IsAverageDraw) {
                    DrawGraph(false);
                }
            }
            else {
                MessageBox.Show(
                                LocalizationHelper.ResourceText("error_file_open") + " " + fileName + "\n\r" +
                                _currentPileHit.ErrorMessage, LocalizationHelper.ResourceText("error_mess_title"),
                                MessageBoxButton.OK,
                                MessageBoxImage.Hand);

                StatusFileName = null;
                StatusComment = null;
                _currentPileHit = null;
                IsAverage = false;
            }

            IsFileOpened = _currentPileHit != null;
            UpdateObservers();
        }

        /// <summary>
        /// Loads LastFolder as a folder. Filling the list selects and opens its first file. Fewer
        /// than two files turn averaging off. Then the soil data and soil tab are loaded, the
        /// charts redrawn, the tracing and seismic charts filled, and the seismic ranges reset.
        /// IsFolderOpened must be set before DrawIfOpen, or the folder views would be skipped.
        /// </summary>
        private void SelectFolder() {
            var soilDataHolder = SoilDataHolder.Instance();
            FillFolderList(LastFolder);
            if (FolderFiles.Count < 2) {
                IsAverageDraw = false;
            }

            IsFolderOpened = true;
            soilDataHolder.LoadSoilData(LastFolder);
            FillSoilTab();
            DrawIfOpen();
            FillTracingTab();
            SeismicCharts.ForEach(a => a.Range.Reset());
        }

        /// <summary>
        /// The dialog starts at the last folder if it still exists. The current file is closed
        /// before the new folder is loaded.
        /// </summary>
        private void PerformCmdSelectFolder() {
            var dialog = new VistaFolderBrowserDialog {
                                                          Description = LocalizationHelper.ResourceText("browse_folders"),
                                                          UseDescriptionForTitle = true
                                                      };
            if (Directory.Exists(LastFolder)) {
                dialog.SelectedPath = LastFolder;
            }

            if (dialog.ShowDialog() == true) {
                PerformCmdCloseFile();
                LastFolder = dialog.SelectedPath;
                SelectFolder();
            }
        }

        /// <summary>
        /// Handed to every file's SmallGraphData, so toggling a file's checkbox rebuilds the
        /// average view.
        /// </summary>
        private void PerformCmdOneGraphCheck() {
            MakeAverageGraph();
        }

        /// <summary>
        /// async void. For each file with data on the current channel, recomputes its thumbnail
        /// with the current settings. Task.Run only posts the work back to the UI thread, where
        /// FillOneGraph runs. One parameters object serves all files, with the sample width reset
        /// before each file.
        /// </summary>
        private async void RefreshGraphList() {
            PileHitGraphParams parameters = MakePileHitGraphParams();
            var oldList = FolderFiles.ToArray();
            foreach (var file in oldList) {
                var signal = file.DataForChannel(parameters.Source);
                if (signal == null) {
                    continue;
                }

                parameters.SignalBitsPerSample = file.HitData.SignalBitsPerSample;
                await Task.Run(() => {
                                   DispatcherHelper.CheckBeginInvokeOnUI(() => {
                                                                             file.GraphData.Points =
                                                                                 PileHitProcess.FillOneGraph(signal,
                                                                                                             parameters,
                                                                                                             out var _);
                                                                         });
                               });
            }
        }

        /// <summary>
        /// Reloads the folder from disk: it clears the list and gives each file a thumbnail
        /// computed for the current SignalSource. JustOneFileOpened is set when fewer than two
        /// files exist, and the first file is selected, which opens it.
        /// </summary>
        private void FillFolderList(string folderName) {
            var loadParams = MakePileHitGraphParams();
            FolderFiles.Clear();
            var newFolderFiles = PileHitProcess.LoadHitFileParams(folderName);
            foreach (var file in newFolderFiles) {
                loadParams.SignalBitsPerSample = file.HitData.SignalBitsPerSample;
                file.GraphData = new SmallGraphData(PerformCmdOneGraphCheck,
                                                    PileHitProcess.FillOneGraph(file.DataForChannel(SignalSource),
                                                                                loadParams, out var _));

                FolderFiles.Add(file);
            }

            JustOneFileOpened = FolderFiles.Count < 2;

            if (FolderFiles.Count > 0) {
                SelectedFile = FolderFiles[0];
                IdxSelectedFiles = 0;
            }
        }

        /// <summary>
        /// The user's Documents folder. The Reports folder inside it is only the dialog's start
        /// location when the matching subfolder already exists.
        /// </summary>
        private static readonly string _userPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

        private static readonly string _reportsAppPath = Path.Combine(_userPath, "Reports");

        /// <summary>
        /// Builds Reports\object\pile from the file's metadata, or from the UI values when the file
        /// has none. For object "A" and pile "12" this gives Reports\A\12. A null part becomes an
        /// empty string, which Path.Combine skips.
        /// </summary>
        private string FormCurrentReportDir(PileHitMetadata extParams, string reportsAppPath) {
            var metadata = _currentPileHit.Metadata ?? extParams;
            return Path.Combine(reportsAppPath, metadata.ObjectName ?? string.Empty, metadata.PileNum ?? string.Empty);
        }

        /// <summary>
        /// The name is hit number, underscore, report prefix, current time text and PDF extension,
        /// placed in the chosen folder. A null hit number leaves the name starting with the
        /// underscore.
        /// </summary>
        private string FormCurrentReportName(PileHitMetadata extParams, string reportDir) {
            var metadata = _currentPileHit.Metadata ?? extParams;
            return Path.Combine(reportDir, metadata.HitNum + "_" + PileHitProcess.ReportFileNamePrefix +
                                           StringUtils.ToСontinuousString(DateTime.Now) + PileHitProcess.FileExtPdf);
        }

        /// <summary>
        /// The UI fields form fallback metadata, used when the file has none. The screenshots of
        /// the main chart and of the visible spectrum (bar when SelectedSpectrType is 0, line
        /// otherwise) are taken on the UI thread before the PDF is built in the background.
        /// </summary>
        private void PerformCmdCreateReport() {
            var dialog = new VistaFolderBrowserDialog {
                                                          Description = LocalizationHelper.ResourceText("browse_report_folders"),
                                                          UseDescriptionForTitle = true
                                                      };
            PileHitMetadata extParams = new PileHitMetadata {
                                                                ObjectName = ObjectName,
                                                                HitNum = HitNum,
                                                                PileNum = PileNum,
                                                                Datetime = _currentPileHit.FileName
                                                            };
            string currentReportDir = FormCurrentReportDir(extParams, _reportsAppPath);
            if (Directory.Exists(currentReportDir)) {
                dialog.SelectedPath = currentReportDir;
            }

            if (dialog.ShowDialog() != true) {
                return;
            }

            _lastReportPath = dialog.SelectedPath;
            string reportName = FormCurrentReportName(extParams, _lastReportPath);
            ChartMemoryStream = View.ShotGraph(
                                               PdfHelper.GetImageSize(GraphType.Signal),
                                               View.MainChartExportHolder);
            SpectrMemoryStream =
                View.ShotGraph(PdfHelper.GetImageSize(GraphType.Spectr),
                               SelectedSpectrType == 0
                                   ? View.SpectrBarChartExportHolder
                                   : View.SpectrLineChartExportHolder);
            this.DoWithWait(() => _currentPileHit.CreateReportPdf(reportName, extParams, ChartMemoryStream,
                                                                  SpectrMemoryStream),
                            () => {
                                this.ShowExportDialogWithShowDirectory(reportName,
                                                                       new DynamicResource(
                                                                        "report_success", reportName));
                            });
        }

        private string _lastReportPath;

        /// <summary>
        /// Shows the comment editor. An explicit false result (as sent by Escape) cancels, while
        /// any non-boolean result proceeds. The edited comment is stored without line breaks,
        /// metadata is created from the UI fields if missing, and the file is saved at once.
        /// </summary>
        private void PerformCmdEditComment() {
            var wndDialog = new CommentDialog(_currentPileHit.Metadata?.Comment);
            this.ShowDialog(wndDialog,
                            () => {
                                if ((DialogResultArgs.Parameter is bool confirmed) && !confirmed) {
                                    return;
                                }

                                if (_currentPileHit.Metadata == null) {
                                    _currentPileHit.Metadata = new PileHitMetadata();
                                    FillSnapshotMetadata(_currentPileHit.Metadata);
                                }

                                var comment = wndDialog.TbComment.Text.Replace("\r", "")
                                                       .Replace("\n", "");
                                _currentPileHit.Metadata.Comment = comment;

                                StatusComment = comment;
                                if (!_currentPileHit.SavePile(out string error)) {
                                    MessageBox.Show(error, LocalizationHelper.ResourceText("error_mess_title"),
                                                    MessageBoxButton.OK,
                                                    MessageBoxImage.Hand);
                                }
                            });
        }

        /// <summary>
        /// Datetime receives the file name of the loaded file, or an empty string when none is
        /// open. The comment starts empty.
        /// </summary>
        private void FillSnapshotMetadata(PileHitMetadata metadata) {
            metadata.Comment = "";
            metadata.Datetime = _currentPileHit?.FileName ?? "";
            metadata.HitNum = HitNum;
            metadata.ObjectName = ObjectName;
            metadata.PileNum = PileNum;
        }

        /// <summary>
        /// A null settings object only selects Russian. Otherwise the last folder, velocity,
        /// language and recent files are restored. A language string that does not parse leaves the
        /// language unset, so a later toggle would throw.
        /// </summary>
        public void SetSettings(XmlSettingsHolder settings) {
            if (settings == null) {
                Language = LanguageEnum.Russian;
                return;
            }

            LastFolder = settings.LastFolder;
            // The Velocity setter redraws, which does nothing while no file or folder is open.
            Velocity = settings.Speed;
            if (Enum.TryParse(settings.Language, out LanguageEnum language)) {
                Language = language;
            }

            RecentFiles.Clear();
            foreach (var file in settings.EarlierOpenedFiles) {
                RecentFiles.InnerAdd(file);
            }
        }

        private void PerformCmdOpenFileLocation() {
            // Opens Explorer with the current file selected. The path is quoted, so spaces in it
            // are kept.
            Process.Start("explorer.exe", "/select,\"" + StatusFileName + "\"");
        }

        #endregion FileOpen

        #region Help

        private void InitHelpViewModel() {
            CmdAbout = new RelayCommand(PerformCmdAbout);
            CmdDebugReport = new RelayCommand(PerformCmdDebugReport);
        }

        private RelayCommand _cmdAbout;

        public RelayCommand CmdAbout {
            get => _cmdAbout;
            set {
                if (Equals(_cmdAbout, value)) {
                    return;
                }

                _cmdAbout = value;
                NotifyPropertyChanged("CmdAbout");
            }
        }

        private RelayCommand _cmdDebugReport;

        public RelayCommand CmdDebugReport {
            get => _cmdDebugReport;
            set {
                if (Equals(_cmdDebugReport, value)) {
                    return;
                }
                _cmdDebugReport = value;
                NotifyPropertyChanged("CmdDebugReport");
            }
        }

        private void PerformCmdAbout() {
            this.ShowDialog(new AboutDialog(new DynamicResource("about_program_name"),
                                            new DynamicResource("about_description")));
        }

        /// <summary>
        /// Writes the framework versions to the log first, so they are included in the attached log
        /// file. The success box appears only when sending did not throw; failures are logged and
        /// shown.
        /// </summary>
        private static void PerformCmdDebugReport() {
            FrameworkHelper.GetVersionFromRegistry(Log.Information);
            FrameworkHelper.Get45or451FromRegistry(Log.Information);
            var success = true;
            try {
                SendEmail();
            }
            catch (Exception ex) {
                Log.Error(ex.ToString());
                success = false;
                MessageBox.Show(ex.Message, LocalizationHelper.ResourceText("error_mess_title"), MessageBoxButton.OK,
                                MessageBoxImage.Hand);
            }

            if (success) {
                MessageBox.Show("Успешно отправлен", LocalizationHelper.ResourceText("about_report"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Mails the log file as "Log.txt", from and to one fixed address, over SSL on port 25. The
        /// log is opened read-only with FileShare.ReadWrite, so the logger can keep writing while
        /// it is attached.
        /// </summary>
        private static void SendEmail() {
            var from = new MailAddress("debug-report@reports.example");
            // Disposing the message also releases the attached log file.
            using var message = new MailMessage(from, from) {Subject = "DebugReport", Body = "Отчет об ошибках"};
            // The account comes from the program's configuration file, not from the code.
            using var smtpClient = new SmtpClient("smtp.mail.ru", 25) {
                                                                    Credentials = new NetworkCredential(
                                                                     ConfigurationManager.AppSettings["DebugReportLogin"],
                                                                     ConfigurationManager.AppSettings["DebugReportPassword"]),
                                                                    EnableSsl = true
                                                                };
            message.Attachments.Add(new Attachment(
                                                   new FileStream(DefaultSettings.LogPath, FileMode.Open, FileAccess.Read,
                                                                  FileShare.ReadWrite), "Log.txt"));
            smtpClient.Send(message);
        }

        #endregion Help

        #region Mode

        private void InitModeViewModel() {
            CmdInvertSignal = new RelayCommand(PerformCmdInvertSignal);
            CmdChangeMode = new RelayCommand(ChangeMode);
            CmdChangeSignalSource = new RelayCommand<SignalSource>(PerformCmdChangeSignalSource);
            // Toggles the flag. The IsSpectrumLength setter does the redraw.
            CmdSpectrumLength = new RelayCommand(() => IsSpectrumLength = !IsSpectrumLength);
            CmdSpectrumVisibility = new RelayCommand(PerformCmdSpectrumVisibility);
            CmdChangeAverageMode = new RelayCommand(PerformCmdChangeAverageMode);
            CmdChangeLowpassState = new RelayCommand(PerformCmdChangeLowpassState);
            CmdChangeHipassState = new RelayCommand(PerformCmdChangeHipassState);
            CmdEscapeReaction = new RelayCommand(PerformCmdEscapeReaction);
            CmdSaveAverage = new RelayCommand(PerformCmdSaveAverage);
        }

        /// <summary>
        /// Escape closes an open dialog with false, which the comment dialog treats as cancel.
        /// Without a dialog it raises EscapeCommandExecuted for the view to handle.
        /// </summary>
        private void PerformCmdEscapeReaction() {
            if (IsDialogOpen) {
                DialogHost.CloseDialogCommand.Execute(false, null);
            }
            else {
                EscapeCommandExecuted?.Invoke(this, EventArgs.Empty);
            }
        }

        private RelayCommand _cmdChangeMode;

        public RelayCommand CmdChangeMode {
            get => _cmdChangeMode;
            set {
                if (Equals(_cmdChangeMode, value)) {
                    return;
                }

                _cmdChangeMode = value;
                NotifyPropertyChanged("CmdChangeMode");
            }
        }

        private RelayCommand _cmdInvertSignal;

        public RelayCommand CmdInvertSignal {
            get => _cmdInvertSignal;
            set {
                if (Equals(_cmdInvertSignal, value)) {
                    return;
                }

                _cmdInvertSignal = value;
                NotifyPropertyChanged("CmdInvertSignal");
            }
        }

        private RelayCommand<SignalSource> _cmdChangeSignalSource;

        public RelayCommand<SignalSource> CmdChangeSignalSource {
            get => _cmdChangeSignalSource;
            set {
                if (Equals(_cmdChangeSignalSource, value)) {
                    return;
                }

                _cmdChangeSignalSource = value;
                NotifyPropertyChanged("CmdChangeSignalSource");
            }
        }

        private RelayCommand _cmdSpectrumLength;

        public RelayCommand CmdSpectrumLength {
            get => _cmdSpectrumLength;
            set {
                if (Equals(_cmdSpectrumLength, value)) {
                    return;
                }

                _cmdSpectrumLength = value;
                NotifyPropertyChanged("CmdSpectrumLength");
            }
        }

        private RelayCommand _cmdSpectrumVisibility;

        public RelayCommand CmdSpectrumVisibility {
            get => _cmdSpectrumVisibility;
            set {
                if (Equals(_cmdSpectrumVisibility, value)) {
                    return;
                }

                _cmdSpectrumVisibility = value;
                NotifyPropertyChanged("CmdSpectrumVisibility");
            }
        }

        private RelayCommand _cmdChangeAverageMode;

        public RelayCommand CmdChangeAverageMode {
            get => _cmdChangeAverageMode;
            set {
                if (Equals(_cmdChangeAverageMode, value)) {
                    return;
                }

                _cmdChangeAverageMode = value;
                NotifyPropertyChanged("CmdChangeAverageMode");
            }
        }

        private RelayCommand _cmdChangeLowpassState;

        public RelayCommand CmdChangeLowpassState {
            get => _cmdChangeLowpassState;
            set {
                if (Equals(_cmdChangeLowpassState, value)) {
                    return;
                }

                _cmdChangeLowpassState = value;
                NotifyPropertyChanged("CmdChangeLowpassState");
            }
        }

        private RelayCommand _cmdChangeHipassState;

        public RelayCommand CmdChangeHipassState {
            get => _cmdChangeHipassState;
            set {
                if (Equals(_cmdChangeHipassState, value)) {
                    return;
                }

                _cmdChangeHipassState = value;
                NotifyPropertyChanged("CmdChangeHipassState");
            }
        }

        private RelayCommand _cmdEscapeReaction;

        public RelayCommand CmdEscapeReaction {
            get => _cmdEscapeReaction;
            set {
                if (Equals(_cmdEscapeReaction, value)) {
                    return;
                }

                _cmdEscapeReaction = value;
                NotifyPropertyChanged("CmdEscapeReaction");
            }
        }

        private RelayCommand _cmdSaveAverage;

        public RelayCommand CmdSaveAverage {
            get => _cmdSaveAverage;
            set {
                if (Equals(_cmdSaveAverage, value)) {
                    return;
                }

                _cmdSaveAverage = value;
                NotifyPropertyChanged("CmdSaveAverage");
            }
        }

        public event EventHandler EscapeCommandExecuted;

        /// <summary>
        /// Automatic mode counts only while a file is open, so with nothing loaded both IsAuto and
        /// IsManual read as off.
        /// </summary>
        public bool IsAuto {
            get { return !IsManual && IsFileOpened; }
        }

        /// <summary>
        /// Manual mode is the default, so automatic length results appear only after switching to
        /// automatic.
        /// </summary>
        private bool _isManual = true;

        private bool _hasTwoChannels;

        private SignalSource _signalSource = SignalSource.Sensor1;

        private bool _isInvertSignal;

        private bool _isSpectr;

        private bool _isSignal = true;

        private bool _lengthScale = true;

        private bool _scaleChanging;

        private bool _spectrumLength;

        private bool _extendedSpectr;

        /// <summary>
        /// The redraw runs at once, but the axis unit conversion of TraceEnd and the seismic ranges
        /// waits until PerformCmdChangeScale sees _scaleChanging.
        /// </summary>
        public bool IsLengthScale {
            get => _lengthScale;
            set {
                if (_lengthScale == value) {
                    return;
                }
                _lengthScale = value;
                NotifyPropertyChanged("IsLengthScale");
                _scaleChanging = true;
                DrawIfOpen();
            }
        }

        public bool IsSpectrumLength {
            get => _spectrumLength;
            set {
                if (_spectrumLength == value) {
                    return;
                }

                _spectrumLength = value;
                NotifyPropertyChanged("IsSpectrumLength");
                DrawIfOpen();
            }
        }

        public bool IsExtendedSpectr {
            get {
                return _extendedSpectr;
            }
            set {
                if (_extendedSpectr == value) {
                    return;
                }

                _extendedSpectr = value;
                NotifyPropertyChanged("IsExtendedSpectr");
                DrawIfOpen();
            }
        }

        public bool HasTwoChannels {
            get => _hasTwoChannels;
            set {
                if (_hasTwoChannels == value) {
                    return;
                }

                _hasTwoChannels = value;
                NotifyPropertyChanged("HasTwoChannels");
                // Losing the second channel forces Sensor1, and the SignalSource setter then
                // redraws.
                if (!_hasTwoChannels) {
                    SignalSource = SignalSource.Sensor1;
                }
            }
        }

        public SignalSource SignalSource {
            get => _signalSource;
            set {
                if (_signalSource == value) {
                    return;
                }

                // A changed source redraws at once, whether the change comes from the command, the
                // tab switch or HasTwoChannels.
                _signalSource = value;
                NotifyPropertyChanged("SignalSource");
                DrawIfOpen();
            }
        }

        /// <summary>
        /// Changing this does not redraw by itself. CmdInvertSignal runs DrawIfOpen(false) so the
        /// inverted data is drawn without a layout change.
        /// </summary>
        public bool IsInvertSignal {
            get => _isInvertSignal;
            set {
                if (_isInvertSignal == value) {
                    return;
                }

                _isInvertSignal = value;
                NotifyPropertyChanged("IsInvertSignal");
            }
        }

        public bool IsSpectr {
            get => _isSpectr;
            set {
                if (_isSpectr == value) {
                    return;
                }

                _isSpectr = value;
                // IsLengthMeasured is computed from IsSpectr, so it is announced with it.
                NotifyPropertyChanged("IsLengthMeasured");
                NotifyPropertyChanged("IsSpectr");
            }
        }

        public bool IsSignal {
            get => _isSignal;
            set {
                if (_isSignal == value) {
                    return;
                }

                _isSignal = value;
                NotifyPropertyChanged("IsSignal");
            }
        }

        /// <summary>
        /// Ignored for one-channel files, so SignalSource stays Sensor1 there.
        /// </summary>
        private void PerformCmdChangeSignalSource(SignalSource param) {
            if (!HasTwoChannels) {
                return;
            }

            SignalSource = param;
        }

        /// <summary>
        /// Works only while the signal graph is shown. It toggles the spectrum graph beside it and
        /// re-lays out the rows without redrawing the data.
        /// </summary>
        private void PerformCmdSpectrumVisibility() {
            if (!IsSignal) {
                return;
            }

            IsSpectr = !IsSpectr;
            IsSignal = true;
            ChangeMode();
        }

        private void PerformCmdChangeLowpassState() {
            if (!IsControlsEnabled) {
                return;
            }

            IsLowpassChecked = !IsLowpassChecked;
            DrawIfOpen();
        }

        private void PerformCmdChangeHipassState() {
            if (!IsControlsEnabled) {
                return;
            }

            IsHipassChecked = !IsHipassChecked;
            DrawIfOpen();
        }

        /// <summary>
        /// Saves the folder averages of both sensors as a WAV file with one or two channels,
        /// depending on the loaded file. A channel with no average is stored as null. Datetime
        /// holds the target file name, following FillSnapshotMetadata. The save runs under the wait
        /// indicator.
        /// </summary>
        private void PerformCmdSaveAverage() {
            var saveDialog = new VistaSaveFileDialog {
                                                         Filter = LocalizationHelper.ResourceText("filter_wav"),
                                                         DefaultExt = "wav"
                                                     };
            if (saveDialog.ShowDialog() != true) {
                return;
            }

            var fileName = saveDialog.FileName;
            var pileData = new PileHitData(HasTwoChannels ? 2 : 1) {
                                                                       Metadata = new PileHitMetadata {
                                                                                                          ObjectName =
                                                                                                              ObjectName,
                                                                                                          Datetime =
                                                                                                              fileName,
                                                                                                          Comment = ""
                                                                                                      },
                                                                       DataChannel1 = GetAverageSignal(SignalSource.Sensor1),
                                                                       DataChannel2 = GetAverageSignal(SignalSource.Sensor2)
                                                                   };
            this.DoWithWait(() => { WaveFileFunc.SaveToWavFile(pileData, fileName); },
                            () => {
                                this.ShowExportDialogWithShowDirectory(fileName,
                                                                       new DynamicResource("export_fine", "wav",
                                                                        fileName));
                            });
        }

        public bool IsManual {
            get => _isManual;
            set {
                if (_isManual == value) {
                    return;
                }

                _isManual = value;
                NotifyPropertyChanged("IsAuto");
                NotifyPropertyChanged("IsLengthMeasured");
                NotifyPropertyChanged("IsControlsEnabled");
                NotifyPropertyChanged("IsManual");
                // Entering manual mode drops the length from the last automatic measurement.
                if (value) {
                    MeasureLength = 0;
                }

                DrawIfOpen();
            }
        }

        /// <summary>
        /// Blocked with a single file, or when the loaded file is already an average. The
        /// IsAverageDraw setter redraws, and the DrawIfOpen call below redraws again.
        /// </summary>
        private void PerformCmdChangeAverageMode() {
            if (JustOneFileOpened || IsAverage) {
                return;
            }

            IsAverageDraw = !IsAverageDraw;
            DrawIfOpen();
        }

        /// <summary>
        /// Sets visibility and grid heights of the three graph rows and the average row from
        /// IsAverageDraw, IsSpectr, IsSignal and IsBarVisible. In average mode the average row
        /// takes the space, with the bar or line spectrum beside it when IsSpectr is on. Outside
        /// it, signal and spectrum split the space. When neither flag is set, the layout is left as
        /// it was.
        /// </summary>
        private void ChangeMode() {
            if (IsAverageDraw) {
                IsGraph1Visible = false;
                IsGraph2Visible = false;
                IsGraph3Visible = false;
                Graph1Height = "auto";
                Graph2Height = "auto";
                Graph3Height = "auto";
                AverageGraphHeight = "*";
                if (IsSpectr) {
                    if (IsBarVisible) {
                        IsGraph2Visible = true;
                        Graph2Height = "*";
                    }
                    else {
                        IsGraph3Visible = true;
                        Graph3Height = "*";
                    }
                }
            }
            else {
                if (IsSpectr && IsSignal) {
                    IsGraph1Visible = true;
                    Graph1Height = "*";
                    AverageGraphHeight = "auto";
                    if (IsBarVisible) {
                        Graph2Height = "*";
                        IsGraph2Visible = true;
                        Graph3Height = "auto";
                        IsGraph3Visible = false;
                    }
                    else {
                        Graph3Height = "*";
                        IsGraph3Visible = true;
                        Graph2Height = "auto";
                        IsGraph2Visible = false;
                    }
                }
                else if (IsSpectr) {
                    IsGraph1Visible = false;
                    Graph1Height = "auto";
                    AverageGraphHeight = "auto";
                    if (IsBarVisible) {
                        IsGraph2Visible = true;
                        Graph2Height = "*";
                        IsGraph3Visible = false;
                        Graph3Height = "auto";
                    }
                    else {
                        IsGraph3Visible = true;
                        Graph3Height = "*";
                        IsGraph2Visible = false;
                        Graph2Height = "auto";
                    }
                }
                else if (IsSignal) {
                    IsGraph1Visible = true;
                    IsGraph2Visible = false;
                    IsGraph3Visible = false;
                    Graph1Height = "*";
                    Graph2Height = "auto";
                    Graph3Height = "auto";
                    AverageGraphHeight = "auto";
                }
            }
        }

        private void PerformCmdInvertSignal() {
            DrawIfOpen(false);
        }

        #endregion Mode

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event synchronously on the calling thread, so callers off the UI thread must
        /// marshal first, as the device code does.
        /// </summary>
        public void NotifyPropertyChanged(string propertyName) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion INotifyPropertyChanged

        #region Seismic

        public RelayCommand CmdCalcVelocity {
            get => _cmdCalcVelocity;
            set {
                if (Equals(_cmdCalcVelocity, value)) {
                    return;
                }

                _cmdCalcVelocity = value;
                NotifyPropertyChanged("CmdCalcVelocity");
            }
        }

        public RelayCommand CmdShowAllSeismic {
            get { return _cmdShowAllSeismic; }
            set {
                if (Equals(_cmdShowAllSeismic, value)) {
                    return;
                }

                _cmdShowAllSeismic = value;
                NotifyPropertyChanged("CmdShowAllSeismic");
            }
        }

        public double CalcVelocity {
            get => _calcVelocity;
            set {
                if (_calcVelocity == value) {
                    return;
                }

                _calcVelocity = value;
                NotifyPropertyChanged("CalcVelocity");
            }
        }

        public double CalcLength {
            get => _calcLength;
            set {
                if (_calcLength == value) {
                    return;
                }

                _calcLength = value;
                NotifyPropertyChanged("CalcLength");
            }
        }

        /// <summary>
        /// A new spacing is applied at once to the visible seismic charts. The SeismicCharts
        /// notification makes bindings re-read their steps.
        /// </summary>
        public int SensorStep {
            get => _sensorStep;
            set {
                if (_sensorStep == value) {
                    return;
                }

                _sensorStep = value;
                NotifyPropertyChanged("SeismicCharts");
                NotifyPropertyChanged("SensorStep");
                FillSeismicSteps(value);
            }
        }

        /// <summary>
        /// SensorStep is set while SeismicCharts is still empty, so its step fill does nothing.
        /// ReplaceSeismicCharts then creates the nine charts and applies the spacing of 300, giving
        /// the visible ones 0, 300, 600 and so on.
        /// </summary>
        private void InitSeismicViewModel() {
            CmdCalcVelocity = new RelayCommand(PerformCmdCalcVelocity, CmdCalcVelocity_CanExecute);
            CmdShowAllSeismic = new RelayCommand(PerformCmdShowAllSeismic);
            SensorStep = 300;
            ReplaceSeismicCharts(Enumerable.Range(1, SeismicChartsCount).Select(a => new SeismicChartItem(a)));
        }

        private const int SeismicChartsCount = 9;

        public ObservableCollectionEx<SeismicChartItem> SeismicCharts { get; } = new ObservableCollectionEx<SeismicChartItem>();

        /// <summary>
        /// Reuses existing chart items, overwriting only data, axis and path, so their ranges,
        /// visibility and handlers persist across folder loads. Missing items are created and
        /// subscribed, surplus ones removed from the end, and the steps recomputed. Notifications
        /// are held back until the end.
        /// </summary>
        private void CreateSeismicCharts(IEnumerable<TracingChartItem> seismicChartItems) {
            SeismicCharts.SuppressNotifications();
            var items = seismicChartItems.ToArray();
            for (var i = 0; i < items.Length; i++) {
                if (i < SeismicCharts.Count) {
                    SeismicCharts[i].Data = items[i].Data;
                    SeismicCharts[i].Axis = items[i].Axis;
                    SeismicCharts[i].FilePath = items[i].FilePath;
                }
                else {
                    var seismicChart = new SeismicChartItem(items[i]);
                    seismicChart.PropertyChanged += SeismicRange_PropertyChanged;
                    seismicChart.Range.PropertyChanged += SeismicRange_PropertyChanged;
                    SeismicCharts.Add(seismicChart);
                }
            }

            while (items.Length < SeismicCharts.Count) {
                SeismicCharts.RemoveAt(SeismicCharts.Count - 1);
            }

            FillSeismicSteps(SensorStep);
            SeismicCharts.RestoreNotifications();
        }

        /// <summary>
        /// Replaces every chart and subscribes each new item and its range, so CmdCalcVelocity's
        /// state follows their changes.
        /// </summary>
        private void ReplaceSeismicCharts(IEnumerable<SeismicChartItem> seismicChartItems) {
            SeismicCharts.SuppressNotifications();
            SeismicCharts.Clear();
            SeismicCharts.AddRange(seismicChartItems);
            SeismicCharts.ForEach(a => {
                                      a.PropertyChanged += SeismicRange_PropertyChanged;
                                      a.Range.PropertyChanged += SeismicRange_PropertyChanged;
                                  });
            FillSeismicSteps(SensorStep);
            SeismicCharts.RestoreNotifications();
        }

        /// <summary>
        /// Fits a line through one point per visible chart with a positive span: X is the span
        /// converted to the time scale, Y is the chart's Step. For example, a fit giving slope -2
        /// and intercept 2300 sets CalcVelocity to 4000 and CalcLength to 2.3.
        /// </summary>
        private void PerformCmdCalcVelocity() {
            var source = SeismicCharts.Where(a => a.Visible && a.SeismicSpan > 0).Select(a => new System.Windows.Point(
                                                                                              AxisScaleConvertor
                                                                                                 .CurrentToTimeScale(
                                                                                                                     a.SeismicSpan,
                                                                                                                     IsLengthScale,
                                                                                                                     Velocity),
                                                                                              a.Step));
            MathUtils.LinearLeastSquares(source.ToArray(), out var slope, out var intercept);
            CalcLength = intercept / 1000;
            CalcVelocity = Math.Abs(slope) * 2000;
        }

        /// <summary>
        /// A line fit needs at least two usable points, so the command stays disabled below that.
        /// </summary>
        private bool CmdCalcVelocity_CanExecute() {
            return SeismicCharts.Count(a => a.Visible && a.SeismicSpan > 0) >= 2;
        }

        /// <summary>
        /// Both the chart item and its range report here. Only changes that can alter the
        /// usable-point count re-query CmdCalcVelocity.
        /// </summary>
        private void SeismicRange_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            switch (e.PropertyName) {
                case "Min":
                case "Max":
                case "SeismicSpan":
                    CmdCalcVelocity.NotifyCanExecuteChanged();
                    break;
            }
        }

        /// <summary>
        /// Gives visible charts steps of 0, value, 2 × value and so on in list order, while hidden
        /// charts keep their old step. With charts 1, 2 and 4 visible and a spacing of 300, they
        /// get 0, 300 and 600.
        /// </summary>
        private void FillSeismicSteps(double value) {
            var nextStep = 0.0;
            foreach (var seismicChart in SeismicCharts.Where(a => a.Visible)) {
                seismicChart.Step = nextStep;
                nextStep += value;
            }
        }

        private void PerformCmdShowAllSeismic() {
            SeismicCharts.ForEach(a => a.Visible = true);
        }

        #endregion Seismic

        #region Soil

        private RelayCommand _cmdSoilColor;

        public RelayCommand CmdSoilColor {
            get => _cmdSoilColor;
            set {
                if (Equals(_cmdSoilColor, value)) {
                    return;
                }

                _cmdSoilColor = value;
                NotifyPropertyChanged("CmdSoilColor");
            }
        }

        private RelayCommand _cmdSoil;

        private RelayCommand CmdSoil {
            get => _cmdSoil;
            set {
                if (Equals(_cmdSoil, value)) {
                    return;
                }

                _cmdSoil = value;
                NotifyPropertyChanged("CmdSoil");
            }
        }

        /// <summary>
        /// Holds the same ten instances as Soil1Data to Soil10Data, in that order. It is filled in
        /// InitSoilViewModel, passed to the graph fillers, and cleared by DrawEmptyGraph.
        /// </summary>
        private readonly List<SignalPoints> _soilGraphs = new List<SignalPoints>();

        private SignalPoints _soil1Data = new SignalPoints();

        private SignalPoints _soil2Data = new SignalPoints();

        private SignalPoints _soil3Data = new SignalPoints();

        private SignalPoints _soil4Data = new SignalPoints();

        private SignalPoints _soil5Data = new SignalPoints();

        private SignalPoints _soil6Data = new SignalPoints();

        private SignalPoints _soil7Data = new SignalPoints();

        private SignalPoints _soil8Data = new SignalPoints();

        private SignalPoints _soil9Data = new SignalPoints();

        private SignalPoints _soil10Data = new SignalPoints();

        public SignalPoints Soil1Data {
            get { return _soil1Data; }
            set {
                if (Equals(_soil1Data, value)) {
                    return;
                }

                _soil1Data = value;
                NotifyPropertyChanged("Soil1Data");
            }
        }

        public SignalPoints Soil2Data {
            get { return _soil2Data; }
            set {
                if (Equals(_soil2Data, value)) {
                    return;
                }

                _soil2Data = value;
                NotifyPropertyChanged("Soil2Data");
            }
        }

        public SignalPoints Soil3Data {
            get { return _soil3Data; }
            set {
                if (Equals(_soil3Data, value)) {
                    return;
                }

                _soil3Data = value;
                NotifyPropertyChanged("Soil3Data");
            }
        }

        public SignalPoints Soil4Data {
            get { return _soil4Data; }
            set {
                if (Equals(_soil4Data, value)) {
                    return;
                }

                _soil4Data = value;
                NotifyPropertyChanged("Soil4Data");
            }
        }

        public SignalPoints Soil5Data {
            get { return _soil5Data; }
            set {
                if (Equals(_soil5Data, value)) {
                    return;
                }

                _soil5Data = value;
                NotifyPropertyChanged("Soil5Data");
            }
        }

        public SignalPoints Soil6Data {
            get { return _soil6Data; }
            set {
                if (Equals(_soil6Data, value)) {
                    return;
                }

                _soil6Data = value;
                NotifyPropertyChanged("Soil6Data");
            }
        }

        public SignalPoints Soil7Data {
            get { return _soil7Data; }
            set {
                if (Equals(_soil7Data, value)) {
                    return;
                }

                _soil7Data = value;
                NotifyPropertyChanged("Soil7Data");
            }
        }

        public SignalPoints Soil8Data {
            get { return _soil8Data; }
            set {
                if (Equals(_soil8Data, value)) {
                    return;
                }

                _soil8Data = value;
                NotifyPropertyChanged("Soil8Data");
            }
        }

        public SignalPoints Soil9Data {
            get { return _soil9Data; }
            set {
                if (Equals(_soil9Data, value)) {
                    return;
                }

                _soil9Data = value;
                NotifyPropertyChanged("Soil9Data");
            }
        }

        public SignalPoints Soil10Data {
            get { return _soil10Data; }
            set {
                if (Equals(_soil10Data, value)) {
                    return;
                }

                _soil10Data = value;
                NotifyPropertyChanged("Soil10Data");
            }
        }

        /// <summary>
        /// Start colours, overwritten by FillSoilTab from the soil data holder during construction.
        /// </summary>
        private Color _soilColor1 = Color.Red;

        private Color _soilColor2 = Color.Purple;

        private Color _soilColor3 = Color.Yellow;

        private Color _soilColor4 = Color.Green;

        private Color _soilColor5 = Color.Cyan;

        private Color _soilColor6 = Color.SaddleBrown;

        private Color _soilColor7 = Color.Blue;

        private Color _soilColor8 = Color.Brown;

        private Color _soilColor9 = Color.Orange;

        private Color _soilColor10 = Color.Indigo;

        public Color SoilColor1 {
            get => _soilColor1;
            set {
                if (_soilColor1 == value) {
                    return;
                }

                _soilColor1 = value;
                NotifyPropertyChanged("SoilColor1");
                // Every change is written to the holder at the 0-based index of the layer (0 for
                // layer 1), so the holder can save it with the folder.
                HoldSoilColor(0, value);
            }
        }

        public Color SoilColor2 {
            get => _soilColor2;
            set {
                if (_soilColor2 == value) {
                    return;
                }

                _soilColor2 = value;
                NotifyPropertyChanged("SoilColor2");
                HoldSoilColor(1, value);
            }
        }

        public Color SoilColor3 {
            get => _soilColor3;
            set {
                if (_soilColor3 == value) {
                    return;
                }

                _soilColor3 = value;
                NotifyPropertyChanged("SoilColor3");
                HoldSoilColor(2, value);
            }
        }

        public Color SoilColor4 {
            get => _soilColor4;
            set {
                if (_soilColor4 == value) {
                    return;
                }

                _soilColor4 = value;
                NotifyPropertyChanged("SoilColor4");
                HoldSoilColor(3, value);
            }
        }

        public Color SoilColor5 {
            get => _soilColor5;
            set {
                if (_soilColor5 == value) {
                    return;
                }

                _soilColor5 = value;
                NotifyPropertyChanged("SoilColor5");
                HoldSoilColor(4, value);
            }
        }

        public Color SoilColor6 {
            get => _soilColor6;
            set {
                if (_soilColor6 == value) {
                    return;
                }

                _soilColor6 = value;
                NotifyPropertyChanged("SoilColor6");
                HoldSoilColor(5, value);
            }
        }

        public Color SoilColor7 {
            get => _soilColor7;
            set {
                if (_soilColor7 == value) {
                    return;
                }

                _soilColor7 = value;
                NotifyPropertyChanged("SoilColor7");
                HoldSoilColor(6, value);
            }
        }

        public Color SoilColor8 {
            get => _soilColor8;
            set {
                if (_soilColor8 == value) {
                    return;
                }

                _soilColor8 = value;
                NotifyPropertyChanged("SoilColor8");
                HoldSoilColor(7, value);
            }
        }

        public Color SoilColor9 {
            get => _soilColor9;
            set {
                if (_soilColor9 == value) {
                    return;
                }

                _soilColor9 = value;
                NotifyPropertyChanged("SoilColor9");
                HoldSoilColor(8, value);
            }
        }

        public Color SoilColor10 {
            get => _soilColor10;
            set {
                if (_soilColor10 == value) {
                    return;
                }

                _soilColor10 = value;
                NotifyPropertyChanged("SoilColor10");
                HoldSoilColor(9, value);
            }
        }

        private bool _layersDisplay;

        private bool _layer1Display;

        private bool _layer2Display;

        private bool _layer3Display;

        private bool _layer4Display;

        private bool _layer5Display;

        private bool _layer6Display;

        private bool _layer7Display;

        private bool _layer8Display;

        private bool _layer9Display;

        private bool _layer10Display;

        /// <summary>
        /// Rebuilt from the ten layer flags on every toggle and passed to each graph parameter
        /// snapshot, so the next draw sees the current selection.
        /// </summary>
        private readonly List<bool> _layerEnableList = new List<bool>();

        /// <summary>
        /// Sets all ten layers. Each layer that actually changes rebuilds the list and redraws, so
        /// one switch can cause up to ten redraws.
        /// </summary>
        public bool IsLayersDisplay {
            get => _layersDisplay;
            set {
                if (_layersDisplay == value) {
                    return;
                }

                _layersDisplay = value;
                NotifyPropertyChanged("IsLayersDisplay");
                IsLayer1Display = value;
                IsLayer2Display = value;
                IsLayer3Display = value;
                IsLayer4Display = value;
                IsLayer5Display = value;
                IsLayer6Display = value;
                IsLayer7Display = value;
                IsLayer8Display = value;
                IsLayer9Display = value;
                IsLayer10Display = value;
            }
        }

        public bool IsLayer1Display {
            get => _layer1Display;
            set {
                if (_layer1Display == value) {
                    return;
                }

                _layer1Display = value;
                NotifyPropertyChanged("IsLayer1Display");
                UpdateLayerEnableList();
                // The redraw picks up the rebuilt layer list.
                PerformCmdSoil();
            }
        }

        public bool IsLayer2Display {
            get => _layer2Display;
            set {
                if (_layer2Display == value) {
                    return;
                }

                _layer2Display = value;
                NotifyPropertyChanged("IsLayer2Display");
                UpdateLayerEnableList();
                PerformCmdSoil();
            }
        }

        public bool IsLayer3Display {
            get => _layer3Display;
            set {
                if (_layer3Display == value) {
                    return;
                }

                _layer3Display = value;
                NotifyPropertyChanged("IsLayer3Display");
                UpdateLayerEnableList();
                PerformCmdSoil();
            }
        }

        public bool IsLayer4Display {
            get => _layer4Display;
            set {
                if (_layer4Display == value) {
                    return;
                }

                _layer4Display = value;
                NotifyPropertyChanged("IsLayer4Display");
                UpdateLayerEnableList();
                PerformCmdSoil();
            }
        }

        public bool IsLayer5Display {
            get => _layer5Display;
            set {
                if (_layer5Display == value) {
                    return;
                }

                _layer5Display = value;
                NotifyPropertyChanged("IsLayer5Display");
                UpdateLayerEnableList();
                PerformCmdSoil();
            }
        }

        public bool IsLayer6Display {
            get => _layer6Display;
            set {
                if (_layer6Display == value) {
                    return;
                }

                _layer6Display = value;
                NotifyPropertyChanged("IsLayer6Display");
                UpdateLayerEnableList();
                PerformCmdSoil();
            }
        }

        public bool IsLayer7Display {
            get => _layer7Display;
            set {
                if (_layer7Display == value) {
                    return;
                }

                _layer7Display = value;
                NotifyPropertyChanged("IsLayer7Display");
                UpdateLayerEnableList();
                PerformCmdSoil();
            }
        }

        public bool IsLayer8Display {
            get => _layer8Display;
            set {
                if (_layer8Display == value) {
                    return;
                }

                _layer8Display = value;
                NotifyPropertyChanged("IsLayer8Display");
                UpdateLayerEnableList();
                PerformCmdSoil();
            }
        }

        public bool IsLayer9Display {
            get => _layer9Display;
            set {
                if (_layer9Display == value) {
                    return;
                }

                _layer9Display = value;
                NotifyPropertyChanged("IsLayer9Display");
                UpdateLayerEnableList();
                PerformCmdSoil();
            }
        }

        public bool IsLayer10Display {
            get => _layer10Display;
            set {
                if (_layer10Display == value) {
                    return;
                }

                _layer10Display = value;
                NotifyPropertyChanged("IsLayer10Display");
                UpdateLayerEnableList();
                PerformCmdSoil();
            }
        }

        /// <summary>
        /// Start layer values 1 to 10, overwritten from the soil data holder by FillSoilTab.
        /// </summary>
        private double _soilValue1 = 1;

        private double _soilValue2 = 2;

        private double _soilValue3 = 3;

        private double _soilValue4 = 4;

        private double _soilValue5 = 5;

        private double _soilValue6 = 6;

        private double _soilValue7 = 7;

        private double _soilValue8 = 8;

        private double _soilValue9 = 9;

        private double _soilValue10 = 10;

        public double SoilValue1 {
            get => _soilValue1;
            set {
                if (_soilValue1 == value) {
                    return;
                }

                _soilValue1 = value;
                NotifyPropertyChanged("SoilValue1");
                // Mirrors the value into the holder at the layer's 0-based index, like the colour
                // setters.
                HoldSoilValue(0, value);
            }
        }

        public double SoilValue2 {
            get => _soilValue2;
            set {
                if (_soilValue2 == value) {
                    return;
                }

                _soilValue2 = value;
                NotifyPropertyChanged("SoilValue2");
                HoldSoilValue(1, value);
            }
        }

        public double SoilValue3 {
            get => _soilValue3;
            set {
                if (_soilValue3 == value) {
                    return;
                }

                _soilValue3 = value;
                NotifyPropertyChanged("SoilValue3");
                HoldSoilValue(2, value);
            }
        }

        public double SoilValue4 {
            get => _soilValue4;
            set {
                if (_soilValue4 == value) {
                    return;
                }

                _soilValue4 = value;
                NotifyPropertyChanged("SoilValue4");
                HoldSoilValue(3, value);
            }
        }

        public double SoilValue5 {
            get => _soilValue5;
            set {
                if (_soilValue5 == value) {
                    return;
                }

                _soilValue5 = value;
                NotifyPropertyChanged("SoilValue5");
                HoldSoilValue(4, value);
            }
        }

        public double SoilValue6 {
            get => _soilValue6;
            set {
                if (_soilValue6 == value) {
                    return;
                }

                _soilValue6 = value;
                NotifyPropertyChanged("SoilValue6");
                HoldSoilValue(5, value);
            }
        }

        public double SoilValue7 {
            get => _soilValue7;
            set {
                if (_soilValue7 == value) {
                    return;
                }

                _soilValue7 = value;
                NotifyPropertyChanged("SoilValue7");
                HoldSoilValue(6, value);
            }
        }

        public double SoilValue8 {
            get => _soilValue8;
            set {
                if (_soilValue8 == value) {
                    return;
                }

                _soilValue8 = value;
                NotifyPropertyChanged("SoilValue8");
                HoldSoilValue(7, value);
            }
        }

        public double SoilValue9 {
            get => _soilValue9;
            set {
                if (_soilValue9 == value) {
                    return;
                }

                _soilValue9 = value;
                NotifyPropertyChanged("SoilValue9");
                HoldSoilValue(8, value);
            }
        }

        public double SoilValue10 {
            get => _soilValue10;
            set {
                if (_soilValue10 == value) {
                    return;
                }

                _soilValue10 = value;
                NotifyPropertyChanged("SoilValue10");
                HoldSoilValue(9, value);
            }
        }

        /// <summary>
        /// The ten soil collections are registered before anything can draw. FillSoilTab then loads
        /// colours and values for the current file's folder, which is none during construction.
        /// </summary>
        private void InitSoilViewModel() {
            _soilGraphs.AddRange(new[] {
                                           Soil1Data, Soil2Data, Soil3Data, Soil4Data, Soil5Data, Soil6Data, Soil7Data,
                                           Soil8Data, Soil9Data, Soil10Data
                                       });

            CmdSoil = new RelayCommand(PerformCmdSoil);
            CmdSoilColor = new RelayCommand(PerformCmdSoilColor);
            UpdateLayerEnableList();
            FillSoilTab();
        }

        private void UpdateLayerEnableList() {
            _layerEnableList.Clear();
            _layerEnableList.AddRange(new[] {
                                                IsLayer1Display,
                                                IsLayer2Display,
                                                IsLayer3Display,
                                                IsLayer4Display,
                                                IsLayer5Display,
                                                IsLayer6Display,
                                                IsLayer7Display,
                                                IsLayer8Display,
                                                IsLayer9Display,
                                                IsLayer10Display
                                            });
        }

        /// <summary>
        /// Loads the soil data of the open file's folder and copies its ten colours and ten values
        /// into the properties. Each changed setter writes its value back to the holder it came
        /// from.
        /// </summary>
        private void FillSoilTab() {
            var soilHolder = SoilDataHolder.Instance();
            soilHolder.LoadSoilData(GetCurrentDir());
            SoilColor1 = soilHolder.GetColor(0);
            SoilColor2 = soilHolder.GetColor(1);
            SoilColor3 = soilHolder.GetColor(2);
            SoilColor4 = soilHolder.GetColor(3);
            SoilColor5 = soilHolder.GetColor(4);
            SoilColor6 = soilHolder.GetColor(5);
            SoilColor7 = soilHolder.GetColor(6);
            SoilColor8 = soilHolder.GetColor(7);
            SoilColor9 = soilHolder.GetColor(8);
            SoilColor10 = soilHolder.GetColor(9);
            SoilValue1 = soilHolder.GetLength(0);
            SoilValue2 = soilHolder.GetLength(1);
            SoilValue3 = soilHolder.GetLength(2);
            SoilValue4 = soilHolder.GetLength(3);
            SoilValue5 = soilHolder.GetLength(4);
            SoilValue6 = soilHolder.GetLength(5);
            SoilValue7 = soilHolder.GetLength(6);
            SoilValue8 = soilHolder.GetLength(7);
            SoilValue9 = soilHolder.GetLength(8);
            SoilValue10 = soilHolder.GetLength(9);
        }

        private void PerformCmdSoil() {
            DrawIfOpen();
        }

        private static void PerformCmdSoilColor() {
        }

        private static void HoldSoilValue(int idx, double value) {
            // Writes through the shared holder instance, so the value is kept even though the
            // property itself lives in this view model.
            SoilDataHolder.Instance().SetLength(idx, value);
        }

        private static void HoldSoilColor(int idx, Color color) {
            SoilDataHolder.Instance().SetColor(idx, color);
        }

        /// <summary>
        /// The folder of the shown file. It is null when no file is open, since
        /// Path.GetDirectoryName returns null for null.
        /// </summary>
        public string GetCurrentDir() {
            return Path.GetDirectoryName(StatusFileName);
        }

        #endregion Soil

        #region Tracing

        public RelayCommand CmdShowAllTracing {
            get => _cmdShowAllTracing;
            set {
                if (Equals(_cmdShowAllTracing, value)) {
                    return;
                }

                _cmdShowAllTracing = value;
                NotifyPropertyChanged("CmdShowAllTracing");
            }
        }

        public MinMax TracePrimaryAxisMinMax {
            get => _tracePrimaryAxisMinMax;
            set {
                if (Equals(_tracePrimaryAxisMinMax, value)) {
                    return;
                }

                _tracePrimaryAxisMinMax = value;
                NotifyPropertyChanged("TracePrimaryAxisMinMax");
            }
        }

        public SignalPoints TraceSecondaryAxisData {
            get => _traceSecondaryAxisData;
            set {
                if (Equals(_traceSecondaryAxisData, value)) {
                    return;
                }

                _traceSecondaryAxisData = value;
                NotifyPropertyChanged("TraceSecondaryAxisData");
            }
        }

        private void InitTracingViewModel() {
            CmdShowAllTracing = new RelayCommand(PerformCmdShowAllTracing);
            // Creates the 20 tracing chart slots, indexed 0 to 19. FillTracingTab refills them in
            // place.
            TracingCharts.AddRange(Enumerable.Range(0, TracingChartsCount).Select(a => new TracingChartItem(a)));
        }

        private const int TracingChartsCount = 20;

        public ObservableCollectionEx<TracingChartItem> TracingCharts { get; } = new ObservableCollectionEx<TracingChartItem>();

        private void PerformCmdShowAllTracing() {
            TracingCharts.ForEach(a => a.Visible = true);
        }

        /// <summary>
        /// Fills the tracing charts from the folder files for the current channel. The first nine
        /// of them feed the seismic charts, and the first chart supplies the shared axis and
        /// secondary data.
        /// </summary>
        private void FillTracingTab() {
            PileHitGraphParams graphParams = MakePileHitGraphParams();
            PileHitProcess.FillTracingGraphs(TracingCharts, SignalSource, FolderFiles, graphParams, TracingChartsCount);
            CreateSeismicCharts(TracingCharts.Take(SeismicChartsCount));
            if (TracingCharts.Any()) {
                TracePrimaryAxisMinMax = TracingCharts[0].Axis;
                TraceSecondaryAxisData = TracingCharts[0].Data;
            }
        }

        #endregion Tracing

        #region Settings

        private bool _isLowpassChecked;

        private bool _isHipassChecked;

        public bool IsLowpassChecked {
            get { return _isLowpassChecked; }
            set {
                if (_isLowpassChecked == value) {
                    return;
                }

                _isLowpassChecked = value;
                NotifyPropertyChanged("IsLowpassChecked");
                DrawIfOpen();
            }
        }

        public bool IsHipassChecked {
            get { return _isHipassChecked; }
            set {
                if (_isHipassChecked == value) {
                    return;
                }

                _isHipassChecked = value;
                NotifyPropertyChanged("IsHipassChecked");
                DrawIfOpen();
            }
        }

        private int _selectedSpectrType;

        /// <summary>
        /// 0 selects the bar spectrum and any other value the line spectrum. Switching drops both
        /// spectrum marker lists, their label counter and the measured length, then re-lays out the
        /// rows.
        /// </summary>
        public int SelectedSpectrType {
            get => _selectedSpectrType;
            set {
                if (_selectedSpectrType == value) {
                    return;
                }

                _selectedSpectrType = value;
                NotifyPropertyChanged("SelectedSpectrType");
                IsBarVisible = _selectedSpectrType == 0;
                MeasureLength = 0;
                _userPointNumSpectr = 0;
                SpectrBarMarkerPoints.Clear();
                SpectrLineMarkerPoints.Clear();
                ChangeMode();
            }
        }

        private bool _isBarVisible = true;

        /// <summary>
        /// Private: read only by ChangeMode and set only by SelectedSpectrType.
        /// </summary>
        private bool IsBarVisible {
            get => _isBarVisible;
            set {
                if (_isBarVisible == value) {
                    return;
                }

                _isBarVisible = value;
                NotifyPropertyChanged("IsBarVisible");
            }
        }

        /// <summary>
        /// The default velocity for length conversions, until SetSettings restores the saved one.
        /// </summary>
        private int _velocity = 3800;

        public int Velocity {
            get => _velocity;
            set {
                if (_velocity == value) {
                    return;
                }
                _velocity = value;
                NotifyPropertyChanged("Velocity");
                DrawIfOpen();
            }
        }

        private bool _expCoef;

        public bool IsExpCoef {
            get => _expCoef;
            set {
                if (_expCoef == value) {
                    return;
                }

                _expCoef = value;
                NotifyPropertyChanged("IsExpCoef");
                DrawIfOpen();
            }
        }

        private int _numLowpass = 2000;

        public int NumLowpass {
            get { return _numLowpass; }
            set {
                if (_numLowpass == value) {
                    return;
                }

                _numLowpass = value;
                NotifyPropertyChanged("NumLowpass");
                DrawIfOpen();
            }
        }

        private double _measureLength;

        public double MeasureLength {
            get => _measureLength;
            set {
                if (_measureLength == value) {
                    return;
                }

                _measureLength = value;
                NotifyPropertyChanged("MeasureLength");
            }
        }

        /// <summary>
        /// True when the spectrum is shown or automatic mode is on, but only while a file is open.
        /// </summary>
        public bool IsLengthMeasured {
            get {
                return IsSpectr && IsFileOpened || (IsAuto && IsFileOpened);
            }
        }

        private double _tdBegin;

        public double TdBegin {
            get => _tdBegin;
            set {
                if (_tdBegin == value) {
                    return;
                }

                // Changes smaller than 0.000001 neither notify nor redraw, so rounding noise from
                // a bound editor does not trigger drawing.
                if (Math.Abs(_tdBegin - value) < 0.000001) {
                    return;
                }

                _tdBegin = value;
                NotifyPropertyChanged("TdBegin");
                DrawIfOpen();
            }
        }

        private double _tdEnd = 10;

        public double TdEnd {
            get => _tdEnd;
            set {
                if (_tdEnd == value) {
                    return;
                }

                if (Math.Abs(_tdEnd - value) < 0.000001) {
                    return;
                }

                _tdEnd = value;
                NotifyPropertyChanged("TdEnd");
                DrawIfOpen();
            }
        }

        private double _traceEnd = 10;
        /// <summary>
        /// Has no redraw of its own. PerformCmdChangeScale rewrites it when the axis unit switches.
        /// </summary>
        public double TraceEnd {
            get => _traceEnd;
            set {
                if (_traceEnd == value) {
                    return;
                }
                _traceEnd = value;
                NotifyPropertyChanged("TraceEnd");
            }
        }

        private int _trackBar = 1;

        /// <summary>
        /// Each change redraws the open view, like the other analysis settings.
        /// </summary>
        public int TrackBar {
            get => _trackBar;
            set {
                if (_trackBar == value) {
                    return;
                }

                _trackBar = value;
                NotifyPropertyChanged("TrackBar");
                DrawIfOpen();
            }
        }

        private int _numHipass = 100;

        public int NumHipass {
            get { return _numHipass; }
            set {
                if (_numHipass == value) {
                    return;
                }

                _numHipass = value;
                NotifyPropertyChanged("NumHipass");
                DrawIfOpen();
            }
        }

        private bool _isIntegrate = true;

        public bool IsIntegrate {
            get => _isIntegrate;
            set {
                if (_isIntegrate == value) {
                    return;
                }

                _isIntegrate = value;
                NotifyPropertyChanged("IsIntegrate");
                DrawIfOpen();
            }
        }

        /// <summary>
        /// The filter commands check this before toggling, so they act only in manual mode with a
        /// file open.
        /// </summary>
        public bool IsControlsEnabled {
            get { return IsFileOpened && IsManual; }
        }

        private RelayCommand _cmdCalcVelocity;

        private RelayCommand _cmdShowAllSeismic;

        private double _calcVelocity;

        private double _calcLength;

        private int _sensorStep;

        private RelayCommand _cmdShowAllTracing;

        private MinMax _tracePrimaryAxisMinMax = new MinMax();

        private SignalPoints _traceSecondaryAxisData = new SignalPoints();

        /// <summary>
        /// Snapshot of the current settings for one draw. The sample rate is fixed at 46875 for
        /// every file, and the pile directory comes from the open file. The extended spectrum is a
        /// manual-mode setting: the automatic analysis draws its own 2048-point spectrum.
        /// </summary>
        private PileHitGraphParams MakePileHitGraphParams() {
            // Built anew for every draw, so each redraw sees the current settings.
            // SignalBitsPerSample is left unset here, and callers fill it for each file they
            // process.
            return PileHitGraphParams.Builder()
                                     .SetSource(SignalSource)
                                     .IsHand(IsManual)
                                     .IsSpectr(IsSpectr)
                                     .IsSignal(IsSignal)
                                     .IsAverageMode(IsAverage)
                                     .IsIntegrator(IsIntegrate)
                                     .IsInvert(IsInvertSignal)
                                     .Velocity(Velocity)
                                     .SampleRate(46875)
                                     .IsExpCoef(IsExpCoef)
                                     .TrackBar(TrackBar)
                                     .TdEnd(TdEnd)
                                     .TdBegin(TdBegin)
                                     .IsFiltrLowpass(IsLowpassChecked)
                                     .IsFiltrHipass(IsHipassChecked)
                                     .FiltrLowpassFreq(NumLowpass)
                                     .FiltrHipassFreq(NumHipass)
                                     .IsExtendedSpectr(IsExtendedSpectr && IsManual)
                                     .IsSpectrumLength(IsSpectrumLength)
                                     .LayerEnableList(_layerEnableList)
                                     .PileHitDir(GetCurrentDir())
                                     .IsTimeAxis(!IsLengthScale)
                                     .MakeGraphParams();
        }

        /// <summary>
        /// Excel export always takes manual-mode spectra with the extended spectrum and spectrum
        /// length off, for the source given, whatever the window currently shows. The other
        /// settings match MakePileHitGraphParams.
        /// </summary>
        private PileHitGraphParams MakePileHitGraphParamsForExcel(SignalSource source) {
            return PileHitGraphParams.Builder()
                                     .SetSource(source)
                                     .IsHand(true)
                                     .IsSpectr(IsSpectr)
                                     .IsSignal(IsSignal)
                                     .IsAverageMode(IsAverage)
                                     .IsIntegrator(IsIntegrate)
                                     .IsInvert(IsInvertSignal)
                                     .Velocity(Velocity)
                                     .SampleRate(46875)
                                     .IsExpCoef(IsExpCoef)
                                     .TrackBar(TrackBar)
                                     .TdEnd(TdEnd)
                                     .TdBegin(TdBegin)
                                     .IsFiltrLowpass(IsLowpassChecked)
                                     .IsFiltrHipass(IsHipassChecked)
                                     .FiltrLowpassFreq(NumLowpass)
                                     .FiltrHipassFreq(NumHipass)
                                     .IsExtendedSpectr(false)
                                     .IsSpectrumLength(false)
                                     .LayerEnableList(_layerEnableList)
                                     .PileHitDir(GetCurrentDir())
                                     .IsTimeAxis(!IsLengthScale)
                                     .MakeGraphParams();
        }

        #endregion Settings
    }
}
