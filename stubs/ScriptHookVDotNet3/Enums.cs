// Stand-in for the script host's enums: the members that the mod names.
using System;

namespace GTA
{
    /// <summary>
    /// Members without a set value number from zero in order, so values here can differ from the
    /// game's; only the names carry over.
    /// </summary>
    public enum Control
    {
        NextCamera,
        CharacterWheel,
        VehicleCinCam,
        FrontendUp,
        FrontendDown,
        FrontendLeft,
        FrontendRight,
    }

    public enum VehicleSeat
    {
        Driver = -1,
        Passenger = 0,
        LeftRear = 1,
        RightRear = 2,
    }

    public enum VehicleMissionType
    {
        GoTo,
        Flee,
        Circle,
    }

    public enum VehicleLandingGearState
    {
        Deployed,
        Retracted,
    }

    public enum PedComponentType
    {
        Torso,
        Legs,
    }

    public enum BlipSprite
    {
        HelicopterAnimated,
    }

    public enum BlipColor
    {
        White,
    }

    public enum BlipDisplayType
    {
        BothMapSelectable,
    }

    public enum CamViewMode
    {
        ThirdPersonNear,
        ThirdPersonMedium,
        FirstPerson,
    }

    public enum EulerRotationOrder
    {
        YXZ,
    }

    [Flags]
    public enum IntersectFlags
    {
        Map = 1,
        Vehicles = 2,
        Objects = 16,
        Foliage = 256,
    }

    /// <summary>
    /// The story characters' model hashes.
    /// </summary>
    public enum PedHash
    {
        Michael = 225514697,
        Franklin = -1692214353,
        Trevor = -1686040670,
    }
}
