/*
 * Edits the layout of one gaming ticket type: ten line controls plus ticket-wide settings for the
 * enabled flag, currency symbol, decimal places and multiplier. Whenever a ticket-wide setting is
 * set, it is copied into every line control. Choosing the data line format on one line clears it
 * on all the others. GenerateTicketModel feeds these settings and each line's LineData into a
 * builder to produce a ticket model. ApplyTicketModel does the reverse, replacing out-of-range
 * settings with defaults, and the static lists supply the choices offered for multiplier, decimal
 * places and symbol.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using NLog;
using Newtonsoft.Json;
using ZenvoVo.Phoenix.GamingTicket;

namespace PhoenixTools.Controls
{
    /// <summary>
    /// Interaction logic for TicketLayoutEditorControl.xaml
    /// </summary>
    public partial class TicketLayoutEditorControl : UserControl, INotifyPropertyChanged
    {
        #region Public Properties

        public static ObservableCollection<byte> MultiplierOptions { get; set; }
        public static ObservableCollection<byte> DecimalPlacesOptions { get; set; }
        public static ObservableCollection<char> DataSymbolOptions { get; set; }

        #endregion Public Properties

        #region Private Variables

        protected static Logger logger;
        private bool      _mIsTicketEnabled;
        private byte      _mDecimalPlaces;
        private char      _mDataSymbol;
        private byte      _mDataMultiplier;
        private GamingTicketTypes _mTicketType;

        #endregion

        #region Constructor

        /// <summary>
        /// Fills the option lists once, shared by all instances: multipliers 1 to 254, decimal
        /// places 0 to 2, and the 95 printable ASCII characters from space to tilde. The multiplier
        /// loop stops before 255, so its byte counter never wraps around.
        /// </summary>
        static TicketLayoutEditorControl()
        {
            logger = LogManager.GetCurrentClassLogger();

            MultiplierOptions = new ObservableCollection<byte>();
            for (byte i = 1; i < 255; i++)
            {
                MultiplierOptions.Add(i);
            }

            DecimalPlacesOptions = new ObservableCollection<byte>();
            for (byte i = 0; i < 3; i++)
            {
                DecimalPlacesOptions.Add(i);
            }

            DataSymbolOptions = new ObservableCollection<char>();
            for (char i = ' '; i <= '~'; i++)
            {
                DataSymbolOptions.Add(i);
            }
        }

        public TicketLayoutEditorControl( GamingTicketTypes ticketType )
        {
            InitializeComponent();
            DataContext = this;
            // TicketLines must exist before the setters below run, because each of those setters
            // loops over it.
            TicketLines = new ObservableCollection<LayoutLineControl>();
            for (int i = 1; i <= 10; i++)
            {
                // Each line gets its number, 1 to 10, and is subscribed so that choosing a data
                // format on it clears the other lines.
                LayoutLineControl llc = new LayoutLineControl(i);
                llc.OnDataLineFormatSelected += llc_OnDataLineFormatSelected;
                TicketLines.Add( llc );
            }

            // These defaults are set after the lines exist, so every line also receives symbol
            // '$', zero decimal places and multiplier 1.
            TicketType      = ticketType;
            IsTicketEnabled = true;
            DataSymbol      = '$';
            DecimalPlaces   = 0;
            DataMultiplier  = 1;
        }

        #endregion

        #region Events

        public event EventHandler<int> OnTestPrintRequested;

        #endregion
        #region Public Methods

        /// <summary>
        /// Line count and line info both come from TicketLines, so the model gets one line entry
        /// per control.
        /// </summary>
        public GamingTicketModel GenerateTicketModel()
        {
            var ticket = new GamingTicketBuilder( TicketType );
            ticket.SetCurrencyMultiplier( DataMultiplier );
            ticket.SetCurrencySymbol( DataSymbol );
            ticket.SetDecimalPlace( DecimalPlaces );
            ticket.SetEnabled( IsTicketEnabled );
            ticket.SetLineCount( TicketLines.Count );
            ticket.SetLineInfo( TicketLines.Select( x => x.LineData ).ToList() );
            return ticket.Build();

        }

        internal void ApplyTicketModel( GamingTicketModel model )
        {
            // Zip pairs model lines with controls in order and stops at the shorter sequence.
            // Extra model lines are ignored, and extra controls keep their current data.
            foreach( var pair in model.Lines.Zip( TicketLines, ( line, control ) => new Tuple<GamingTicketLine, LayoutLineControl>( line, control ) ) )
                pair.Item2.ApplyLineData( pair.Item1 );

            IsTicketEnabled = model.Enabled;
          
            // Multipliers above 255 do not fit a byte and fall back to 1. Like the two lines
            // below, this goes through a setter, so the corrected value is also pushed to every
            // line after the line data above.
            DataMultiplier = (byte)( model.CurrencyMultiplier <= byte.MaxValue ? model.CurrencyMultiplier : 1 ); // Set a sane value if the value is invalid
            // Symbols outside space to tilde, the range offered in DataSymbolOptions, fall back to
            // '$'.
            DataSymbol = model.CurrencySymbol < ' ' || model.CurrencySymbol > '~' ? '$' : model.CurrencySymbol;
            // Decimal places above 2, beyond the range in DecimalPlacesOptions, fall back to 0.
            DecimalPlaces = (byte)( model.DecimalPlace <= 2 ? model.DecimalPlace : 0 );
        }


        #endregion

        #region Properties
        public ObservableCollection<LayoutLineControl> TicketLines { get; set; }
        public GamingTicketTypes TicketType
        {
            get { return _mTicketType; }
            set
            {
                _mTicketType = value;
                NotifyPropertyChanged("TicketType");
            }
        }
        public bool IsTicketEnabled
        {
            get { return _mIsTicketEnabled; }
            set
            {
                _mIsTicketEnabled = value;
                NotifyPropertyChanged("IsTicketEnabled");
            }
        }
        public byte DecimalPlaces
        {
            get { return _mDecimalPlaces; }
            set
            {
                _mDecimalPlaces = value;
                NotifyPropertyChanged("DecimalPlaces");
                // Copies the value to every line so all lines format with the same decimal places;
                // DataSymbol and DataMultiplier do the same.
                foreach (LayoutLineControl llc in TicketLines)
                {
                    llc.DecimalPlaces = value;
                }
            }

        }
        public char DataSymbol
        {
            get { return _mDataSymbol; }
            set
            {
                _mDataSymbol = value;
                NotifyPropertyChanged("DataSymbol");
                foreach (LayoutLineControl llc in TicketLines)
                {
                    llc.DataSymbol = value;
                }
            }
        }

        public byte DataMultiplier
        {
            get { return _mDataMultiplier; }
            set
            {
                _mDataMultiplier = value;
                NotifyPropertyChanged("DataMultiplier");
                foreach (LayoutLineControl llc in TicketLines)
                {
                    llc.Multiplier = value;
                }
            }
        }

        #endregion Properties

        protected void RaiseTestPrintClicked()
        {
            EventHandler<int> handler = OnTestPrintRequested;
            // The ticket type is passed as its integer value so the listener can tell which ticket
            // to test print.
            handler?.Invoke( this, (int)_mTicketType );
        }

        void llc_OnDataLineFormatSelected(object sender, int e)
        {
            // e is the index of the line whose data format was just chosen. Clearing every other
            // line leaves that line as the only one holding the data line.
            foreach (LayoutLineControl llc in TicketLines.Where( l => l.LineIndex != e ))
            {
                llc.ClearDataLine();
            }
        }

        private void TestPrint_Click(object sender, RoutedEventArgs e)
        {
            RaiseTestPrintClicked();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged( string propertyName )
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            handler?.Invoke( this, new PropertyChangedEventArgs( propertyName ) );
        }
    }
}
