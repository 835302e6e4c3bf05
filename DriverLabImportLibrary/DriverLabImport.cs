/*
 * Reads manufacturers, their models and each model's IR commands from a SQLite database into
 * linked objects. The database path comes from a constructor or DatabasePath; if it is left empty,
 * the default install path is used. GetManufacturers gets one shared connection from
 * OpenConnection. It runs one query for manufacturer and model pairs, then one query per model for
 * its commands, and closes the connection in a finally block. CheckIfDatabaseExists is static,
 * opens its own connection and tests that every listed table can be counted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Data.SQLite;

namespace DriverLabImportLibrary
{
    public class DriverLabImport
    {
        public const String DEFAULT_DATABASE_PATH = "C:\\Program Files (x86)\\DriverLab\\database\\IR.db";

        /*
         * Table names in database.
         */
        public const String MANUFACTURER_TABLE = "manufacture";
        public const String DEVICE_TABLE = "device";
        public const String DEVICE_MODEL_TABLE = "device_model";
        public const String DEVICE_MODEL_IRCODEAC_TABLE = "devicemodel_ircodeac";
        public const String DEVICE_MODEL_SWING = "devicemodel_swing";
        public const String FAN_TABLE = "fan";
        public const String IR_CODE_AC_TABLE = "ir_code_ac";
        public const String MODE_TABLE = "mode";
        public const String SWING_TABLE = "swing";


        /// <summary>
        /// CheckTableSchema probes each name here, and a missing table makes the database count as
        /// invalid; the queries in GetManufacturers write the table names out literally, so a
        /// rename must touch both places.
        /// </summary>
        private static String[] tables = {
            MANUFACTURER_TABLE, DEVICE_TABLE, DEVICE_MODEL_TABLE, DEVICE_MODEL_IRCODEAC_TABLE, DEVICE_MODEL_SWING,
            FAN_TABLE, IR_CODE_AC_TABLE, MODE_TABLE, SWING_TABLE
        };

        public String DatabasePath
        {
            get { return databasePath; }
            set { databasePath = value; }
        }


        /// <summary>
        /// Null or empty selects DEFAULT_DATABASE_PATH in OpenConnection; the static
        /// CheckIfDatabaseExists ignores this field and takes its own path.
        /// </summary>
        private String databasePath = "";
        /// <summary>
        /// {0} receives the file path; Version = 3 selects the SQLite 3 format.
        /// </summary>
        private const String CONNECTION_STRING = "Data Source={0}; Version = 3;";

        /// <summary>
        /// Shared by OpenConnection and CloseConnection: reused while open, replaced by a new one
        /// otherwise.
        /// </summary>
        private SQLiteConnection conn;

        public DriverLabImport()
        {     
        }

        public DriverLabImport(String databasePath)
        {
            this.databasePath = databasePath;
        }

        /// <summary>
        /// Returns the open connection, or null when opening throws, so callers must check for
        /// null. An already open connection is returned as is, so a new DatabasePath takes effect
        /// only after it has been closed.
        /// </summary>
        private SQLiteConnection OpenConnection()
        {
            if (conn != null && conn.State == System.Data.ConnectionState.Open)
            {
                return conn;
            }

                String strConnect = "";
            
                try
                {
                    // Both null and empty fall back to the default path; the file's existence is
                    // not checked here.
                    if (databasePath == null || databasePath == "")
                    {
                        strConnect = String.Format(CONNECTION_STRING, DEFAULT_DATABASE_PATH);
                    } else
                    {
                        strConnect = String.Format(CONNECTION_STRING, DatabasePath);
                    }
                conn = new SQLiteConnection(String.Format(strConnect, databasePath));
                    
                    conn.Open();
                }
                catch (Exception ex)
                {
                    // Null is how the failure reaches the caller; the exception itself is not
                    // passed on.
                    conn = null;
                }

            return conn;
        }

        /// <summary>
        /// Leaves conn set but closed, so the next OpenConnection sees a non-open state and builds
        /// a new connection; errors from Close are ignored.
        /// </summary>
        private void CloseConnection()
        {
            if (conn != null)
            {
                try {
                    conn.Close();
                }
                catch (Exception e)
                {
                
                }
            }
        }

        /// <summary>
        /// True only when the path is non-empty, the file exists, it opens as SQLite and every
        /// listed table answers a count query; open errors are written to the console.
        /// </summary>
        public static bool CheckIfDatabaseExists(String databasePath)
        {
            if (databasePath == "" || databasePath == null)
            {
                return false;
            }

            if (!File.Exists(databasePath))
            {
                return false;
            }

            SQLiteConnection conn = new SQLiteConnection(String.Format(CONNECTION_STRING, databasePath));
            try
            {
                conn.Open();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
                return false;
            }

            // The connection is closed only after the schema check, which returns false on a query
            // error rather than throwing.
            bool schemaOk = CheckTableSchema(conn);

            conn.Close();

            return schemaOk;
        }

        /// <summary>
        /// Stops at the first failing table; only the table's presence and countability are
        /// checked, not its columns.
        /// </summary>
        private static bool CheckTableSchema(SQLiteConnection connection)
        {
            foreach (String table in tables)
            {
                try
                {
                    SQLiteCommand cmd = new SQLiteCommand("SELECT COUNT(*) FROM " + table, connection);
                    Object obj = cmd.ExecuteScalar();

                    // COUNT(*) yields a value even for an empty table, so a present but empty
                    // table passes.
                    if (obj == null)
                    {
                        return false;
                    }
                } catch (Exception ex)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// manufacturerID 0 means no filter, and any other value restricts the result to that
        /// manufacturer. If the connection cannot be opened, both queries are skipped and an empty
        /// list is returned. Each manufacturer's models then get their commands from the second
        /// query.
        /// </summary>
        public List<DriverLabManufacturer> GetManufacturers(int manufacturerID = 0)
        {
            List<DriverLabManufacturer> manfs = new List<DriverLabManufacturer>();

            SQLiteConnection conn = OpenConnection();

            try
            {
                if (conn != null)
                {
                    // 1. Getting manfs and its models
                    SQLiteCommand command = new SQLiteCommand(
                                            "SELECT A.id, A.description, B.id, B.description, B.id_device " +
                                            "FROM manufacture A, device_model B " +
                                            "WHERE A.id = B.id_manufacture " +
                                            (manufacturerID != 0 ? " AND A.id = " + manufacturerID.ToString() + " " : " ") +

                                            // FILTERING BY DEVICE: 1 is the id for AC
                                            " AND  B.id_device = 1 " +


                                            " ORDER BY A.id ", conn);

                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        DriverLabManufacturer man = null;
                        // Sentinel, so that the first row read opens a new manufacturer.
                        int lastManufacturerID = int.MaxValue;

                        while (reader.Read())
                        {
                            int manufacturerIDRead = reader.GetInt32(0);

                            // Grouping relies on ORDER BY A.id keeping one manufacturer's rows
                            // together. For example, ids 3, 3, 5 give two manufacturers, holding
                            // two models and one model.
                            if (manufacturerIDRead != lastManufacturerID)
                            {
                                lastManufacturerID = manufacturerIDRead;
                                man = new DriverLabManufacturer();
                                man.Id = reader.GetInt32(0);
                                man.Description = reader.GetString(1);

                                manfs.Add(man);
                            }

                            DriverLabModel model = new DriverLabModel();

                            model.Id = reader.GetInt32(2);
                            model.Description = reader.GetString(3);

                            man.Models.Add(model);

                            // The back-reference lets a model reach its manufacturer, so the
                            // object graph is cyclic.
                            model.Manufacturer = man;
                        }
                    }

                    // 2. Getting commands for each model
                    foreach (DriverLabManufacturer manLoop in manfs)
                    {
                        foreach (DriverLabModel mod in manLoop.Models)
                        {
                            // Runs one query per model, matching the join table's id_device column
                            // against the model's Id; rows come sorted by mode, fan and then
                            // temperature, and Commands keeps that order.
                            command = new SQLiteCommand("SELECT A.id_device, A.id_ir_code_ac, B.id, B.id_mode, B.id_fan, B.temperature, B.code  " +
                                                        "FROM devicemodel_ircodeac A, ir_code_ac B " +
                                                        "WHERE A.id_device = "+mod.Id.ToString()+" " +
                                                        " AND A.id_ir_code_ac = B.id " +
                                                        " ORDER BY B.id_mode, B.id_fan, B.temperature ", conn);

                            using (SQLiteDataReader reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    DriverLabCommand cmd = new DriverLabCommand();

                                    // Columns 3 and 4 are cast to the enums with no range check,
                                    // so a stored number outside the listed values becomes an
                                    // unnamed enum value.
                                    cmd.Mode = (DriverLabCommand.ModeEnum)reader.GetInt32(3);
                                    cmd.FanMode = (DriverLabCommand.FanModeEnum)reader.GetInt32(4);
                                    cmd.Temperature = reader.GetInt32(5);
                                    cmd.IRCode = reader.GetString(6);

                                    mod.Commands.Add(cmd);
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                // Runs even when nothing was read or a read throws, leaving conn closed; the next
                // OpenConnection opens it again.
                CloseConnection();
            }

            // Empty when the connection failed or no rows matched.
            return manfs;
        }
    }
}
