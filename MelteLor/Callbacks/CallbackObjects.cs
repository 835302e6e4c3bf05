/*
 * Turns raw reply packets from networked devices into readable results. FastLoadInfo holds a
 * status snapshot whose byte bitmaps are expanded into bool arrays, one entry per bit, and it
 * answers per-module online and update queries from them. Each CallbackObject subclass checks a
 * reply against DEFAULT_HEADER and two command bytes at offsets 9 and 10, then sets CallCompleted,
 * RetainedRequest, HasNextCall and NextCall. Those flags tell the caller whether the exchange is
 * finished, should keep listening, or must send a follow-up call. The learnable-lights parser
 * builds up units across several replies, and the processor parser collects distinct processors
 * from many replies.
 */
using MelteLor.Calls;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace MelteLor.Callbacks
{
    /// <summary>
    /// Status snapshot filled from outside this file. Each byte-map property has a bool companion
    /// in which bit n of byte i becomes index i*8+n, so a module ID can be used directly as an
    /// index.
    /// </summary>
    public class FastLoadInfo
    {
        public int UpdateOnModules { get; set; }
        public int UpdateOn8BitFiles { get; set; }
        public int RunningLoopCounter { get; set; }
        public DateTime Timestamp { get; set; }
        public int CurrentRegistry { get; set; }
        public int TotalRegistries { get; set; }
        public FastLoadInfoStatus Status { get; set; }
        public int ACNETAddress { get; set; }
        public int DeviceID { get; set; }
        public int CurrentRegistryCallNumber { get; set; }
        public int CurrentRegistryTotalCallNumber { get; set; }
        public int IRUpdateAddress { get; set; }
        public int IRFileTransferedBytes { get; set; }
        public int IRFileTotalBytes { get; set; }

        public byte[] CRCCapabilityMap { get; set; }
        /// <summary>
        /// Expands CRCCapabilityMap with the lowest bit first, building a new array on every read.
        /// For example, byte 0 = 0x05 sets indices 0 and 2, and byte 1 = 0x80 sets index 15.
        /// CRCCapabilityMap must be assigned before this is read, because its Length is taken.
        /// </summary>
        public bool[] CRCCapabilityBoolMap
        {
            get
            {
                bool[] retVal = new bool[CRCCapabilityMap.Length * 8];
                for(int i = 0; i < CRCCapabilityMap.Length; i++)
                {
                    int index = i * 8;
                    retVal[index +7] = (CRCCapabilityMap[i] & 0x80) > 0;
                    retVal[index + 6] = (CRCCapabilityMap[i] & 0x40) > 0;
                    retVal[index + 5] = (CRCCapabilityMap[i] & 0x20) > 0;
                    retVal[index + 4] = (CRCCapabilityMap[i] & 0x10) > 0;
                    retVal[index + 3] = (CRCCapabilityMap[i] & 0x08) > 0;
                    retVal[index + 2] = (CRCCapabilityMap[i] & 0x04) > 0;
                    retVal[index + 1] = (CRCCapabilityMap[i] & 0x02) > 0;
                    retVal[index] = (CRCCapabilityMap[i] & 0x01) > 0;
                }
                return retVal;
            }
        }

        public byte[] UpdatedMap { get; set; }
        /// <summary>
        /// Same bit layout as CRCCapabilityBoolMap. GetUpdateStatusForModuleID indexes this array
        /// by module ID.
        /// </summary>
        public bool[] UpdatedBoolMap
        {
            get
            {
                bool[] retVal = new bool[UpdatedMap.Length * 8];
                for (int i = 0; i < UpdatedMap.Length; i++)
                {
                    int index = i * 8;
                    retVal[index + 7] = (UpdatedMap[i] & 0x80) > 0;
                    retVal[index + 6] = (UpdatedMap[i] & 0x40) > 0;
                    retVal[index + 5] = (UpdatedMap[i] & 0x20) > 0;
                    retVal[index + 4] = (UpdatedMap[i] & 0x10) > 0;
                    retVal[index + 3] = (UpdatedMap[i] & 0x08) > 0;
                    retVal[index + 2] = (UpdatedMap[i] & 0x04) > 0;
                    retVal[index + 1] = (UpdatedMap[i] & 0x02) > 0;
                    retVal[index] = (UpdatedMap[i] & 0x01) > 0;
                }
                return retVal;
            }
        }

        public byte[] OnlineMap { get; set; }
        /// <summary>
        /// Same bit layout, applied to OnlineMap. GetOnlineStatusForModuleID reads this on every
        /// call, so OnlineMap must be set before calling it.
        /// </summary>
        public bool[] OnlineBoolMap
        {
            get
            {
                bool[] retVal = new bool[OnlineMap.Length * 8];
                for (int i = 0; i < OnlineMap.Length; i++)
                {
                    int index = i * 8;
                    retVal[index + 7] = (OnlineMap[i] & 0x80) > 0;
                    retVal[index + 6] = (OnlineMap[i] & 0x40) > 0;
                    retVal[index + 5] = (OnlineMap[i] & 0x20) > 0;
                    retVal[index + 4] = (OnlineMap[i] & 0x10) > 0;
                    retVal[index + 3] = (OnlineMap[i] & 0x08) > 0;
                    retVal[index + 2] = (OnlineMap[i] & 0x04) > 0;
                    retVal[index + 1] = (OnlineMap[i] & 0x02) > 0;
                    retVal[index] = (OnlineMap[i] & 0x01) > 0;
                }
                return retVal;
            }
        }

        public byte[] IROKMap { get; set; }
        public byte[] IRErrorMap { get; set; }
        public byte[] ConnectedMap { get; set; }
        /// <summary>
        /// These flags decide whether the status methods read the matching IR maps. When a flag is
        /// false, that map's bool property is never read, so the map may stay null.
        /// </summary>
        public bool HasIROkMap { get; set; }
        public bool HasIRErrorMap { get; set; }
        public bool HasIRConnectedMap { get; set; }

        /// <summary>
        /// Same bit expansion, over IROKMap. It is read only when HasIROkMap is true.
        /// </summary>
        public bool[] IROKBoolMap
        {
            get
            {
                bool[] retVal = new bool[IROKMap.Length * 8];
                for (int i = 0; i < IROKMap.Length; i++)
                {
                    int index = i * 8;
                    retVal[index + 7] = (IROKMap[i] & 0x80) > 0;
                    retVal[index + 6] = (IROKMap[i] & 0x40) > 0;
                    retVal[index + 5] = (IROKMap[i] & 0x20) > 0;
                    retVal[index + 4] = (IROKMap[i] & 0x10) > 0;
                    retVal[index + 3] = (IROKMap[i] & 0x08) > 0;
                    retVal[index + 2] = (IROKMap[i] & 0x04) > 0;
                    retVal[index + 1] = (IROKMap[i] & 0x02) > 0;
                    retVal[index] = (IROKMap[i] & 0x01) > 0;
                }
                return retVal;
            }
        }

        /// <summary>
        /// Same bit expansion, over IRErrorMap. It is read only when HasIRErrorMap is true.
        /// </summary>
        public bool[] IRErrorBoolMap
        {
            get
            {
                bool[] retVal = new bool[IRErrorMap.Length * 8];
                for (int i = 0; i < IRErrorMap.Length; i++)
                {
                    int index = i * 8;
                    retVal[index + 7] = (IRErrorMap[i] & 0x80) > 0;
                    retVal[index + 6] = (IRErrorMap[i] & 0x40) > 0;
                    retVal[index + 5] = (IRErrorMap[i] & 0x20) > 0;
                    retVal[index + 4] = (IRErrorMap[i] & 0x10) > 0;
                    retVal[index + 3] = (IRErrorMap[i] & 0x08) > 0;
                    retVal[index + 2] = (IRErrorMap[i] & 0x04) > 0;
                    retVal[index + 1] = (IRErrorMap[i] & 0x02) > 0;
                    retVal[index] = (IRErrorMap[i] & 0x01) > 0;
                }
                return retVal;
            }
        }

        /// <summary>
        /// Same bit expansion, over ConnectedMap. It is read only when HasIRConnectedMap is true.
        /// </summary>
        public bool[] ConnectedBoolMap
        {
            get
            {
                bool[] retVal = new bool[ConnectedMap.Length * 8];
                for (int i = 0; i < ConnectedMap.Length; i++)
                {
                    int index = i * 8;
                    retVal[index + 7] = (ConnectedMap[i] & 0x80) > 0;
                    retVal[index + 6] = (ConnectedMap[i] & 0x40) > 0;
                    retVal[index + 5] = (ConnectedMap[i] & 0x20) > 0;
                    retVal[index + 4] = (ConnectedMap[i] & 0x10) > 0;
                    retVal[index + 3] = (ConnectedMap[i] & 0x08) > 0;
                    retVal[index + 2] = (ConnectedMap[i] & 0x04) > 0;
                    retVal[index + 1] = (ConnectedMap[i] & 0x02) > 0;
                    retVal[index] = (ConnectedMap[i] & 0x01) > 0;
                }
                return retVal;
            }
        }

        /// <summary>
        /// These counts are stored as given and are not derived from the bitmaps here.
        /// </summary>
        public int OnlineCount { get; set; }
        public int UpdatedCount { get; set; }

        public enum FastLoadInfoStatus
        {
            Running_Idle,
            Receiving_File,
            Restarting_Network,
            Reading_File_On_Flash,
            Updating_Module,
        }

        public enum FastLoadInfoOnlineStatus
        {
            OFFLINE,
            ONLINE,
            DEVICE_MISMATCH,
        }

        public enum FastLoadInfoUpdateStatus
        {
            NOT_UPDATED,
            UPDATED,
            UPDATING,
            ERROR,
        }

        /// <summary>
        /// An ID below 1, or one beyond the expanded maps, returns OFFLINE, so bit 0 is never
        /// consulted. With a connected map, ONLINE needs both bits set, and a connected bit alone
        /// gives DEVICE_MISMATCH. For example, module 3 with online bit 3 clear and connected bit 3
        /// set is DEVICE_MISMATCH. Without a connected map, the online bit alone decides.
        /// </summary>
        public FastLoadInfoOnlineStatus GetOnlineStatusForModuleID(int moduleID)
        {
            FastLoadInfoOnlineStatus retVal = FastLoadInfoOnlineStatus.OFFLINE;
            if (moduleID >= 1)
            {
                bool[] onLineMap = OnlineBoolMap;
                if (HasIRConnectedMap)
                {
                    bool[] connectedMap = ConnectedBoolMap;
                    // Both arrays must cover the ID, since they can differ in length.
                    if (moduleID < onLineMap.Length && moduleID < connectedMap.Length)
                    {
                        if (onLineMap[moduleID] && connectedMap[moduleID])
                        {
                            retVal = FastLoadInfoOnlineStatus.ONLINE;
                        }
                        else if (connectedMap[moduleID])
                        {
                            retVal = FastLoadInfoOnlineStatus.DEVICE_MISMATCH;
                        }
                    }
                }
                else if (moduleID < onLineMap.Length)
                {
                    if (onLineMap[moduleID])
                    {
                        retVal = FastLoadInfoOnlineStatus.ONLINE;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Without IR, a set updated bit gives UPDATED, or UPDATING when ACNETAddress equals the ID
        /// and Status is Updating_Module. With IR, the updated bit must be set and the IR OK map
        /// must cover the ID. Then an OK bit gives UPDATED, and a clear OK bit with IRUpdateAddress
        /// equal to the ID gives UPDATING. Every other case stays NOT_UPDATED.
        /// </summary>
        public FastLoadInfoUpdateStatus GetUpdateStatusForModuleID(int moduleID, bool requireIR)
        {
            FastLoadInfoUpdateStatus retVal = FastLoadInfoUpdateStatus.NOT_UPDATED;
            if (moduleID >= 1)
            {
                bool[] updatedMap = UpdatedBoolMap;
                if(moduleID < updatedMap.Length)
                {
                    if (!requireIR)
                    {
                        if (updatedMap[moduleID] && ACNETAddress == moduleID
                            && Status == FastLoadInfoStatus.Updating_Module)
                        {
                            retVal = FastLoadInfoUpdateStatus.UPDATING;
                        }
                        else if (updatedMap[moduleID])
                        {
                            retVal = FastLoadInfoUpdateStatus.UPDATED;
                        }
                    }
                    else
                    {
                        // When the flag is false, an empty array is used, so hasIR stays false and
                        // the result stays NOT_UPDATED.
                        bool[] irOkMap = HasIROkMap ? IROKBoolMap : new bool[0];
                        bool[] irErrorMap = HasIRErrorMap ? IRErrorBoolMap : new bool[0];
                        bool hasIR = false;
                        if (updatedMap[moduleID] && moduleID < irOkMap.Length)
                        {
                            hasIR = true;
                        }
                        // hasIR is true only after the length check, which keeps irOkMap[moduleID]
                        // in range in both branches.
                        if (hasIR && irOkMap[moduleID])
                        {
                            retVal = FastLoadInfoUpdateStatus.UPDATED;
                        }
                        else if (hasIR && !irOkMap[moduleID] && IRUpdateAddress == moduleID)
                        {
                            retVal = FastLoadInfoUpdateStatus.UPDATING;
                        }
                    }
                }
            }
            return retVal;
        }
    }

    /// <summary>
    /// One unit's lights record, built from one or more replies. ItemsGroup grows as pages arrive,
    /// and ReadStep counts the 64-item pages already requested.
    /// </summary>
    public class LearnableLight
    {
        public int TamReg { get; set; }
        public int IdGroup { get; set; }
        public int Unit { get; set; }
        public int Type { get; set; }
        public int Delay { get; set; }
        public int TotalItems { get; set; }
        public int QtdItems { get; set; }
        public int Size { get; set; }
        public int NumGroups { get; set; }
        public int ReadStep { get; set; }

        public List<ItemGroup> ItemsGroup = new List<ItemGroup>();
    }

    /// <summary>
    /// One item record copied from a reply. UnitItemId is not filled by the parser here.
    /// </summary>
    public class ItemGroup
    {
        public int Addr { get; set; }
        public int PortNumber { get; set; }
        public uint ValueUnit { get; set; }
        public int StateUnit { get; set; }
        public int UnitItemId { get; set; }
    }

    /// <summary>
    /// Parses the reply to a learnable-lights request and decides whether to ask again for the next
    /// group or for the next page of the same unit. Results accumulate in learnableLights across
    /// the replies this object receives.
    /// </summary>
    public class GetLearnableLightsCallbackObject : CallbackObject
    {
        public override byte Header_0 { get; set; } = 0xCD;

        public override byte Header_1 { get; set; } = 0x01;

        /// <summary>
        /// Page size. Without the extended layout, a unit with more than 64 items cannot be read
        /// and firmware is flagged. With it, items arrive in slices of at most 64.
        /// </summary>
        private const int READ_ITEMS_LIMIT = 64;

        /// <summary>
        /// Keyed by Unit through GenerateNewLearnable, so a later page for the same unit appends to
        /// the existing record instead of creating a new one.
        /// </summary>
        public List<LearnableLight> learnableLights = new List<LearnableLight>();
        public bool HasLearnableLight = false;
        public bool RequireFirmwareUpdate = false;
        public int CountGroups { get; set; }
        public int IndexGroup { get; set; }
        public int UnitGroup { get; set; }

        public GetLearnableLightsCallbackObject() : base() { }

        public override void ParseData(byte[] data, IPEndPoint ipEndPoint)
        {
            IPEndPoint = ipEndPoint;
            base.ParseData(data, ipEndPoint);
            if (data != null)
            {
                // data[12] is read next, so 13 bytes is the minimum length. Shorter or mismatched
                // replies return with every flag left unchanged.
                if (data.Length < 13)
                    return;
                if (!ByteArrayCompare(data, DEFAULT_HEADER, 0, 0, DEFAULT_HEADER.Length))
                    return;
                if (data[9] != Header_0)
                    return;
                if (data[10] != Header_1)
                    return;
                // A zero here means there are no learnable lights, which ends the whole exchange
                // with no follow-up call.
                if (data[12] != 0)
                    HasLearnableLight = true;
                else
                {
                    HasLearnableLight = false;
                    HasNextCall = false;
                    CallCompleted = true;
                    RetainedRequest = false;
                    return;
                }

                // The fixed fields run up to offset 31.
                if (data.Length < 32)
                    return;

                // Unit is 16 bits, split into a low byte at 18 and a high byte at 24. For example,
                // 0x34 and 0x12 give 0x1234 = 4660. Delay pairs offsets 20 and 25 the same way.
                LearnableLight learnableLight = GenerateNewLearnable(data[18] + (data[24] << 8));
                learnableLight.IdGroup = data[17];
                learnableLight.NumGroups = data[13];
                learnableLight.TotalItems = data[14];
                learnableLight.Unit = data[18] + (data[24] << 8);
                learnableLight.Type = data[19];
                learnableLight.Delay = data[20] + (data[25] << 8);
                learnableLight.QtdItems = data[21];

                // A nonzero data[30] selects the extended layout, in which item records start at
                // ext + 12. For example, ext = 20 puts the first record at 32, the same start the
                // plain layout uses.
                int ext = data[30];
                bool has_ext = ext > 0;

                // TamReg is the byte stride between item records. Each record reads 6 bytes from
                // its start.
                learnableLight.TamReg = data[31];

                // Too many items for one reply and no extended layout: the exchange stops and
                // RequireFirmwareUpdate is set.
                if (learnableLight.QtdItems > READ_ITEMS_LIMIT && (!has_ext))
                {
                    HasNextCall = false;
                    CallCompleted = true;
                    RetainedRequest = false;
                    RequireFirmwareUpdate = true;
                    return;
                }

                // These values are kept so the follow-up request below can be built from them.
                CountGroups = learnableLight.NumGroups;
                IndexGroup = learnableLight.IdGroup;
                UnitGroup = learnableLight.Unit;

                int count = has_ext ? ext + 12 : 32;
                int size = 0;
                // Fewer than 64 items are read all at once. Otherwise the remainder is read,
                // capped at 64. For example, with QtdItems 150 and 64 already stored, 86 is capped
                // to 64, and the next page reads 22.
                if (learnableLight.QtdItems < READ_ITEMS_LIMIT)
                    size = learnableLight.QtdItems;
                else
                {
                    size = learnableLight.QtdItems - learnableLight.ItemsGroup.Count;
                    if (size > READ_ITEMS_LIMIT)
                        size = READ_ITEMS_LIMIT;
                }

                // The last record starts at count + (size-1)*TamReg and needs 6 bytes. For
                // example, count 32, size 3 and TamReg 8 need 54 bytes. A shorter reply adds
                // nothing and leaves the flags untouched.
                if (size > 0 && count + (size - 1) * learnableLight.TamReg + 6 > data.Length)
                    return;

                for (int i=0; i < size; i++)
                {
                    ItemGroup item = new ItemGroup();
                    // Address and port are little-endian 16-bit pairs. Value and state are single
                    // bytes.
                    item.Addr = data[count] + (data[count + 1] << 8);
                    item.PortNumber = data[count + 2] + (data[count + 3] << 8);
                    item.ValueUnit = data[count + 4];
                    item.StateUnit = data[count + 5];
                    learnableLight.ItemsGroup.Add(item);

                    count += learnableLight.TamReg;
                }

                // The group index has passed the group count and this unit is complete, so nothing
                // more is requested.
                if (IndexGroup > CountGroups && learnableLight.ItemsGroup.Count == learnableLight.QtdItems)
                {
                    HasNextCall = false;
                    CallCompleted = true;
                    RetainedRequest = false;
                    return;
                }

                // The unit is complete, so the next request is built from the group ID this reply
                // carried.
                if (learnableLight.ItemsGroup.Count == learnableLight.QtdItems)
                {
                        HasNextCall = true;
                        CallCompleted = false;
                        RetainedRequest = true;
                        GetLearnableLightsCallObject callLearnableLight = new GetLearnableLightsCallObject(IndexGroup);
                        NextCall = callLearnableLight;
                }
                else if(has_ext)
                {
                    HasNextCall = true;
                    CallCompleted = false;
                    RetainedRequest = true;
                    GetLearnableLightsCallObject callLearnableLight = new GetLearnableLightsCallObject(--IndexGroup, ++learnableLight.ReadStep * READ_ITEMS_LIMIT);
                    NextCall = callLearnableLight;
                }
            }
        }

        /// <summary>
        /// Linear search by Unit. It returns the existing record so later pages merge into it, or
        /// it appends and returns a new one.
        /// </summary>
        private LearnableLight GenerateNewLearnable(int unitID)
        {
            for (int i = 0; i < learnableLights.Count; i++)
            {
                if (learnableLights[i].Unit == unitID)
                    return learnableLights[i];
            }
            LearnableLight learnableLight = new LearnableLight();
            learnableLight.Unit = unitID;
            learnableLights.Add(learnableLight);
            return learnableLight;
        }

    }

    /// <summary>
    /// Collects one processor per matching reply, for as many replies as arrive, and skips repeats
    /// of the same name and IP.
    /// </summary>
    public class GetProcessorsOnNetworkCallbackObject : CallbackObject
    {
        public override byte Header_0 { get; set; } = 0x03;
        public override byte Header_1 { get; set; }
        private List<ProcessorInfo> processorInfos;

        /// <summary>
        /// The getter returns a new list holding the same ProcessorInfo references, so callers
        /// cannot add to or remove from the internal list through it. The setter replaces the
        /// internal list outright.
        /// </summary>
        public List<ProcessorInfo> ProcessorInfos
        {
            get
            {
                List<ProcessorInfo> retVal = new List<ProcessorInfo>();
                for (int i = 0 ; i < processorInfos.Count; i++)
                {
                    retVal.Add(processorInfos[i]);
                }
                return retVal;
            }
            set
            {
                processorInfos = value;
            }
        }

        /// <summary>
        /// Lets only one ParseData(data, ipEndPoint) call at a time read or change processorInfos.
        /// </summary>
        private SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);

        public GetProcessorsOnNetworkCallbackObject() : base()
        {
            processorInfos = new List<ProcessorInfo>();
        }

        public override void ParseData(byte[] data)
        {
            base.ParseData(data);            
        }

        /// <summary>
        /// A duplicate needs both Name and IP to match. The same name at another IP is added as a
        /// separate entry.
        /// </summary>
        void AddProcessorInfo(ProcessorInfo newProcInfo)
        {
            for (int i = 0; i < processorInfos.Count; i++)
            {
                if (processorInfos[i].Name == newProcInfo.Name &&
                    processorInfos[i].IP == newProcInfo.IP)
                    return;
            }
            processorInfos.Add(newProcInfo);
        }

        public override void ParseData(byte[] data, IPEndPoint ipEndPoint)
        {
            // The finally block releases the semaphore on every exit, including the early returns
            // below.
            semaphore.Wait();
            try
            {
                base.ParseData(data, ipEndPoint);
                // Replies shorter than 15 bytes skip parsing but still reach the flag updates
                // after the finally block. Header mismatches return early and skip those updates.
                if (data.Length >= 15)
                {
                    if (!ByteArrayCompare(data, DEFAULT_HEADER, 0, 0, DEFAULT_HEADER.Length))
                    {
                        return;
                    }
                    if (data[9] != Header_0)
                    {
                        return;
                    }
                    if (data[10] != Header_1)
                    {
                        return;
                    }
                    ProcessorInfo currentProc = new ProcessorInfo();
                    // The sender's address is used first. It is overwritten at offset 62 when the
                    // reply carries the extended block.
                    currentProc.IP = ipEndPoint.Address.ToString();
                    // The name is read as a C string starting at offset 12.
                    currentProc.Name = ExtractC_StringFromByteArray(Data, 12);
                    // Extended block layout: version bytes 32–35, a 16-byte serial at 42, IP at
                    // 62, mask at 66, gateway at 70 and MAC at 74–79, so 82 bytes are required.
                    if (data.Length >= 82)
                    {
                        int pos = 32;
                        currentProc.Version = $"{data[pos]}.{data[pos + 1]}.{data[pos + 2]}.{data[pos + 3]}";

                        pos = 42;
                        currentProc.SerialNumber = ExtractC_StringFromByteArray(data, pos, 16);

                        pos = 62;
                        currentProc.IPIntValues[0] = data[pos];
                        currentProc.IPIntValues[1] = data[pos + 1];
                        currentProc.IPIntValues[2] = data[pos + 2];
                        currentProc.IPIntValues[3] = data[pos + 3];
                        currentProc.IP = $"{data[pos]}.{data[pos + 1]}.{data[pos + 2]}.{data[pos + 3]}";

                        pos += 4;
                        currentProc.MaskIntValues[0] = data[pos];
                        currentProc.MaskIntValues[1] = data[pos + 1];
                        currentProc.MaskIntValues[2] = data[pos + 2];
                        currentProc.MaskIntValues[3] = data[pos + 3];
                        currentProc.Mask = $"{data[pos]}.{data[pos + 1]}.{data[pos + 2]}.{data[pos + 3]}";

                        pos += 4;
                        currentProc.GatewayIntValues[0] = data[pos];
                        currentProc.GatewayIntValues[1] = data[pos + 1];
                        currentProc.GatewayIntValues[2] = data[pos + 2];
                        currentProc.GatewayIntValues[3] = data[pos + 3];
                        currentProc.Gateway = $"{data[pos]}.{data[pos + 1]}.{data[pos + 2]}.{data[pos + 3]}";

                        pos += 4;
                        currentProc.MacAddressIntValues[0] = data[pos];
                        currentProc.MacAddressIntValues[1] = data[pos + 1];
                        currentProc.MacAddressIntValues[2] = data[pos + 2];
                        currentProc.MacAddressIntValues[3] = data[pos + 3];
                        currentProc.MacAddressIntValues[4] = data[pos + 4];
                        currentProc.MacAddressIntValues[5] = data[pos + 5];
                        // Formats the MAC as six uppercase two-digit hex bytes joined by colons,
                        // for example 0A:1B:2C:3D:4E:5F.
                        currentProc.MacAddress = $"{data[pos]:X2}:{data[pos + 1]:X2}:{data[pos + 2]:X2}:{data[pos + 3]:X2}:{data[pos + 4]:X2}:{data[pos + 5]:X2}";
                    }
                    AddProcessorInfo(currentProc);
                }
            }
            finally
            {
                semaphore.Release();
            }
            // RetainedRequest stays true so further processors can still reply. The call counts as
            // completed once at least one processor is stored.
            RetainedRequest = true;
            if (processorInfos.Count > 0)
                CallCompleted = true;
            else
                CallCompleted = false;
        }
    }

    /// <summary>
    /// Both the int arrays and the dotted strings are filled only from extended replies. ToString
    /// gives "Name - IP".
    /// </summary>
    public class ProcessorInfo
    {
        public int[] IPIntValues { get; set; } = new int[4];
        public int[] GatewayIntValues { get; set; } = new int[4];
        public int[] MaskIntValues { get; set; } = new int[4];
        public int[] MacAddressIntValues { get; set; } = new int[6];

        public string Name { get; set; }
        public string IP { get; set; }
        public string Gateway { get; set; }
        public string Mask { get; set; }
        public string MacAddress { get; set; }

        public string Version { get; set; }
        public string SerialNumber { get; set; }

        public override string ToString()
        {
            return Name + " - " + IP;
        }
    }

    /// <summary>
    /// Both header bytes default to 0, and unlike several siblings this class does not call
    /// base.ParseData. The first valid reply completes the call, with no follow-up.
    /// </summary>
    public class IdentifyModuleBySerialNumberCallbackObject : CallbackObject
    {
        public override byte Header_0 { get; set; }

        public override byte Header_1 { get; set; }

        public IdentifyModuleBySerialNumberCallbackObject() : base() { }

        public override void ParseData(byte[] data, IPEndPoint ipEndPoint)
        {
            if (data != null)
            {
                if (data.Length < 12)
                    return;
                if (!ByteArrayCompare(data, DEFAULT_HEADER, 0, 0, DEFAULT_HEADER.Length))
                    return;
                if (data[9] != Header_0)
                    return;
                if (data[10] != Header_1)
                    return;
                RetainedRequest = false;
                CallCompleted = true;
            }
        }
    }

    /// <summary>
    /// Reads a download address and size, then chains a request for slice 0. The slice's callback
    /// receives isHeaderRead and Addr.
    /// </summary>
    public class PrepareDownloadProjectFromProcessorCallbackObject : CallbackObject
    {
        public override byte Header_0 { get; set; } = 10;

        public override byte Header_1 { get; set; } = 3;

        /// <summary>
        /// The parameterless constructor leaves this false.
        /// </summary>
        bool isHeaderRead;

        public PrepareDownloadProjectFromProcessorCallbackObject(bool IsHeaderRead) : base() 
        { 
            this.isHeaderRead = IsHeaderRead;
        }

        public PrepareDownloadProjectFromProcessorCallbackObject() : base() { }

        public int Addr { get; set; }
        public int Size { get; set; }

        public override void ParseData(byte[] data, IPEndPoint  ipEndPoint)
        {
            base.ParseData(data, ipEndPoint);
            if (data != null)
            {
                if (!ByteArrayCompare(data, DEFAULT_HEADER, 0, 0, DEFAULT_HEADER.Length))
                    return;
                if (data[9] != Header_0)
                    return;
                if (data[10] != Header_1)
                    return;
                if (data.Length < 17)
                    return;

                // Both values are little-endian 16-bit. For example, data[13] = 0x00 and data[14]
                // = 0x10 give 4096.
                Addr = data[13] + (data[14] << 8);
                Size = data[15] + (data[16] << 8);

                CallCompleted = true;
                RetainedRequest = false;
                HasNextCall = true;
                NextCall = new GetDownloadPackageSliceCallObject(0, true, new GetDownloadPackgeSliceCallbackObject(isHeaderRead, Addr));
            }
        }
    }

    /// <summary>
    /// Completes the call on the first reply that matches the header and command bytes. It sets no
    /// follow-up call.
    /// </summary>
    public class RestartNetworkCallbackObject : CallbackObject
    {
        public override byte Header_0 { get; set; } = 1;

        public override byte Header_1 { get; set; } = 7;

        public RestartNetworkCallbackObject() : base() { }

        public override void ParseData(byte[] data, IPEndPoint ipEndPoint)
        {
            if (data != null)
            {
                if (data.Length < 12)
                    return;
                if (!ByteArrayCompare(data, DEFAULT_HEADER, 0, 0, DEFAULT_HEADER.Length))
                    return;
                if (data[9] != Header_0)
                    return;
                if (data[10] != Header_1)
                    return;
                RetainedRequest = false;
                CallCompleted = true;
            }
        }
    }

    /// <summary>
    /// Same completion rule as RestartNetworkCallbackObject, with command bytes 0xCF and 1.
    /// </summary>
    public class StartRandomSearchCallbackObject : CallbackObject
    {
        public override byte Header_0 { get; set; } = 0xCF;

        public override byte Header_1 { get; set; } = 1;

        public StartRandomSearchCallbackObject() : base() { }

        public override void ParseData(byte[] data, IPEndPoint ipEndPoint)
        {
            if (data != null)
            {
                if (data.Length < 12)
                    return;
                if (!ByteArrayCompare(data, DEFAULT_HEADER, 0, 0, DEFAULT_HEADER.Length))
                    return;
                if (data[9] != Header_0)
                    return;
                if (data[10] != Header_1)
                    return;
                RetainedRequest = false;
                CallCompleted = true;
            }
        }
    }
}
