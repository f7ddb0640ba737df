using DalneTec.Common;
using DalneTec.Common.Delegates;
using DalneTec.Common.Enumerations;
using System;

namespace DalneTec.Tags
{
    /// <summary>
    /// Tag creator.
    /// </summary>
    public class TagCreator
    {
        /// <summary>
        /// Every tag made or updated here goes into this one store.
        /// </summary>
        private TagStore _tagStore;

        /// <summary>
        /// Creates a new tag creator.
        /// </summary>
        /// <param name="tagStore">Tag store where tags shall be created.</param>
        public TagCreator(TagStore tagStore)
        {
            // All tags added through this creator go into this store.
            _tagStore = tagStore;
        }

        /// <summary>
        /// Adds a boolean tag.
        /// </summary>
        /// <param name="id">Tag id.</param>
        /// <param name="description">Description of tag.</param>
        /// <param name="value">Current value.</param>
        /// <param name="minValue">Minimum value.</param>
        /// <param name="maxValue">Maximum value.</param>
        /// <param name="access">Read, write or read/write.</param>
        /// <param name="writeDelegate">The reference to the method to call when tag value is written.</param>
        /// <param name="statusType">Current status of tag (eg. configuration, data, etc.)</param>
        /// <param name="opcVisible">Whether tag should be visible on opc server or not.</param>
        /// <param name="loggingVisible">Whether tag should be visible on the logging screen or not.</param>
        /// <param name="isSelectableOnUI">Whether tag should be visible on main screen for selection checkbox. e.g. P2, B1, etc.</param>
        /// <returns>The created tag.</returns>
        public Tag AddTag(TagId id, string description, bool value, bool minValue, bool maxValue, TagAccess access, TagDataWriteDelegate<bool> writeDelegate, TagStatus statusType, bool opcVisible, bool loggingVisible, bool isSelectableOnUI = false)
        {
            // taguserlevel is customer because of setting tag for writing over plc
            var newTag = new Tag(id, description, typeof(bool), value, minValue, maxValue, TagState.Good, access, TagUserLevel.Customer, statusType, opcVisible, loggingVisible, isSelectableOnUi: isSelectableOnUI);
            // The delegate is attached after construction and before the tag enters the store, so
            // the first update through the store can already forward to the device.
            newTag.TagWriteDelegateBool = writeDelegate;
            _tagStore.AddTag(newTag);
            return newTag;
        }

        /// <summary>
        /// Adds a integer tag.
        /// </summary>
        /// <param name="id">Tag id.</param>
        /// <param name="description">Description of tag.</param>
        /// <param name="value">Current value.</param>
        /// <param name="minValue">Minimum value.</param>
        /// <param name="maxValue">Maximum value.</param>
        /// <param name="access">Read, write or read/write.</param>
        /// <param name="writeDelegate">The reference to the method to call when tag value is written.</param>
        /// <param name="statusType">Current status of tag (eg. configuration, data, etc.)</param>
        /// <param name="opcVisible">Whether tag should be visible on opc server or not.</param>
        /// <param name="loggingVisible">Whether tag should be visible on the logging screen or not.</param>
        /// <returns>The created tag.</returns>
        public Tag AddTag(TagId id, string description, int value, int minValue, int maxValue, TagAccess access, TagDataWriteDelegate<int> writeDelegate, TagStatus statusType, bool opcVisible, bool loggingVisible)
        {
            // taguserlevel is customer because of setting tag for writing over plc
            var newTag = new Tag(id, description, typeof(int), value, minValue, maxValue, TagState.Good, access, TagUserLevel.Customer, statusType, opcVisible, loggingVisible);
            // Same pattern as the bool overload: delegate set first, then the tag is stored.
            newTag.TagWriteDelegateInt = writeDelegate;
            _tagStore.AddTag(newTag);
            return newTag;
        }

        /// <summary>
        /// Adds a short tag.
        /// </summary>
        /// <param name="id">Tag id.</param>
        /// <param name="description">Description of tag.</param>
        /// <param name="value">Current value.</param>
        /// <param name="minValue">Minimum value.</param>
        /// <param name="maxValue">Maximum value.</param>
        /// <param name="access">Read, write or read/write.</param>
        /// <param name="writeDelegate">The reference to the method to call when tag value is written.</param>
        /// <param name="statusType">Current status of tag (eg. configuration, data, etc.)</param>
        /// <param name="opcVisible">Whether tag should be visible on opc server or not.</param>
        /// <param name="loggingVisible">Whether tag should be visible on the logging screen or not.</param>
        /// <returns>The created tag.</returns>
        public Tag AddTag(TagId id, string description, short value, short minValue, short maxValue, TagAccess access, TagDataWriteDelegate<short> writeDelegate, TagStatus statusType, bool opcVisible, bool loggingVisible)
        {
            // All typed overloads start the tag as Good with the Customer user level.
            var newTag = new Tag(id, description, typeof(short), value, minValue, maxValue, TagState.Good, access, TagUserLevel.Customer, statusType, opcVisible, loggingVisible);
            newTag.TagWriteDelegateShort = writeDelegate;
            _tagStore.AddTag(newTag);
            return newTag;
        }

        /// <summary>
        /// Adds a double tag.
        /// </summary>
        /// <param name="id">Tag id.</param>
        /// <param name="description">Description of tag.</param>
        /// <param name="value">Current value.</param>
        /// <param name="minValue">Minimum value.</param>
        /// <param name="maxValue">Maximum value.</param>
        /// <param name="access">Read, write or read/write.</param>
        /// <param name="writeDelegate">The reference to the method to call when tag value is written.</param>
        /// <param name="statusType">Current status of tag (eg. configuration, data, etc.)</param>
        /// <param name="opcVisible">Whether tag should be visible on opc server or not.</param>
        /// <param name="loggingVisible">Whether tag should be visible on the logging screen or not.</param>
        /// <param name="dataPairVisible">Whether tag can be used to pair it to another tag for example for available sources for expressions. </param>
        /// <returns>The created tag.</returns>
        public Tag AddTag(TagId id, string description, double value, double minValue, double maxValue, TagAccess access, TagDataWriteDelegate<double> writeDelegate, TagStatus statusType, bool opcVisible, bool loggingVisible, bool dataPairVisible = true)
        {
            // Only this typed overload passes the data-pair flag on; the others keep the
            // constructor default of true.
            var newTag = new Tag(id, description, typeof(double), value, minValue, maxValue, TagState.Good, access, TagUserLevel.Customer, statusType, opcVisible, loggingVisible, dataPairVisible);
            newTag.TagWriteDelegateDouble = writeDelegate;
            _tagStore.AddTag(newTag);
            return newTag;
        }

        /// <summary>
        /// Adds a string tag.
        /// </summary>
        /// <param name="id">Tag id.</param>
        /// <param name="description">Description of tag.</param>
        /// <param name="value">Current value.</param>
        /// <param name="minValue">Minimum value.</param>
        /// <param name="maxValue">Maximum value.</param>
        /// <param name="access">Read, write or read/write.</param>
        /// <param name="writeDelegate">The reference to the method to call when tag value is written.</param>
        /// <param name="statusType">Current status of tag (eg. configuration, data, etc.)</param>
        /// <param name="opcVisible">Whether tag should be visible on opc server or not.</param>
        /// <param name="loggingVisible">Whether tag should be visible on the logging screen or not.</param>
        /// <returns>The created tag.</returns>
        public Tag AddTag(TagId id, string description, string value, string minValue, string maxValue, TagAccess access, TagDataWriteDelegate<string> writeDelegate, TagStatus statusType, bool opcVisible, bool loggingVisible)
        {
            var newTag = new Tag(id, description, typeof(string), value, minValue, maxValue, TagState.Good, access, TagUserLevel.Customer, statusType, opcVisible, loggingVisible);
            newTag.TagWriteDelegateString = writeDelegate;
            _tagStore.AddTag(newTag);
            return newTag;
        }

        public Tag AddTag(TagId id, string description, TimedDouble value, TimedDouble minValue, TimedDouble maxValue, TagAccess access, TagStatus statusType, bool opcVisible, TagDataContext dataContext = TagDataContext.SelectFromUIAndAlarm, TagDataWriteDelegate<double> writeDelegate = null)
        {
            // TimedDouble tags are always logging visible and data-pair visible; the write
            // delegate is optional and may stay null.
            var newTag = new Tag(id, description, typeof(TimedDouble), value, minValue, maxValue, TagState.Good,
                access, TagUserLevel.Customer, statusType, opcVisible, true, true, dataContext);
            newTag.TagWriteDelegateDouble = writeDelegate;
            _tagStore.AddTag(newTag);
            return newTag;
        }

        /// <summary>
        /// Collection tags are always logging visible and OPC visibility follows opcVisible; this
        /// overload sets no write delegate.
        /// </summary>
        public Tag AddTag(TagId id, string description, TimedDoubleCollection value, TimedDoubleCollection minValue, TimedDoubleCollection maxValue, TagAccess access, TagStatus statusType, bool opcVisible)
        {
            // A collection tag has no write delegate, so SetValue never forwards it to a device.
            var newTag = new Tag(id, description, typeof(TimedDoubleCollection), value, minValue, maxValue, TagState.Good, access, TagUserLevel.Customer, statusType, opcVisible, true);
            _tagStore.AddTag(newTag);
            return newTag;
        }

        public Tag AddTag(TagId id, string description, object value, object minValue, object maxValue, TagAccess access,
            TagStatus statusType, bool opcVisible, bool loggingVisible, bool isSelectableOnUI = false, TagDataContext dataContext = TagDataContext.SelectFromUIAndAlarm, bool isExpressionTag = false)
        {
            // The data type comes from the runtime type of value, so a null value throws here
            // before the tag reaches the store.
            var newTag = new Tag(id, description, value.GetType(), value, minValue, maxValue, TagState.Good, access,
                TagUserLevel.Customer, statusType, opcVisible, loggingVisible, isSelectableOnUi: isSelectableOnUI, tagDataContext: dataContext, isExpressionTag: isExpressionTag);
            _tagStore.AddTag(newTag);
            return newTag;
        }

        /// <summary>
        /// Updates the value of a tag existing tag.
        /// </summary>
        /// <param name="id">Id of tag to update.</param>
        /// <param name="value">New value.</param>
        public void UpdateTag(TagId id, object value)
        {
            try
            {
                // The store logs and swallows its own failures; this catch only adds a second log
                // entry for anything that still escapes.
                _tagStore.UpdateTag(id, value);
            }
            catch(Exception ex)
            {
               // Builds its message with value.ToString(), so a null value throws a second time
               // inside the catch.
               ErrorLogService.Error(GetType(), $@"Error in updating tag with the id : {id} and value : {value.ToString()}", ex, @"UpdateTag");
            }
        }

        /// <summary>
        /// Updates the value of a tag existing tag.
        /// </summary>
        /// <param name="id">Id of tag to update.</param>
        /// <param name="value">New value.</param>
        public void UpdateTag(TagId id, bool value)
        {
            try
            {
                _tagStore.UpdateTag(id, value);
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), $@"Error in updating tag with the id : {id} and value : {value.ToString()}", ex, @"UpdateTag");
            }
        }

        /// <summary>
        /// Updates the value of a tag existing tag.
        /// </summary>
        /// <param name="id">Id of tag to update.</param>
        /// <param name="value">New value.</param>
        public void UpdateTag(TagId id, int value)
        {
            try
            {
                _tagStore.UpdateTag(id, value);
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), $@"Error in updating tag with the id : {id} and value : {value.ToString()}", ex, @"UpdateTag");
            }
        }

        /// <summary>
        /// Updates the value of a tag existing tag.
        /// </summary>
        /// <param name="id">Id of tag to update.</param>
        /// <param name="value">New value.</param>
        public void UpdateTag(TagId id, short value)
        {
            try
            {
                _tagStore.UpdateTag(id, value);
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), $@"Error in updating tag with the id : {id} and value : {value.ToString()}", ex, @"UpdateTag");
            }
        }

        /// <summary>
        /// Updates the value of a tag existing tag.
        /// </summary>
        /// <param name="id">Id of tag to update.</param>
        /// <param name="value">New value.</param>
        public void UpdateTag(TagId id, double value)
        {
            try
            {
                _tagStore.UpdateTag(id, value);
            }
            catch(Exception)
            {
                // This overload and the DateTime, TimedDouble and collection ones log without
                // passing the exception object.
                ErrorLogService.Error(GetType(), $@"Error in updating tag with the id : {id} and value : {value.ToString()}", @"UpdateTag");
            }
        }

        public void UpdateTag(TagId id, DateTime value)
        {
            try
            {
                _tagStore.UpdateTag(id, value);
            }
            catch (Exception)
            {
                ErrorLogService.Error(GetType(), $@"Error in updating tag with the id : {id} and value : {value.ToString()}", @"UpdateTag");
            }
        }

        public void UpdateTag(TagId id, TimedDouble value)
        {
            try
            {
                _tagStore.UpdateTag(id, value);
            }
            catch (Exception)
            {
                ErrorLogService.Error(GetType(), $@"Error in updating tag with the id : {id} and value : {value.ToString()}", @"UpdateTag");
            }
        }

        public void UpdateTag(TagId id, TimedDoubleCollection value)
        {
            try
            {
                _tagStore.UpdateTag(id, value);
            }
            catch (Exception)
            {
                ErrorLogService.Error(GetType(), $@"Error in updating tag with the id : {id} and value : {value.ToString()}", @"UpdateTag");
            }
        }

        /// <summary>
        /// Updates the value of a tag existing tag.
        /// </summary>
        /// <param name="id">Id of tag to update.</param>
        /// <param name="value">New value.</param>
        public void UpdateTag(TagId id, string value)
        {
            try
            {
                _tagStore.UpdateTag(id, value);
            }
            catch(Exception ex)
            {
                ErrorLogService.Error(GetType(), $@"Error in updating tag with the id : {id} and value : {value.ToString()}", ex, @"UpdateTag");
            }
        }

        // Removes the Tag from the tag store.
        public void RemoveTag(TagId id)
        {
            // Write delegates are cleared before removal so the tag stops writing to its device
            // even if the store removal logs an error.
            Tag tag = _tagStore.GetTag(id);
            if (tag != null)
            {
                tag.UnRegisterWriteDelegate();
            }

            _tagStore.RemoveTag(id);
        }
    }

}
