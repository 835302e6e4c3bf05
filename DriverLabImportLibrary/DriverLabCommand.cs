/*
 * Holds one stored IR command for a model: the mode, fan speed and temperature it sets, plus its
 * code string.
 */
namespace DriverLabImportLibrary
{
    public class DriverLabCommand
    {
        /// <summary>
        /// Numbers are cast straight from integer columns in GetManufacturers, so they must match
        /// the stored ids.
        /// </summary>
        public enum FanModeEnum
        {
            AUTO = 0,
            LOW = 1,
            MEDIUM = 2,
            HIGH = 3
        }
        public enum ModeEnum
        {
            OFF = 0,
            COOL = 1,
            HEAT = 2,
            AUTO = 3,
            DRY = 4
        }

        public DriverLabCommand.FanModeEnum FanMode { get; set; }
        public DriverLabCommand.ModeEnum Mode { get; set; }
        public int Temperature { get; set; }
        public string IRCode { get; set; }

    }
}
