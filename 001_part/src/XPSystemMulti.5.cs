/*
 * Applies the effects of consumable and token items for the current character. Most methods follow
 * one sequence: refuse with a ticker message if a precondition fails or the effect's active flag
 * is already set. Otherwise they set the flag and compute an expiry as Game.GameTime plus a
 * duration in milliseconds. They then apply game changes through natives, write that expiry into
 * currentCharacter.effectEndTimes under the item type, set saveDirty and post a ticker.
 * ActivateNCIC works only after ActivateCADR has set _cadrActive, and it undoes CADR's police
 * changes and stored entry. ActivateFood adds health, capped at the maximum, and records no timer.
 */
using GTA;
using GTA.Math;
using GTA.Native;
using GTA.UI;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using LemonUI;
using LemonUI.Menus;

public partial class XPSystemMulti : Script
{
    /// <summary>
    /// Succeeds only when the player is wanted and in cover. It then sets a 30-second
    /// police-suppression window and stores it, so ActivateNCIC can later clear the wanted level.
    /// </summary>
    void ActivateCADR()
    {
        Ped player = Game.Player.Character;

        // With no wanted level there is nothing to suppress, so the token is refused before any
        // flag, timer or police setting is touched.
        if (Game.Player.Wanted.WantedLevel == 0)
        {
            GTA.UI.Notification.PostTicker("CADR token failed: No active police pursuit.", false, false);
            return;
        }

        // The result of IS_PED_IN_COVER gates the token: a player standing in the open is turned
        // away here, and nothing has been changed yet.
        bool busy = Function.Call<bool>(Hash.IS_PED_IN_COVER, player, false);

        if (!busy)
        {
            GTA.UI.Notification.PostTicker("CADR token failed: Take cover first.", false, false);
            return;
        }

        _cadrActive = true;
        // The expiry is an absolute game-time stamp 30000 ms ahead, for example GameTime 120000
        // gives 150000. There is no already-active check, so a second successful call while active
        // moves the stamp to 30 seconds from the new call.
        _cadrEndTime = Game.GameTime + 30000;

        // This call and the next are the two settings ActivateNCIC turns back on, so any change
        // here must be matched there.
        Function.Call(Hash.SET_POLICE_IGNORE_PLAYER, Game.Player, true);
        Function.Call(Hash.SET_DISPATCH_COPS_FOR_PLAYER, Game.Player, false);

        // A one-off clear of police within 150 units of the player's position at the moment of
        // activation. Keeping police away afterwards rests on the two calls above, not on this
        // one.
        Function.Call(
            Hash.CLEAR_AREA_OF_COPS,
            player.Position.X,
            player.Position.Y,
            player.Position.Z,
            150.0f,
            0
        );

        // Track RedeemCode-installed effect so it persists
        currentCharacter.effectEndTimes[ItemType.CADR_RedeemCode] = _cadrEndTime;
        // Every timed item in this file sets saveDirty right after changing effectEndTimes, so the
        // stored expiry and the dirty flag change together.
        saveDirty = true;

        GTA.UI.Notification.PostTicker("CADR token activated. LSPD units rerouted maliciously.", false, false);
    }

    /// <summary>
    /// Acts as the finisher for CADR: it needs both an active CADR flag and a current wanted level,
    /// then wipes the wanted level and ends CADR at once.
    /// </summary>
    void ActivateNCIC()
    {
        // Order between the two tokens matters. Without a prior successful ActivateCADR this
        // returns before the wanted level is touched.
        if (!_cadrActive)
        {
            GTA.UI.Notification.PostTicker("NCIC Bio-Alter token failed: Active CADR token required.", false, false);
            return;
        }

        // Checked after the CADR flag, so a player with CADR active but no wanted level gets this
        // message and CADR stays active.
        if (Game.Player.WantedLevel == 0)
        {
            GTA.UI.Notification.PostTicker("NCIC Bio-Alter token failed: No active wanted level.", false, false);
            return;
        }

        // The wanted level is cleared before police behaviour is restored, so the re-enabled
        // dispatch has no pursuit to act on.
        Game.Player.WantedLevel = 0;

        // Turns back on the two settings ActivateCADR switched off, so police react to and
        // dispatch for any later crime.
        Function.Call(Hash.SET_POLICE_IGNORE_PLAYER, Game.Player, false);
        Function.Call(Hash.SET_DISPATCH_COPS_FOR_PLAYER, Game.Player, true);

        // Clearing the flag and the stored entry ends CADR now, ahead of its 30-second stamp.
        // _cadrEndTime itself keeps its old value.
        _cadrActive = false;

        // Remove from persistence dict
        currentCharacter.effectEndTimes.Remove(ItemType.CADR_RedeemCode);
        saveDirty = true;

        GTA.UI.Notification.PostTicker("NCIC override complete. Identity and record cleared.", false, false);
    }

    /// <summary>
    /// Restores health by an amount chosen by item type and caps the result at MaxHealth. It sets
    /// no active flag and no timer, so repeated use is never refused.
    /// </summary>
    void ActivateFood(ItemType type)
    {
        Ped player = Game.Player.Character;

        int healthToRestore = 0;

        // Food1 to Food4 use fixed amounts, and Food5 to Food9 read their boost fields. Any other
        // type goes to default, restores 0 and still posts the ticker.
        switch (type)
        {
            case ItemType.Food1:
                healthToRestore = 70;
                break;
            case ItemType.Food2:
                healthToRestore = 60;
                break;
            case ItemType.Food3:
                healthToRestore = 60;
                break;
            case ItemType.Food4:
                healthToRestore = 70;
                break;
            case ItemType.Food5:
                healthToRestore = Food5Boost;
                break;
            case ItemType.Food6:
                healthToRestore = Food6Boost;
                break;
            case ItemType.Food7:
                healthToRestore = Food7Boost;
                break;
            case ItemType.Food8:
                healthToRestore = Food8Boost;
                break;
            case ItemType.Food9:
                healthToRestore = Food9Boost;
                break;
            default:
                healthToRestore = 0;
                break;
        }

        // The value is added first and then capped. For example, Health 150, MaxHealth 200 and
        // Food1 give 220, which the next lines bring down to 200.
        player.Health += healthToRestore;
        if (player.Health > player.MaxHealth)
            player.Health = player.MaxHealth;

        // The ticker shows the requested amount, not the amount actually gained. In the example
        // above it reads "+70 (200/200)" although only 50 was applied.
        GTA.UI.Notification.PostTicker(
            $"{GetItemDisplayName(type)} consumed. Health +{healthToRestore} ({player.Health}/{player.MaxHealth})",
            false, false
        );
    }


    /// <summary>
    /// Starts a perfume timer of 180 seconds plus the character's PerfumeDurationBonus and stores
    /// it. The timer does nothing by itself in this method.
    /// </summary>
    void ActivatePerfume()
    {
        // A second use while active is rejected and neither extends nor stacks the timer. The same
        // guard opens every effect method below.
        if (_perfumeActive)
        {
            GTA.UI.Notification.PostTicker("Perfume is already active.", false, false);
            return;
        }

        _perfumeActive = true;
        // The bonus is added in the same millisecond units as GameTime. For example, GameTime
        // 10000 and a bonus of 60000 give an expiry of 250000, four minutes ahead.
        _perfumeEndTime = Game.GameTime + 180000 + currentCharacter.PerfumeDurationBonus;

        // Track in persistence dict
        currentCharacter.effectEndTimes[ItemType.Perfume] = _perfumeEndTime;
        saveDirty = true;

        GTA.UI.Notification.PostTicker("Perfume applied: better selling prices & friendlier customers.", false, false);
    }

    /// <summary>
    /// Same guard, timer and storage pattern as ActivatePerfume, with a fixed duration and no bonus
    /// term.
    /// </summary>
    void ActivateMKultra()
    {
        if (_mkUltraActive)
        {
            GTA.UI.Notification.PostTicker("MKultra-731 Perfume is already active.", false, false);
            return;
        }

        _mkUltraActive = true;
        // 90000 ms is 90 seconds, half the perfume's base duration.
        _mkUltraEndTime = Game.GameTime + 90000;

        currentCharacter.effectEndTimes[ItemType.MKultra_731] = _mkUltraEndTime;
        saveDirty = true;

        GTA.UI.Notification.PostTicker("MKultra-731 Perfume applied: better purchase costs & refund prices.", false, false);

    }

    /// <summary>
    /// Starts a 40-second smoking effect: it plays a looped smoking animation, slows game time to
    /// 0.7, starts a screen effect and stores the expiry.
    /// </summary>
    void ActivateBlueDreamCalifornia()
    {
        if (_blueDreamActive)
        {
            GTA.UI.Notification.PostTicker("Blue Dream California is already active.", false, false);
            return;
        }

        _blueDreamActive = true;
        _blueDreamEndTime = Game.GameTime + 40000;

        // The loop yields one frame per pass through Script.Wait(0) until the dictionary reports
        // loaded. TASK_PLAY_ANIM below needs the dictionary in memory, so the method does not go
        // on until it is.
        Function.Call(Hash.REQUEST_ANIM_DICT, "amb@world_human_smoking_pot@male@base");
        while (!Function.Call<bool>(Hash.HAS_ANIM_DICT_LOADED, "amb@world_human_smoking_pot@male@base"))
            Script.Wait(0);

        // Blend-in 4 and blend-out -4 with duration -1 play the clip with no fixed end. The
        // animation keeps running until something else stops the task.
        Function.Call(
            Hash.TASK_PLAY_ANIM,
            Game.Player.Character.Handle,
            "amb@world_human_smoking_pot@male@base",
            "base",
            4f,
            -4f,
            -1,
            16,
            0f,
            false, false, false
        );

        float moveRate = 0.7f; // 70% speed
        // SET_TIME_SCALE slows the whole game, not only the player. Blue Dream uses 0.7, while
        // every other strain here uses 0.8.
        Function.Call(Hash.SET_TIME_SCALE, moveRate);

        GTA.UI.Screen.StartEffect(ScreenEffect.SwitchOpenMichaelIn, 0, false);

        // The stored expiry uses the item type as key. That is the same key the already-active
        // flag guards, so each strain has at most one entry.
        currentCharacter.effectEndTimes[ItemType.BlueDreamCalifornia] = _blueDreamEndTime;
        saveDirty = true;

        GTA.UI.Notification.PostTicker("Blue Dream California smoked. Sensory distortion initiated.", false, false);
    }

    /// <summary>
    /// Follows ActivateBlueDreamCalifornia step for step. Only the time scale (0.8), the screen
    /// effect and the stored key differ.
    /// </summary>
    void ActivateGelato()
    {
        if (_gelatoActive)
        {
            GTA.UI.Notification.PostTicker("Gelato Cannabis is already active.", false, false);
            return;
        }

        _gelatoActive = true;
        _gelatoEndTime = Game.GameTime + 40000;

        // Load animation dictionary
        Function.Call(Hash.REQUEST_ANIM_DICT, "amb@world_human_smoking_pot@male@base");
        // The same blocking, frame-yielding load as above. Gelato reuses Blue Dream's dictionary
        // and clip.
        while (!Function.Call<bool>(Hash.HAS_ANIM_DICT_LOADED, "amb@world_human_smoking_pot@male@base"))
            Script.Wait(0);

        // Play animation on player
        Function.Call(
            Hash.TASK_PLAY_ANIM,
            Game.Player.Character.Handle,
            "amb@world_human_smoking_pot@male@base",
            "base",
            4f,
            -4f,
            -1,
            16,
            0f,
            false, false, false
        );

        // Apply slow-motion effect
        float moveRate = 0.8f; // 80% speed
        Function.Call(Hash.SET_TIME_SCALE, moveRate);

        // Start visual screen effect
        GTA.UI.Screen.StartEffect(ScreenEffect.FocusIn, 0, false); // calm/distorted effect

        // Key and field must belong to the same strain. A mismatch would store the expiry under
        // another item.
        currentCharacter.effectEndTimes[ItemType.Gelato] = _gelatoEndTime;
        saveDirty = true;

        GTA.UI.Notification.PostTicker("Gelato smoked. Sensory distortion initiated.", false, false);
    }

    /// <summary>
    /// Same 40-second smoking sequence, here with the idle_a pot dictionary and clip idle_b.
    /// </summary>
    void ActivateRuntz()
    {
        if (_runtzActive)
        {
            GTA.UI.Notification.PostTicker("Runtz 50/50 Cannabis is already active.", false, false);
            return;
        }

        _runtzActive = true;
        _runtzEndTime = Game.GameTime + 40000;

        // Load animation dictionary
        Function.Call(Hash.REQUEST_ANIM_DICT, "amb@world_human_smoking_pot@male@idle_a");
        // Waits frame by frame until the idle_a dictionary is loaded. Lemon Cherry Gelato and
        // Cokecaine load this same dictionary.
        while (!Function.Call<bool>(Hash.HAS_ANIM_DICT_LOADED, "amb@world_human_smoking_pot@male@idle_a"))
            Script.Wait(0);

        // Play animation on player
        Function.Call(
            Hash.TASK_PLAY_ANIM,
            Game.Player.Character.Handle,
            "amb@world_human_smoking_pot@male@idle_a",
            "idle_b",
            4f,
            -4f,
            -1,
            16,
            0f,
            false, false, false
        );

        // Apply slow-motion effect
        float moveRate = 0.8f; // 80% speed
        Function.Call(Hash.SET_TIME_SCALE, moveRate);

        // Start visual screen effect
        GTA.UI.Screen.StartEffect(ScreenEffect.DmtFlightIntro, 0, false); // calm/distorted effect

        // Stored under ItemType.Runtz with the stamp computed at the top of the method, before the
        // animation wait.
        currentCharacter.effectEndTimes[ItemType.Runtz] = _runtzEndTime;
        saveDirty = true;

        GTA.UI.Notification.PostTicker("Runtz 50/50 smoked. Sensory distortion initiated.", false, false);
    }

    /// <summary>
    /// Same sequence as ActivateRuntz, using clip idle_c from the same dictionary and the
    /// DrugsDrivingIn screen effect.
    /// </summary>
    void ActivateLemonCherryGelato()
    {
        if (_lemonCherryGelatoActive)
        {
            GTA.UI.Notification.PostTicker("Lemon Cherry Gelato Cannabis is already active.", false, false);
            return;
        }

        _lemonCherryGelatoActive = true;
        // The stamp is taken before the dictionary wait, so time spent loading counts against the
        // 40 seconds.
        _lemonCherryGelatoEndTime = Game.GameTime + 40000;

        // Load animation dictionary
        Function.Call(Hash.REQUEST_ANIM_DICT, "amb@world_human_smoking_pot@male@idle_a");
        while (!Function.Call<bool>(Hash.HAS_ANIM_DICT_LOADED, "amb@world_human_smoking_pot@male@idle_a"))
            Script.Wait(0);

        // Play animation on player
        Function.Call(
            Hash.TASK_PLAY_ANIM,
            Game.Player.Character.Handle,
            "amb@world_human_smoking_pot@male@idle_a",
            "idle_c",
            4f,
            -4f,
            -1,
            16,
            0f,
            false, false, false
        );

        // Apply slow-motion effect
        float moveRate = 0.8f; // 80% speed
        Function.Call(Hash.SET_TIME_SCALE, moveRate);

        // Start visual screen effect
        GTA.UI.Screen.StartEffect(ScreenEffect.DrugsDrivingIn, 0, false); // calm/distorted effect

        currentCharacter.effectEndTimes[ItemType.LemonCherryGelato] = _lemonCherryGelatoEndTime;
        saveDirty = true;

        GTA.UI.Notification.PostTicker("Lemon Cherry Gelato smoked. Sensory distortion initiated.", false, false);
    }

    /// <summary>
    /// Uses the plain smoking dictionary (male_a@base) rather than the pot one. Otherwise it
    /// follows the common strain sequence.
    /// </summary>
    void ActivateOGKush()
    {
        if (_ogKushActive)
        {
            GTA.UI.Notification.PostTicker("OG Kush is already active.", false, false);
            return;
        }

        _ogKushActive = true;
        // 40000 ms, the duration shared by all the strains and by Cokecaine.
        _ogKushEndTime = Game.GameTime + 40000;

        // Load animation dictionary
        Function.Call(Hash.REQUEST_ANIM_DICT, "amb@world_human_smoking@male@male_a@base");
        while (!Function.Call<bool>(Hash.HAS_ANIM_DICT_LOADED, "amb@world_human_smoking@male@male_a@base"))
            Script.Wait(0);

        // Play animation on player
        Function.Call(
            Hash.TASK_PLAY_ANIM,
            Game.Player.Character.Handle,
            "amb@world_human_smoking@male@male_a@base",
            "base",
            4f,
            -4f,
            -1,
            16,
            0f,
            false, false, false
        );

        // Apply slow-motion effect
        float moveRate = 0.8f; // 80% speed
        Function.Call(Hash.SET_TIME_SCALE, moveRate);

        // Start visual screen effect
        GTA.UI.Screen.StartEffect(ScreenEffect.ChopVision, 0, false); // calm/distorted effect

        currentCharacter.effectEndTimes[ItemType.OGKush] = _ogKushEndTime;
        saveDirty = true;

        GTA.UI.Notification.PostTicker("OG Kush smoked. Sensory distortion initiated.", false, false);
    }

    /// <summary>
    /// Plays the enter clip of the male_a@enter dictionary. Northern Lights and Camel use the same
    /// dictionary and clip.
    /// </summary>
    void ActivateSourDiesel()
    {
        if (_sourDieselActive)
        {
            GTA.UI.Notification.PostTicker("Sour Diesel Cannabis is already active.", false, false);
            return;
        }

        _sourDieselActive = true;
        // The stamp is set before the blocking load, like every other strain.
        _sourDieselEndTime = Game.GameTime + 40000;

        // Load animation dictionary
        Function.Call(Hash.REQUEST_ANIM_DICT, "amb@world_human_smoking@male@male_a@enter");
        while (!Function.Call<bool>(Hash.HAS_ANIM_DICT_LOADED, "amb@world_human_smoking@male@male_a@enter"))
            Script.Wait(0);

        // Play animation on player
        Function.Call(
            Hash.TASK_PLAY_ANIM,
            Game.Player.Character.Handle,
            "amb@world_human_smoking@male@male_a@enter",
            "enter",
            4f,
            -4f,
            -1,
            16,
            0f,
            false, false, false
        );

        // Apply slow-motion effect
        float moveRate = 0.8f; // 80% speed
        Function.Call(Hash.SET_TIME_SCALE, moveRate);

        // Start visual screen effect
        GTA.UI.Screen.StartEffect(ScreenEffect.SwitchOpenFranklinIn, 0, false); // calm/distorted effect

        currentCharacter.effectEndTimes[ItemType.SourDiesel] = _sourDieselEndTime;
        saveDirty = true;

        GTA.UI.Notification.PostTicker("Sour Diesel smoked. Sensory distortion initiated.", false, false);
    }

    /// <summary>
    /// The animation matches ActivateOGKush. Only the screen effect (DontTazemeBro, also used by
    /// Cokecaine) and the stored key differ.
    /// </summary>
    void ActivateWhiteWidow()
    {
        if (_whiteWidowActive)
        {
            GTA.UI.Notification.PostTicker("White Widow Cannabis is already active.", false, false);
            return;
        }

        _whiteWidowActive = true;
        _whiteWidowEndTime = Game.GameTime + 40000;

        // Load animation dictionary
        Function.Call(Hash.REQUEST_ANIM_DICT, "amb@world_human_smoking@male@male_a@base");
        while (!Function.Call<bool>(Hash.HAS_ANIM_DICT_LOADED, "amb@world_human_smoking@male@male_a@base"))
            Script.Wait(0);

        // Play animation on player
        Function.Call(
            Hash.TASK_PLAY_ANIM,
            Game.Player.Character.Handle,
            "amb@world_human_smoking@male@male_a@base",
            "base",
            4f,
            -4f,
            -1,
            16,
            0f,
            false, false, false
        );

        // Apply slow-motion effect
        float moveRate = 0.8f; // 80% speed
        Function.Call(Hash.SET_TIME_SCALE, moveRate);

        // Start visual screen effect
        GTA.UI.Screen.StartEffect(ScreenEffect.DontTazemeBro, 0, false); // calm/distorted effect

        currentCharacter.effectEndTimes[ItemType.WhiteWidow] = _whiteWidowEndTime;
        saveDirty = true;

        GTA.UI.Notification.PostTicker("White Widow smoked. Sensory distortion initiated.", false, false);
    }

    /// <summary>
    /// Uses clip idle_c of the male_a@idle_a smoking dictionary and the MpCelebLose screen effect.
    /// </summary>
    void ActivateGirlsScoutCookies()
    {
        if (_girlsScoutCookiesActive)
        {
            GTA.UI.Notification.PostTicker("Girls Scout Cookies Cannabis is already active.", false, false);
            return;
        }

        _girlsScoutCookiesActive = true;
        _girlsScoutCookiesEndTime = Game.GameTime + 40000;

        // Load animation dictionary
        Function.Call(Hash.REQUEST_ANIM_DICT, "amb@world_human_smoking@male@male_a@idle_a");
        while (!Function.Call<bool>(Hash.HAS_ANIM_DICT_LOADED, "amb@world_human_smoking@male@male_a@idle_a"))
            Script.Wait(0);

        // Play animation on player
        Function.Call(
            Hash.TASK_PLAY_ANIM,
            Game.Player.Character.Handle,
            "amb@world_human_smoking@male@male_a@idle_a",
            "idle_c",
            4f,
            -4f,
            -1,
            16,
            0f,
            false, false, false
        );

        // Apply slow-motion effect
        float moveRate = 0.8f; // 80% speed
        Function.Call(Hash.SET_TIME_SCALE, moveRate);

        // Start visual screen effect
        GTA.UI.Screen.StartEffect(ScreenEffect.MpCelebLose, 0, false); // calm/distorted effect

        currentCharacter.effectEndTimes[ItemType.GirlsScoutCookies] = _girlsScoutCookiesEndTime;
        saveDirty = true;

        GTA.UI.Notification.PostTicker("Girls Scout Cookies smoked. Sensory distortion initiated.", false, false);
    }

    /// <summary>
    /// The same animation as ActivateSourDiesel with a different screen effect.
    /// </summary>
    void ActivateNorthernLights()
    {
        if (_northernLightsActive)
        {
            GTA.UI.Notification.PostTicker("Northern Lights Cannabis is already active.", false, false);
            return;
        }

        _northernLightsActive = true;
        _northernLightsEndTime = Game.GameTime + 40000;

        // Load animation dictionary
        Function.Call(Hash.REQUEST_ANIM_DICT, "amb@world_human_smoking@male@male_a@enter");
        while (!Function.Call<bool>(Hash.HAS_ANIM_DICT_LOADED, "amb@world_human_smoking@male@male_a@enter"))
            Script.Wait(0);

        // Play animation on player
        Function.Call(
            Hash.TASK_PLAY_ANIM,
            Game.Player.Character.Handle,
            "amb@world_human_smoking@male@male_a@enter",
            "enter",
            4f,
            -4f,
            -1,
            16,
            0f,
            false, false, false
        );

        // Apply slow-motion effect
        float moveRate = 0.8f; // 80% speed
        Function.Call(Hash.SET_TIME_SCALE, moveRate);

        // Start visual screen effect
        GTA.UI.Screen.StartEffect(ScreenEffect.DrugsMichaelAliensFightIn, 0, false); // calm/distorted effect

        // The key is ItemType.NorhernLights as spelled in the enum, and the field is
        // _northernLightsEndTime. Both must stay paired.
        currentCharacter.effectEndTimes[ItemType.NorhernLights] = _northernLightsEndTime;
        saveDirty = true;

        GTA.UI.Notification.PostTicker("Northern Lights smoked. Sensory distortion initiated.", false, false);
    }

    /// <summary>
    /// Uses the gardener joint dictionary with clip idle_cough. ActivateLAConfidential uses the
    /// same dictionary with clip smoke_idle.
    /// </summary>
    void ActivateLemonHaze()
    {
        if (_lemonHazeActive)
        {
            GTA.UI.Notification.PostTicker("Lemon Haze Cannabis is already active.", false, false);
            return;
        }

        _lemonHazeActive = true;
        _lemonHazeEndTime = Game.GameTime + 40000;

        // Load animation dictionary
        Function.Call(Hash.REQUEST_ANIM_DICT, "timetable@gardener@smoking_joint");
        // The same frame-yielding wait as the other strains, for the
        // timetable@gardener@smoking_joint dictionary.
        while (!Function.Call<bool>(Hash.HAS_ANIM_DICT_LOADED, "timetable@gardener@smoking_joint"))
            Script.Wait(0);

        // Play animation on player
        Function.Call(
            Hash.TASK_PLAY_ANIM,
            Game.Player.Character.Handle,
            "timetable@gardener@smoking_joint",
            "idle_cough",
            4f,
            -4f,
            -1,
            16,
            0f,
            false, false, false
        );

        // Apply slow-motion effect
        float moveRate = 0.8f; // 80% speed
        Function.Call(Hash.SET_TIME_SCALE, moveRate);

        // Start visual screen effect
        GTA.UI.Screen.StartEffect(ScreenEffect.MpCelebWin, 0, false); // calm/distorted effect

        currentCharacter.effectEndTimes[ItemType.LemonHaze] = _lemonHazeEndTime;
        saveDirty = true;

        GTA.UI.Notification.PostTicker("Lemon Haze smoked. Sensory distortion initiated.", false, false);
    }

    /// <summary>
    /// The last of the strains. It uses the same 0.8 time scale and 40-second duration, and the
    /// HeistCelebPassBw effect.
    /// </summary>
    void ActivateLAConfidential()
    {
        if (_laConfidentialActive)
        {
            GTA.UI.Notification.PostTicker("LA Confidential Cannabis is already active.", false, false);
            return;
        }

        _laConfidentialActive = true;
        _laConfidentialEndTime = Game.GameTime + 40000;

        // Load animation dictionary
        Function.Call(Hash.REQUEST_ANIM_DICT, "timetable@gardener@smoking_joint");
        while (!Function.Call<bool>(Hash.HAS_ANIM_DICT_LOADED, "timetable@gardener@smoking_joint"))
            Script.Wait(0);

        // Play animation on player
        Function.Call(
            Hash.TASK_PLAY_ANIM,
            Game.Player.Character.Handle,
            "timetable@gardener@smoking_joint",
            "smoke_idle",
            4f,
            -4f,
            -1,
            16,
            0f,
            false, false, false
        );

        // Apply slow-motion effect
        float moveRate = 0.8f; // 80% speed
        Function.Call(Hash.SET_TIME_SCALE, moveRate);

        // Start visual screen effect
        GTA.UI.Screen.StartEffect(ScreenEffect.HeistCelebPassBw, 0, false); // calm/distorted effect

        currentCharacter.effectEndTimes[ItemType.LAConfidential] = _laConfidentialEndTime;
        saveDirty = true;

        GTA.UI.Notification.PostTicker("LA Confidential smoked. Sensory distortion initiated.", false, false);
    }

    /// <summary>
    /// A nicotine item. Unlike the strains it adds health capped at MaxHealth and raises the sprint
    /// multiplier instead of changing time scale, and it starts no screen effect.
    /// </summary>
    void ActivateCamel()
    {
        if (_camelActive)
        {
            GTA.UI.Notification.PostTicker("Camel cigarrete is already active.", false, false);
            return;
        }

        _camelActive = true;
        // The duration comes from CamelDuration rather than a fixed number, so it is the only
        // strain-style item whose length is set outside the method.
        _camelEndTime = Game.GameTime + CamelDuration;

        Ped player = Game.Player.Character;
        // Health is raised before the animation loads and then capped. For example, Health 190,
        // MaxHealth 200 and a boost of 25 give 200.
        player.Health += _camelboost;

        if (player.Health > player.MaxHealth) player.Health = player.MaxHealth;

        // Load + play animation
        Function.Call(Hash.REQUEST_ANIM_DICT, "amb@world_human_smoking@male@male_a@enter");
        while (!Function.Call<bool>(Hash.HAS_ANIM_DICT_LOADED, "amb@world_human_smoking@male@male_a@enter"))
            Script.Wait(0);

        // The same enter clip as Sour Diesel. The multiplier set just after it, 1.10, speeds up
        // only the player's sprint and leaves the game's time scale alone.
        Function.Call(Hash.TASK_PLAY_ANIM,
            Game.Player.Character.Handle,
            "amb@world_human_smoking@male@male_a@enter",
            "enter",
            4f, -4f, -1, 16, 0f,
            false, false, false
        );

        // Slight speed boost effect
        Function.Call(Hash.SET_RUN_SPRINT_MULTIPLIER_FOR_PLAYER, Game.Player, 1.10f);

        // Track
        currentCharacter.effectEndTimes[ItemType.Camel] = _camelEndTime;
        // The stamp stored here is based on CamelDuration, so changing that field changes the
        // stored expiry as well.
        saveDirty = true;

        GTA.UI.Notification.PostTicker("Camel cigarrete smoked. Nicotine effect active.", false, false);
    }

    /// <summary>
    /// Combines Camel's health boost with a stronger sprint multiplier (1.40) and a screen effect,
    /// with a fixed 40-second duration.
    /// </summary>
    void ActivateCokecaine()
    {
        if (_cokecaineActive)
        {
            GTA.UI.Notification.PostTicker("Cokecaine is already active.", false, false);
            return;
        }

        _cokecaineActive = true;
        _cokecaineEndTime = Game.GameTime + 40000;

        Ped player = Game.Player.Character;
        // Added and then capped in the same way as Camel, using _cokecaineboost.
        player.Health += _cokecaineboost;

        if (player.Health > player.MaxHealth) player.Health = player.MaxHealth;


        // Load + play animation
        Function.Call(Hash.REQUEST_ANIM_DICT, "amb@world_human_smoking_pot@male@idle_a");
        while (!Function.Call<bool>(Hash.HAS_ANIM_DICT_LOADED, "amb@world_human_smoking_pot@male@idle_a"))
            Script.Wait(0);

        // Plays clip idle_c of the pot idle_a dictionary, the same clip as Lemon Cherry Gelato.
        Function.Call(Hash.TASK_PLAY_ANIM,
            Game.Player.Character.Handle,
            "amb@world_human_smoking_pot@male@idle_a",
            "idle_c",
            4f, -4f, -1, 16, 0f,
            false, false, false
        );

        // Speed + visual effect
        Function.Call(Hash.SET_RUN_SPRINT_MULTIPLIER_FOR_PLAYER, Game.Player, 1.40f);
        // The sprint multiplier set above is 1.40, the largest boost here. The screen effect is
        // the same one White Widow uses.
        GTA.UI.Screen.StartEffect(ScreenEffect.DontTazemeBro, 0, false);

        // Track
        currentCharacter.effectEndTimes[ItemType.Cokecaine] = _cokecaineEndTime;
        // Stored under ItemType.Cokecaine with the 40-second stamp from the top of the method.
        saveDirty = true;

        GTA.UI.Notification.PostTicker("Cokecaine railed. Sensory distortion and enhance movement initiated.", false, false);
    }


}
