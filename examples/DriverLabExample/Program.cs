// Example: a calling program listing the AC manufacturers, models and summaries of a DriverLab database.
using DriverLabImportLibrary;

// Lists a DriverLab database's manufacturers and their AC models, with command counts, available
// modes and temperature range, once the database check passes. A second argument is passed to
// GetManufacturers as a number.
string path = args.Length > 0 ? args[0] : "";
if (!DriverLabImport.CheckIfDatabaseExists(path))
{
    Console.WriteLine($"'{path}' is not a DriverLab database (no path, a missing file or a missing table).");
    return 1;
}

DriverLabImport import = new DriverLabImport(path);
// A second argument that is not a number makes int.Parse throw, which ends the program with that
// exception.
List<DriverLabManufacturer> manufacturers = args.Length > 1 ? import.GetManufacturers(int.Parse(args[1])) : import.GetManufacturers();
foreach (DriverLabManufacturer manufacturer in manufacturers)
{
    Console.WriteLine($"{manufacturer.Id} {manufacturer.Description}");
    foreach (DriverLabModel model in manufacturer.Models)
    {
        Console.WriteLine($"  {model.Id} {model.Description}: {model.Commands.Count} commands, heat {model.HeatAvailable}, cool {model.CoolAvailable}, " +
            $"fan auto {model.FanAutoAvailable} low {model.FanLowAvailable} medium {model.FanMedAvailable} high {model.FanHighAvailable}, " +
            $"{model.LowestTemperature} to {model.HighestTemperature} degrees");
    }
}
return 0;
