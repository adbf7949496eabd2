/*
 * Implements timed consumable effects and body looting for the player ped. Each Activate method
 * refuses a second dose while its flag is set. Otherwise it sets the flag, stores an end time in
 * game milliseconds and changes health, animation, time scale or screen effects. It then records
 * that end time in the current character's effectEndTimes and sets saveDirty. ResetAllEffects
 * reverses these changes for each flag that is set, then clears every flag and activeEffects.
 * LoadInventory and SaveInventory map a character's items and effect end times to one config
 * section per character key, while the helpers track shots, dead peds, money and weapons so
 * DetectLoot can decide when GenerateLoot rolls items.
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
using Control = GTA.Control;
using System.IO;

public partial class XPSystemMulti : Script
{
    // Meth
    private void ActivateMeth()
    {
        // The guard stops a second dose from stacking the health boost or restarting the timer, so
        // the end time set by the first dose stays in force.
        if (_methActive)
        {
            Notification.PostTicker("Blue Sky Meth is already active.", false, false);
            return;
        }

        _methActive = true;
        // The end time is an absolute Game.GameTime value: a dose taken at 100000 ms stores
        // 140000, the same value written to effectEndTimes below.
        _methEndTime = Game.GameTime + 40000;
        Ped player = Game.Player.Character;
        // Health is raised by _methboost and then clamped, so a player at 180 of 200 with a boost
        // of 50 ends at 200, not 230.
        player.Health += _methboost;
        if (player.Health > player.MaxHealth)
            player.Health = player.MaxHealth;

        // The loop yields one frame per pass with Script.Wait(0) until the dictionary is loaded,
        // because TASK_PLAY_ANIM needs it resident; it has no timeout, so this method does not
        // return until the load finishes.
        Function.Call(Hash.REQUEST_ANIM_DICT, "timetable@gardener@smoking_joint");
        while (!Function.Call<bool>(Hash.HAS_ANIM_DICT_LOADED, "timetable@gardener@smoking_joint")) Script.Wait(0);
        Function.Call(Hash.TASK_PLAY_ANIM, Game.Player.Character.Handle,
            "timetable@gardener@smoking_joint", "idle_cough",
            4f, -4f, -1, 16, 0f, false, false, false);
        // These multipliers persist until something sets them back; ResetAllEffects returns all
        // three to 1.0 when _methActive is set.
        Function.Call(Hash.SET_RUN_SPRINT_MULTIPLIER_FOR_PLAYER, Game.Player, 1.2f);
        Function.Call(Hash.SET_PLAYER_WEAPON_DAMAGE_MODIFIER, Game.Player, 2.0f);
        Function.Call(Hash.SET_PLAYER_MELEE_WEAPON_DAMAGE_MODIFIER, Game.Player, 2.0f);
        Screen.StartEffect(ScreenEffect.AmmuArmraid, 0, false);
        Screen.StartEffect(ScreenEffect.ZoomOut, 0, false);

        // Storing the end time and setting saveDirty lets SaveInventory write it as an Effect_
        // key, which LoadInventory reads back for this character.
        currentCharacter.effectEndTimes[ItemType.Meth] = _methEndTime;
        saveDirty = true;

        Notification.PostTicker("Blue Sky Meth smoked. Sensory distortion and enhance movement initiated.", false, false);
    }
    private void ActivateAyahuasca()
    {
        // This uses the same single-dose guard as meth, so a repeat only posts the ticker.
        if (_ayahuascaActive) { Notification.PostTicker("Ayahuasca is already active.", false, false); return; }
        _ayahuascaActive = true;
        _ayahuascaEndTime = Game.GameTime + 40000;
        Function.Call(Hash.REQUEST_ANIM_DICT, "amb@world_human_smoking_pot@male@idle_a");
        while (!Function.Call<bool>(Hash.HAS_ANIM_DICT_LOADED, "amb@world_human_smoking_pot@male@idle_a")) Script.Wait(0);
        Function.Call(Hash.TASK_PLAY_ANIM, Game.Player.Character.Handle,
            "amb@world_human_smoking_pot@male@idle_a", "idle_a",
            4f, -4f, -1, 16, 0f, false, false, false);
        // A time scale of 1.0 is normal game speed, so this call also replaces any slowdown left
        // by another dose, such as fentanyl's 0.5.
        float time = 1.0f;
        Function.Call(Hash.SET_TIME_SCALE, time);
        Screen.StartEffect(ScreenEffect.DrugsTrevor, 0, false);
        currentCharacter.effectEndTimes[ItemType.Ayahuasca] = _ayahuascaEndTime;
        saveDirty = true;
        Notification.PostTicker("Ayahuasca ingested. Sensory distortion initiated.", false, false);
    }
    private void ActivateFent()
    {
        if (_fentActive)
        {
            Notification.PostTicker("Asiomexicano Fent is already active.", false, false);
            return;
        }

        _fentActive = true;
        // Fentanyl uses the same 40000 ms span as the other drugs here, counted from the current
        // Game.GameTime.
        _fentEndTime = Game.GameTime + 40000;

        Ped player = Game.Player.Character;

        // Healing boost
        player.Health += _fentboost;
        // The clamp keeps the _fentboost heal from pushing health past MaxHealth.
        if (player.Health > player.MaxHealth)
            player.Health = player.MaxHealth;

        // Play animation
        Function.Call(Hash.REQUEST_ANIM_DICT, "amb@world_human_smoking_pot@male@idle_a");
        while (!Function.Call<bool>(Hash.HAS_ANIM_DICT_LOADED, "amb@world_human_smoking_pot@male@idle_a")) Script.Wait(0);
        Function.Call(Hash.TASK_PLAY_ANIM, Game.Player.Character.Handle,
            "amb@world_human_smoking_pot@male@idle_a", "idle_a",
            4f, -4f, -1, 16, 0f,
            false, false, false);

        // Apply time scale
        float time = 0.5f;
        // A scale of 0.5 runs the game at half speed; ResetAllEffects returns it to 1.0 only when
        // _fentActive is still set.
        Function.Call(Hash.SET_TIME_SCALE, time);

        // Visual effects
        Screen.StartEffect(ScreenEffect.DeathFailMpin, 0, false);

        // The end time is recorded under ItemType.Fent so it is saved as that item's Effect_ key.
        currentCharacter.effectEndTimes[ItemType.Fent] = _fentEndTime;
        saveDirty = true;

        Notification.PostTicker("Fentanyl shot. Sensory distortion and extreme time dilation initiated.", false, false);
    }
    private void ActivateShrooms()
    {
        if (_shroomsActive)
        {
            Notification.PostTicker("Purple Meanie Shrooms is already active.", false, false);
            return;
        }

        _shroomsActive = true;
        // Shrooms use the same 40000 ms span, so a dose at 100000 stores 140000.
        _shroomsEndTime = Game.GameTime + 40000;
        Function.Call(Hash.REQUEST_ANIM_DICT, "amb@world_human_smoking_pot@male@idle_a");
        while (!Function.Call<bool>(Hash.HAS_ANIM_DICT_LOADED, "amb@world_human_smoking_pot@male@idle_a")) Script.Wait(0);
        Function.Call(Hash.TASK_PLAY_ANIM, Game.Player.Character.Handle,
            "amb@world_human_smoking_pot@male@idle_a", "idle_a",
            4f, -4f, -1, 16, 0f,
            false, false, false);

        // Apply time scale
        float time = 1f;
        // This sets normal speed rather than slowing the game, so this dose changes only the
        // screen effects.
        Function.Call(Hash.SET_TIME_SCALE, time);

        // Visual effects
        Screen.StartEffect(ScreenEffect.CamPushInNeutral, 0, false);
        // Two screen effects are layered here, and both are stopped again by ResetAllEffects.
        Screen.StartEffect(ScreenEffect.HeistCelebPass, 0, false);

        currentCharacter.effectEndTimes[ItemType.Shrooms] = _shroomsEndTime;
        saveDirty = true;

        Notification.PostTicker("Shrooms consumed. Sensory distortion initiated.", false, false);
    }
    private void ActivateLSD()
    {
        if (_lsdActive)
        {
            Notification.PostTicker("LSD Microdots is already active.", false, false);
            return;
        }

        _lsdActive = true;
        // LSD uses the same 40000 ms span as the other short drugs.
        _lsdEndTime = Game.GameTime + 40000;
        Function.Call(Hash.REQUEST_ANIM_DICT, "amb@world_human_smoking_pot@male@idle_a");
        while (!Function.Call<bool>(Hash.HAS_ANIM_DICT_LOADED, "amb@world_human_smoking_pot@male@idle_a")) Script.Wait(0);
        Function.Call(Hash.TASK_PLAY_ANIM, Game.Player.Character.Handle,
            "amb@world_human_smoking_pot@male@idle_a", "idle_a",
            4f, -4f, -1, 16, 0f,
            false, false, false);

        // Apply time scale
        float time = 1f;
        Function.Call(Hash.SET_TIME_SCALE, time);

        // Visual effects
        Screen.StartEffect(ScreenEffect.MpAgencyArrest, 0, false);

        // The end time is recorded under ItemType.LSD so SaveInventory persists it.
        currentCharacter.effectEndTimes[ItemType.LSD] = _lsdEndTime;
        saveDirty = true;

        Notification.PostTicker("LSD Microdots dosed. Sensory distortion initiated.", false, false);
    }
    private void ActivateCarnage()
    {
        if (_carnageActive)
        {
            Notification.PostTicker("Carnage Tea is already active.", false, false);
            return;
        }

        _carnageActive = true;
        // Carnage lasts 180000 ms, three minutes, compared with the 40000 ms of the other doses in
        // this file.
        _carnageEndTime = Game.GameTime + 180000;

        Ped player = Game.Player.Character;

        // The pre-dose max health is kept so ResetAllEffects can restore it; AddPermanentHealth
        // also adds to this stored value, so permanent gains survive that restore.
        _originalMaxHealth = player.MaxHealth;

        // With a max of 200 and a CarnageHealthBoost of 100, the player becomes 300 of 300, since
        // health is refilled to the new maximum.
        player.MaxHealth = _originalMaxHealth + CarnageHealthBoost;
        player.Health = player.MaxHealth;

        Function.Call(Hash.REQUEST_ANIM_DICT, "timetable@gardener@smoking_joint");
        while (!Function.Call<bool>(Hash.HAS_ANIM_DICT_LOADED, "timetable@gardener@smoking_joint")) Script.Wait(0);
        Function.Call(Hash.TASK_PLAY_ANIM, Game.Player.Character.Handle,
            "timetable@gardener@smoking_joint", "idle_cough",
            4f, -4f, -1, 16, 0f, false, false, false);

        // performance boost
        Function.Call(Hash.SET_RUN_SPRINT_MULTIPLIER_FOR_PLAYER, Game.Player, 1.4f);
        // Only sprint speed and melee damage are boosted, and these are the two multipliers
        // ResetAllEffects sets back to 1.0 for Carnage.
        Function.Call(Hash.SET_PLAYER_MELEE_WEAPON_DAMAGE_MODIFIER, Game.Player, 2.0f);

        // visual effects
        Screen.StartEffect(ScreenEffect.DrugsTrevorClownsFight, 0, false);
        Screen.StartEffect(ScreenEffect.Halloween, 0, false);

        // halloween weather
        Function.Call(Hash.SET_WEATHER_TYPE_NOW_PERSIST, "HALLOWEEN");
        Function.Call((Hash)0x2C933ABF17A1DF41, "Halloween");

        // Track effect end
        currentCharacter.effectEndTimes[ItemType.Carnage] = _carnageEndTime;
        // As with the other doses, the end time goes into effectEndTimes and saveDirty marks the
        // character for saving.
        saveDirty = true;

        Notification.PostTicker("Carnage Tea consumed. Hell initiated.", false, false);
    }
    private void ResetAllEffects()
    {
        // The undo blocks read the active flags, so they must all run before the flag-clearing
        // block at the end of this method.
        Ped player = Game.Player.Character;


        // --- Weed ---
        if (_weedActive)
        {
            // The stored pre-dose maximum is restored first, then health is clamped so it cannot
            // exceed the lowered cap.
            player.MaxHealth = _originalMaxHealth; // Reset to true original
            if (player.Health > player.MaxHealth)
                player.Health = player.MaxHealth;
        }

        // --- NVEC ---
        if (_nvecActive)
            Function.Call(Hash.SET_NIGHTVISION, false);

        // --- DeadEye ---
        if (_deadEyeActive)
        {
            // DeadEye resets the time scale along with the sprint and damage multipliers that it
            // changes.
            Function.Call(Hash.SET_TIME_SCALE, 1f);
            Function.Call(Hash.SET_RUN_SPRINT_MULTIPLIER_FOR_PLAYER, Game.Player, 1.0f);
            Function.Call(Hash.SET_PLAYER_WEAPON_DAMAGE_MODIFIER, Game.Player, 1.0f);
            Function.Call(Hash.SET_PLAYER_MELEE_WEAPON_DAMAGE_MODIFIER, Game.Player, 1.0f);
        }

        // --- RedBull ---
        if (_redBullActive)
        {
            Function.Call(Hash.SET_RUN_SPRINT_MULTIPLIER_FOR_PLAYER, Game.Player, 1.0f);
            Function.Call(Hash.SET_PLAYER_WEAPON_DAMAGE_MODIFIER, Game.Player, 1.0f);
            Function.Call(Hash.SET_PLAYER_MELEE_WEAPON_DAMAGE_MODIFIER, Game.Player, 1.0f);
        }

        // --- RSA ---
        foreach (var b in _rsaBlips) if (b.Exists()) b.Delete();
        // The RSA blips are deleted and the police flags restored whether or not _rsaActive is
        // set.
        _rsaBlips.Clear();
        Function.Call(Hash.SET_POLICE_IGNORE_PLAYER, Game.Player, false);
        Function.Call(Hash.SET_DISPATCH_COPS_FOR_PLAYER, Game.Player, true);

        // --- Perfume ---
        if (_perfumeActive)
            currentCharacter.effectEndTimes.Remove(ItemType.Perfume);

        // --- MKUltra ---
        if (_mkUltraActive)
            currentCharacter.effectEndTimes.Remove(ItemType.MKultra_731);

        // --- Buds Blue Dream ---
        if (_blueDreamActive)
        {
            // Each bud block resets the time scale to 1.0 and stops only its own screen effect.
            Function.Call(Hash.SET_TIME_SCALE, 1.0f);
            Screen.StopEffect(ScreenEffect.SwitchSceneMichael); // purple blur
        }

        // --- Buds Gelato ---
        if (_gelatoActive)
        {
            Function.Call(Hash.SET_TIME_SCALE, 1.0f);
            Screen.StopEffect(ScreenEffect.CamPushInNeutral);
        }

        // --- Buds Runtz ---
        if (_runtzActive)
        {
            Function.Call(Hash.SET_TIME_SCALE, 1.0f);
            Screen.StopEffect(ScreenEffect.MpCelebWin); // colorful
        }

        // --- Buds Lemon Cherry Gelato ---
        if (_lemonCherryGelatoActive)
        {
            Function.Call(Hash.SET_TIME_SCALE, 1.0f);
            Screen.StopEffect(ScreenEffect.HeistCelebToast); // freestyle/tinted
        }

        // --- Buds OG Kush ---
        if (_ogKushActive)
        {
            Function.Call(Hash.SET_TIME_SCALE, 1.0f);
            Screen.StopEffect(ScreenEffect.MpHeistIn); // more grunged
        }

        // --- Buds Sour Diesel ---
        if (_sourDieselActive)
        {
            Function.Call(Hash.SET_TIME_SCALE, 1.0f);
            Screen.StopEffect(ScreenEffect.DrugsTrevorClownsFightIn);
        }

        // --- Buds White Widow ---
        if (_whiteWidowActive)
        {
            Function.Call(Hash.SET_TIME_SCALE, 1.0f);
            Screen.StopEffect(ScreenEffect.PauseToDrugs); // blur+tinted
        }

        // --- Buds Girl Scout Cookies ---
        if (_girlsScoutCookiesActive)
        {
            Function.Call(Hash.SET_TIME_SCALE, 1.0f);
            Screen.StopEffect(ScreenEffect.BeastLaunch); // purple
        }

        // --- Buds Northern Lights ---
        if (_northernLightsActive)
        {
            Function.Call(Hash.SET_TIME_SCALE, 1.0f);
            Screen.StopEffect(ScreenEffect.LostDeattention); // blur
        }

        // --- Buds Lemon Haze ---
        if (_lemonHazeActive)
        {
            Function.Call(Hash.SET_TIME_SCALE, 1.0f);
            Screen.StopEffect(ScreenEffect.MpSkycamFinaleTint);
        }

        // --- Buds LA Confidential ---
        if (_laConfidentialActive)
        {
            Function.Call(Hash.SET_TIME_SCALE, 1.0f);
            Screen.StopEffect(ScreenEffect.AmOrbitalCannon); // grayscale
        }

        // --- Cokecaine ---
        if (_cokecaineActive)
        {
            Function.Call(Hash.SET_RUN_SPRINT_MULTIPLIER_FOR_PLAYER, Game.Player, 1.0f);
            Screen.StopEffect(ScreenEffect.PauseToDrugs);
        }

        // --- meth ---
        if (_methActive)
        {
            // The multipliers go back to 1.0, the same reset the DeadEye and RedBull blocks
            // perform.
            Function.Call(Hash.SET_RUN_SPRINT_MULTIPLIER_FOR_PLAYER, Game.Player, 1.0f);
            Function.Call(Hash.SET_PLAYER_WEAPON_DAMAGE_MODIFIER, Game.Player, 1.0f);
            Function.Call(Hash.SET_PLAYER_MELEE_WEAPON_DAMAGE_MODIFIER, Game.Player, 1.0f);
            Screen.StopEffect(ScreenEffect.AmmuArmraid);
            Screen.StopEffect(ScreenEffect.ZoomOut);
        }

        // --- Ayahuasca ---
        if (_ayahuascaActive)
            Screen.StopEffect(ScreenEffect.DrugsTrevor);

        // --- Fent ---
        if (_fentActive)
        {
            Function.Call(Hash.SET_TIME_SCALE, 1.0f);
            Screen.StopEffect(ScreenEffect.DeathFailMpin);
        }

        // --- Shrooms ---
        if (_shroomsActive)
            Screen.StopEffect(ScreenEffect.CamPushInNeutral);
        Screen.StopEffect(ScreenEffect.HeistCelebPass);

        // --- LSD ---
        if (_lsdActive)
            Screen.StopEffect(ScreenEffect.MpAgencyArrest);

        // --- Carnage ---
        if (_carnageActive)
        {
            // restore original max health
            player.MaxHealth = _originalMaxHealth;
            // After the maximum drops back, health above it is cut down, so a player at 300 of 300
            // returns to 200 of 200.
            if (player.Health > player.MaxHealth)
                player.Health = player.MaxHealth;

            // reset performance multipliers
            Function.Call(Hash.SET_RUN_SPRINT_MULTIPLIER_FOR_PLAYER, Game.Player, 1.0f);
            Function.Call(Hash.SET_PLAYER_MELEE_WEAPON_DAMAGE_MODIFIER, Game.Player, 1.0f);

            // clear effects
            Screen.StopEffect(ScreenEffect.DrugsTrevorClownsFight);
            Screen.StopEffect(ScreenEffect.Halloween);

            // stop halloween weather
            Function.Call(Hash.CLEAR_WEATHER_TYPE_PERSIST);
            Function.Call(Hash.CLEAR_TIMECYCLE_MODIFIER);
            Screen.StopEffect(ScreenEffect.DrugsTrevorClownsFight);
        }
        if (_camelActive)
        {
            // Camel only changes the sprint multiplier, so that is the only value reset for it.
            Function.Call(Hash.SET_RUN_SPRINT_MULTIPLIER_FOR_PLAYER, Game.Player, 1.0f);
        }

        // -------------------
        // Clear flags
        _weedActive = false;
        _nvecActive = false;
        _deadEyeActive = false;
        _redBullActive = false;
        _rsaActive = false;
        _cadrActive = false;
        _perfumeActive = false;
        _mkUltraActive = false;
        _blueDreamActive = false;
        _gelatoActive = false;
        _runtzActive = false;
        _lemonCherryGelatoActive = false;
        _ogKushActive = false;
        _sourDieselActive = false;
        _whiteWidowActive = false;
        _girlsScoutCookiesActive = false;
        _northernLightsActive = false;
        _lemonHazeActive = false;
        _laConfidentialActive = false;
        _cokecaineActive = false;
        _methActive = false;
        _ayahuascaActive = false;
        _fentActive = false;
        _shroomsActive = false;
        _lsdActive = false;
        _carnageActive = false;
        _camelActive = false;

        // Clear activeEffects
        activeEffects.Clear();
    }
    private void LoadInventory()
    {
        // Without a current character nothing is loaded and the existing dictionaries stay as they
        // are.
        if (currentCharacter == null) return;

        // The inventory is replaced before the file check, so a missing config leaves an empty
        // inventory; effectEndTimes is only replaced further down, once the file exists.
        currentCharacter.inventory = new Dictionary<ItemType, int>();

        if (!File.Exists(configPath)) return;
        // The settings object is loaded once and then reused, including by SaveInventory.
        if (cfg == null) cfg = ScriptSettings.Load(configPath);

        // Each character gets its own section, named "Character_" followed by currentCharKey.
        string section = "Character_" + currentCharKey;

        // Load items
        foreach (ItemType item in Enum.GetValues(typeof(ItemType)))
        {
            // Every ItemType is read with a default of 0, and only positive counts are stored, so
            // items with zero or negative counts are simply absent keys.
            int qty = cfg.GetValue<int>(section, "Item_" + item.ToString(), 0);
            if (qty > 0) currentCharacter.inventory[item] = qty;
        }

        // Load explicit effects
        currentCharacter.effectEndTimes = new Dictionary<ItemType, int>();

        foreach (ItemType item in Enum.GetValues(typeof(ItemType)))
        {
            // End times are read the same way from Effect_ keys, and a stored 0 means that item
            // has no running effect.
            int endTime = cfg.GetValue<int>(section, "Effect_" + item.ToString(), 0);
            if (endTime > 0) currentCharacter.effectEndTimes[item] = endTime;
        }
    }
    private void SaveInventory()
    {
        if (currentCharacter == null) return;
        // SaveInventory does not check whether the file exists; the settings are loaded from
        // configPath whether or not it is there.
        if (cfg == null) cfg = ScriptSettings.Load(configPath);

        string section = "Character_" + currentCharKey;

        // Clear items
        foreach (ItemType item in Enum.GetValues(typeof(ItemType)))
        {
            // All Item_ keys are zeroed first, so an item removed from the dictionary is written
            // as 0 rather than keeping its old count.
            cfg.SetValue(section, "Item_" + item.ToString(), 0);
        }

        // Clear effects
        foreach (ItemType item in Enum.GetValues(typeof(ItemType)))
        {
            // Effect_ keys are zeroed the same way, so expired or removed effects read back as
            // absent when LoadInventory runs.
            cfg.SetValue(section, "Effect_" + item.ToString(), 0);
        }

        // Save items
        foreach (var kv in currentCharacter.inventory)
        {
            cfg.SetValue(section, "Item_" + kv.Key.ToString(), kv.Value);
        }

        // Save effects
        foreach (var kv in currentCharacter.effectEndTimes)
        {
            cfg.SetValue(section, "Effect_" + kv.Key.ToString(), kv.Value);
        }

        // Only this call writes the values to disk; the SetValue calls above change the in-memory
        // settings.
        cfg.Save();
    }
    /// <summary>
    /// Restores the cached cursor position of a menu after rebuildAction replaces its items,
    /// falling back to 0 for a menu with no cached index.
    /// </summary>
    private void RefreshMenuPreserveSelection(NativeMenu menu, Action rebuildAction)
    {
        int selectedIndex = 0;
        if (_lastSelectedIndex.ContainsKey(menu))
            selectedIndex = _lastSelectedIndex[menu];

        // rebuild the menu items
        rebuildAction();

        // restore selection
        if (menu.Items.Count > 0)
        {
            // The index is clamped to the new item count: a cached 7 with only 5 items selects
            // index 4.
            menu.SelectedIndex = Math.Min(selectedIndex, menu.Items.Count - 1);
        }

        // update cached selection whenever user scrolls; removed first, so each menu holds the
        // handler once however often it is refreshed
        menu.SelectedIndexChanged -= CacheSelectedIndex;
        menu.SelectedIndexChanged += CacheSelectedIndex;
    }
    private void CacheSelectedIndex(object s, SelectedEventArgs e)
    {
        // The cache is keyed by the menu object, so each menu keeps its own last position.
        _lastSelectedIndex[(NativeMenu)s] = ((NativeMenu)s).SelectedIndex;
    }
    /// <summary>
    /// Adds amount to the character's stored permanent boost and applies it at once to the current
    /// health as well as the maximum, then marks the character for saving.
    /// </summary>
    private void AddPermanentHealth(int amount)
    {
        Ped player = Game.Player.Character;

        // schema
        currentCharacter.PermanentHealthBoost += amount;

        // apply immediately, also to the max health an OG enhancer or Carnage restores at its end
        player.MaxHealth += amount;
        _originalMaxHealth += amount;
        player.Health += amount;

        // save
        saveDirty = true;

        Notification.PostTicker(
            $"Maximum Health is permanently increased by {amount}! Total Boost: {currentCharacter.PermanentHealthBoost}",
            false, true);
    }
    // ---------------------------
    // Helpers
    // ---------------------------
    void TrackShots()
    {
        // The last shot time lets DetectGunPickupLoot ignore ammo changes within 500 ms of firing.
        if (Game.Player.Character.IsShooting) _lastShotTime = Game.GameTime;
    }
    void TrackDeadPeds()
    {
        // Only the first dead ped within 8 meters that is not yet persistent is taken on each
        // pass; marking it persistent stops it from being picked again on later passes.
        var peds = World.GetNearbyPeds(Game.Player.Character, 8f);
        foreach (var p in peds)
        {
            if (!p.Exists())
            {
                continue;
            }

            if (p.IsDead && !p.IsPersistent)
            {
                _lastPedDeathTime = Game.GameTime;
                _lastLootPed = p;
                p.IsPersistent = true;
                break;
            }
        }
    }
    bool IsCop(Ped ped)
    {
        if (ped == null || !ped.Exists()) return false;
        // A ped counts as a cop only when its relationship group equals the hash of "COP".
        return ped.RelationshipGroup == (RelationshipGroup)Game.GenerateHash("COP");
    }
    bool DetectGunPickupLoot()
    {
        if (_lastLootPed == null) return false;
        // Loot only counts within PedLootWindow of the last recorded death, and not within 500 ms
        // of a shot, so firing and reloading are not read as a pickup.
        if (Game.GameTime - _lastPedDeathTime > PedLootWindow) return false;
        if (Game.GameTime - _lastShotTime < 500) return false;

        Ped player = Game.Player.Character;
        string key = CurrentCharKey;

        // With no cached weapon state for this character, any call inside the window counts as a
        // pickup.
        if (!_lastWeaponsPerChar.ContainsKey(key)) return true;
        var lastWeapons = _lastWeaponsPerChar[key];
        var lastAmmo = _lastWeaponAmmoPerChar[key];

        foreach (var w in player.Weapons)
        {
            // A weapon missing from the cached list, or any weapon with more ammo than before,
            // counts as looted.
            if (!lastWeapons.Contains(w.Hash)) return true;

            if (lastAmmo.TryGetValue(w.Hash, out int prev))
            {
                if (w.Ammo > prev) return true;
            }
        }

        return false;
    }
    void DetectLoot()
    {
        // Money is cached per player model name, e.g. a gain from 500 to 700 near a fresh body
        // counts once the cooldown has passed.
        string key = Game.Player.Character.Model.ToString();
        int playerMoney = Game.Player.Money;

        // ensure dictionaries are initialized for this char
        if (!_lastMoneyPerChar.ContainsKey(key)) _lastMoneyPerChar[key] = playerMoney;

        bool moneyLooted = playerMoney > _lastMoneyPerChar[key]
                           && CanLootNowForMoney()
                           && Game.GameTime - _lastPedDeathTime < PedLootWindow
                           && IsNearDeadPed();

        bool gunLooted = DetectGunPickupLoot() && CanLootNowForGun();

        // Either kind of loot triggers a single GenerateLoot call, and the shared _lastLootTime
        // starts the cooldown for both kinds.
        if (moneyLooted || gunLooted)
        {
            GenerateLoot();
            _lastLootTime = Game.GameTime;
        }

        // The caches are refreshed on every pass, looted or not, so the next pass compares against
        // the current money and weapons.
        _lastMoneyPerChar[key] = playerMoney;
        CacheWeaponState();
    }
    bool CanLootNowForMoney()
    {
        return Game.GameTime - _lastLootTime > LootCooldown;
    }
    bool CanLootNowForGun()
    {
        // Gun loot also needs the death window and a dead ped within 8 meters, the same checks
        // DetectLoot applies to money.
        return Game.GameTime - _lastLootTime > LootCooldown &&
               Game.GameTime - _lastPedDeathTime < PedLootWindow &&
               IsNearDeadPed();
    }
    void CacheWeaponState()
    {
        Ped player = Game.Player.Character;
        string key = CurrentCharKey;

        // Weapon hashes and ammo are stored per character key for comparison on the next pass.
        _lastWeaponsPerChar[key] = player.Weapons.ToList().Select(w => w.Hash).ToList();
        _lastWeaponAmmoPerChar[key] = new Dictionary<WeaponHash, int>();
        foreach (var w in player.Weapons) _lastWeaponAmmoPerChar[key][w.Hash] = w.Ammo;

        // The ped picked up by TrackDeadPeds is copied under the character key, and GenerateLoot
        // reads it from there to choose the loot table.
        _lastLootPedPerChar[key] = _lastLootPed;
    }
    bool IsNearDeadPed()
    {
        // Any dead ped within 8 meters qualifies here, persistent or not.
        return World.GetNearbyPeds(Game.Player.Character, 8f).Any(p => p.IsDead);
    }
    void GenerateLoot()
    {
        // The flag is set for the duration of this method and cleared only after the inventory is
        // saved.
        currentCharacter.isGeneratingLoot = true;

        currentCharacter.LootedTotal++;
        currentCharacter.intervalLootedTotal++;

        // Get the ped that was last looted for this character
        string key = CurrentCharKey;
        // A missing entry or a null ped falls through to the civilian table.
        Ped lootedPed = _lastLootPedPerChar.ContainsKey(key) ? _lastLootPedPerChar[key] : null;

        if (lootedPed != null && IsCop(lootedPed))
            GenerateCopLoot();
        else
            GenerateCivilianLoot();

        // The inventory is saved at once instead of waiting for saveDirty to be handled.
        SaveInventory();
        currentCharacter.isGeneratingLoot = false;

        // Reset so same ped isn't reused; CacheWeaponState copies _lastLootPed back at the end of
        // this pass, so that is cleared as well
        _lastLootPedPerChar[key] = null;
        _lastLootPed = null;
    }
    void GenerateCivilianLoot()
    {
        // Each block rolls independently, so one body can yield several groups; the first group
        // comes up about half the time.
        if (_rng.NextDouble() < .5)
        {
            AddItem(ItemType.Food6, 1);
            AddItem(ItemType.Food9, 1);
        }

        if (_rng.NextDouble() < .2)
        {
            AddItem(ItemType.Food5, 1);
            AddItem(ItemType.Food7, 1);
            AddItem(ItemType.Camel, 1);
        }

        if (_rng.NextDouble() < .5)
        {
            AddItem(ItemType.OGKush, 1);
            AddItem(ItemType.Shrooms, 1);
        }

        // Fentanyl drops on about one roll in ten, and the last group below uses the same chance.
        if (_rng.NextDouble() < .1)
        {
            AddItem(ItemType.Fent, 1);
        }

        if (_rng.NextDouble() < .15)
        {
            AddItem(ItemType.WATER, 1);
        }

        if (_rng.NextDouble() < .1)
        {
            AddItem(ItemType.Food3, 1);
            AddItem(ItemType.Food2, 1);
        }
    }
}
