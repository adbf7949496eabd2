/*
 * Drives a per-character progression and item-effect system from the game's tick. OnTick handles
 * menus and a controller combo that toggles the ledger menu, then calls the detection, tracking,
 * save, HUD, loot, store and inventory steps in a fixed order. After that it expires timed item
 * effects and rebuilds the list of active effect labels. A character is identified by the player
 * model's hash; when that changes, the old character is saved, effects are reset and stats are
 * read from that model's INI section. Kills, deaths, surrenders and money changes each award XP
 * scaled by the character's modifiers, and every expiry sets saveDirty so the removed end time
 * reaches a later save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GTA;
using GTA.Native;

public partial class XPSystemMulti : Script
{
    private void OnTick(object sender, EventArgs e)
    {
        uiPool.Process();
        // Detect current input device (keyboard vs controller)
        lastInputWasController = !GTA.Native.Function.Call<bool>((GTA.Native.Hash)0xA571D46727E2B718, 2);
        // The flag is true only when the last input came from a controller, LedgerCombo1 is held,
        // and LedgerCombo2 went down on this tick; keyboard input never toggles the ledger here.
        bool flag = lastInputWasController && GTA.Game.IsControlPressed(LedgerCombo1) && GTA.Game.IsControlJustPressed(LedgerCombo2);
        // Comparing with the previous tick's value means the menu flips once, on the tick the
        // combo becomes true, rather than on every tick it stays true.
        if (flag && !comboPressedLastTick)
        {
            ledgerMenu.Visible = !ledgerMenu.Visible;
        }
        comboPressedLastTick = flag;
        // This runs before the trackers so they work on the active model's stats. On a switch it
        // also resets lastMoney to the current balance, so TrackMoney sees a zero delta instead of
        // counting the difference between two characters' wallets.
        DetectCurrentCharacter();
        UpdateLedger();
        TrackKills();
        TrackDeath();
        TrackSurrender();
        TrackMoney();
        TrackFiveStarEscape();
        HandleIntervalWrapUp();
        AutoSave();
        DrawHud();
        TrackShots();
        TrackDeadPeds();
        DetectLoot();
        _pool.Process();
        CheckStoreInteraction();
        CheckNpcBuyerInteraction();
        LoadInventory();
        // Runs after the death and surrender trackers, so damage absorbed by extended Kevlar is
        // restored only after those checks have already read IsDead for this tick.
        HandleExtendedArmor();
        // Each expiry block below has the same shape: compare GameTime in milliseconds with the
        // stored end time, undo the game-side change, clear the flag, drop the entry from
        // effectEndTimes, mark the save dirty and post a ticker. Once the flag is false, later
        // ticks skip the block.
        if (_weedActive && GTA.Game.GameTime >= _weedEndTime)
        {
            GTA.Ped player2 = GTA.Game.Player.Character;
            // _originalMaxHealth is shared with the Carnage Tea expiry, so both effects restore
            // the same stored value.
            player2.MaxHealth = _originalMaxHealth;
            // Clamps current health to the restored maximum; for example, health 250 with max back
            // at 200 becomes 200, while health 150 stays 150.
            player2.Health = Math.Min(player2.Health, player2.MaxHealth);
            _weedActive = false;
            // LoadCharacter only rebuilds effectEndTimes from Effect_ keys greater than zero.
            // Removing the entry here keeps an expired effect from being carried into the saved
            // data.
            currentCharacter.effectEndTimes.Remove(XPSystemMulti.ItemType.Weed);
            saveDirty = true;
            GTA.UI.Notification.PostTicker("OG enhancer effect has worn off.", false, false);
        }
        if (_nvecActive)
        {
            if (GTA.Game.GameTime >= _nvecEndTime)
            {
                GTA.Native.Function.Call((GTA.Native.Hash)0x18F621F7A5B1F85D, false);
                _nvecActive = false;
                currentCharacter.effectEndTimes.Remove(XPSystemMulti.ItemType.NVEC_Pill);
                saveDirty = true;
                GTA.UI.Notification.PostTicker("Nocturnal Pill effect has worn off.", false, false);
            }
        }
        // The THC cartridge expiry resets four natives to 1f. Three of them take the player, and
        // that same group of three is reset again by RedBull ED and Meth.
        if (_deadEyeActive && GTA.Game.GameTime >= _deadEyeEndTime)
        {
            GTA.Native.Function.Call((GTA.Native.Hash)0x1D408577D440E81E, 1f);
            GTA.Native.Function.Call((GTA.Native.Hash)0x6DB47AA77FD94E09, GTA.Game.Player, 1f);
            GTA.Native.Function.Call((GTA.Native.Hash)0xCE07B9F7817AADA3, GTA.Game.Player, 1f);
            GTA.Native.Function.Call((GTA.Native.Hash)0x4A3DC7ECCC321032, GTA.Game.Player, 1f);
            _deadEyeActive = false;
            currentCharacter.effectEndTimes.Remove(XPSystemMulti.ItemType.DeadEyeBlue);
            saveDirty = true;
            GTA.UI.Notification.PostTicker("THC oil cartridge effect has worn off.", false, false);
        }
        if (_redBullActive && GTA.Game.GameTime >= _redBullEndTime)
        {
            GTA.Native.Function.Call((GTA.Native.Hash)0x6DB47AA77FD94E09, GTA.Game.Player, 1f);
            GTA.Native.Function.Call((GTA.Native.Hash)0xCE07B9F7817AADA3, GTA.Game.Player, 1f);
            GTA.Native.Function.Call((GTA.Native.Hash)0x4A3DC7ECCC321032, GTA.Game.Player, 1f);
            _redBullActive = false;
            currentCharacter.effectEndTimes.Remove(XPSystemMulti.ItemType.RedBullED);
            saveDirty = true;
            GTA.UI.Notification.PostTicker("RedBull ED effect has worn off.", false, false);
        }
        if (_rsaActive && GTA.Game.GameTime >= _rsaEndTime)
        {
            // Blips that the game no longer has are skipped instead of deleted. The list is then
            // emptied, so a later activation starts with no stale entries.
            foreach (GTA.Blip blip in _rsaBlips)
            {
                if (blip.Exists())
                {
                    blip.Delete();
                }
            }
            _rsaBlips.Clear();
            _rsaActive = false;
            currentCharacter.effectEndTimes.Remove(XPSystemMulti.ItemType.RSA_RedeemCode);
            saveDirty = true;
            GTA.UI.Notification.PostTicker("RSA token effect has expired.", false, false);
        }
        if (_cadrActive && GTA.Game.GameTime >= _cadrEndTime)
        {
            // The CADR expiry makes two player calls with opposite boolean arguments before
            // clearing its flag.
            GTA.Native.Function.Call((GTA.Native.Hash)0x32C62AA929C2DA6A, GTA.Game.Player, false);
            GTA.Native.Function.Call((GTA.Native.Hash)0xDB172424876553F4, GTA.Game.Player, true);
            _cadrActive = false;
            currentCharacter.effectEndTimes.Remove(XPSystemMulti.ItemType.CADR_RedeemCode);
            saveDirty = true;
            GTA.UI.Notification.PostTicker("CADR token expired. LSPD dispatch normalized.", false, false);
        }
        if (_perfumeActive)
        {
            // Perfume makes no native or screen call on expiry; only its flag, end time and save
            // state change.
            if (GTA.Game.GameTime >= _perfumeEndTime)
            {
                _perfumeActive = false;
                currentCharacter.effectEndTimes.Remove(XPSystemMulti.ItemType.Perfume);
                saveDirty = true;
                GTA.UI.Notification.PostTicker("Perfume effect has worn off.", false, false);
            }
        }
        if (_mkUltraActive && GTA.Game.GameTime >= _mkUltraEndTime)
        {
            GTA.Native.Function.Call((GTA.Native.Hash)0x0F07E7745A236711);
            _mkUltraActive = false;
            currentCharacter.effectEndTimes.Remove(XPSystemMulti.ItemType.MKultra_731);
            saveDirty = true;
            GTA.UI.Notification.PostTicker("MKultra-731 Perfume effect has worn off.", false, false);
        }
        // BlueDreamCali effect
        if (_blueDreamActive && (GTA.Game.GameTime >= _blueDreamEndTime))
        {
            // Most cannabis expiries share this native reset with 1f and then stop a screen effect
            // chosen by a number that differs from strain to strain.
            GTA.Native.Function.Call((GTA.Native.Hash)0x1D408577D440E81E, 1f);
            GTA.UI.Screen.StopEffect((GTA.UI.ScreenEffect)14);
            _blueDreamActive = false;
            currentCharacter.effectEndTimes.Remove(XPSystemMulti.ItemType.BlueDreamCalifornia);
            saveDirty = true;
            GTA.UI.Notification.PostTicker("Blue Dream California Cannabis effect has worn off.", false, false);
        }
        // Gelato effect
        if (_gelatoActive && (GTA.Game.GameTime >= _gelatoEndTime))
        {
            GTA.Native.Function.Call((GTA.Native.Hash)0x1D408577D440E81E, 1f);
            GTA.UI.Screen.StopEffect((GTA.UI.ScreenEffect)2);
            _gelatoActive = false;
            currentCharacter.effectEndTimes.Remove(XPSystemMulti.ItemType.Gelato);
            saveDirty = true;
            GTA.UI.Notification.PostTicker("Gelato Cannabis effect has worn off.", false, false);
        }
        // Runtz effect
        if (_runtzActive && (GTA.Game.GameTime >= _runtzEndTime))
        {
            GTA.Native.Function.Call((GTA.Native.Hash)0x1D408577D440E81E, 1f);
            GTA.UI.Screen.StopEffect((GTA.UI.ScreenEffect)62);
            _runtzActive = false;
            currentCharacter.effectEndTimes.Remove(XPSystemMulti.ItemType.Runtz);
            saveDirty = true;
            GTA.UI.Notification.PostTicker("Runtz 50/50 Cannabis effect has worn off.", false, false);
        }
        // LimeChery Gelato effect
        if (_lemonCherryGelatoActive && (GTA.Game.GameTime >= _lemonCherryGelatoEndTime))
        {
            GTA.Native.Function.Call((GTA.Native.Hash)0x1D408577D440E81E, 1f);
            GTA.UI.Screen.StopEffect((GTA.UI.ScreenEffect)64);
            _lemonCherryGelatoActive = false;
            currentCharacter.effectEndTimes.Remove(XPSystemMulti.ItemType.LemonCherryGelato);
            saveDirty = true;
            GTA.UI.Notification.PostTicker("Lemon Cherry Gelato Cannabis effect has worn off.", false, false);
        }
        // OGKush effect
        if (_ogKushActive && (GTA.Game.GameTime >= _ogKushEndTime))
        {
            GTA.Native.Function.Call((GTA.Native.Hash)0x1D408577D440E81E, 1f);
            GTA.UI.Screen.StopEffect((GTA.UI.ScreenEffect)61);
            _ogKushActive = false;
            currentCharacter.effectEndTimes.Remove(XPSystemMulti.ItemType.OGKush);
            saveDirty = true;
            GTA.UI.Notification.PostTicker("OG Kush effect has worn off.", false, false);
        }
        // SourDiesel effect
        if (_sourDieselActive && (GTA.Game.GameTime >= _sourDieselEndTime))
        {
            GTA.Native.Function.Call((GTA.Native.Hash)0x1D408577D440E81E, 1f);
            GTA.UI.Screen.StopEffect((GTA.UI.ScreenEffect)15);
            _sourDieselActive = false;
            currentCharacter.effectEndTimes.Remove(XPSystemMulti.ItemType.SourDiesel);
            saveDirty = true;
            GTA.UI.Notification.PostTicker("Sour Diesel Cannabis effect has worn off.", false, false);
        }
        // WhiteWidow effect
        if (_whiteWidowActive && (GTA.Game.GameTime >= _whiteWidowEndTime))
        {
            GTA.Native.Function.Call((GTA.Native.Hash)0x1D408577D440E81E, 1f);
            GTA.UI.Screen.StopEffect((GTA.UI.ScreenEffect)80);
            _whiteWidowActive = false;
            currentCharacter.effectEndTimes.Remove(XPSystemMulti.ItemType.WhiteWidow);
            saveDirty = true;
            GTA.UI.Notification.PostTicker("White Widow Cannabis effect has worn off.", false, false);
        }
        // Girl Scout Cookies effect
        if (_girlsScoutCookiesActive && (GTA.Game.GameTime >= _girlsScoutCookiesEndTime))
        {
            GTA.Native.Function.Call((GTA.Native.Hash)0x1D408577D440E81E, 1f);
            GTA.UI.Screen.StopEffect((GTA.UI.ScreenEffect)34);
            _girlsScoutCookiesActive = false;
            currentCharacter.effectEndTimes.Remove(XPSystemMulti.ItemType.GirlsScoutCookies);
            saveDirty = true;
            GTA.UI.Notification.PostTicker("Girl Scout Cookies Cannabis effect has worn off.", false, false);
        }
        // NorhernLights effect
        if (_northernLightsActive && (GTA.Game.GameTime >= _northernLightsEndTime))
        {
            GTA.Native.Function.Call((GTA.Native.Hash)0x1D408577D440E81E, 1f);
            GTA.UI.Screen.StopEffect((GTA.UI.ScreenEffect)48);
            _northernLightsActive = false;
            currentCharacter.effectEndTimes.Remove(XPSystemMulti.ItemType.NorhernLights);
            saveDirty = true;
            GTA.UI.Notification.PostTicker("Northern Lights Cannabis effect has worn off.", false, false);
        }
        // LemonHaze effect
        if (_lemonHazeActive && (GTA.Game.GameTime >= _lemonHazeEndTime))
        {
            GTA.Native.Function.Call((GTA.Native.Hash)0x1D408577D440E81E, 1f);
            GTA.UI.Screen.StopEffect((GTA.UI.ScreenEffect)32);
            _lemonHazeActive = false;
            currentCharacter.effectEndTimes.Remove(XPSystemMulti.ItemType.LemonHaze);
            saveDirty = true;
            GTA.UI.Notification.PostTicker("Lemon Haze Cannabis effect has worn off.", false, false);
        }
        // LAConfidential effect
        if (_laConfidentialActive && (GTA.Game.GameTime >= _laConfidentialEndTime))
        {
            GTA.Native.Function.Call((GTA.Native.Hash)0x1D408577D440E81E, 1f);
            // LA Confidential casts the Food7Boost member to ScreenEffect instead of using a
            // numeric literal like the other blocks.
            GTA.UI.Screen.StopEffect((GTA.UI.ScreenEffect)Food7Boost);
            _laConfidentialActive = false;
            currentCharacter.effectEndTimes.Remove(XPSystemMulti.ItemType.LAConfidential);
            saveDirty = true;
            GTA.UI.Notification.PostTicker("LA Confidential Cannabis effect has worn off.", false, false);
        }
        // Cokecaine effect
        if (_cokecaineActive && (GTA.Game.GameTime >= _cokecaineEndTime))
        {
            // Cokecaine resets only the first of the three player natives used by Meth and RedBull
            // ED.
            GTA.Native.Function.Call((GTA.Native.Hash)0x6DB47AA77FD94E09, GTA.Game.Player, 1f);
            GTA.UI.Screen.StopEffect((GTA.UI.ScreenEffect)80);
            _cokecaineActive = false;
            currentCharacter.effectEndTimes.Remove(XPSystemMulti.ItemType.Cokecaine);
            saveDirty = true;
            GTA.UI.Notification.PostTicker("Cokecaine effect has worn off.", false, false);
        }
        // Meth effect
        if (_methActive && (GTA.Game.GameTime >= _methEndTime))
        {
            GTA.Native.Function.Call((GTA.Native.Hash)0x6DB47AA77FD94E09, GTA.Game.Player, 1f);
            GTA.Native.Function.Call((GTA.Native.Hash)0xCE07B9F7817AADA3, GTA.Game.Player, 1f);
            GTA.Native.Function.Call((GTA.Native.Hash)0x4A3DC7ECCC321032, GTA.Game.Player, 1f);
            GTA.UI.Screen.StopEffect((GTA.UI.ScreenEffect)3);
            GTA.UI.Screen.StopEffect((GTA.UI.ScreenEffect)79);
            _methActive = false;
            currentCharacter.effectEndTimes.Remove(XPSystemMulti.ItemType.Meth);
            saveDirty = true;
            GTA.UI.Notification.PostTicker("Blue Sky Meth effect has worn off.", false, false);
        }
        // Ayahuasca effect
        if (_ayahuascaActive && (GTA.Game.GameTime >= _ayahuascaEndTime))
        {
            // Ayahuasca and LSD stop only their screen effect; they make no native reset.
            GTA.UI.Screen.StopEffect((GTA.UI.ScreenEffect)37);
            _ayahuascaActive = false;
            currentCharacter.effectEndTimes.Remove(XPSystemMulti.ItemType.Ayahuasca);
            saveDirty = true;
            GTA.UI.Notification.PostTicker("Ayahuasca effect has worn off.", false, false);
        }
        // Fent effect
        if (_fentActive && (GTA.Game.GameTime >= _fentEndTime))
        {
            GTA.Native.Function.Call((GTA.Native.Hash)0x1D408577D440E81E, 1f);
            GTA.UI.Screen.StopEffect((GTA.UI.ScreenEffect)66);
            _fentActive = false;
            currentCharacter.effectEndTimes.Remove(XPSystemMulti.ItemType.Fent);
            saveDirty = true;
            GTA.UI.Notification.PostTicker("Asiomexicano Fent effect has worn off.", false, false);
        }
        // Shrooms effect
        if (_shroomsActive && (GTA.Game.GameTime >= _shroomsEndTime))
        {
            // Shrooms stops two screen effects. Effect 2 is also the one Gelato stops on expiry.
            GTA.UI.Screen.StopEffect((GTA.UI.ScreenEffect)2);
            GTA.UI.Screen.StopEffect((GTA.UI.ScreenEffect)52);
            _shroomsActive = false;
            currentCharacter.effectEndTimes.Remove(XPSystemMulti.ItemType.Shrooms);
            saveDirty = true;
            GTA.UI.Notification.PostTicker("Purple Meanie Shrooms effect has worn off.", false, false);
        }
        // LSD effect
        if (_lsdActive && (GTA.Game.GameTime >= _lsdEndTime))
        {
            GTA.UI.Screen.StopEffect((GTA.UI.ScreenEffect)63);
            _lsdActive = false;
            currentCharacter.effectEndTimes.Remove(XPSystemMulti.ItemType.LSD);
            saveDirty = true;
            GTA.UI.Notification.PostTicker("LSD Microdots effect has worn off.", false, false);
        }
        // Carnage Tea effect 🍹
        if (_carnageActive && (GTA.Game.GameTime >= _carnageEndTime))
        {
            // Carnage Tea undoes the most state of any effect: health cap and clamp, two player
            // natives, two screen effects, and then a group of world calls that includes a weather
            // name.
            GTA.Ped player = GTA.Game.Player.Character;
            player.MaxHealth = _originalMaxHealth;
            player.Health = Math.Min(player.Health, player.MaxHealth);
            GTA.Native.Function.Call((GTA.Native.Hash)0x6DB47AA77FD94E09, GTA.Game.Player, 1f);
            GTA.Native.Function.Call((GTA.Native.Hash)0x4A3DC7ECCC321032, GTA.Game.Player, 1f);
            GTA.UI.Screen.StopEffect((GTA.UI.ScreenEffect)16);
            GTA.UI.Screen.StopEffect((GTA.UI.ScreenEffect)64);
            GTA.Native.Function.Call((GTA.Native.Hash)0xCCC39339BEF76CF5);
            GTA.Native.Function.Call((GTA.Native.Hash)0xED712CA327900C8A, "EXTRASUNNY");
            GTA.Native.Function.Call((GTA.Native.Hash)0x0F07E7745A236711);
            GTA.Native.Function.Call((GTA.Native.Hash)0x2C933ABF17A1DF41, "");
            _carnageActive = false;
            currentCharacter.effectEndTimes.Remove(XPSystemMulti.ItemType.Carnage);
            saveDirty = true;
            GTA.UI.Notification.PostTicker("Carnage Tea effect has worn off.", false, false);
        }
        // Camel Ciggarete effect
        if (_camelActive && (GTA.Game.GameTime >= _camelEndTime))
        {
            GTA.Ped player = GTA.Game.Player.Character;
            GTA.Native.Function.Call((GTA.Native.Hash)0x6DB47AA77FD94E09, GTA.Game.Player, 1f);
            _camelActive = false;
            currentCharacter.effectEndTimes.Remove(XPSystemMulti.ItemType.Camel);
            saveDirty = true;
            GTA.UI.Notification.PostTicker("Nicotine effect has worn off.", false, false);
        }

        // The label list is rebuilt from scratch every tick, after expiries have run, so every
        // active flag here has an end time still in the future. Integer division truncates the
        // remainder: an end time of 65000 at GameTime 60500 leaves 4500 ms, shown as "4s", and the
        // final second shows "0s".
        activeEffects.Clear();
        if (_weedActive) activeEffects.Add("OG enhancer:" + ((_weedEndTime - GTA.Game.GameTime) / 1000).ToString() + "s");
        if (_nvecActive) activeEffects.Add("Nocturnal Pill:" + ((_nvecEndTime - GTA.Game.GameTime) / 1000).ToString() + "s");
        if (_deadEyeActive) activeEffects.Add("THC Vape:" + ((_deadEyeEndTime - GTA.Game.GameTime) / 1000).ToString() + "s");
        if (_redBullActive) activeEffects.Add("RedBull ED:" + ((_redBullEndTime - GTA.Game.GameTime) / 1000).ToString() + "s");
        if (_rsaActive) activeEffects.Add("RSA token:" + ((_rsaEndTime - GTA.Game.GameTime) / 1000).ToString() + "s");
        if (_cadrActive) activeEffects.Add("CADR token:" + ((_cadrEndTime - GTA.Game.GameTime) / 1000).ToString() + "s");
        if (_perfumeActive) activeEffects.Add("Perfume:" + ((_perfumeEndTime - GTA.Game.GameTime) / 1000).ToString() + "s");
        if (_mkUltraActive) activeEffects.Add("MKultra-731:" + ((_mkUltraEndTime - GTA.Game.GameTime) / 1000).ToString() + "s");
        if (_blueDreamActive) activeEffects.Add("Blue Dream Cali:" + ((_blueDreamEndTime - GTA.Game.GameTime) / 1000).ToString() + "s");
        if (_gelatoActive) activeEffects.Add("Gelato:" + ((_gelatoEndTime - GTA.Game.GameTime) / 1000).ToString() + "s");
        if (_runtzActive) activeEffects.Add("Runtz 50/50:" + ((_runtzEndTime - GTA.Game.GameTime) / 1000).ToString() + "s");
        if (_lemonCherryGelatoActive) activeEffects.Add("LimeChery Gelato:" + ((_lemonCherryGelatoEndTime - GTA.Game.GameTime) / 1000).ToString() + "s");
        if (_ogKushActive) activeEffects.Add("OG Kush:" + ((_ogKushEndTime - GTA.Game.GameTime) / 1000).ToString() + "s");
        if (_sourDieselActive) activeEffects.Add("Sour Diesel:" + ((_sourDieselEndTime - GTA.Game.GameTime) / 1000).ToString() + "s");
        if (_whiteWidowActive) activeEffects.Add("White Widow:" + ((_whiteWidowEndTime - GTA.Game.GameTime) / 1000).ToString() + "s");
        if (_girlsScoutCookiesActive) activeEffects.Add("G-Scout Cookies:" + ((_girlsScoutCookiesEndTime - GTA.Game.GameTime) / 1000).ToString() + "s");
        if (_northernLightsActive) activeEffects.Add("Northern Lights:" + ((_northernLightsEndTime - GTA.Game.GameTime) / 1000).ToString() + "s");
        if (_lemonHazeActive) activeEffects.Add("Lemon Haze:" + ((_lemonHazeEndTime - GTA.Game.GameTime) / 1000).ToString() + "s");
        if (_laConfidentialActive) activeEffects.Add("LA Confidential:" + ((_laConfidentialEndTime - GTA.Game.GameTime) / 1000).ToString() + "s");
        if (_cokecaineActive) activeEffects.Add("Cokecaine:" + ((_cokecaineEndTime - GTA.Game.GameTime) / 1000).ToString() + "s");
        if (_methActive) activeEffects.Add("Blue Sky Meth:" + ((_methEndTime - GTA.Game.GameTime) / 1000).ToString() + "s");
        if (_ayahuascaActive) activeEffects.Add("Ayahuasca:" + ((_ayahuascaEndTime - GTA.Game.GameTime) / 1000).ToString() + "s");
        if (_fentActive) activeEffects.Add("Fentanyl:" + ((_fentEndTime - GTA.Game.GameTime) / 1000).ToString() + "s");
        if (_shroomsActive) activeEffects.Add("Purple Shrooms:" + ((_shroomsEndTime - GTA.Game.GameTime) / 1000).ToString() + "s");
        if (_lsdActive) activeEffects.Add("LSD Microdots:" + ((_lsdEndTime - GTA.Game.GameTime) / 1000).ToString() + "s");
        if (_carnageActive) activeEffects.Add("Carnage Tea:" + ((_carnageEndTime - GTA.Game.GameTime) / 1000).ToString() + "s");
        if (_camelActive) activeEffects.Add("Camel Ciggarete:" + ((_camelEndTime - GTA.Game.GameTime) / 1000).ToString() + "s");
    }

    private void HandleExtendedArmor()
    {
        // Extended Kevlar absorbs health and armor loss between ticks by restoring the last
        // snapshot and subtracting the damage from its own pool.
        GTA.Ped player = GTA.Game.Player.Character;
        // Nothing happens while the ped is missing or dead, so the snapshot keeps its last living
        // values.
        if (!player.Exists() || player.IsDead) return;
        // A zero _lastHealth acts as the "no snapshot yet" marker; the first pass only records
        // health and armor and absorbs nothing.
        if (_lastHealth == 0)
        {
            _lastHealth = player.Health;
            _lastArmor = player.Armor;
        }
        else
        {
            // Health and armor losses are summed, so gains offset losses. For example, losing 20
            // health while gaining 50 armor gives -30, and nothing is absorbed.
            int healthLost = _lastHealth - player.Health;
            int armorLost = _lastArmor - player.Armor;
            int totalDamage = healthLost + armorLost;
            if (totalDamage > 0 && _extendedKevlar > 0)
            {
                // Worked case: health 200 to 170 and armor 50 to 40 is 40 damage. With 25 Kevlar,
                // health and armor return to 200 and 50, Kevlar drops to -15, the 15 overflow is
                // taken from health to leave 185, and Kevlar ends at 0.
                player.Health = _lastHealth;
                player.Armor = _lastArmor;
                _extendedKevlar -= totalDamage;
                if (_extendedKevlar < 0)
                {
                    int overflow = -_extendedKevlar;
                    _extendedKevlar = 0;
                    player.Health -= overflow;
                }
            }
            // The snapshot is taken after any restoration, so the next tick measures damage from
            // the corrected values instead of counting absorbed damage again.
            _lastHealth = player.Health;
            _lastArmor = player.Armor;
        }
    }

    private void DetectCurrentCharacter()
    {
        // The character key is the decimal string of the current player model's hash, so peds with
        // the same model share one stats section.
        string modelKey = GTA.Game.Player.Character.Model.Hash.ToString();
        if (currentCharKey != modelKey)
        {
            // Saving and resetting effects happen while currentCharKey and currentCharacter still
            // refer to the previous model, before they are switched.
            SaveCurrentCharacterData();
            ResetAllEffects();
            currentCharKey = modelKey;
            currentCharacter = LoadCharacter(modelKey);
            lastMoney = GTA.Game.Player.Money;
            // Both latches are cleared so a death or arrest that was in progress under the
            // previous model does not block counting for the new one.
            deathHandled = false;
            surrenderHandled = false;
            // Five-star escape tracking is reset as well, so an escape in progress is not credited
            // across a switch.
            ResetFiveStar();
        }
    }

    private XPSystemMulti.CharacterStats LoadCharacter(string key)
    {
        XPSystemMulti.CharacterStats stats = new XPSystemMulti.CharacterStats();
        // Without a config file, default stats are returned at once; they are not stored in
        // Characters and no permanent health boost is applied.
        if (!File.Exists(configPath))
        {
            return stats;
        }

        GTA.ScriptSettings settings = GTA.ScriptSettings.Load(configPath);
        // Every key is read from a section named after the model key; for example, key 123 reads
        // from "Character_123". Missing keys fall back to the defaults shown, with Level
        // defaulting to 1.
        string section = "Character_" + key;
        stats.totalXP = settings.GetValue<int>(section, "TotalXP", 0);
        stats.level = settings.GetValue<int>(section, "Level", 1);
        stats.kills = settings.GetValue<int>(section, "Kills", 0);
        stats.deaths = settings.GetValue<int>(section, "Deaths", 0);
        stats.surrenders = settings.GetValue<int>(section, "Surrenders", 0);
        stats.moneyGainedTotal = settings.GetValue<int>(section, "MoneyGained", 0);
        stats.moneyLostTotal = settings.GetValue<int>(section, "MoneyLost", 0);
        stats.fiveStarEscapes = settings.GetValue<int>(section, "FiveStarEscapes", 0);
        stats.MoneyPurchasedTotal = settings.GetValue<int>(section, "MoneyPurchasedTotal", 0);
        stats.MoneySoldTotal = settings.GetValue<int>(section, "MoneySoldTotal", 0);
        stats.LootedTotal = settings.GetValue<int>(section, "LootedTotal", 0);
        stats.ItemsLootedTotal = settings.GetValue<int>(section, "ItemsLootedTotal", 0);
        stats.XPModifiers.TakeMoney = settings.GetValue<float>(section, "TakeMoney", 0f);
        stats.XPModifiers.StreetSmart = settings.GetValue<float>(section, "StreetSmart", 0f);
        stats.XPModifiers.SoftenFall = settings.GetValue<float>(section, "SoftenFall", 0f);
        stats.XPModifiers.EmbraceChaos = settings.GetValue<float>(section, "EmbraceChaos", 0f);
        stats.XPModifiers.WorldPeace = settings.GetValue<float>(section, "WorldPeace", 0f);
        // The ElChapo modifier is read from the "FiveStarEscape" key, not from a key matching its
        // own name.
        stats.XPModifiers.ElChapo = settings.GetValue<float>(section, "FiveStarEscape", 0f);
        stats.PerfumeDurationBonus = settings.GetValue<int>(section, "PerfumeDurationBonus", 0);
        stats.PermanentHealthBoost = settings.GetValue<int>(section, "PermanentHealthBoost", 0);
        GTA.Ped boostedPed = GTA.Game.Player.Character;
        // The permanent boost is added on top of the ped's current max health and health once per
        // ped, so a ped taken over again after a switch keeps the boost it already carries.
        int healthBoost = _healthBoostedPeds.Add(boostedPed.Handle) ? stats.PermanentHealthBoost : 0;
        boostedPed.MaxHealth = boostedPed.MaxHealth + healthBoost;
        GTA.Ped healedPed = GTA.Game.Player.Character;
        healedPed.Health = healedPed.Health + healthBoost;
        stats.intervalTitle = settings.GetValue<string>(section, "IntervalTitle", "Evaluating");
        stats.intervalStartMinutes = settings.GetValue<int>(section, "IntervalStartMinutes", 0);
        // When no title start is stored, it defaults to the interval start just read, so both
        // begin at the same minute.
        stats.intervalTitleStartMinutes = settings.GetValue<int>(section, "IntervalTitleStartMinutes", stats.intervalStartMinutes);

        stats.inventory = new Dictionary<XPSystemMulti.ItemType, int>();
        // Every ItemType value is looked up as "Item_" plus its name. Only positive counts are
        // kept, so an item with zero or a negative count is absent from the dictionary, not stored
        // as zero.
        foreach (XPSystemMulti.ItemType item in Enum.GetValues(typeof(XPSystemMulti.ItemType)))
        {
            int count = settings.GetValue<int>(section, "Item_" + item.ToString(), 0);
            if (count > 0)
            {
                stats.inventory[item] = count;
            }
        }

        stats.effectEndTimes = new Dictionary<XPSystemMulti.ItemType, int>();
        foreach (XPSystemMulti.ItemType item in Enum.GetValues(typeof(XPSystemMulti.ItemType)))
        {
            // Effect end times follow the same rule: a key that is missing or holds a value of
            // zero or less leaves no entry.
            int endTime = settings.GetValue<int>(section, "Effect_" + item.ToString(), 0);
            if (endTime > 0)
            {
                stats.effectEndTimes[item] = endTime;
            }
        }

        // The loaded stats replace any cached entry for this key, so Characters always holds the
        // object that becomes currentCharacter.
        Characters[key] = stats;
        return stats;
    }

    private void TrackKills()
    {
        // Scans run at most once every 250 ms of game time; calls in between return at once.
        if (GTA.Game.GameTime - lastKillCheck < 250) return;
        lastKillCheck = GTA.Game.GameTime;
        GTA.Ped player = GTA.Game.Player.Character;
        foreach (GTA.Ped ped in GTA.World.GetNearbyPeds(player, 500f))
        {
            // Skips living peds, the player's own ped, and any handle already counted, so each
            // corpse is credited at most once while its handle stays in processedDeaths.
            if (!(ped.Exists() && ped.IsDead && !(ped == player)) || currentCharacter.processedDeaths.Contains(ped.Handle))
            {
                continue;
            }
            // A kill is credited only when the native returns exactly the player's ped as the
            // killer.
            GTA.Entity killer = GTA.Native.Function.Call<GTA.Entity>((GTA.Native.Hash)0x93C8B64DEB84728C, ped);
            if (killer == player)
            {
                currentCharacter.kills++;
                currentCharacter.intervalKills++;
                currentCharacter.processedDeaths.Add(ped.Handle);
                // Modifiers add to a base of 1. For example, XP_KILL_CFG 100 with StreetSmart 0.1
                // and EmbraceChaos 0.2 gives 100 × 1.3 = 130, and the int cast truncates any
                // fraction.
                int xp = (int)(XP_KILL_CFG * (1f + currentCharacter.XPModifiers.StreetSmart + currentCharacter.XPModifiers.EmbraceChaos));
                AddXP(xp, "Wasted");
            }
        }
        // Once more than 500 handles are stored, the whole set is emptied at once rather than
        // trimmed.
        if (currentCharacter.processedDeaths.Count > 500) currentCharacter.processedDeaths.Clear();
    }

    private void TrackDeath()
    {
        // deathHandled latches the first dead tick, so one death adds one count, one XP award and
        // one inventory pass, however long the ped stays dead.
        if (GTA.Game.Player.Character.IsDead && !deathHandled)
        {
            deathHandled = true;
            currentCharacter.deaths++;
            currentCharacter.intervalDeaths++;
            int xp = (int)(XP_DEATH_CFG * (1f + currentCharacter.XPModifiers.StreetSmart + currentCharacter.XPModifiers.SoftenFall));
            AddXP(xp, "Memento Mori");
            // The death path passes false to the shared inventory handler; the surrender path
            // passes true.
            HandleInventoryAfterBusted(false);
        }
        // The latch reopens only once the ped is alive again, which arms the tracker for the next
        // death.
        if (!GTA.Game.Player.Character.IsDead) deathHandled = false;
    }

    private void TrackSurrender()
    {
        GTA.Ped player = GTA.Game.Player.Character;
        // Either an arrest check on the player or the busted idle animation on the ped counts as a
        // surrender.
        bool beingArrested = GTA.Native.Function.Call<bool>((GTA.Native.Hash)0x388A47C51ABDAC8E, GTA.Game.Player, true);
        bool playingBustedAnim = GTA.Native.Function.Call<bool>((GTA.Native.Hash)0x1F0B79228E461EC9, player, "random@arrests@busted", "idle_a", 3);
        // Like TrackDeath, the latch limits each arrest to one count, one XP award and one
        // inventory pass.
        if ((beingArrested || playingBustedAnim) && !surrenderHandled)
        {
            surrenderHandled = true;
            currentCharacter.surrenders++;
            currentCharacter.intervalSurrenders++;
            int xp = (int)(XP_SURRENDER_CFG * (1f + currentCharacter.XPModifiers.StreetSmart + currentCharacter.XPModifiers.SoftenFall));
            AddXP(xp, "Self-preservation");
            HandleInventoryAfterBusted(true);
        }
        // The latch clears only when both signals are false, so flicker in one signal while the
        // other holds does not cause a second count.
        if (!beingArrested && !playingBustedAnim)
        {
            surrenderHandled = false;
        }
    }

    private void TrackMoney()
    {
        int money = GTA.Game.Player.Money;
        // The delta is measured against the balance from the previous tick, or against the balance
        // set when the character was last switched in.
        int delta = money - lastMoney;
        if (delta > 0)
        {
            currentCharacter.moneyGainedTotal += delta;
            currentCharacter.intervalmoneyGainedTotal += delta;
            // XP for money is a flat award scaled by modifiers; a gain of $10 and a gain of
            // $10,000 earn the same amount.
            int xp = (int)(XP_MONEY_CFG * (1f + currentCharacter.XPModifiers.StreetSmart + currentCharacter.XPModifiers.WorldPeace));
            AddXP(xp, string.Format("Payday (+${0})", delta));
            // The TakeMoney choice pays a one-time $1000 on the next gain and then switches off.
            // The payment happens after money was read, so the next tick sees it as a further
            // $1000 gain with its own XP award.
            if (XPChoices["TakeMoney"])
            {
                GTA.Game.Player.Money += 1000;
                XPChoices["TakeMoney"] = false;
            }
        }
        else if (delta < 0)
        {
            currentCharacter.moneyLostTotal += Math.Abs(delta);
            currentCharacter.intervalmoneyLostTotal += Math.Abs(delta);
            // Losses use the same XP formula as gains and are totaled by their absolute value, so
            // a loss of $250 adds 250 to both loss totals.
            int xp = (int)(XP_MONEY_CFG * (1f + currentCharacter.XPModifiers.StreetSmart + currentCharacter.XPModifiers.WorldPeace));
            AddXP(xp, string.Format("That cost you (-${0})", Math.Abs(delta)));
        }
        // The balance is stored on every tick, including ticks with no change, so each change is
        // counted exactly once.
        lastMoney = money;
    }
}
