using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace ShowerManagerv3.Services;

/// <summary>
/// Lets a pod be dragged onto another drop zone: pressing in one zone and releasing over another
/// swaps the two pods' places.
/// </summary>
public class DragAndDrop
{
    private readonly List<Control> _dropZones;
    private Control? _dragSource;

    public DragAndDrop(List<Control> dropZones)
    {
        _dropZones = dropZones;
        foreach (var zone in dropZones)
        {
            // Tunnelling, so presses and releases that a pod's buttons handle still arrive here.
            zone.AddHandler(InputElement.PointerPressedEvent, OnPointerPressed, RoutingStrategies.Tunnel);
            zone.AddHandler(InputElement.PointerReleasedEvent, OnPointerReleased, RoutingStrategies.Tunnel);
        }
    }

    public void ResetDragState() => _dragSource = null;

    private void OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (e.GetCurrentPoint(sender as Visual).Properties.IsLeftButtonPressed)
            _dragSource = sender as Control;
    }

    private void OnPointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        var source = _dragSource;
        ResetDragState();
        // The pointer may be captured by a control in the source zone, so the zone under it is
        // found by position.
        var target = _dropZones.FirstOrDefault(zone =>
            zone.IsEffectivelyVisible && new Rect(zone.Bounds.Size).Contains(e.GetPosition(zone)));
        if (source?.Parent is not Control sourceCell || target?.Parent is not Control targetCell || source == target) return;

        // The zones' cells trade places; each pod stays in its own cell.
        foreach (var property in new[] { Grid.ColumnProperty, Grid.RowProperty, Grid.RowSpanProperty })
        {
            var value = sourceCell.GetValue(property);
            sourceCell.SetValue(property, targetCell.GetValue(property));
            targetCell.SetValue(property, value);
        }
    }
}
