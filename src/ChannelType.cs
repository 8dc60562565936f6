/*
 * Defines two members pinned to underlying values 0 and 1.
 */
namespace Keysight.InstrumentServices.CiuDriverWrapper
{
    public enum ChannelType
    {
        DUT_IF = 0,
        RRH = 1
    }
}
