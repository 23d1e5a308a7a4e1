using System;
using System.Runtime.Serialization;

namespace ZenvoVo.Phoenix
{
    /// <summary>
    /// The hour format byte of the printer clock: the clock holds 12-hour time and this byte says
    /// whether it is morning or afternoon.
    /// </summary>
    public enum RTCFormat : byte
    {
        /// <summary>
        /// Before noon.
        /// </summary>
        AM = 0,

        /// <summary>
        /// Noon or later; the stored hour is 12 less than the time of day.
        /// </summary>
        PM = 1
    }

    /// <summary>
    /// Serial baud rates; the value is the printer's wire code.
    /// </summary>
    public enum BaudRates : byte
    {
        /// <summary>
        /// 1200 baud.
        /// </summary>
        [EnumMember(Value = "1200")]
        B1200 = 0,

        /// <summary>
        /// 2400 baud.
        /// </summary>
        [EnumMember(Value = "2400")]
        B2400 = 1,

        /// <summary>
        /// 4800 baud.
        /// </summary>
        [EnumMember(Value = "4800")]
        B4800 = 2,

        /// <summary>
        /// 9600 baud.
        /// </summary>
        [EnumMember(Value = "9600")]
        B9600 = 3,

        /// <summary>
        /// 19200 baud.
        /// </summary>
        [EnumMember(Value = "19200")]
        B19200 = 4,

        /// <summary>
        /// 38400 baud.
        /// </summary>
        [EnumMember(Value = "38400")]
        B38400 = 5
    }

    /// <summary>
    /// Serial parities; the value is the printer's wire code.
    /// </summary>
    public enum Parities : byte
    {
        /// <summary>
        /// No parity.
        /// </summary>
        None = 0,

        /// <summary>
        /// Even parity.
        /// </summary>
        Even = 1,

        /// <summary>
        /// Odd parity.
        /// </summary>
        Odd = 2
    }

    /// <summary>
    /// The four DIP switches of the status register (a set bit is a switch that is on).
    /// </summary>
    [Flags]
    public enum DipSwitches : byte
    {
        /// <summary>
        /// All switches off.
        /// </summary>
        None = 0,

        /// <summary>
        /// Switch 1.
        /// </summary>
        [EnumMember(Value = "DIP 1")]
        Dip1 = 1,

        /// <summary>
        /// Switch 2.
        /// </summary>
        [EnumMember(Value = "DIP 2")]
        Dip2 = 2,

        /// <summary>
        /// Switch 3.
        /// </summary>
        [EnumMember(Value = "DIP 3")]
        Dip3 = 4,

        /// <summary>
        /// Switch 4.
        /// </summary>
        [EnumMember(Value = "DIP 4")]
        Dip4 = 8
    }

    /// <summary>
    /// Override of the DIP switch settings; the value is sent to the printer as it is (a cast
    /// byte for any other setting).
    /// </summary>
    public enum DipSwitchOverrides : byte
    {
        /// <summary>
        /// No override: the switches decide.
        /// </summary>
        None = 0
    }

    /// <summary>
    /// Fatal error bits of the status register (the printer cannot print); the bit meanings are the firmware's, so they are shown by number.
    /// </summary>
    [Flags]
    public enum FatalErrors : byte
    {
        /// <summary>
        /// No fatal error.
        /// </summary>
        None = 0,

        /// <summary>
        /// Bit 0.
        /// </summary>
        [EnumMember(Value = "Fatal error 1")]
        Fatal1 = 1,

        /// <summary>
        /// Bit 1.
        /// </summary>
        [EnumMember(Value = "Fatal error 2")]
        Fatal2 = 2,

        /// <summary>
        /// Bit 2.
        /// </summary>
        [EnumMember(Value = "Fatal error 3")]
        Fatal3 = 4,

        /// <summary>
        /// Bit 3.
        /// </summary>
        [EnumMember(Value = "Fatal error 4")]
        Fatal4 = 8,

        /// <summary>
        /// Bit 4.
        /// </summary>
        [EnumMember(Value = "Fatal error 5")]
        Fatal5 = 16,

        /// <summary>
        /// Bit 5.
        /// </summary>
        [EnumMember(Value = "Fatal error 6")]
        Fatal6 = 32,

        /// <summary>
        /// Bit 6.
        /// </summary>
        [EnumMember(Value = "Fatal error 7")]
        Fatal7 = 64,

        /// <summary>
        /// Bit 7.
        /// </summary>
        [EnumMember(Value = "Fatal error 8")]
        Fatal8 = 128
    }

    /// <summary>
    /// Non-fatal error bits of the status register (warnings); shown by number like <see cref="FatalErrors"/>.
    /// </summary>
    [Flags]
    public enum NonFatalErrors : byte
    {
        /// <summary>
        /// No warning.
        /// </summary>
        None = 0,

        /// <summary>
        /// Bit 0.
        /// </summary>
        [EnumMember(Value = "Warning 1")]
        Warning1 = 1,

        /// <summary>
        /// Bit 1.
        /// </summary>
        [EnumMember(Value = "Warning 2")]
        Warning2 = 2,

        /// <summary>
        /// Bit 2.
        /// </summary>
        [EnumMember(Value = "Warning 3")]
        Warning3 = 4,

        /// <summary>
        /// Bit 3.
        /// </summary>
        [EnumMember(Value = "Warning 4")]
        Warning4 = 8,

        /// <summary>
        /// Bit 4.
        /// </summary>
        [EnumMember(Value = "Warning 5")]
        Warning5 = 16,

        /// <summary>
        /// Bit 5.
        /// </summary>
        [EnumMember(Value = "Warning 6")]
        Warning6 = 32,

        /// <summary>
        /// Bit 6.
        /// </summary>
        [EnumMember(Value = "Warning 7")]
        Warning7 = 64,

        /// <summary>
        /// Bit 7.
        /// </summary>
        [EnumMember(Value = "Warning 8")]
        Warning8 = 128
    }

    /// <summary>
    /// The ESC/POS print mode register (bits as ESC ! n, with fonts C and D in the free bits 1 and 2).
    /// </summary>
    [Flags]
    public enum ControlReg : byte
    {
        /// <summary>
        /// Font A, no emphasis, normal size.
        /// </summary>
        None = 0,

        /// <summary>
        /// Font B.
        /// </summary>
        FontB = 1,

        /// <summary>
        /// Font C.
        /// </summary>
        FontC = 2,

        /// <summary>
        /// Font D.
        /// </summary>
        FontD = 4,

        /// <summary>
        /// Emphasised (bold).
        /// </summary>
        Emphasis = 8,

        /// <summary>
        /// Double height.
        /// </summary>
        DoubleHeight = 16,

        /// <summary>
        /// Double width.
        /// </summary>
        DoubleWidth = 32,

        /// <summary>
        /// Underlined.
        /// </summary>
        Underline = 128
    }

    /// <summary>
    /// The second ESC/POS register; its low two bits hold the justification.
    /// </summary>
    [Flags]
    public enum ControlReg1 : byte
    {
        /// <summary>
        /// Justification bit 0 (centre).
        /// </summary>
        Justified0 = 1,

        /// <summary>
        /// Justification bit 1 (right).
        /// </summary>
        Justified1 = 2
    }

    /// <summary>
    /// ESC/POS fonts.
    /// </summary>
    public enum EscPosFonts
    {
        /// <summary>
        /// Font A.
        /// </summary>
        FontA,

        /// <summary>
        /// Font B.
        /// </summary>
        FontB,

        /// <summary>
        /// Font C.
        /// </summary>
        FontC,

        /// <summary>
        /// Font D.
        /// </summary>
        FontD
    }

    /// <summary>
    /// ESC/POS justifications.
    /// </summary>
    public enum EscPosJustifications
    {
        /// <summary>
        /// Left.
        /// </summary>
        Left,

        /// <summary>
        /// Centred.
        /// </summary>
        Center,

        /// <summary>
        /// Right.
        /// </summary>
        Right
    }
}
