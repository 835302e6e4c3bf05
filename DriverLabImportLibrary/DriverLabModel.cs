/*
 * Holds one device model with its IR commands and manufacturer link, and derives from Commands
 * what the model supports. Each availability property scans the commands on every read for a
 * matching mode or fan speed. The temperature properties compute a range over all commands except
 * OFF and DRY. Nothing is cached, so the results follow later changes to Commands.
 */
using System;
using System.Collections.Generic;

namespace DriverLabImportLibrary
{
    public class DriverLabModel
    {
        

        public int Id { get; set; }

        public String Description { get; set; }

        public String Device { get; set; }

        public List<DriverLabCommand> Commands { get; set; }

        public DriverLabManufacturer Manufacturer { get; set; }

        public DriverLabModel()
        {
            Commands = new List<DriverLabCommand>();
        }

        /// <summary>
        /// True as soon as any command uses HEAT mode; an empty Commands list gives false.
        /// </summary>
        public bool HeatAvailable {
            get { 
            
                foreach (DriverLabCommand cmd in Commands)
                {
                    if (cmd.Mode == DriverLabCommand.ModeEnum.HEAT)
                    {
                        return true;
                    }                    
                }

                return false;
            }
        }

        public bool CoolAvailable
        {
            get
            {
                foreach (DriverLabCommand cmd in Commands)
                {
                    if (cmd.Mode == DriverLabCommand.ModeEnum.COOL)
                    {
                        return true;
                    }
                }

                return false;
            }

        }

        /// <summary>
        /// The fan checks look at fan speed across every mode, so an OFF command with AUTO fan also
        /// counts.
        /// </summary>
        public bool FanAutoAvailable
        {
            get
            {

                foreach (DriverLabCommand cmd in Commands)
                {
                    if (cmd.FanMode == DriverLabCommand.FanModeEnum.AUTO)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public bool FanLowAvailable
        {
            get
            {

                foreach (DriverLabCommand cmd in Commands)
                {
                    if (cmd.FanMode == DriverLabCommand.FanModeEnum.LOW)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public bool FanMedAvailable
        {
            get
            {

                foreach (DriverLabCommand cmd in Commands)
                {
                    if (cmd.FanMode == DriverLabCommand.FanModeEnum.MEDIUM)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public bool FanHighAvailable
        {
            get
            {

                foreach (DriverLabCommand cmd in Commands)
                {
                    if (cmd.FanMode == DriverLabCommand.FanModeEnum.HIGH)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// OFF and DRY commands are skipped, so their temperatures never affect the range. With no
        /// qualifying command the int.MaxValue start remains and 0 is returned, so a model with
        /// only OFF commands reports 0.
        /// </summary>
        public int LowestTemperature
        {
            get
            {
                int temp = int.MaxValue;

                foreach (DriverLabCommand cmd in Commands)
                {
                    if (cmd.Mode != DriverLabCommand.ModeEnum.OFF && cmd.Mode != DriverLabCommand.ModeEnum.DRY)
                    {
                        if (cmd.Temperature < temp)
                        {
                            temp = cmd.Temperature;
                        }
                    }
                }

                if (temp == int.MaxValue)
                {
                    return 0;
                }
                return temp;
            }
        }

        /// <summary>
        /// Mirrors LowestTemperature: COOL commands at 18 and 30 plus a HEAT command at 28 give 30.
        /// It returns 0 when nothing qualifies, which cannot be told apart from a stored
        /// temperature of 0.
        /// </summary>
        public int HighestTemperature
        {
            get
            {
                int temp = int.MinValue;

                foreach (DriverLabCommand cmd in Commands)
                {
                    if (cmd.Mode != DriverLabCommand.ModeEnum.OFF && cmd.Mode != DriverLabCommand.ModeEnum.DRY)
                    {
                        if (cmd.Temperature > temp)
                        {
                            temp = cmd.Temperature;
                        }
                    }
                }

                if (temp == int.MinValue)
                {
                    return 0;
                }
                return temp;
            }
        }
    }
}
