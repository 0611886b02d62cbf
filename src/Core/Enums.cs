/*
 * Declares the enums shared by the scanner and hack code: target categories, security tiers, the
 * scan states that pick beam and panel colors, and hack app states.
 */
namespace LSNetwork.Core
{
    public enum TargetType
    {
        Vehicle,
        PoliceVehicle,
        Atm,
        TrafficLight,
        Train,
        PowerGrid,
    }

    public enum SecurityLevel
    {
        Low,
        Medium,
        High,
    }

    public enum ScanState
    {
        Available,
        Scanning,
        Connected,
        Denied,
    }

    public enum HackAppState
    {
        Closed,
        Booting,
        Scanning,
        SystemMenu,
        ChaosMenu,
    }
}
