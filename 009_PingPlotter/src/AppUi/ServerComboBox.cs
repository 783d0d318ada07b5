/*
 * A read-only combo box shows the primary text of a shared PromptLabels list and tracks selection
 * by each entry's secondary text, its name. ComboDelegate turns the pop-up-opening and selection
 * notifications into events that ServerComboBox re-raises as DataChanged and, only when the
 * selected name actually changes, as SelectionChanged. ComboDataSource reads the same list
 * instance, so edits to it show after ReloadData.
 */
using System;
using AppKit;
using Foundation;

namespace AppUi {
  public class ServerComboBox : NSComboBox {
    private event Action dataChanged;
    private event Action<PromptLabels> selectionChanged;

    private readonly System.Collections.Generic.List<PromptLabels> items;
    private string selectedName;

    public event Action DataChanged {
      add {
        dataChanged += value;
      }
      remove {
        dataChanged -= value;
      }
    }

    public new event Action<PromptLabels> SelectionChanged {
      add {
        selectionChanged += value;
      }
      remove {
        selectionChanged -= value;
      }
    }

    private new ComboDataSource DataSource {
      get {
        return (ComboDataSource)base.DataSource;
      }
      set {
        base.DataSource = value;
      }
    }

    private new ComboDelegate Delegate {
      get {
        return (ComboDelegate)base.Delegate;
      }
      set {
        base.Delegate = value;
      }
    }

    /// <summary>
    /// The list is kept by reference and shared with the data source rather than copied.
    /// </summary>
    public ServerComboBox(System.Collections.Generic.List<PromptLabels> items) {
      this.items = items;
      this.UsesDataSource = true;
      this.DataSource = new ComboDataSource(this.items);
      this.Delegate = new ComboDelegate();
      this.Delegate.PopUpOpening += this.OnPopUpOpening;
      this.Delegate.SelectionChange += this.OnSelectionChange;
      this.Editable = false;
      this.BezelStyle = NSTextFieldBezelStyle.Rounded;
      this.TextColor = NSColor.ControlText;
      this.BackgroundColor = NSColor.TextBackground.ColorWithAlphaComponent(.8f);
    }

    /// <summary>
    /// gets data for a given row
    /// </summary>
    /// <param name="index">index into combobox</param>
    public string GetItemName(int index) {
      return this.items[index].GetSecondaryText();
    }

    /// <summary>
    /// selects a given row. Call this appropriately to prevent ui weirdness when you select a row that's out of bounds
    /// </summary>
    public void SelectItemByName(string value) {
      // An empty name, or one without a server configuration, falls back to row 0 and leaves
      // selectedName unchanged.
      if (string.IsNullOrEmpty(value) || AppShell.AppDelegate.PingServer().GetConfiguration(value) == null) {
        this.SelectItem(0);
        this.ObjectValue = this.DataSource.ObjectValueForItem(this, 0);
      }
      else {
        // Setting selectedName before selecting means a resulting selection notification finds the
        // same name and raises no SelectionChanged, so programmatic selection stays silent.
        this.selectedName = value;
        this.ReloadData();
        // A name that is not in the list gives -1, which the data source turns into an empty
        // value.
        int index = this.items.FindIndex(c => c.GetSecondaryText() == value);
        this.SelectItem(index);
        this.ObjectValue = this.DataSource.ObjectValueForItem(this, index);
      }
    }

    private void OnSelectionChange() {
      // A negative index means nothing is selected, so there is no entry to report.
      if (this.SelectedIndex < 0) {
        return;
      }

      PromptLabels data = this.items[(int)this.SelectedIndex];
      if (data.GetSecondaryText() != this.selectedName) {
        this.selectedName = data.GetSecondaryText();
        this.selectionChanged?.Invoke(data);
      }
    }

    private void OnPopUpOpening() {
      // Raised just before the list pops up, so subscribers can refresh the shared items first.
      this.dataChanged?.Invoke();
    }
  }

  public class ComboDelegate : NSComboBoxDelegate {
    private event Action popUpOpening;
    public event Action PopUpOpening {
      add {
        popUpOpening += value;
      }
      remove {
        popUpOpening -= value;
      }
    }

    private event Action selectionChange;

    public event Action SelectionChange {
      add {
        selectionChange += value;
      }

      remove {
        selectionChange -= value;
      }
    }

    public override void WillPopUp(NSNotification notification) {
      this.popUpOpening?.Invoke();
    }

    public override void SelectionChanged(NSNotification notification) {
      this.selectionChange?.Invoke();
    }
  }

  public class ComboDataSource : NSComboBoxDataSource {
    private readonly System.Collections.Generic.List<PromptLabels> items;
    public ComboDataSource(System.Collections.Generic.List<PromptLabels> a) {
      this.items = a;
    }

    public override nint ItemCount(NSComboBox a) {
      return this.items.Count;
    }

    /// <summary>
    /// Matches on primary text, the displayed string, and returns -1 when no entry matches.
    /// </summary>
    public override nint IndexOfItem(NSComboBox a, string text) {
      return this.items.FindIndex(c => c.GetPrimaryText() == text);
    }
    public override NSObject ObjectValueForItem(NSComboBox a, nint index) {
      // No selection (index -1) shows as an empty string, and a null primary text also becomes
      // empty.
      if (index < 0) {
        return new NSString();
      }
      return new NSString(this.items[(int)index].GetPrimaryText() ?? "");
    }
  }
}
