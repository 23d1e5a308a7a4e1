/*
 * Checks that LogProvider loggers write through NLog, using a memory target that records logger
 * name, level, formatted message and exception message, and then clears the global configuration
 * so later tests do not log into it.
 */
using System;
using NLog.Config;
using NLog.Targets;
using Xunit;
using ZenvoVo.Core.Logging;

namespace ZenvoVo.Tests.Core;

public class CoreTests
{
    [Fact]
    public void Logger_WritesFormattedMessagesThroughNLog()
    {
        var target = new MemoryTarget { Layout = "${logger}|${level}|${message}|${exception:format=message}" };
        var config = new LoggingConfiguration();
        config.AddRuleForAllLevels(target);
        NLog.LogManager.Configuration = config;
        try
        {
            // The {0} placeholder is filled from the trailing argument, and the exception's
            // message ends up in the last layout field.
            LogProvider.For<CoreTests>().ErrorException("port {0} failed", new InvalidOperationException("boom"), "COM3");
            // With no arguments the braces stay literal, and the logger takes the calling class's
            // name.
            LogProvider.GetCurrentClassLogger().Info("literal {braces}");

            Assert.Equal(new[]
            {
                "ZenvoVo.Tests.Core.CoreTests|Error|port COM3 failed|boom",
                "ZenvoVo.Tests.Core.CoreTests|Info|literal {braces}|"
            }, target.Logs);
        }
        finally
        {
            NLog.LogManager.Configuration = null;
        }
    }
}
