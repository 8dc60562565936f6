namespace Keysight.InstrumentServices.Common.Domain
{
    /// <summary>
    /// Signal flow direction through the unit.
    /// </summary>
    public enum Direction
    {
        UpConversion,
        DownConversion,
        Both,

        /// <summary>
        /// Towards the device under test, the up-conversion direction.
        /// </summary>
        ToDut = UpConversion,
        Up = UpConversion,
        Down = DownConversion
    }
}
