namespace BootloaderLibrary
{
    public static class StringExtensions
    {
        /// <summary>
        /// True only for a dotted-quad IPv4 address, four numbers from 0 to 255.
        /// </summary>
        public static bool CheckIfValidIPAddress(this string ipAddress)
        {
            string[] parts = (ipAddress ?? string.Empty).Split('.');
            return parts.Length == 4 && parts.All(part =>
                part.Length > 0 && part.Length <= 3 && part.All(char.IsAsciiDigit) && int.Parse(part) <= 255);
        }
    }
}
