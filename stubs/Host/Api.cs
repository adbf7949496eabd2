// Stand-in for the game's script host: the GTA and GTA.Math API members the scripts call, acting on
// the small world kept in Sim (Program.cs). It is not the game; it only lets the scripts' code run.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using GTA.Math;

namespace GTA
{
    /// <summary>
    /// Base class of every script. The host raises Tick once a frame, KeyDown for a typed key and
    /// Aborted when the script stops.
    /// </summary>
    public abstract class Script
    {
        public event EventHandler Tick;
        public event KeyEventHandler KeyDown;
        public event EventHandler Aborted;

        /// <summary>
        /// The game runs on while a script waits, so the wait advances the game time.
        /// </summary>
        public static void Wait(int ms)
        {
            // Unlike the real host, Wait does not yield: no frame runs and no other script ticks
            // while it lasts. Only GameTime moves on, and Wait(0) changes nothing.
            if (ms > 0) Sim.GameTime += ms;
        }

        internal void RaiseTick() => Tick?.Invoke(this, EventArgs.Empty);
        internal void RaiseKeyDown(Keys key) => KeyDown?.Invoke(this, new KeyEventArgs(key));
        internal void RaiseAborted() => Aborted?.Invoke(this, EventArgs.Empty);
    }

    public static class Game
    {
        public static Player Player => Sim.Player;
        public static int GameTime => Sim.GameTime;

        /// <summary>
        /// Only the one key typed for the current frame counts, where the game reports every key
        /// that is being held down.
        /// </summary>
        public static bool IsKeyPressed(Keys key) => Sim.KeyPressed == key;
        public static bool IsControlPressed(Control control) => Sim.ControlsHeld.Contains(control);
        public static bool IsControlJustPressed(Control control) => Sim.ControlJustPressed == control;

        /// <summary>
        /// The game's string hash: Jenkins one-at-a-time over the lower-cased string.
        /// </summary>
        public static int GenerateHash(string input)
        {
            uint hash = 0;
            foreach (char c in input.ToLowerInvariant())
            {
                hash += (byte)c;
                hash += hash << 10;
                hash ^= hash >> 6;
            }
            hash += hash << 3;
            hash ^= hash >> 11;
            hash += hash << 15;
            return unchecked((int)hash);
        }
    }

    public sealed class Player
    {
        internal Player(Ped character) { Character = character; }

        public Ped Character { get; internal set; }
        public int Money { get; set; }
        public int WantedLevel { get; set; }
        public Wanted Wanted => new Wanted(this);
    }

    public sealed class Wanted
    {
        private readonly Player player;
        internal Wanted(Player player) { this.player = player; }
        public int WantedLevel => player.WantedLevel;
    }

    public abstract class Entity
    {
        internal bool deleted;

        internal Entity(Model model, Vector3 position)
        {
            Handle = Sim.NextHandle++;
            Model = model;
            Position = position;
        }

        public int Handle { get; }
        public Model Model { get; internal set; }
        public Vector3 Position { get; internal set; }
        public bool IsPersistent { get; set; }

        public bool Exists() => !deleted;

        public void Delete()
        {
            deleted = true;
            Sim.Peds.Remove(this as Ped);
            Sim.Vehicles.Remove(this as Vehicle);
        }
    }

    public sealed class Ped : Entity
    {
        internal readonly List<Weapon> weapons = new List<Weapon>();
        internal Entity killer;
        internal bool inCover;
        internal string animDict = "", animName = "", task = "";
        internal int animEnd = -1;

        internal Ped(Model model, Vector3 position, RelationshipGroup group) : base(model, position)
        {
            RelationshipGroup = group;
            Task = new TaskInvoker(this);
        }

        public int Health { get; set; } = 200;
        public int MaxHealth { get; set; } = 200;
        public int Armor { get; set; }
        public bool IsDead => Health <= 0;
        /// <summary>
        /// These are fixed values in this stub, where the game reports the ped's actual state.
        /// </summary>
        public bool IsHuman => true;
        public bool IsShooting => false;
        public bool BlockPermanentEvents { get; set; }
        public TaskInvoker Task { get; }
        public RelationshipGroup RelationshipGroup { get; }
        public IEnumerable<Weapon> Weapons => weapons;

        public Blip AddBlip()
        {
            var blip = new Blip(Position) { attachedTo = this };
            Sim.Blips.Add(blip);
            return blip;
        }
    }

    public sealed class TaskInvoker
    {
        private readonly Ped ped;
        internal TaskInvoker(Ped ped) { this.ped = ped; }

        /// <summary>
        /// The duration is ignored in this stub; the ped's task just becomes "stand still".
        /// </summary>
        public void StandStill(int duration) => Sim.SetTask(ped, "stand still");
        public void WanderAround() => Sim.SetTask(ped, "wander");
    }

    public sealed class Weapon
    {
        internal Weapon(WeaponHash hash, int ammo) { Hash = hash; Ammo = ammo; }
        public WeaponHash Hash { get; }
        public int Ammo { get; internal set; }
    }

    public sealed class Vehicle : Entity
    {
        internal Vehicle(Model model, Vector3 position) : base(model, position) { }
    }

    public sealed class Blip
    {
        internal bool deleted;
        internal Entity attachedTo;
        private readonly Vector3 position;

        internal Blip(Vector3 position)
        {
            Handle = Sim.NextHandle++;
            this.position = position;
        }

        public int Handle { get; }
        public Vector3 Position => attachedTo?.Position ?? position;
        public BlipSprite Sprite { get; set; }
        public BlipColor Color { get; set; }
        public string Name { get; set; } = "";
        public bool IsShortRange { get; set; }
        public float Scale { get; set; } = 1f;

        public bool Exists() => !deleted;

        public void Delete()
        {
            deleted = true;
            Sim.Blips.Remove(this);
        }
    }

    public struct Model
    {
        public Model(int hash) { Hash = hash; }
        public Model(PedHash hash) : this(unchecked((int)hash)) { }
        public Model(VehicleHash hash) : this(unchecked((int)hash)) { }

        public int Hash { get; }
        public bool IsLoaded => Sim.LoadedModels.Contains(Hash);

        /// <summary>
        /// A model the stream command has switched off fails to load, as a missing model does in the game.
        /// </summary>
        public bool Request(int timeout)
        {
            // The timeout is ignored: the model loads at once or not at all, where the game
            // streams it in over later frames until the timeout.
            if (!Sim.UnstreamedModels.Contains(Hash)) Sim.LoadedModels.Add(Hash);
            return IsLoaded;
        }

        public void MarkAsNoLongerNeeded() => Sim.LoadedModels.Remove(Hash);

        public static explicit operator Model(int hash) => new Model(hash);
        public static bool operator ==(Model left, Model right) => left.Hash == right.Hash;
        public static bool operator !=(Model left, Model right) => left.Hash != right.Hash;
        public override bool Equals(object obj) => obj is Model other && other.Hash == Hash;
        public override int GetHashCode() => Hash;
        public override string ToString() => Hash.ToString();
    }

    public static class World
    {
        /// <summary>
        /// Like the game, a ped or vehicle is only created from a loaded model.
        /// </summary>
        public static Ped CreatePed(Model model, Vector3 position, float heading)
        {
            // The heading is ignored, both here and in CreateVehicle.
            if (!model.IsLoaded) return null;
            return Sim.AddPed(model, position, false);
        }

        public static Vehicle CreateVehicle(Model model, Vector3 position, float heading)
        {
            if (!model.IsLoaded) return null;
            var vehicle = new Vehicle(model, position);
            Sim.Vehicles.Add(vehicle);
            return vehicle;
        }

        public static Blip CreateBlip(Vector3 position)
        {
            var blip = new Blip(position);
            Sim.Blips.Add(blip);
            return blip;
        }

        public static IEnumerable<Ped> GetNearbyPeds(Ped ped, float radius)
        {
            return Sim.Peds.Where(p => p != ped && p.Position.DistanceTo(ped.Position) <= radius).ToList();
        }
    }

    public enum Control
    {
        VehicleAim = 68,
        PhoneRight = 175,
        FrontendDown = 187,
        FrontendUp = 188,
        FrontendAccept = 201,
        FrontendCancel = 202,
        FrontendY = 204,
        ScriptPadDown = 233
    }

    public enum PedHash : uint { }
    public enum VehicleHash : uint { }
    public enum WeaponHash : uint { }
    public enum BlipSprite { }
    public enum BlipColor { }
    public enum RelationshipGroup { }
}

namespace GTA.Math
{
    public struct Vector3
    {
        public float X, Y, Z;

        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }

        public float DistanceTo(Vector3 other)
        {
            float dx = X - other.X, dy = Y - other.Y, dz = Z - other.Z;
            return (float)System.Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        public override string ToString() =>
            string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:0.##}, {1:0.##}, {2:0.##})", X, Y, Z);
    }
}
