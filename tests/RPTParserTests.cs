/*
 * Appends lines to the report file that the parser watches, and checks that "Error in expression"
 * entries become typed script errors, raise the event and are logged, while text written before
 * monitoring began is ignored. The parser logs into a repository of its own through a
 * MemoryAppender. The finally block sets ExitMonitor, so the monitor loop ends even when a wait
 * fails. The parser reads asynchronously, so each append is followed by a wait.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using ScriptModule.ScriptErrors;
using Xunit;

namespace Tests
{
    public class RPTParserTests
    {
        /// <summary>Where RPTParser looks for the game's report file.</summary>
        public static string ReportFile
        {
            get
            {
                string folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                Directory.CreateDirectory(folder);
                return folder + "\\ArmA\\arma.RPT";
            }
        }

        [Fact]
        public void ErrorEntriesBecomeScriptErrorsAndAreLogged()
        {
            // This line is written before Begin, and the final assertion requires that it is never
            // logged.
            File.AppendAllText(ReportFile, "Earlier entry that the monitor skips\n");
            MemoryAppender log = new MemoryAppender();
            string repository = Guid.NewGuid().ToString();
            BasicConfigurator.Configure(log4net.LogManager.CreateRepository(repository), log);

            global::RPTParser.RPTParser parser = new global::RPTParser.RPTParser();
            parser.Logger = log4net.LogManager.GetLogger(repository, "RPT");
            // A short UpdateFrequency keeps the polling waits short.
            parser.UpdateFrequency = 50;
            List<global::RPTParser.RPTParser.RPTParsedErrorEventArgs> raised = new List<global::RPTParser.RPTParser.RPTParsedErrorEventArgs>();
            parser.RPTParsedErrorEvent += (sender, e) => raised.Add(e);
            parser.Begin();
            try
            {
                Wait.Until(() => parser.Monitoring, "the monitor");
                // The text inside the first <...> becomes the expression, the text inside the
                // second becomes the position, and the text after it becomes the description.
                File.AppendAllText(ReportFile, "Error in expression <a/0|#|> Error position: <|#|> Error Zero divisor\n");
                Wait.Until(() => parser.ScriptErrorCollection.Count == 1, "the first error");
                // An error after other lines of the same read is found too.
                File.AppendAllText(ReportFile, "Before the error\nError in expression <b c|#|> Error position: <|#|c> Error Missing ;\n");
                // The event follows the error's addition to the collection, so wait for the event.
                Wait.Until(() => raised.Count == 2, "the second error");
                // An error whose line starts a read of 1024 bytes and ends in the next is read whole,
                // and a line with the prefix but no <...> parts is logged as it is.
                File.AppendAllText(ReportFile, new string('i', 1023) + "\nError in expression <" + new string('x', 1100) + "|#|> Error position: <|#|> Error Zero divisor\nError in expression without parts\n");
                // The last line of the append is awaited, and the long error before it is checked
                // afterwards.
                Wait.Until(() => log.GetEvents().Any(e => e.RenderedMessage == "Error in expression without parts"), "the line without parts");
            }
            finally
            {
                parser.ExitMonitor = true;
            }

            // The collection keeps the order in which the errors appear in the file.
            ZeroDivisor zero = Assert.IsType<ZeroDivisor>(parser.ScriptErrorCollection[0]);
            Assert.Equal("a/0|#|", zero.Expression);
            Assert.Equal("|#|", zero.Position);
            Assert.Equal("Error Zero divisor", zero.Description);
            MissingSymbol missing = Assert.IsType<MissingSymbol>(parser.ScriptErrorCollection[1]);
            Assert.Equal(";", missing.Symbol);
            Assert.Equal("b c|#|", missing.Expression);
            Assert.Equal("|#|c", missing.Position);
            // Message is built from the symbol, while the event's Error keeps the raw text "Error
            // Missing ;".
            Assert.Equal("Missing symbol ;", missing.Message);

            // There are three events, so the line without parts raises none.
            Assert.Equal(3, raised.Count);
            Assert.Equal(new string('x', 1100) + "|#|", Assert.IsType<ZeroDivisor>(parser.ScriptErrorCollection[2]).Expression);
            Assert.Equal("b c|#|", raised[1].Expression);
            Assert.Equal("|#|c", raised[1].Position);
            Assert.Equal("Error Missing ;", raised[1].Error);

            LoggingEvent[] errors = log.GetEvents().Where(e => e.Level == Level.Error).ToArray();
            Assert.Equal(3, errors.Length);
            Assert.Contains("a/0|#|", errors[0].RenderedMessage);
            Assert.Contains("Error Missing ;", errors[1].RenderedMessage);
            Assert.DoesNotContain(log.GetEvents(), e => e.RenderedMessage.Contains("Earlier entry"));
        }
    }
}
