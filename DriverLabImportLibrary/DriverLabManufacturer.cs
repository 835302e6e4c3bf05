/*
 * Groups one manufacturer's id and description with its models; the constructor starts Models
 * empty so GetManufacturers can append directly.
 */
using System;
using System.Collections.Generic;

namespace DriverLabImportLibrary
{
    public class DriverLabManufacturer
    {
        public int Id { get; set; }

        public String Description { get; set; }

        public List<DriverLabModel> Models { get; set; }

        public DriverLabManufacturer()
        {
            Models = new List<DriverLabModel>();
        }
    }
}
