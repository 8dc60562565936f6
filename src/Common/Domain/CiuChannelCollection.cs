namespace Keysight.InstrumentServices.Common.Domain
{
    using System.Collections.ObjectModel;

    /// <summary>
    /// The channels of a channel card, indexed by their <see cref="Channel"/>.
    /// </summary>
    public class CiuChannelCollection : KeyedCollection<Channel, CiuChannel>
    {
        /// <inheritdoc/>
        protected override Channel GetKeyForItem(CiuChannel item) => item.Channel;
    }
}
