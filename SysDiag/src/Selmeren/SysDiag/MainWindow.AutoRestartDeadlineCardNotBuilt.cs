/*
 * Saves or removes one local auto-restart deadline policy from form input. Each handler validates
 * the textboxes, reloads the stored policies, changes one entry, saves them, keeps them in
 * _autoRestartDeadlinePolicies and shows the report. Any exception becomes a dialog.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using Vortice.DXGI;
using WinRT.Interop;
using Microsoft.UI;
using Microsoft.UI.Input;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Windowing;
using Windows.Storage.Pickers;
using SysDiag.Core.Lib;
using Microsoft.UI.Xaml.Shapes;
using Svc = SysDiag.Core.Lib.WindowsServiceInfo;
using Microsoft.UI.Xaml.Controls;

namespace Selmeren.SysDiag;

public sealed partial class MainWindow : Window
{
    private void SaveAutoRestartDeadlinePolicyButton_Click(object sender, RoutedEventArgs e)
    {
        var id = AutoRestartTargetBox.Text?.Trim();
        if (string.IsNullOrWhiteSpace(id)) { ShowInfoDialog("Auto-restart policy", "Please provide a target id in the textbox."); return; }
        // TryParse fails on null or non-numeric text; with the positive check, "12" passes while
        // "0" or "-3" show the dialog.
        if (!int.TryParse(AutoRestartDeadlineHoursBox.Text?.Trim(), out var hours) || hours <= 0) { ShowInfoDialog("Auto-restart policy", "Please provide a positive number of hours."); return; }
        // The target kind is not validated, so it can be blank, or null when the textbox text is
        // null.
        var item = new System.Collections.Generic.Dictionary<string,object?> { ["target_kind"] = AutoRestartTargetKindBox.Text?.Trim(), ["target_id"] = id, ["deadline_hours"] = hours, ["updated_by"] = Environment.UserName };
        // The field is assigned before Save, so if Save throws it holds the unsaved set while the
        // report box keeps its old text.
        try { _autoRestartDeadlinePolicies = AutoRestartDeadlinePolicyLib.Load().Add(item); AutoRestartDeadlinePolicyLib.Save(_autoRestartDeadlinePolicies); AutoRestartDeadlinePolicyRuntimeBox.Text = AutoRestartDeadlinePolicyLib.FormatReport(_autoRestartDeadlinePolicies); ShowInfoDialog("Auto-restart policy","Policy saved: " + id + "\n" + hours + "h"); }
        catch(Exception ex) { ShowInfoDialog("Auto-restart policy save failed", ex.GetType().Name + ": " + ex.Message); }
    }
    private void ResetAutoRestartDeadlinePolicyButton_Click(object sender, RoutedEventArgs e)
    {
        var id = AutoRestartTargetBox.Text?.Trim();
        if (string.IsNullOrWhiteSpace(id)) { ShowInfoDialog("Auto-restart policy", "Please provide a target id in the textbox."); return; }
        // This follows the same reload, save and report order as saving, passing the trimmed kind
        // with the id.
        try { _autoRestartDeadlinePolicies = AutoRestartDeadlinePolicyLib.Load().Remove(AutoRestartTargetKindBox.Text?.Trim(), id); AutoRestartDeadlinePolicyLib.Save(_autoRestartDeadlinePolicies); AutoRestartDeadlinePolicyRuntimeBox.Text = AutoRestartDeadlinePolicyLib.FormatReport(_autoRestartDeadlinePolicies); ShowInfoDialog("Auto-restart policy","Removed/reset local policy for: " + id); }
        catch(Exception ex) { ShowInfoDialog("Auto-restart policy reset failed", ex.GetType().Name + ": " + ex.Message); }
    }
}
