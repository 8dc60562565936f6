namespace Keysight.InstrumentServices.Common.Domain
{
    /// <summary>
    /// The kind of instrument a connector belongs to.
    /// </summary>
    public enum ConnectorType
    {
        Ciu
    }
}
