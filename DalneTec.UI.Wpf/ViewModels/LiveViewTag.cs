/*
 * One live grid row: a TagId fixed at construction, with DeviceName and TagName read straight from
 * it, plus TagValue and DisplayName texts whose setters raise change notifications.
 */
using DalneTec.Common;

using Prism.Mvvm;

namespace DalneTec.UI.Wpf.ViewModels
{
    public class LiveViewTag : BindableBase
    {
        public LiveViewTag( TagId tagId )
        {
            TagId = tagId;
        }

        private string _tagValue;
        public string TagValue
        {
            get { return _tagValue; }
            set
            { 
                _tagValue = value; 
                RaisePropertyChanged( "TagValue" );
            }
        }

        public string DeviceName
        {
            get { return TagId.DeviceName; }
        }

        public string TagName
        {
            get { return TagId.TagName; }
        }

        /// <summary>
        /// Set only by the constructor, so a row's device and tag names never change.
        /// </summary>
        public TagId TagId { get; private set; }

        private string _displayName;
        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                _displayName = value;
                RaisePropertyChanged( "DisplayName" );
            }
        }
    }
}
