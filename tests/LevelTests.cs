/*
 * Checks levelling, the level-up choice menu, the timed interval evaluation, the ledger menu and
 * the HUD by running HostRun scripts and reading the screen and ticker lines they print. Ini gives
 * every run the same character section, so all tests share one interval start. Shot pairs a screen
 * dump with a world dump, which lets Screen pick out what was drawn at each checkpoint. Menus are
 * driven by key commands in the order a player would press them, and the menu's row count and
 * wraparound decide which choice a given number of Up or Down presses reaches.
 */
using System;
using System.Linq;
using Xunit;

public class LevelTests
{
    /// <summary>
    /// The INI section of the character the run starts as; IniValue reads saved values from it.
    /// </summary>
    private const string Char = "Character_225514697";
    /// <summary>
    /// The screen dump comes first, so its lines are printed just before the world marker that
    /// Screen splits on.
    /// </summary>
    private const string Shot = "screen\nworld\n";

    /// <summary>
    /// Extra sections come first, then the character section. IntervalStartMinutes = 720 puts the
    /// interval start at 12:00, which is why, with Hours = 1, the interval tests move the clock
    /// past 13:00 and 14:00.
    /// </summary>
    private static string Ini(string character, string other = "") =>
        other + "\n[" + Char + "]\nIntervalStartMinutes = 720\n" + character + "\n";

    // The screen lines drawn before the n-th `world`, as Shot takes them.
    private static string[] Screen(HostRun run, int n) =>
        run.Output.Split(new[] { "world: player at" }, StringSplitOptions.None)[n]
            .Split('\n').Where(l => l.StartsWith("screen: ")).ToArray();

    [Fact]
    public void LevelUpOpensChoicesOnePickThenEscapeAndThePackageStays()
    {
        // XPPerLevel = 15 lets the XP from a money change reach Level 2. From the first row, three
        // Ups wrap to row 11 of the 14 rows (13 choices plus Close), which is the Black Market
        // Package. The next Down and Return land on a disabled row and do nothing, and Escape
        // closes the menu before the ledger is opened into the inventory.
        HostRun run = HostRun.Start("tick\nmoney 100\ntick 2\n" + Shot +
                                    "key Up\nkey Up\nkey Up\nkey Return\ntick\n" + Shot +
                                    "key Down\nkey Return\nkey Escape\ntick 5\n" + Shot +
                                    "key U\nkey Down\nkey Down\nkey Return\ntick\n" + Shot,
                                    Ini("", "[XP]\nXPPerLevel = 15\n"));
        Assert.Contains("ticker: Level Up! You reached Level 2", run.Output);
        string[] open = Screen(run, 0);
        Assert.Contains("screen: Choices", open);
        foreach (string choice in new[] { "Take the Money (Immediate cash)", "Street Smart (Faster Xperience)",
                     "Perfumer", "HP means Hard Prick (Permanent Hit Points +1)", "Binge Snacks Package",
                     "Organic Narcotic Package", "Close" })
            Assert.Contains(open, l => l.EndsWith(" " + choice));

        // After one pick the menu stays open with that row selected, and the 12 other choices are
        // disabled; only Close stays usable, so one level gives one reward.
        string[] picked = Screen(run, 1);
        Assert.Contains("screen: > Black Market Package", picked);
        Assert.Contains("screen:   Take the Money (Immediate cash) (disabled)", picked);
        Assert.Equal(12, picked.Count(l => l.EndsWith(" (disabled)")));
        Assert.Contains("screen:   Close", picked);
        // Counting the ticker proves the package was granted once, even though Return was pressed
        // again on the menu afterwards.
        Assert.Equal(1, run.Count("ticker: 4 received!"));
        Assert.DoesNotContain("ticker: 5 received!", run.Output);

        Assert.DoesNotContain("screen: Choices", Screen(run, 2));
        string[] inventory = Screen(run, 3);
        // The header must exist and not be the first screen line; the five rows right after it are
        // the package's contents.
        int header = Array.IndexOf(inventory, "screen:   ~h~Assorted Black Market (disabled)");
        Assert.True(header > 0);
        Assert.Equal(new[] { "OG enhancer x2", "Nocturnal Pill x2", "Kevlar Garment x2", "RSA token x1", "Perfume x2" }
                         .Select(t => "screen:   " + t),
                     inventory.Skip(header + 1).Take(5));
        // The granted items are also saved, not just shown.
        Assert.Equal("2", run.IniValue(Char, "Item_NVEC_Pill"));
    }

    [Theory]
    [InlineData(0, "MoneyGained", "66100")]
    [InlineData(1, "StreetSmart", "0.1")]
    [InlineData(2, "SoftenFall", "0.25")]
    [InlineData(3, "EmbraceChaos", "0.25")]
    [InlineData(4, "WorldPeace", "0.25")]
    [InlineData(5, "FiveStarEscape", "0.5")]
    [InlineData(6, "PerfumeDurationBonus", "1000")]
    [InlineData(7, "PermanentHealthBoost", "1")]
    [InlineData(8, "Item_Camel", "5")]
    [InlineData(9, "Item_OGKush", "4")]
    [InlineData(10, "Item_RedBullED", "5")]
    [InlineData(12, "Item_Ayahuasca", "1")]
    public void EachLevelUpChoiceGivesItsOwnReward(int downs, string key, string value)
    {
        // downs moves the selection from the first row to the choice under test, and three ticks
        // let the reward be applied and saved. Row 11, the Black Market Package, is covered by the
        // test above.
        HostRun run = HostRun.Start("tick\nmoney 100\ntick\n" + HostRun.Repeat("key Down\n", downs) + "key Return\ntick 3",
                                    Ini("", "[XP]\nXPPerLevel = 15\n"));
        Assert.Equal(value, run.IniValue(Char, key));
    }

    [Theory]
    [InlineData("key Back")]
    [InlineData("key Up\nkey Up\nkey Return")]
    public void ClosedLevelUpMenuReopensWithAllChoicesOnTheNextLevel(string close)
    {
        // A choice is picked first (row 1). close then either presses Back, or presses Up twice
        // from row 1 to wrap to row 13, Close. Money 300 later gives enough XP for Level 3, and
        // the menu must reopen with no row disabled.
        HostRun run = HostRun.Start("tick\nmoney 100\ntick 2\nkey Down\nkey Return\n" + close + "\ntick\n" + Shot +
                                    "money 300\ntick 2\n" + Shot, Ini("", "[XP]\nXPPerLevel = 15\n"));
        Assert.DoesNotContain("screen: Choices", Screen(run, 0));
        Assert.Contains("ticker: Level Up! You reached Level 3", run.Output);
        string[] reopened = Screen(run, 1);
        Assert.Contains("screen: Choices", reopened);
        Assert.Contains("screen:   Take the Money (Immediate cash)", reopened);
        Assert.DoesNotContain(reopened, l => l.EndsWith(" (disabled)"));
    }

    [Fact]
    public void IntervalPaysXpTimesMultiplierWithTitleIconAndEvaluation()
    {
        // Hours = 1 and RewardMultiplier = 2.5 turn the 30 XP from the $100 gain into a $75
        // reward. The second interval is ended by moving the clock to 13:59 and waiting.
        HostRun run = HostRun.Start("tick\nmoney 100\nclock 12:59\ntick\nworld\nwait 2000\n" + Shot +
                                    "clock 13:59\ntick\nwait 2000\nworld",
                                    Ini("", "[Interval]\nHours = 1\nRewardMultiplier = 2.5\n"));
        // parts[n] holds the n-th world dump and what followed it, so the first evaluation falls
        // in parts[1], after the 2000 ms wait.
        string[] parts = run.Output.Split(new[] { "world: player at" }, StringSplitOptions.None);
        Assert.DoesNotContain("Evaluation", parts[0]);
        Assert.Contains("ticker: [Evaluation Of Your Action]\nTitle: Two cents Observer \n(Errand Boy I) - Level: 1\n", parts[1]);
        Assert.Contains("Money Earned: $100\n", parts[1]);
        Assert.Contains("XP Gained: 30 | Reward: $75", parts[1]);
        Assert.Contains("clock 13:00", parts[2]);
        string[] hud = Screen(run, 1);
        Assert.Contains("screen: sprite mptattoostshirts_feed/feed_tattoo_11", hud);
        Assert.Contains("screen: Two cents Observer ", hud);
        // The $75 payout is itself a cash gain worth 30 XP, so the second interval again reports
        // 30 XP and a $75 reward.
        Assert.Contains("ticker: Payday (+$75) (+30 XP)", parts[2]);
        Assert.Contains("XP Gained: 30 | Reward: $75", parts[2]);
        Assert.Equal(2, run.Count("[Evaluation Of Your Action]"));
        // Money ends at 100 + 75 + 75 = 250, one payout per interval.
        Assert.Contains("money 250 ", parts[3]);
        // The saved title is trimmed because the shown title ends with a space.
        Assert.Equal("Two cents Observer", run.IniValue(Char, "IntervalTitle").Trim());
    }

    [Fact]
    public void LedgerTogglesShowsStatusStatisticsAndUsesInventory()
    {
        // U opens the ledger and Down shows the statistics. U closes it, and the VehicleAim and
        // ScriptPadDown pad pair reopens it. The later Downs and Returns enter the inventory, use
        // the noodles, go Back and finally close the ledger.
        HostRun run = HostRun.Start("tick\nmoney 500\ntick\nkey U\n" + Shot + "key Down\n" + Shot +
                                    "key U\ntick\n" + Shot + "pad VehicleAim ScriptPadDown\ntick\n" + Shot +
                                    "key Down\nkey Return\ntick\n" + Shot + HostRun.Repeat("key Down\n", 4) + "key Return\ntick\n" + Shot +
                                    HostRun.Repeat("key Down\n", 5) + "key Return\ntick\n" + Shot + "key Down\nkey Return\ntick\n" + Shot,
                                    Ini("Kills = 3\nItem_Food1 = 1\nItem_Weed = 1\nItem_GPU1 = 1"));
        Assert.Contains("screen: Life Ledger", Screen(run, 0));
        Assert.Contains("screen: Errand Boy I - Level 1", Screen(run, 0));
        // The statistics are one screen line with literal backslash-n separators, hence the
        // verbatim strings.
        Assert.Contains(@"screen: Kills: 3\nDeaths: 0\nSurrenders: 0\nMoney Earned: $500\nMoney Spent & Lost: $0\n" +
                        @"Five-Star Escapes: 0\nItems Looted: 0\nXperience: 30", Screen(run, 1));
        Assert.DoesNotContain("screen: Life Ledger", Screen(run, 2));
        Assert.Contains("screen: Life Ledger", Screen(run, 3));

        string[] inventory = Screen(run, 4);
        string[] rows = { "  ~h~Meal, Snacks & Beverages (disabled)", "  Nissin Cup Noodles x1",
                          "  ~h~Assorted Black Market (disabled)", "  OG enhancer x1",
                          "  ~h~Graphic Cards & Processors (disabled)", "  Palit GT 730 2GB DDR3 Low Prof x1", "  Back" };
        // Each search starts after the previous match, so the rows must appear in this order, and
        // a failure names the missing row.
        int at = -1;
        foreach (string row in rows)
            Assert.True((at = Array.IndexOf(inventory, "screen: " + row, at + 1)) >= 0, row);

        Assert.Contains("ticker: Nissin Cup Noodles consumed. Health +70 (200/200)", run.Output);
        // Using the last noodles removes both the item row and its now empty category header.
        Assert.DoesNotContain(Screen(run, 5), l => l.Contains("Nissin Cup Noodles x") || l.Contains("Meal,"));
        Assert.Equal("0", run.IniValue(Char, "Item_Food1"));
        Assert.Contains("screen: Life Ledger", Screen(run, 6));
        Assert.DoesNotContain(Screen(run, 7), l => l.Contains("Life Ledger") || l.Contains("Inventory"));
    }

    [Fact]
    public void HudShowsRankTitleHpKevlarEffectSecondsAndItemMarkers()
    {
        // Level 20 with a saved title, and Weed and Kevlar are used from the inventory before
        // Escape closes the menus. The HUD is then captured once right away and again 5000 ms
        // later.
        HostRun run = HostRun.Start("tick\nkey U\nkey Down\nkey Down\nkey Return\nkey Down\nkey Return\nkey Down\nkey Return\n" +
                                    "key Escape\ntick\n" + Shot + "wait 5000\n" + Shot,
                                    Ini("Level = 20\nIntervalTitle = Merchant Soldado\nItem_Weed = 2\nItem_Kevlar_G = 1"));
        string[] hud = Screen(run, 0);
        // The Weed effect doubles HP to 400/400, and its timer shows whole seconds left, 119 just
        // after use.
        foreach (string line in new[] { "sprite mptattoostshirts_feed/feed_tattoo_17", "Associate I  [LVL 20]", "Merchant Soldado",
                     "HP: 400/400", "KEVLAR: 100/600", "sprite mpinventory/mp_specitem_heroin", "OG enhancer: 119s",
                     "sprite commonmenu/shop_armour_icon_a", "Kevlar Garment" })
            Assert.Contains("screen: " + line, hud);
        Assert.DoesNotContain("screen: Inventory", hud);

        // Five seconds on, the timer reads 114s, while the Kevlar use marker and its sprite are no
        // longer drawn.
        string[] later = Screen(run, 1);
        Assert.Contains("screen: OG enhancer: 114s", later);
        Assert.DoesNotContain("screen: Kevlar Garment", later);
        Assert.DoesNotContain("screen: sprite commonmenu/shop_armour_icon_a", later);
    }

    [Theory]
    [InlineData(1, "Errand Boy I", "feed_tattoo_05")]
    [InlineData(20, "Associate I", "feed_tattoo_17")]
    [InlineData(70, "The Management I", "feed_tattoo_22")]
    [InlineData(119, "Shot Caller I", "feed_tattoo_06")]
    [InlineData(120, "Errand Boy II", "feed_tattoo_05")]
    public void RankNamesFollowTheLevelAcrossACycle(int level, string rank, string icon)
    {
        // Only the level changes between rows. Level 120 starts the rank names over with suffix II
        // and the level-1 icon.
        HostRun run = HostRun.Start("tick\nkey U\n" + Shot, Ini("Level = " + level));
        string[] screen = Screen(run, 0);
        Assert.Contains($"screen: {rank} - Level {level}", screen);
        Assert.Contains($"screen: {rank}  [LVL {level}]", screen);
        // The first sprite drawn is the rank icon, ahead of any title or item sprite.
        Assert.Equal("screen: sprite mptattoostshirts_feed/" + icon, screen.First(l => l.StartsWith("screen: sprite")));
    }

    /// <summary>
    /// Five stars held 10000 ms and then cleared, the span the El Chapo test shows is needed for an
    /// escape.
    /// </summary>
    private const string FiveStars = "wanted 5\ntick\nwait 10000\nwanted 0\ntick\n";
    private const string Died = "die\ntick\nrevive\ntick\n";
    private const string Arrested = "arrest on\ntick\narrest off\ntick\n";
    private const string FourKills = "spawn a_m_y_hipster_01 3 0\nspawn a_m_y_hipster_01 3 1\nspawn a_m_y_hipster_01 3 2\n" +
                                     "spawn a_m_y_hipster_01 3 3\nkill 2\nkill 3\nkill 4\nkill 5\ntick 6\n";

    /// <summary>
    /// The first three rows show precedence between events in one interval: a death outranks an
    /// arrest and a five-star escape, and an arrest outranks an escape. The rest show titles built
    /// from kills, money, level-up picks or an idle interval.
    /// </summary>
    [Theory]
    [InlineData(FiveStars + Arrested + Died, "Memento Mori", "mpawards5/totalkills")]
    [InlineData(Arrested + FiveStars, "Self-preservation", "mpawards5/clearallganghideouts")]
    [InlineData(FiveStars, "El Chapo", "mpawards2/buyeverygun")]
    [InlineData(FourKills, "Two cents Soldado ", "mptattoostshirts_feed/feed_tattoo_12")]
    [InlineData("spawn a_m_y_hipster_01 3 0\nkill 2\nmoney 20000\ntick 6\n", "Merchant Auditor ", "mptattoostshirts_feed/feed_tattoo_11")]
    [InlineData("money 1\ntick 2\nkey Down\nkey Down\nkey Down\nkey Down\nkey Down\nkey Down\nkey Down\nkey Down\nkey Return\ntick\n",
                "Two cents Observer Goblin", "mptattoostshirts_feed/feed_tattoo_25")]
    [InlineData("money 1000\ntick\nclock 13:00\ntick\nmoney 0\ntick\nclock 13:30\n", "Idle-digits Observer ", "mptattoostshirts_feed/feed_tattoo_14")]
    public void IntervalTitlePrecedenceAndTiers(string commands, string title, string icon)
    {
        // Every row ends the interval by moving the clock to 14:00. RewardMultiplier = 0 keeps the
        // payout from adding cash, and TotalXP = 19990 is the same starting XP in every row.
        HostRun run = HostRun.Start(commands + "clock 14:00\ntick\n" + Shot,
                                    Ini("TotalXP = 19990", "[Interval]\nHours = 1\nRewardMultiplier = 0\n"));
        Assert.Contains("\nTitle: " + title + "\n", run.Output);
        string[] hud = Screen(run, 0);
        Assert.Contains("screen: " + title, hud);
        Assert.Contains("screen: sprite " + icon, hud);
    }
}
