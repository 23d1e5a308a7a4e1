namespace ZenvoVo.Phoenix.Internal
{
    using ZenvoVo.Core;

    /// <summary>
    /// Class StatusRegister.
    /// </summary>
    internal class StatusRegister : IParseable
    {
        /// <summary>
        /// Gets or sets the state of the dip switch.
        /// </summary>
        /// <value>The state of the dip switch.</value>
        public DipSwitches DipSwitchState { get; set; }

        /// <summary>
        /// Gets or sets the non fatal error.
        /// </summary>
        /// <value>The non fatal error.</value>
        public NonFatalErrors NonFatalError { get; set; }

        /// <summary>
        /// Gets or sets the fatal error.
        /// </summary>
        /// <value>The fatal error.</value>
        public FatalErrors FatalError { get; set; }

        /// <summary>
        /// Gets or sets the ESC/POS control register.
        /// </summary>
        /// <value>The ESC/POS control register.</value>
        public ControlReg EscPosReg { get; set; }

        /// <summary>
        /// Serializes this <see cref="StatusRegister"/> instance.
        /// </summary>
        /// <returns>System.Byte[].</returns>
        public byte[] Serialize()
        {
            return new[]
                       {
                           (byte)~DipSwitchState,
                           (byte)NonFatalError,
                           (byte)FatalError,
                           (byte)EscPosReg
                       };
        }

    }

    internal class StatusRegisterParser : BaseModelParser<StatusRegister>
    {
        public override StatusRegister Parse(byte[] data)
        {
            // The status block is exactly four bytes; any other length gives null.
            if (data == null || data.Length != 4)
            {
                return null;
            }

            var reg = new StatusRegister()
                        {
                            DipSwitchState = (DipSwitches)(~data[0] & 0xF),
                            NonFatalError = (NonFatalErrors)data[1],
                            FatalError = (FatalErrors)data[2],
                            EscPosReg = (ControlReg)data[3]
                        };

            return reg;
        }
    }
}
