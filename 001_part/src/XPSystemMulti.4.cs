/*
 * Builds the LemonUI bag and inventory menus, lists the current character's owned items, and
 * consumes an item when its button is activated. UseItem picks the effect by item type and calls
 * the matching Activate method. Those methods keep their own active flags and end times in game
 * milliseconds, and most also write the end time into currentCharacter.effectEndTimes and set
 * saveDirty. Only after an activation succeeds is the inventory count decremented, saved and
 * redrawn, and a stacking on-screen visual added. ActivateWater undoes whichever effects are
 * flagged active, and UpdateItemVisuals prunes expired visuals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GTA;
using GTA.Math;
using GTA.Native;
using GTA.UI;
using LemonUI;
using LemonUI.Menus;

// Aliases to prevent ambiguity with GTA namespace
using Timer = System.Windows.Forms.Timer;

public partial class XPSystemMulti : Script
{
    #region Utility / Logic Methods

    /// <summary>
    /// Creates the pool and both menus and wires the bag menu's two buttons. It must run before
    /// RefreshInventory or UseItem touch _bagMenu or _inventoryMenu, since this is where both menus
    /// are created.
    /// </summary>
    private void SetupMenus()
    {
        _pool = new ObjectPool();
        _bagMenu = new NativeMenu("Bag Menu", "Your Looted Items");
        _inventoryMenu = new NativeMenu("Inventory", "Items");
        _pool.Add(_bagMenu);
        _pool.Add(_inventoryMenu);

        // Main Bag Menu items
        var invBtn = new NativeItem("Inventory");
        // Hides the bag and rebuilds the inventory list before showing it, so the counts on screen
        // match the dictionary at the moment the button is pressed.
        invBtn.Activated += (s, e) =>
        {
            _bagMenu.Visible = false;
            RefreshInventory();
            _inventoryMenu.Visible = true;
        };
        var closeBtn = new NativeItem("Close");
        // Close only hides the bag menu; no other state changes.
        closeBtn.Activated += (s, e) => _bagMenu.Visible = false;
        _bagMenu.Add(invBtn);
        _bagMenu.Add(closeBtn);
    }

    /// <summary>
    /// Rebuilds every row of the inventory menu from scratch, passing the rebuild as a callback to
    /// RefreshMenuPreserveSelection rather than running it directly.
    /// </summary>
    private void RefreshInventory()
    {
        RefreshMenuPreserveSelection(_inventoryMenu, () =>
        {
            _inventoryMenu.Clear();
            // Entries with a count of zero or less are skipped, and ToList copies the pairs before
            // the loop, so rows follow the dictionary's enumeration order at this moment.
            var owned = currentCharacter.inventory.Where(i => i.Value > 0).ToList();
            foreach (var item in owned)
            {
                // The key is copied into a local that the Activated handler captures, so each
                // button uses its own item type when it is pressed later.
                var type = item.Key;
                var count = item.Value;
                // The label is the name from GetItemDisplayName followed by the count, so three of
                // an item show as that name plus " x3".
                var btn = new NativeItem($"{GetItemDisplayName(type)} x{count}");
                btn.Activated += (s, e) => UseItem(type);
                _inventoryMenu.Add(btn);
            }
            // This is checked before Back is added, so "Empty" appears only when the loop added no
            // item rows. For example, an inventory holding only Weed with a count of 0 shows
            // Empty, then Back.
            if (_inventoryMenu.Items.Count == 0)
                _inventoryMenu.Add(new NativeItem("Empty"));

            // Back is always the last row; it swaps visibility back to the bag menu without
            // rebuilding it.
            var backBtn = new NativeItem("Back");
            backBtn.Activated += (s, e) =>
            {
                _inventoryMenu.Visible = false;
                _bagMenu.Visible = true;
            };
            _inventoryMenu.Add(backBtn);
        });
    }

    /// <summary>
    /// Each case decides whether the item was really consumed by setting used; a refused activation
    /// only posts a ticker and leaves the count untouched. A type that is not a key in the
    /// inventory returns at once, with no message.
    /// </summary>
    private void UseItem(ItemType type)
    {
        if (!currentCharacter.inventory.ContainsKey(type)) return;

        bool used = false;

        switch (type)
        {
            case ItemType.Weed:
                // UseItem checks the active flag itself before calling, so on this path the
                // Activate method's own duplicate guard is never reached.
                if (!_weedActive)
                {
                    ActivateWeed();
                    used = true;
                }
                else
                {
                    Notification.PostTicker("OG enhancer is already active.", false);
                }
                break;

            case ItemType.NVEC_Pill:
                // Also refused when the game already reports night vision in use, with the same
                // "already active" message in both cases.
                if (!_nvecActive && !Function.Call<bool>(Hash.GET_USINGNIGHTVISION))
                {
                    ActivateNVEC();
                    used = true;
                }
                else
                {
                    Notification.PostTicker("Nocturnal Pill is already active.", false);
                }
                break;

            case ItemType.DeadEyeBlue:
                if (!_deadEyeActive)
                {
                    ActivateDeadEye();
                    used = true;
                }
                else
                {
                    Notification.PostTicker("THC oil cartridge is already active.", false);
                }
                break;

            case ItemType.RedBullED:
                if (!_redBullActive)
                {
                    ActivateRedBull();
                    used = true;
                }
                else
                {
                    Notification.PostTicker("RedBull ED is already active.", false);
                }
                break;

            case ItemType.Kevlar_G:
                // Read before the call: a Kevlar refused at the cap is not consumed.
                used = _extendedKevlar < MAX_ARMOR;
                ActivateKevlar();
                break;

            // Always counted as used because ActivateRSA has no refusal path; a second use while
            // active extends the expiry instead.
            case ItemType.RSA_RedeemCode:
                ActivateRSA();
                used = true;
                break;

            case ItemType.CADR_RedeemCode:
                if (!_cadrActive && Function.Call<bool>(Hash.IS_PED_IN_COVER, GTA.Game.Player.Character, false))
                {
                    ActivateCADR();
                    // ActivateCADR refuses when there is no wanted level; the token is then kept.
                    used = _cadrActive;
                }
                else
                {
                    Notification.PostTicker("CADR token failed: Take cover first or Already active.", false);
                }
                break;

            case ItemType.NCIC_BioAlter:
                // Requires an active CADR and a wanted level above zero. Nothing checks whether
                // NCIC is already running, so each repeated use consumes a token while those two
                // conditions hold.
                if (_cadrActive && GTA.Game.Player.WantedLevel > 0)
                {
                    ActivateNCIC();
                    used = true;
                }
                else Notification.PostTicker("NCIC Bio-Alter token failed: Active CADR required or No wanted level.", false);
                break;

            case ItemType.Perfume:
                if (!_perfumeActive)
                {
                    ActivatePerfume();
                    used = true;
                }
                else
                {
                    Notification.PostTicker("Perfume is already active.", false);
                }
                break;

            case ItemType.MKultra_731:
                if (!_mkUltraActive)
                {
                    ActivateMKultra();
                    used = true;
                }
                else
                {
                    Notification.PostTicker("MKultra-731 Perfume is already active.", false);
                }
                break;

            case ItemType.WATER:
                // This flag list decides whether water is consumed and must name the same effects
                // ActivateWater clears. An effect added there but not here would make water refuse
                // when that effect is the only one active.
                if (_weedActive || _nvecActive || _deadEyeActive || _redBullActive || _blueDreamActive || _gelatoActive || _runtzActive || _lemonCherryGelatoActive || _ogKushActive || _sourDieselActive || _whiteWidowActive || _girlsScoutCookiesActive || _northernLightsActive || _lemonHazeActive || _laConfidentialActive || _cokecaineActive || _methActive || _ayahuascaActive || _fentActive || _shroomsActive || _lsdActive || _carnageActive || _camelActive)
                {
                    ActivateWater();
                    used = true;
                }
                else
                {
                    Notification.PostTicker("No active drug effects to remove.", false);
                }
                break;
            case ItemType.BlueDreamCalifornia:
                // The remaining effect cases follow the same one-line pattern: activate and mark
                // used when the flag is off, otherwise post an "already active" ticker.
                if (!_blueDreamActive) { ActivateBlueDreamCalifornia(); used = true; } else Notification.PostTicker("Blue Dream California is already active.", false);
                break;
            case ItemType.Gelato:
                if (!_gelatoActive) { ActivateGelato(); used = true; } else Notification.PostTicker("Gelato Cannabis is already active.", false);
                break;
            case ItemType.Runtz:
                if (!_runtzActive) { ActivateRuntz(); used = true; } else Notification.PostTicker("Runtz Cannabis is already active.", false);
                break;
            case ItemType.LemonCherryGelato:
                if (!_lemonCherryGelatoActive) { ActivateLemonCherryGelato(); used = true; } else Notification.PostTicker("Lemon Cherry Gelato Cannabis is already active.", false);
                break;
            case ItemType.OGKush:
                if (!_ogKushActive) { ActivateOGKush(); used = true; } else Notification.PostTicker("OG Kush is already active.", false);
                break;
            case ItemType.SourDiesel:
                if (!_sourDieselActive) { ActivateSourDiesel(); used = true; } else Notification.PostTicker("Sour Diesel Cannabis is already active.", false);
                break;
            case ItemType.WhiteWidow:
                if (!_whiteWidowActive) { ActivateWhiteWidow(); used = true; } else Notification.PostTicker("White Widow Cannabis is already active.", false);
                break;
            case ItemType.GirlsScoutCookies:
                if (!_girlsScoutCookiesActive) { ActivateGirlsScoutCookies(); used = true; } else Notification.PostTicker("Girls Scout Cookies Cannabis is already active", false);
                break;
            case ItemType.NorhernLights:
                if (!_northernLightsActive) { ActivateNorthernLights(); used = true; } else Notification.PostTicker("Northern Lights Cannabis is already active.", false);
                break;
            case ItemType.LemonHaze:
                if (!_lemonHazeActive) { ActivateLemonHaze(); used = true; } else Notification.PostTicker("Lemon Haze Cannabis is already active.", false);
                break;
            case ItemType.LAConfidential:
                if (!_laConfidentialActive) { ActivateLAConfidential(); used = true; } else Notification.PostTicker("LA Confidential Cannabis is already active.", false);
                break;
            case ItemType.Cokecaine:
                if (!_cokecaineActive) { ActivateCokecaine(); used = true; } else Notification.PostTicker("Cokecaine is already active.", false);
                break;
            case ItemType.Meth:
                if (!_methActive) { ActivateMeth(); used = true; } else Notification.PostTicker("Blue Sky Meth is already active.", false);
                break;
            case ItemType.Ayahuasca:
                if (!_ayahuascaActive) { ActivateAyahuasca(); used = true; } else Notification.PostTicker("Ayahuasca is already active.", false);
                break;
            case ItemType.Fent:
                if (!_fentActive) { ActivateFent(); used = true; } else Notification.PostTicker("Asiomexicano Fent is already active.", false);
                break;
            case ItemType.Shrooms:
                if (!_shroomsActive) { ActivateShrooms(); used = true; } else Notification.PostTicker("Purple Meanie Shrooms is already active.", false);
                break;
            case ItemType.LSD:
                if (!_lsdActive) { ActivateLSD(); used = true; } else Notification.PostTicker("LSD Microdots is already active.", false);
                break;
            case ItemType.Carnage:
                if (!_carnageActive) { ActivateCarnage(); used = true; } else Notification.PostTicker("Carnage tea is already active.", false);
                break;
            case ItemType.Camel:
                if (!_camelActive) { ActivateCamel(); used = true; } else Notification.PostTicker("Camel cigarrete is already active.", false);
                break;

            default:
                // This range test relies on the food item types being declared next to each other,
                // from Food1 to Food9, in the ItemType enum. Reordering the enum changes
                // which items count as food.
                if (type >= ItemType.Food1 && type <= ItemType.Food9)
                {
                    ActivateFood(type);
                    used = true;
                }
                else
                {
                    // The message shows the enum member name, since no display name is looked up
                    // on this path.
                    Notification.PostTicker($"{type} has no use yet.", false);
                }
                break;
        }

        // Every consumption side effect is gated on used, so a refused item leaves visuals, count
        // and saved inventory unchanged.
        if (used)
        {
            // Show visual effect for every stack used
            AddItemVisual(type, PedLootWindow);
            // Example: a count of 1 drops to 0 and the key is removed, so the item vanishes on the
            // next rebuild. SaveInventory then runs at once, unlike the Activate methods, which
            // only set saveDirty.
            currentCharacter.inventory[type]--;
            if (currentCharacter.inventory[type] <= 0) currentCharacter.inventory.Remove(type);
            SaveInventory();

            // Refresh UI if inventory menu is showing this item
            if (_activeInventoryMenu != null)
            {
                // Calls the overload that takes a menu, and only when _activeInventoryMenu is set;
                // otherwise no rebuild happens here.
                RefreshInventory(_activeInventoryMenu);
            }
        }
    }

    /// <summary>
    /// Looks up the first visual entry for this type. If one exists, the method raises Stacks and
    /// moves the expiry to now plus durationMs instead of adding a second entry. Example with 5000
    /// ms: a use at game time 1000 expires at 6000, and a second use at 3000 gives 2 stacks
    /// expiring at 8000. The method does nothing when no character is loaded.
    /// </summary>
    private void AddItemVisual(ItemType type, int durationMs = 5000)
    {
        if (currentCharacter == null) return;
        int now = Game.GameTime;
        var list = currentCharacter.activeItemVisuals;
        var existing = list.Find(v => v.Type == type);
        if (existing != null)
        {
            existing.Stacks++;               // each new stack shows another Z level
            existing.ExpireTime = now + durationMs;
        }
        else
        {
            list.Add(new ItemVisualEffect
            {
                Type = type,
                Stacks = 1,
                ExpireTime = now + durationMs
            });
        }
    }

    /// <summary>
    /// Nothing else in these methods removes visuals, so this must be called repeatedly for entries
    /// to disappear. An entry whose ExpireTime equals the current game time is already removed.
    /// </summary>
    private void UpdateItemVisuals()
    {
        if (currentCharacter == null) return;
        int now = Game.GameTime;
        // Remove expired effects based on each item's own expiry
        currentCharacter.activeItemVisuals.RemoveAll(v => v.ExpireTime <= now);
    }

    // ==================================================================================================
    // FOOD EFFECT IMPLEMENTATIONS
    // ==================================================================================================

    // The Weed consumable
    private void ActivateWeed()
    {
        // Repeats UseItem's guard so a direct call cannot stack the boost on top of an already
        // raised maximum.
        if (_weedActive)
        {
            Notification.PostTicker("OG enhancer is already active.", false);
            return;
        }
        var ped = GTA.Game.Player.Character;
        _weedActive = true;
        _weedEndTime = GTA.Game.GameTime + WeedDuration;
        // The pre-boost maximum is saved so ActivateWater can restore it; the Carnage clear in
        // ActivateWater restores from this same field. Example: a maximum of 200 with a boost of
        // 100 becomes 300, and health is filled to 300.
        _originalMaxHealth = ped.MaxHealth;
        ped.MaxHealth = _originalMaxHealth + WeedHealthBoost;
        ped.Health = ped.MaxHealth;
        // The end time is stored per item type on the character, and saveDirty marks it for a
        // later save instead of saving here.
        currentCharacter.effectEndTimes[ItemType.Weed] = _weedEndTime;
        saveDirty = true;
        Notification.PostTicker("OG enhancer consumed. Health boosted.", false);
    }

    private void ActivateNVEC()
    {
        // Checks the same two conditions as UseItem's NVEC case, so direct callers are refused
        // too.
        if (_nvecActive || Function.Call<bool>(Hash.GET_USINGNIGHTVISION))
        {
            Notification.PostTicker("Nocturnal Pill is already active.", false);
            return;
        }
        _nvecActive = true;
        // The 90000 ms duration is written here directly, unlike the effects that use a named
        // duration.
        _nvecEndTime = GTA.Game.GameTime + 90000; // 90 seconds
        Function.Call(Hash.SET_NIGHTVISION, true);
        currentCharacter.effectEndTimes[ItemType.NVEC_Pill] = _nvecEndTime;
        saveDirty = true;
        Notification.PostTicker("Nocturnal Pill consumed. Enhanced retinal response activated.", false);
    }

    /// <summary>
    /// Unlike the other Activate methods, this one does not return until its animation dictionary
    /// has loaded.
    /// </summary>
    private void ActivateDeadEye()
    {
        if (_deadEyeActive)
        {
            Notification.PostTicker("THC oil cartridge is already active.", false);
            return;
        }
        _deadEyeActive = true;
        _deadEyeEndTime = GTA.Game.GameTime + DeadEyeDuration;

        // Start smoking animation
        Function.Call(Hash.REQUEST_ANIM_DICT, "amb@world_human_smoking_pot@male@idle_a");
        while (!Function.Call<bool>(Hash.HAS_ANIM_DICT_LOADED, "amb@world_human_smoking_pot@male@idle_a")) Wait(0);
        // TASK_PLAY_ANIM needs the dictionary already loaded, which is why the loop above yields
        // with Wait(0) each frame until HAS_ANIM_DICT_LOADED reports it.
        Function.Call(Hash.TASK_PLAY_ANIM, GTA.Game.Player.Character.Handle,
            "amb@world_human_smoking_pot@male@idle_a", "givetake1_a",
            4.0f, -4.0f, -1, 16, 0.0f, false, false, false);

        // Time‑dilation – 2x slowdown
        float timeScale = 0.5f; // 1.0 = full, 0.5 = half speed
        // Halving the time scale slows the world, and the player modifiers below divide by the
        // scale to offset it. Run speed becomes 1.04 / 0.5 = 2.08, and weapon and melee damage
        // become 1.0 / 0.5 = 2.0, so changing timeScale changes all three.
        Function.Call(Hash.SET_TIME_SCALE, timeScale);
        Function.Call(Hash.SET_RUN_SPEED_MULTIPLIER_FOR_PLAYER, GTA.Game.Player, 1.04f / timeScale);
        Function.Call(Hash.SET_PLAYER_WEAPON_DAMAGE_MODIFIER, GTA.Game.Player, 1.0f / timeScale);
        Function.Call(Hash.SET_PLAYER_MELEE_WEAPON_DAMAGE_MODIFIER, GTA.Game.Player, 1.0f / timeScale);
        Function.Call(Hash.SPECIAL_ABILITY_ACTIVATE, GTA.Game.Player);
        currentCharacter.effectEndTimes[ItemType.DeadEyeBlue] = _deadEyeEndTime;
        saveDirty = true;
        Notification.PostTicker("THC oil cartridge used. Extreme time dilation activated!", false);
    }

    private void ActivateRedBull()
    {
        if (_redBullActive)
        {
            Notification.PostTicker("Red Bull is already active.", false);
            return;
        }
        var ped = GTA.Game.Player.Character;
        _redBullActive = true;
        // The boost lasts 30000 ms. The run speed and both damage modifiers set below are the same
        // player settings DeadEye writes, so while both are on, whichever was activated last
        // decides their values.
        _redBullEndTime = GTA.Game.GameTime + 30000; // 30 seconds speed boost

        Function.Call(Hash.SET_RUN_SPEED_MULTIPLIER_FOR_PLAYER, GTA.Game.Player, 1.3f); // 30% speed boost
        // Both damage modifiers take the value of PERFUME_SELL_MULTIPLIER, and ActivateWater later
        // resets them to 1.0.
        Function.Call(Hash.SET_PLAYER_WEAPON_DAMAGE_MODIFIER, GTA.Game.Player, PERFUME_SELL_MULTIPLIER);
        Function.Call(Hash.SET_PLAYER_MELEE_WEAPON_DAMAGE_MODIFIER, GTA.Game.Player, PERFUME_SELL_MULTIPLIER);
        currentCharacter.effectEndTimes[ItemType.RedBullED] = _redBullEndTime;
        saveDirty = true;
        Notification.PostTicker("RedBull ED consumed. Enhance speed activated!", false);
    }

    /// <summary>
    /// Checks every effect flag independently, undoes that effect's native or screen changes,
    /// clears the flag, and records in removed whether anything was active. Shared settings such as
    /// the time scale and run speed are always reset to the same 1.0, so the order of the blocks
    /// does not change the final state.
    /// </summary>
    private void ActivateWater()
    {
        var ped = GTA.Game.Player.Character;
        bool removed = false;
        // Remove Weed
        if (_weedActive)
        {
            // Health is clamped down to the restored maximum: with 280 health and a maximum
            // dropping from 300 to 200, health becomes 200.
            ped.MaxHealth = _originalMaxHealth;
            ped.Health = Math.Min(ped.Health, ped.MaxHealth);
            _weedActive = false;
            removed = true;
        }
        // Remove NVEC
        if (_nvecActive)
        {
            // Turns off the game's night vision, the setting ActivateNVEC turned on.
            Function.Call(Hash.SET_NIGHTVISION, false);
            _nvecActive = false;
            removed = true;
        }
        // Remove DeadEye
        if (_deadEyeActive)
        {
            // Returns time scale, run speed and both damage modifiers to 1.0, undoing the values
            // ActivateDeadEye set.
            Function.Call(Hash.SET_TIME_SCALE, 1.0f);
            Function.Call(Hash.SET_RUN_SPEED_MULTIPLIER_FOR_PLAYER, GTA.Game.Player, 1.0f);
            Function.Call(Hash.SET_PLAYER_WEAPON_DAMAGE_MODIFIER, GTA.Game.Player, 1.0f);
            Function.Call(Hash.SET_PLAYER_MELEE_WEAPON_DAMAGE_MODIFIER, GTA.Game.Player, 1.0f);
            _deadEyeActive = false;
            removed = true;
        }
        // Remove RedBull (cancel speed boost)
        if (_redBullActive)
        {
            Function.Call(Hash.SET_RUN_SPEED_MULTIPLIER_FOR_PLAYER, GTA.Game.Player, 1.0f);
            Function.Call(Hash.SET_PLAYER_WEAPON_DAMAGE_MODIFIER, GTA.Game.Player, 1.0f);
            Function.Call(Hash.SET_PLAYER_MELEE_WEAPON_DAMAGE_MODIFIER, GTA.Game.Player, 1.0f);
            _redBullActive = false;
            removed = true;
        }

        // --- BLUE DREAM CLEAR ---
        if (_blueDreamActive)
        {
            Function.Call(Hash.SET_TIME_SCALE, 1.0f);
            Screen.StopEffect(ScreenEffect.SwitchOpenMichaelIn);
            _blueDreamActive = false;
            // From this block through the Carnage block, each clear also removes its item's entry
            // from effectEndTimes.
            currentCharacter.effectEndTimes.Remove(ItemType.BlueDreamCalifornia);
            removed = true;
        }

        // --- GELATO CLEAR ---
        if (_gelatoActive)
        {
            Function.Call(Hash.SET_TIME_SCALE, 1.0f);
            Screen.StopEffect(ScreenEffect.FocusIn);
            _gelatoActive = false;
            currentCharacter.effectEndTimes.Remove(ItemType.Gelato);
            removed = true;
        }

        // --- RUNTZ CLEAR ---
        if (_runtzActive)
        {
            Function.Call(Hash.SET_TIME_SCALE, 1.0f);
            Screen.StopEffect(ScreenEffect.DmtFlightIntro);
            _runtzActive = false;
            currentCharacter.effectEndTimes.Remove(ItemType.Runtz);
            removed = true;
        }

        // --- LEMON CHERRY GELATO CLEAR ---
        if (_lemonCherryGelatoActive)
        {
            Function.Call(Hash.SET_TIME_SCALE, 1.0f);
            Screen.StopEffect(ScreenEffect.DrugsDrivingIn);
            _lemonCherryGelatoActive = false;
            currentCharacter.effectEndTimes.Remove(ItemType.LemonCherryGelato);
            removed = true;
        }

        // --- OG KUSH CLEAR ---
        if (_ogKushActive)
        {
            Function.Call(Hash.SET_TIME_SCALE, 1.0f);
            Screen.StopEffect(ScreenEffect.ChopVision);
            _ogKushActive = false;
            currentCharacter.effectEndTimes.Remove(ItemType.OGKush);
            removed = true;
        }

        // --- SOUR DIESEL CLEAR ---
        if (_sourDieselActive)
        {
            Function.Call(Hash.SET_TIME_SCALE, 1.0f);
            Screen.StopEffect(ScreenEffect.SwitchOpenFranklinIn);
            _sourDieselActive = false;
            currentCharacter.effectEndTimes.Remove(ItemType.SourDiesel);
            removed = true;
        }

        // --- WHITE WIDOW CLEAR ---
        if (_whiteWidowActive)
        {
            Function.Call(Hash.SET_TIME_SCALE, 1.0f);
            Screen.StopEffect(ScreenEffect.DontTazemeBro);
            _whiteWidowActive = false;
            currentCharacter.effectEndTimes.Remove(ItemType.WhiteWidow);
            removed = true;
        }

        // --- GIRLS SCOUTS COOKIES CLEAR ---
        if (_girlsScoutCookiesActive)
        {
            Function.Call(Hash.SET_TIME_SCALE, 1.0f);
            Screen.StopEffect(ScreenEffect.MpCelebLose);
            _girlsScoutCookiesActive = false;
            currentCharacter.effectEndTimes.Remove(ItemType.GirlsScoutCookies);
            removed = true;
        }

        // --- NORTHERN LIGHTS CLEAR ---
        if (_northernLightsActive)
        {
            Function.Call(Hash.SET_TIME_SCALE, 1.0f);
            Screen.StopEffect(ScreenEffect.DrugsMichaelAliensFightIn);
            _northernLightsActive = false;
            currentCharacter.effectEndTimes.Remove(ItemType.NorhernLights);
            removed = true;
        }

        // --- LEMON HAZE CLEAR ---
        if (_lemonHazeActive)
        {
            Function.Call(Hash.SET_TIME_SCALE, 1.0f);
            Screen.StopEffect(ScreenEffect.MpCelebWin);
            _lemonHazeActive = false;
            currentCharacter.effectEndTimes.Remove(ItemType.LemonHaze);
            removed = true;
        }

        // --- LA CONFIDENTIAL CLEAR ---
        if (_laConfidentialActive)
        {
            Function.Call(Hash.SET_TIME_SCALE, 1.0f);
            Screen.StopEffect(ScreenEffect.HeistCelebPassBw);
            _laConfidentialActive = false;
            currentCharacter.effectEndTimes.Remove(ItemType.LAConfidential);
            removed = true;
        }

        // --- COKECAINE CLEAR ---
        if (_cokecaineActive)
        {
            Function.Call(Hash.SET_RUN_SPEED_MULTIPLIER_FOR_PLAYER, GTA.Game.Player, 1.0f);
            // Stops the same DontTazemeBro screen effect that the White Widow block stops.
            Screen.StopEffect(ScreenEffect.DontTazemeBro);
            _cokecaineActive = false;
            currentCharacter.effectEndTimes.Remove(ItemType.Cokecaine);
            removed = true;
        }

        // --- METH CLEAR ---
        if (_methActive)
        {
            // Meth resets run speed and both damage modifiers and stops two screen effects.
            Function.Call(Hash.SET_RUN_SPEED_MULTIPLIER_FOR_PLAYER, GTA.Game.Player, 1.0f);
            Function.Call(Hash.SET_PLAYER_WEAPON_DAMAGE_MODIFIER, GTA.Game.Player, 1.0f);
            Function.Call(Hash.SET_PLAYER_MELEE_WEAPON_DAMAGE_MODIFIER, GTA.Game.Player, 1.0f);
            Screen.StopEffect(ScreenEffect.FocusOut);
            Screen.StopEffect(ScreenEffect.Rampage);
            _methActive = false;
            currentCharacter.effectEndTimes.Remove(ItemType.Meth);
            removed = true;
        }

        // --- AYAHUASCA CLEAR ---
        if (_ayahuascaActive)
        {
            Screen.StopEffect(ScreenEffect.DeathFailMpDark);
            _ayahuascaActive = false;
            currentCharacter.effectEndTimes.Remove(ItemType.Ayahuasca);
            removed = true;
        }

        // --- FENT CLEAR ---
        if (_fentActive)
        {
            Function.Call(Hash.SET_TIME_SCALE, 1.0f);
            Screen.StopEffect(ScreenEffect.SwitchOpenNeutralFib5);
            _fentActive = false;
            currentCharacter.effectEndTimes.Remove(ItemType.Fent);
            removed = true;
        }

        // --- SHROOMS CLEAR ---
        if (_shroomsActive)
        {
            Screen.StopEffect(ScreenEffect.FocusIn);
            Screen.StopEffect(ScreenEffect.DrugsTrevorClownsFight);
            _shroomsActive = false;
            currentCharacter.effectEndTimes.Remove(ItemType.Shrooms);
            removed = true;
        }

        // --- LSD CLEAR ---
        if (_lsdActive)
        {
            Screen.StopEffect(ScreenEffect.DmtFlight);
            _lsdActive = false;
            currentCharacter.effectEndTimes.Remove(ItemType.LSD);
            removed = true;
        }

        // --- CARNAGE CLEAR ---
        if (_carnageActive)
        {
            // Restores the maximum from _originalMaxHealth, the field ActivateWeed writes, and
            // clamps health down the same way as the Weed block.
            ped.MaxHealth = _originalMaxHealth;
            ped.Health = Math.Min(ped.Health, ped.MaxHealth);
            Function.Call(Hash.SET_RUN_SPEED_MULTIPLIER_FOR_PLAYER, GTA.Game.Player, 1.0f);
            Function.Call(Hash.SET_PLAYER_MELEE_WEAPON_DAMAGE_MODIFIER, GTA.Game.Player, 1.0f);
            Screen.StopEffect(ScreenEffect.SwitchOpenTrevorIn);
            Screen.StopEffect(ScreenEffect.DrugsDrivingOut);
            // Drops any persistent weather, forces EXTRASUNNY as the new persistent weather, then
            // clears the timecycle modifier.
            Function.Call(Hash.CLEAR_WEATHER_TYPE_PERSIST);
            Function.Call(Hash.SET_WEATHER_TYPE_NOW_PERSIST, "EXTRASUNNY");
            Function.Call(Hash.CLEAR_TIMECYCLE_MODIFIER);
            Function.Call(Hash.SET_TIMECYCLE_MODIFIER, "");
            _carnageActive = false;
            currentCharacter.effectEndTimes.Remove(ItemType.Carnage);

            removed = true;
        }

        // --- CAMEL CLEAR ---
        if (_camelActive)
        {
            // Camel only resets run speed.
            Function.Call(Hash.SET_RUN_SPEED_MULTIPLIER_FOR_PLAYER, GTA.Game.Player, 1.0f);
            _camelActive = false;
            removed = true;
        }

        // From UseItem this always takes the first branch, because UseItem checks the same flags
        // before calling; the second message is reached only by direct calls.
        if (removed)
        {
            Notification.PostTicker("W.A.T.E.R. consumed. All active effects removed.", false);
        }
        else
        {
            Notification.PostTicker("No active effects to remove.", false);
        }
    }

    /// <summary>
    /// Kevlar Garment – adds 100 armor per use, up to 600 total.
    /// </summary>
    private void ActivateKevlar()
    {
        // Only raises the _extendedKevlar counter; the ped's armor is not changed in this method.
        // Example with a cap of 600: 550 becomes 650 and is clamped to 600. A further use is then
        // refused here and, through UseItem's pre-check, not consumed.
        if (_extendedKevlar >= MAX_ARMOR)
        {
            Notification.PostTicker("Kevlar capacity at maximum.", false);
            return;
        }

        _extendedKevlar += 100;
        if (_extendedKevlar > MAX_ARMOR)
            _extendedKevlar = MAX_ARMOR;

        Notification.PostTicker($"Kevlar Garment applied. Protection: {_extendedKevlar}/{MAX_ARMOR}", false);
    }

    /// <summary>
    /// Places blips on nearby peds, auto‑removing them after the effect expires.
    /// </summary>
    private void ActivateRSA()
    {
        // A use while active adds RSADuration to the existing expiry instead of restarting it. For
        // example, with a 30000 ms duration and 10000 ms left, the new expiry is 40000 ms from
        // now.
        if (_rsaActive)
        {
            _rsaEndTime += RSADuration;
        }
        else
        {
            _rsaEndTime = GTA.Game.GameTime + RSADuration;
        }
        _rsaActive = true;

        // Find nearby peds within 80 meters
        var player = GTA.Game.Player.Character;
        // Keeps only peds that exist, are alive and human, are not the player, and are within
        // RSARadius of the player.
        var nearby = GTA.World.GetNearbyPeds(player, RSARadius)
                       .Where(p => p.Exists() && !p.IsDead && p != player && p.IsHuman);

        foreach (var ped in nearby)
        {
            // Check if we already have a blip for this ped
            bool already = _rsaBlips.Any(b => b.Exists() && b.Position.DistanceTo(ped.Position) < 1.0f);
            // Existing blips are matched by position, not by ped: any live blip within 1 m of this
            // ped counts, so the ped gets no new blip.
            if (already) continue;

            var blip = ped.AddBlip();
            blip.Color = (BlipColor)67;
            blip.Scale = 0.6f;
            blip.Name = "RSA Target";
            _rsaBlips.Add(blip);
        }

        // Persist the updated expiry time
        currentCharacter.effectEndTimes[ItemType.RSA_RedeemCode] = _rsaEndTime;
        // The entry is rewritten on every use, including extensions, so it always holds the latest
        // expiry.
        saveDirty = true;

        // The count is the size of _rsaBlips, so it includes blips kept from earlier uses, not
        // only those added by this scan.
        Notification.PostTicker($"RSA scan complete. {_rsaBlips.Count} pedestrians tracked.", false);
    }
    #endregion
}
