namespace DalneTec.Common.Roi
{
    /// <summary>
    /// A point marked on a profile: the flat index of its pixel, or -1 while unset.
    /// </summary>
    public class ProfileMarker
    {
        public string Name { get; set; }

        public int Value { get; set; } = -1;
    }
}
