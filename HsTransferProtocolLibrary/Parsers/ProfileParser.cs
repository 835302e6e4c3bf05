/*
 * Turns a JSON project description into typed device profiles. ProfileParser parses the text once
 * and immediately builds the DeviceProfiles list, while IpAddress and Port are re-read from the
 * parsed JObject on each access. Each device entry becomes a DeviceProfile whose Profiles list is
 * filled according to the device model. The resulting ShadeProfile, CircuitProfile or
 * WideluxProfile objects share the abstract Profile base with its Name, Channel and DeepCopy.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace HsTransferProtocolLibrary.Parsers
{
    public class ProfileParser
    {
        JObject Jpp;
        /// <summary>
        /// Construtor
        /// </summary>
        /// <param name="json"></param>
        public ProfileParser(string json)
        {
            Jpp = JObject.Parse(json);
            // Profiles are extracted eagerly, so a malformed device entry makes construction throw
            // rather than a later property read.
            DeviceProfiles = ExtractDeviceProfiles();
        }

        public string IpAddress
        {
            get
            {
                return (string)Jpp.SelectToken("IpAddress");
            }
        }
        public int Port
        {
            get
            {
                return (int)Jpp.SelectToken("Port");
            }
        }
        /// <summary>
        /// Has a setter, so callers can replace the list; a replacement is not written back into
        /// Jpp.
        /// </summary>
        public List<DeviceProfile> DeviceProfiles { get; set; }

        /// <summary>
        /// Requires a DeviceProfiles array; each element must have numeric Address and DevModel,
        /// while FwName and FwExtName may be missing and come out null. The model checks below test
        /// disjoint values, so at most one branch adds profiles, and a model matching none keeps an
        /// empty Profiles list.
        /// </summary>
        private List<DeviceProfile> ExtractDeviceProfiles()
        {
            JArray array = (JArray)Jpp.SelectToken("DeviceProfiles");

            List<DeviceProfile> dev = new List<DeviceProfile>();
            for (int i = 0; i < array.Count; i++)
            {
                DeviceProfile deviceProfile = new DeviceProfile();
                deviceProfile.Address = (int)array[i].SelectToken("Address");
                deviceProfile.DevModel = (int)array[i].SelectToken("DevModel");
                deviceProfile.FwName   = (string)array[i].SelectToken("FwName");
                deviceProfile.FwExtName = (string)array[i].SelectToken("FwExtName");
                // For models 59, 60, 7 and 19, the Profiles array may mix kinds, so each entry is
                // classified by the keys it carries, keeping one Profiles item per array entry in
                // order. Example: [{OpenTime:5}, {IsDimmerable:true}, {}] yields ShadeProfile,
                // CircuitProfile, null; an object holding both keys becomes a ShadeProfile because
                // OpenTime is tested first.
                if (deviceProfile.DevModel == 59
                   || deviceProfile.DevModel == 60
                   || deviceProfile.DevModel == 7
                   || deviceProfile.DevModel == 19)
                {
                    List<object> listobject = array[i].SelectToken("Profiles").ToObject<List<object>>();
                    // A JSON null or a non-object entry gives a null item.
                    foreach (JObject item in array[i].SelectToken("Profiles").Select(entry => entry as JObject))
                    {
                        if(item is null)
                        {
                            deviceProfile.Profiles.Add(null);
                        }
                        else if(item.SelectToken("OpenTime") != null)
                        {
                            deviceProfile.Profiles.Add(item.ToObject<ShadeProfile>());
                        }
                        else if(item.SelectToken("IsDimmerable") != null)
                        {
                            deviceProfile.Profiles.Add(item.ToObject<CircuitProfile>());
                        }
                        else
                        {
                            deviceProfile.Profiles.Add(null);
                        }
                    }
                }
                // Model 61 takes every entry as a ShadeProfile without inspecting its keys.
                if (deviceProfile.DevModel == 61)
                {
                    List<ShadeProfile> listobject = array[i].SelectToken("Profiles").ToObject<List<ShadeProfile>>();
                    deviceProfile.Profiles.AddRange(listobject);
                }
                // Model 21 gets Widelux profiles only when its extension name is exactly WLUX,
                // compared ordinally and case-sensitively; for model 21, FwExtName must be present
                // because Equals is called on it.
                if (deviceProfile.DevModel == 21 && deviceProfile.FwExtName.Equals("WLUX"))
                {
                    List<WideluxProfile> listobject = array[i].SelectToken("Profiles").ToObject<List<WideluxProfile>>();
                    deviceProfile.Profiles.AddRange(listobject);
                }
                dev.Add(deviceProfile);
            }

            return dev;
        }
    }

    public class DeviceProfile
    {
        /// <summary>
        /// Initialized to an empty list so ExtractDeviceProfiles can add to it directly, and so
        /// devices with no recognized profiles expose an empty list rather than null.
        /// </summary>
        public List<Profile> Profiles { get; set; } = new List<Profile>();

        public int Address { get; set; }
        public int DevModel { get; set; }
        public string FwName { get; set; }
        public string FwExtName { get; set; }
    }

    public abstract class Profile
    {
        public string Name { get; set; }
        public int Channel { get; set; }

        /// <summary>
        /// Besides CurvePoints, every field in Profile and its subclasses is a value type or a
        /// string, so the memberwise copy already leaves those fields independent of the original.
        /// </summary>
        public Profile DeepCopy()
        {
            // MemberwiseClone is shallow, so a CircuitProfile copy gets its own CurvePoints.
            Profile other = (Profile)this.MemberwiseClone();
            if (other is CircuitProfile circuit && circuit.CurvePoints != null)
                circuit.CurvePoints = circuit.CurvePoints.ConvertAll(point => new CurvePoints { X = point.X, Y = point.Y, EdgePoint = point.EdgePoint });
            return other;
        }
    }

    public class CircuitProfile : Profile
    {
        public bool IsDimmerable { get; set; }
        public bool Restore { get; set; }
        public int OffTimerUnit { get; set; }
        public int OffTimer { get; set; }
        public int RampUpTime { get; set; }
        public int RampDownTime { get; set; }
        public List<CurvePoints> CurvePoints { get; set; }
    }

    public class CurvePoints
    {
        public float X { get; set; }
        public float Y { get; set; }
        public bool EdgePoint { get; set; }
    }
    public class ShadeProfile : Profile
    {
        public int OpenTime { get; set; }
        public int CloseTime { get; set; }
        public int TiltTime { get; set; }
        public bool TiltOpen { get; set; }
        public bool TiltClose { get; set; }
        public bool CurrentSensor { get; set; }
    }

    /// <summary>
    /// Filled by Json.NET from one Profiles entry, each property matched to the JSON key of the
    /// same name; absent keys leave the default zero.
    /// </summary>
    public class WideluxProfile : Profile
    {
        public int SensorPIR { get; set; }
        public int SensorLUX { get; set; }
        public int ConfigBitMap { get; set; }
        public int BroadCastLux { get; set; }
        public int PIRRedirectAddr { get; set; }
        public int NightModeGroup { get; set; }
        public int NightModeLEDBright { get; set; }
        public int WarnBeforeTimeout { get; set; }
        public int WarnBeforeTimeoutValue { get; set; }
        public int LEDsPIR { get; set; }
        public int LEDOccupancy { get; set; }
        public int LEDVaccancy { get; set; }
        public int LEDBrightness { get; set; }
        public int OccupancyAddr { get; set; }
        public int OccupancyUnit { get; set; }
        public int OccupancyValue { get; set; }
        public int OccupancyTimeOut { get; set; }
        public int OccupancyNightModeValue { get; set; }
        public int OccupancyForceVaccancyTime { get; set; }
        public int OccupancyTime { get; set; }
        public int OccupancyTimeScale { get; set; }
        public int OccupancyDLHduringOccupancy { get; set; }
        public int OccupancyLuminosity { get; set; }
        public int WalkThroughAddr { get; set; }
        public int WalkThroughUnit { get; set; }
        public int WalkThroughValue { get; set; }
        public int WalkThroughTimeOut { get; set; }
        public int WalkThroughNightModeValue { get; set; }
        public int WalkThroughTime { get; set; }
        public int WalkThroughGuardTime { get; set; }
        public int WalkThroughTimeScale { get; set; }
        public int WalkThroughLuminosity { get; set; }
        public int DaylightAddr { get; set; }
        public int DaylightUnit { get; set; }
        public int DaylightminValue { get; set; }
        public int DaylightmaxValue { get; set; }
        public int DaylightRampUp { get; set; }
        public int DaylightRampDown { get; set; }
        public int DaylightMinLuminosity { get; set; }
        public int DaylightHisterese { get; set; }
        public int DaylightTime { get; set; }
    }
}
