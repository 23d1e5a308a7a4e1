namespace ZenvoVo.Phoenix.GamingTicket
{
    using System.Collections.Generic;
    using System.Diagnostics;

    using ZenvoVo.Core;

    /// <summary>
    /// TicketLine
    /// </summary>
    [DebuggerDisplay("Content = {Content}")]
    public sealed class GamingTicketLine : IParseable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GamingTicketLine"/> class.
        /// </summary>
        public GamingTicketLine()
            : this(0, string.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GamingTicketLine"/> class.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="content">The content.</param>
        public GamingTicketLine(int index, string content)
        {
            this.LineNumber = index;
            this.Content = content;
            this.LineType = GamingTicketLineTypes.Text;
        }
 
        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>The type.</value>
        public GamingTicketTypes TicketType { get; set; }

        /// <summary>
        /// Gets or sets the index.
        /// </summary>
        /// <value>The index.</value>
        public int LineNumber { get; set; }

        /// <summary>
        /// Gets or sets the content.
        /// </summary>
        /// <value>The content.</value>
        public string Content { get; set; }

        /// <summary>
        /// Gets or sets the size of the font.
        /// </summary>
        /// <value>The size of the font.</value>
        public GamingFontSizes FontSize { get; set; }

        /// <summary>
        /// Gets or sets the height of the font.
        /// </summary>
        /// <value>The height of the font.</value>
        public GamingFontHeights FontHeight { get; set; }

        /// <summary>
        /// Gets or sets the type of the line.
        /// </summary>
        /// <value>The type of the line.</value>
        public GamingTicketLineTypes LineType { get; set; }

        /// <summary>
        /// A line-data command is as follows:
        /// Bytes:
        /// 1:  TicketType - 1
        /// 2:  LineIndex - 1
        /// 3:  Max Content-length
        /// 4+: Content (Left-right aligned inside the Max Content-length above)
        /// </summary>
        /// <returns>System.Byte[].</returns>
        public byte[] Serialize()
        {
            // Ticket type and line number go on the wire one lower, so line 1 is sent as 0.
            var data = new List<byte>() { (byte)((byte)this.TicketType - 1), (byte)(this.LineNumber - 1) };
            int length;
            // The maximum characters per line depends on font size: Small 42, Medium 24, Large 16.
            // Unknown sizes get the Small width.
            switch (this.FontSize)
            {
                case GamingFontSizes.Small:
                    length = 42;
                    break;
                case GamingFontSizes.Medium:
                    length = 24;
                    break;
                case GamingFontSizes.Large:
                    length = 16;
                    break;
                default:
                    length = 42;
                    break;
            }

            data.Add((byte)length);
            // Content is centred in the fixed width, so the packet's content part has a constant
            // size per font.
            var content = this.Content.Center(length).ToByteArray();
            data.AddRange(content);
            return data.ToArray();
        }
    }

    internal class GamingTicketLineParser : BaseModelParser<GamingTicketLine>
    {
        private readonly int _mIndex;

        private readonly GamingTicketModel _mModel;

        public GamingTicketLineParser(GamingTicketModel model, int index)
        {
            this._mModel = model;
            this._mIndex = index;
        }

        public override GamingTicketLine Parse(byte[] data)
        {
            if (data == null)
            {
                return null;
            }

            try
            {
                var line = new GamingTicketLine()
                                {
                                    LineNumber = this._mIndex,
                                    TicketType = this._mModel.TicketType,
                                    FontSize = (GamingFontSizes)data[0],
                                    FontHeight = (GamingFontHeights)data[1],
                                    LineType = (GamingTicketLineTypes)data[2],
                                    Content = data.Slice(4, data[3]).GetString()
                                };
                return line;
            }
            catch
            {
                return null;
            }
        }
    }
}
