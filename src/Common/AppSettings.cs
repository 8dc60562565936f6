namespace Keysight.InstrumentServices.Common
{
    using System;
    using System.Configuration;
    using System.Globalization;

    /// <summary>
    /// Typed access to the application's appSettings.
    /// </summary>
    public static class AppSettings
    {
        /// <summary>
        /// Reads an appSettings value and converts it with the invariant culture.
        /// </summary>
        /// <typeparam name="T">The value type.</typeparam>
        /// <param name="key">The setting key.</param>
        /// <param name="value">The converted value, or the default when the method returns false.</param>
        /// <returns><see langword="true"/> when the key is present and its value converts.</returns>
        public static bool TryGet<T>(string key, out T value)
        {
            value = default;
            string text = ConfigurationManager.AppSettings[key];
            if (text == null)
            {
                return false;
            }

            try
            {
                value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
            {
                return false;
            }
        }
    }
}
