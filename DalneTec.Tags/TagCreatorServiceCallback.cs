/*
 * Routes values pushed by a tag server to registered write delegates. Dictionaries, one per value
 * type and keyed by TagId, hold TagCreatorMetadata entries that other code fills through the
 * internal properties. SetTagValue parses the id, picks the dictionary whose type name matches
 * dataType, converts the value and calls that entry's delegate. When no typed entry matches, it
 * falls back to a user-data string delegate; otherwise the value is dropped. NotifyTagValue throws
 * NotSupportedException and KeepAlive does nothing.
 */
using DalneTec.Common;
using DalneTec.DALTATO.Common;
using System;
using System.Collections.Generic;

namespace DalneTec.Tags
{
    /// <summary>
    /// Holds a tag id and one of two delegate kinds. Each constructor sets only one of them, so the
    /// other stays null.
    /// </summary>
    class TagCreatorMetadata<T>
    {
        TagId _id;

        TagDataWriteDelegate<T> _writeDelegate;
        UserDataTagDataWriteDelegate _userdatawriteDelegate;


        public TagId Id
        {
            get { return _id; }
            set { _id = value; }
        }
        public TagDataWriteDelegate<T> WriteDelegate
        {
            get { return _writeDelegate; }
            set { _writeDelegate = value; }
        }


        public UserDataTagDataWriteDelegate UserDataWriteDelegate
        {
            get { return _userdatawriteDelegate; }
            set { _userdatawriteDelegate = value; }
        }


        /// <summary>
        /// Typed entry; SetTagValue calls WriteDelegate with the converted value.
        /// </summary>
        public TagCreatorMetadata(TagId id, TagDataWriteDelegate<T> writeDelegate)
        {
            _id = id;
            _writeDelegate = writeDelegate;
        }

        /// <summary>
        /// User-data entry; SetTagValue calls it with the tag id string and the value as a string.
        /// </summary>
        public TagCreatorMetadata(TagId id, UserDataTagDataWriteDelegate userdatawriteDelegate)
        {
            _id = id;
            _userdatawriteDelegate = userdatawriteDelegate;
        }
    }

    public class TagCreatorServiceCallback : ITagServerCallback
    {
        Dictionary<TagId, TagCreatorMetadata<double>> _doubleMetaDataList;
        Dictionary<TagId, TagCreatorMetadata<string>> _stringMetaDataList;
        Dictionary<TagId, TagCreatorMetadata<bool>> _boolMetaDataList;
        Dictionary<TagId, TagCreatorMetadata<short>> _shortMetaDataList;
        Dictionary<TagId, TagCreatorMetadata<int>> _intMetaDataList;
        /// <summary>
        /// Consulted only when no typed dictionary handled the call.
        /// </summary>
        Dictionary<TagId, TagCreatorMetadata<string>> _stringUserDataMetaDataList;

        /// <summary>
        /// The internal setters let callers replace a whole dictionary, which the checks in
        /// SetTagValue then read.
        /// </summary>
        internal Dictionary<TagId, TagCreatorMetadata<string>> StringMetaDataList
        {
            get { return _stringMetaDataList; }
            set { _stringMetaDataList = value; }
        }

        internal Dictionary<TagId, TagCreatorMetadata<double>> DoubleMetaDataList
        {
            get { return _doubleMetaDataList; }
            set { _doubleMetaDataList = value; }
        }

        internal Dictionary<TagId, TagCreatorMetadata<bool>> BoolMetaDataList
        {
            get { return _boolMetaDataList; }
            set { _boolMetaDataList = value; }
        }

        internal Dictionary<TagId, TagCreatorMetadata<short>> ShortMetaDataList
        {
            get { return _shortMetaDataList; }
            set { _shortMetaDataList = value; }
        }

        internal Dictionary<TagId, TagCreatorMetadata<int>> IntMetaDataList
        {
            get { return _intMetaDataList; }
            set { _intMetaDataList = value; }
        }

        internal Dictionary<TagId, TagCreatorMetadata<string>> UserDataStringMetaDataList
        {
            get { return _stringUserDataMetaDataList; }
            set { _stringUserDataMetaDataList = value; }
        }

        public TagCreatorServiceCallback()
        {
            _doubleMetaDataList = new Dictionary<TagId, TagCreatorMetadata<double>>();
            _stringMetaDataList = new Dictionary<TagId, TagCreatorMetadata<string>>();
            _boolMetaDataList = new Dictionary<TagId, TagCreatorMetadata<bool>>();
            _shortMetaDataList = new Dictionary<TagId, TagCreatorMetadata<short>>();
            _intMetaDataList = new Dictionary<TagId, TagCreatorMetadata<int>>();
            _stringUserDataMetaDataList = new Dictionary<TagId, TagCreatorMetadata<string>>();
        }


        public void NotifyTagValue(string tagId, string value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// dataType is compared with full CLR type names. For example, ("id", 3, "System.Int32")
        /// reaches the int dictionary and calls its delegate with Convert.ToInt32(3).
        /// </summary>
        public void SetTagValue(string strTagId, object value, string dataType)
        {
            // Parsed outside the try block, so an exception from parsing reaches the caller.
            TagId tagid = TagId.TagIdFromString(strTagId);

            // Conversion errors and exceptions thrown by delegates are caught here and go no
            // further.
            try
            {
                // The type name and the registration must both match. A tag that is only in the
                // double dictionary but arrives as "System.Int32" falls through to the user-data
                // check.
                if (dataType == typeof(Double).ToString() && _doubleMetaDataList.ContainsKey(tagid) && _doubleMetaDataList[tagid].WriteDelegate != null)
                    _doubleMetaDataList[tagid].WriteDelegate(Convert.ToDouble(value));
                else if (dataType == typeof(String).ToString() && _stringMetaDataList.ContainsKey(tagid) && _stringMetaDataList[tagid].WriteDelegate != null)
                    _stringMetaDataList[tagid].WriteDelegate(value.ToString());
                else if (dataType == typeof(Int16).ToString() && _shortMetaDataList.ContainsKey(tagid) && _shortMetaDataList[tagid].WriteDelegate != null)
                    _shortMetaDataList[tagid].WriteDelegate(Convert.ToInt16(value));
                else if (dataType == typeof(Boolean).ToString() && _boolMetaDataList.ContainsKey(tagid) && _boolMetaDataList[tagid].WriteDelegate != null)
                    _boolMetaDataList[tagid].WriteDelegate(Convert.ToBoolean(value));
                else if (dataType == typeof(Int32).ToString() && _intMetaDataList.ContainsKey(tagid) && _intMetaDataList[tagid].WriteDelegate != null)
                    _intMetaDataList[tagid].WriteDelegate(Convert.ToInt32(value));
                else
                {
                    // Reached for unknown type names and for typed tags without a delegate. The
                    // value is passed on as a string, together with the re-formatted tag id.
                    if (_stringUserDataMetaDataList.ContainsKey(tagid) && _stringUserDataMetaDataList[tagid].UserDataWriteDelegate != null)
                        _stringUserDataMetaDataList[tagid].UserDataWriteDelegate(tagid.ToString(), value.ToString());
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Does nothing; the call returns right away.
        /// </summary>
        public void KeepAlive()
        {
        }
    }
}
