namespace DRAVEVIO.Robotics.Dcl.Internal
{
    /// <summary>
    /// Called for each item of a list the command server answered, with the item's properties.
    /// </summary>
    internal delegate void ItemCallback(object state, params object[] properties);

    /// <summary>
    /// Splits a list answered by the command server into items, and each item into properties.
    /// </summary>
    internal class CmdServerEnumParser
    {
        private int _propertiesPerItem;
        private char _propertySeparator;
        private char _itemSeparator;

        internal event ItemCallback ItemFound;

        internal CmdServerEnumParser(int propertiesPerItem, char propertySeparator, char itemSeparator)
        {
            _propertiesPerItem = propertiesPerItem;
            _propertySeparator = propertySeparator;
            _itemSeparator = itemSeparator;
        }

        /// <summary>
        /// Raises ItemFound for each item with the expected number of properties. An item with
        /// another count is skipped and makes result negative; empty items are skipped.
        /// </summary>
        internal void Parse(string data, object state, out int result)
        {
            result = 0;
            foreach (string item in data.Split(_itemSeparator))
            {
                if (item.Length == 0)
                {
                    continue;
                }
                string[] properties = item.Split(_propertySeparator);
                if (properties.Length != _propertiesPerItem)
                {
                    result = -1;
                    continue;
                }
                ItemCallback handler = ItemFound;
                if (handler != null)
                {
                    handler(state, properties);
                }
            }
        }
    }
}
