// Stand-in for the script host's GTA.Native: each native hash that the mod reaches acts on the
// simulated world of ScriptDomain; a hash that it does not reach throws.
using System;
using System.Linq;

namespace GTA.Native
{
    /// <summary>
    /// Members number from zero here, whereas the host's values are the natives' hashes.
    /// </summary>
    public enum Hash : ulong
    {
        SET_PED_PROP_INDEX,
        HIDE_HUD_AND_RADAR_THIS_FRAME,
        REPLAY_PREVENT_RECORDING_THIS_FRAME,
        IS_PLAYER_BEING_ARRESTED,
        IS_WANTED_AND_HAS_BEEN_SEEN_BY_COPS,
        SUPPRESS_LOSING_WANTED_LEVEL_IF_HIDDEN_THIS_FRAME,
        UPDATE_WANTED_POSITION_THIS_FRAME,
        IS_TARGET_PED_IN_PERCEPTION_AREA,
        DOES_VEHICLE_HAVE_SEARCHLIGHT,
        IS_SPHERE_VISIBLE,
        SET_CAM_AFFECTS_AIMING,
        SET_CINEMATIC_MODE_ACTIVE,
        SET_CINEMATIC_BUTTON_ACTIVE,
        SET_INPUT_EXCLUSIVE,
    }

    public sealed class InputArgument
    {
        internal readonly object value;

        private InputArgument(object value)
        {
            this.value = value;
        }

        /// <summary>
        /// Only int, float and bool arguments convert here.
        /// </summary>
        public static implicit operator InputArgument(int value) => new InputArgument(value);

        public static implicit operator InputArgument(float value) => new InputArgument(value);

        public static implicit operator InputArgument(bool value) => new InputArgument(value);

        public override string ToString() => Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
    }

    public static class Function
    {
        public static void Call(Hash hash, params InputArgument[] arguments) => Call<bool>(hash, arguments);

        public static T Call<T>(Hash hash, params InputArgument[] arguments)
        {
            switch (hash)
            {
                case Hash.HIDE_HUD_AND_RADAR_THIS_FRAME:
                case Hash.REPLAY_PREVENT_RECORDING_THIS_FRAME:
                case Hash.SET_INPUT_EXCLUSIVE:
                    // Per-frame natives are recorded for this frame only.
                    ScriptDomain.frameNatives.Add(hash);
                    return default;
                case Hash.IS_PLAYER_BEING_ARRESTED:
                    return (T)(object)Game.Player.arrested;
                case Hash.IS_WANTED_AND_HAS_BEEN_SEEN_BY_COPS:
                    return (T)(object)(ScriptDomain.PoliceSeePlayer && Game.Player.Wanted.WantedLevel > 0);
                case Hash.DOES_VEHICLE_HAVE_SEARCHLIGHT:
                    return (T)(object)ScriptDomain.objects.OfType<Vehicle>().Any(v => v.Handle == (int)arguments[0].value && v.Model.HasTurret);
                case Hash.SET_PED_PROP_INDEX:
                case Hash.SET_CAM_AFFECTS_AIMING:
                case Hash.SET_CINEMATIC_MODE_ACTIVE:
                case Hash.SET_CINEMATIC_BUTTON_ACTIVE:
                    // These natives are only logged and change nothing in the simulated world.
                    ScriptDomain.Write("native " + hash + "(" + string.Join(", ", arguments.Select(a => a.ToString())) + ")");
                    return default;
                default:
                    throw new NotImplementedException("native " + hash + " is not simulated");
            }
        }
    }
}
