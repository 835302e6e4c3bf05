/*
 * Describes one hardware target by name, type, hardware version, bootloader code and Guid.
 */
using System;

namespace FirmwareModel.Model
{
public class Hardware
{
		public string? Name { get; set; }
		public string? Type { get; set; }
		/// <summary>
		/// Starts as an empty string rather than null, though the type still allows null.
		/// </summary>
		public string? HWVersion { get; set; } = string.Empty;
		public int BootloaderCode { get; set; }
		public Guid Guid { get; set; } = Guid.Empty;
}
}
