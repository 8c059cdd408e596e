// Stand-in for the police mod's API that ContextualTextController asks: the mod's own wanted
// level, set by the host, the geography name of the zone at a position, and the response weight
// that the level brings.
using System;
using System.Collections.Generic;
using GTA;
using GTA.Math;
using SixStar;
using SixStar.Enums;

/// <summary>
/// The police mod's state of the player.
/// </summary>
public static class Me
{
    /// <summary>
    /// 0 to 10 stars.
    /// </summary>
    public static int WantedLevel { get; set; }
}

public static class SixStarResponse
{
    /// <summary>
    /// The geography of the world's zone codes; a zone not listed has none.
    /// </summary>
    private static readonly Dictionary<string, string> geography = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
    {
        ["STRAW"] = "City",
        ["TEXTI"] = "City",
        ["DELPE"] = "DelPerro",
        ["ROCKF"] = "RockfordHills",
        ["PBOX"] = "PillboxHill",
        ["DOWNT"] = "Downtown",
        ["ELYSIAN"] = "PortAuthority",
        ["TERMINA"] = "PortAuthority",
        ["AIRP"] = "Airport",
        ["CHU"] = "LSCounty",
        ["BANNING"] = "LSCounty",
        ["TONGVAH"] = "LSCounty_Rural",
        ["CHIL"] = "LSCounty_Rural",
        ["SANDY"] = "BlaineCounty",
        ["GRAPES"] = "BlaineCounty",
        ["JAIL"] = "BlaineCounty",
        ["ARMYB"] = "BlaineCounty",
    };

    public static string GetResponseGeography(Vector3 position, Ped ped) =>
        geography.GetValueOrDefault(World.GetZoneDisplayName(position), "");

    /// <summary>
    /// Seven and eight stars bring an armored response, nine and ten tanks.
    /// </summary>
    public static ResponseFlags GetResponseFlags(Vector3 position, Ped ped) =>
        new ResponseFlags(Me.WantedLevel >= 9 ? ResponseWeight.Tank : Me.WantedLevel >= 7 ? ResponseWeight.Armored : ResponseWeight.None);
}

namespace SixStar
{
    public sealed record ResponseFlags(ResponseWeight Weight);
}

namespace SixStar.Enums
{
    [Flags]
    public enum ResponseWeight
    {
        None = 0,
        Armored = 1,
        Tank = 2,
    }
}
