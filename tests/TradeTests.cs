/*
 * Drives scripted host runs of loot pickups and trades, then checks the printed output lines and
 * the saved character INI section against expected prices, counts and totals. Each test builds a
 * newline-separated command script from shared fragments (supplier position, menu key sequences,
 * ledger item use) and can seed starting items through HostRun.CharacterIni. Regex helpers pull
 * money, wanted level, sale payouts and obtained item names back out of the output, and ItemCount
 * reads the saved item counters. Street payouts are checked against the set built from every
 * multiplier in Markups rather than against one exact value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class TradeTests
{
    /// <summary>
    /// INI section of the saved character; every counter these tests read comes from it.
    /// </summary>
    private const string Char = "Character_225514697";
    /// <summary>
    /// Moves the player to the supplier; the store test shows that E pressed before this move opens
    /// nothing.
    /// </summary>
    private const string AtSupplier = "goto -293.6 -301.68 10.06\n";
    /// <summary>
    /// Opens the store with E and confirms the first row to reach the buy list.
    /// </summary>
    private const string OpenBuyList = "key E\nkey Return\n";
    /// <summary>
    /// Backs out of the buy list, reopens the store and takes the second row to sell back what was
    /// just bought.
    /// </summary>
    private const string OpenSellList = "key Escape\nkey E\nkey Down\nkey Return\n";
    /// <summary>
    /// Every multiplier a street payout may carry; StreetPrices turns each one into a whole-dollar
    /// price.
    /// </summary>
    private static readonly float[] Markups = { 1.10f, 1.20f, 1.30f, 1.35f, 1.5f };

    // Ledger -> Inventory, then `downs` rows down and use that item.
    private static string UseFromLedger(int downs) =>
        "key U\nkey Down\nkey Down\nkey Return\n" + HostRun.Repeat("key Down\n", downs) + "key Return\n";

    /// <summary>
    /// Reads the first world dump in the output; a missing match leaves an empty group, so
    /// int.Parse throws.
    /// </summary>
    private static int Money(HostRun run) =>
        int.Parse(Regex.Match(run.Output, @"world: player .* money (\d+) wanted").Groups[1].Value);

    private static int Wanted(HostRun run) =>
        int.Parse(Regex.Match(run.Output, @"world: player .* wanted (\d+)").Groups[1].Value);

    /// <summary>
    /// Collects each logged sale price of one item in output order; Regex.Escape keeps the dots in
    /// names such as W.A.T.E.R. literal.
    /// </summary>
    private static List<int> Payouts(string output, string item) =>
        Regex.Matches(output, "ticker: Sold " + Regex.Escape(item) + @" for \$(\d+)")
            .Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)).ToList();

    /// <summary>
    /// The cast truncates, e.g. 2370 * 1.5 perfume * 1.5 roll = 5332.5 gives 5332, and the set
    /// merges equal results.
    /// </summary>
    private static HashSet<int> StreetPrices(int price, float perfume)
    {
        var prices = new HashSet<int>();
        foreach (float roll in Markups) prices.Add((int)(price * perfume * roll));
        return prices;
    }

    /// <summary>
    /// Yields only the item name from each Obtained line and drops the quantity.
    /// </summary>
    private static IEnumerable<string> Obtained(string output) =>
        Regex.Matches(output, @"ticker: Obtained (.+) x\d+").Cast<Match>().Select(m => m.Groups[1].Value);

    /// <summary>
    /// A null value reads as 0, so items never held or fully sold compare as zero.
    /// </summary>
    private static int ItemCount(HostRun run, string item) => int.Parse(run.IniValue(Char, "Item_" + item) ?? "0");

    /// <summary>
    /// Every name obtained before the mid-run world dump, which comes from the two civilian kills,
    /// must be in this list.
    /// </summary>
    private static readonly string[] CivilianLoot =
    {
        "24/7 Brewed Coffee", "24/7 Pizza Slice", "Bud Light Beer Can", "Nature Valley Granola Bar",
        "Camel Cigarretes Pack", "OG Kush", "Purple Meanie Shrooms", "Asiomexicano Fent", "W.A.T.E.R.",
        "Bibigo Kimchi Pack", "Indomie Mi Goreng Cup"
    };

    /// <summary>
    /// Checked against pickups after the world dump; pizza and cigarettes appear in both lists.
    /// </summary>
    private static readonly string[] CopLoot =
    {
        "CADR token", "NCIC Bio-Alter token", "MKultra-731 Perfume", "Cokecaine", "RSA token", "RedBull ED",
        "Nocturnal Pill", "THC oil cartridge", "Kevlar Garment", "OG enhancer", "24/7 Pizza Slice",
        "Camel Cigarretes Pack"
    };

    [Fact]
    public void LootPickedUpNearFreshCorpse_GivesCivilianOrCopLootAndSavesIt()
    {
        // Spawns two civilians and two cops around the player and kills them in turn. Each kill is
        // followed by a money or weapon pickup, and a world dump separates the civilian half from
        // the cop half. The final pickups come only after a 6 s wait.
        HostRun run = HostRun.Start(
            "spawn a_m_m_skater_01 1 0\nspawn a_m_m_skater_01 0 1\n" +
            "spawn s_m_y_cop_01 -1 0 cop\nspawn s_m_y_cop_01 0 -1 cop\nwait 500\n" +
            "kill 2\nwait 500\nmoney 500\nwait 500\n" +
            "kill 3\nwait 500\nweapon WEAPON_PISTOL 12\nwait 500\nworld\n" +
            "kill 4\nwait 500\nmoney 1000\nwait 500\n" +
            "kill 5\nwait 500\nweapon WEAPON_PISTOL 24\nwait 500\n" +
            "wait 6000\nmoney 5000\nweapon WEAPON_PISTOL 48\nwait 500");

        int split = run.Output.IndexOf("world: player", StringComparison.Ordinal);
        Assert.All(Obtained(run.Output.Substring(0, split)), name => Assert.Contains(name, CivilianLoot));
        Assert.All(Obtained(run.Output.Substring(split)), name => Assert.Contains(name, CopLoot));
        Assert.DoesNotContain("aborted", run.Output);

        // Two pickups per kind; the late pickups (past the 5 s window) give nothing.
        Assert.Equal("4", run.IniValue(Char, "LootedTotal"));
        // Sums every Item_ counter in the first character section, up to the next '[' header, so
        // each Obtained line must account for one saved unit.
        int saved = Regex.Matches(run.Ini, @"^\[Character_225514697\][^\[]*", RegexOptions.Multiline)[0].Value
            .Split('\n').Where(l => l.StartsWith("Item_")).Sum(l => int.Parse(l.Split('=')[1].Trim()));
        Assert.Equal(Obtained(run.Output).Count(), saved);
        Assert.Equal(saved.ToString(), run.IniValue(Char, "ItemsLootedTotal"));
    }

    [Fact]
    public void StoreNearSupplier_OpensByPadOrE_BuysAtListPriceAndBuysBackAtHalf()
    {
        // Presses E away from the supplier, then opens the store by pad at the supplier, buys the
        // third row and sells it back through the sell list.
        HostRun run = HostRun.Start(
            "wait 500\nmoney 20000\nwait 500\nkey E\ntick\nscreen\n" + AtSupplier +
            "pad PhoneRight\ntick\nscreen\nkey Return\nkey Down\nkey Down\nkey Return\n" +
            OpenSellList + "key Down\nkey Down\nkey Return\ntick\nworld");

        Assert.Contains("subtitle: Press E or D-Pad Right to purchase merch", run.Output);
        // Only the pad press at the supplier opens the menu; the earlier E press must not.
        Assert.Equal(1, run.Count("screen: ~u~The Craiglist Guy"));
        Assert.Contains("ticker: Obtained OG enhancer x1", run.Output);
        // Buyback is half of list: 17970 / 2 = 8985, and 20000 - 17970 + 8985 = 11015.
        Assert.Contains("ticker: Offloaded OG enhancer x1 for $8985. Money: $11015", run.Output);
        Assert.Equal(20000 - 17970 + 8985, Money(run));
        Assert.Equal(0, ItemCount(run, "Weed"));
        Assert.Equal("17970", run.IniValue(Char, "MoneyPurchasedTotal"));
        Assert.Equal("8985", run.IniValue(Char, "MoneySoldTotal"));
    }

    [Fact]
    public void StreetSaleNearAPerson_SellsWithMarkupUpToThreeTimesPerBuyer_ExemptModelIsNoBuyer()
    {
        // The numeric model spawned first must never count as a buyer. The hipster spawned second
        // is the real buyer and gets five sale attempts before a final pad press.
        HostRun run = HostRun.Start(
            "spawn -1800524916 1 0\nwait 500\nkey Y\npad FrontendY\ntick\nscreen\n" +
            "spawn a_m_y_hipster_01 0 1\nwait 500\nkey Y\ntick\nscreen\nkey Down\n" +
            HostRun.Repeat("key Return\nwait 200\n", 5) + "pad FrontendY\ntick\nscreen\nworld",
            HostRun.CharacterIni("Item_Camel = 6"));

        // Output after the last ped line belongs to the hipster, so no sell prompt may appear
        // before it even though Y and the pad were pressed.
        int buyerSpawned = run.Output.LastIndexOf("\nped ", StringComparison.Ordinal);
        Assert.DoesNotContain("subtitle: Press Y", run.Output.Substring(0, buyerSpawned));
        Assert.Contains("subtitle: Press Y or (contoller[Y]) to sell merch", run.Output.Substring(buyerSpawned));
        Assert.Equal(2, run.Count("screen: ~u~Street Sale"));

        List<int> payouts = Payouts(run.Output, "Camel Cigarretes Pack");
        // Sales go through at random, so zero to three succeed before the buyer refuses exactly
        // once.
        Assert.InRange(payouts.Count, 0, 3);
        Assert.All(payouts, p => Assert.Contains(p, StreetPrices(2370, 1f)));
        Assert.Equal(1, run.Count("ticker: “I am no longer interested.”"));
        // Money ends equal to the payout sum, so this run starts with no cash.
        Assert.Equal(payouts.Sum(), Money(run));
        Assert.Equal(payouts.Sum().ToString(), run.IniValue(Char, "MoneySoldTotal"));
        Assert.Equal(6 - payouts.Count, ItemCount(run, "Camel"));
    }

    [Theory]
    [InlineData("wait 500\nmoney 10000\nwait 500\n" + AtSupplier + OpenBuyList + "key Down\nkey Down\nkey Return\n", "",
                "ticker: You’re a broke-ass ninja. I’ll slap this OG enhancer ($17970) in your face", 0, 10000)]
    [InlineData("spawn a_m_y_hipster_01 1 0\nwait 500\nkey Y\nkey Down\nkey Return\nwait 2000\n", "Item_Weed = 1",
                "ticker: Sale denied. Item restricted from civilian trade.", 1, 0)]
    public void RefusedTrade_LeavesCashAndItemsUntouched(string commands, string items, string refusal,
                                                         int weedLeft, int money)
    {
        HostRun run = HostRun.Start(commands + "world", HostRun.CharacterIni(items));

        Assert.Contains(refusal, run.Output);
        Assert.DoesNotContain("ticker: Obtained", run.Output);
        Assert.DoesNotContain("ticker: Sold", run.Output);
        Assert.Equal(weedLeft, ItemCount(run, "Weed"));
        Assert.Equal(money, Money(run));
    }

    [Fact]
    public void MkultraCutsStorePricesAndPerfumeRaisesStreetPricesAndSales()
    {
        // Inventory rows: Meal header, Camel, gap, Black Market header, Perfume, MKultra...
        HostRun run = HostRun.Start(
            "wait 500\n" + UseFromLedger(4) + "key Return\nkey Escape\n" +
            "money 15000\nwait 500\n" + AtSupplier + OpenBuyList + "key Down\nkey Down\ntick\nscreen\nkey Return\n" +
            OpenSellList + "key Down\nkey Down\nkey Return\nkey Escape\n" +
            "goto 0 0 0\nspawn a_m_y_hipster_01 1 0\nwait 500\nkey Y\nkey Down\n" +
            HostRun.Repeat("key Return\nwait 200\n", 6) + "world",
            HostRun.CharacterIni("Item_Camel = 5;Item_Perfume = 1;Item_MKultra_731 = 1"));

        Assert.Contains("ticker: Perfume applied", run.Output);
        Assert.Contains("ticker: MKultra-731 Perfume applied", run.Output);
        // MKultra cuts the list price to 80%: 17970 * 0.8 = 14376.
        Assert.Contains("screen: > ~b~OG enhancer~s~ - ~g~$17970 → ~p~$14376", run.Output);
        Assert.Equal("14376", run.IniValue(Char, "MoneyPurchasedTotal"));
        // The sell-back gives 85% of the 17970 list price rounded down (15274.5 to 15274), against
        // half without these effects.
        Assert.Contains("ticker: Offloaded OG enhancer x1 for $15274.", run.Output);

        List<int> payouts = Payouts(run.Output, "Camel Cigarretes Pack");
        // With perfume, four or five of the six attempts succeed, capped by the five Camel packs
        // held.
        Assert.InRange(payouts.Count, 4, 5);
        Assert.All(payouts, p => Assert.Contains(p, StreetPrices(2370, 1.5f)));
        // 15000 - 14376 + 15274 = 15898 before street payouts are added.
        Assert.Equal(15000 - 14376 + 15274 + payouts.Sum(), Money(run));
        Assert.Equal(5 - payouts.Count, ItemCount(run, "Camel"));
    }

    /// <summary>
    /// Buys one item 50 times, 1.5 s apart; two downs select the illegal row and five the legal
    /// one.
    /// </summary>
    private static string StoreTrades(bool illegal) =>
        "wait 500\nmoney 2000000\nwait 500\n" + AtSupplier + OpenBuyList + HostRun.Repeat("key Down\n", illegal ? 2 : 5) +
        HostRun.Repeat("key Return\nwait 1500\n", 50);

    // 13 buyers, each taking at least 4 sales under perfume, 1.65 s apart.
    private static string StreetSales() =>
        "wait 500\n" + string.Concat(Enumerable.Range(0, 13).Select(i => $"spawn a_m_y_hipster_01 {10 * i + 1} 0\n")) +
        UseFromLedger(1) + "key Escape\n" +
        string.Concat(Enumerable.Range(0, 13).Select(i =>
            $"goto {10 * i} 0 0\nkey Y\n" + (i == 0 ? "key Down\n" : "") + HostRun.Repeat("key Return\nwait 200\n", 5)));

    /// <summary>
    /// Street runs seed one perfume plus 70 units of the traded item, and the item name identifies
    /// each trade line.
    /// </summary>
    [Theory]
    [InlineData(true, true, "OG enhancer")]
    [InlineData(true, false, "W.A.T.E.R.")]
    [InlineData(false, true, "Cokecaine")]
    [InlineData(false, false, "Palit GT 730 2GB DDR3 Low Prof")]
    public void IllegalTradesPastFifteen_RaiseWantedStarsUpToThree_LegalOnesNever(bool store, bool illegal, string item)
    {
        HostRun run = HostRun.Start((store ? StoreTrades(illegal) : StreetSales()) + "world",
                                    store ? null : HostRun.CharacterIni("Item_Perfume = 1;Item_" + (illegal ? "Cokecaine" : "GPU1") + " = 70"));

        string trade = store ? "ticker: Obtained " + item : "ticker: Sold " + item;
        // Indices of the output lines that record each trade, used to locate the fifteenth.
        List<int> trades = run.Lines.Select((l, i) => l.StartsWith(trade) ? i : -1).Where(i => i >= 0).ToList();
        Assert.True(trades.Count >= 50, $"{trades.Count} trades");
        int firstAlarm = Array.FindIndex(run.Lines, l => l.StartsWith("ticker: [!] Unauthorized business activity"));
        if (illegal)
        {
            // 50 counted trades leave no star only with odds below 1e-9.
            Assert.InRange(Wanted(run), 1, 3);
            // trades[14] is the fifteenth trade, and the first alarm line must come after it.
            Assert.True(firstAlarm > trades[14], "stars before the 15th counted trade");
        }
        else
        {
            // Legal goods leave no stars and print no alarm at all.
            Assert.Equal(0, Wanted(run));
            Assert.Equal(-1, firstAlarm);
        }
    }
}
