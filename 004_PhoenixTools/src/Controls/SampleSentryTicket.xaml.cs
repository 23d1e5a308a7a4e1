/*
 * Builds a small sample of ticket lines, held as strings in LineText, that shows where a $100.00
 * cash amount would be found under each parsing mode. Five dependency properties select the mode
 * and its parameters. Setting any of them, from code or through a binding via its change callback,
 * stores the value and rebuilds the whole list. Render clears LineText and dispatches on Mode to
 * one of three render methods, and each appends at most five lines. Dispose clears the bindings on
 * all five properties.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using PhoenixTools.ViewModels;

namespace PhoenixTools.Controls
{
    /// <summary>
    /// Interaction logic for SampleSentryTicket.xaml.  This only replicates the cash winning portion of a gaming ticket for visual replication, it
    /// isn't fully formed.
    /// </summary>
    public partial class SampleSentryTicket : UserControl, IDisposable
    {
        /// <summary>
        /// Each change callback sends the new value back through the CLR setter, so a binding
        /// update also reaches RenderSet and triggers a rebuild. Setting the same value again there
        /// is not a change, so the callback does not fire a second time.
        /// </summary>
        public static readonly DependencyProperty LineNumberToParseOnProperty = DependencyProperty.Register(
            "LineNumberToParseOn", typeof( int ), typeof( SampleSentryTicket ), new UIPropertyMetadata( ( sender, e ) => { ( (SampleSentryTicket)sender ).LineNumberToParseOn = (int)e.NewValue; } ) );
        public static readonly DependencyProperty ModeProperty = DependencyProperty.Register( "Mode", typeof( SentryParsingMode ), typeof( SampleSentryTicket ), new UIPropertyMetadata( ( sender, e ) => { ( (SampleSentryTicket)sender ).Mode = (SentryParsingMode)e.NewValue; } ) );
        public static readonly DependencyProperty CaseSensitiveProperty = DependencyProperty.Register(
            "CaseSensitive", typeof( bool ), typeof( SampleSentryTicket ), new UIPropertyMetadata( ( sender, e ) => { ( (SampleSentryTicket)sender ).CaseSensitive = (bool)e.NewValue; } ) );
        public static readonly DependencyProperty NumberOfOccurrencesToSkipProperty = DependencyProperty.Register(
            "NumberOfOccurrencesToSkip", typeof( int ), typeof( SampleSentryTicket ), new UIPropertyMetadata( ( sender, e ) => { ( (SampleSentryTicket)sender ).NumberOfOccurrencesToSkip = (int)e.NewValue; } ) );
        public static readonly DependencyProperty KeywordProperty = DependencyProperty.Register(
            "Keyword", typeof( string ), typeof( SampleSentryTicket ), new UIPropertyMetadata( ( sender, e ) => ( (SampleSentryTicket)sender ).Keyword = (string)e.NewValue ) );


        public SampleSentryTicket()
        {
            InitializeComponent();
            // The list has to exist before the first Render, which clears it; that first render
            // uses the properties' default values.
            LineText = new ObservableCollection<string>();
            Render();
        }

        #region Rendering

        private void Render()
        {
            LineText.Clear();
            // A Mode outside these three values leaves LineText empty.
            switch ( Mode )
            {
                case SentryParsingMode.Default:
                    RenderDefault();
                    break;
                case SentryParsingMode.Skip:
                    RenderSkip( Keyword, NumberOfOccurrencesToSkip, CaseSensitive );
                    break;
                case SentryParsingMode.Exact:
                    RenderExact( LineNumberToParseOn );
                    break;
            }
        }

        #endregion Rendering

        #region Dependent Properties

        /// <summary>
        /// The same instance is cleared and refilled on each render, so bound views follow its
        /// Clear and Add notifications. This property raises no change notice of its own, so
        /// assigning a new collection would not reach existing bindings.
        /// </summary>
        public ObservableCollection<string> LineText { get; set; }

        public int LineNumberToParseOn
        {
            get { return (int)GetValue( LineNumberToParseOnProperty ); }
            set { RenderSet( LineNumberToParseOnProperty, value ); }
        }
        public SentryParsingMode Mode
        {
            get { return (SentryParsingMode)GetValue( ModeProperty ); }
            set { RenderSet( ModeProperty, value ); }
        }
        public bool CaseSensitive
        {
            get { return (bool)GetValue( CaseSensitiveProperty ); }
            set { RenderSet( CaseSensitiveProperty, value ); }
        }
        public int NumberOfOccurrencesToSkip
        {
            get { return (int)GetValue( NumberOfOccurrencesToSkipProperty ); }
            set { RenderSet( NumberOfOccurrencesToSkipProperty, value ); }
        }
        public string Keyword
        {
            get { return (string)GetValue( KeywordProperty ); }
            set { RenderSet( KeywordProperty, value ); }
        }

        #endregion Dependent Properties

        #region Render Methods

        /// <summary>
        /// Adds four blank lines and then the amount, five lines in all.
        /// </summary>
        private void RenderDefault()
        {
            for( int i = 0; i < 4; i++ )
                LineText.Add( string.Empty );

            LineText.Add( "Amount $100.00" );
        }
        /// <summary>
        /// When the match is not case sensitive, the keyword is shown in upper case. A null keyword
        /// stays null and appears as empty text in the lines.
        /// </summary>
        private void RenderSkip( string keyword, int skip, bool caseSensitive )
        {
            if( !caseSensitive )
                keyword = keyword?.ToUpper();

            // Below five skips, every skipped occurrence gets its own line. For example, skip 2
            // gives "(Occurrence #1) KEY", "(Occurrence #2) KEY" and "KEY $100.00". Zero or a
            // negative value gives only the amount line.
            if( skip < 5 )
            {
                for( int i = 1; i <= skip; i++ )
                    LineText.Add( $"(Occurrence #{i}) {keyword}" );

                LineText.Add( $"{keyword} $100.00" );
            }
            else
            {
                // Five or more skips are shortened to five lines. For skip 7 the middle line reads
                // "Occurrence #3 ... Occurrence #6", followed by occurrence 7 and the amount.
                LineText.Add( $"(Occurrence #1) {keyword}" );
                LineText.Add( $"(Occurrence #2) {keyword }" );
                LineText.Add( $"Occurrence #3 ... Occurrence #{skip - 1}" );
                LineText.Add( $"(Occurrence #{skip}) {keyword}" );
                LineText.Add( $"{keyword} $100.00" );   
            }
        }
        private void RenderExact( int line )
        {
            if( line < 5 )
            {
                int i, max;
                for( i = 1, max = line; i < max; i++ )
                    LineText.Add( $"(Line #{i})" );

                LineText.Add( $"(Line #{i}) $100.00" );
            }
            else
            {
                LineText.Add( $"(Line #1)" );
                LineText.Add( $"(Line #2)" );
                LineText.Add( $"Line #3 ... Line #{line - 2}" );
                LineText.Add( $"(Line #{line - 1})" );
                LineText.Add( $"(Line #{line}) $100.00" );
            }
        }

        #endregion

        #region Dependency Properties Callbacks

        /// <summary>
        /// Every property setter passes through here, so each single property change rebuilds the
        /// full list. Setting several properties in a row renders once per property.
        /// </summary>
        private void RenderSet( DependencyProperty prop, object value )
        {
            SetValue( prop, value );
            Render();
        }

        #endregion Dependency Property Callbacks

        #region IDisposable

        /// <summary>
        /// Removes any bindings on the five parsing properties so their sources stop driving this
        /// control; LineText keeps its current contents.
        /// </summary>
        public void Dispose()
        {
            BindingOperations.ClearBinding( this, LineNumberToParseOnProperty );
            BindingOperations.ClearBinding( this, ModeProperty );
            BindingOperations.ClearBinding( this, CaseSensitiveProperty );
            BindingOperations.ClearBinding( this, NumberOfOccurrencesToSkipProperty );
            BindingOperations.ClearBinding( this, KeywordProperty );
        }

        #endregion IDisposable
    }
}
