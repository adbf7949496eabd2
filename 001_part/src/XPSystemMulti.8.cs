/*
 * Runs an in-game trade loop with two outlets: a store menu that buys and sells items at list
 * prices, and a street-sale menu that sells to nearby pedestrians at randomized prices. Proximity
 * checks open the menus. Each menu rebuild reads the character inventory and the price tables, and
 * each button leads to a buy or sell method that moves money, updates the running totals, saves
 * the inventory and rebuilds the menu it came from. Trades in listed items feed two separate
 * counters that, past a cooldown and a threshold, may raise the wanted level. The _mkUltraActive
 * and _perfumeActive flags change prices, and the menu labels show those changes.
 */
using LemonUI;
using LemonUI.Menus;
using GTA;
using GTA.Native;
using GTA.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

public partial class XPSystemMulti : Script
{

    /// <summary>
    /// Rebuilds the purchase list inside RefreshMenuPreserveSelection. The rows run Back first,
    /// then a Quick Access block, then one block per category ordered by category key. Every
    /// ItemType value is offered whatever the inventory holds. Prices are read from _itemPrices at
    /// rebuild time, so BuyItem calls this after each purchase to keep the labels current.
    /// </summary>
    private void RefreshPurchaseMenu()
    {
        RefreshMenuPreserveSelection(_purchaseMenu, () =>
        {
            _purchaseMenu.Clear();

            // Back button default
            NativeItem back = new NativeItem("~r~Back");
            // Back hides this menu and shows the store menu again; it is always the first row.
            back.Activated += (s, e) =>
            {
                _purchaseMenu.Visible = false;
                _storeMenu.Visible = true;
            };
            _purchaseMenu.Add(back);

            // ======================================
            // Quick Access (Top Section, Categorized Styling)
            // ======================================
            List<ItemType> quickItems = Enum.GetValues(typeof(ItemType))
                .Cast<ItemType>()
                .Where(i => QuickAccessItems.Contains(i))
                .ToList();

            if (quickItems.Any())
            {
                NativeItem quickHeader = new NativeItem("~b~~h~Quick Access");
                // Disabled so the header row cannot be activated as if it were a purchase.
                quickHeader.Enabled = false;
                _purchaseMenu.Add(quickHeader);

                foreach (ItemType item in quickItems)
                {
                    int basePrice = _itemPrices[item];
                    // This is only the label price; BuyItem works out the same discount on its
                    // own. Example: base 250 with _mkUltraActive shows "$250 → $200". The cast
                    // truncates, so base 99 shows 79.
                    int price = _mkUltraActive ? (int)(basePrice * 0.8f) : basePrice;

                    NativeItem itemButton = new NativeItem(
                        $"~b~{GetItemDisplayName(item)}~s~ - ~g~${basePrice}" +
                        (_mkUltraActive ? $" → ~p~${price}" : ""),
                        ""
                    );
                    itemButton.Description = "~c~" + GetItemDescription(item) + "\n\n";
                    // item is the foreach variable, captured fresh on each pass, so each button
                    // buys its own type.
                    itemButton.Activated += (s, e) => BuyItem(item);

                    _purchaseMenu.Add(itemButton);
                }

                NativeItem quickSpacer = new NativeItem(" ");
                quickSpacer.Enabled = false;
                _purchaseMenu.Add(quickSpacer);
            }

            // ======================================
            // Remaining Items Grouped by Category
            // ======================================
            var grouped = Enum.GetValues(typeof(ItemType))
                .Cast<ItemType>()
                .Where(i => !QuickAccessItems.Contains(i) && i != ItemType.MKultra_731)
                .GroupBy(i => GetItemCategory(i))
                .OrderBy(g => g.Key);

            // Quick Access items are filtered out here so none is listed twice, and MKultra_731 is
            // left out of the category blocks. Groups follow the ordering of the key returned by
            // GetItemCategory.
            foreach (var group in grouped)
            {
                NativeItem header = new NativeItem($"~y~~h~{GetCategoryDisplayName(group.Key)}");
                header.Enabled = false;
                _purchaseMenu.Add(header);

                foreach (ItemType item in group)
                {
                    int basePrice = _itemPrices[item];
                    int price = _mkUltraActive ? (int)(basePrice * 0.8f) : basePrice;

                    NativeItem itemButton = new NativeItem(
                        $"{GetItemDisplayName(item)} - ~g~${basePrice}" +
                        (_mkUltraActive ? $" → ~p~${price}" : ""),
                        ""
                    );
                    itemButton.Description = "~c~" + GetItemDescription(item) + "\n\n";
                    itemButton.Activated += (s, e) => BuyItem(item);

                    _purchaseMenu.Add(itemButton);
                }

                // Blank row that separates categories; unlike the quick spacer it is left enabled.
                _purchaseMenu.Add(new NativeItem(" "));
            }
        });
    }



    /// <summary>
    /// Rebuilds the store sell list from the inventory, listing only entries with a positive count,
    /// in the same section layout as the purchase menu. The store refund is half the list price by
    /// integer division, so base 75 refunds 37; with _mkUltraActive that becomes (int)(37 * 1.7f) =
    /// 62. SellItem calls this after each sale.
    /// </summary>
    private void RefreshSellMenu()
    {
        RefreshMenuPreserveSelection(_sellMenu, () =>
        {
            _sellMenu.Clear();

            // Back Button
            NativeItem back = new NativeItem("~r~Back");
            back.Activated += (s, e) =>
            {
                _sellMenu.Visible = false;
                _storeMenu.Visible = true;
            };
            _sellMenu.Add(back);

            // ------------------------------
            // Quick Access Section
            // ------------------------------
            List<KeyValuePair<ItemType, int>> quickItems = currentCharacter.inventory
                .Where(i => i.Value > 0 && QuickAccessItems.Contains(i.Key))
                .ToList();

            if (quickItems.Any())
            {
                NativeItem quickHeader = new NativeItem("~b~~h~Quick Access");
                quickHeader.Enabled = false;
                _sellMenu.Add(quickHeader);

                foreach (var pair in quickItems)
                {
                    ItemType type = pair.Key;
                    int amount = pair.Value;
                    int basePrice = _itemPrices[type] / 2;
                    int price = _mkUltraActive ? (int)(basePrice * 1.7f) : basePrice;

                    NativeItem itemButton = new NativeItem(
                        $"~b~{GetItemDisplayName(type)}~s~ x{amount} - ~g~${basePrice}" +
                        (_mkUltraActive ? $" → ~p~${price}" : ""),
                        ""
                    );
                    itemButton.Description = "~c~" + GetItemDescription(type) + "\n\n";
                    itemButton.Activated += (s, e) => SellItem(type);

                    _sellMenu.Add(itemButton);
                }

                NativeItem quickSpacer = new NativeItem(" ");
                quickSpacer.Enabled = false;
                _sellMenu.Add(quickSpacer);
            }

            // ------------------------------
            // Remaining Items by Category
            // ------------------------------
            var grouped = currentCharacter.inventory
                .Where(i => i.Value > 0 && !QuickAccessItems.Contains(i.Key))
                .GroupBy(i => GetItemCategory(i.Key))
                .OrderBy(g => g.Key);

            foreach (var group in grouped)
            {
                // Category header (bolded yellow)
                NativeItem header = new NativeItem($"~y~~h~{GetCategoryDisplayName(group.Key)}");
                header.Enabled = false;
                _sellMenu.Add(header);

                foreach (var pair in group)
                {
                    ItemType type = pair.Key;
                    int amount = pair.Value;
                    int basePrice = _itemPrices[type] / 2;
                    int price = _mkUltraActive ? (int)(basePrice * 1.7f) : basePrice;

                    NativeItem itemButton = new NativeItem(
                        $"{GetItemDisplayName(type)} x{amount} - ~g~${basePrice}" +
                        (_mkUltraActive ? $" → ~p~${price}" : ""),
                        ""
                    );
                    itemButton.Description = "~c~" + GetItemDescription(type) + "\n\n";
                    itemButton.Activated += (s, e) => SellItem(type);

                    _sellMenu.Add(itemButton);
                }

                _sellMenu.Add(new NativeItem(" "));
            }

            // When nothing is owned only Back has been added, so a count of 1 means an empty list
            // and the "Empty" row is appended.
            if (_sellMenu.Items.Count <= 1)
                _sellMenu.Add(new NativeItem("Empty"));
        });
    }


    /// <summary>
    /// Charges the current price, or posts a ticker and stops if money is short. On success it
    /// records the spend in both the lifetime and interval totals, adds one unit, saves, runs the
    /// store illegal-trade check and rebuilds the purchase menu. Example: price 500 with
    /// _mkUltraActive costs 400, so a player holding 399 is refused and nothing changes.
    /// </summary>
    private void BuyItem(ItemType item)
    {
        // Always read from dictionary so it updates live
        int cost = _itemPrices[item];
        if (_mkUltraActive)
            cost = (int)(cost * 0.8f);

        // The test is strictly less than, so money exactly equal to the cost is enough.
        if (Game.Player.Money < cost)
        {
            GTA.UI.Notification.PostTicker($"You’re a broke-ass ninja. I’ll slap this {GetItemDisplayName(item)} (${cost}) in your face if you want it for free!.", false, false);
            return;
        }

        Game.Player.Money -= cost;
        currentCharacter.MoneyPurchasedTotal += cost;
        currentCharacter.intervalMoneyPurchasedTotal += cost;
        AddItem(item, 1);
        SaveInventory();
        HandleStoreIllegalTrade(item);
        // Only the purchase menu is rebuilt here; the sell menu shows the new unit the next time
        // RefreshSellMenu runs.
        RefreshPurchaseMenu();
    }


    /// <summary>
    /// Sells one unit back to the store for half its list price, raised by 1.7 under
    /// _mkUltraActive. It guards against items not owned, updates the inventory, money and both
    /// sold totals, runs the illegal-trade check, posts the result, saves, and rebuilds the sell
    /// menu.
    /// </summary>
    private void SellItem(ItemType item)
    {
        // Check if player has it
        if (!currentCharacter.inventory.ContainsKey(item) || currentCharacter.inventory[item] <= 0)
        {
            GTA.UI.Notification.PostTicker("Nothing in your bag.", false, false);

            return;
        }

        // Always read from dictionary so it updates live
        int refund = _itemPrices[item] / 2;
        if (_mkUltraActive)
            refund = (int)(refund * 1.7f);

        // Sell it directly
        currentCharacter.inventory[item]--;
        // The key is removed at zero, so both the guard above and the menus built from the
        // inventory treat the item as gone.
        if (currentCharacter.inventory[item] <= 0)
            currentCharacter.inventory.Remove(item);

        Game.Player.Money += refund;
        currentCharacter.MoneySoldTotal += refund;
        currentCharacter.intervalMoneySoldTotal += refund;
        // Store sales feed the same counter as store purchases, so buying and selling a listed
        // item both count toward the threshold.
        HandleStoreIllegalTrade(item);
        GTA.UI.Notification.PostTicker($"Offloaded {GetItemDisplayName(item)} x1 for ${refund}. Money: ${Game.Player.Money}", false, false);

        SaveInventory();
        RefreshSellMenu();
    }
    // ------------------------------
    // Store Illegal Trade Detection
    // ------------------------------
    private void HandleStoreIllegalTrade(ItemType item)
    {
        // Counts store trades in StoreIllegalItems and may raise the wanted level. A trade
        // arriving within _storeIllegalTradeCooldownMs of the last counted trade is ignored and
        // not counted. Once the count reaches _storeIllegalTradeThreshold, and the separate wanted
        // cooldown has passed, a random roll decides whether to trigger.
        if (!StoreIllegalItems.Contains(item)) return;

        int now = Game.GameTime;

        // Global cooldown check
        if (now - _lastStoreIllegalTradeTime < _storeIllegalTradeCooldownMs)
            return;

        // The timestamp only moves when a trade is counted, so a burst of trades inside the
        // cooldown adds just one to the count.
        _lastStoreIllegalTradeTime = now;
        _storeIllegalTradeCount++;

        if (_storeIllegalTradeCount < _storeIllegalTradeThreshold)
            return;

        // This second cooldown spaces out the wanted triggers; its timestamp is updated only when
        // the roll succeeds.
        if (now - _lastStoreWantedTriggerTime < _storeWantedCooldownMs)
            return;

        // Chance scaling
        int overThreshold = _storeIllegalTradeCount - _storeIllegalTradeThreshold;
        // Example: threshold 5 and count 8 give overThreshold 3 and a chance of 0.16. The 0.60 cap
        // is reached once the count is 25 past the threshold.
        float chance = 0.10f + (overThreshold * 0.02f);
        if (chance > 0.60f) chance = 0.60f;

        float roll = (float)new Random().NextDouble();
        if (roll < chance)
        {
            TriggerStoreWantedLevel();
            _lastStoreWantedTriggerTime = now;
        }
    }

    // ------------------------------
    // Trigger Store Wanted
    // ------------------------------
    private void TriggerStoreWantedLevel()
    {
        // The flag stops this from running again while the Wait below is still in progress.
        if (_storeWantedRecentlyTriggered) return;
        _storeWantedRecentlyTriggered = true;

        // Adds one star at a time, capped at _storeMaxWantedLevel. A player already above the cap
        // is lowered to it, because level plus one is clamped.
        int newLevel = Game.Player.WantedLevel + 1;
        if (newLevel > _storeMaxWantedLevel)
            newLevel = _storeMaxWantedLevel;

        Game.Player.WantedLevel = newLevel;

        GTA.UI.Notification.PostTicker(
            "[!] Unauthorized business activity detected. LSPD units en route.", false, false
        );

        // Drops the counter to half the threshold by integer division (5 becomes 2), so fewer
        // counted trades are needed to reach the threshold again than from zero.
        _storeIllegalTradeCount = _storeIllegalTradeThreshold / 2;

        // Script.Wait pauses this script for PedLootWindow before the flag clears, so the buy or
        // sell button that led here does not return until then.
        Script.Wait(PedLootWindow);
        _storeWantedRecentlyTriggered = false;
    }



    /// <summary>
    /// While a living ped of one of the nine supplier models is nearby, this shows the store prompt
    /// and opens the store menu on E or on the controller combo.
    /// </summary>
    private void CheckStoreInteraction()
    {
        Ped player = Game.Player.Character;

        Ped supplier = World.GetNearbyPeds(player, 3f)
            .Where(p => p.Exists() && !p.IsDead && (p.Model == _Supplier01 || p.Model == _Supplier02 || p.Model == _Supplier03 || p.Model == _Supplier04 || p.Model == _Supplier05 || p.Model == _Supplier06 || p.Model == _Supplier07 || p.Model == _Supplier08 || p.Model == _Supplier09))
            .OrderBy(p => p.Position.DistanceTo(player.Position))
            .FirstOrDefault();

        // The nearby search already limits peds to 3 units, so any supplier found also passes this
        // 4-unit check.
        if (supplier != null && player.Position.DistanceTo(supplier.Position) < 4f)
        {
            GTA.UI.Screen.ShowSubtitle("Press E or D-Pad Right to purchase merch", 1000);

            // Keyboard
            if (Game.IsKeyPressed(Keys.E))
                _storeMenu.Visible = true;

            // Controller
            bool pressedNow = lastInputWasController
     && Game.IsControlPressed(StoreCombo1)
     && Game.IsControlJustPressed(StoreCombo2);

            // The controller path only fires on an edge. It needs lastInputWasController,
            // StoreCombo1 held and StoreCombo2 just pressed, with the previous result false. E
            // opens the menu on every call while it is held.
            if (pressedNow && !storeComboPressedLastTick)
            {
                _storeMenu.Visible = true;
            }

            // This is only updated while a supplier is near, so on a later visit it still holds
            // the value from the last one.
            storeComboPressedLastTick = pressedNow;
        }
    }

    /// <summary>
    /// Creates the street-sale menu, registers it with _pool, and fills _npcSellPrices from
    /// _itemPrices for each ItemType, using 50 for any type that has no entry.
    /// </summary>
    private void SetupNpcBuyer()
    {
        _npcSellMenu = new NativeMenu("~u~Street Sale", "~p~“Consumers will consume.”");
        _pool.Add(_npcSellMenu);

        foreach (ItemType t in Enum.GetValues(typeof(ItemType)))
            _npcSellPrices[t] = _itemPrices.ContainsKey(t) ? _itemPrices[t] : 50;

    }
    /// <summary>
    /// Picks the nearest living human within 2 units who is not one of the supplier or exempted
    /// models, shows the sale prompt, and starts a sale with that ped on Y or the controller combo.
    /// The early return while the menu is visible stops a held Y from restarting the sale and
    /// engaging the ped again.
    /// </summary>
    private void CheckNpcBuyerInteraction()
    {
        // Don’t interfere if the menu is already visible
        if (_npcSellMenu.Visible) return;

        Ped player = Game.Player.Character;

        // Find nearby valid buyer NPC
        Ped buyer = World.GetNearbyPeds(player, 2.0f)
            .Where(p =>
                p.Exists() &&
                !p.IsDead &&
                p.IsHuman &&
                p.Model != _Supplier01 &&
                p.Model != _Supplier02 &&
                p.Model != _Supplier03 &&
                p.Model != _Supplier04 &&
                p.Model != _Supplier05 &&
                p.Model != _Supplier06 &&
                p.Model != _Supplier07 &&
                p.Model != _Supplier08 &&
                p.Model != _Supplier09 &&
                p.Model != _Excemption01 &&
                p.Model != _Excemption02 &&
                p.Model != _Excemption03
            )
            .OrderBy(p => p.Position.DistanceTo(player.Position))
            .FirstOrDefault();

        // With no buyer in range, no prompt is shown and npcSellComboPressedLastTick keeps its old
        // value.
        if (buyer == null) return;

        // Subtitle hint refreshed every tick (so it never disappears)
        GTA.UI.Screen.ShowSubtitle("Press Y or (contoller[Y]) to sell merch", 1000);

        // Keyboard trigger
        if (Game.IsKeyPressed(Keys.Y))
        {
            StartNpcSale(buyer);
        }

        // Controller trigger
        bool pressedNow = lastInputWasController && Game.IsControlPressed(NpcSellCombo1) && Game.IsControlJustPressed(NpcSellCombo2);
        // Uses the same edge detection as the store combo, with its own last-tick flag.
        if (pressedNow && !npcSellComboPressedLastTick)
        {
            StartNpcSale(buyer);
        }
        npcSellComboPressedLastTick = pressedNow;
    }


    /// <summary>
    /// Records the buyer and, the first time its handle is seen, rolls how many items it will buy.
    /// It then halts the ped, builds the menu for it and shows the menu. Random.Next excludes its
    /// upper bound, so with _perfumeActive a buyer takes 4 or 5 items and otherwise 0 to 3. A roll
    /// of 0 means the first sale attempt is refused. The entry is kept between visits, so reopening
    /// the same ped keeps its remaining count.
    /// </summary>
    private void StartNpcSale(Ped npc)
    {
        _activeNpcBuyer = npc;

        if (!_npcPurchaseRemaining.ContainsKey(npc.Handle))
        {
            if (_perfumeActive)
                _npcPurchaseRemaining[npc.Handle] = _rng.Next(4, 6);
            else
                _npcPurchaseRemaining[npc.Handle] = _rng.Next(0, 4);
        }
        EngageNpcSeller(npc);

        RefreshNpcSellMenu(npc);
        _npcSellMenu.Visible = true;
    }
    /// <summary>
    /// Clears the ped's tasks, holds it in place and turns it toward the player, then plays the
    /// idle animation on it. The dictionary is requested and polled every 10 ms until it loads,
    /// because TASK_PLAY_ANIM needs it in memory. Both the 500 ms Wait and this polling loop block
    /// the script.
    /// </summary>
    private void EngageNpcSeller(Ped npc)
    {
        Ped player = Game.Player.Character;

        // Stop any current tasks and face player
        Function.Call(Hash.CLEAR_PED_TASKS_IMMEDIATELY, npc.Handle);
        npc.Task.StandStill(-1);
        Function.Call(Hash.TASK_TURN_PED_TO_FACE_ENTITY, npc.Handle, player.Handle, -1);
        Script.Wait(500);

        // Request and play idle animation
        Function.Call(Hash.REQUEST_ANIM_DICT, "amb@world_human_hang_out_street@male_c@idle_a");
        while (!Function.Call<bool>(Hash.HAS_ANIM_DICT_LOADED, "amb@world_human_hang_out_street@male_c@idle_a"))
            Script.Wait(10);

        Function.Call(Hash.TASK_PLAY_ANIM,
            npc.Handle,
            "amb@world_human_hang_out_street@male_c@idle_a",
            "idle_a",
            2f,
            -2f,
            -1,
            1,
            0,
            false, false, false
        );
    }



    /// <summary>
    /// Clears the ped's tasks, waits WeedHealthBoost milliseconds, then sets it wandering. The null
    /// and Exists checks skip a ped that is gone by the time the sale ends.
    /// </summary>
    private void ReleaseNpcSeller(Ped npc)
    {
        if (npc == null || !npc.Exists()) return;

        Function.Call(Hash.CLEAR_PED_TASKS, npc.Handle);
        Script.Wait(WeedHealthBoost);
        npc.Task.WanderAround();
    }
    /// <summary>
    /// Builds the street-sale list for one buyer from the inventory, with the same Quick Access and
    /// category sections as the store menus and a Close row last instead of Back first. Labels show
    /// the base rate and, under _perfumeActive, the multiplied rate plus "markup", since the real
    /// payout in SellToNpcWithEconomy also applies a random multiplier.
    /// </summary>
    private void RefreshNpcSellMenu(Ped npc)
    {
        // The handle is read once, so the Close row and every sale button use the same
        // _npcPurchaseRemaining key for this buyer.
        int handle = npc.Handle;

        RefreshMenuPreserveSelection(_npcSellMenu, () =>
        {
            _npcSellMenu.Clear();

            // ------------------------------
            // Quick Access
            // ------------------------------
            List<KeyValuePair<ItemType, int>> quickItems = currentCharacter.inventory
                .Where(i => i.Value > 0 && QuickAccessItems.Contains(i.Key))
                .ToList();

            if (quickItems.Any())
            {
                NativeItem quickHeader = new NativeItem("~b~~h~Quick Access");
                quickHeader.Enabled = false;
                _npcSellMenu.Add(quickHeader);

                foreach (var pair in quickItems)
                {
                    ItemType type = pair.Key;
                    int amount = pair.Value;

                    int baseRate = _npcSellPrices[type];
                    int displayPrice = _perfumeActive ? (int)(baseRate * PERFUME_SELL_MULTIPLIER) : baseRate;

                    NativeItem itemButton = new NativeItem(
                        $"~b~{GetItemDisplayName(type)} x{amount} ~g~${baseRate}" +
                        (_perfumeActive ? $" ~p~→ ${displayPrice} + markup" : ""), ""
                    );
                    itemButton.Description = "~c~" + GetItemDescription(type) + "\n\n";
                    itemButton.Activated += (s, e) =>
                    {
                        // Restricted items stay in the list but are refused when activated, which
                        // leaves the inventory, money and the buyer's remaining count untouched.
                        if (RestrictedNpcSaleItems.Contains(type))
                        {
                            GTA.UI.Notification.PostTicker(
                                "Sale denied. Item restricted from civilian trade. Redirect to authorized supplier channel.",
                                false, false
                            );
                            return;
                        }

                        SellToNpcWithEconomy(npc, handle, type);
                    };

                    _npcSellMenu.Add(itemButton);
                }

                _npcSellMenu.Add(new NativeItem(" "));
            }

            // ------------------------------
            // Grouped by Category
            // ------------------------------
            var grouped = currentCharacter.inventory
                .Where(i => i.Value > 0 && !QuickAccessItems.Contains(i.Key))
                .GroupBy(i => GetItemCategory(i.Key))
                .OrderBy(g => g.Key);

            foreach (var group in grouped)
            {
                NativeItem header = new NativeItem($"~y~~h~{GetCategoryDisplayName(group.Key)}");
                header.Enabled = false;
                _npcSellMenu.Add(header);

                foreach (var pair in group)
                {
                    ItemType type = pair.Key;
                    int amount = pair.Value;

                    int baseRate = _npcSellPrices[type];
                    int displayPrice = _perfumeActive ? (int)(baseRate * PERFUME_SELL_MULTIPLIER) : baseRate;

                    NativeItem itemButton = new NativeItem(
                        $"{GetItemDisplayName(type)} x{amount} ~g~${baseRate}" +
                        (_perfumeActive ? $" ~p~→ ${displayPrice} + markup" : ""), ""
                    );
                    itemButton.Description = "~c~" + GetItemDescription(type) + "\n\n";
                    itemButton.Activated += (s, e) =>
                    {
                        if (RestrictedNpcSaleItems.Contains(type))
                        {
                            GTA.UI.Notification.PostTicker(
                                "Sale denied. Item restricted from civilian trade. Redirect to authorized supplier channel.",
                                false, false
                            );
                            return;
                        }

                        SellToNpcWithEconomy(npc, handle, type);
                    };

                    _npcSellMenu.Add(itemButton);
                }

                _npcSellMenu.Add(new NativeItem(" "));
            }

            // Close hides the menu, releases the ped and drops its remaining count, so the next
            // sale with that ped rolls a fresh count.
            NativeItem close = new NativeItem("~r~Close");
            close.Activated += (s, e) =>
            {
                _npcSellMenu.Visible = false;
                ReleaseNpcSeller(npc);
                _npcPurchaseRemaining.Remove(handle);
            };
            _npcSellMenu.Add(close);
        });
    }
    /// <summary>
    /// Sells one unit to the buyer. If its remaining count is used up it refuses and releases the
    /// ped. Otherwise it plays the deal animation, removes the unit, saves, and pays the base rate
    /// times the perfume multiplier times a random multiplier. It then updates the totals and
    /// remaining count, runs the street illegal-sale check, and either dismisses the buyer or
    /// rebuilds the menu. Example: rate 100, no perfume and a roll of 1.20 pays 120.
    /// </summary>
    private void SellToNpcWithEconomy(Ped npc, int handle, ItemType type)
    {
        // The indexer relies on StartNpcSale having already added this handle.
        if (_npcPurchaseRemaining[handle] <= 0)
        {
            GTA.UI.Notification.PostTicker("“I am no longer interested.”", false, false);
            _npcSellMenu.Visible = false;
            ReleaseNpcSeller(npc);
            return;
        }
        PlayDealAnimation(npc);

        // Remove item
        currentCharacter.inventory[type]--;
        if (currentCharacter.inventory[type] <= 0)
            currentCharacter.inventory.Remove(type);
        SaveInventory();

        // Economy payout
        int basePrice = _npcSellPrices[type];
        float perfumeMult = _perfumeActive ? PERFUME_SELL_MULTIPLIER : 1f;
        float rollMult = GetRandomEconomyMultiplier();
        int payout = (int)(basePrice * perfumeMult * rollMult);

        Game.Player.Money += payout;
        currentCharacter.MoneySoldTotal += payout;
        currentCharacter.intervalMoneySoldTotal+= payout;
        // Decremented after the payout, so the last allowed sale is completed before the refusal
        // below closes the menu.
        _npcPurchaseRemaining[handle]--;

        GTA.UI.Notification.PostTicker($"Sold {GetItemDisplayName(type)} for ${payout}", false, false);

        // Illegal tracking + cops
        HandleIllegalSale(type);

        // When this sale uses up the count the menu closes at once. Unlike Close, this keeps the
        // handle's entry at 0, so reopening this ped gives the refusal at the top.
        if (_npcPurchaseRemaining[handle] <= 0)
        {
            GTA.UI.Notification.PostTicker("“I am no longer interested.”", false, false);
            _npcSellMenu.Visible = false;
            ReleaseNpcSeller(npc);
        }
        else
        {
            RefreshNpcSellMenu(npc);
        }
    }




    /// <summary>
    /// Picks a payout multiplier from five bands with cumulative cutoffs: 35% chance of 1.10, 30%
    /// of 1.20, 20% of 1.30, 10% of 1.35, and 5% of PERFUME_SELL_MULTIPLIER.
    /// </summary>
    private float GetRandomEconomyMultiplier()
    {
        float roll = (float)new Random().NextDouble();

        if (roll < 0.35f) return 1.10f; // weak
        else if (roll < 0.65f) return 1.20f; // normal
        else if (roll < 0.85f) return 1.30f; // strong
        else if (roll < 0.95f) return 1.35f; // hot
        else return PERFUME_SELL_MULTIPLIER;// peak
    }

    /// <summary>
    /// Street-sale counterpart of HandleStoreIllegalTrade. It uses IllegalItems with its own
    /// counter, timestamps and cooldowns, so store and street activity never add to each other's
    /// count.
    /// </summary>
    private void HandleIllegalSale(ItemType type)
    {
        if (!IllegalItems.Contains(type)) return;

        int now = Game.GameTime;

        // Global cooldown
        if (now - _lastIllegalSaleTime < _illegalSaleCooldownMs)
            return;

        // Same rule as the store check: only a sale outside _illegalSaleCooldownMs of the last
        // counted sale increments the counter.
        _lastIllegalSaleTime = now;
        _illegalSaleCount++;

        if (_illegalSaleCount < _illegalSaleThreshold)
            return;

        // Optional extra cooldown between wanted triggers
        if (now - _lastWantedTriggerTime < _wantedCooldownMs)
            return;

        // Scale chance based on how far past threshold we are
        int overThreshold = _illegalSaleCount - _illegalSaleThreshold;
        float chance = 0.10f + (overThreshold * 0.02f);  // starts 10%, +2% per extra sale
        if (chance > 0.60f) chance = 0.60f;              // hard cap 60%

        float roll = (float)new Random().NextDouble();
        // Example: threshold 4 and count 10 give overThreshold 6 and a chance of 0.22.
        if (roll < chance)
        {
            TriggerStreetWantedLevel();
            _lastWantedTriggerTime = now;
        }
    }

    /// <summary>
    /// Follows the same steps as TriggerStoreWantedLevel, capped by _maxStreetWantedLevel and
    /// dropping the street counter to half its threshold.
    /// </summary>
    private void TriggerStreetWantedLevel()
    {
        if (_wantedRecentlyTriggered) return;
        _wantedRecentlyTriggered = true;

        int newLevel = Game.Player.WantedLevel + 1;
        if (newLevel > _maxStreetWantedLevel)
            newLevel = _maxStreetWantedLevel;

        Game.Player.WantedLevel = newLevel;
        GTA.UI.Notification.PostTicker("[!] Unauthorized business activity detected. LSPD units en route.", false, false);

        _illegalSaleCount = _illegalSaleThreshold / 2;

        // This Wait runs inside the sale button's handler, so that menu action does not finish
        // until PedLootWindow has passed.
        Script.Wait(PedLootWindow);
        _wantedRecentlyTriggered = false;
    }


}
