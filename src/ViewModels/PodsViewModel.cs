/*
 * Holds one pod's view state as observable properties: room names, per-room shower times, timer
 * readouts and per-room chart minutes. The first name each room receives is kept as its default
 * for ResetRoomNames. Changing DefaultShowerTime overwrites every room's own time. Any change to
 * the room count, a room name or a chart array rebuilds the inherited Data list and then raises a
 * change for Series, so a chart bound to Series redraws from the new values.
 */
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ShowerManagerv3.ViewModels;

/// <summary>
/// One pod: its rooms, their shower times, the timer's times per room and the chart of minutes
/// per room.
/// </summary>
public partial class PodsViewModel : ChartViewModel
{
    /// <summary>
    /// The placeholder that every time readout starts with and shows until it is filled in.
    /// </summary>
    private const string NoTime = "--:--";
    /// <summary>
    /// One colour per room, indexed by room number, so the chart rebuild can colour up to five
    /// rooms.
    /// </summary>
    private static readonly string[] ChartColors = ["#32CD32", "#1E90FF", "#FF8C00", "#FF00F9", "#FFFF00"];

    /// <summary>
    /// The names the pod was given, which ResetRoomNames brings back.
    /// </summary>
    private readonly string?[] _defaultRoomNames = new string?[5];

    /// <summary>
    /// The saved shower order: room indexes in the order the rooms shower.
    /// </summary>
    public int[] _showerOrder = null!;

    [ObservableProperty] private char _podLetter;
    [ObservableProperty] private string? _podName;
    [ObservableProperty] private string? _roomName1;
    [ObservableProperty] private string? _roomName2;
    [ObservableProperty] private string? _roomName3;
    [ObservableProperty] private string? _roomName4;
    [ObservableProperty] private string? _roomName5;
    /// <summary>
    /// Decides whether room 5 takes part; when false, the chart rebuild takes only four rooms.
    /// </summary>
    [ObservableProperty] private bool _isFiveRooms;
    [ObservableProperty] private bool _isNotFullWidth;
    [ObservableProperty] private string? _showerOrderHistory;
    /// <summary>
    /// A null default leaves rooms without their own time null in GetShowerTimes; any change writes
    /// the new value into all five room times.
    /// </summary>
    [ObservableProperty] private int? _defaultShowerTime;

    /// <summary>
    /// Each room's shower time in minutes.
    /// </summary>
    [ObservableProperty] private int? _showerTime1;
    [ObservableProperty] private int? _showerTime2;
    [ObservableProperty] private int? _showerTime3;
    [ObservableProperty] private int? _showerTime4;
    [ObservableProperty] private int? _showerTime5;

    [ObservableProperty] private bool _isPodConfigured;
    [ObservableProperty] private bool _isShowerTimerRunning;
    [ObservableProperty] private bool _showRoomsInOrderOfShower;
    [ObservableProperty] private bool _showPodStatsWhenFinished = true;

    /// <summary>
    /// Minutes each room has showered, as the chart shows them.
    /// </summary>
    [ObservableProperty] private int[] _chartTime1 = [0];
    [ObservableProperty] private int[] _chartTime2 = [0];
    [ObservableProperty] private int[] _chartTime3 = [0];
    [ObservableProperty] private int[] _chartTime4 = [0];
    [ObservableProperty] private int[] _chartTime5 = [0];

    /// <summary>
    /// Each room has start, total, remaining and end readouts; the CurrentRoom group is a separate
    /// set of the same four.
    /// </summary>
    [ObservableProperty] private string _room1StartTime = NoTime;
    [ObservableProperty] private string _room1TotalTime = NoTime;
    [ObservableProperty] private string _room1RemainingTime = NoTime;
    [ObservableProperty] private string _room1EndTime = NoTime;
    [ObservableProperty] private string _room2StartTime = NoTime;
    [ObservableProperty] private string _room2TotalTime = NoTime;
    [ObservableProperty] private string _room2RemainingTime = NoTime;
    [ObservableProperty] private string _room2EndTime = NoTime;
    [ObservableProperty] private string _room3StartTime = NoTime;
    [ObservableProperty] private string _room3TotalTime = NoTime;
    [ObservableProperty] private string _room3RemainingTime = NoTime;
    [ObservableProperty] private string _room3EndTime = NoTime;
    [ObservableProperty] private string _room4StartTime = NoTime;
    [ObservableProperty] private string _room4TotalTime = NoTime;
    [ObservableProperty] private string _room4RemainingTime = NoTime;
    [ObservableProperty] private string _room4EndTime = NoTime;
    [ObservableProperty] private string _room5StartTime = NoTime;
    [ObservableProperty] private string _room5TotalTime = NoTime;
    [ObservableProperty] private string _room5RemainingTime = NoTime;
    [ObservableProperty] private string _room5EndTime = NoTime;
    [ObservableProperty] private string _currentRoomStartTime = NoTime;
    [ObservableProperty] private string _currentRoomTotalTime = NoTime;
    [ObservableProperty] private string _currentRoomRemainingTime = NoTime;
    [ObservableProperty] private string _currentRoomEndTime = NoTime;

    /// <summary>
    /// Index 0 to 4 is room 1 to 5, the same order that the chart rebuild and ResetRoomNames use.
    /// </summary>
    public string[] GetRoomNames() => [RoomName1, RoomName2, RoomName3, RoomName4, RoomName5];

    /// <summary>
    /// Minutes per room; a room with no time of its own takes DefaultShowerTime.
    /// </summary>
    public int?[] GetShowerTimes() =>
    [
        ShowerTime1 ?? DefaultShowerTime,
        ShowerTime2 ?? DefaultShowerTime,
        ShowerTime3 ?? DefaultShowerTime,
        ShowerTime4 ?? DefaultShowerTime,
        ShowerTime5 ?? DefaultShowerTime,
    ];

    /// <summary>
    /// Puts each room back to the first non-null name it received; a room that never had a name
    /// gets null.
    /// </summary>
    public void ResetRoomNames()
    {
        RoomName1 = _defaultRoomNames[0];
        RoomName2 = _defaultRoomNames[1];
        RoomName3 = _defaultRoomNames[2];
        RoomName4 = _defaultRoomNames[3];
        RoomName5 = _defaultRoomNames[4];
    }

    /// <summary>
    /// Overwrites each room's own time with DefaultShowerTime, so GetShowerTimes then gives the
    /// default for every room, e.g. 15 five times when the default is 15.
    /// </summary>
    public void ResetShowerTimes()
    {
        ShowerTime1 = DefaultShowerTime;
        ShowerTime2 = DefaultShowerTime;
        ShowerTime3 = DefaultShowerTime;
        ShowerTime4 = DefaultShowerTime;
        ShowerTime5 = DefaultShowerTime;
    }

    /// <summary>
    /// ??= keeps only the first non-null name: if room 1 is first named A1 and later renamed Bath,
    /// the default stays A1 and ResetRoomNames restores it.
    /// </summary>
    partial void OnRoomName1Changed(string? oldValue, string? newValue) => _defaultRoomNames[0] ??= newValue;
    partial void OnRoomName2Changed(string? oldValue, string? newValue) => _defaultRoomNames[1] ??= newValue;
    partial void OnRoomName3Changed(string? oldValue, string? newValue) => _defaultRoomNames[2] ??= newValue;
    partial void OnRoomName4Changed(string? oldValue, string? newValue) => _defaultRoomNames[3] ??= newValue;
    partial void OnRoomName5Changed(string? oldValue, string? newValue) => _defaultRoomNames[4] ??= newValue;

    /// <summary>
    /// Every change of the default discards the times set per room, because ResetShowerTimes writes
    /// the new default into all five.
    /// </summary>
    partial void OnDefaultShowerTimeChanged(int? value) => ResetShowerTimes();

    /// <summary>
    /// The chart follows the rooms' names and minutes, four rooms or five.
    /// </summary>
    protected override void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        // The base call comes first, so listeners see the original change before the chart is
        // rebuilt.
        base.OnPropertyChanged(e);
        // The Series change raised at the end re-enters this method; Series is not in this list,
        // so the filter also stops the recursion there.
        if (e.PropertyName is not (nameof(IsFiveRooms) or nameof(RoomName1) or nameof(RoomName2) or nameof(RoomName3)
            or nameof(RoomName4) or nameof(RoomName5) or nameof(ChartTime1) or nameof(ChartTime2)
            or nameof(ChartTime3) or nameof(ChartTime4) or nameof(ChartTime5)))
            return;

        string?[] names = GetRoomNames();
        int[][] minutes = [ChartTime1, ChartTime2, ChartTime3, ChartTime4, ChartTime5];
        // Data is rebuilt from scratch each time, so the series count always equals the current
        // room count.
        Data.Clear();
        // With IsFiveRooms false the loop stops at 4, leaving room 5's name and minutes out of the
        // chart.
        for (var room = 0; room < (IsFiveRooms ? 5 : 4); room++)
            Data.Add(new ChartData(names[room] ?? string.Empty, minutes[room], ChartColors[room]));
        // Series builds new column series on every read, so raising its change makes bound charts
        // fetch the rebuilt data.
        OnPropertyChanged(nameof(Series));
    }
}
