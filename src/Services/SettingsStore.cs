using System;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace ShowerManagerv3.Services;

/// <summary>
/// The settings kept between runs: the user's own (user.json) and those shared by the pods
/// (shared.json), as JSON in the ShowerManagerv3 folder of the user's config folder.
/// </summary>
public class SettingsStore
{
    private static readonly JsonSerializerOptions Options = new() { WriteIndented = true };
    private readonly string _folder = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create),
        "ShowerManagerv3");

    public SettingsStore()
    {
        Current = Load<UserSettings>("user.json");
        Shared = Load<SharedSettings>("shared.json");
    }

    public UserSettings Current { get; }
    public SharedSettings Shared { get; }

    /// <summary>
    /// Writes both files before it returns, so a save started while the window closes is done
    /// before the process ends.
    /// </summary>
    public Task SaveAsync()
    {
        Directory.CreateDirectory(_folder);
        File.WriteAllText(Path.Combine(_folder, "user.json"), JsonSerializer.Serialize(Current, Options));
        File.WriteAllText(Path.Combine(_folder, "shared.json"), JsonSerializer.Serialize(Shared, Options));
        return Task.CompletedTask;
    }

    private T Load<T>(string fileName) where T : new()
    {
        var path = Path.Combine(_folder, fileName);
        return File.Exists(path) ? JsonSerializer.Deserialize<T>(File.ReadAllText(path)) ?? new T() : new T();
    }
}

public class UserSettings
{
    public double? WindowWidth { get; set; }
    public double? WindowHeight { get; set; }
    public int? WindowX { get; set; }
    public int? WindowY { get; set; }
    public double Volume { get; set; } = 25;
    public string? Theme { get; set; }
}

public class SharedSettings
{
    /// <summary>
    /// A pod's saved shower order as room indexes, e.g. "3,1,2".
    /// </summary>
    public string? Pod1ShowerOrder { get; set; }
    public string? Pod2ShowerOrder { get; set; }
    public string? Pod3ShowerOrder { get; set; }
    public string? Pod4ShowerOrder { get; set; }
    public string? Pod5ShowerOrder { get; set; }

    /// <summary>
    /// Minutes per room where a room has no time of its own.
    /// </summary>
    public int DefaultShowerTime { get; set; } = 15;

    /// <summary>
    /// 1 = hide the Other pod at start when its saved order is empty, 2 = always.
    /// </summary>
    public int HideOtherPod { get; set; }
}
