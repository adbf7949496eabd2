/*
 * Verifies how player progress is earned, lost and stored: XP events for kills, deaths, arrests,
 * cash changes and wanted-level escapes, supplier spawning and cleanup, per-model character
 * switching, and persistence across runs. Each test runs a HostRun script and checks ticker counts
 * and the values written under the character's INI section. Counting a ticker, rather than only
 * finding it, proves each reward fires once even over extra ticks. The last test chains two runs
 * on one folder, so the second reads what the first saved on quit.
 */
using System;
using System.Linq;
using Xunit;

public class ProgressTests
{
    private const string Player = "Character_225514697";

    [Fact]
    public void LaterStartUsesConfigValuesForKillXpLedgerKeyAndInterval()
    {
        // The INI sets kill XP to 7, the ledger key to L and a one-hour interval starting at
        // 12:00. Because the clock already reads 13:00 at the first tick, exactly one evaluation
        // follows.
        HostRun run = HostRun.Start(
            "clock 13:00\ntick\nspawn a_m_y_hipster_01 5 0\nkill 25\ntick 10\nkey L\nscreen\nkey U\nscreen",
            "[XP]\nKill = 7\n[Keys]\nLedgerToggle = L\n[Interval]\nHours = 1\n[" + Player + "]\nIntervalStartMinutes = 720\n");
        Assert.Contains("ticker: Wasted (+7 XP)", run.Output);
        Assert.Equal(1, run.Count("ticker: [Evaluation Of Your Action]"));
        // L opens the ledger; U then leaves it open, so both screens show it.
        Assert.Equal(2, run.Count("screen: Life Ledger"));
    }

    [Fact]
    public void SuppliersStandWithBlipsAndCarsAreReplacedAndRemovedOnQuit()
    {
        // After five ticks of spawning, three entities are despawned and one more tick lets them
        // be replaced before the dump.
        HostRun run = HostRun.Start("tick 5\ndespawn 2\ndespawn 3\ndespawn 20\ntick\nworld");
        string[] peds = run.Lines.Where(l => l.StartsWith("world: ped ")).ToArray();
        int[] models = { 1126998116, 1813637474, -1007618204, 539004493, -1791002229, -356333586, 2097407511, -573920724, -1955548155 };
        Assert.Equal(9, peds.Length);
        // Each of the nine supplier models stands exactly once, persistent and standing still.
        Assert.All(models, m => Assert.Single(peds, l => l.Contains(" model " + m + " ") && l.Contains("persistent task 'stand still'")));
        // Nine blips in all: eight runners plus one Craiglist Guy.
        Assert.Equal(8, run.Count("'CG Runners' sprite 478 color 83"));
        Assert.Equal(1, run.Count("'The Craiglist Guy' sprite 478 color 83"));
        Assert.Equal(9, run.Count("world: blip "));
        Assert.Equal(5, run.Lines.Count(l => l.StartsWith("world: vehicle ") && l.EndsWith("persistent")));
        // Quitting removes every ped, vehicle and blip the script created.
        Assert.Contains("left in the world: 0 peds, 0 vehicles, 0 blips", run.Output);
    }

    [Fact]
    public void SupplierAndCarWhoseModelsLoadLateTakeTheirOwnSpots()
    {
        // Streaming off holds those models back for the first tick; once loaded, each must still
        // appear at its own coordinates, while the others keep theirs.
        HostRun run = HostRun.Start("stream 1126998116 off\nstream 699456151 off\ntick\nstream 1126998116 on\nstream 699456151 on\ntick\nworld");
        Assert.Single(run.Lines, l => l.StartsWith("world: ped ") && l.Contains(" model 1126998116 at (-293.6, -301.68"));
        Assert.Single(run.Lines, l => l.StartsWith("world: ped ") && l.Contains(" model -1955548155 "));
        Assert.Single(run.Lines, l => l.StartsWith("world: vehicle ") && l.Contains(" model 699456151 at (-3178.58, 1246.49"));
        Assert.Single(run.Lines, l => l.StartsWith("world: vehicle ") && l.Contains(" model 1488164764 "));
    }

    [Fact]
    public void KillWithin500GivesWastedOnceAndFartherKillNothing()
    {
        // The ped at 600 is outside the 500 range, so its kill pays nothing. The one at 10 pays
        // +60 once, even over 20 ticks.
        HostRun run = HostRun.Start("tick\nspawn a_m_y_hipster_01 600 0\nkill 25\ntick 20\nspawn a_m_y_hipster_01 10 0\nkill 26\ntick 20");
        Assert.Equal(1, run.Count("ticker: Wasted (+60 XP)"));
        int wasted = Array.FindIndex(run.Lines, l => l.StartsWith("ticker: Wasted"));
        // The ticker comes after the second spawn's "ped" line, so it belongs to the near kill.
        Assert.True(wasted > Array.FindLastIndex(run.Lines, l => l.StartsWith("ped ")));
        Assert.Equal("1", run.IniValue(Player, "Kills"));
    }

    [Fact]
    public void DeathGivesMementoMoriOnceAndHalvesEveryStack()
    {
        HostRun run = HostRun.Start("tick\ndie\ntick 10",
            "[" + Player + "]\nItem_Weed = 5\nItem_WATER = 4\nItem_Food1 = 1\n");
        Assert.Equal(1, run.Count("ticker: Memento Mori (+50 XP)"));
        // Each stack is halved with the remainder dropped: 5 becomes 2, 4 becomes 2, 1 becomes 0.
        Assert.Equal("2", run.IniValue(Player, "Item_Weed"));
        Assert.Equal("2", run.IniValue(Player, "Item_WATER"));
        Assert.Equal("0", run.IniValue(Player, "Item_Food1"));
        Assert.Equal("1", run.IniValue(Player, "Deaths"));
    }

    [Fact]
    public void ArrestGivesSelfPreservationOnceAndTakesEveryItemLegalOrNot()
    {
        HostRun run = HostRun.Start("tick\narrest on\ntick 10",
            "[" + Player + "]\nItem_Weed = 5\nItem_Food1 = 3\nItem_WATER = 2\n");
        Assert.Equal(1, run.Count("ticker: Self-preservation (+20 XP)"));
        Assert.Equal("0", run.IniValue(Player, "Item_Weed"));
        Assert.Equal("0", run.IniValue(Player, "Item_Food1"));
        Assert.Equal("0", run.IniValue(Player, "Item_WATER"));
        Assert.Equal("1", run.IniValue(Player, "Surrenders"));
    }

    [Fact]
    public void CashGainAndLossEachGiveMoneyXp()
    {
        // Money goes 0 to 500 to 200: a +500 gain, then a 300 loss, and each change pays the same
        // 30 XP once.
        HostRun run = HostRun.Start("tick\nmoney 500\ntick\nmoney 200\ntick 3");
        Assert.Equal(1, run.Count("ticker: Payday (+$500) (+30 XP)"));
        Assert.Equal(1, run.Count("ticker: That cost you (-$300) (+30 XP)"));
        Assert.Equal("500", run.IniValue(Player, "MoneyGained"));
        Assert.Equal("300", run.IniValue(Player, "MoneyLost"));
    }

    [Theory]
    [InlineData(10000, 1)]
    [InlineData(9000, 0)]
    public void FiveStarsLostPaysElChapoOnlyAfterTenSeconds(int heldMs, int escapes)
    {
        // Dropping from five stars to two and dumping the world shows no reward yet. The second
        // check counts El Chapo only after that dump, so the reward comes once wanted reaches 0,
        // and only if five stars were held at least 10000 ms.
        HostRun run = HostRun.Start($"tick\nwanted 5\nwait {heldMs}\nwanted 2\ntick\nworld\nwanted 0\ntick 3");
        Assert.Equal(escapes, run.Count("ticker: El Chapo (+500 XP)"));
        Assert.Equal(escapes, run.Lines.SkipWhile(l => !l.StartsWith("world: ")).Count(l => l.StartsWith("ticker: El Chapo")));
        Assert.Equal(escapes.ToString(), run.IniValue(Player, "FiveStarEscapes"));
    }

    [Fact]
    public void SwitchingModelSavesOldCharacterAndLoadsNewOnesStatsAndItems()
    {
        // The $500 is earned as the first character. model 123 then loads Character_123, whose
        // ledger and inventory are shown, and switching back reloads the first section.
        HostRun run = HostRun.Start(
            "tick\nmoney 500\ntick\n" +
            "model 123\ntick 2\nkey U\nkey Down\nscreen\nkey Down\nkey Return\ntick\nscreen\nkey Escape\n" +
            "model 225514697\ntick 2\nkey U\nkey Up\nscreen",
            "[" + Player + "]\nKills = 4\nItem_Weed = 3\n[Character_123]\nKills = 9\nLevel = 5\nItem_Food1 = 2\n");
        Assert.Contains("screen: Kills: 9\\n", run.Output);
        Assert.Contains("screen: Errand Boy I  [LVL 5]", run.Output);
        Assert.Contains("screen:   Nissin Cup Noodles x2", run.Output);
        Assert.DoesNotContain("OG enhancer x", run.Output);
        // Back on the first model, its gain made before the switch was saved and is loaded again.
        Assert.Contains("screen: Kills: 4\\nDeaths: 0\\nSurrenders: 0\\nMoney Earned: $500\\n", run.Output);
        // A single Payday proves the switches were not counted as cash changes, so Character_123
        // keeps MoneyGained 0.
        Assert.Equal(1, run.Count("ticker: Payday"));
        Assert.Equal("500", run.IniValue(Player, "MoneyGained"));
        Assert.Equal("0", run.IniValue("Character_123", "MoneyGained"));
        Assert.Equal("9", run.IniValue("Character_123", "Kills"));
        Assert.Equal("3", run.IniValue(Player, "Item_Weed"));
    }

    [Fact]
    public void ProgressIsSavedOnQuitAndComesBackOnNextStart()
    {
        HostRun first = HostRun.Start("tick\nspawn a_m_y_hipster_01 5 0\nkill 25\ntick 10\nmoney 500\ntick 2");
        // 90 = 60 for the kill within range + 30 for the cash gain.
        Assert.Equal("90", first.IniValue(Player, "TotalXP"));
        Assert.Equal("500", first.IniValue(Player, "MoneyGained"));

        // Reusing first.Folder makes this run start from the INI the first run saved on quit.
        HostRun second = HostRun.Start("tick 2\nkey U\nkey Down\nscreen", folder: first.Folder);
        Assert.Contains("Kills: 1\\n", second.Output);
        Assert.Contains("Money Earned: $500\\n", second.Output);
        Assert.Contains("Xperience: 90", second.Output);
        Assert.Equal("90", second.IniValue(Player, "TotalXP"));
    }
}
