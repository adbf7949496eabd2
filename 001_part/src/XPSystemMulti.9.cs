using System;
using System.Collections.Generic;
using System.Windows.Forms;
using GTA;
using GTA.Math;
using GTA.Native;
using LemonUI;
using LemonUI.Menus;

public partial class XPSystemMulti : Script
{
    /// <summary>
    /// Blocks this script's tick for the turn delay, the anim dictionary load and the 1100 ms
    /// hand-over, so call it only where pausing the script is acceptable.
    /// </summary>
    void PlayDealAnimation(Ped npc)
    {
        Ped player = Game.Player.Character;

        // The turn lasts as long as the wait below: the upper-body animation that follows plays
        // beside the ped's task and does not replace it.
        Function.Call(Hash.TASK_TURN_PED_TO_FACE_ENTITY, npc.Handle, player.Handle, LootCooldown);
        // Gives the bystander time to face the player before the hand-over starts.
        Wait(LootCooldown);

        Function.Call(Hash.REQUEST_ANIM_DICT, "mp_common");
        // Polls every 10 ms with no timeout, so this loop never exits if the dictionary fails to
        // load.
        while (!Function.Call<bool>(Hash.HAS_ANIM_DICT_LOADED, "mp_common"))
            Wait(10);

        // The player and the bystander use the same speeds, 1200 ms duration and flags, so the
        // give and take halves stay in step.
        Function.Call(
            Hash.TASK_PLAY_ANIM, player.Handle,
            "mp_common", "givetake1_a",
            8.0f, -8.0f,
            1200, 49, 0,
            false, false, false
        );

        Function.Call(
            Hash.TASK_PLAY_ANIM, npc.Handle,
            "mp_common", "givetake1_b",
            8.0f, -8.0f,
            1200, 49, 0,
            false, false, false
        );

        // Returns 100 ms before the 1200 ms animations end, so code that runs next overlaps their
        // last frames.
        Wait(1100);
    }

    // --- Data Structures ---

    public enum ItemCategory
    {
        MealSnacksBeverages,
        AssortedBlackMarket,
        Cannabis,
        Narcotics,
        GPUCPU,
        FandomStuffs,
        DeviceAccessories,
        Clothing,
        Misc
    }

    public enum ItemType
    {
        Weed, NVEC_Pill, DeadEyeBlue, RedBullED, WATER,
        Food1, Food2, Food3, Food4, Food5, Food6, Food7, Food8, Food9,
        Camel, Kevlar_G, RSA_RedeemCode, CADR_RedeemCode, NCIC_BioAlter, Perfume, MKultra_731,
        GPU1, GPU2, GPU3, GPU4, GPU5, GPU6, GPU7, GPU8, GPU9, GPU10, GPU11, GPU12, GPU13,
        CPU1, CPU2, CPU3, CPU4, CPU5, CPU6, CPU7,
        FandomStuffs1, FandomStuffs2, FandomStuffs3, FandomStuffs4, FandomStuffs5, FandomStuffs6, FandomStuffs7,
        FandomStuffs8, FandomStuffs9, FandomStuffs10, FandomStuffs11, FandomStuffs12, FandomStuffs13, FandomStuffs14, FandomStuffs15,
        FandomStuffs16, FandomStuffs17,
        BlueDreamCalifornia, Gelato, Runtz, LemonCherryGelato, OGKush, SourDiesel, WhiteWidow,
        GirlsScoutCookies, NorhernLights, LemonHaze, LAConfidential, Cokecaine, Meth, Ayahuasca, Fent, Shrooms, LSD, Carnage
    }

    private class CharacterStats
    {
        public int intervalFiveStarEscapes;
        public int intervalMoneyPurchasedTotal;
        public int intervalMoneySoldTotal;
        public int intervalLootedTotal;
        public int intervalItemsLootedTotal;

        public string intervalIconKey;

        public int totalXP = 0;
        public int level = 1;
        public int kills = 0;
        public int deaths = 0;
        public int surrenders = 0;
        public int moneyGainedTotal = 0;
        public int moneyLostTotal = 0;
        public int fiveStarEscapes = 0; // new counter
        public int MoneyPurchasedTotal = 0;
        public int MoneySoldTotal = 0;
        public int LootedTotal = 0;
        public int ItemsLootedTotal = 0;

        public List<ItemVisualEffect> activeItemVisuals = new List<ItemVisualEffect>(); // store vaping visuals

        /// <summary>
        /// This is a struct, so reading it into a local gives a copy. Change the fields through
        /// this member, or write the copy back, or the change is lost.
        /// </summary>
        public XPModifiersStruct XPModifiers = new XPModifiersStruct();

        // Interval fields:
        public int intervalStartMinutes = 0;   // When the _current_ evaluation window started
        public int intervalXP = 0;             // XP accumulated in this interval
        public int intervalKills = 0;          // Kills in this interval
        public int intervalDeaths = 0;         // Deaths in this interval
        public int intervalSurrenders = 0;     // Surrenders in this interval
        public int intervalmoneyGainedTotal = 0;          //Amount of money in $ earned in this interval
        public int intervalmoneyLostTotal = 0;            // Amount of money in $ lost in this interval

        public bool isGeneratingLoot = false;

        // NEW: Remember which PEDs have triggered XP/loot on death
        public HashSet<int> processedDeaths = new HashSet<int>();

        // new inventory fields
        public Dictionary<ItemType, int> inventory = new Dictionary<ItemType, int>();
        /// <summary>
        /// Keyed by item type, so each type has at most one end time, and a newer value replaces
        /// the older one.
        /// </summary>
        public Dictionary<ItemType, int> effectEndTimes = new Dictionary<ItemType, int>(); // milliseconds
        public int PerfumeDurationBonus = 0;
        public int PermanentHealthBoost = 0;

        //Title and Iconography
        public string intervalTitle = "Evaluating";   // The title / iconography that summarizes the interval
        public int intervalTitleStartMinutes = 0; // When the title was "issued" (for display / debugging)
    }

    private class ItemVisualEffect
    {
        public ItemType Type;
        public int Stacks;    // number of times this item was used
        /// <summary>
        /// Same millisecond clock as effectEndTimes.
        /// </summary>
        public int ExpireTime; // ms when effect fully ends
    }

    private class ChoiceItem
    {
        public NativeItem Item;       // LemonUI NativeItem
        public Action Effect;         // Action to run when selected
    }

    public class PerfumeModifiers
    {
        public int DurationBonus { get; set; } = 0;
    }

    // --- XP Modifiers as a struct (lighter than a class) ---

    private struct XPModifiersStruct
    {
        public float TakeMoney;
        public float StreetSmart;
        public float SoftenFall;
        public float EmbraceChaos;
        public float WorldPeace;
        public float ElChapo;
    }
}
