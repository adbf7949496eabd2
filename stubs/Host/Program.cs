// Stand-in for the game's script host: the small world the API acts on (Sim) and the host's loop. It
// loads every Script subclass from the scripts' assembly, ticks them frame by frame, and reads typed
// commands from standard input in place of a player (the list is in README.md).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GTA.Math;
using GTA.UI;

namespace GTA
{
    internal static class Sim
    {
        /// <summary>
        /// Every frame adds a fixed 50 ms of game time, where the game's frame time varies.
        /// </summary>
        public const int FrameMs = 50;
        public const int MsPerClockMinute = 2000;

        public static int GameTime;
        public static int NextHandle = 1;
        public static readonly List<Ped> Peds = new List<Ped>();
        public static readonly List<Vehicle> Vehicles = new List<Vehicle>();
        public static readonly List<Blip> Blips = new List<Blip>();
        public static readonly HashSet<int> LoadedModels = new HashSet<int>();
        public static readonly HashSet<int> UnstreamedModels = new HashSet<int>();
        public static readonly HashSet<string> AnimDicts = new HashSet<string>();
        public static readonly HashSet<ScreenEffect> Effects = new HashSet<ScreenEffect>();
        public static List<string> Drawing = new List<string>();
        public static readonly RelationshipGroup CopGroup = (RelationshipGroup)Game.GenerateHash("COP");

        public static readonly Player Player =
            new Player(AddPed(new Model(Game.GenerateHash("player_zero")), new Vector3(0, 0, 0), false));

        // Input of the current frame
        public static Keys? KeyPressed;
        public static readonly HashSet<Control> ControlsHeld = new HashSet<Control>();
        public static Control? ControlJustPressed;
        public static bool LastInputWasPad;

        // State the natives set and read
        public static int ClockBase = 12 * 60, ClockBaseTime;
        public static bool NightVision, BeingArrested, SpecialAbility, PoliceIgnore, DispatchCops = true;
        public static float TimeScale = 1f, SprintMultiplier = 1f, WeaponDamage = 1f, MeleeDamage = 1f;
        public static string Weather = "", Timecycle = "";

        /// <summary>
        /// One in-game minute passes per 2000 ms of game time.
        /// </summary>
        public static int ClockMinutes => (ClockBase + (GameTime - ClockBaseTime) / MsPerClockMinute) % (24 * 60);

        public static Ped AddPed(Model model, Vector3 position, bool cop)
        {
            var ped = new Ped(model, position, cop ? CopGroup : (RelationshipGroup)Game.GenerateHash("CIVMALE"));
            Peds.Add(ped);
            return ped;
        }

        public static void SetTask(Ped ped, string task)
        {
            ped.task = task;
            ped.animDict = ped.animName = "";
        }

        /// <summary>
        /// A positive duration ends the animation after that many ms; -1 plays it until another task.
        /// </summary>
        public static void PlayAnim(Ped ped, string dict, string anim, int duration)
        {
            ped.task = "anim";
            ped.animDict = dict;
            ped.animName = anim;
            ped.animEnd = duration > 0 ? GameTime + duration : -1;
        }

        public static void Print(string line) => Console.WriteLine(line);
    }

    internal static class Program
    {
        private static readonly List<Script> scripts = new List<Script>();
        private static List<string> lastDrawing = new List<string>();

        /// <summary>
        /// Only these five keys map to controls in this stub; in the game every bound key drives
        /// its controls.
        /// </summary>
        private static readonly Dictionary<Keys, Control> menuKeys = new Dictionary<Keys, Control>
        {
            { Keys.Up, Control.FrontendUp },
            { Keys.Down, Control.FrontendDown },
            { Keys.Return, Control.FrontendAccept },
            { Keys.Back, Control.FrontendCancel },
            { Keys.Escape, Control.FrontendCancel }
        };

        /// <summary>
        /// Arguments: the scripts' assemblies. The working folder gets a scripts/ folder, where the
        /// scripts keep their settings.
        /// </summary>
        private static int Main(string[] args)
        {
            Directory.CreateDirectory("scripts");
            // Scripts are loaded from the assemblies named on the command line, not from the
            // scripts folder as in the real host. The folder created above only holds their
            // settings.
            foreach (string path in args)
            {
                foreach (Type type in Assembly.LoadFrom(path).GetTypes()
                             .Where(t => typeof(Script).IsAssignableFrom(t) && !t.IsAbstract))
                {
                    try
                    {
                        scripts.Add((Script)Activator.CreateInstance(type));
                    }
                    catch (TargetInvocationException e)
                    {
                        Sim.Print("script " + type.Name + " aborted: " + e.InnerException);
                    }
                }
            }

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                if (words[0] == "quit") break;
                try
                {
                    if (!Command(words)) Sim.Print("unknown command: " + line);
                }
                catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException ||
                                          e is IndexOutOfRangeException || e is InvalidOperationException)
                {
                    Sim.Print("unknown command: " + line);
                }
            }

            foreach (Script script in scripts.ToList()) Run(script, () => script.RaiseAborted());
            Sim.Print($"left in the world: {Sim.Peds.Count - 1} peds, {Sim.Vehicles.Count} vehicles, {Sim.Blips.Count} blips");
            return 0;
        }

        private static bool Command(string[] w)
        {
            Ped player = Sim.Player.Character;
            switch (w[0])
            {
                case "tick":
                    for (int i = w.Length > 1 ? Int(w[1]) : 1; i > 0; i--) Frame();
                    return true;
                case "wait":
                    for (int end = Sim.GameTime + Int(w[1]); Sim.GameTime < end;) Frame();
                    return true;
                case "key":
                    {
                        var key = (Keys)Enum.Parse(typeof(Keys), w[1], true);
                        Sim.KeyPressed = key;
                        Sim.LastInputWasPad = false;
                        if (menuKeys.TryGetValue(key, out Control control)) Sim.ControlJustPressed = control;
                        Frame(key);
                        return true;
                    }
                case "pad":
                    if (w.Length < 2) return false;
                    {
                        var controls = w.Skip(1).Select(name => (Control)Enum.Parse(typeof(Control), name, true)).ToList();
                        Sim.ControlsHeld.UnionWith(controls);
                        Sim.ControlJustPressed = controls.Last();
                    }
                    Sim.LastInputWasPad = true;
                    Frame();
                    return true;
                case "goto":
                    player.Position = new Vector3(Float(w[1]), Float(w[2]), Float(w[3]));
                    return true;
                case "spawn":
                    {
                        if (w.Length > 5 || (w.Length == 5 && w[4] != "cop")) return false;
                        var position = new Vector3(player.Position.X + Float(w[2]), player.Position.Y + Float(w[3]), player.Position.Z);
                        Sim.Print("ped " + Sim.AddPed(new Model(Hash(w[1])), position, w.Length == 5).Handle);
                        return true;
                    }
                case "kill":
                    {
                        Ped ped = Sim.Peds.First(p => p.Handle == Int(w[1]) && p != player);
                        ped.Health = 0;
                        ped.killer = player;
                        return true;
                    }
                case "die":
                    player.Health = 0;
                    return true;
                case "revive":
                    player.Health = player.MaxHealth;
                    player.killer = null;
                    return true;
                case "damage":
                    player.Health -= Int(w[1]);
                    return true;
                case "money":
                    Sim.Player.Money = Int(w[1]);
                    return true;
                case "wanted":
                    Sim.Player.WantedLevel = Int(w[1]);
                    return true;
                case "clock":
                    {
                        string[] hm = w[1].Split(':');
                        int h = Int(hm[0]), m = Int(hm[1]);
                        if (hm.Length != 2 || h < 0 || h > 23 || m < 0 || m > 59) return false;
                        Sim.ClockBase = h * 60 + m;
                        Sim.ClockBaseTime = Sim.GameTime;
                        return true;
                    }
                case "arrest":
                    Sim.BeingArrested = OnOff(w[1]);
                    return true;
                case "cover":
                    player.inCover = OnOff(w[1]);
                    return true;
                case "weapon":
                    {
                        var hash = unchecked((WeaponHash)Hash(w[1]));
                        Weapon weapon = player.weapons.FirstOrDefault(x => x.Hash == hash);
                        if (weapon == null) player.weapons.Add(new Weapon(hash, Int(w[2])));
                        else weapon.Ammo = Int(w[2]);
                        return true;
                    }
                case "model":
                    {
                        // As in the game, another model gives the player a new ped in the old one's place.
                        Ped ped = Sim.AddPed(new Model(Hash(w[1])), player.Position, false);
                        player.Delete();
                        Sim.Player.Character = ped;
                        return true;
                    }
                case "stream":
                    if (OnOff(w[2])) Sim.UnstreamedModels.Remove(Hash(w[1]));
                    else Sim.UnstreamedModels.Add(Hash(w[1]));
                    return true;
                case "despawn":
                    {
                        int handle = Int(w[1]);
                        Entity entity = Sim.Peds.FirstOrDefault(p => p.Handle == handle && p != player) ??
                                        (Entity)Sim.Vehicles.FirstOrDefault(v => v.Handle == handle);
                        if (entity != null) entity.Delete();
                        else Sim.Blips.First(b => b.Handle == handle).Delete();
                        return true;
                    }
                case "screen":
                    foreach (string item in lastDrawing) Sim.Print("screen: " + item);
                    return true;
                case "world":
                    PrintWorld();
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// One frame: the game time advances, a typed key raises KeyDown, every running script
        /// ticks; then this frame's input is released.
        /// </summary>
        private static void Frame(Keys? key = null)
        {
            Sim.Drawing = new List<string>();
            Sim.GameTime += Sim.FrameMs;
            foreach (Script script in scripts.ToList())
            {
                // KeyDown comes only from the key command, and each script gets it just before its
                // own tick.
                if (key.HasValue) Run(script, () => script.RaiseKeyDown(key.Value));
                if (scripts.Contains(script)) Run(script, script.RaiseTick);
            }
            lastDrawing = Sim.Drawing;
            Sim.KeyPressed = null;
            Sim.ControlsHeld.Clear();
            Sim.ControlJustPressed = null;
        }

        /// <summary>
        /// An exception out of a script's handler aborts that script, as the real host does.
        /// </summary>
        private static void Run(Script script, Action handler)
        {
            try
            {
                handler();
            }
            catch (Exception e)
            {
                if (!scripts.Remove(script)) return;
                Sim.Print("script " + script.GetType().Name + " aborted: " + e);
                try { script.RaiseAborted(); }
                catch (Exception inner) { Sim.Print("script " + script.GetType().Name + " failed while aborting: " + inner); }
            }
        }

        private static void PrintWorld()
        {
            Player p = Sim.Player;
            Ped c = p.Character;
            Sim.Print($"world: player at {c.Position} model {c.Model.Hash} health {c.Health}/{c.MaxHealth} armor {c.Armor} " +
                      $"money {p.Money} wanted {p.WantedLevel}{(c.IsDead ? " dead" : "")}");
            Sim.Print($"world: clock {Sim.ClockMinutes / 60:00}:{Sim.ClockMinutes % 60:00} time scale {F(Sim.TimeScale)} " +
                      $"sprint {F(Sim.SprintMultiplier)} weapon damage {F(Sim.WeaponDamage)} melee damage {F(Sim.MeleeDamage)}");
            Sim.Print($"world: night vision {On(Sim.NightVision)} special ability {On(Sim.SpecialAbility)} " +
                      $"police ignore {On(Sim.PoliceIgnore)} dispatch cops {On(Sim.DispatchCops)} " +
                      $"weather '{Sim.Weather}' timecycle '{Sim.Timecycle}'");
            Sim.Print("world: effects " + string.Join(" ", Sim.Effects.OrderBy(e => e.ToString())));
            foreach (Weapon weapon in c.weapons) Sim.Print($"world: weapon {(int)weapon.Hash} ammo {weapon.Ammo}");
            foreach (Ped ped in Sim.Peds.Where(x => x != c))
                Sim.Print($"world: ped {ped.Handle} model {ped.Model.Hash} at {ped.Position} health {ped.Health}" +
                          $"{(ped.IsDead ? " dead" : "")}{(ped.RelationshipGroup == Sim.CopGroup ? " cop" : "")}" +
                          $"{(ped.IsPersistent ? " persistent" : "")} task '{ped.task}' anim '{ped.animDict}/{ped.animName}'");
            foreach (Vehicle vehicle in Sim.Vehicles)
                Sim.Print($"world: vehicle {vehicle.Handle} model {vehicle.Model.Hash} at {vehicle.Position}{(vehicle.IsPersistent ? " persistent" : "")}");
            foreach (Blip blip in Sim.Blips)
                Sim.Print($"world: blip {blip.Handle} '{blip.Name}' sprite {(int)blip.Sprite} color {(int)blip.Color} at {blip.Position}");
        }

        private static int Int(string s) => int.Parse(s, CultureInfo.InvariantCulture);
        private static float Float(string s) => float.Parse(s, CultureInfo.InvariantCulture);
        private static string F(float f) => f.ToString("0.###", CultureInfo.InvariantCulture);
        private static string On(bool b) => b ? "on" : "off";

        private static bool OnOff(string s) => s == "on" ? true : s == "off" ? false : throw new FormatException(s);

        /// <summary>
        /// A model or weapon is named by its hash (signed or unsigned) or by its name.
        /// </summary>
        private static int Hash(string s)
        {
            if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int hash)) return hash;
            if (uint.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out uint unsigned)) return unchecked((int)unsigned);
            return Game.GenerateHash(s);
        }
    }
}
