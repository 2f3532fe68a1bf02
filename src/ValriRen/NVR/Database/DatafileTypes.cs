namespace ValriRen.NVR.Database
{
    /// <summary>
    /// Kind of a data file; stored as one byte in the index and as one digit in a V2 file name.
    /// </summary>
    public enum DatafileTypes : byte
    {
        Placeholder = 0,
        Video = 1,
        Other = 2,
        Picture = 3,
        Sound = 4,
        IMAGE_STATIC = 5
    }

    /// <summary>
    /// Codec numbers held in DatafileInfo.Codec.
    /// </summary>
    public static class DatafileCodecs
    {
        public const byte MPEG4 = 0;
    }
}
