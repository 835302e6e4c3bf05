/*
 * Tests importing air-conditioner IR codes from a SQLite database. MakeDatabase creates the schema
 * in its own temp folder and fills two manufacturers, four models and seven codes, but only when
 * every table was created. The tests check the existence check, the manufacturer–model–command
 * tree with its ordering, lookup by id, release of the database after a failed read, and each
 * model's feature flags and temperature range.
 */
using DriverLabImportLibrary;
using System.Data.SQLite;
using static DriverLabImportLibrary.DriverLabCommand;

namespace Tests;

public class DriverLabTests
{
    /// <summary>
    /// MakeDatabase creates a prefix of this list, so tables: 8 leaves out only swing.
    /// </summary>
    private static readonly string[] Schema =
    {
        "CREATE TABLE manufacture (id INTEGER PRIMARY KEY, description TEXT)",
        "CREATE TABLE device (id INTEGER PRIMARY KEY, description TEXT)",
        "CREATE TABLE device_model (id INTEGER PRIMARY KEY, description TEXT, id_manufacture INTEGER, id_device INTEGER)",
        "CREATE TABLE devicemodel_ircodeac (id_device INTEGER, id_ir_code_ac INTEGER)",
        "CREATE TABLE devicemodel_swing (id_device INTEGER, id_swing INTEGER)",
        "CREATE TABLE fan (id INTEGER PRIMARY KEY, description TEXT)",
        "CREATE TABLE ir_code_ac (id INTEGER PRIMARY KEY, id_mode INTEGER, id_fan INTEGER, temperature INTEGER, code TEXT)",
        "CREATE TABLE mode (id INTEGER PRIMARY KEY, description TEXT)",
        "CREATE TABLE swing (id INTEGER PRIMARY KEY, description TEXT)",
    };

    /// <summary>
    /// Two manufacturers: Acme with an AC model (10) and a TV model (11), Polar with an AC model
    /// whose only command is DRY (20) and one with no commands (21).
    /// </summary>
    private static string MakeDatabase(int tables = 9)
    {
        string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "IR.db");
        using SQLiteConnection connection = new SQLiteConnection($"Data Source={path}");
        connection.Open();
        foreach (string create in Schema.Take(tables))
            new SQLiteCommand(create, connection).ExecuteNonQuery();
        // An incomplete schema stays empty, since the inserts would hit missing tables.
        if (tables < Schema.Length)
            return path;

        Insert(connection, "INSERT INTO manufacture VALUES (@a, @b)", (1, "Acme"), (2, "Polar"));
        // Models 10, 20 and 21 have device 1, model 11 device 2; code columns are id, mode, fan,
        // temperature, code.
        Insert(connection, "INSERT INTO device_model VALUES (@a, @b, @c, @d)", (10, "Split", 1, 1), (11, "TV", 1, 2), (20, "Window", 2, 1), (21, "Portable", 2, 1));
        Insert(connection, "INSERT INTO ir_code_ac VALUES (@a, @b, @c, @d, @e)", (1, 2, 3, 28, "H328"), (2, 1, 1, 30, "C130"), (3, 1, 1, 17, "C117"),
            (4, 0, 0, 5, "OFF"), (5, 4, 2, 35, "DRY"), (6, 1, 0, 24, "C024"), (7, 4, 0, 16, "DRY2"));
        // Model 10 gets codes 1 to 6, model 11 shares code 6, model 20 has only code 7 and model
        // 21 none.
        Insert(connection, "INSERT INTO devicemodel_ircodeac VALUES (@a, @b)", (10, 1), (10, 2), (10, 3), (10, 4), (10, 5), (10, 6), (11, 6), (20, 7));
        return path;
    }

    private static void Insert(SQLiteConnection connection, string sql, params System.Runtime.CompilerServices.ITuple[] rows)
    {
        foreach (var row in rows)
        {
            SQLiteCommand command = new SQLiteCommand(sql, connection);
            for (int i = 0; i < row.Length; i++)
                command.Parameters.AddWithValue("@" + (char)('a' + i), row[i]);
            command.ExecuteNonQuery();
        }
    }

    [Fact]
    public void CheckIfDatabaseExists_OnlyForAFileWithAllTables()
    {
        Assert.True(DriverLabImport.CheckIfDatabaseExists(MakeDatabase()));
        // An empty path, a file in a missing folder and a file without the swing table all give
        // false.
        Assert.False(DriverLabImport.CheckIfDatabaseExists(""));
        Assert.False(DriverLabImport.CheckIfDatabaseExists(Path.Combine(Path.GetTempPath(), "missing", "IR.db")));
        Assert.False(DriverLabImport.CheckIfDatabaseExists(MakeDatabase(tables: 8)));
    }

    [Fact]
    public void GetManufacturers_ReadsACModelsWithOrderedCommands()
    {
        List<DriverLabManufacturer> manufacturers = new DriverLabImport(MakeDatabase()).GetManufacturers();

        Assert.Equal(new[] { "Acme", "Polar" }, manufacturers.Select(m => m.Description));
        // Model 11, with device 2, is left out.
        Assert.Equal(new[] { 10 }, manufacturers[0].Models.Select(m => m.Id));
        // Model 21 is listed although it has no codes.
        Assert.Equal(new[] { 20, 21 }, manufacturers[1].Models.Select(m => m.Id));
        DriverLabModel split = manufacturers[0].Models[0];
        Assert.Same(manufacturers[0], split.Manufacturer);
        // Commands sort by mode, then fan, then temperature: OFF (mode 0); C024 (mode 1, fan 0)
        // before C117 and C130 (fan 1, 17 before 30); H328 (mode 2); DRY (mode 4). Row ids 4, 6,
        // 3, 2, 1, 5 show that this is not insert order.
        Assert.Equal(new[] { "OFF", "C024", "C117", "C130", "H328", "DRY" }, split.Commands.Select(c => c.IRCode));
        DriverLabCommand heat = split.Commands[4];
        // Row 1, with mode 2, fan 3 and 28, reads as HEAT, HIGH, 28.
        Assert.Equal((ModeEnum.HEAT, FanModeEnum.HIGH, 28), (heat.Mode, heat.FanMode, heat.Temperature));
    }

    [Fact]
    public void GetManufacturers_ById_GivesThatOneOrNone()
    {
        DriverLabImport import = new DriverLabImport(MakeDatabase());

        Assert.Equal(2, Assert.Single(import.GetManufacturers(2)).Id);
        Assert.Empty(import.GetManufacturers(99));
    }

    [Fact]
    public void GetManufacturers_ReleasesTheDatabase_WhenARowFailsToRead()
    {
        string path = MakeDatabase();
        using SQLiteConnection other = new SQLiteConnection($"Data Source={path}; Default Timeout=1");
        other.Open();
        // A NULL code linked to model 20 makes reading that row throw InvalidCastException.
        Insert(other, "INSERT INTO ir_code_ac VALUES (@a, @b, @c, @d, NULL)", (8, 1, 1, 20));
        Insert(other, "INSERT INTO devicemodel_ircodeac VALUES (@a, @b)", (20, 8));

        Assert.Throws<InvalidCastException>(() => new DriverLabImport(path).GetManufacturers());
        // An open read keeps a shared lock that stops this write from committing, so it succeeds
        // only if the failed import closed its reader and connection.
        Insert(other, "INSERT INTO manufacture VALUES (@a, @b)", (3, "Frost"));
    }

    [Fact]
    public void ModelSummaries_SkipOffAndDryTemperatures()
    {
        List<DriverLabManufacturer> manufacturers = new DriverLabImport(MakeDatabase()).GetManufacturers();
        DriverLabModel split = manufacturers[0].Models[0], window = manufacturers[1].Models[0], portable = manufacturers[1].Models[1];

        // All four fan flags need fans 0 to 3, and fan 2 appears only on split's DRY row, so fan
        // flags count DRY codes.
        Assert.Equal((true, true, true, true, true, true), (split.HeatAvailable, split.CoolAvailable,
            split.FanAutoAvailable, split.FanLowAvailable, split.FanMedAvailable, split.FanHighAvailable));
        // Temperatures skip OFF (5) and DRY (35), leaving 17 to 30 from 28, 30, 17 and 24.
        Assert.Equal((17, 30), (split.LowestTemperature, split.HighestTemperature));
        // Window's only code is DRY2 (mode 4, fan 0, 16): no heat or cool, fan auto from fan 0,
        // and 16 is dropped.
        Assert.Equal((false, false, true, false), (window.HeatAvailable, window.CoolAvailable, window.FanAutoAvailable, window.FanHighAvailable));
        // With no temperature left, both bounds are 0, the same as for a model without codes.
        Assert.Equal((0, 0), (window.LowestTemperature, window.HighestTemperature));
        Assert.Equal((0, 0, false), (portable.LowestTemperature, portable.HighestTemperature, portable.FanAutoAvailable));
    }
}
