namespace HsTransferProtocolLibrary.Packages
{
    public static class Defines
    {
        /// <summary>
        /// Size of a fast-load image buffer: 512 KiB.
        /// </summary>
        public const int FASTLOAD_IMAGE_SIZE = 524288;

        /// <summary>
        /// Bytes 0 to 9 of the image header, as StartUploadImageHeader writes them.
        /// </summary>
        public const int FASTLOAD_HEADER_SIZE = 10;

        /// <summary>
        /// Bytes 0 to 29 of a device record, as FastLoadObject.StartRecord writes them.
        /// </summary>
        public const int FASTLOAD_DEVICE_HEADER_SIZE = 30;
    }
}
