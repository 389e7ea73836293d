// Stand-in for ScriptHookVDotNet's enumerations: the members the script names. Model and weapon
// values are the Jenkins one-at-a-time hash of the game's name, as the game keys them.
using System;

namespace GTA
{
    /// <summary>
    /// Six models only, where ScriptHookVDotNet lists every vehicle; Model.ToString gives a bare
    /// number for any other hash it was not named with.
    /// </summary>
    public enum VehicleHash : uint
    {
        Maverick = 0x9D0450CA,
        Fugitive = 0x71CB2FFB,
        Tailgater = 0xC3DDFDCE,
        Stanier = 0xA7EDE74D,
        Schafter2 = 0xB52B5113,
        Dominator = 0x04CE68AC,
    }

    /// <summary>
    /// No members in this stub, unlike ScriptHookVDotNet, which names the game's ped models; a ped
    /// model here comes from a name or a number.
    /// </summary>
    public enum PedHash : uint
    {
    }

    public enum WeaponHash : uint
    {
        APPistol = 0x22D8FE39,
        AdvancedRifle = 0xAF113F99,
        AssaultRifle = 0xBFEFFF6D,
        AssaultSMG = 0xEFE7E2DF,
        AssaultShotgun = 0xE284C527,
        AssaultrifleMk2 = 0x46C1F607,
        BZGas = 0xA0973D5E,
        Ball = 0x23C9F95C,
        Bat = 0x958A4A8F,
        BattleAxe = 0xCD274149,
        Bottle = 0xF9E6AA4B,
        BullpupRifle = 0x7F229F94,
        BullpupShotgun = 0x9D61E50F,
        CarbineRifle = 0x83BF0278,
        CombatMG = 0x7FD62962,
        CombatPDW = 0x0A3D4D34,
        CombatPistol = 0x5EF9FEC4,
        CompactRifle = 0x624FE830,
        Crowbar = 0x84BD7BFD,
        Dagger = 0x92A27487,
        DoubleAction = 0x97EA20B8,
        DoubleBarrelShotgun = 0xA615DF50,
        FireExtinguisher = 0x060EC506,
        Firework = 0x7F7497E5,
        Flare = 0x497FACC3,
        GolfClub = 0x440E4788,
        Grenade = 0x93E220BD,
        GrenadeLauncher = 0xA284510B,
        Gusenberg = 0x61012683,
        Hammer = 0x4E875F73,
        Hatchet = 0xF9DCBF2D,
        HeavyPistol = 0xD205520E,
        HeavyShotgun = 0x3AABBBAA,
        HeavySniper = 0x0C472FE2,
        HeavySniperMk2 = 0x553AF6DF,
        HomingLauncher = 0x63AB0442,
        Knife = 0x99B507EA,
        MG = 0x9D07F764,
        Machete = 0xDD5DF8D9,
        MachinePistol = 0xDB1AA450,
        MarksmanPistol = 0xDC4DB296,
        MarksmanRifle = 0xC734385A,
        MicroSMG = 0x13532244,
        Minigun = 0x42BF8A85,
        Molotov = 0x24B17070,
        Musket = 0xA89CB99E,
        Nightstick = 0x678B81B1,
        Parachute = 0xF44C59E3,
        PetrolCan = 0x34A67B97,
        Pistol = 0x1B06D571,
        Pistol50 = 0x99AEEB3B,
        PoolCue = 0x94117305,
        ProximityMine = 0x3AC66E5F,
        PumpShotgun = 0x1D073A89,
        PumpShotgunMk2 = 0x94995023,
        RPG = 0xB1CA77B1,
        Railgun = 0x6D544C99,
        Revolver = 0xC1B3C3D1,
        SMG = 0x2BE6766B,
        SNSPistol = 0xBFD21232,
        SmokeGrenade = 0xFDBC8A50,
        SniperRifle = 0x05FC3C11,
        Snowball = 0x0787F0BB,
        SpecialCarbine = 0xC0A3098D,
        StickyBomb = 0x2C3731D9,
        StunGun = 0x3656C8C1,
        SwitchBlade = 0xDFE37640,
        Unarmed = 0xA2719263,
        VintagePistol = 0x083839C4,
        Wrench = 0x19044EE0,
    }

    /// <summary>The game's seat numbers.</summary>
    public enum VehicleSeat
    {
        Driver = -1,
        Passenger = 0,
        LeftRear = 1,
        RightRear = 2,
    }

    public enum VehicleClass
    {
        Cycles = 13,
        Helicopters = 15,
        Emergency = 18,
        Military = 19,
    }

    public enum VehicleMissionType
    {
        None = 0,
        Circle = 9,
    }

    [Flags]
    public enum HeliMissionFlags
    {
        None = 0,
    }

    /// <summary>
    /// No members here, unlike ScriptHookVDotNet, which names the game's driving-style flags; only
    /// a cast number can be passed.
    /// </summary>
    [Flags]
    public enum VehicleDrivingFlags : uint
    {
    }

    [Flags]
    public enum IntersectFlags
    {
        Everything = -1,
        Map = 1,
        MissionEntities = 2,
    }

    public enum FiringPattern : uint
    {
        Default,
        DelayFireByOneSec,
        FullAuto,
    }

    [Flags]
    public enum AnimationFlags
    {
        Loop = 1,
    }

    public enum ParachuteState
    {
        Deploying = 1,
        Gliding = 2,
    }

    public enum ForceType
    {
        MaxForceRot2 = 3,
    }

    public enum VehicleLandingGearState
    {
        Deployed = 0,
    }

    public enum VehicleColor
    {
        MatteBlack = 12,
        MetallicBlackRed = 150,
    }

    public enum VehicleWindowTint
    {
        Limo = 3,
    }

    public enum Bone
    {
        SkelHead = 31086,
    }

    public enum BlipSprite
    {
        Standard = 1,
        Enemy = 270,
        Helicopter = 422,
        PersonalVehicleCar = 225,
        RaceFinish = 38,
    }

    public enum BlipColor
    {
        White = 0,
        Red = 1,
        Blue = 3,
        Yellow2 = 28,
    }
}
