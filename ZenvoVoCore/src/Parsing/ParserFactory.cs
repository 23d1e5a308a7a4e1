using System;
using System.Collections.Generic;

namespace ZenvoVo.Core;

/// <summary>
/// Process-wide registry of which parser reads which model. The core registers the parsers of its
/// own reply models; libraries register theirs (e.g. at their Init).
/// </summary>
public sealed class ParserFactory
{
    private readonly Dictionary<Type, Type> _parsers = new Dictionary<Type, Type>();

    private ParserFactory()
    {
        Register<PacketedString, PacketedStringParser>();
        Register<PacketedByte, PacketedByteParser>();
        Register<PacketedInteger, PacketedIntegerParser>();
        Register<ParseableReturnCode, ParseableReturnCodeParser>();
    }

    /// <summary>Gets the single instance.</summary>
    public static ParserFactory Instance { get; } = new ParserFactory();

    /// <summary>
    /// Registers <typeparamref name="TParser"/> for <typeparamref name="TModel"/>, replacing an
    /// earlier registration. A parser without a parameterless constructor may be registered; only
    /// <see cref="Create{T}"/> needs one.
    /// </summary>
    public void Register<TModel, TParser>() where TParser : BaseModelParser<TModel>
    {
        lock (_parsers)
        {
            _parsers[typeof(TModel)] = typeof(TParser);
        }
    }

    /// <summary>
    /// Creates a new parser for <typeparamref name="T"/>.
    /// </summary>
    /// <exception cref="InvalidOperationException">No parser is registered for the model.</exception>
    public BaseModelParser<T> Create<T>()
    {
        Type parser;
        lock (_parsers)
        {
            if (!_parsers.TryGetValue(typeof(T), out parser))
            {
                throw new InvalidOperationException($"No parser registered for {typeof(T).Name}");
            }
        }

        return (BaseModelParser<T>)Activator.CreateInstance(parser, true);
    }
}
