/*
 * Routes key events from a control to its ancestors that implement IBubbleEvent, with static
 * handlers as a fallback. Event_KeyDown moves focus itself for Tab through the nearest ITabOrder
 * host and passes other keys to BubbleKeyDown, which climbs the ancestor chain; key-up and
 * key-press reach only the nearest such ancestor. ProcessCmdKey feeds command keys in as key-down
 * events. A shared 500 ms timer raises ShowFocus after Tab or modifier keys and later clears it,
 * repainting the focused control.
 */
using System;
using System.Windows.Forms;

namespace Valnelix.UI
{
  public static class BubbleEvent
  {
    private static event KeyEventHandler onKeyDown;
    private static event KeyEventHandler onKeyUp;
    private static event KeyPressEventHandler onKeyPress;
    private static Keys _keyData;

    public static Keys LastKeyData
    {
      get
      {
        return _keyData;
      }
    }

    public static Keys SpecialKeys
    {
      get
      {
        // Keeps only the modifier bits, so Ctrl+Shift+A gives Control | Shift.
        return _keyData & (Keys.Shift | Keys.Control | Keys.Alt);
      }
    }

    /// <summary>
    /// Searches ancestors only, starting at the parent, so ctrl itself is never returned even if it
    /// implements IBubbleEvent; a null ctrl or no match gives null.
    /// </summary>
    public static Control GetBubblingParent(Control ctrl)
    {
      if (ctrl != null)
      {
        ctrl = ctrl.Parent;
        while (ctrl != null)
        {
          if (ctrl is IBubbleEvent)
            return ctrl;

          ctrl = ctrl.Parent;
        }
      }
      return null;
    }

    public static void AddTopKeyDownHandler(Control ctrl, KeyEventHandler handler)
    {
      // The handler goes to the nearest bubbling ancestor; only a control with none falls back to
      // the process-wide static event.
      ctrl = GetBubblingParent(ctrl);

      if (ctrl != null)
        ((IBubbleEvent)ctrl).AddTopKeyDownHandler(handler);
      else
        onKeyDown += handler;
    }

    public static void AddTopKeyUpHandler(Control ctrl, KeyEventHandler handler)
    {
      ctrl = GetBubblingParent(ctrl);

      if (ctrl != null)
        ((IBubbleEvent)ctrl).AddTopKeyUpHandler(handler);
      else
        onKeyUp += handler;
    }

    public static void AddTopKeyPressHandler(Control ctrl, KeyPressEventHandler handler)
    {
      ctrl = GetBubblingParent(ctrl);

      if (ctrl != null)
        ((IBubbleEvent)ctrl).AddTopKeyPressHandler(handler);
      else
        onKeyPress += handler;
    }

    private static Timer _tmFocus = null;
    private static bool _showFocus = false;

    public static bool ShowFocus
    {
      get
      {
        return _showFocus;
      }
    }

    /// <summary>
    /// Each call pushes the next tick back to 500 ms from now; only a call made while ShowFocus is
    /// false sets it and repaints the focused control.
    /// </summary>
    private static void StartFocusTimer()
    {
      try
      {
        if (_tmFocus == null)
        {
          _tmFocus = new Timer();
          _tmFocus.Tick += new EventHandler(_tmFocus_Tick);
        }

        _tmFocus.Stop();
        _tmFocus.Interval = 500;
        _tmFocus.Start();

        if (_showFocus == false)
          if (TabOrder.FocusedControl != null)
          {
            _showFocus = true;
            TabOrder.FocusedControl.Refresh();
          }
      }
      catch
      { }
    }

    /// <summary>
    /// Clears ShowFocus and repaints the focused control; off that control's thread it re-posts
    /// itself through BeginInvoke.
    /// </summary>
    static void _tmFocus_Tick(object sender, EventArgs e)
    {
      try
      {
        _showFocus = false;
        if (TabOrder.FocusedControl != null)
          if (TabOrder.FocusedControl.InvokeRequired)
            TabOrder.FocusedControl.BeginInvoke(new EventHandler(_tmFocus_Tick), sender, e);
          else
            TabOrder.FocusedControl.Refresh();
      }
      catch
      { }
    }

    public static void Event_KeyDown(Control ctrl, KeyEventArgs e)
    {
      _keyData = e.KeyData;

      switch (_keyData & Keys.KeyCode)
      {
        case Keys.Tab:
          StartFocusTimer();

          // Tab with Control or Alt is not navigation and is bubbled like any other key; plain Tab
          // and Shift+Tab fall through.
          if ((e.Modifiers & ~Keys.Shift) != Keys.None)
          {
            BubbleKeyDown(ctrl, e);
            break;
          }

          Control newFocus, host = TabOrder.IsHost(ctrl) ? ctrl : TabOrder.GetHost(TabOrder.FocusedControl);

          // Navigation starts from the focused control rather than the control that raised the
          // event, as long as the host contains it.
          if (host != null && host.Contains(TabOrder.FocusedControl))
            ctrl = TabOrder.FocusedControl;

          if (host == null)
          {
            BubbleKeyDown(ctrl, e);
            break;
          }

          newFocus = e.Modifiers == Keys.Shift ? ((ITabOrder)host).GetTabOrder().GetPrevInTabOrder(ctrl) : ((ITabOrder)host).GetTabOrder().GetNextInTabOrder(ctrl);

          if (newFocus != null)
            newFocus.Focus();

          // Marked handled even when no neighbour is found, so the Tab goes no further.
          e.Handled = true;
          break;

        case Keys.D1:
        default:
          BubbleKeyDown(ctrl, e);
          break;
      }
    }

    private static void BubbleKeyDown(Control ctrl, KeyEventArgs e)
    {
      if ((e.Modifiers & (Keys.Shift|Keys.Control|Keys.Alt)) != Keys.None)
        StartFocusTimer();

      ExtraKeyEventArgs ee = ExtraKeyEventArgs.GetEventData(e);

      // Unlike key-up and key-press, this starts at ctrl itself when it implements IBubbleEvent,
      // and climbs until the args are handled or ignored. Busy is set around each call so nested
      // lookups of the same args read Ignore as true.
      for (IBubbleEvent bubble = ctrl is IBubbleEvent ? (IBubbleEvent) ctrl : (IBubbleEvent) GetBubblingParent(ctrl); bubble != null && !ee.Ignore && !ee.Handled; bubble = (IBubbleEvent) GetBubblingParent((Control) bubble))
      {
        ee.Busy = true;
        bubble.Bubble_KeyDown(e);
        ee.Busy = false;
      }

      if (onKeyDown != null && !ee.Ignore)
      {
        ee.Busy = true;
        onKeyDown(ctrl, e);
        ee.Busy = false;
      }
    }

    public static void Event_KeyUp(Control ctrl, KeyEventArgs e)
    {
      _keyData = e.KeyData;

      if (e.Handled)
        return;

      ExtraKeyEventArgs ee = ExtraKeyEventArgs.GetEventData(e);

      // Only the nearest ancestor is called and nothing here climbs further; the static handlers
      // run instead when there is none or the args are ignored.
      IBubbleEvent bubble = (IBubbleEvent) GetBubblingParent(ctrl);
      if (bubble != null && !ee.Ignore)
        bubble.Bubble_KeyUp(e);
      else
        if (onKeyUp != null)
          onKeyUp(ctrl, e);
    }

    public static void Event_KeyPress(Control ctrl, KeyPressEventArgs e)
    {
      if (e.Handled)
        return;

      ExtraKeyEventArgs ee = ExtraKeyEventArgs.GetEventData(e);

      IBubbleEvent bubble = (IBubbleEvent) GetBubblingParent(ctrl);
      if (bubble != null && !ee.Ignore)
        bubble.Bubble_KeyPress(e);
      else
        if (onKeyPress != null)
          onKeyPress(ctrl, e);
    }

    public static bool ProcessCmdKey(Control ctl, ref Message msg, Keys keyData)
    {
      KeyEventArgs e;

      switch (msg.Msg)
      {
        // WM_KEYDOWN and WM_SYSKEYDOWN (Alt keys) are treated alike; returning true tells Windows
        // Forms the key was consumed.
        case 0x100:
          e = new KeyEventArgs(keyData);
          Event_KeyDown(ctl, e);
          if (e.Handled)
            return true;
          break;

        case 0x104:
          e = new KeyEventArgs(keyData);
          Event_KeyDown(ctl, e);
          if (e.Handled)
            return true;
          break;
      }
      return false;
    }
  }
}
