/*
 * Exercises consumable inventory items end to end through HostRun. Each test starts a run from a
 * newline-separated command script and a character INI, then inspects the printed output, the
 * world dumps and the INI values saved afterwards. Every test first walks the ledger menu into the
 * inventory with OpenInventory and then uses items with Return, so the order of keys in the script
 * decides which row is used. Worlds cuts the output at each world dump, so a test can check state
 * at chosen moments, such as just before and just after an effect's duration ends.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class ItemTests
{
    // Ledger (U) > Inventory, then onto the first item row; each "key Return" after this uses the selected item.
    private const string OpenInventory = "tick\nkey U\nkey Down\nkey Down\nkey Return\nkey Down\n";
    /// <summary>
    /// The baseline world text with every multiplier at 1; after any effect ends or is washed out,
    /// the player must be back to exactly this.
    /// </summary>
    private const string Normal = "time scale 1 sprint 1 weapon damage 1 melee damage 1";

    /// <summary>
    /// The lookahead keeps each "world: player" marker at the start of its chunk, and Skip(1) drops
    /// the text printed before the first dump. Chunk n therefore holds the n-th dump plus
    /// everything printed until the next one, so a ticker printed during a wait lands in the chunk
    /// of the dump before it.
    /// </summary>
    private static string[] Worlds(HostRun run) => Regex.Split(run.Output, "(?=world: player)").Skip(1).ToArray();

    /// <summary>
    /// Each row gives the item, setup commands, the duration in ms, texts that must show while the
    /// effect is active, texts checked after it ends (split on '|'; a leading '!' means the text
    /// must be absent), and the worn-off ticker.
    /// </summary>
    [Theory]
    [InlineData("Weed", "", 120000, "health 400/400", "health 200/200", "OG enhancer effect has worn off.")]
    [InlineData("NVEC_Pill", "", 90000, "night vision on", "", "Nocturnal Pill effect has worn off.")]
    [InlineData("DeadEyeBlue", "", 15000, "time scale 0.5 sprint 2.08 weapon damage 2 melee damage 2|special ability on", "", "THC oil cartridge effect has worn off.")]
    [InlineData("RedBullED", "", 30000, "sprint 1.3 weapon damage 1.5 melee damage 1.5", "", "RedBull ED effect has worn off.")]
    [InlineData("RSA_RedeemCode", "spawn a_m_y_hipster_01 5 5", 60000, "'RSA Target'", "!RSA Target", "RSA token effect has expired.")]
    [InlineData("CADR_RedeemCode", "wanted 3\ncover on", 30000, "police ignore on dispatch cops off", "police ignore off dispatch cops on", "CADR token expired. LSPD dispatch normalized.")]
    [InlineData("Perfume", "", 180000, "Perfume: ", "!Perfume: ", "Perfume effect has worn off.")]
    [InlineData("MKultra_731", "", 90000, "MKultra-731: ", "!MKultra-731: ", "MKultra-731 Perfume effect has worn off.")]
    [InlineData("Camel", "damage 100", 20000, "health 175/200|sprint 1.1 weapon", "health 175/200", "Nicotine effect has worn off.")]
    [InlineData("BlueDreamCalifornia", "", 40000, "time scale 0.7 sprint 1|effects SwitchOpenMichaelIn\n", "effects \n", "Blue Dream California Cannabis effect has worn off.")]
    [InlineData("LAConfidential", "", 40000, "time scale 0.8 sprint 1|effects HeistCelebPassBw\n", "effects \n", "LA Confidential Cannabis effect has worn off.")]
    [InlineData("Cokecaine", "", 40000, "health 170/200|sprint 1.4 weapon damage 1 |effects DontTazemeBro\n", "health 170/200|effects \n", "Cokecaine effect has worn off.")]
    [InlineData("Meth", "", 40000, "health 150/200|sprint 1.2 weapon damage 2 melee damage 2|effects AmmuArmraid ZoomOut\n", "health 150/200", "Blue Sky Meth effect has worn off.")]
    [InlineData("Fent", "", 40000, "health 110/200|time scale 0.5 sprint 1 |effects DeathFailMpin\n", "health 110/200", "Asiomexicano Fent effect has worn off.")]
    [InlineData("Carnage", "", 180000, "health 100000199/100000199|sprint 1.4 weapon damage 1 melee damage 2|weather 'HALLOWEEN' timecycle 'Halloween'|effects DrugsTrevorClownsFight Halloween\n",
        "health 200/200|weather 'EXTRASUNNY' timecycle ''", "Carnage Tea effect has worn off.")]
    public void TimedItemTakesEffectAndWearsOffOnTime(string item, string setup, int duration, string active, string after, string wornOff)
    {
        // Three dumps are taken: right after use, 1000 ms before the duration ends, and 1000 ms
        // after it. For Weed at 120000 ms they fall at about 0, 119000 and 121000 ms.
        HostRun run = HostRun.Start(
            $"{setup}\n{OpenInventory}key Return\ntick\nworld\nscreen\nwait {duration - 1000}\nworld\nscreen\nwait 2000\nworld\nscreen",
            HostRun.CharacterIni($"Item_{item} = 2"));
        string[] worlds = Worlds(run);

        Assert.DoesNotContain("aborted", run.Output);
        // The INI held 2 of the item, so exactly one was consumed and the new count was saved.
        Assert.Equal("1", run.IniValue("Character_225514697", "Item_" + item));
        // Checking both of the first two dumps proves the effect holds until one second before its
        // duration ends, not just at the moment of use.
        foreach (string text in active.Split('|'))
        {
            Assert.Contains(text, worlds[0]);
            Assert.Contains(text, worlds[1]);
        }
        // The ticker must appear exactly once and inside worlds[1], which places the expiry
        // between duration - 1000 and duration + 1000 ms.
        Assert.Equal(1, run.Count(wornOff));
        Assert.Contains(wornOff, worlds[1]);
        // These three checks run for every item, so no effect may leave time scale, night vision
        // or police settings changed after it ends.
        Assert.Contains(Normal, worlds[2]);
        Assert.Contains("night vision off", worlds[2]);
        Assert.Contains("police ignore off dispatch cops on", worlds[2]);
        // RemoveEmptyEntries makes an empty after string add no checks. "!RSA Target", for
        // example, asserts that 'RSA Target' is missing from the last dump.
        foreach (string text in after.Split(new[] { '|' }, System.StringSplitOptions.RemoveEmptyEntries))
        {
            if (text.StartsWith("!")) Assert.DoesNotContain(text.Substring(1), worlds[2]);
            else Assert.Contains(text, worlds[2]);
        }
    }

    [Fact]
    public void FoodRestoresHealthUpToTheMaximum()
    {
        // Damage 100 leaves 100/200 health. The first meal gives +70 (170/200), and the second is
        // capped at the maximum while the ticker still reports +70, ending at 200/200. Both of the
        // 2 held are used, leaving 0.
        HostRun run = HostRun.Start($"damage 100\n{OpenInventory}key Return\nkey Return\nworld", HostRun.CharacterIni("Item_Food1 = 2"));

        Assert.Contains("ticker: Nissin Cup Noodles consumed. Health +70 (170/200)", run.Output);
        Assert.Contains("ticker: Nissin Cup Noodles consumed. Health +70 (200/200)", run.Output);
        Assert.Contains("health 200/200", Worlds(run)[0]);
        Assert.Equal("0", run.IniValue("Character_225514697", "Item_Food1"));
    }

    [Fact]
    public void WaterWashesOutEveryActiveEffect()
    {
        // The used rows vanish, so the same row holds Weed, then RedBull, then W.A.T.E.R.
        HostRun run = HostRun.Start($"{OpenInventory}key Return\nkey Return\nworld\nkey Return\nworld\nwait 130000",
            HostRun.CharacterIni("Item_Weed = 1;Item_RedBullED = 1;Item_WATER = 1"));
        string[] worlds = Worlds(run);

        // Both effects are active together before the W.A.T.E.R. use: Weed's health boost and
        // RedBull's sprint.
        Assert.Contains("health 400/400", worlds[0]);
        Assert.Contains("sprint 1.3", worlds[0]);
        Assert.Contains("ticker: W.A.T.E.R. consumed. All active effects removed.", run.Output);
        Assert.Contains("health 200/200", worlds[1]);
        Assert.Contains(Normal, worlds[1]);
        Assert.DoesNotContain("worn off", run.Output);
        Assert.Equal("0", run.IniValue("Character_225514697", "Item_WATER"));
    }

    [Fact]
    public void CadrClearsNearbyCopsAndNcicThenClearsTheWantedLevel()
    {
        // The wanted level and cover satisfy the CADR preconditions that the refusal test shows it
        // needs. A cop 10 units away and a civilian at (5, 5) are spawned, then CADR is used and,
        // after a dump, NCIC.
        HostRun run = HostRun.Start(
            $"wanted 3\ncover on\nspawn s_m_y_cop_01 10 0 cop\nspawn a_m_y_hipster_01 5 5\n{OpenInventory}key Return\nworld\nkey Return\nworld\nwait 31000",
            HostRun.CharacterIni("Item_CADR_RedeemCode = 1;Item_NCIC_BioAlter = 1"));
        string[] worlds = Worlds(run);
        // Each spawn prints a "ped <id>" line at the start of a line, so peds[0] is the cop and
        // peds[1] is the civilian, in spawn order.
        string[] peds = Regex.Matches(run.Output, @"^ped (\d+)", RegexOptions.Multiline).Cast<Match>().Select(m => m.Groups[1].Value).ToArray();

        Assert.Contains("ticker: CADR token activated. LSPD units rerouted maliciously.", run.Output);
        Assert.Contains("wanted 3", worlds[0]);
        Assert.Contains("police ignore on dispatch cops off", worlds[0]);
        // CADR removes the nearby cop but leaves the civilian, while the wanted level stays at 3
        // until NCIC clears it.
        Assert.DoesNotContain($"world: ped {peds[0]} ", worlds[0]);
        Assert.Contains($"world: ped {peds[1]} ", worlds[0]);
        Assert.Contains("ticker: NCIC override complete. Identity and record cleared.", run.Output);
        Assert.Contains("wanted 0", worlds[1]);
        Assert.Contains("police ignore off dispatch cops on", worlds[1]);
        // The 31000 ms wait passes CADR's 30000 ms duration. No expiry ticker shows, because NCIC
        // already ended the effect and restored dispatch.
        Assert.DoesNotContain("CADR token expired", run.Output);
        Assert.Equal("0", run.IniValue("Character_225514697", "Item_NCIC_BioAlter"));
    }

    /// <summary>
    /// uses equals the count held, so every use but the last succeeds and the last one is refused.
    /// Weed's second use hits "already active". Kevlar's six uses add 100 each up to 600/600, so
    /// the seventh is refused.
    /// </summary>
    [Theory]
    [InlineData("Weed", "", 2, "OG enhancer is already active.")]
    [InlineData("WATER", "", 1, "No active drug effects to remove.")]
    [InlineData("CADR_RedeemCode", "wanted 3", 1, "CADR token failed: Take cover first or Already active.")]
    [InlineData("NCIC_BioAlter", "wanted 3", 1, "NCIC Bio-Alter token failed: Active CADR required or No wanted level.")]
    [InlineData("CADR_RedeemCode", "cover on", 1, "CADR token failed: No active police pursuit.")]
    [InlineData("Kevlar_G", "", 7, "Kevlar capacity at maximum.")]
    public void RefusedItemIsNotConsumed(string item, string setup, int uses, string refusal)
    {
        // Holding as many as are used: every use before the last succeeds, the last is refused and one is left.
        string use = HostRun.Repeat("key Return\n", uses);
        // Return is repeated on the same inventory row, so every use targets the one item under
        // test.
        HostRun run = HostRun.Start($"{setup}\n{OpenInventory}{use}world", HostRun.CharacterIni($"Item_{item} = {uses}"));

        Assert.Equal(1, run.Count("ticker: " + refusal));
        // Even a refused CADR must leave police behaviour at its normal setting.
        Assert.Contains("police ignore off dispatch cops on", run.Output);
        // A refusal keeps the last one in stock: the held count minus the uses that succeeded
        // gives 1.
        Assert.Equal("1", run.IniValue("Character_225514697", "Item_" + item));
    }

    [Fact]
    public void MethWearsOffWhenThePlayerSwitchesCharacter()
    {
        // model 123 switches the player to another character, and two ticks later the Meth effect
        // must already be gone.
        HostRun run = HostRun.Start($"{OpenInventory}key Return\ntick\nmodel 123\ntick 2\nworld", HostRun.CharacterIni("Item_Meth = 1"));

        Assert.Contains("ticker: Blue Sky Meth smoked.", run.Output);
        Assert.Contains("model 123 ", run.Output);
        Assert.Contains(Normal, run.Output);
    }

    [Fact]
    public void KevlarAbsorbsDamageAndTheOverflowFallsToHealth()
    {
        // The garment gives 100 protection. Damage 60 is fully absorbed (health 200, Kevlar 40).
        // Damage 90 then takes the remaining 40, and the other 50 falls to health, giving 150/200
        // and Kevlar 0.
        HostRun run = HostRun.Start($"{OpenInventory}key Return\ndamage 60\ntick 2\nworld\nscreen\ndamage 90\ntick 2\nworld\nscreen",
            HostRun.CharacterIni("Item_Kevlar_G = 1"));
        string[] worlds = Worlds(run);

        Assert.Contains("ticker: Kevlar Garment applied. Protection: 100/600", run.Output);
        Assert.Contains("health 200/200", worlds[0]);
        Assert.Contains("screen: KEVLAR: 40/600", worlds[0]);
        Assert.Contains("health 150/200", worlds[1]);
        Assert.Contains("screen: KEVLAR: 0/600", worlds[1]);
    }
}
