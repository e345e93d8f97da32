/*
 * Routes keyboard input for the main window to view-model commands and keeps Tab focus cycling
 * inside whichever modal is open. OnKeyDown tests open states in a fixed order: settings, edit-log
 * dialog, add-card overlay, bulk-add popup, inline config add, then priority menu. The first
 * branch that matches marks the key handled and returns, so an earlier state takes precedence.
 * Keys not consumed there are looked up in the persisted key bindings, then in a short list of
 * hard-wired keys; any other key is left unhandled. The five FocusWithin helpers share one
 * wrap-around algorithm and differ only in the Tag string and control types they collect.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using ShowerManagerv3.Models;
using ShowerManagerv3.Services;
using ShowerManagerv3.ViewModels;
using System;
using System.Linq;
using Velopack;

namespace ShowerManagerv3.Views;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        // With no main view model there is nothing to route keys to, so the base Window handling
        // runs; no later path calls the base method.
        if (DataContext is not MainWindowViewModel vm) 
        {
            base.OnKeyDown(e);
            return;
        }

        // ── Dialog Navigation (Escape and Tab) ──
        if (vm.IsShowingSettings)
        {
            // Toggling settings closes the panel, since it is open in this branch.
            if (e.Key == Key.Escape)
            {
                vm.ToggleSettingsCommand.Execute(null);
                e.Handled = true;
                return;
            }

            if (e.Key == Key.Tab)
            {
                // Tab and Shift+Tab cycle only through the settings controls. The key is consumed
                // even when no control qualifies, so default Tab navigation cannot move focus out
                // of the open panel.
                bool isBackward = e.KeyModifiers.HasFlag(KeyModifiers.Shift);
                FocusWithinSettings(this, isBackward);
                e.Handled = true;
                return;
            }
        }

        if (vm.IsShowingEditLog)
        {
            if (e.Key == Key.Escape)
            {
                vm.CancelEditCommand.Execute(null);
                e.Handled = true;
                return;
            }

            if (e.Key == Key.Tab)
            {
                bool isBackward = e.KeyModifiers.HasFlag(KeyModifiers.Shift);
                FocusWithinEditDialog(this, isBackward);
                e.Handled = true;
                return;
            }
        }

        if (vm.IsAddCardOverlayVisible)
        {
            if (e.Key == Key.Escape)
            {
                // The overlay is dismissed by clearing its visibility flag directly.
                vm.IsAddCardOverlayVisible = false;
                e.Handled = true;
                return;
            }

            if (e.Key == Key.Tab)
            {
                bool isBackward = e.KeyModifiers.HasFlag(KeyModifiers.Shift);
                FocusWithinOverlay(this, isBackward);
                e.Handled = true;
                return;
            }
        }

        if (vm.IsBulkAddPopupVisible)
        {
            if (e.Key == Key.Escape)
            {
                vm.IsBulkAddPopupVisible = false;
                e.Handled = true;
                return;
            }

            if (e.Key == Key.Tab)
            {
                bool isBackward = e.KeyModifiers.HasFlag(KeyModifiers.Shift);
                FocusWithinBulkPopup(this, isBackward);
                e.Handled = true;
                return;
            }
        }

        if (vm.IsConfigAddInline)
        {
            if (e.Key == Key.Escape)
            {
                // Escape leaves inline config add through its cancel command; Tab then stays
                // within its controls.
                vm.CancelConfigAddCommand.Execute(null);
                e.Handled = true;
                return;
            }

            if (e.Key == Key.Tab)
            {
                bool isBackward = e.KeyModifiers.HasFlag(KeyModifiers.Shift);
                FocusWithinConfigAddInline(this, isBackward);
                e.Handled = true;
                return;
            }
        }

        if (vm.IsPriorityMenuVisible)
        {
            if (e.Key == Key.Escape)
            {
                vm.IsPriorityMenuVisible = false;
                e.Handled = true;
                return;
            }
        }

        // While the priority menu is open, Z, X and C set priority 0, 1 and 2, the same values the
        // TopPriority, MidPriority and BottomPriority bindings pass below.
        if (vm.IsPriorityMenuVisible)
        {
            if (e.Key == Key.Z)
            {
                vm.SetPriority(0);
                e.Handled = true;
                return;
            }
            if (e.Key == Key.X)
            {
                vm.SetPriority(1);
                e.Handled = true;
                return;
            }
            if (e.Key == Key.C)
            {
                vm.SetPriority(2);
                e.Handled = true;
                return;
            }
        }

        // ── Digit key inputs in Add Card Overlay ──
        if (vm.IsAddCardOverlayVisible)
        {
            // Digits build the new climber's name: a zero is ignored while the name is empty, and
            // the name stops at 10 characters. Example: pressing 0, 4, 0 on an empty name gives
            // "40". The key is consumed even when the digit is rejected.
            if (e.Key >= Key.D0 && e.Key <= Key.D9)
            {
                // D0 to D9 are consecutive in the Key enum, so the distance from D0 is the digit:
                // D7 minus D0 is 7, and '0' plus 7 is '7'.
                char digit = (char)('0' + (int)(e.Key - Key.D0));
                if ((digit != '0' || !string.IsNullOrEmpty(vm.NewClimberName)) && vm.NewClimberName.Length < 10)
                    vm.NewClimberName += digit;
                e.Handled = true;
                return;
            }
            // Keypad digits follow the same rules, offset from NumPad0.
            if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
            {
                char digit = (char)('0' + (int)(e.Key - Key.NumPad0));
                if ((digit != '0' || !string.IsNullOrEmpty(vm.NewClimberName)) && vm.NewClimberName.Length < 10)
                    vm.NewClimberName += digit;
                e.Handled = true;
                return;
            }
        }

        // ── Number pad keys for Bulk Add ──
        if (vm.IsBulkAddPopupVisible)
        {
            // Bulk-add input also drops leading zeros but has no length limit here: 0, 1, 2 gives
            // "12".
            if (e.Key >= Key.D0 && e.Key <= Key.D9)
            {
                char digit = (char)('0' + (int)(e.Key - Key.D0));
                if (digit != '0' || !string.IsNullOrEmpty(vm.BulkAddInput))
                    vm.BulkAddInput += digit;
                e.Handled = true;
                return;
            }
            if (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
            {
                char digit = (char)('0' + (int)(e.Key - Key.NumPad0));
                if (digit != '0' || !string.IsNullOrEmpty(vm.BulkAddInput))
                    vm.BulkAddInput += digit;
                e.Handled = true;
                return;
            }
            if (e.Key == Key.Back)
            {
                // Backspace drops the last character; on empty input nothing changes, but the key
                // is still consumed.
                if (!string.IsNullOrEmpty(vm.BulkAddInput))
                    vm.BulkAddInput = vm.BulkAddInput[..^1];
                e.Handled = true;
                return;
            }
            if (e.Key == Key.Delete)
            {
                // Delete clears the whole bulk-add input at once.
                vm.BulkAddInput = string.Empty;
                e.Handled = true;
                return;
            }
            if (e.Key == Key.Enter)
            {
                // Enter and R run two different bulk-add commands.
                vm.BulkAddClimbsCommand.Execute(null);
                e.Handled = true;
                return;
            }
            if (e.Key == Key.R)
            {
                vm.RunBulkAddCommand.Execute(null);
                e.Handled = true;
                return;
            }
        }

        // ── Number pad key inputs ──
        if (vm.IsAddCardOverlayVisible)
        {
            // Enter confirms the new climber. This check comes after the bulk-popup branch, which
            // takes Enter first if both are open.
            if (e.Key == Key.Enter)
            {
                vm.ConfirmAddClimberCommand.Execute(null);
                e.Handled = true;
                return;
            }
        }

        // Check for configured bindings first
        var shiftHeld = e.KeyModifiers.HasFlag(KeyModifiers.Shift);
        // A binding matches when its key equals the pressed key and its Shift requirement matches
        // exactly. A binding without RequireShift does not fire while Shift is held, so F and
        // Shift+F can carry different actions. Other modifiers are not checked, and when several
        // bindings match, the first in the settings list wins.
        var binding = PersistenceService.Instance.Settings.KeyBindings
            .FirstOrDefault(b => b.Key == e.Key && (b.RequireShift ? shiftHeld : !shiftHeld));

        if (binding != null)
        {
            switch (binding.Action)
            {
                case KeyAction.TopPriority:
                    vm.SetPriority(0);
                    break;
                case KeyAction.MidPriority:
                    vm.SetPriority(1);
                    break;
                case KeyAction.BottomPriority:
                    vm.SetPriority(2);
                    break;
                case KeyAction.ClimbNext:
                    vm.ClimbNextCommand.Execute(null);
                    break;
                case KeyAction.UndoClimb:
                    vm.UndoClimbCommand.Execute(null);
                    break;
                case KeyAction.ToggleChangeClimber:
                    vm.ToggleShowerTabCommand.Execute((ShowerSlot?)null);
                    break;
                case KeyAction.TopTabSelect:
                case KeyAction.TopTabConfirm:
                    // While a climber change is pending and no history climber is selected, the
                    // top-tab keys confirm the change into the top slot; otherwise they toggle the
                    // tab as ToggleChangeClimber does. Select and Confirm behave the same.
                    if (vm.IsChangingClimber && vm.SelectedHistoryClimber == null)
                        vm.ChangeToClimberCommand.Execute(ShowerSlot.Top);
                    else
                        vm.ToggleShowerTabCommand.Execute((ShowerSlot?)null);
                    break;
                case KeyAction.BottomTabSelect:
                case KeyAction.BottomTabConfirm:
                    // Mirrors the top-tab case for the bottom slot.
                    if (vm.IsChangingClimber && vm.SelectedHistoryClimber == null)
                        vm.ChangeToClimberCommand.Execute(ShowerSlot.Bottom);
                    else
                        vm.ToggleShowerTabCommand.Execute((ShowerSlot?)null);
                    break;
                case KeyAction.DeleteHistoryEntry:
                    vm.DeleteSelectedHistoryEntryCommand.Execute(null);
                    break;
                case KeyAction.SaveHistory:
                    vm.SaveHistoryCommand.Execute(null);
                    break;
                case KeyAction.ToggleSettings:
                    vm.ToggleSettingsCommand.Execute(null);
                    break;
                case KeyAction.ToggleHistory:
                    vm.ToggleHistoryCommand.Execute(null);
                    break;
                case KeyAction.Cancel:
                    // Cancel closes the first open item in this order: settings, edit dialog,
                    // add-card overlay, mid tab. Escape is consumed by the modal branches above,
                    // so this path serves a Cancel bound to another key, or the mid tab, which
                    // those branches do not cover.
                    if (vm.IsShowingSettings) { vm.ToggleSettingsCommand.Execute(null); break; }
                    if (vm.IsShowingEditLog) { vm.CancelEditCommand.Execute(null); break; }
                    if (vm.IsAddCardOverlayVisible) { vm.IsAddCardOverlayVisible = false; break; }
                    if (vm.IsMidTab) { vm.CancelShowerTab(); break; }
                    break;
                case KeyAction.IncrementTop:
                    // The step commands take a tuple of slot and direction, +1 or -1.
                    vm.AdjustCurrentClimberByStepCommand.Execute((ShowerSlot.Top, 1));
                    break;
                case KeyAction.DecrementTop:
                    vm.AdjustCurrentClimberByStepCommand.Execute((ShowerSlot.Top, -1));
                    break;
                case KeyAction.IncrementBottom:
                    vm.AdjustCurrentClimberByStepCommand.Execute((ShowerSlot.Bottom, 1));
                    break;
                case KeyAction.DecrementBottom:
                    vm.AdjustCurrentClimberByStepCommand.Execute((ShowerSlot.Bottom, -1));
                    break;
                case KeyAction.ToggleEditForName:
                    // A typed name during a pending climber change opens the editor for that name;
                    // failing that, the mid-tab editor takes priority over the regular name
                    // editor.
                    if (vm.IsChangingClimber && vm.SelectedHistoryClimber == null && !string.IsNullOrWhiteSpace(vm.ChangeClimberText))
                        vm.EditSelectedForNameCommand.Execute(null);
                    else if (vm.IsMidTab)
                        vm.ToggleMidEditCommand.Execute(null);
                    else
                        vm.ToggleEditForNameCommand.Execute(null);
                    break;
                case KeyAction.ToggleEditScaling:
                    // In the mid tab, the scaling key opens the same mid editor as the name key.
                    if (vm.IsMidTab)
                        vm.ToggleMidEditCommand.Execute(null);
                    else
                        vm.ToggleEditForTimeCommand.Execute(null);
                    break;
                case KeyAction.ToggleEditTimeBetween:
                    vm.ToggleEditForTimeBetweenCommand.Execute(null);
                    break;
                case KeyAction.ToggleReasonDropdown:
                    // Opens the reason dropdown of the first active editor, checked as mid-name,
                    // name, time, then time-between. With none active the key does nothing but is
                    // still consumed.
                    if (vm.IsEditingMidName)
                        vm.ToggleMidEditReasonCommand.Execute(null);
                    else if (vm.IsEditingForName)
                        vm.ToggleEditReasonCommand.Execute(null);
                    else if (vm.IsEditingForTime)
                        vm.ToggleEditTimeReasonCommand.Execute(null);
                    else if (vm.IsEditingForTimeBetween)
                        vm.ToggleEditTimeBetweenReasonCommand.Execute(null);
                    break;
            }
            // Any matched binding consumes the key, even if its action did nothing in the current
            // state. So the hard-wired keys below never run for a key and Shift combination that
            // has a binding.
            e.Handled = true;
            if (e.Handled) return;
        }

        // Hard-wired fallbacks (utility keys that are always active)
        switch (e.Key)
        {
            case Key.F4:
                // F4 passes true to the scale request.
                vm.ScaleRequestedCommand.Execute(true);
                break;
            case Key.F6:
                // F6 depends on how long the climber has been held. If HeldClimbTime was 12
                // seconds ago, secs is 12 and the scale dialog opens; at 9.8 seconds the cast
                // truncates to 9 and the climber is kept.
                var secs = (int)(DateTime.Now - vm.HeldClimbTime).TotalSeconds;
                if (secs >= 10)
                    vm.ShowScaleDialogCommand.Execute(null);
                else
                    vm.KeepClimberCommand.Execute(null);
                break;
            case Key.OemPlus:
                // Plus and minus run SeedToNextMonth and SeedToPrevMonth.
                vm.SeedToNextMonthCommand.Execute(null);
                break;
            case Key.OemMinus:
                vm.SeedToPrevMonthCommand.Execute(null);
                break;
            default:
                // Any other key returns with the event left unhandled.
                return;
        }
        e.Handled = true;
    }

    /// <summary>
    /// App calls this after setting DataContext; without a view model it does nothing.
    /// </summary>
    public void ReloadKeyBindings()
    {
        if (DataContext is MainWindowViewModel vm)
        {
            vm.RefreshKeyBindingGlyphs();
        }
    }

    // ── Number keypad clicks ──

    private void OnScaleNumClick(object? sender, RoutedEventArgs e)
    {
        // Appends the clicked button's text to the shower time, up to 4 characters; buttons whose
        // content is not a string are ignored. Example: clicks on 1, 2, 3, 0, 5 give "1230".
        if (DataContext is MainWindowViewModel vm &&
            sender is Button btn && btn.Content is string digit &&
            vm.ShowerTimeInput.Length < 4)
            vm.ShowerTimeInput += digit;
    }

    private void OnScaleNumBack(object? sender, RoutedEventArgs e)
    {
        // Removes the last character; empty input is left alone.
        if (DataContext is MainWindowViewModel vm && vm.ShowerTimeInput.Length > 0)
            vm.ShowerTimeInput = vm.ShowerTimeInput[..^1];
    }

    // ── Modal Tab Focus Helpers ──

    private void FocusWithinSettings(Control container, bool isBackward)
    {
        // Candidates are visible, enabled TextBox, Button, ToggleButton or ComboBox descendants
        // tagged SettingsFocus. They are kept in visual-tree order, which becomes the Tab order.
        // Hidden or disabled controls drop out, so the cycle follows what the panel currently
        // shows.
        var focusable = container.GetVisualDescendants()
            .OfType<Control>()
            .Where(c => c.Tag as string == "SettingsFocus" && c.IsVisible && c.IsEnabled && (c is TextBox || c is Button || c is ToggleButton || c is ComboBox))
            .ToList();

        if (focusable.Count == 0) return;

        var focusedElement = this.FocusManager?.GetFocusedElement();
        // Stays -1 when focus is outside every candidate.
        int currentIndex = -1;

        for (int i = 0; i < focusable.Count; i++)
        {
            var ctrl = focusable[i];
            // A candidate is current when it is focused itself or contains the focused element, so
            // focus on an inner part still finds its owning control.
            if (ctrl == focusedElement || ctrl.GetVisualDescendants().Contains(focusedElement as Visual))
            {
                currentIndex = i;
                break;
            }
        }

        // With 4 candidates, forward from index 3 wraps to 0 and backward from 0 wraps to 3; from
        // -1, forward lands on 0 and backward on 3.
        int nextIndex = isBackward
            ? (currentIndex <= 0 ? focusable.Count - 1 : currentIndex - 1)
            : (currentIndex >= focusable.Count - 1 ? 0 : currentIndex + 1);

        focusable[nextIndex].Focus();
    }

    private void FocusWithinEditDialog(Control container, bool isBackward)
    {
        // Same cycle as FocusWithinSettings, over controls tagged EditDialogFocus and without
        // combo boxes.
        var focusable = container.GetVisualDescendants()
            .OfType<Control>()
            .Where(c => c.Tag as string == "EditDialogFocus" && c.IsVisible && c.IsEnabled && (c is TextBox || c is Button || c is ToggleButton))
            .ToList();

        if (focusable.Count == 0) return;

        var focusedElement = this.FocusManager?.GetFocusedElement();
        int currentIndex = -1;

        for (int i = 0; i < focusable.Count; i++)
        {
            var ctrl = focusable[i];
            if (ctrl == focusedElement || ctrl.GetVisualDescendants().Contains(focusedElement as Visual))
            {
                currentIndex = i;
                break;
            }
        }

        int nextIndex = isBackward
            ? (currentIndex <= 0 ? focusable.Count - 1 : currentIndex - 1)
            : (currentIndex >= focusable.Count - 1 ? 0 : currentIndex + 1);

        focusable[nextIndex].Focus();
    }

    private void FocusWithinOverlay(Control container, bool isBackward)
    {
        // Same cycle, over OverlayFocus text boxes and buttons.
        var focusable = container.GetVisualDescendants()
            .OfType<Control>()
            .Where(c => c.Tag as string == "OverlayFocus" && c.IsVisible && c.IsEnabled && (c is TextBox || c is Button))
            .ToList();

        if (focusable.Count == 0) return;

        var focusedElement = this.FocusManager?.GetFocusedElement();
        int currentIndex = -1;

        for (int i = 0; i < focusable.Count; i++)
        {
            var ctrl = focusable[i];
            if (ctrl == focusedElement || ctrl.GetVisualDescendants().Contains(focusedElement as Visual))
            {
                currentIndex = i;
                break;
            }
        }

        int nextIndex = isBackward
            ? (currentIndex <= 0 ? focusable.Count - 1 : currentIndex - 1)
            : (currentIndex >= focusable.Count - 1 ? 0 : currentIndex + 1);

        focusable[nextIndex].Focus();
    }

    private void FocusWithinBulkPopup(Control container, bool isBackward)
    {
        // Same cycle, over BulkPopupFocus text boxes and buttons.
        var focusable = container.GetVisualDescendants()
            .OfType<Control>()
            .Where(c => c.Tag as string == "BulkPopupFocus" && c.IsVisible && c.IsEnabled && (c is TextBox || c is Button))
            .ToList();

        if (focusable.Count == 0) return;

        var focusedElement = this.FocusManager?.GetFocusedElement();
        int currentIndex = -1;

        for (int i = 0; i < focusable.Count; i++)
        {
            var ctrl = focusable[i];
            if (ctrl == focusedElement || ctrl.GetVisualDescendants().Contains(focusedElement as Visual))
            {
                currentIndex = i;
                break;
            }
        }

        int nextIndex = isBackward
            ? (currentIndex <= 0 ? focusable.Count - 1 : currentIndex - 1)
            : (currentIndex >= focusable.Count - 1 ? 0 : currentIndex + 1);

        focusable[nextIndex].Focus();
    }

    private void FocusWithinConfigAddInline(Control container, bool isBackward)
    {
        // Same cycle, over ConfigAddInlineFocus buttons, toggle buttons and text boxes.
        var focusable = container.GetVisualDescendants()
            .OfType<Control>()
            .Where(c => c.Tag as string == "ConfigAddInlineFocus" && c.IsVisible && c.IsEnabled && (c is Button || c is ToggleButton || c is TextBox))
            .ToList();

        if (focusable.Count == 0) return;

        var focusedElement = this.FocusManager?.GetFocusedElement();
        int currentIndex = -1;

        for (int i = 0; i < focusable.Count; i++)
        {
            var ctrl = focusable[i];
            if (ctrl == focusedElement || ctrl.GetVisualDescendants().Contains(focusedElement as Visual))
            {
                currentIndex = i;
                break;
            }
        }

        int nextIndex = isBackward
            ? (currentIndex <= 0 ? focusable.Count - 1 : currentIndex - 1)
            : (currentIndex >= focusable.Count - 1 ? 0 : currentIndex + 1);

        focusable[nextIndex].Focus();
    }
}
