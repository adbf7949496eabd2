// Stand-in for the game's script host: GTA.Native. Each native the scripts call acts on the small
// world in Sim and is answered from it; named Hash members carry the natives' real hashes, so a raw
// (Hash)0x... cast and a named member reach the same native.
using System;
using System.Globalization;
using System.Linq;
using GTA.Math;

namespace GTA.Native
{
    public enum Hash : ulong
    {
        SET_NIGHTVISION = 0x18F621F7A5B1F85D,
        GET_USINGNIGHTVISION = 0x2202A3F42C8E5F79,
        SET_TIME_SCALE = 0x1D408577D440E81E,
        SET_RUN_SPRINT_MULTIPLIER_FOR_PLAYER = 0x6DB47AA77FD94E09,
        SET_RUN_SPEED_MULTIPLIER_FOR_PLAYER = 0x6DB47AA77FD94E09,
        SET_PLAYER_WEAPON_DAMAGE_MODIFIER = 0xCE07B9F7817AADA3,
        SET_PLAYER_MELEE_WEAPON_DAMAGE_MODIFIER = 0x4A3DC7ECCC321032,
        SET_POLICE_IGNORE_PLAYER = 0x32C62AA929C2DA6A,
        SET_DISPATCH_COPS_FOR_PLAYER = 0xDB172424876553F4,
        CLEAR_TIMECYCLE_MODIFIER = 0x0F07E7745A236711,
        SET_TIMECYCLE_MODIFIER = 0x2C933ABF17A1DF41,
        CLEAR_WEATHER_TYPE_PERSIST = 0xCCC39339BEF76CF5,
        SET_WEATHER_TYPE_NOW_PERSIST = 0xED712CA327900C8A,
        IS_PLAYER_BEING_ARRESTED = 0x388A47C51ABDAC8E,
        GET_CLOCK_HOURS = 0x25223CA6B4D20B7F,
        GET_CLOCK_MINUTES = 0x13D2B8ADD79640F2,
        REQUEST_ANIM_DICT = 0xD3BD40951412FEF6,
        HAS_ANIM_DICT_LOADED = 0xD031A9162D01088C,
        TASK_PLAY_ANIM = 0xEA47FE3719165B94,
        TASK_TURN_PED_TO_FACE_ENTITY = 0x5AD23D40115353AC,
        IS_PED_IN_COVER = 0x60DFD0691A170B88,
        SPECIAL_ABILITY_ACTIVATE = 0x821FDC827D6F4090,
        CLEAR_PED_TASKS_IMMEDIATELY = 0xAAA34F8A7CB32098,
        CLEAR_PED_TASKS = 0xE1EF3C1216AFF2CD,
        CLEAR_AREA_OF_COPS = 0x04F8FC8FCF58F88D
    }

    public static class Function
    {
        private const ulong IsUsingKeyboard = 0xA571D46727E2B718;
        private const ulong GetPedSourceOfDeath = 0x93C8B64DEB84728C;
        private const ulong IsEntityPlayingAnim = 0x1F0B79228E461EC9;

        public static void Call(Hash hash, params object[] args) => Run(hash, args);

        public static T Call<T>(Hash hash, params object[] args)
        {
            object result = Run(hash, args);
            if (result == null || result is T) return (T)result;
            return (T)Convert.ChangeType(result, typeof(T), CultureInfo.InvariantCulture);
        }

        private static object Run(Hash hash, object[] args)
        {
            switch ((ulong)hash)
            {
                case IsUsingKeyboard: return !Sim.LastInputWasPad;
                case (ulong)Hash.SET_NIGHTVISION: Sim.NightVision = Bool(args[0]); return null;
                case (ulong)Hash.GET_USINGNIGHTVISION: return Sim.NightVision;
                case (ulong)Hash.SET_TIME_SCALE: Sim.TimeScale = Float(args[0]); return null;
                case (ulong)Hash.SET_RUN_SPRINT_MULTIPLIER_FOR_PLAYER: Sim.SprintMultiplier = Float(args[1]); return null;
                case (ulong)Hash.SET_PLAYER_WEAPON_DAMAGE_MODIFIER: Sim.WeaponDamage = Float(args[1]); return null;
                case (ulong)Hash.SET_PLAYER_MELEE_WEAPON_DAMAGE_MODIFIER: Sim.MeleeDamage = Float(args[1]); return null;
                case (ulong)Hash.SET_POLICE_IGNORE_PLAYER: Sim.PoliceIgnore = Bool(args[1]); return null;
                case (ulong)Hash.SET_DISPATCH_COPS_FOR_PLAYER: Sim.DispatchCops = Bool(args[1]); return null;
                case (ulong)Hash.CLEAR_TIMECYCLE_MODIFIER: Sim.Timecycle = ""; return null;
                case (ulong)Hash.SET_TIMECYCLE_MODIFIER: Sim.Timecycle = (string)args[0]; return null;
                case (ulong)Hash.CLEAR_WEATHER_TYPE_PERSIST: Sim.Weather = ""; return null;
                case (ulong)Hash.SET_WEATHER_TYPE_NOW_PERSIST: Sim.Weather = (string)args[0]; return null;
                // This gives the killer Entity itself, or null, where the real native returns an
                // entity handle.
                case GetPedSourceOfDeath: return PedOf(args[0]).killer;
                case (ulong)Hash.IS_PLAYER_BEING_ARRESTED: return Sim.BeingArrested;
                case IsEntityPlayingAnim:
                    {
                        Ped ped = PedOf(args[0]);
                        return ped.animDict == (string)args[1] && ped.animName == (string)args[2] &&
                               (ped.animEnd < 0 || Sim.GameTime < ped.animEnd);
                    }
                case (ulong)Hash.GET_CLOCK_HOURS: return Sim.ClockMinutes / 60;
                case (ulong)Hash.GET_CLOCK_MINUTES: return Sim.ClockMinutes % 60;
                // The dictionary counts as loaded at once, where the game streams it in over later
                // frames.
                case (ulong)Hash.REQUEST_ANIM_DICT: Sim.AnimDicts.Add((string)args[0]); return null;
                case (ulong)Hash.HAS_ANIM_DICT_LOADED: return Sim.AnimDicts.Contains((string)args[0]);
                case (ulong)Hash.TASK_PLAY_ANIM:
                    // Only the ped, the dictionary, the animation name and the duration (argument
                    // 5) are read. Blend speeds, flags and the other arguments are ignored.
                    Sim.PlayAnim(PedOf(args[0]), (string)args[1], (string)args[2], Convert.ToInt32(args[5]));
                    return null;
                case (ulong)Hash.TASK_TURN_PED_TO_FACE_ENTITY:
                    Sim.SetTask(PedOf(args[0]), "face " + PedOf(args[1]).Handle);
                    return null;
                case (ulong)Hash.IS_PED_IN_COVER: return PedOf(args[0]).inCover;
                case (ulong)Hash.SPECIAL_ABILITY_ACTIVATE: Sim.SpecialAbility = true; return null;
                case (ulong)Hash.CLEAR_PED_TASKS_IMMEDIATELY:
                case (ulong)Hash.CLEAR_PED_TASKS:
                    Sim.SetTask(PedOf(args[0]), "");
                    return null;
                case (ulong)Hash.CLEAR_AREA_OF_COPS:
                    {
                        var centre = new Vector3(Float(args[0]), Float(args[1]), Float(args[2]));
                        foreach (Ped ped in Sim.Peds.Where(p => p.RelationshipGroup == Sim.CopGroup &&
                                                                p.Position.DistanceTo(centre) <= Float(args[3])).ToList())
                            ped.Delete();
                        return null;
                    }
                default:
                    // Any native not listed here throws, where the real host runs whatever native
                    // the hash names.
                    throw new NotSupportedException("native 0x" + ((ulong)hash).ToString("X16") + " is not in the host stand-in");
            }
        }

        private static bool Bool(object arg) => Convert.ToBoolean(arg, CultureInfo.InvariantCulture);
        private static float Float(object arg) => Convert.ToSingle(arg, CultureInfo.InvariantCulture);

        /// <summary>
        /// A ped argument is passed as the Ped, the Player (its character) or the ped's handle.
        /// </summary>
        private static Ped PedOf(object arg)
        {
            if (arg is Ped ped) return ped;
            if (arg is Player player) return player.Character;
            int handle = Convert.ToInt32(arg, CultureInfo.InvariantCulture);
            return Sim.Peds.First(p => p.Handle == handle);
        }
    }
}
