/*
 * Manages the character's item inventory, the on-screen HUD and the store menus. Items enter
 * through AddItem, which GenerateCopLoot calls after its own random rolls; AddItem raises the
 * count in currentCharacter.inventory, updates the loot tallies and posts a ticker using
 * GetItemDisplayName. Surrender and death both route to HandleInventoryAfterBusted, which wipes or
 * halves every count, drops empty entries and saves. DrawHud redraws the rank, interval, health,
 * kevlar, effect and held-item rows each time it is called, reading from currentCharacter,
 * activeEffects and activeItemVisuals. SetupStore fills _itemPrices and wires three LemonUI menus
 * into _pool.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Media;
using System.Collections.Generic;
using System.Windows.Forms;
using GTA;
using GTA.Native;
using GTA.UI;
using LemonUI;
using LemonUI.Menus;

public partial class XPSystemMulti : Script
{
    /// <summary>
    /// Makes five separate rolls, each with its own _rng draw, so one call can award anything from
    /// nothing to all twelve items listed. With odds of 0.10, 0.50, 0.15, 0.30 and 0.20, the chance
    /// of getting nothing is 0.9 × 0.5 × 0.85 × 0.7 × 0.8 ≈ 0.214. Every grant goes through AddItem
    /// with amount 1, so each awarded item posts its own ticker.
    /// </summary>
    void GenerateCopLoot()
    {
        /* ---------- 10 %  ---------- */
        if (_rng.NextDouble() < 0.10)
        {
            // 10% chance for these 3 items
            AddItem(ItemType.CADR_RedeemCode,  1);
            AddItem(ItemType.NCIC_BioAlter,    1);
            AddItem(ItemType.MKultra_731,       1);
        }

        /* ---------- 50 %  ---------- */
        if (_rng.NextDouble() < 0.50)
        {
            // This roll is independent of the 10% block above, so it succeeds on half of all calls
            // whether or not that block did.
            AddItem(ItemType.Cokecaine, 1);
        }

        /* ---------- 15 %  ---------- */
        if (_rng.NextDouble() < 0.15)
        {
            AddItem(ItemType.RSA_RedeemCode, 1);   // “RSA token”
            AddItem(ItemType.RedBullED,       1);
            AddItem(ItemType.NVEC_Pill,       1);
        }

        /* ---------- 30 %  ---------- */
        if (_rng.NextDouble() < 0.30)
        {
            AddItem(ItemType.DeadEyeBlue,     1);
            AddItem(ItemType.Kevlar_G,        1);
            AddItem(ItemType.Weed,            1);
        }

        /* ---------- 20 %  –  modest supplies ---------- */
        if (_rng.NextDouble() < 0.20)
        {
            AddItem(ItemType.Food9,  1);
            AddItem(ItemType.Camel,  1);
        }
    }

    /// <summary>
    /// Adds amount to the stored count, first creating the entry at 0 so the += never reads a
    /// missing key; AddItem(Food9, 3) on an empty inventory leaves Food9 at 3. Zero or negative
    /// amounts return before anything changes, so they neither alter counts nor post a ticker.
    /// currentCharacter is dereferenced without a null check, so a character must be loaded before
    /// calling.
    /// </summary>
    void AddItem(ItemType type, int amount)
    {
        if (amount <= 0) return;

        if (!currentCharacter.inventory.ContainsKey(type))
            currentCharacter.inventory[type] = 0;

        currentCharacter.inventory[type] += amount;

        // ------------------------------------------------------------------
        // LOOT COUNTERS
        // ------------------------------------------------------------------
        if (currentCharacter.isGeneratingLoot) 
            currentCharacter.ItemsLootedTotal += amount;

        // The interval tally grows on every call, while ItemsLootedTotal above grows only while
        // isGeneratingLoot is set, so calls made while that flag is clear raise only the interval
        // figure.
        currentCharacter.intervalItemsLootedTotal += amount;

        // One ticker is posted per call, so granting several item types posts several tickers in a
        // row.
        GTA.UI.Notification.PostTicker(
            $"Obtained {GetItemDisplayName(type)} x{amount}", false, false);
    }

    /// <summary>
    /// Applies the arrest penalty to every stacked item. Surrender sets each count to 0; otherwise
    /// each count is halved with integer division, so 5 becomes 2 and 1 becomes 0. A null character
    /// or inventory returns before anything is saved or any notification is posted.
    /// </summary>
    void HandleInventoryAfterBusted(bool isSurrendered)
    {
        // Standard inventory halving/confiscating logic
        // If the player has no character or no inventory, skip
        if (currentCharacter == null || currentCharacter.inventory == null)
            return;

        // Create a list of all item types so we can safely iterate
        var itemTypes = currentCharacter.inventory.Keys.ToList();

        // Iterates the key snapshot rather than the live Keys collection, because the Remove calls
        // in the second pass would invalidate an enumerator over the dictionary itself.
        foreach (var type in itemTypes)
        {
            int oldVal = currentCharacter.inventory[type];

            // isSurrendered chooses between full loss and halving: OnPlayerSurrender passes true
            // and OnPlayerDead passes false.
            if (isSurrendered)
            {
                // Confiscate 100%
                currentCharacter.inventory[type] = 0;
            }
            else
            {
                // Lose 50%
                currentCharacter.inventory[type] = oldVal / 2;
            }
        }

        // Remove items with zero count
        foreach (var type in itemTypes)
        {
            // Entries that reach 0 are removed rather than kept at zero, for example a count of 1
            // after halving, or any count after surrender. A stored negative count also meets this
            // test and is removed.
            if (currentCharacter.inventory[type] <= 0)
            {
                currentCharacter.inventory.Remove(type);
            }
        }

        // Save updated inventory
        SaveInventory();

        // Close inventory menus if open
        if (_inventoryMenu != null && _inventoryMenu.Visible)
        {
            _inventoryMenu.Visible = false;
        }
        if (_bagMenu != null && _bagMenu.Visible)
        {
            _bagMenu.Visible = false;
        }

        // The message depends only on isSurrendered, and it is posted even when the inventory was
        // already empty.
        GTA.UI.Notification.PostTicker(isSurrendered
            ? "All illegal items have been confiscated!"
            : "Half of your inventory has been lost.",
            false, false);
    }

    // Event: Player surrendered
    void OnPlayerSurrender()
    {
        HandleInventoryAfterBusted(isSurrendered: true);
    }

    // Event: Player died
    void OnPlayerDead()
    {
        HandleInventoryAfterBusted(isSurrendered: false);
    }

    /// <summary>
    /// Clears the individual HUD element fields and creates the two TextElements held between
    /// frames: _hpArmorHud at (10,10) and _effectsHud at (10,170). Any elements previously held in
    /// the cleared fields are dropped.
    /// </summary>
    void SetupHud()
    {
        _hpHud = null;
        _armorHud = null;
        _weedHud = null;
        _nvecHud = null;
        _deadEyeHud = null;
        _redBullHud = null;
        _kevlarHud = null;
        _debugHud = null;

        // Single combined HP/Armor element at (10,10), scale=0, color=LightGreen
        _hpArmorHud = new TextElement(
            "", new PointF(10, 10), 0.0f,
            Color.LightGreen
        );

        // Pre-create a TextElement for “active effects” (row at Y=170)
        _effectsHud = new TextElement(
            "", new PointF(10, 170), 0.20f,
            Color.Yellow
        );
    }

    /// <summary>
    /// Maps an ItemType to the label used in AddItem's ticker and in the held-items HUD row. The
    /// effect icons in DrawHud are keyed by effect-name strings, not by these labels, so renaming a
    /// label here does not change which effect icon is drawn.
    /// </summary>
    string GetItemDisplayName(ItemType type)
    {
        switch(type)
        {
            case ItemType.Weed:            return "OG enhancer";
            case ItemType.NVEC_Pill:       return "Nocturnal Pill";
            case ItemType.DeadEyeBlue:     return "THC oil cartridge";

            case ItemType.RedBullED:       return "RedBull ED";
            case ItemType.Kevlar_G:        return "Kevlar Garment";

            case ItemType.RSA_RedeemCode:  return "RSA token";
            case ItemType.CADR_RedeemCode: return "CADR token";
            case ItemType.NCIC_BioAlter:   return "NCIC Bio-Alter token";

            case ItemType.WATER:           return "W.A.T.E.R.";
            case ItemType.Food1:           return "Nissin Cup Noodles";
            case ItemType.Food2:           return "Indomie Mi Goreng Cup";
            case ItemType.Food3:           return "Bibigo Kimchi Pack";
            case ItemType.Food4:           return "Tacos – Taqueria El Buen Gusto";
            case ItemType.Food5:           return "Bud Light Beer Can";
            case ItemType.Food6:           return "24/7 Brewed Coffee";
            case ItemType.Food7:           return "Nature Valley Granola Bar";
            case ItemType.Food8:           return "Gatorade";
            case ItemType.Food9:           return "24/7 Pizza Slice";
            case ItemType.Camel:           return "Camel Cigarretes Pack";
            case ItemType.Perfume:         return "Perfume";
            case ItemType.MKultra_731:     return "MKultra-731 Perfume";
            // GPU tiers
            case ItemType.GPU1:            return "Palit GT 730 2GB DDR3 Low Prof";
            case ItemType.GPU2:            return "ASUS TUF GTX 1650 4GB GDDR6 OC";
            case ItemType.GPU3:            return "Sapphire RX 6400 4GB GDDR6";
            case ItemType.GPU4:            return "MSI GTX 1060 Gaming X 6GB";
            case ItemType.GPU5:            return "Zotac RTX 3060 Twin Edge 12GB";
            case ItemType.GPU6:            return "Sapphire RX 6600 XT 8GB OC";
            case ItemType.GPU7:            return "MSI RTX 4060 Ti Ventus 8GB";
            case ItemType.GPU8:            return "Palit RTX 5070 GamingPro OC";
            case ItemType.GPU9:            return "XFX RX 9060 XT QICK 319 12GB";
            case ItemType.GPU10:           return "Gigabyte Aorus RTX 5070 Ti";
            case ItemType.GPU11:           return "PowerColor RX 9070 XT 16GB";
            case ItemType.GPU12:           return "MSI RTX 5080 Suprim X 16GB";
            case ItemType.GPU13:           return "ASUS ROG RTX 5090 OC 24GB";

            // CPU tiers
            case ItemType.CPU1:            return "Intel i3-10100 4C/8T LGA1200";
            case ItemType.CPU2:            return "Ryzen 5 3600 6C/12T AM4";
            case ItemType.CPU3:            return "Intel i7-12700K 12C/20T";
            case ItemType.CPU4:            return "Ryzen 7 5800X 8C/16T AM4";
            case ItemType.CPU5:            return "Intel i9-13900K 24C/32T";
            case ItemType.CPU6:            return "Ryzen 9 7950X 16C/32T AM5";
            case ItemType.CPU7:            return "Intel i9-14900KS 24C/32T";
            // Fandom tiers (17 items)
            case ItemType.FandomStuffs1:   return "Nintendo 64 Pikachu Yellow Ed";
            case ItemType.FandomStuffs2:   return "Disco Elysium Steelbook";
            case ItemType.FandomStuffs3:   return "Dark Souls Trilogy Art Book";
            case ItemType.FandomStuffs4:   return "S.H.F. Malenia Action Figure";
            case ItemType.FandomStuffs5:   return "D&D Githyanki Miniature";
            case ItemType.FandomStuffs6:   return "Warhammer 40K Codex HC";
            case ItemType.FandomStuffs7:   return "True Detective S1 Blu-ray";
            case ItemType.FandomStuffs8:   return "Nightcrawler Special Ed Blu-ray";
            case ItemType.FandomStuffs9:   return "Cowboy Bebop Complete Blu-ray";
            case ItemType.FandomStuffs10:  return "Sunset Overdrive Snapback";
            case ItemType.FandomStuffs11:  return "Blade Runner 2049 K Trench Coat";
            case ItemType.FandomStuffs12:  return "Trepang2 Logo Patch Set";
            case ItemType.FandomStuffs13:  return "Minecraft RGB Lantern Fixture";
            case ItemType.FandomStuffs14:  return "Cigarettes After Sex Vinyl";
            case ItemType.FandomStuffs15:  return "Pokémon 1stEd Shining Charizard";
            case ItemType.FandomStuffs16:  return "Yu-Gi-Oh LOB 1st Ed Sealed";
            case ItemType.FandomStuffs17:  return "Berserk Vol. 1 (1990)";
            // Weeds (11 strains)
            case ItemType.BlueDreamCalifornia:return "Blue Dream California";
            case ItemType.Gelato:          return "Gelato cannabis sweet strain";
            case ItemType.Runtz:           return "Runtz 50/50 indica-sativa strain";
            case ItemType.LemonCherryGelato:return "Lemon Cherry Gelato cannabis strain";
            case ItemType.OGKush:          return "OG Kush";
            case ItemType.SourDiesel:      return "Sour Diesel";
            case ItemType.WhiteWidow:      return "White Widow";
            case ItemType.GirlsScoutCookies:return "Girl Scout Cookies";
            case ItemType.NorhernLights:   return "Northern Lights";
            case ItemType.LemonHaze:       return "Lemon Haze";
            case ItemType.LAConfidential:  return "LA Confidential indica-dominant hybrid";
            // Black-Marketeer Delivery: Drugs (7)
            case ItemType.Cokecaine:   return "Cokecaine";
            case ItemType.Meth:            return "Blue Sky Meth";
            case ItemType.Ayahuasca:       return "Ayahuasca";
            case ItemType.Fent:            return "Asiomexicano Fent";
            case ItemType.Shrooms:         return "Purple Meanie Shrooms";
            case ItemType.LSD:             return "LSD Microdots";
            case ItemType.Carnage:         return "Carnage Tea";
            // Any type without a case lands here and shows its enum identifier, so every ItemType
            // value still gets some label.
            default:                       return type.ToString();
        }
    }
    // Returns the first word of the progression rank (“Street 63” → “Street”)
    string GetMainRankTitle(int level)
    {
        // Keeps only the text before the first space, so "Street 63" has its space at index 6 and
        // returns "Street". A title with no space, or one that begins with a space, is returned
        // whole, because the cut needs spaceIndex > 0.
        string full = GetProgressionRank(level); // e.g. "Street 63" or "Kingpin 1,058"
        int spaceIndex = full.IndexOf(' ');
        if (spaceIndex > 0)
            return full.Substring(0, spaceIndex); // “Street” or “Kingpin”
        return full;
    }

    // ── HUD Rendering (Patched for Interval Titles) ─────────────────────────────
    void DrawHud()
    {
        // With no character loaded nothing is drawn at all, including the health line, because
        // most rows below read currentCharacter.
        if (currentCharacter == null) return;
        UpdateItemVisuals();        // keep “weed row” & PED flags in sync every frame

        GTA.Ped player = Game.Player.Character;

        // 0) Effect-to-texture map for vanishing items
        var effectIconMap = new Dictionary<string, (string txd, string tex)>
        {
            { "OG enhancer",             ("mpinventory", "mp_specitem_heroin")     },
            { "Nocturnal Pill",          ("mpinventory", "drug_trafficking")      },
            { "THC Vape",                ("commonmenu",   "mp_specitem_weed")        },
            { "RedBull ED",              ("mpinventory", "mp_specitem_meth")      },
            { "RSA token",               ("mpinventory", "mp_specitem_remote")        },
            { "CADR token",              ("mpawards6",   "overhere")              },
            { "Perfume",                 ("mptattoostshirts_feed", "feed_tattoo_10")  },
            { "MKultra-731",             ("mpawards5",   "killmeleeweapons")      },
            { "Blue Dream Cali", ("commonmenu","mp_specitem_weed") },
            { "Gelato", ("commonmenu","mp_specitem_weed") },
            { "Runtz 50/50", ("commonmenu","mp_specitem_weed") },
            { "LimeChery Gelato", ("commonmenu","mp_specitem_weed") },
            { "OG Kush", ("commonmenu","mp_specitem_weed") },
            { "Sour Diesel", ("commonmenu","mp_specitem_weed") },
            { "White Widow", ("commonmenu","mp_specitem_weed") },
            { "G-Scout Cookies", ("commonmenu","mp_specitem_weed") },
            { "Northern Lights", ("commonmenu","mp_specitem_weed") },
            { "Lemon Haze", ("commonmenu","mp_specitem_weed") },
            { "LA Confidential", ("commonmenu","mp_specitem_weed") },
            { "Cokecaine", ("commonmenu","mp_specitem_coke") },
            { "Blue Sky Meth", ("mpinventory","mp_specitem_meth") },
            { "Ayahuasca", ("mpcarhud","chariot") },
            { "Fentanyl",("mpinventory","mp_specitem_heroin") },
            { "Purple Shrooms", ("mpcarhud","fathom") },
            { "LSD Microdots", ("mptattoostshirts_feed","feed_tattoo_13") },
            { "Carnage Tea", ("mptattoostshirts_feed","feed_tshirt_03") },
        };

        // iconX is the shared left margin. The EFFECTS label, the first effect icon, the items
        // label and the first held-item icon all start at x = 10.
        float iconX = 10f;

        // 2) Static-item icon map (for non-vanishing items)
        var itemIconMap = new Dictionary<ItemType, (string txd, string tex)>
        {
            { ItemType.WATER,         ("mpinventory", "mp_specitem_meth")     },
            { ItemType.Food1,         ("mpawards5",     "targetgridwin")       },
            { ItemType.Food2,         ("mpawards5",     "targetgridwin")       },
            { ItemType.Food3,         ("mpawards5",     "targetgridwin")       },
            { ItemType.Food4,         ("mpawards5",     "targetgridwin")       },
            { ItemType.Food5,         ("mpawards5",     "targetgridwin")       },
            { ItemType.Food6,         ("mpawards5",     "targetgridwin")       },
            { ItemType.Food7,         ("mpawards5",     "targetgridwin")       },
            { ItemType.Food8,         ("mpawards5",     "targetgridwin")       },
            { ItemType.Food9,         ("mpawards5",     "targetgridwin")       },
            { ItemType.Camel,         ("mpcarhud",      "cheval")              },
            { ItemType.Kevlar_G,      ("commonmenu",    "shop_armour_icon_a")  },
            { ItemType.NCIC_BioAlter, ("mpcharselect", "mp_generic_avatar")   },
        };

// ----------------------------------------------------------------
        // 1) RANK-ICON ROW (compact – center around y = 5)
        string mainRankTitle = GetMainRankTitle(currentCharacter.level);
        // GetMainRankTitle already returns a single word, so this Split normally leaves it
        // unchanged, and an empty title gives an empty key. A key missing from RankVisuals falls
        // back to a dim gray tattoo sprite, so an unknown rank still draws an icon.
        string rankKey = string.IsNullOrEmpty(mainRankTitle) ? "" : mainRankTitle.Split(' ')[0];

        (string txd, string tex, Color tint) rankVisual = (!string.IsNullOrEmpty(rankKey) && RankVisuals.ContainsKey(rankKey))
                         ? RankVisuals[rankKey]
                         : ("mptattoostshirts_feed", "feed_tattoo_14", Color.DimGray);

        // The layout rule used throughout is a 20×20 icon at (x, y) with its label at (x + 24, y +
        // 6). Here the rank icon at (10,5) puts its text at (34,11).
        var rankIcon = new Sprite(rankVisual.txd, rankVisual.tex,
                                  new SizeF(20, 20),
                                  new PointF(10f, 5f),          // <- moved up
                                  rankVisual.tint, 0f);
        rankIcon.Draw();

        // ❷ Always draw it (tiny sprite wih original alpha)
        rankIcon.Draw();
        // The rank text includes both progression and level
        string rankTextStr = $"{GetProgressionRank(currentCharacter.level)}  [LVL {currentCharacter.level}]";
        // Shows the full GetProgressionRank text, number included, followed by two spaces and
        // "[LVL n]" built from the same level value.
        var rankText = new TextElement(rankTextStr,
                                       new PointF(34f, 11f),
                                       0.22f, Color.White);
        rankText.Draw();
        // ----------------------------------------------------------------
        // 2) INTERVAL-ICON ROW (right side – same vertical band y = 5)
        (string txd, string tex, Color tint) intervalVisual = (!string.IsNullOrEmpty(currentCharacter.intervalIconKey) &&
                               IntervalIcons.ContainsKey(currentCharacter.intervalIconKey))
                             ? IntervalIcons[currentCharacter.intervalIconKey]
                             : ("mptattoostshirts_feed", "feed_tattoo_14", Color.DimGray);

        // Uses the same gray fallback as the rank icon when intervalIconKey is empty or missing
        // from IntervalIcons. The interval pair sits on the rank row's band, with the icon at x =
        // 150 and its title at 174.
        var intervalIcon = new Sprite(intervalVisual.txd, intervalVisual.tex,
                                      new SizeF(20, 20),
                                      new PointF(150f, 5f),         // <- moved up & right
                                      intervalVisual.tint, 0f);
        intervalIcon.Draw();

        // Title only
        var intervalText = new TextElement(currentCharacter.intervalTitle,
                                           new PointF(174f, 11f),
                                           0.22f, Color.White);
        intervalText.Draw();


        // 3.5.a) HP line (y ≈ 31)
        var hpIconElement = new Sprite("commonmenu", "shop_tattoos_icon_b",
                                       new SizeF(20, 20),
                                       new PointF(10f, 25f),
                                       Color.LawnGreen, 0f);
        hpIconElement.Draw();

        // Health is read from the player ped on every call, so this line follows damage and
        // healing without keeping any state of its own.
        var hpText = new TextElement(
            $"HP: {Game.Player.Character.Health}/{Game.Player.Character.MaxHealth}",
            new PointF(34f, 31f),
            0.20f, Color.LightGreen);
        hpText.Draw();

        // 3.5.b) ARMOR line (y ≈ 31)
        var armorIconElement = new Sprite("commonmenu", "shop_armour_icon_b",
                                          new SizeF(20, 20),
                                          new PointF(100f, 25f),
                                          Color.Cyan, 0f);
        armorIconElement.Draw();

        // The kevlar line shows the script's own _extendedKevlar against MAX_ARMOR, not the ped's
        // built-in armor value.
        var armorText = new TextElement(
            $"KEVLAR: {_extendedKevlar}/{MAX_ARMOR}",
            new PointF(124f, 31f),
            0.20f, Color.LightCyan);
        armorText.Draw();

        // 3.7.a) A static “EFFECTS:” label at (X=10, Y=50)
        var effectsLabel = new TextElement("EFFECTS |", new PointF(iconX, 50f), 0.0f, Color.Gold);
        effectsLabel.Draw();

        // 3.7.b) Draw each vanishing effect as: [icon] [text] 
        float startX = iconX;  // e.g. 10
        // Each activeEffects entry is split on ':' into a name and a stack count, so "OG
        // enhancer:5" gives baseName "OG enhancer" and stacksStr "5". An entry with no colon gets
        // an empty count and shows as "name: ". Names not found in effectIconMap are skipped
        // completely, so they take no slot and leave no gap.
        foreach (var effect in activeEffects)
        {
            // effect could be "OG enhancer:5" or "RedBull ED:2" etc.
            var parts = effect.Split(':');
            string baseName = parts[0];
            string stacksStr = (parts.Length > 1) ? parts[1] : "";

            // If we have an icon for this effect, draw it
            if (!effectIconMap.ContainsKey(baseName))
                continue;

            var eff = effectIconMap[baseName];
            var effSprite = new Sprite(eff.txd, eff.tex,
                                       new SizeF(20, 20),
                                       new PointF(startX, 50f),
                                       Color.LightGoldenrodYellow, 0f);
            effSprite.Draw();

            // Draw the text exactly 4px to the right of the icon, at Y=56
            string displayText = $"{baseName}: {stacksStr}";
            var effText = new TextElement(
                displayText,
                new PointF(startX + 20f + 4f, 56f),
                0.20f, Color.Gold
            );
            // Each drawn effect takes a fixed 94px slot (20 icon + 4 gap + 70 label), so the slots
            // start at x = 10, 104 and 198.
            effText.Draw();

            // Advance X by icon(20) + spacing(4) + a little extra so labels don’t overlap
            startX += 20f + 4f + 70f; // tweak spacing only
        }

        // 3.9) Draw the “OVERALL ITEMS” row at Y=75
        float rowY = 75f;

        // 3.9.a) The “ITEMS HELD:” label at X=10
        var itemsLabel = new TextElement("", new PointF(iconX, rowY), 0.0f, Color.LightSkyBlue);
        itemsLabel.Draw();

        // 3.9.b) Now draw each active-ped-flag item’s icon and (if stacked) its name or count

        float x = iconX;
        // The held-item visuals come from activeItemVisuals, which UpdateItemVisuals is called for
        // at the top of this method. Types with no entry in itemIconMap are skipped without
        // leaving a gap.
        foreach (var vis in currentCharacter.activeItemVisuals)
        {
            if (!itemIconMap.ContainsKey(vis.Type)) continue;

            // Draw the icon
            var iconInfo = itemIconMap[vis.Type];
            var sprite = new Sprite(iconInfo.txd, iconInfo.tex,
                                    new SizeF(20, 20),
                                    new PointF(x, rowY),
                                    Color.White, 0f);
            sprite.Draw();

            // Draw the display name, with “xN” if it stacks
            string baseLabel = GetItemDisplayName(vis.Type);
            // A stack of 3 shows "name x3", while a stack of 1 or fewer shows the bare name.
            string stackedLabel = (vis.Stacks > 1) ? $"{baseLabel} x{vis.Stacks}" : baseLabel;

            var nameText = new TextElement(
                stackedLabel,
                new PointF(x + 20f + 4f, rowY + 6f),
                0.20f, Color.LightSkyBlue
            );
            nameText.Draw();

            // Slots in this row are 99px wide (20 + 4 + 75), so the icons start at x = 10, 109 and
            // 208.
            x += 20f + 4f + 75f;  // advance 75px for next icon + name
        }
    }

    /// <summary>
    /// Fills _itemPrices and builds the store menus, which do not exist until this runs. Every
    /// ItemType value is first priced at 100, and the explicit assignments then overwrite the types
    /// listed, so a type with no line below keeps 100 rather than being missing from the
    /// dictionary.
    /// </summary>
    void SetupStore()
    {
        // seed
        foreach (ItemType v in (ItemType[])Enum.GetValues(typeof(ItemType)))
            _itemPrices[v] = 100;

        // Indexer assignment replaces the seeded 100, so the order of these lines does not matter;
        // if a type were listed twice, its last value would stay.
        _itemPrices[ItemType.Weed]           = 17970;
        _itemPrices[ItemType.NVEC_Pill]      = 16370;
        _itemPrices[ItemType.DeadEyeBlue]    = 16480;
        _itemPrices[ItemType.RedBullED]      = 16930;
        _itemPrices[ItemType.Kevlar_G]       = 12120;
        _itemPrices[ItemType.WATER]          = 11980;
        _itemPrices[ItemType.Food1]          = 1480;
        _itemPrices[ItemType.Food2]          = 1030;
        _itemPrices[ItemType.Food3]          = 910;
        _itemPrices[ItemType.Food4]          = 1220;
        _itemPrices[ItemType.Food5]          = 820;
        _itemPrices[ItemType.Food6]          = 935;
        _itemPrices[ItemType.Food7]          = 992;
        _itemPrices[ItemType.Food8]          = 810;
        _itemPrices[ItemType.Food9]          = 1180;
        _itemPrices[ItemType.Camel]          = 2370;
        _itemPrices[ItemType.RSA_RedeemCode] = 16410;
        _itemPrices[ItemType.CADR_RedeemCode] = 43250;
        _itemPrices[ItemType.NCIC_BioAlter]   = 93920;
        _itemPrices[ItemType.BlueDreamCalifornia] = 14130;
        _itemPrices[ItemType.Gelato]          = 16150;
        _itemPrices[ItemType.Runtz]           = 17870;
        _itemPrices[ItemType.LemonCherryGelato]= 23210;
        _itemPrices[ItemType.OGKush]          = 14210;
        _itemPrices[ItemType.SourDiesel]      = 14970;
        _itemPrices[ItemType.WhiteWidow]      = 11980;
        _itemPrices[ItemType.GirlsScoutCookies]= 16250;
        _itemPrices[ItemType.NorhernLights]   = 13130;
        _itemPrices[ItemType.LemonHaze]       = 14890;
        _itemPrices[ItemType.LAConfidential]  = 18170;
        _itemPrices[ItemType.Cokecaine]     = 18120;
        _itemPrices[ItemType.Meth]            = 12150;
        _itemPrices[ItemType.Ayahuasca]       = 8920;
        _itemPrices[ItemType.Fent]            = 39870;
        _itemPrices[ItemType.Shrooms]         = 8170;
        _itemPrices[ItemType.LSD]             = 15120;
        _itemPrices[ItemType.Perfume]        = 20150;
        _itemPrices[ItemType.MKultra_731]    = 19890;
        _itemPrices[ItemType.GPU1]           = 512;
        _itemPrices[ItemType.GPU2]           = 1490;
        _itemPrices[ItemType.GPU3]           = 1620;
        _itemPrices[ItemType.GPU4]           = 2480;
        _itemPrices[ItemType.GPU5]           = 3470;
        _itemPrices[ItemType.GPU6]           = 4030;
        _itemPrices[ItemType.GPU7]           = 4960;
        _itemPrices[ItemType.GPU8]           = 7020;
        _itemPrices[ItemType.GPU9]           = 6480;
        _itemPrices[ItemType.GPU10]          = 8080;
        _itemPrices[ItemType.GPU11]          = 10070;
        _itemPrices[ItemType.GPU12]          = 11980;
        _itemPrices[ItemType.GPU13]          = 20150;
        _itemPrices[ItemType.CPU1]           = 1220;
        _itemPrices[ItemType.CPU2]           = 1820;
        _itemPrices[ItemType.CPU3]           = 3480;
        _itemPrices[ItemType.CPU4]           = 3980;
        _itemPrices[ItemType.CPU5]           = 5980;
        _itemPrices[ItemType.CPU6]           = 7030;
        _itemPrices[ItemType.CPU7]           = 8070;
        _itemPrices[ItemType.FandomStuffs1]  = 1015;
        _itemPrices[ItemType.FandomStuffs2]  = 495;
        _itemPrices[ItemType.FandomStuffs3]  = 710;
        _itemPrices[ItemType.FandomStuffs4]  = 1210;
        _itemPrices[ItemType.FandomStuffs5]  = 312;
        _itemPrices[ItemType.FandomStuffs6]  = 795;
        _itemPrices[ItemType.FandomStuffs7]  = 248;
        _itemPrices[ItemType.FandomStuffs8]  = 305;
        _itemPrices[ItemType.FandomStuffs9]  = 610;
         _itemPrices[ItemType.FandomStuffs10] = 402;
        _itemPrices[ItemType.FandomStuffs11] = 995;
        _itemPrices[ItemType.FandomStuffs12] = 312;
        _itemPrices[ItemType.FandomStuffs13] = 247;
        _itemPrices[ItemType.FandomStuffs14] = 398;
        _itemPrices[ItemType.FandomStuffs15] = 5020;
        _itemPrices[ItemType.FandomStuffs16] = 2980;
        _itemPrices[ItemType.FandomStuffs17] = 498;
        _itemPrices[ItemType.Carnage]        = 74350;

        // --- pure NativeMenú ---
        _storeMenu = new NativeMenu("~u~The Craiglist Guy", "~g~Buy it. Resell it. Use it. My profit!");
        _purchaseMenu = new NativeMenu("~u~Merchandise", "~y~Shhh…you didn’t get it from me.");
        _sellMenu = new NativeMenu("~u~Refund & Offload", "~p~“No full refund! 50%, brother.”");
        // Registering all three menus in _pool lets the pool handle them, including the two
        // submenus that are opened only from the item handlers below.
        _pool.Add(_storeMenu);
        _pool.Add(_purchaseMenu);
        _pool.Add(_sellMenu);

        var buyItem = new NativeItem("Purchase Merchandise");
        // The purchase menu is refreshed on every opening rather than once at setup. The store
        // menu is hidden in the same handler, so only the submenu stays visible; the refund
        // handler below follows the same order.
        buyItem.Activated += (s, e) =>
        {
            RefreshPurchaseMenu();
            _storeMenu.Visible = false;
            _purchaseMenu.Visible = true;
        };

        var sellItem = new NativeItem("Refund & Offload");
        sellItem.Activated += (s, e) =>
        {
            RefreshSellMenu();
            _storeMenu.Visible = false;
            _sellMenu.Visible = true;
        };

        var closeItem = new NativeItem("~r~Close");
        // Close only hides the store menu; it does not touch the two submenus.
        closeItem.Activated += (s, e) => _storeMenu.Visible = false;

        // Items appear in the order they are added: purchase, then refund, then close.
        _storeMenu.Add(buyItem);
        _storeMenu.Add(sellItem);
        _storeMenu.Add(closeItem);
    }
}
