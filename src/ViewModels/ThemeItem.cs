/*
 * Pairs a name with an Avalonia theme variant; both must be set at construction.
 */
using Avalonia.Styling;

namespace ShowerManagerv3.ViewModels;

public sealed class ThemeItem
{
    public required string       Name    { get; init; }
    public required ThemeVariant Variant { get; init; }
}
