using ShowerManagerv3.Audio;

namespace ShowerManagerv3.ViewModels;

public class PillState :ViewModelBase
{
    public bool IsPositive { get; init; }                 // green vs gray
    public string? PositiveText { get; init; }            // e.g. "Aan het douchen"
    /// <summary>
    /// Defaults to "Niet..." whenever the initializer does not set it.
    /// </summary>
    public string? NegativeText { get; init; } = "Niet..."; // null → show '—'
}
