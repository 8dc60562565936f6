namespace Keysight.InstrumentServices.Common.Domain
{
    /// <summary>
    /// Extension methods of <see cref="Connector"/>.
    /// </summary>
    public static class ConnectorExtensions
    {
        /// <summary>
        /// Gets a value indicating whether the connector belongs to a channel interface unit.
        /// </summary>
        /// <param name="connector">The connector.</param>
        /// <returns><see langword="true"/> for a CIU connector.</returns>
        public static bool IsCiu(this Connector connector) => connector.Type == ConnectorType.Ciu;
    }
}
