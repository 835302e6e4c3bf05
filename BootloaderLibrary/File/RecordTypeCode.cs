namespace BootloaderLibrary.File {
    /// <summary>
    /// Intel HEX record types that the loader handles.
    /// </summary>
    public static class RecordTypeCode {
        public const byte Data = 0x00;
        public const byte ExtendedSegmentAddress = 0x02;
        public const byte ExtendedLinearAddress = 0x04;
    }
}
