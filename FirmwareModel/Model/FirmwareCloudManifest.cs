/*
 * Holds one firmware release as the cloud manifest lists it: version, release date, optional
 * notes, file name and the hardware it applies to.
 */
using System;
using System.Collections.Generic;

namespace FirmwareModel.Model
{
public class FirmwareCloudManifest
{
    public string Version { get; set; }
    public DateTime ReleaseDate { get; set; }
    public string? ReleaseNotes { get; set; }
    public string FileName { get; set; }
    /// <summary>
    /// Starts as an empty list, so code reading it gets no null when no hardware is set.
    /// </summary>
    public List<Hardware> hardwares { get; set; } = new List<Hardware>();
}
}
