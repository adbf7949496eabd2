/*
 * Starts the host with a tick and a world dump, then checks the load message on the ticker, that
 * no abort was printed, and three default config values.
 */
using Xunit;

public class StartTests
{
    [Fact]
    public void HostLoadsBothScriptsAndWritesDefaultConfig()
    {
        HostRun run = HostRun.Start("tick\nworld");
        Assert.Contains("ticker: XP Multi-System Loaded", run.Output);
        Assert.DoesNotContain("aborted", run.Output);
        Assert.Equal("10000", run.IniValue("XP", "XPPerLevel"));
        Assert.Equal("U", run.IniValue("Keys", "LedgerToggle"));
        Assert.Equal("8", run.IniValue("Interval", "Hours"));
    }
}
