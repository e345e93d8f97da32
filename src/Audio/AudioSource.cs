/*
 * Holds capture state kept separately for a microphone input and a loopback output: the last
 * format seen on each, an ISP state object and a reset deadline per source, and a signed streak
 * counter.
 */
using System;
using System.Linq;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using ShowerManagerv3.ViewModels;

namespace ShowerManagerv3.Audio;

public sealed class AudioSource
{
    // Infinite Library id
    private const string BaseNoNote = "YWPDYDA:YWPDYDA";
    private const string BaseWithNote = "YWPDYDA:YWPDYDADYDY";

    private const string InputSuffix = ":VRPIn:SourceMix";
    private const string LoopbackSuffix = ":VRPLoopback:SourceMix";

    /// <summary>
    /// Stays null until a format has been recorded for that source.
    /// </summary>
    private (int rate, int ch)? _lastMicFmt;
    private (int rate, int ch)? _lastLbFmt;

    private IspState _micIsp = new(), _lbIsp = new();
    /// <summary>
    /// DateTime.MinValue is earlier than any real time, so both deadlines start out already passed.
    /// </summary>
    private DateTime _nextMicResetAt = DateTime.MinValue, _nextLbResetAt = DateTime.MinValue;
    
    public int ProgressiveStreak;   // >0: forward, <0: backward

    /// <summary>
    /// Processes levels from microphone and loopback sources.
    /// </summary>
    public class LevelProcessor(MainWindowViewModel mainWindowViewModel)
    {
    }
}
