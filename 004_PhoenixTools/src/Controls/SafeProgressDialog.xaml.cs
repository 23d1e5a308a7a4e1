/*
 * A progress child window whose title, message, exit button text, progress value, indeterminate
 * flag and exit button visibility are plain properties that raise PropertyChanged. The window
 * binds to itself because the constructor sets DataContext to the instance. Callers change these
 * properties while their work runs. The exit button handler closes the window and then raises
 * OnDialogClosed so the caller can react.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace PhoenixTools.Controls
{
    /// <summary>
    /// Interaction logic for SafeProgressDialog.xaml
    /// </summary>
    public partial class SafeProgressDialog : MahApps.Metro.SimpleChildWindow.ChildWindow, INotifyPropertyChanged
    {
        #region Private Variables

        private string _mTitle;
        private string _mMessage;
        private string _mExitButtonMessage;
        private double _mProgress;
        private bool _mIsIndeterminate;
        private bool _mShowExitButton;

        #endregion

        #region Constructor/Destructor

        public SafeProgressDialog()
        {
            InitializeComponent();
            // With the window as its own data context, the markup can bind directly to
            // WindowTitle, Message, Progress and the other properties declared here.
            DataContext = this;
            
        }
        #endregion

        public event EventHandler OnDialogClosed;
        protected void RaiseDialogClosed()
        {
            var handler = OnDialogClosed;
            // With no subscribers, the null-conditional call does nothing.
            handler?.Invoke( this, EventArgs.Empty );
        }

        #region Window Properties

        public string WindowTitle
        {
            get { return _mTitle; }
            set
            {
                _mTitle = value;
                NotifyPropertyChanged( "WindowTitle" );
            }
        }
        public string Message
        {
            get { return _mMessage; }
            set
            {
                _mMessage = value;
                NotifyPropertyChanged( "Message" );
            }
        }

        public string ExitButtonMessage
        {
            get { return _mExitButtonMessage; }
            set
            {
                _mExitButtonMessage = value;
                NotifyPropertyChanged("ExitButtonMessage");
            }
        }

        /// <summary>
        /// The value is stored and announced exactly as given; nothing here checks its range.
        /// </summary>
        public double Progress
        {
            get{ return _mProgress; }
            set
            {
                _mProgress = value;
                NotifyPropertyChanged("Progress");
            }
        }
        public bool IsIndeterminate
        {
            get { return _mIsIndeterminate; }
            set
            {
                _mIsIndeterminate = value;
                NotifyPropertyChanged("IsIndeterminate");
            }
        }


        /// <summary>
        /// The window is closed first and the event raised after, so OnDialogClosed handlers
        /// already see IsOpen as false.
        /// </summary>
        private void btnExit_Click( object sender, RoutedEventArgs e )
        {
           
            IsOpen = false;
            RaiseDialogClosed();

        }
        public bool ShowExitButton
        {
            get { return _mShowExitButton; }
            set
            {
                _mShowExitButton = value;
                NotifyPropertyChanged("ShowExitButton");
            }
            
        }
        
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Every setter calls this with its own name, even when the value is unchanged; the string
        /// must match the property name or bindings will not refresh.
        /// </summary>
        protected void NotifyPropertyChanged( string propertyName )
        {

            PropertyChangedEventHandler handler = PropertyChanged;
            handler?.Invoke( this, new PropertyChangedEventArgs( propertyName ) );
        }


    }
}
