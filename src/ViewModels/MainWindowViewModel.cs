/*
 * Backs the main window: detection-mode switches, audio device names, live level and score
 * readouts, chart series and axes, and the detection result that drives a faucet controller. The
 * constructor links a private detection engine to a fusion engine and to a strong/weak pair, logs
 * that wiring, refreshes devices, starts an output loop and builds the charts.
 * BumpProgressiveStarts and BumpProgressiveStops take the current time. They raise the start and
 * end events once per stamp. In progressive-fuse mode they turn DetectedShower on or off once the
 * fusion engine's signed streak reaches one second's worth of intervals in either direction.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using ShowerManagerv3.Audio;
using SkiaSharp;

namespace ShowerManagerv3.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    const double EwmaAFast = 0.28;
    const double EwmaASlow = 0.03;
    const int SpectrumMaxFrames = 160; // ~4–8s history
    
    
    
    /// <summary>
    /// Stays private; the three public engines below are linked to it in the constructor.
    /// </summary>
    private readonly DetectionEngine _vadEngine = new();
    public readonly DetectionEngine FusionEngine = new();
    public readonly DetectionEngine VadStrongOnly = new();
    public readonly DetectionEngine VadWeakOnly = new();
    
    
    
    private DateTime _lastDetectedShowerStart = DateTime.MinValue;
    private DateTime _lastDetectedShowerEnd = DateTime.MinValue;
    
    [ObservableProperty]
    private bool _isBalanced = true;
    /// <summary>
    /// Turning any mode switch on clears DetectedShower, so a detection made under the previous
    /// mode does not carry over; turning a switch off leaves the detection as it is.
    /// </summary>
    partial void OnIsBalancedChanged(bool value) { if (value) DetectedShower = false; }

    [ObservableProperty]
    private bool _isBalancedPlusMicTimeout = false;
    partial void OnIsBalancedPlusMicTimeoutChanged(bool value) { if (value) DetectedShower = false; }

    [ObservableProperty]
    private bool _isLeaderSteady = false;
    partial void OnIsLeaderSteadyChanged(bool value) { if (value) DetectedShower = false; }

    [ObservableProperty]
    private bool _isProgressiveFuse = false;
    partial void OnIsProgressiveFuseChanged(bool value) { if (value) DetectedShower = false; }

    [ObservableProperty]
    private bool _isMvsCrestValue = false;
    partial void OnIsMvsCrestValueChanged(bool value) { if (value) DetectedShower = false; }
    
    [ObservableProperty]
    private bool _isIot = false;
    partial void OnIsIotChanged(bool value) { if (value) DetectedShower = false; }

    [ObservableProperty]
    private bool _isSomeFlowIntegral = false;
    partial void OnIsSomeFlowIntegralChanged(bool value) { if (value) DetectedShower = false; }
    
    [ObservableProperty]
    private bool _isMvsIntegralTemporal = false;
    partial void OnIsMvsIntegralTemporalChanged(bool value) { if (value) DetectedShower = false; }
    
    [ObservableProperty]
    private bool _isMaxC = false;
    partial void OnIsMaxCChanged(bool value) { if (value) DetectedShower = false; }
    
    [ObservableProperty]
    private bool _isVadFlowGate = false;
    partial void OnIsVadFlowGateChanged(bool value) { if (value) DetectedShower = false; }
    
    [ObservableProperty]
    private string _inputDeviceName = "Microfoon (Realtek HD Audio Mic input)";
    /// <summary>
    /// Any non-null name, including an empty string, resets MicLevelAccept to 1.
    /// </summary>
    partial void OnInputDeviceNameChanged(string value) { if (value != null) MicLevelAccept=1 ; }

    [ObservableProperty]
    private string _loopbackDeviceName = "Luidsprekers (Realtek HD Audio output)";
    partial void OnLoopbackDeviceNameChanged(string value) { if (value != null) MicLevelAccept=1 ; }
    
    /// <summary>
    /// The attribute re-queries RefreshDevicesCommand whenever this flag changes; the command can
    /// run only while the flag is true.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(RefreshDevicesCommand))]
    private bool _isDeviceListRefreshLocked = false;
    
    
    
    
    [ObservableProperty]
    private double _levelThreshold;
    
    [ObservableProperty]
    private double _sensitivityThreshold;

    [ObservableProperty] private double _ewmaFast;
    [ObservableProperty] private double _ewmaSlow;

    [ObservableProperty] private double _score;
    
    [ObservableProperty] private double _probCluster; // 0..1
    [ObservableProperty] private double _vad; // magnitude of VAD, whether speech detected at all.
    [ObservableProperty] private double _snr;
    [ObservableProperty] private double _loopbackTiltIndicator;
    [ObservableProperty] private double _loopbackQualityTime;
    
    [ObservableProperty] private double _strongnessStayLoopback;
    [ObservableProperty] private double _strongnessStayMic;
    [ObservableProperty] private double _strongnessStayEwma;

    [ObservableProperty] private bool _allowStartsEwma;

    [ObservableProperty]
    private double _micLevelAccept = 0.1;
    [ObservableProperty]
    private bool _pillIsPositive;
    [ObservableProperty]
    private string? _positiveText = "Positief";
    [ObservableProperty]
    private string? _negativeText = "Negatief";
    
    public FaucetController FaucetController { get; } = new();
    [ObservableProperty]
    private bool _detectedShowerButNotClosingValve;
    [ObservableProperty]
    private bool _detectedShower;
    /// <summary>
    /// Any change, on or off, holds the faucet steady for 500 ms. Turning detection off also clears
    /// the not-closing-valve flag.
    /// </summary>
    partial void OnDetectedShowerChanged(bool value)
    {
        if (!value) DetectedShowerButNotClosingValve = false;
       FaucetController.KeepStableForMs(500);
    }
    
    public ObservableCollection<double[]> SpectrumFrames { get; } = new();

    public AudioSource AudioSource { get; } = new();
    public ISeries[] LevelSeries { get; }
    public ISeries[] UiSeries { get; }
    public Axis[] XAxes { get; }
    public Axis[] ScoreAxes { get; }
    
    [ObservableProperty]
    private double _greenBandFrom = 4.01;

    [ObservableProperty]
    private double _greenBandTo = 5.01;
    
    [ObservableProperty]
    private bool _greenBandEnabled = true;
    
    
    public MainWindowViewModel()
    {
        // Set first, so RefreshDevicesCommand is enabled before RefreshDevices runs below.
        IsDeviceListRefreshLocked = true;

        // Both links are made before the dump is written to standard error, so the log shows the
        // full wiring.
        DetectionEngine.Connect(_vadEngine, FusionEngine);
        DetectionEngine.ConnectSplit(_vadEngine, VadStrongOnly, VadWeakOnly);
        Console.Error.WriteLine(DetectionEngine.DumpConnections(_vadEngine));

        Console.Error.WriteLine("Infos: MIC accept yes/no; loopback accept yes/no; shower likely / not.");

        RefreshDevices();
        StartDefaultOutputLoop();

        // Assigns the getter-only property again, replacing its initializer value; C# allows this
        // inside a constructor.
        AxisLabelPaint = new SolidColorPaint(SKColors.Black);
        // Fixed window running from -30 to 0 seconds.
        XAxes = new[] {new Axis {Name = "Tijd (s)", LabelsPaint = AxisLabelPaint, MinLimit = -30, MaxLimit = 0}};
        ScoreAxes = [
            new Axis
            {
                Name = "scoreThreshold",
                LabelsPaint = AxisLabelPaint,
                MinLimit = 0,
                MaxLimit = 10.0
            },
            new Axis
            {
                Name = "_speechRmsGuard",
                LabelsPaint = AxisLabelPaint,
                MinLimit = 0.0004,
                MaxLimit = 1
            },
            new Axis
            {
                Name = "not zero",
                LabelsPaint = AxisLabelPaint,
                MinLimit = 0.25, 
                MaxLimit = 1
            }
        ];


        LevelSeries = new List<ISeries>(CreateLevelSeries())
        {
        }.ToArray();

        UiSeries = new List<ISeries>(CreateUiSeries())
        {

        }.ToArray();
    }
    public SolidColorPaint AxisLabelPaint { get; } = new(SKColors.Black);
    public SolidColorPaint AxisLineLabelPaint { get; } = new(SKColors.Black);

    /// <summary>
    /// Writes a value in scientific form with a rounded log10 exponent, so the mantissa can fall
    /// below 1. For 0.0004, log10 is about -3.4, which rounds to -3 and gives 0.4e-3. For 500,
    /// log10 is about 2.7, which rounds to 3 and gives 0.5e3. Zero returns early because its
    /// logarithm is negative infinity.
    /// </summary>
    private static string Label(Axis axis, decimal value, bool isShort)
    {
        if (value == 0) return "0";

        var exp = (int)Math.Round(Math.Log10((double)value));
        var fval = (double)(value / (decimal)Math.Pow(10, exp));

        return isShort
            ? $"{fval}e{exp}"
            : $"{fval} × 10<sup>{exp}</sup>";
    }

    /// <summary>
    /// Fixed four decimals: 0.0004 shows as 0.0004, while anything below 0.00005 collapses to
    /// 0.0000.
    /// </summary>
    private static string Label2(Axis axis, decimal value, bool isShort) => $"{value:0.0000}";

    [RelayCommand(CanExecute = nameof(IsDeviceListRefreshLocked))]
    private void RefreshDevices() => AudioSource.RefreshDevices();

    [RelayCommand]
    private void StartCapture()
    {
        AudioSource.StartCapture(InputDeviceName, LoopbackDeviceName);
    }

    public void BumpProgressiveStarts(DateTime now)
    {
        // Half of one interval in seconds; at 10 intervals per second this is 0.05 s.
        double zero = 0.5 / DetectionEngine.INTERVALS_PER_SECOND;

        // Runs even outside progressive mode. An active fusion session or an existing detection
        // clears the end stamp, which lets BumpProgressiveStops stamp a new end and raise its
        // event again.
        if (FusionEngine.MvsSession.SessionState == SessionState.Active) 
            _lastDetectedShowerEnd = DateTime.MinValue;

        if (DetectedShower) _lastDetectedShowerEnd = DateTime.MinValue; //yes it's not a bug.
        
        if (!IsProgressiveFuse) return;
        if (DetectedShower)
        {
            // MinValue means no start is recorded, so the event fires once and the stamp then
            // stays set until BumpProgressiveStops clears it.
            if (_lastDetectedShowerStart == DateTime.MinValue)
            {
                DetectedShowerStarting?.Invoke(this, "");
                _lastDetectedShowerStart = now;
            }

            return;
        }

        if (now.Subtract(_lastDetectedShowerStart).TotalSeconds > ProgressiveTargetSeconds + 0.1)
        {
            FusionEngine.ProgressiveStreak = 0;
        }

        // One second's worth of forward intervals, for example 10 at 10 per second, turns
        // detection on.
        if (FusionEngine.ProgressiveStreak >= DetectionEngine.INTERVALS_PER_SECOND)
        {
            // Caps the audio source's streak at zero: a forward count is dropped and a backward
            // one is kept.
            AudioSource.ProgressiveStreak = Math.Min(AudioSource.ProgressiveStreak, 0);
            // Backdates the start stamp by the target less half an interval, so the age check
            // above already sees it as nearly ProgressiveTargetSeconds old.
            _lastDetectedShowerStart = now.AddSeconds(-ProgressiveTargetSeconds + zero);
            _lastDetectedShowerEnd = DateTime.MinValue;
            //at 20: 20-20+0.5=+0.5;     at 20.5: 20-20.5+0.5=+0.0;  at 20.1: 20-20.1+0.5 = 0.4
            DetectedShower = true;
        }
    }

    /// <summary>
    /// While a shower is detected and no end is stamped, raises DetectedShowerEnding and stamps the
    /// time, in any mode. The progressive part below then handles timing and the turn-off.
    /// </summary>
    public void BumpProgressiveStops(DateTime now)
    {
        double zero = 0.5 / DetectionEngine.INTERVALS_PER_SECOND;

        if (DetectedShower)
        {
            if (_lastDetectedShowerEnd == DateTime.MinValue)
            {
                DetectedShowerEnding?.Invoke(this, "");
                _lastDetectedShowerEnd = now;
            }
        }

        if (!IsProgressiveFuse) return;

        if (DetectedShower)
        {
            if (_lastDetectedShowerEnd == DateTime.MinValue) return;

            // An end stamp older than the target plus 0.1 s is dropped, which lets a later pass
            // stamp it afresh.
            if (now.Subtract(_lastDetectedShowerEnd).TotalSeconds > ProgressiveTargetSeconds + 0.1)
            {
                _lastDetectedShowerEnd = DateTime.MinValue;
            }

            // A streak of minus one second's intervals or lower turns detection off.
            if (FusionEngine.ProgressiveStreak <= -DetectionEngine.INTERVALS_PER_SECOND)
            {
                // The streak is negative here, so Math.Max always resets it to 0.
                FusionEngine.ProgressiveStreak = Math.Max(FusionEngine.ProgressiveStreak, 0);
                // Backdated the same way as the start in BumpProgressiveStarts.
                _lastDetectedShowerEnd = now.AddSeconds(-ProgressiveTargetSeconds + zero);
                // Clearing the start stamp lets BumpProgressiveStarts raise DetectedShowerStarting
                // again on the next detection.
                _lastDetectedShowerStart = DateTime.MinValue;
                //at 20: 20-20+0.5=+0.5;     at 20.5: 20-20.5+0.5=+0.0;  at 20.1: 20-20.1+0.5 = 0.4
                DetectedShower = false;
            }
        }
    }
}
