/*
 * Lets the user pick a date and time, either kept in step with the current time in a selected zone
 * or set by hand, and passes it to HandleActionClick. A one-second timer refreshes Date from the
 * selected zone while synchronization is on. Any Date change not made by that refresh turns
 * synchronization off.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using MahApps.Metro.Controls;
using MahApps.Metro.SimpleChildWindow;

namespace PhoenixTools.Controls;

public partial class CustomRTCControl : ChildWindow, INotifyPropertyChanged
{
    /// <summary>
    /// Filled from the first four lines of the embedded resource, one serialized zone per line.
    /// Dropdown indices 1 to 5 map onto these entries.
    /// </summary>
    private readonly TimeZoneInfo[] _timeZones = new TimeZoneInfo[4];
    private readonly DispatcherTimer _timer;

    private bool _synchronizeDate;
    private TimeZoneInfo _selectedTimeZone = TimeZoneInfo.Local;
    /// <summary>
    /// Set just before SetDateFromTimeZone assigns Date, so the Date setter can tell its own
    /// refresh apart from an edit made through the binding.
    /// </summary>
    private bool _dateSetByTimeZone;
    private bool _respectDaylightSavings;
    private DateTime? _date;

    private string _actionText = "Call ActionText = \"Your String\"";
    private string _actionButtonToolTip = "Click to apply";

    public CustomRTCControl()
    {
        InitializeComponent();

        using (var stream = ApplicationInformation.GetResourceStream(@"Resources.time_zones.txt"))
        {
            using var reader = new StreamReader(stream);
            for (var i = 0; i < _timeZones.Length; i++)
            {
                _timeZones[i] = TimeZoneInfo.FromSerializedString(reader.ReadLine());
            }
        }

        SelectedDateTime.Loaded += (_, _) =>
        {
            // Synchronization starts only once the picker has loaded, so earlier ticks leave Date
            // unchanged.
            _synchronizeDate = true;
        };

        _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        _timer.Tick += (_, _) =>
        {
            if (!_synchronizeDate) return;
            SetDateFromTimeZone();
        };

        _timer.Start();
        // However the window closes, the timer stops, so it no longer ticks or holds the window.
        Closing += (_, _) => _timer.Stop();

        DataContext = this;
    }


    /// <summary>
    /// The positions of these names must match the indices handled in DetermineTimeZone.
    /// </summary>
    public List<string> TimeZones { get; } =
    [
        "Local Time",
        "Pacific Daylight Time",
        "Mountain Standard Time",
        "Mountain Daylight Time",
        "Central Daylight Time",
        "Eastern Daylight Time"
    ];

    public ProcessInput HandleActionClick { get; set; }

    public DateTime? Date
    {
        get => _date;
        set
        {
            // A refresh from SetDateFromTimeZone keeps synchronization on and clears the flag. Any
            // other assignment, such as the user picking a date, stops the timer-driven refresh.
            if (_dateSetByTimeZone)
            {
                _synchronizeDate = true;
                _dateSetByTimeZone = false;
            }
            else
            {
                _synchronizeDate = false;
            }

            _date = value;
            NotifyPropertyChanged("Date");
        }
    }

    public string ActionText
    {
        get => _actionText;
        set
        {
            _actionText = value;
            NotifyPropertyChanged("ActionText");
        }
    }

    public string ActionButtonToolTip
    {
        get => _actionButtonToolTip;
        set
        {
            _actionButtonToolTip = value;
            NotifyPropertyChanged("ActionButtonToolTip");
        }
    }

    private void SplitButton_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (e.OriginalSource is not SplitButton) return;

        DetermineTimeZone();
    }

    private void TimeZoneDropDown_OnClick(object sender, RoutedEventArgs e)
    {
        DetermineTimeZone();
    }

    /// <summary>
    /// Index 0 and any unlisted index fall back to the local zone. Indices 2 and 3 share the second
    /// loaded zone: index 2 applies only its base offset, while index 3 also applies its adjustment
    /// rules.
    /// </summary>
    private void DetermineTimeZone()
    {
        _respectDaylightSavings = true;

        switch (TimeZoneDropDown.SelectedIndex)
        {
            case 1:
                _selectedTimeZone = _timeZones[0];
                break;
            case 2:
                _selectedTimeZone = _timeZones[1];
                _respectDaylightSavings = false;
                break;
            case 3:
                _selectedTimeZone = _timeZones[1];
                break;
            case 4:
                _selectedTimeZone = _timeZones[2];
                break;
            case 5:
                _selectedTimeZone = _timeZones[3];
                break;
            default:
                _selectedTimeZone = TimeZoneInfo.Local;
                break;
        }

        SetDateFromTimeZone();
    }

    private void SetDateFromTimeZone()
    {
        DateTime date;
        var utcNow = DateTime.UtcNow;

        if (_respectDaylightSavings)
        {
            date = TimeZoneInfo.ConvertTimeFromUtc(utcNow, _selectedTimeZone);
        }
        else
        {
            // For example, with a base offset of minus seven hours and UtcNow at 18:00, Date
            // becomes 11:00 whatever adjustment rule the zone has.
            date = utcNow + _selectedTimeZone.BaseUtcOffset;
        }

        _dateSetByTimeZone = true;
        Date               = date;
    }

    private void btn_action_Click(object sender, RoutedEventArgs e)
    {
        if (!Date.HasValue) return;

        // The timer is stopped first so no tick can change Date after it is read. If
        // synchronization is still on, the date is refreshed to the current moment just before it
        // is passed on.
        _timer.Stop();

        if (_synchronizeDate)
        {
            SetDateFromTimeZone();
        }

        var date = Date.Value;
        // HandleActionClick must be assigned before the button is used, because it is invoked
        // directly.
        HandleActionClick(date);

        Close();
    }

    #region INotifyProperty

    public event PropertyChangedEventHandler PropertyChanged;

    protected void NotifyPropertyChanged(string propertyName)
    {
        if (PropertyChanged != null)
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion

    public delegate void ProcessInput(DateTime input);
}
