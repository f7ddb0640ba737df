using System;

namespace DalneTec.Common
{
    /// <summary>
    /// Identifies a tag by the device that owns it and the tag's name. The string form is
    /// DeviceName_TagName, the same as a logged DataTag's TagId, and is split again at the first '_'.
    /// </summary>
    public class TagId : IEquatable<TagId>
    {
        private const char Separator = '_';

        public TagId(string deviceName, string tagName)
        {
            DeviceName = deviceName;
            TagName = tagName;
        }

        public string DeviceName { get; }

        public string TagName { get; }

        public string TagID => ToString();

        public static TagId TagIdFromString(string deviceName, string tagName) => new TagId(deviceName, tagName);

        public static TagId TagIdFromString(string tagId)
        {
            var index = tagId.IndexOf(Separator);
            return index < 0
                ? new TagId(string.Empty, tagId)
                : new TagId(tagId.Substring(0, index), tagId.Substring(index + 1));
        }

        public override string ToString() => DeviceName + Separator + TagName;

        public bool Equals(TagId other) =>
            other is not null && DeviceName == other.DeviceName && TagName == other.TagName;

        public override bool Equals(object obj) => Equals(obj as TagId);

        public override int GetHashCode() => HashCode.Combine(DeviceName, TagName);

        public static bool operator ==(TagId left, TagId right) => left?.Equals(right) ?? right is null;

        public static bool operator !=(TagId left, TagId right) => !(left == right);
    }
}
