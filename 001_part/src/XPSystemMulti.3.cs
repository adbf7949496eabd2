/*
 * Tracks a player's progress across sessions: it rewards five-star escapes with XP, turns XP into
 * levels with a one-pick reward menu, closes timed intervals with a cash reward and a summary
 * title, writes character stats to the settings file, and builds the ledger, inventory and
 * level-up menus. AddXP is the single XP entry point; it marks the save dirty and drives
 * CheckLevelUp, which opens the level-up menu. HandleIntervalWrapUp reads the per-interval
 * counters on currentCharacter and then zeroes them. AutoSave writes only after a change has set
 * saveDirty. BuildLevelUpMenu must run before ShowLevelUpMenu, and BuildLedgerMenu before
 * UpdateLedger, because those methods use the menu objects and items the builders assign.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GTA;
using GTA.Math;
using GTA.Native;
using GTA.UI;
using LemonUI;
using LemonUI.Menus;

public partial class XPSystemMulti : Script
{
    #region [ Five-Star Logic ]
    private void TrackFiveStarEscape()
    {
        var player = Game.Player.Character;

        // Tracking starts on the first call that sees wanted level 5, and the start time is
        // stamped then. After that, a drop to a lower but non-zero level keeps the run active
        // until the level reaches 0, the player dies or the player is arrested.
        if (!fiveStarActive && Game.Player.WantedLevel == 5)
        {
            fiveStarActive = true;
            fiveStarFailed = false;
            fiveStarStartTime = Game.GameTime;
        }

        if (!fiveStarActive) return;

        if (player.IsDead)
        {
            ResetFiveStar();
            return;
        }

        // An arrest in progress cancels the run in the same way as death, so neither outcome can
        // later count as an escape.
        bool arrested = Function.Call<bool>(Hash.IS_PLAYER_BEING_ARRESTED, Game.Player, true);
        if (arrested)
        {
            ResetFiveStar();
            return;
        }

        if (Game.Player.WantedLevel == 0 && !fiveStarFailed)
        {
            // An escape counts only if at least MIN_ESCAPE_TIME of game time has passed since five
            // stars were first seen. A faster clearance ends tracking with no XP.
            if (Game.GameTime - fiveStarStartTime < MIN_ESCAPE_TIME)
            {
                ResetFiveStar();
                return;
            }

            currentCharacter.fiveStarEscapes++;
            currentCharacter.intervalFiveStarEscapes++;
            // The three modifiers add to the base multiplier of 1. For example, a base of 500 with
            // StreetSmart 0.1, EmbraceChaos 0.25 and ElChapo 0.5 gives (int)(500 × 1.85) = 925 XP.
            int gain = (int)(XP_5STAR_ESCAPE_CFG * (1 + currentCharacter.XPModifiers.StreetSmart + currentCharacter.XPModifiers.EmbraceChaos + currentCharacter.XPModifiers.ElChapo));
            AddXP(gain, "El Chapo");
            ResetFiveStar();
        }
    }

    private void ResetFiveStar()
    {
        fiveStarActive = false;
        fiveStarFailed = false;
        fiveStarStartTime = 0;
    }
    #endregion

    #region [ XP / Leveling / Robbing XP and Performance ]
    private void AddXP(int amount, string reason)
    {
        // The lifetime total drives leveling, while intervalXP feeds the next interval reward and
        // is zeroed at wrap-up.
        currentCharacter.totalXP += amount;
        currentCharacter.intervalXP += amount;
        saveDirty = true;
        Notification.PostTicker($"{reason} (+{amount} XP)", false, true);
        CheckLevelUp();
    }

    private void CheckLevelUp()
    {
        // The threshold for moving past level n is (n+1) × XP_PER_LEVEL_CFG, and the loop can
        // raise several levels in one call. With 1000 per level, level 2 and 4200 XP, the level
        // goes to 3 (needs 3000), then to 4 (needs 4000), and stops at 5000. Each step posts a
        // ticker, but ShowLevelUpMenu returns early while the menu is open, so a batch yields one
        // pick.
        while (currentCharacter.totalXP >= (currentCharacter.level + 1) * XP_PER_LEVEL_CFG)
        {
            currentCharacter.level++;
            Notification.PostTicker($"Level Up! You reached Level {currentCharacter.level}", false, true);
            ShowLevelUpMenu();
        }
    }

    private void HandleIntervalWrapUp()
    {
        int currentMinutes = GetGameMinutes();
        // Both values are minutes since midnight of the in-game clock. When the clock has passed
        // midnight, 1440 is added. For example, a start of 1380 (23:00) and a current time of 120
        // (02:00) gives -1260 + 1440 = 180 minutes.
        int elapsed = currentMinutes - currentCharacter.intervalStartMinutes;
        if (elapsed < 0) elapsed += 1440;

        if (elapsed >= INTERVAL_HOURS_CFG * 60)
        {
            // The cash payout is skipped when the player character is missing or dead, but the
            // summary and the counter reset below still happen.
            int reward = (int)(currentCharacter.intervalXP * INTERVAL_REWARD_MULTIPLIER_CFG);
            if (Game.Player.Character.Exists() && !Game.Player.Character.IsDead)
                Game.Player.Money += reward;

            string title = "";

            // The title is chosen by precedence: any death, then any surrender, then any five-star
            // escape. Only an interval free of all three gets the composed economy/combat/loot
            // title.
            if (currentCharacter.intervalDeaths > 0)
            {
                title = "Memento Mori";
            }
            else if (currentCharacter.intervalSurrenders > 0)
            {
                title = "Self-preservation";
            }
            else if (currentCharacter.intervalFiveStarEscapes > 0)
            {
                title = "El Chapo";
            }
            else
            {
                string combatRank;
                if (currentCharacter.intervalKills == 0)
                    combatRank = "Observer";
                else if (currentCharacter.intervalKills <= 3)
                    combatRank = "Auditor";
                else if (currentCharacter.intervalKills <= 8)
                    combatRank = "Soldado";
                else if (currentCharacter.intervalKills <= 13)
                    combatRank = "Mercenary";
                else if (currentCharacter.intervalKills <= 18)
                    combatRank = "Sicario";
                else if (currentCharacter.intervalKills <= 25)
                    combatRank = "Berserk";
                else if (currentCharacter.intervalKills <= 45)
                    combatRank = "Warbringer";
                else
                    combatRank = "Peintre Autrichien";

                // The net balance is earnings plus sales minus losses plus purchases. For example,
                // 40000 gained, 5000 sold, 8000 lost and 2000 purchased gives 35000, which falls
                // in the "Merchant" band.
                int moneyBalance = currentCharacter.intervalmoneyGainedTotal + currentCharacter.intervalMoneySoldTotal - (currentCharacter.intervalmoneyLostTotal + currentCharacter.intervalMoneyPurchasedTotal);
                string economyTier;

                if (moneyBalance < 0)
                    economyTier = "Idle-digits";
                else if (moneyBalance <= 10000)
                    economyTier = "Two cents";
                else if (moneyBalance <= 50000)
                    economyTier = "Merchant";
                else if (moneyBalance <= 150000)
                    economyTier = "Stockholder";
                else if (moneyBalance <= 300000)
                    economyTier = "Dollarshark";
                else if (moneyBalance <= 500000)
                    economyTier = "Monopolist";
                else
                    economyTier = "Conglomerate";

                string itemsTier = "";
                int itemsLooted = currentCharacter.intervalItemsLootedTotal;
                // Loot counts of 15 or fewer add an empty word to the title; only 16 to 20 and
                // above 20 produce a named tier.
                if (itemsLooted == 0)
                    itemsTier = "";
                else if (itemsLooted <= 15)
                    itemsTier = "";
                else if (itemsLooted <= 20)
                    itemsTier = "Goblin";
                else
                    itemsTier = "Pillager";

                title = economyTier + " " + combatRank + " " + itemsTier;
            }

            currentCharacter.intervalTitle = title;
            // The start minute of the title is stored with it and written by SaveCharacter,
            // separate from the interval start minute reset below.
            currentCharacter.intervalTitleStartMinutes = currentMinutes;
            saveDirty = true;

            string iconKey;
            // The icon uses the same death/surrender/escape precedence as the title, so the two
            // always agree on those cases.
            if (currentCharacter.intervalDeaths > 0)
            {
                iconKey = "Fatal Day";
            }
            else if (currentCharacter.intervalSurrenders > 0)
            {
                iconKey = "Broken Resolve";
            }
            else if (currentCharacter.intervalFiveStarEscapes > 0)
            {
                iconKey = "Close Call";
            }
            else
            {
                int kills = currentCharacter.intervalKills;
                int money = currentCharacter.intervalmoneyGainedTotal + currentCharacter.intervalMoneySoldTotal - (currentCharacter.intervalmoneyLostTotal + currentCharacter.intervalMoneyPurchasedTotal);
                int items = currentCharacter.intervalItemsLootedTotal;

                if (kills == 0 && money == 0 && items == 0)
                {
                    iconKey = "Neutral";
                }
                else
                {
                    // Kills are weighted at 100 each and loot at 50 each, and money counts as its
                    // value with negatives clamped to 0. A category wins only if it is strictly
                    // highest. For example, 3 kills (300), 250 money and 4 items (200) gives
                    // "Combat". Two kills (200), no money and 4 items (200) ties and gives
                    // "Balanced".
                    double combatScore = kills * 100.0;
                    double economyScore = Math.Max(0, money);
                    double robScore = items * 50.0;

                    if (combatScore > economyScore && combatScore > robScore)
                        iconKey = "Combat";
                    else if (economyScore > combatScore && economyScore > robScore)
                        iconKey = "Economy";
                    else if (robScore > combatScore && robScore > economyScore)
                        iconKey = "Loot";
                    else
                        iconKey = "Balanced";
                }
            }

            currentCharacter.intervalIconKey = iconKey;

            Notification.PostTicker(
                $"[Evaluation Of Your Action]\n" +
                $"Title: {title}\n" +
                $"({GetProgressionRank(currentCharacter.level)}) - Level: {currentCharacter.level}\n" +
                $"Kills: {currentCharacter.intervalKills} | Deaths: {currentCharacter.intervalDeaths} | Surrenders: {currentCharacter.intervalSurrenders}\n" +
                $"Money Earned: ${currentCharacter.intervalmoneyGainedTotal}\n" +
                $"Money Spent & Lost: ${currentCharacter.intervalmoneyLostTotal}\n" +
                $"(Buy&Sell) Purchased: ${currentCharacter.intervalMoneyPurchasedTotal}\n" +
                $"(Buy&Sell) Sold: ${currentCharacter.intervalMoneySoldTotal}\n" +
                $"Items Looted: {currentCharacter.intervalItemsLootedTotal}\n" +
                $"XP Gained: {currentCharacter.intervalXP} | Reward: ${reward}",
                false, true);

            // The reset runs only inside the elapsed-time branch. The new interval starts at the
            // same minute the summary was taken, so no counted activity is carried over.
            currentCharacter.intervalStartMinutes = currentMinutes;
            currentCharacter.intervalXP = 0;
            currentCharacter.intervalKills = 0;
            currentCharacter.intervalDeaths = 0;
            currentCharacter.intervalSurrenders = 0;
            currentCharacter.intervalmoneyGainedTotal = 0;
            currentCharacter.intervalmoneyLostTotal = 0;
            currentCharacter.intervalFiveStarEscapes = 0;
            currentCharacter.intervalMoneyPurchasedTotal = 0;
            currentCharacter.intervalMoneySoldTotal = 0;
            currentCharacter.intervalLootedTotal = 0;
            currentCharacter.intervalItemsLootedTotal = 0;
        }
    }

    private int GetGameMinutes()
    {
        int gameHour = Function.Call<int>(Hash.GET_CLOCK_HOURS);
        int gameMinute = Function.Call<int>(Hash.GET_CLOCK_MINUTES);
        return gameHour* 60 + gameMinute;
    }
    #endregion

    #region [ Load and Save }
    /// <summary>
    /// Writes happen only after a change has set saveDirty, and at most once per MIN_ESCAPE_TIME of
    /// game time. Changes made within that gap stay pending until a later call.
    /// </summary>
    private void AutoSave()
    {
        if (!saveDirty) return;
        if (Game.GameTime - lastAutoSave < MIN_ESCAPE_TIME) return;

        SaveCurrentCharacterData();
        lastAutoSave = Game.GameTime;
        saveDirty = false;
    }

    private void SaveCurrentCharacterData()
    {
        // The method does nothing until a character has been selected and loaded.
        if (currentCharKey == null || currentCharacter == null) return;
        SaveCharacter(currentCharKey, currentCharacter);
    }

    private void SaveAllCharacterData()
    {
        // Each character goes through SaveCharacter, which calls cfg.Save itself, so the file is
        // written once per character.
        foreach (var kvp in Characters)
        {
            SaveCharacter(kvp.Key, kvp.Value);
        }
    }

    private void SaveCharacter(string key, CharacterStats stats)
    {
        if (cfg == null) cfg = File.Exists(configPath) ? ScriptSettings.Load(configPath) : ScriptSettings.Load(configPath);
        // Each character gets its own settings section named from its key, so several characters
        // share one file without clashing.
        string section = "Character_" + key;

        cfg.SetValue(section, "TotalXP", stats.totalXP);
        cfg.SetValue(section, "Level", stats.level);
        cfg.SetValue(section, "Kills", stats.kills);
        cfg.SetValue(section, "Deaths", stats.deaths);
        cfg.SetValue(section, "Surrenders", stats.surrenders);
        cfg.SetValue(section, "MoneyGained", stats.moneyGainedTotal);
        cfg.SetValue(section, "MoneyLost", stats.moneyLostTotal);
        cfg.SetValue(section, "FiveStarEscapes", stats.fiveStarEscapes);
        cfg.SetValue(section, "MoneyPurchasedTotal", stats.MoneyPurchasedTotal);
        cfg.SetValue(section, "MoneySoldTotal", stats.MoneySoldTotal);
        cfg.SetValue(section, "LootedTotal", stats.LootedTotal);
        cfg.SetValue(section, "ItemsLootedTotal", stats.ItemsLootedTotal);

        cfg.SetValue(section, "TakeMoney", stats.XPModifiers.TakeMoney);
        cfg.SetValue(section, "StreetSmart", stats.XPModifiers.StreetSmart);
        cfg.SetValue(section, "SoftenFall", stats.XPModifiers.SoftenFall);
        cfg.SetValue(section, "EmbraceChaos", stats.XPModifiers.EmbraceChaos);
        cfg.SetValue(section, "WorldPeace", stats.XPModifiers.WorldPeace);
        // The ElChapo modifier is stored under the "FiveStarEscape" key, so any code that reads it
        // back must use that name.
        cfg.SetValue(section, "FiveStarEscape", stats.XPModifiers.ElChapo);

        cfg.SetValue(section, "PerfumeDurationBonus", stats.PerfumeDurationBonus);
        cfg.SetValue(section, "PermanentHealthBoost", stats.PermanentHealthBoost);

        cfg.SetValue(section, "IntervalTitle", stats.intervalTitle);
        cfg.SetValue(section, "IntervalTitleStartMinutes", stats.intervalTitleStartMinutes);
        cfg.SetValue(section, "IntervalStartMinutes", stats.intervalStartMinutes);

        // Inventory and effect entries are keyed by the enum name with a prefix. Only entries
        // present in the dictionaries are written, including ones with a zero count.
        foreach (var item in stats.inventory)
        {
            cfg.SetValue(section, "Item_" + item.Key.ToString(), item.Value);
        }

        foreach (var item in stats.effectEndTimes)
        {
            cfg.SetValue(section, "Effect_" + item.Key.ToString(), item.Value);
        }

        cfg.Save();
    }
    #endregion

    #region [ LedgerMenu, InventoryMenu and LevelUpMenu }
    /// <summary>
    /// This method reads statusItem and statsItem, which are assigned only in BuildLedgerMenu, so
    /// it must be called after that builder.
    /// </summary>
    private void UpdateLedger()
    {
        statusItem.Description =
            $"{GetProgressionRank(currentCharacter.level)} - Level {currentCharacter.level}";

        statsItem.Description =
            $"Kills: {currentCharacter.kills}\n" +
            $"Deaths: {currentCharacter.deaths}\n" +
            $"Surrenders: {currentCharacter.surrenders}\n" +
            $"Money Earned: ${currentCharacter.moneyGainedTotal}\n" +
            $"Money Spent & Lost: ${currentCharacter.moneyLostTotal}\n" +
            $"Five-Star Escapes: {currentCharacter.fiveStarEscapes}\n" +
            $"Items Looted: {currentCharacter.ItemsLootedTotal}\n" +
            $"Xperience: {currentCharacter.totalXP}";
    }
    private void BuildLedgerMenu()
    {
        ledgerMenu = new NativeMenu("Life Ledger", "Pump up those rookie numbers!");
        ledgerMenu.Offset = new PointF(0.15f, 0.05f);

        statusItem = new NativeItem("Status");
        ledgerMenu.Add(statusItem);
        statsItem = new NativeItem("Statistics");
        ledgerMenu.Add(statsItem);

        var invItem = new NativeItem("Inventory");

        // The inventory submenu is registered with the pool once here and then rebuilt on every
        // open, not created anew.
        var inventoryMenu = new NativeMenu("Inventory", "");
        uiPool.Add(inventoryMenu);

        invItem.Activated += (s, e) =>
        {
            // The ledger is hidden first and the inventory is rebuilt before it is shown, so the
            // list reflects current counts. _activeInventoryMenu records which inventory menu is
            // open for other code.
            ledgerMenu.Visible = false;
            _activeInventoryMenu = inventoryMenu;
            RefreshInventory(inventoryMenu);
            inventoryMenu.Visible = true;
        };

        ledgerMenu.Add(invItem);
        var closeItem = new NativeItem("Close");
        closeItem.Activated += (s, e) => ledgerMenu.Visible = false;
        ledgerMenu.Add(closeItem);

        uiPool.Add(ledgerMenu);
    }

    private ItemCategory GetItemCategory(ItemType type)
    {
        // Item types not listed here fall into Misc, so a newly added item type still shows in the
        // inventory without an entry here.
        switch (type)
        {
            case ItemType.Food1:
            case ItemType.Food2:
            case ItemType.Food3:
            case ItemType.Food4:
            case ItemType.Food5:
            case ItemType.Food6:
            case ItemType.Food7:
            case ItemType.Food8:
            case ItemType.Food9:
            case ItemType.Camel:
                return ItemCategory.MealSnacksBeverages;

            case ItemType.Weed:
            case ItemType.NVEC_Pill:
            case ItemType.DeadEyeBlue:
            case ItemType.RedBullED:
            case ItemType.WATER:
            case ItemType.Kevlar_G:
            case ItemType.RSA_RedeemCode:
            case ItemType.CADR_RedeemCode:
            case ItemType.NCIC_BioAlter:
            case ItemType.Perfume:
            case ItemType.MKultra_731:
            case ItemType.Carnage:
                return ItemCategory.AssortedBlackMarket;

            case ItemType.BlueDreamCalifornia:
            case ItemType.Gelato:
            case ItemType.Runtz:
            case ItemType.LemonCherryGelato:
            case ItemType.OGKush:
            case ItemType.SourDiesel:
            case ItemType.WhiteWidow:
            case ItemType.GirlsScoutCookies:
            case ItemType.NorhernLights:
            case ItemType.LemonHaze:
            case ItemType.LAConfidential:
                return ItemCategory.Cannabis;

            case ItemType.Cokecaine:
            case ItemType.Meth:
            case ItemType.Ayahuasca:
            case ItemType.Fent:
            case ItemType.Shrooms:
            case ItemType.LSD:
                return ItemCategory.Narcotics;

            case ItemType.GPU1:
            case ItemType.GPU2:
            case ItemType.GPU3:
            case ItemType.GPU4:
            case ItemType.GPU5:
            case ItemType.GPU6:
            case ItemType.GPU7:
            case ItemType.GPU8:
            case ItemType.GPU9:
            case ItemType.GPU10:
            case ItemType.GPU11:
            case ItemType.GPU12:
            case ItemType.GPU13:
            case ItemType.CPU1:
            case ItemType.CPU2:
            case ItemType.CPU3:
            case ItemType.CPU4:
            case ItemType.CPU5:
            case ItemType.CPU6:
            case ItemType.CPU7:
                return ItemCategory.GPUCPU;

            case ItemType.FandomStuffs1:
            case ItemType.FandomStuffs2:
            case ItemType.FandomStuffs3:
            case ItemType.FandomStuffs4:
            case ItemType.FandomStuffs5:
            case ItemType.FandomStuffs6:
            case ItemType.FandomStuffs7:
            case ItemType.FandomStuffs8:
            case ItemType.FandomStuffs9:
            case ItemType.FandomStuffs10:
            case ItemType.FandomStuffs11:
            case ItemType.FandomStuffs12:
            case ItemType.FandomStuffs13:
            case ItemType.FandomStuffs14:
            case ItemType.FandomStuffs15:
            case ItemType.FandomStuffs16:
            case ItemType.FandomStuffs17:
                return ItemCategory.FandomStuffs;

            default:
                return ItemCategory.Misc;
        }
    }

    private void RefreshInventory(NativeMenu inventoryMenu)
    {
        // The rebuild runs inside RefreshMenuPreserveSelection, which receives the whole
        // clear-and-rebuild as a callback.
        RefreshMenuPreserveSelection(inventoryMenu, () =>
        {
            inventoryMenu.Clear();
            // Quick-access items appear twice: once in this section and again under their category
            // below.
            var quickItems = currentCharacter.inventory
                .Where(i => i.Value > 0 && QuickAccessItems.Contains(i.Key))
                .ToList();

            if (quickItems.Any())
            {
                var quickHeader = new NativeItem("~h~Quick Access Items");
                quickHeader.Enabled = false;
                inventoryMenu.Add(quickHeader);

                foreach (var kvp in quickItems)
                {
                    var type = kvp.Key;
                    var amount = kvp.Value;

                    var itemEntry = new NativeItem($"{GetItemDisplayName(type)} x{amount}");
                    itemEntry.Description = "~c~" + GetItemDescription(type) + "\n\n";
                    itemEntry.Activated += (s, e) => UseItem(type);
                    inventoryMenu.Add(itemEntry);
                }

                var sep = new NativeItem(" ");
                sep.Enabled = false;
                inventoryMenu.Add(sep);
            }

            // Groups are ordered by the underlying value of the ItemCategory enum. Zero-count
            // entries are dropped, so exhausted items and empty categories produce no rows.
            var grouped = currentCharacter.inventory
                .Where(i => i.Value > 0)
                .GroupBy(i => GetItemCategory(i.Key))
                .OrderBy(g => g.Key);

            foreach (var group in grouped)
            {
                var header = new NativeItem("~h~" + GetCategoryDisplayName(group.Key));
                header.Enabled = false;
                inventoryMenu.Add(header);

                foreach (var entry in group)
                {
                    var type = entry.Key;
                    var amount = entry.Value;

                    var itemEntry = new NativeItem($"{GetItemDisplayName(type)} x{amount}");
                    itemEntry.Description = "~c~" + GetItemDescription(type) + "\n\n";
                    itemEntry.Activated += (s, e) => UseItem(type);
                    inventoryMenu.Add(itemEntry);
                }

                // This blank spacer is left enabled, unlike the quick-access separator and the
                // headers.
                inventoryMenu.Add(new NativeItem(" "));
            }

            // This check runs before Back is added, so a count of 0 here means no item had a
            // positive count.
            if (inventoryMenu.Items.Count == 0)
                inventoryMenu.Add(new NativeItem("Empty"));

            var backItem = new NativeItem("Back");
            backItem.Activated += (s, e) => { inventoryMenu.Visible = false; ledgerMenu.Visible = true; };
            inventoryMenu.Add(backItem);
        });
    }

    private string GetCategoryDisplayName(ItemCategory category)
    {
        // If a category has no entry in CategoryDisplayNames, its enum name is shown instead.
        if (CategoryDisplayNames.TryGetValue(category, out string name))
            return name;
        return category.ToString();
    }

    private void BuildLevelUpMenu()
    {
        // The menu must be assigned before the AddLevelChoice calls, because each call adds its
        // item to levelUpMenu.
        levelUpMenu = new NativeMenu("Choices", "Choose what carries forward");

        AddLevelChoice("Take the Money (Immediate cash)", () => {
            Game.Player.Money += 65000;
            GTA.UI.Notification.PostTicker("Reward Cash Received: $65000", false, true);
            XPChoices["TakeMoney"] = true;
        });

        AddLevelChoice("Street Smart (Faster Xperience)", () => currentCharacter.XPModifiers.StreetSmart += 0.1f);
        AddLevelChoice("Soften the Fall (Death/Arrest XP)", () => currentCharacter.XPModifiers.SoftenFall += 0.25f);
        AddLevelChoice("Embrace Chaos (Kill XP)", () => currentCharacter.XPModifiers.EmbraceChaos += 0.25f);
        AddLevelChoice("World Peace (Money XP)", () => currentCharacter.XPModifiers.WorldPeace += 0.25f);
        AddLevelChoice("El Chapo (Five-Star Escape XP)", () => currentCharacter.XPModifiers.ElChapo += 0.5f);
        AddLevelChoice("Perfumer", () => { 
            // The bonus is added in milliseconds; 1000 matches the one second stated in the
            // ticker.
            currentCharacter.PerfumeDurationBonus += 1000;
            GTA.UI.Notification.PostTicker("Perfume duration is slightly increased by 1 second, permanently!.", false, false);
            saveDirty = true; 
        });
        AddLevelChoice("HP means Hard Prick (Permanent Hit Points +1)", () => {
            AddPermanentHealth(1);
        });
        AddLevelChoice("Binge Snacks Package", () => {
            GiveLootPackage(1);
        });
        AddLevelChoice("Chill Gaming Snacks Package", () => {
            GiveLootPackage(2);
        });
        AddLevelChoice("Competitive Gaming Snacks Package", () => {
            GiveLootPackage(3);
        });
        AddLevelChoice("Black Market Package", () => {
            GiveLootPackage(4);
        });
        AddLevelChoice("Organic Narcotic Package", () => {
            GiveLootPackage(5);
        });

        var closeBtn = new NativeItem("Close");
        // Closing clears both flags, so the next ShowLevelUpMenu call is not blocked by
        // levelUpMenuOpen.
        closeBtn.Activated += (s, e) => { levelUpMenu.Visible = false; levelUpMenuOpen = false; choiceSelectedThisLevel = false; };
        levelUpMenu.Add(closeBtn);
        uiPool.Add(levelUpMenu);
    }

    /// <summary>
    /// Each package id adds a fixed set of item counts. Any other id adds nothing but still saves
    /// and posts the ticker.
    /// </summary>
    private void GiveLootPackage(int packageId)
    {
        switch (packageId)
        {
            case 1:
                AddItem(ItemType.Food9, 2);
                AddItem(ItemType.Food5, 2);
                AddItem(ItemType.Food7, 2);
                AddItem(ItemType.Camel, 5);
                AddItem(ItemType.DeadEyeBlue, 5);
                break;
            case 2:
                AddItem(ItemType.Food1, 3);
                AddItem(ItemType.Food4, 3);
                AddItem(ItemType.Food8, 3);
                AddItem(ItemType.Food7, 3);
                AddItem(ItemType.OGKush, 4);
                break;
            case 3:
                AddItem(ItemType.Food2, 2);
                AddItem(ItemType.Food7, 2);
                AddItem(ItemType.Food6, 2);
                AddItem(ItemType.Camel, 6);
                AddItem(ItemType.RedBullED, 5);
                break;
            case 4:
                AddItem(ItemType.Weed, 2);
                AddItem(ItemType.NVEC_Pill, 2);
                AddItem(ItemType.Kevlar_G, 2);
                AddItem(ItemType.RSA_RedeemCode, 1);
                AddItem(ItemType.Perfume, 2);
                break;
            case 5:
                AddItem(ItemType.BlueDreamCalifornia, 1);
                AddItem(ItemType.NorhernLights, 1);
                AddItem(ItemType.LemonHaze, 1);
                AddItem(ItemType.LAConfidential, 1);
                AddItem(ItemType.Ayahuasca, 1);
                break;
        }
        SaveInventory();

        GTA.UI.Notification.PostTicker($"{packageId} received!", false, true);
    }

    private void AddLevelChoice(string title, Action effect)
    {
        var item = new NativeItem(title);
        var choice = new ChoiceItem { Item = item, Effect = effect };
        levelChoices.Add(choice);

        // Only the first activation after ShowLevelUpMenu applies an effect. It then disables
        // every other choice. The picked item stays enabled, but choiceSelectedThisLevel makes
        // further activations no-ops.
        item.Activated += (s, e) =>
        {
            if (!choiceSelectedThisLevel)
            {
                choiceSelectedThisLevel = true;

                effect();
                foreach (var c in levelChoices)
                {
                    if (c.Item != item) c.Item.Enabled = false;
                }
            }
        };

        levelUpMenu.Add(item);
    }

    private void ShowLevelUpMenu()
    {
        // While the menu is already open, a repeat call leaves the existing choice state alone.
        if (levelUpMenuOpen) return;

        choiceSelectedThisLevel = false;
        // All choices are re-enabled and the one-pick flag is cleared so the next level gets a
        // fresh pick.
        foreach (var c in levelChoices) c.Item.Enabled = true;

        levelUpMenu.Visible = true;
        levelUpMenuOpen = true;
    }
    private string GetProgressionRank(int lvl)
    {
        string[] ranks = { "Errand Boy", "Associate", "Specialist", "The Management", "Cartel", "Shot Caller" };
        // The caps add up to a 119-level cycle, and each completed cycle raises the Roman numeral.
        // For example, level 1 gives "Errand Boy I", level 20 gives "Associate I" (index 19 is
        // past the first cap of 19), and level 120 starts over at "Errand Boy II".
        int[] caps = { 19, 25, 25, 15, 15, 20 };
        int totalCycle = 0;
        foreach (var cap in caps) totalCycle += cap;

        // Levels are treated as 1-based. For level 0, C# integer division gives -1 / 119 = 0 and
        // -1 % 119 = -1, which falls in the first bracket, so the result is "Errand Boy I".
        int prestigeIndex = (lvl - 1) / totalCycle;
        int currentLvlInCycle = (lvl - 1) % totalCycle;

        int rankIndex = 0;
        int sum = 0;
        for (int i = 0; i < caps.Length; i++)
        {
            if (currentLvlInCycle < sum + caps[i])
            {
                rankIndex = i;
                break;
            }
            sum += caps[i];
        }

        int prestigeLevel = prestigeIndex + 1;
        return ranks[rankIndex] + " " + ToRoman(prestigeLevel);
    }

    private string ToRoman(int number)
    {
        // Zero and negative inputs return an empty string rather than a numeral.
        if (number <= 0) return "";

        var map = new[] {
            new { Value = 1000, Symbol = "M" },
            new { Value = 900, Symbol = "CM" },
            new { Value = 500, Symbol = "D" },
            new { Value = 400, Symbol = "CD" },
            new { Value = 100, Symbol = "C" },
            new { Value = 90, Symbol = "XC" },
            new { Value = 50, Symbol = "L" },
            new { Value = Food8Boost, Symbol = "XL" },
            new { Value = 10, Symbol = "X" },
            new { Value = 9, Symbol = "IX" },
            new { Value = 5, Symbol = "V" },
            new { Value = 4, Symbol = "IV" },
            new { Value = 1, Symbol = "I" }
        };

        var result = "";
        // The conversion is greedy: the largest fitting value is subtracted repeatedly, moving
        // down the table in order. For example, 14 gives "X", then "IV".
        foreach (var item in map)
        {
            while (number >= item.Value)
            {
                result += item.Symbol;
                number -= item.Value;
            }
        }
        return result;
    }
    #endregion
}
