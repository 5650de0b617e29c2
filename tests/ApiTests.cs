/*
 * Checks the public API: the version reported by a new RenraNia and by the driver that
 * PrinterHarness builds both equal the library assembly's version. The diagnostic log collects
 * entries only while it is enabled, hands each entry out once and keeps the newest 500.
 * CustomException keeps its error code and description, and the driver refuses a zero feed with
 * ERR_WRONGPARAMETERVALUE.
 */
using System;
using Custom.RenraNia.Printing;
using Xunit;
using static Custom.RenraNia.Tests.TextTests;

namespace Custom.RenraNia.Tests
{
    public class ApiTests
    {
        [Fact]
        public void ApiVersionIsTheLibraryAssemblyVersion()
        {
            string version = typeof(RenraNia).Assembly.GetName().Version.ToString();
            Assert.Equal(version, new RenraNia().GetAPIVersion());
            using (PrinterHarness harness = new PrinterHarness())
            {
                Assert.Equal(version, harness.Driver.GetAPIVersion());
            }
        }

        [Fact]
        public void LogKeepsEntriesWhileEnabledAndHandsEachOutOnce()
        {
            RenraNia api = new RenraNia();
            api.EnableLogAPI(false);
            using (new PrinterHarness())
            {
            }
            // With logging off, GetLogMessages gives null rather than an empty array, even after a
            // harness has created a printer.
            Assert.Null(api.GetLogMessages());

            api.EnableLogAPI(true);
            try
            {
                using (new PrinterHarness())
                {
                }
                string[] entries = api.GetLogMessages();
                Assert.Contains(entries, entry => entry.Contains("EVENT PrinterFactory:CreatePrinter: [4,1599335265,13]"));
                // The call above drained the log, so a second call straight after gives an empty
                // array, not null, while logging is on.
                Assert.Empty(api.GetLogMessages());

                // The log holds the newest 500 entries.
                for (int i = 0; i < 501; i++)
                {
                    DiagnosticLog.LogError("test", i.ToString());
                }
                entries = api.GetLogMessages();
                Assert.Equal(500, entries.Length);
                // The loop writes 501 entries after the drain, so the oldest entry, "0", is
                // dropped and entry "1" comes first.
                Assert.EndsWith("ERROR test: 1", entries[0]);
            }
            finally
            {
                // Entries from a separately created harness reached this object's log. Because
                // that log is shared, logging is switched off here even when an assertion fails.
                api.EnableLogAPI(false);
            }
        }

        [Fact]
        public void CustomExceptionCarriesItsCodeAndDescription()
        {
            CustomException exception = new CustomException(CustomException.ErrorCodes.ERR_DATABARCODE, "bad digits");
            Assert.Equal(CustomException.ErrorCodes.ERR_DATABARCODE, exception.GetErrorCode());
            Assert.Equal("bad digits", exception.GetAdditionalErrorDescription());
            Assert.Contains("ERR_DATABARCODE", exception.ToString());
            Assert.Equal(CustomException.ErrorCodes.ERR_GENERIC, new CustomException("text").GetErrorCode());

            using (PrinterHarness harness = new PrinterHarness())
            {
                AssertRefused(CustomException.ErrorCodes.ERR_WRONGPARAMETERVALUE, () => harness.Driver.Feed(0));
            }
        }
    }
}
