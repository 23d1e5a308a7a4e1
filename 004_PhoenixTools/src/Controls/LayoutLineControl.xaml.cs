using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using ZenvoVo.Phoenix.GamingTicket;

namespace PhoenixTools.Controls;

/// <summary>
/// Editor of one line of a ticket layout: its text, font and line type. A line whose type is not
/// plain text is the ticket's data line; its preview shows the amount format the ticket uses.
/// </summary>
public partial class LayoutLineControl : UserControl, INotifyPropertyChanged
{
    private string _text = string.Empty;
    private GamingFontSizes _fontSize;
    private GamingFontHeights _fontHeight;
    private GamingTicketLineTypes _lineType = GamingTicketLineTypes.Text;
    private char _dataSymbol = '$';
    private byte _decimalPlaces;
    private byte _multiplier = 1;

    /// <summary>
    /// Creates the editor of line <paramref name="lineIndex"/> (1 is the first line).
    /// </summary>
    public LayoutLineControl(int lineIndex)
    {
        LineIndex = lineIndex;
        InitializeComponent();
    }

    /// <summary>
    /// Gets the font sizes a line can use.
    /// </summary>
    public static GamingFontSizes[] FontSizeOptions { get; } = Enum.GetValues(typeof(GamingFontSizes)).Cast<GamingFontSizes>().ToArray();

    /// <summary>
    /// Gets the font heights a line can use.
    /// </summary>
    public static GamingFontHeights[] FontHeightOptions { get; } = Enum.GetValues(typeof(GamingFontHeights)).Cast<GamingFontHeights>().ToArray();

    /// <summary>
    /// Gets the line types a line can have.
    /// </summary>
    public static GamingTicketLineTypes[] LineTypeOptions { get; } = Enum.GetValues(typeof(GamingTicketLineTypes)).Cast<GamingTicketLineTypes>().ToArray();

    /// <summary>
    /// Raised with <see cref="LineIndex"/> when this line becomes the data line.
    /// </summary>
    public event EventHandler<int> OnDataLineFormatSelected;

    /// <inheritdoc/>
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Gets the line's number on the ticket.
    /// </summary>
    public int LineIndex { get; }

    /// <summary>
    /// Gets or sets the line's text.
    /// </summary>
    public string Text
    {
        get => _text;
        set => Set(ref _text, value);
    }

    /// <summary>
    /// Gets or sets the line's font size.
    /// </summary>
    public GamingFontSizes LineFontSize
    {
        get => _fontSize;
        set => Set(ref _fontSize, value);
    }

    /// <summary>
    /// Gets or sets the line's font height.
    /// </summary>
    public GamingFontHeights LineFontHeight
    {
        get => _fontHeight;
        set => Set(ref _fontHeight, value);
    }

    /// <summary>
    /// Gets or sets the line's type; any type but text makes it the data line.
    /// </summary>
    public GamingTicketLineTypes LineType
    {
        get => _lineType;
        set
        {
            Set(ref _lineType, value);
            if (value != GamingTicketLineTypes.Text)
            {
                OnDataLineFormatSelected?.Invoke(this, LineIndex);
            }
        }
    }

    /// <summary>
    /// Gets or sets the ticket's currency symbol.
    /// </summary>
    public char DataSymbol
    {
        get => _dataSymbol;
        set => Set(ref _dataSymbol, value);
    }

    /// <summary>
    /// Gets or sets the ticket's number of decimal places.
    /// </summary>
    public byte DecimalPlaces
    {
        get => _decimalPlaces;
        set => Set(ref _decimalPlaces, value);
    }

    /// <summary>
    /// Gets or sets the ticket's currency multiplier.
    /// </summary>
    public byte Multiplier
    {
        get => _multiplier;
        set => Set(ref _multiplier, value);
    }

    /// <summary>
    /// Gets how the data line shows an amount of one unit; empty for a text line.
    /// </summary>
    public string Preview => LineType == GamingTicketLineTypes.Text
        ? string.Empty
        : DataSymbol + ((decimal)Multiplier).ToString("F" + DecimalPlaces, CultureInfo.InvariantCulture);

    /// <summary>
    /// Gets the line as the printer's ticket model holds it.
    /// </summary>
    public GamingTicketLine LineData => new(LineIndex, Text)
    {
        FontSize = LineFontSize,
        FontHeight = LineFontHeight,
        LineType = LineType,
    };

    /// <summary>
    /// Shows <paramref name="line"/> in the editor.
    /// </summary>
    public void ApplyLineData(GamingTicketLine line)
    {
        Text = line.Content;
        LineFontSize = line.FontSize;
        LineFontHeight = line.FontHeight;
        LineType = line.LineType;
    }

    /// <summary>
    /// Makes this line a plain text line.
    /// </summary>
    public void ClearDataLine()
    {
        LineType = GamingTicketLineTypes.Text;
    }

    private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
    {
        field = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Preview)));
    }
}
