/*
 * Describes a firmware release (version, notes, date) plus one FirmwareFile per target, each
 * pairing hardware name, hardware version and bootloader code with a file name and Guid.
 */
using System;
using System.Collections.Generic;

namespace FirmwareModel.Model
{
public class FirmwareManifest
{
    public string? Version { get; set; }
    public string? ReleaseNotes { get; set; }
    public DateTime ReleaseDate { get; set; }
    /// <summary>
    /// Starts empty, so a release with no files has an empty list, not null.
    /// </summary>
    public List<FirmwareFile> Files { get; set; } = new();
}

public class FirmwareFile
{
    public string? Hardware { get; set; }
    public string? HWVersion { get; set; }
    public int BootloaderCode{ get; set; }

    public string? FileName { get; set; }
    public Guid Guid { get; set; }
}
}
