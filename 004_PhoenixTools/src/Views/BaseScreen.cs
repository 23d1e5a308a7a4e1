using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using ZenvoVo.Dongle;
using ZenvoVo.Phoenix;
using Enum = System.Enum;

namespace PhoenixTools.Views;

/// <summary>
/// Base for the tool's tabs. It holds the current printer, the title and the toolbar flags, and it
/// passes reconnect and serial-suppression requests to whoever hosts the screen.
/// </summary>
public class BaseScreen : UserControl, INotifyPropertyChanged
{
    /// <summary>
    /// Raised when the view wants to signal reconnecting upon success
    /// </summary>
    public event EventHandler OnReconnectRequested;

    /// <summary>
    /// Raised whenever the view wants to signal that it's opening a new printer instance and that
    /// we want to ignore possible messages like topofform warnings.
    /// </summary>
    public event EventHandler<SerialSuppressionEvent> OnSupressSerialErrorsRequested;

    /// <summary>
    /// Set by Refresh, ApplyDefaults and ApplyOnScreenChanges, and null until one of them runs.
    /// Overrides that skip the base call must set it themselves.
    /// </summary>
    protected PhoenixPrinter MPrinter;

    protected void RaiseReconnectRequest()
    {
        // With no handler attached, the request is dropped silently.
        OnReconnectRequested?.Invoke(this, EventArgs.Empty);
    }

    protected void SuppressSerialErrors(SerialSuppressionEvent args)
    {
        OnSupressSerialErrorsRequested?.Invoke(this, args);
    }
    
    private string _mScreenTitle = "Name Me!";

    /// <summary>
    /// Asynchronously refreshes this screen's visual data.
    /// </summary>
    /// <param name="printer"></param>
    /// <returns></returns>
    public virtual async Task<ScreenActionResult> Refresh(PhoenixPrinter printer)
    {
        this.MPrinter = printer;
        // The default does no printer work and only reports NoAction after storing the printer.
        return await Task.Factory.StartNew(() => ScreenActionResult.NoAction);
    }
    
    /// <summary>
    /// Apply global defaults
    /// </summary>
    /// <param name="printer"></param>
    /// <returns></returns>
    public virtual async Task<ScreenActionResult> ApplyDefaults(PhoenixPrinter printer)
    {
        this.MPrinter = printer;
        return await Task.Factory.StartNew(() => ScreenActionResult.NoAction);
    }

    /// <summary>
    /// Applies the inputs made on this screen to the phoenix unit.
    /// </summary>
    /// <param name="printer"></param>
    /// <returns></returns>
    public virtual async Task<ScreenActionResult> ApplyOnScreenChanges(PhoenixPrinter printer)
    {
        this.MPrinter = printer;
        return await Task.Factory.StartNew(() => ScreenActionResult.NoAction);
    }

    #region properties
    public BaseScreen()
    {
        // Both lists start empty so callers can read them without null checks. An empty
        // SupportedModels means the screen applies to every model.
        SupportedModels = new List<PhoenixModels>();
        SupportedSpecials = new List<(Specials special, Revlev firstSupportedVersion)>();
    }


    public string ScreenTitle
    {
        get { return _mScreenTitle; }
        set
        {
            _mScreenTitle = value;
            NotifyPropertyChanged();
        }
    }    
    public virtual bool ShowApplyButton { get; protected set; }
    public virtual bool ShowDefaultButton { get; protected set; }
    public virtual bool ShowRefreshButton { get; protected set; }

    /// <summary>
    /// Sets the required permission level to use this tab. Defaults to basic (can access global tabs).
    /// </summary>
    public ToolsModes RequiredPermissionLevel
    {
        get
        {
            return ToolsModes.CustomerMode;
        }

        protected set
        {
            // The setter only validates. A value outside ToolsModes throws
            // InvalidEnumArgumentException.
            if (!Enum.IsDefined(typeof(ToolsModes), value))
            {
                throw new InvalidEnumArgumentException(nameof(value), (int)value, typeof(ToolsModes));
            }
        }
    }
    
    /// <summary>
    /// If empty, is supported on all.
    /// </summary>
    public IList<PhoenixModels> SupportedModels { get; protected set; }
    
    /// <summary>
    /// Screen support information of special models (C & R) and their first supported firmware revision.
    /// If set, screen is hidden when specified Revlev is not met.
    /// </summary>
    public IList<(Specials special, Revlev firstSupportedVersion)> SupportedSpecials { get; protected set; }
    
    public event PropertyChangedEventHandler PropertyChanged;

    protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    protected void DoOnUIThread(Action action)
    {
        // From a worker thread, Dispatcher.Invoke runs the action on the UI thread and blocks the
        // caller until it finishes.
        if (!Dispatcher.CheckAccess())
        {
            Dispatcher.Invoke(action);
            return;
        }

        action();
    }

    #endregion
}
