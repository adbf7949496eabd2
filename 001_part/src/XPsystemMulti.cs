/*
 * Runs an experience, inventory and item-effect system as a ScriptHookVDotNet Script, with LemonUI
 * menus for a ledger, level-up choices, a bag, a store and an NPC buyer. The fields hold
 * INI-configurable XP rewards, per-character save data keyed by string, timers and flags for each
 * consumable effect, illegal-trade counters, price tables and HUD text elements. The constructor
 * registers the tick, key and abort handlers and reads or creates the INI file. It then builds the
 * menus, store, NPC buyer and HUD, and resolves the current character last, so configured values
 * are in place before any of them is built. OnKeyDown toggles the ledger and lets Escape or
 * Backspace dismiss the level-up menu, and character data is saved when the script is aborted.
 */
using System;
using System.Collections.Generic;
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
using Control = GTA.Control;

public partial class XPSystemMulti : Script
{
    // -------------------- SETTINGS --------------------
    private ScriptSettings cfg;

    /// <summary>
    /// The value is in milliseconds, so 10000 is 10 seconds.
    /// </summary>
    private const int MIN_ESCAPE_TIME = 10000;

    // -------------------- UI POOL --------------------
    private ObjectPool uiPool; // don't initialize here

    // -------------------- LEDGER MENU --------------------
    private NativeMenu ledgerMenu;

    private NativeItem statusItem;
    private NativeItem statsItem;

    // -------------------- LEVEL UP MENU --------------------
    private NativeMenu levelUpMenu;

    // ----------- Pool variable name ----------
    private ObjectPool _pool;

    // -------------------- MENUS --------------------
    private NativeMenu _bagMenu;        // your existing Bag
    private NativeMenu _inventoryMenu;  // your NEW Inventory menu

    // -------------------- CONFIGURABLE KEYS (set by user) --------------------
    private string configPath = "scripts/XPSystemConfig.ini"; // optional path if you want
    /// <summary>
    /// The keyboard key that OnKeyDown checks to toggle ledgerMenu; LoadConfig replaces this
    /// default with the INI entry Keys/LedgerToggle.
    /// </summary>
    private Keys LedgerToggleKey = Keys.U;
    /// <summary>
    /// Controller pair for the ledger. LoadConfig writes and reads these as integers and casts them
    /// back to Control, so the INI holds each enum's numeric value, not its name.
    /// </summary>
    private Control LedgerCombo1 = Control.VehicleAim;
    private Control LedgerCombo2 = Control.ScriptPadDown;
    /// <summary>
    /// Holds the ledger combo state from the previous check, so a held combo can be told apart from
    /// a new press.
    /// </summary>
    private bool comboPressedLastTick = false;
    // ----------------- Store variables -------------------
    private Control StoreCombo1 = Control.PhoneRight;
    /// <summary>
    /// Both store controls default to the same Control value; each can be set on its own through
    /// StoreCombo1 and StoreCombo2 in the INI.
    /// </summary>
    private Control StoreCombo2 = Control.PhoneRight;
    private bool storeComboPressedLastTick = false;
    // ----------------- NPC Sell Menu Item -------------------
    private Control NpcSellCombo1 = Control.FrontendY;
    /// <summary>
    /// Same layout as the store pair: both default to FrontendY and are overridden by NpcSellCombo1
    /// and NpcSellCombo2 in the INI.
    /// </summary>
    private Control NpcSellCombo2 = Control.FrontendY;
    private bool npcSellComboPressedLastTick = false;

    // -------------------- SAVE (MULTI-CHARACTER) --------------------
    private Dictionary<string, CharacterStats> Characters = new Dictionary<string, CharacterStats>();

    /// <summary>
    /// Stats and key of the character in play; the constructor calls DetectCurrentCharacter only
    /// after the menus and HUD have been set up.
    /// </summary>
    private CharacterStats currentCharacter;
    private string currentCharKey;

    // -------- Safe character reference helper ----------
    private string GetItemDescription(ItemType type)
    {
        // TryGetValue avoids a KeyNotFoundException: any item type with no entry in
        // _itemDescriptions yields an empty string instead.
        return _itemDescriptions.TryGetValue(type, out var desc) ? desc : "";
    }

    /// <summary>
    /// Builds the key from the player ped's model hash, so it changes whenever the player model
    /// changes, and two characters on the same model share one key. For example, a hash of 12345
    /// gives the key "12345", and a negative hash keeps its minus sign.
    /// </summary>
    private string CurrentCharKey
    {
        get { return Game.Player.Character.Model.Hash.ToString(); }
    }

    // -------------------- XP CONFIG (editable via INI) --------------------
    private int XP_PER_LEVEL_CFG = 10000;
    /// <summary>
    /// Defaults that LoadConfig overwrites from the XP section of the INI. With the defaults, 10000
    /// / 60 means about 167 kill awards add up to one XPPerLevel amount.
    /// </summary>
    private int XP_KILL_CFG = 60;
    private int XP_DEATH_CFG = 50;
    private int XP_SURRENDER_CFG = 20;
    private int XP_MONEY_CFG = 30;
    private int XP_5STAR_ESCAPE_CFG = 500;
    /// <summary>
    /// Interval settings come from the INI section Interval; the multiplier is read with
    /// GetValue&lt;float&gt;, so fractional values such as 6.5 survive.
    /// </summary>
    private int INTERVAL_HOURS_CFG = 8;
    private float INTERVAL_REWARD_MULTIPLIER_CFG = 6.5f;

    // -------------------- XP STATE --------------------
    private int lastMoney = 0;
    private bool deathHandled = false;
    private bool surrenderHandled = false;
    private int lastKillCheck = 0;
    private bool fiveStarActive = false;
    private bool fiveStarFailed = false;
    private int fiveStarStartTime = 0;

    private int lastAutoSave = 0;
    private bool saveDirty = false;
    private bool lastInputWasController = false;

    // -------------------- LEVEL-UP CHOICE LOGIC --------------------
    private bool levelUpMenuOpen = false;
    /// <summary>
    /// OnKeyDown resets this to false whenever Escape or Backspace closes the level-up menu.
    /// </summary>
    private bool choiceSelectedThisLevel = false;
    private List<ChoiceItem> levelChoices = new List<ChoiceItem>();

    // -------------------- CORE XP SOURCES --------------------
    private Dictionary<string, bool> XPChoices = new Dictionary<string, bool>
    {
        { "TakeMoney", false },
        { "StreetSmart", false },
        { "SoftenFall", false },
        { "EmbraceChaos", false },
        { "WorldPeace", false }
    };    // ------------------ ILLEGAL SALE TRACKING ------------------
    private int _illegalSaleCount = 0;

    // auto-wanted every X illegal sales
    private int _illegalSaleThreshold = 15;          // <- change this to your desired count per auto-wanted
    private int _lastIllegalSaleTime = 0;          // GameTime for cooldown
    /// <summary>
    /// At one counted sale per 1500 ms, the 15-sale threshold cannot be reached in under 21
    /// seconds: the first sale counts at once and each of the other 14 needs a 1.5 s gap.
    /// </summary>
    private int _illegalSaleCooldownMs = 1500;     // ms per sale to prevent rapid spam counts
    /// <summary>
    /// This flag and _lastWantedTriggerTime work with _wantedCooldownMs to space out wanted
    /// triggers by 15 seconds.
    /// </summary>
    private bool _wantedRecentlyTriggered = false;
    private int _wantedCooldownMs = 15000;         // ms cooldown after triggering wanted
    private int _lastWantedTriggerTime = 0;
    private int _maxStreetWantedLevel = 3;         // max police stars streets give via this mechanic

    // ------------------ CONFIG: ILLEGAL ITEM LIST ------------------
    private HashSet<ItemType> IllegalItems = new HashSet<ItemType>
{
    ItemType.Cokecaine,
    ItemType.Meth,
    ItemType.Ayahuasca,
    ItemType.Shrooms,
    ItemType.LSD,
    ItemType.Fent,
    ItemType.Carnage,
    ItemType.Perfume,

    // Your cannabis additions
    ItemType.Weed,
    ItemType.NVEC_Pill,
    ItemType.DeadEyeBlue,
    ItemType.RedBullED,
    ItemType.Kevlar_G,
    ItemType.RSA_RedeemCode,
    ItemType.CADR_RedeemCode,
    ItemType.NCIC_BioAlter,
    ItemType.BlueDreamCalifornia,
    ItemType.Gelato,
    ItemType.Runtz,
    ItemType.LemonCherryGelato,
    ItemType.OGKush,
    ItemType.SourDiesel,
    ItemType.WhiteWidow,
    ItemType.GirlsScoutCookies,
    ItemType.NorhernLights,
    ItemType.LemonHaze,
    ItemType.LAConfidential
};
    // ------------------ STORE ILLEGAL TRADE TRACKING ------------------
    private int _storeIllegalTradeCount = 0;
    /// <summary>
    /// Store trades use their own counter, times and flags, separate fields from the street-sale
    /// ones above, with the same default numbers.
    /// </summary>
    private int _storeIllegalTradeThreshold = 15;          //<- change this to your desired count per auto-wanted
    private int _lastStoreIllegalTradeTime = 0;          // GameTime for cooldown
    private int _storeIllegalTradeCooldownMs = 1500;     // ms per sale to prevent rapid spam counts
    private bool _storeWantedRecentlyTriggered = false;
    private int _storeWantedCooldownMs = 15000;         // ms cooldown after triggering wanted
    private int _lastStoreWantedTriggerTime = 0;
    private int _storeMaxWantedLevel = 3;         // max police stars streets give via this mechanic
    /// <summary>
    /// Holds the same 27 item types as IllegalItems, in the same order. The two sets are
    /// independent, so an item added to one is not added to the other.
    /// </summary>
    private HashSet<ItemType> StoreIllegalItems = new HashSet<ItemType>
{
    ItemType.Cokecaine,
    ItemType.Meth,
    ItemType.Ayahuasca,
    ItemType.Shrooms,
    ItemType.LSD,
    ItemType.Fent,
    ItemType.Carnage,
    ItemType.Perfume,
    ItemType.Weed,
    ItemType.NVEC_Pill,
    ItemType.DeadEyeBlue,
    ItemType.RedBullED,
    ItemType.Kevlar_G,
    ItemType.RSA_RedeemCode,
    ItemType.CADR_RedeemCode,
    ItemType.NCIC_BioAlter,
    ItemType.BlueDreamCalifornia,
    ItemType.Gelato,
    ItemType.Runtz,
    ItemType.LemonCherryGelato,
    ItemType.OGKush,
    ItemType.SourDiesel,
    ItemType.WhiteWidow,
    ItemType.GirlsScoutCookies,
    ItemType.NorhernLights,
    ItemType.LemonHaze,
    ItemType.LAConfidential
};
    // ----------------------- PLAYER INVENTORY -----------------------
    private Dictionary<ItemType, int> _inventory = new Dictionary<ItemType, int>();

    /// <summary>
    /// Flavour text per item, read through GetItemDescription. The health figures in the food and
    /// Camel entries are plain text that match Food1Boost to Food9Boost and _camelboost, so
    /// changing a boost constant does not update its description.
    /// </summary>
    readonly Dictionary<ItemType, string> _itemDescriptions = new Dictionary<ItemType, string>
{
    {
        ItemType.Weed,
        "Formerly known as D.O.G. (Directed Organism Growth), the enhancer was developed when a man from East Vinewood kidnapped a scientist to make his dog immortal.\nRenamed OG Enhancer by manufacturers to make it more marketable.\nBoost cellular recovery and significantly increase maximum survivability."
    },
    {
        ItemType.NVEC_Pill,
        "Traces back to a Yugoslav sleep experiment.\nWeeks of drug-induced insomnia drove subjects into violent psychosis.\nThe facility was sealed, trapping everyone inside.\nWeeks later, recovery teams expected corpses…\ninstead they found barely living figures with glowing, owl-like eyes, screaming in the dark."
    },
    {
        ItemType.DeadEyeBlue,
        "Concentrated Tetrahydrocannabinol.\nFormulated to induce extreme time dilation and slowing real-time perception.\nUniversal 510-thread cartridge."
    },
    {
        ItemType.RedBullED,
        "RedBull Energy Drink.\nHeavily loaded with caffeine, taurine and sugar.\nIncrease speed and agility.\nThis off-shelf batch does not give wings it gives a heart attack."
    },
    {
        ItemType.WATER,
        "(Wash Active Toxicant Effects Rapidly)\nA chemical cleansing solution designed to flush the body system.\nInstantly removes all active food and drug effects."
    },
    { ItemType.Food1, "(Chicken / Seafood / Beef)\n+70 HEALTH" },
    { ItemType.Food2, "(Original / Hot & Spicy)\n+60 HEALTH" },
    { ItemType.Food3, "(Original / Mild / Spicy)\n+60 HEALTH" },
    { ItemType.Food4, "(Beef / Chicken / Pork)\n+70 HEALTH" },
    { ItemType.Food5, "(12 fl oz)\n+30 HEALTH" },
    { ItemType.Food6, "(Black / With Cream / Sweetened)\n+35 HEALTH" },
    { ItemType.Food7, "(Oats & Honey / Peanut Butter)\n+55 HEALTH" },
    { ItemType.Food8, "(Lemon-Lime / Orange / Blue Bolt)\n+40 HEALTH" },
    { ItemType.Food9, "(Cheese / Pepperoni)\n+65 HEALTH" },
    { ItemType.Camel, "(Camel Blue 20s / Camel Gold 20s / Camel Yellow 20s)\n+75 HEALTH" },
    {
        ItemType.Kevlar_G,
        "Tailored and modifiable bulletproof garment made of 20-layer special Kevlar with every second layer cut at 45° for flexibility."
    },
    {
        ItemType.RSA_RedeemCode,
        "(Remote Surveillance Assist)\nA prepaid darknet service token. Once redeemed, contractors hack CCTV, public sensors, and smartphone data to relay nearby individuals to you in real time."
    },
    {
        ItemType.CADR_RedeemCode,
        "(Computer Aided Dispatch Rerouter)\nA prepaid darknet service token. Once redeemed and active, contractors inject false incidents and reroute CAD traffic, redirecting police response units away from your location during an active pursuit.\nRequires taking cover before use."
    },
    {
        ItemType.NCIC_BioAlter,
        "(National Crime Information Center Biometric Altering)\nA prepaid darknet service token. Contractors spoof and corrupt NCIC biometric records, removing your active crime data and clearing all pursuit flags instantly.\nRequires an active CADR token."
    },
    {
        ItemType.Perfume,
        "A modern fragrance with a smooth, lingering scent that evokes a calm, comfortable feeling.\nIncreasing customer purchase willingness and acceptable pricing by 20%.\nWorks only on customers"
    },
    {
        ItemType.MKultra_731,
        "A high-grade agent that precisely alters behavior in exposed subjects. Purchases are discounted by 20%, and exchange values rise by 20%.\nWorks only on suppliers."
    },
    { ItemType.BlueDreamCalifornia,    "28g (1 ounce / “zip”)" },
    { ItemType.Gelato,    "28g (1 ounce / “zip”)" },
    { ItemType.Runtz,    "28g (1 ounce / “zip”)\nWorks best at nighttime too!" },
    { ItemType.LemonCherryGelato,    "28g (1 ounce / “zip”)" },
    { ItemType.OGKush,    "28g (1 ounce / “zip”)\nWorks best at nighttime too!" },
    { ItemType.SourDiesel,    "28g (1 ounce / “zip”)" },
    { ItemType.WhiteWidow,    "28g (1 ounce / “zip”)" },
    { ItemType.GirlsScoutCookies,    "28g (1 ounce / “zip”)" },
    { ItemType.NorhernLights,    "28g (1 ounce / “zip”)\nWorks best at nighttime too!" },
    { ItemType.LemonHaze,    "28g (1 ounce / “zip”)" },
    { ItemType.LAConfidential,    "28g (1 ounce / “zip”)" },
    { ItemType.Cokecaine,    "1–2g (small retail pack)" },
    { ItemType.Meth,    "1–2g (small retail pack)" },
    { ItemType.Ayahuasca,    "30–50ml (single-dose brew)\nSave your eyes! Use only at nighttime." },
    { ItemType.Fent,    "1ml / 0.5–1mg (micro-dose vial)" },
    { ItemType.Shrooms,    "3.5g (1/8 oz / small pack)" },
    { ItemType.LSD,    "100–200µg (per tab / single sheet equivalent)" },
    {
        ItemType.Carnage,
        "A bag of dried tea leaves for brewing a cup of tea…\nNOPE, YOU’RE IN FOR SOMETHING ELSE ENTIRELY."
    },
};

    // ----------------------- STATE TRACKING -----------------------
    private Dictionary<NativeMenu, int> _lastSelectedIndex = new Dictionary<NativeMenu, int>();

    // ======================= QUICK ACCESS ITEMS ===========================
    readonly HashSet<ItemType> QuickAccessItems = new HashSet<ItemType>
{
    ItemType.Weed,
    ItemType.Kevlar_G,
    ItemType.RedBullED,
    ItemType.DeadEyeBlue,
    ItemType.WATER
};

    /// <summary>
    /// These two elements are separate from the combined _hpArmorHud row declared further down.
    /// </summary>
    private GTA.UI.TextElement _hpHud;
    private GTA.UI.TextElement _armorHud;

    // -------------------- WEED EFFECT (per player instance) --------------------

    private bool _weedActive = false;
    private int _weedEndTime = 0;
    /// <summary>
    /// Like the other effect durations and boosts below, this is a compile-time constant, unlike
    /// the INI-driven XP values, so changing it needs a rebuild.
    /// </summary>
    private const int WeedHealthBoost = 200;

    // Max health of Franklin before buff
    private int _originalMaxHealth;
    /// <summary>
    /// Handles of the peds that already carry their character's permanent health boost.
    /// </summary>
    private HashSet<int> _healthBoostedPeds = new HashSet<int>();

    // -------------------- NVEC EFFECT --------------------
    private bool _nvecActive = false;
    private int _nvecEndTime = 0;
    /// <summary>
    /// 90000 ms is 90 seconds.
    /// </summary>
    private const int NVECDuration = 90000;

    // -------------------- DEAD EYE EFFECT --------------------
    private bool _deadEyeActive = false;
    private int _deadEyeEndTime = 0;
    private const int DeadEyeDuration = 15000; // 15 seconds
    /// <summary>
    /// A separate field from lastMoney above. The constructor only sets lastMoney, so _lastMoney
    /// starts at 0.
    /// </summary>
    private int _lastMoney;
    private int _lastLootTime = 0;
    private int _lastShotTime = 0;
    private int _lastPedDeathTime = 0;
    private const int LootCooldown = 300;         // ms
    private const int PedLootWindow = 5000;       // ms
    /// <summary>
    /// Starts null. _lastLootPedPerChar further down keeps one such Ped reference for each
    /// character key.
    /// </summary>
    private Ped _lastLootPed = null;

    // -------------------- RED BULL ED EFFECT --------------------
    private bool _redBullActive = false;
    private int _redBullEndTime = 0;
    private const int RedBullDuration = 30000; // 30 seconds
                                               // Duration Timers
    private const int WeedDuration = 120000;       // 120s
                                                   // -------------------- EFFECT HUD TRACKING --------------------
    private GTA.UI.TextElement _weedHud;
    private GTA.UI.TextElement _nvecHud;
    private GTA.UI.TextElement _deadEyeHud;
    private GTA.UI.TextElement _redBullHud;

    // -------------------- RSA TOKEN EFFECT --------------------
    private bool _rsaActive = false;
    private int _rsaEndTime = 0;
    /// <summary>
    /// 60000 ms is 60 seconds. RSARadius is a float in world units, so 80f describes a circle 160
    /// units across.
    /// </summary>
    private const int RSADuration = 60000; // 60 seconds
                                           // -------------------- RSA BLIP TRACKING --------------------
    private const float RSARadius = 80f;
    /// <summary>
    /// The blips in this list are game-world objects, so clearing the list alone does not remove
    /// them from the map.
    /// </summary>
    private List<Blip> _rsaBlips = new List<Blip>();

    // -------------------- CADR TOKEN EFFECT --------------------
    private bool _cadrActive = false;
    private int _cadrEndTime = 0;
    private const int CADRDuration = 30000; // 30s

    // -------------------- Food Effect --------------------
    private const int Food1Boost = 70;
    /// <summary>
    /// Health added per food item. The same numbers appear as text in _itemDescriptions; for
    /// example, Food1Boost 70 matches "+70 HEALTH".
    /// </summary>
    private const int Food2Boost = 60;
    private const int Food3Boost = 60;
    private const int Food4Boost = 70;
    private const int Food5Boost = 30;
    private const int Food6Boost = 35;
    private const int Food7Boost = 55;
    private const int Food8Boost = 40;
    private const int Food9Boost = 65;

    private bool _mkUltraActive = false;
    private int _mkUltraEndTime = 0;
    private const int MKULTRA_DURATION = 90000; // 90 seconds

    /// <summary>
    /// Unlike the const food boosts, this is a mutable field, though its value 75 matches the Camel
    /// description text.
    /// </summary>
    private int _camelboost = 75;



    private const int MAX_ARMOR = 600;            // normal cap
    private int _extendedKevlar = 0;
    private int _lastHealth = 0;
    private int _lastArmor = 0;

    // -------------------- PERFUME (Customer-only Effect) --------------------
    private bool _perfumeActive = false;
    private int _perfumeEndTime = 0;

    private const int PERFUME_DURATION = 180000;   // 3 minutes (3 * 60 * 1000)
    /// <summary>
    /// A price of 100 becomes 150 when multiplied by PERFUME_SELL_MULTIPLIER and 70 when multiplied
    /// by PERFUME_BUY_DISCOUNT.
    /// </summary>
    private const float PERFUME_SELL_MULTIPLIER = 1.5f;  // ×1.5
    private const float PERFUME_BUY_DISCOUNT = 0.70f; // -30% (1 - 0.3)


    // ========================== NPC BUY PRICES ==========================
    private Dictionary<ItemType, int> _npcSellPrices = new Dictionary<ItemType, int>();

    private Dictionary<int, int> _npcPurchaseRemaining = new Dictionary<int, int>(); // how many purchases left for this interval

    // ========================== NPC MODELS ==========================
    private Model _Supplier01 = new Model(1126998116);
    /// <summary>
    /// Twelve Model values built from raw hash integers: nine _Supplier fields and three
    /// _Excemption fields.
    /// </summary>
    private Model _Supplier02 = new Model(1813637474);
    private Model _Supplier03 = new Model(539004493);
    private Model _Supplier04 = new Model(-1007618204);
    private Model _Supplier05 = new Model(-1791002229);
    private Model _Supplier06 = new Model(-356333586);
    private Model _Supplier07 = new Model(2097407511);
    private Model _Supplier08 = new Model(-573920724);
    private Model _Supplier09 = new Model(-1955548155);
    private Model _Excemption01 = new Model(-1800524916);
    private Model _Excemption02 = new Model(-1005108245);
    private Model _Excemption03 = new Model(-1675683303);

    private NativeMenu _npcSellMenu;
    /// <summary>
    /// Starts null and holds a single Ped reference at a time.
    /// </summary>
    private Ped _activeNpcBuyer = null;

    // ----------------ITEM PRICES--------------
    private Dictionary<ItemType, int> _itemPrices = new Dictionary<ItemType, int>();

    // Boost integers
    /// <summary>
    /// Health added by ActivateCokecaine; it is added to current health and then capped at
    /// MaxHealth.
    /// </summary>
    private int _cokecaineboost = -30;
    /// <summary>
    /// Like _cokecaineboost, these are negative and mutable rather than const.
    /// </summary>
    private int _methboost = -50;
    private int _fentboost = -90;

    // -------------------- SIDE EFFECTS (per player character) --------------------
    private int _cokecaineEndTime = 0;
    private const int CokecaineDuration = 40000; // 40s
    private int _methEndTime = 0;
    private const int MethDuration = 40000; // 40s
    private int _ayahuascaEndTime = 0;
    private const int AyahuascaDuration = 40000; // 40s
    private int _fentEndTime = 0;
    private const int FentDuration = 40000; // 40s
    private int _shroomsEndTime = 0;
    private const int ShroomsDuration = 40000; // 40s
    private int _lsdEndTime = 0;
    private const int LSDDuration = 40000; // 40s
    private int _carnageEndTime = 0;
    private const int CarnageDuration = 180000; // 180s
    /// <summary>
    /// 99999999 fits in an int, whose maximum is 2147483647.
    /// </summary>
    private const int CarnageHealthBoost = 99999999;
    private int _camelEndTime = 0;
    private const int CamelDuration = 20000; // 20s
    private int _blueDreamEndTime = 0;
    private const int BlueDreamDuration = 40000; // 40s
    private int _gelatoEndTime = 0;
    private const int GelatoDuration = 40000; // 40s
    private int _runtzEndTime = 0;
    private const int RuntzDuration = 40000; // 40s
    private int _lemonCherryGelatoEndTime = 0;
    private const int LemonCherryGelatoDuration = 40000; // 40s
    private int _ogKushEndTime = 0;
    private const int OGKushDuration = 40000; // 40s
    private int _sourDieselEndTime = 0;
    private const int SourDieselDuration = 40000; // 40s
    private int _whiteWidowEndTime = 0;
    private const int WhiteWidowDuration = 40000; // 40s
    private int _girlsScoutCookiesEndTime = 0;
    private const int GirlsScoutCookiesDuration = 40000; // 40s
    private int _northernLightsEndTime = 0;
    private const int NorhernLightsDuration = 40000; // 40s
    private int _lemonHazeEndTime = 0;
    private const int LemonHazeDuration = 40000; // 40s
    private int _laConfidentialEndTime = 0;
    private const int LAConfidentialDuration = 40000; // 40s

    /// <summary>
    /// One active flag per timed effect, each paired with the matching EndTime field above; the
    /// Camel pair uses CamelDuration of 20000 ms.
    /// </summary>
    private bool _camelActive = false;
    private bool _blueDreamActive = false;
    private bool _gelatoActive = false;
    private bool _runtzActive = false;
    private bool _lemonCherryGelatoActive = false;
    private bool _ogKushActive = false;
    private bool _sourDieselActive = false;
    private bool _whiteWidowActive = false;
    private bool _girlsScoutCookiesActive = false;
    private bool _northernLightsActive = false;
    private bool _lemonHazeActive = false;
    private bool _laConfidentialActive = false;
    private bool _cokecaineActive = false;
    private bool _methActive = false;
    private bool _ayahuascaActive = false;
    private bool _fentActive = false;
    private bool _shroomsActive = false;
    private bool _lsdActive = false;
    private bool _carnageActive = false;

    private List<string> activeEffects = new List<string>();

    // -------------------- HUD ELEMENTS --------------------
    private TextElement _debugHud;
    private TextElement _effectsHud;
    private TextElement _kevlarHud;
    private TextElement _hpArmorHud; // combined HP | Armor row

    // -------------------- STORE MENUS --------------------
    private LemonUI.Menus.NativeMenu _storeMenu;
    private LemonUI.Menus.NativeMenu _purchaseMenu;
    private LemonUI.Menus.NativeMenu _sellMenu;
    private LemonUI.Menus.NativeMenu _activeInventoryMenu;

    /// <summary>
    /// Each instance of this script keeps its own flag, so every instance builds its own menus.
    /// </summary>
    private bool menusBuilt = false;

    // ======================= ITEM CATEGORIES ===========================
    readonly Dictionary<ItemCategory, string> CategoryDisplayNames = new()
{
    { ItemCategory.MealSnacksBeverages, "Meal, Snacks & Beverages" },
    { ItemCategory.AssortedBlackMarket, "Assorted Black Market" },
    { ItemCategory.Cannabis, "Cannabis" },
    { ItemCategory.Narcotics, "Narcotics" },
    { ItemCategory.GPUCPU, "Graphic Cards & Processors" },
    { ItemCategory.FandomStuffs, "Fandom Stuffs" },
    { ItemCategory.Misc, "Miscellaneous" }
};

    // -------------------- RANK VISUALS --------------------
    // Maps each achieved rank string to a tattoo overlay (dict name, texture name, color).
    readonly Dictionary<string, (string dict, string tex, Color col)> RankVisuals = new()
{
    { "Errand",      ("mptattoostshirts_feed", "feed_tattoo_05", Color.GreenYellow) },
    { "Associate",   ("mptattoostshirts_feed", "feed_tattoo_17", Color.GhostWhite) },
    { "Specialist",  ("mptattoostshirts_feed", "feed_tattoo_01", Color.MediumPurple) },
    { "The",         ("mptattoostshirts_feed", "feed_tattoo_22", Color.CornflowerBlue) },
    { "Cartel",      ("mptattoostshirts_feed", "feed_tattoo_04", Color.Gold) },
    { "Shot",        ("mptattoostshirts_feed", "feed_tattoo_06", Color.OrangeRed) },
};

    // Maps interval term names to a tattoo overlay + display color.
    readonly Dictionary<string, (string dict, string tex, Color col)> IntervalIcons = new()
{
    { "Fatal Day",        ("mpawards5", "totalkills", Color.Red) },
    { "Broken Resolve",   ("mpawards5", "clearallganghideouts", Color.CornflowerBlue) },
    { "Close Call",       ("mpawards2", "buyeverygun", Color.PaleGoldenrod) },
    { "Combat",           ("mptattoostshirts_feed", "feed_tattoo_12", Color.Red) },
    { "Economy",          ("mptattoostshirts_feed", "feed_tattoo_11", Color.Green) },
    { "Loot",             ("mptattoostshirts_feed", "feed_tattoo_25", Color.Cyan) },
};

    /// <summary>
    /// Items that should NOT be offered for sale at NPC menus.
    /// </summary>
    readonly HashSet<ItemType> RestrictedNpcSaleItems = new()
{
    ItemType.Weed,
    ItemType.NVEC_Pill,
    ItemType.RedBullED,
    ItemType.Kevlar_G,
    ItemType.WATER,
    ItemType.RSA_RedeemCode,
    ItemType.CADR_RedeemCode,
    ItemType.NCIC_BioAlter,
    ItemType.MKultra_731,
    ItemType.Perfume
};

    /// <summary>
    /// Reusing one Random avoids the identical sequences that several Random objects created within
    /// the same clock tick can produce on .NET Framework.
    /// </summary>
    private Random _rng = new Random();
    /// <summary>
    /// Per-character snapshots, each dictionary keyed by a character string, so every key keeps its
    /// own weapon list, ammo per weapon, loot ped and money.
    /// </summary>
    private Dictionary<string, List<WeaponHash>> _lastWeaponsPerChar = new Dictionary<string, List<WeaponHash>>();
    private Dictionary<string, Dictionary<WeaponHash, int>> _lastWeaponAmmoPerChar = new Dictionary<string, Dictionary<WeaponHash, int>>();
    private Dictionary<string, Ped> _lastLootPedPerChar = new Dictionary<string, Ped>();
    private Dictionary<string, int> _lastMoneyPerChar = new Dictionary<string, int>();

    public XPSystemMulti()
    {
        Tick += OnTick;
        KeyDown += OnKeyDown;
        // When the script is stopped or reloaded, this handler saves every character through
        // SaveAllCharacterData.
        Aborted += (s, e) => SaveAllCharacterData();

        // Runs first, so the keys and XP values from the INI are already in the fields when the
        // menus, store, NPC buyer and HUD are built.
        LoadConfig();

        // uiPool has no initializer, so at this point it is always null and ??= always creates a
        // new pool; _pool is a different field and is not set here.
        uiPool ??= new ObjectPool();
        // menusBuilt belongs to this instance, so the ledger, level-up and shared menus are built
        // once for it, into its own menu fields.
        if (!menusBuilt)
        {
            BuildLedgerMenu();
            BuildLevelUpMenu();
            SetupMenus();
            menusBuilt = true;
        }
        // Store and NPC buyer menus are not guarded by the flag.
        SetupStore();
        SetupNpcBuyer();

        // === HUD INITIALIZATION ===
        SetupHud();

        // Runs after every menu and HUD setup call.
        DetectCurrentCharacter();
        // Stores the player's cash at load time in lastMoney, replacing its initial 0.
        lastMoney = Game.Player.Money;
        GTA.UI.Notification.PostTicker("XP Multi-System Loaded", false, true);
    }

    /// <summary>
    /// Reads the INI at configPath, first writing one filled with the current field defaults when
    /// the file does not exist. File.Exists resolves the relative path against the process working
    /// directory. Each GetValue uses the field's present value as its default, so a missing entry
    /// keeps the built-in value, and on the first run the values read back equal those just
    /// written.
    /// </summary>
    private void LoadConfig()
    {
        if (!System.IO.File.Exists(configPath))
        {
            // Create a default INI if missing
            cfg = ScriptSettings.Load(configPath);

            // Keys & combos
            cfg.SetValue("Keys", "LedgerToggle", LedgerToggleKey);
            // Controls are written as their integer enum values, while LedgerToggle above is
            // passed as a Keys value.
            cfg.SetValue("Keys", "LedgerCombo1", (int)LedgerCombo1);
            cfg.SetValue("Keys", "LedgerCombo2", (int)LedgerCombo2);
            cfg.SetValue("Keys", "StoreCombo1", (int)StoreCombo1);
            cfg.SetValue("Keys", "StoreCombo2", (int)StoreCombo2);
            cfg.SetValue("Keys", "NpcSellCombo1", (int)NpcSellCombo1);
            cfg.SetValue("Keys", "NpcSellCombo2", (int)NpcSellCombo2);
            // XP Section
            cfg.SetValue("XP", "XPPerLevel", XP_PER_LEVEL_CFG);
            // Only these four XP values and the two interval values are written or read, so
            // XP_5STAR_ESCAPE_CFG keeps its field default.
            cfg.SetValue("XP", "Kill", XP_KILL_CFG);
            cfg.SetValue("XP", "Death", XP_DEATH_CFG);
            cfg.SetValue("XP", "Surrender", XP_SURRENDER_CFG);
            cfg.SetValue("XP", "Money", XP_MONEY_CFG);

            // Interval Section
            cfg.SetValue("Interval", "Hours", INTERVAL_HOURS_CFG);
            cfg.SetValue("Interval", "RewardMultiplier", INTERVAL_REWARD_MULTIPLIER_CFG);

            // Writes the defaults to disk once; later runs find the file and take the else branch,
            // which only loads.
            cfg.Save();
        }
        else
        {
            cfg = ScriptSettings.Load(configPath);
        }

        // Load values from settings
        LedgerToggleKey = cfg.GetValue<Keys>("Keys", "LedgerToggle", LedgerToggleKey);
        // The stored integer is cast straight to Control, so whatever number is in the INI becomes
        // that Control value.
        LedgerCombo1 = (Control)cfg.GetValue<int>("Keys", "LedgerCombo1", (int)LedgerCombo1);
        LedgerCombo2 = (Control)cfg.GetValue<int>("Keys", "LedgerCombo2", (int)LedgerCombo2);
        StoreCombo1 = (Control)cfg.GetValue<int>("Keys", "StoreCombo1", (int)StoreCombo1);
        StoreCombo2 = (Control)cfg.GetValue<int>("Keys", "StoreCombo2", (int)StoreCombo2);
        NpcSellCombo1 = (Control)cfg.GetValue<int>("Keys", "NpcSellCombo1", (int)NpcSellCombo1);
        NpcSellCombo2 = (Control)cfg.GetValue<int>("Keys", "NpcSellCombo2", (int)NpcSellCombo2);

        // XP Section
        XP_PER_LEVEL_CFG = cfg.GetValue<int>("XP", "XPPerLevel", XP_PER_LEVEL_CFG);
        XP_KILL_CFG = cfg.GetValue<int>("XP", "Kill", XP_KILL_CFG);
        XP_DEATH_CFG = cfg.GetValue<int>("XP", "Death", XP_DEATH_CFG);
        XP_SURRENDER_CFG = cfg.GetValue<int>("XP", "Surrender", XP_SURRENDER_CFG);
        XP_MONEY_CFG = cfg.GetValue<int>("XP", "Money", XP_MONEY_CFG);

        // Interval Section
        INTERVAL_HOURS_CFG = cfg.GetValue<int>("Interval", "Hours", INTERVAL_HOURS_CFG);
        INTERVAL_REWARD_MULTIPLIER_CFG = cfg.GetValue<float>("Interval", "RewardMultiplier", INTERVAL_REWARD_MULTIPLIER_CFG);
    }

    /// <summary>
    /// The two checks are independent: if LedgerToggle is set to Escape or Back, one press toggles
    /// the ledger and also closes the level-up menu.
    /// </summary>
    private void OnKeyDown(object sender, KeyEventArgs e)
    {
        // Flips the current visibility, so the same key both opens and closes the ledger.
        if (e.KeyCode == LedgerToggleKey)
            ledgerMenu.Visible = !ledgerMenu.Visible;

        // Acts only while levelUpMenuOpen is true; otherwise Escape and Backspace pass through
        // this handler untouched.
        if (levelUpMenuOpen && (e.KeyCode == Keys.Escape || e.KeyCode == Keys.Back))
        {
            levelUpMenu.Visible = false;
            levelUpMenuOpen = false;
            // Cleared together with the menu flags, so the next time the level-up menu opens it
            // starts without a recorded choice.
            choiceSelectedThisLevel = false;
        }
    }
}
