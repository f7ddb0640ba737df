/*
 * Wraps a Tag for display in the tag list. Its id parts, data type, access level, min and max
 * values and expression flag are read-only properties read straight from the wrapped tag. It also
 * holds a settable PairViewModel, which BrowseTagsViewModel assigns.
 */
using System;
using DalneTec.Common;
using DalneTec.Devices.Api.IO;
using DalneTec.Tags;
using Prism.Mvvm;

namespace DalneTec.UI.Wpf.ViewModels.IOManager
{
    public class TagViewModel : BindableBase
    {
        #region Variables
        private readonly Tag _tag;
        private PairViewModel _pair;
        #endregion

        #region Constructor
        /// <summary>
        /// The tag must not be null, because every property except Pair, IsPaired and PairName
        /// dereferences it.
        /// </summary>
        public TagViewModel(Tag tag)
        {
            _tag = tag;
        }
        #endregion

        #region Properties
        public Type DataType
        {
            get { return _tag.DataType; }
        }

        public TagAccess Access
        {
            get { return _tag.AccessLevel; }
        }

        public TagId Id
        {
            get { return _tag.Id; }
        }

        public string DeviceName
        {
            get { return _tag.Id.DeviceName; }
        }

        public string TagName
        {
            get { return _tag.Id.TagName; }
        }

        public string MinValue
        {
            // Min and max are read as strings through GetMinValue<string> and GetMaxValue<string>,
            // whatever the tag's data type.
            get { return _tag.GetMinValue<string>(); }
        }

        public string MaxValue
        {
            get { return _tag.GetMaxValue<string>(); }
        }

        public bool ExpressionTag
        {
            get { return _tag.IsExpressionTag; }
        }

        public PairViewModel Pair
        {
            get { return _pair; }
            set
            {
                // IsPaired and PairName are derived from Pair, so they are announced with it.
                // Assigning null clears both.
                _pair = value;
                RaisePropertyChanged(nameof(Pair));
                RaisePropertyChanged(nameof(IsPaired));
                RaisePropertyChanged(nameof(PairName));
            }
        }

        public bool IsPaired
        {
            get { return Pair != null; }
        }

        public string PairName
        {
            // Returns an empty string when the tag is unpaired.
            get { return Pair?.InterfaceAndChannelString ?? ""; }
        }
        #endregion
    }
}
