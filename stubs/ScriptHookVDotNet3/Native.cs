// Stand-in for the game's script host (GTA.Native of ScriptHookVDotNet API v3), not the real one.
// Every native call is recorded in Function.Log for the host to read; only the natives whose answers
// the mod reads answer, from this stand-in's state.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace GTA.Native
{
    /// <summary>
    /// Natives by name.
    /// </summary>
    public enum Hash : ulong
    {
        /// <summary>
        /// These members take plain consecutive values, not the game's native hashes as in the
        /// library.
        /// </summary>
        ADD_EXPLOSION,
        ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME,
        BEGIN_TEXT_COMMAND_DISPLAY_TEXT,
        CHANGE_PLAYER_PED,
        CREATE_AMBIENT_PICKUP,
        DRAW_LINE,
        DRAW_RECT,
        END_TEXT_COMMAND_DISPLAY_TEXT,
        GET_DISPLAY_NAME_FROM_VEHICLE_MODEL,
        GET_FILENAME_FOR_AUDIO_CONVERSATION,
        GET_HASH_KEY,
        GET_SOUND_ID,
        GIVE_WEAPON_TO_PED,
        HAS_ANIM_DICT_LOADED,
        HAS_NAMED_PTFX_ASSET_LOADED,
        IS_ENTITY_PLAYING_ANIM,
        PLAY_SOUND_FROM_COORD,
        PLAY_SOUND_FRONTEND,
        RELEASE_SOUND_ID,
        REQUEST_ANIM_DICT,
        REQUEST_NAMED_PTFX_ASSET,
        SET_ARTIFICIAL_LIGHTS_STATE,
        SET_BLOCKING_OF_NON_TEMPORARY_EVENTS,
        SET_CURRENT_PED_WEAPON,
        SET_DRIVER_ABILITY,
        SET_DRIVER_AGGRESSIVENESS,
        SET_ENTITY_COLLISION,
        SET_ENTITY_INVINCIBLE,
        SET_TEXT_CENTRE,
        SET_TEXT_COLOUR,
        SET_TEXT_DROP_SHADOW,
        SET_TEXT_FONT,
        SET_TEXT_OUTLINE,
        SET_TEXT_RIGHT_JUSTIFY,
        SET_TEXT_SCALE,
        SET_TEXT_WRAP,
        SET_TRAIN_CRUISE_SPEED,
        SET_TRAIN_SPEED,
        SET_VEHICLE_ALARM,
        SET_VEHICLE_ENGINE_ON,
        SET_VEHICLE_FORWARD_SPEED,
        SET_VEHICLE_LIGHTS,
        SET_VEHICLE_UNDRIVEABLE,
        START_PARTICLE_FX_NON_LOOPED_AT_COORD,
        START_VEHICLE_ALARM,
        STOP_ANIM_TASK,
        STOP_SOUND,
        TASK_COMBAT_PED,
        TASK_FOLLOW_NAV_MESH_TO_COORD,
        TASK_GO_TO_COORD_ANY_MEANS,
        TASK_GUARD_CURRENT_POSITION,
        TASK_HELI_CHASE,
        TASK_LEAVE_VEHICLE,
        TASK_PLAY_ANIM,
        TASK_SMART_FLEE_POINT,
        TASK_TURN_PED_TO_FACE_COORD,
        TASK_VEHICLE_CHASE,
        TASK_VEHICLE_DRIVE_TO_COORD_LONGRANGE,
        TASK_VEHICLE_DRIVE_WANDER,
        TASK_VEHICLE_TEMP_ACTION,
        TRAFFIC_LIGHT_OVERRIDE,
        USE_PARTICLE_FX_ASSET,
    }

    /// <summary>
    /// One argument of a native call; keeps the value as it was passed.
    /// </summary>
    public sealed class InputArgument
    {
        internal readonly object Value;

        private InputArgument(object value) { Value = value; }

        public static implicit operator InputArgument(bool value) => new InputArgument(value);
        public static implicit operator InputArgument(byte value) => new InputArgument(value);
        public static implicit operator InputArgument(int value) => new InputArgument(value);
        public static implicit operator InputArgument(uint value) => new InputArgument(value);
        public static implicit operator InputArgument(float value) => new InputArgument(value);
        public static implicit operator InputArgument(string value) => new InputArgument(value);
        public static implicit operator InputArgument(Entity value) => new InputArgument(value);
        public static implicit operator InputArgument(Player value) => new InputArgument(value);
    }

    /// <summary>
    /// A recorded native call: the native and its arguments as passed (entities as the objects).
    /// </summary>
    public sealed class NativeCall
    {
        public Hash Hash { get; }
        public object[] Arguments { get; }

        internal NativeCall(Hash hash, object[] arguments) { Hash = hash; Arguments = arguments; }

        /// <summary>The native's name, or its hash where it has no name here.</summary>
        public string Name => Enum.IsDefined(typeof(Hash), Hash) ? Hash.ToString() : "0x" + ((ulong)Hash).ToString("X16");

        public override string ToString() => Name + "(" + string.Join(", ", Arguments.Select(Format)) + ")";

        private static string Format(object value)
        {
            switch (value)
            {
                case null: return "null";
                case string s: return "\"" + s + "\"";
                case bool b: return b ? "true" : "false";
                case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
                default: return value.ToString();
            }
        }
    }

    public static class Function
    {
        private static readonly HashSet<string> AnimDicts = new HashSet<string>();
        private static readonly HashSet<string> PtfxAssets = new HashSet<string>();
        private static int _lastSoundId;

        /// <summary>Every native called, in order; the host reads and clears it.</summary>
        public static List<NativeCall> Log { get; } = new List<NativeCall>();

        public static void Call(Hash hash, params InputArgument[] arguments)
        {
            Invoke(hash, arguments);
        }

        public static T Call<T>(Hash hash, params InputArgument[] arguments)
        {
            object answer = Invoke(hash, arguments);
            return answer == null ? default(T) : (T)Convert.ChangeType(answer, typeof(T), CultureInfo.InvariantCulture);
        }

        private static object Invoke(Hash hash, InputArgument[] arguments)
        {
            object[] args = arguments.Select(a => a?.Value).ToArray();
            Log.Add(new NativeCall(hash, args));
            switch (hash)
            {
                // The dictionary counts as loaded at once. In the game, loading takes frames, so
                // HAS_ANIM_DICT_LOADED can answer false for a while after the request.
                case Hash.REQUEST_ANIM_DICT: AnimDicts.Add((string)args[0]); return null;
                case Hash.HAS_ANIM_DICT_LOADED: return AnimDicts.Contains((string)args[0]);
                case Hash.REQUEST_NAMED_PTFX_ASSET: PtfxAssets.Add((string)args[0]); return null;
                case Hash.HAS_NAMED_PTFX_ASSET_LOADED: return PtfxAssets.Contains((string)args[0]);
                case Hash.GET_SOUND_ID: return ++_lastSoundId;
                case Hash.GET_HASH_KEY: return Model.HashOf((string)args[0]);
                case Hash.GET_DISPLAY_NAME_FROM_VEHICLE_MODEL: return Model.NameOf((int)args[0]);
                // This world has no text table.
                case Hash.GET_FILENAME_FOR_AUDIO_CONVERSATION: return "NULL";
                case Hash.TASK_PLAY_ANIM: ((Ped)args[0]).Anims.Add(args[1] + "/" + args[2]); return null;
                // An animation counts as playing from TASK_PLAY_ANIM until ClearAllImmediately. It
                // never ends on its own, and STOP_ANIM_TASK leaves it playing, unlike the game.
                case Hash.IS_ENTITY_PLAYING_ANIM: return ((Ped)args[0]).Anims.Contains(args[1] + "/" + args[2]);
                case Hash.CHANGE_PLAYER_PED: Game.Player.Character = (Ped)args[1]; return null;
                // Every other native answers nothing, so Call<T> returns default(T), where the
                // game would return the native's real result.
                default: return null;
            }
        }
    }
}
