using System;
using ZenvoVo.Phoenix;

namespace PhoenixTools.ViewModels
{
    /// <summary>
    /// ViewModel for the IncrementalPayoutProtocolConfig
    /// </summary>
    class IncrementalPayoutViewModel : BaseViewModel
    {
        /// <summary>
        /// MaxPayout starts at 0, not DefaultValue, so DefaultValue must be assigned explicitly
        /// when a default is wanted.
        /// </summary>
        private int _maxPayout;

        /// <summary>
        /// Default Incremental payout value, should match PHX build
        /// </summary>
        public const int DefaultValue = 5;

        /// <summary>
        /// Max payout incremental value
        /// </summary>
        public Int32 MaxPayout
        {
            get { return _maxPayout; }
            set { SetProperty(ref _maxPayout, value); }
        }
    }
}
