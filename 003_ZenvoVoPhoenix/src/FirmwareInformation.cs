/*
 * Holds a printer's reported identity, revision, error flags, paper sensor levels and print
 * settings in one object. Font, emphasis, size and underline settings are packed as flags in
 * CtrlReg, and justification is packed in the low two bits of CtrlReg1. The public bool and enum
 * properties read and rewrite those bits. BuildErrorString derives the error list and joined error
 * text from the fatal and non-fatal flag sets, and ToString renders everything as a plain-text
 * report.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using ZenvoVo.Core;

namespace ZenvoVo.Phoenix
{
    public class FirmwareInformation
    {
        /// <summary>
        /// Flag registers that the typed properties below decode and encode; the internal code can
        /// also set them directly.
        /// </summary>
        internal ControlReg CtrlReg;
        internal ControlReg1 CtrlReg1;

        private List<string> _mErrorList;

        /// <summary>
        /// A new instance starts marked invalid, with empty strings, no control flags and a default
        /// revision, so ToString works before any data is filled in.
        /// </summary>
        public FirmwareInformation()
        {
            CtrlReg = ControlReg.None;
            CtrlReg1 = (ControlReg1)0;
            CoreSerialNumber = string.Empty;
            ErrorString = string.Empty;
            Extra = string.Empty;
            RevLev = new Revlev();
            SerialNumber = string.Empty;
            SecurityNumber = new SecurityNumber(null, null);
            Summary = string.Empty;
            _mErrorList = new List<string>();
            IsValid = false;
        }

        public bool IsValid { get; set; }

        public ControlReg EscPosReg { get; internal set; }

        public DipSwitches DipSwitchState { get; internal set; }

        public FatalErrors FatalErrors { get; internal set; }

        public NonFatalErrors NonFatalErrors { get; internal set; }

        /// <summary>
        /// The getter checks FontD, then FontC, then FontB, so if several bits are set the later
        /// font wins, and FontA means none of the three is set.
        /// </summary>
        public EscPosFonts ActiveFont
        {
            get
            {
                if (CtrlReg.HasFlag(ControlReg.FontD))
                {
                    return EscPosFonts.FontD;
                }

                if (CtrlReg.HasFlag(ControlReg.FontC))
                {
                    return EscPosFonts.FontC;
                }

                if (CtrlReg.HasFlag(ControlReg.FontB))
                {
                    return EscPosFonts.FontB;
                }

                return EscPosFonts.FontA;
            }
            set
            {
                // All three font bits are cleared first, so setting a font never leaves a previous
                // one set. FontA adds no bit.
                CtrlReg = CtrlReg.Remove(ControlReg.FontB);
                CtrlReg = CtrlReg.Remove(ControlReg.FontC);
                CtrlReg = CtrlReg.Remove(ControlReg.FontD);
                switch (value)
                {
                    case EscPosFonts.FontB:
                        CtrlReg = CtrlReg.Add(ControlReg.FontB);
                        break;

                    case EscPosFonts.FontC:
                        CtrlReg = CtrlReg.Add(ControlReg.FontC);
                        break;

                    case EscPosFonts.FontD:
                        CtrlReg = CtrlReg.Add(ControlReg.FontD);
                        break;
                }
            }
        }

        public bool IsBoldEnabled
        {
            get
            {
                return CtrlReg.HasFlag(ControlReg.Emphasis);
            }
            set
            {
                // Add and Remove return the updated register, so the result must be assigned back
                // to CtrlReg for the change to take effect.
                CtrlReg = (value ? CtrlReg.Add(ControlReg.Emphasis) : CtrlReg.Remove(ControlReg.Emphasis));
            }
        }

        public bool IsDoubleHeightMode
        {
            get
            {
                return CtrlReg.HasFlag(ControlReg.DoubleHeight);
            }
            set
            {
                CtrlReg = (value ? CtrlReg.Add(ControlReg.DoubleHeight) : CtrlReg.Remove(ControlReg.DoubleHeight));
            }
        }

        public bool IsDoubleWidthMode
        {
            get
            {
                return CtrlReg.HasFlag(ControlReg.DoubleWidth);
            }
            set
            {
                CtrlReg = (value ? CtrlReg.Add(ControlReg.DoubleWidth) : CtrlReg.Remove(ControlReg.DoubleWidth));
            }
        }

        public bool IsUnderlineMode
        {
            get
            {
                return CtrlReg.HasFlag(ControlReg.Underline);
            }
            set
            {
                CtrlReg = (value ? CtrlReg.Add(ControlReg.Underline) : CtrlReg.Remove(ControlReg.Underline));
            }
        }

        public byte NoPaperLevel { get; internal set; }

        public byte LowPaperLevel { get; internal set; }

        public PhoenixModels Model { get; internal set; }

        /// <summary>
        /// Returns a read-only view of the current list. BuildErrorString replaces the underlying
        /// list, so a view fetched earlier keeps showing the old errors.
        /// </summary>
        public IList<string> ErrorList => _mErrorList.AsReadOnly();

        public string ErrorString { get; internal set; }

        public Revlev RevLev { get; internal set; }

        public string SerialNumber { get; internal set; }

        public SecurityNumber SecurityNumber { get; internal set; }

        public string Summary { get; internal set; }

        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();

            // The report is stamped with the local time at the moment ToString is called, not the
            // time the data was read.
            stringBuilder.AppendFormat("Date: {0:MM/dd/yyyy h:mm:ss tt}", System.DateTime.Now).AppendLine();
            stringBuilder.AppendFormat("Serial#: {0}", SerialNumber).AppendLine();
            stringBuilder.AppendFormat("Core SN#: {0}", CoreSerialNumber).AppendLine();
            stringBuilder.AppendFormat("Model: {0}", Model.GetEnumName()).AppendLine();
            stringBuilder.AppendFormat("Revlev: {0}", RevLev).AppendLine();
            stringBuilder.AppendFormat("Extra: {0}", Extra).AppendLine();
            stringBuilder.AppendFormat("Summary: {0}", Summary).AppendLine();

            // The Errors section appears only when ErrorString is non-empty.
            if (!string.IsNullOrEmpty(ErrorString))
            {
                stringBuilder.AppendLine();
                stringBuilder.AppendLine("Errors");
                stringBuilder.AppendLine(ErrorString);
            }

            stringBuilder.AppendLine();
            stringBuilder.AppendLine("Configuration");
            stringBuilder.AppendFormat("Font: {0}", ActiveFont.GetEnumName()).AppendLine();
            stringBuilder.AppendFormat("Bold: {0}", IsBoldEnabled).AppendLine();
            stringBuilder.AppendFormat("Underline: {0}", IsUnderlineMode).AppendLine();
            stringBuilder.AppendFormat("2x Height: {0}", IsDoubleHeightMode).AppendLine();
            stringBuilder.AppendFormat("2x Width: {0}", IsDoubleWidthMode).AppendLine();
            stringBuilder.AppendFormat("Justification: {0}", Justification.GetEnumName()).AppendLine();

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Collects the names of all set fatal flags and then all set non-fatal flags. The list is
        /// stored for ErrorList, and ErrorString becomes the names joined by commas; with no flags,
        /// both are empty.
        /// </summary>
        internal void BuildErrorString()
        {
            List<string> list = (from x in FatalErrors.GetFlags()
                                 select x.GetEnumName()).ToList();
            list.AddRange((from x in NonFatalErrors.GetFlags()
                           select x.GetEnumName()).ToList());
            _mErrorList = new List<string>(list);
            ErrorString = string.Join(", ", list);
        }

        internal EscPosJustifications Justification
        {
            get
            {
                // Reads only the two low bits: 1 is Center, 2 is Right, and both 0 and 3 fall back
                // to Left.
                int num = (byte)CtrlReg1 & 3;
                switch (num)
                {
                    case 1:
                        return EscPosJustifications.Center;

                    case 2:
                        return EscPosJustifications.Right;

                    default:
                        return EscPosJustifications.Left;
                }
            }
            set
            {
                // Both justification flags are cleared before one is added, so Left leaves both
                // clear.
                CtrlReg1 = CtrlReg1.Remove(ControlReg1.Justified0);
                CtrlReg1 = CtrlReg1.Remove(ControlReg1.Justified1);
                switch (value)
                {
                    case EscPosJustifications.Center:
                        CtrlReg1 = CtrlReg1.Add(ControlReg1.Justified0);
                        break;

                    case EscPosJustifications.Right:
                        CtrlReg1 = CtrlReg1.Add(ControlReg1.Justified1);
                        break;
                }
            }
        }

        /// <summary>
        /// The JsonIgnore properties are left out of JSON output and are not filled from JSON
        /// input.
        /// </summary>
        [JsonIgnore]
        public string CoreSerialNumber { get; internal set; }

        [JsonIgnore]
        public string Extra { get; internal set; }

        [JsonIgnore]
        public bool IsCoreSn { get; internal set; }

        [JsonIgnore]
        public bool IsValidSn { get; internal set; }
    }
}
