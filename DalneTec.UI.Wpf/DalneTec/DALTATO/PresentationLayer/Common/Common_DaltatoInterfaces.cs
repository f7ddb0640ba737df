using System;
using System.Collections.Generic;
using System.Windows;

namespace DalneTec.DALTATO.PresentationLayer.Common
{
    #region IDaltatoObject

    /// <summary>
    /// Objects exposing a name that can be read and changed.
    /// </summary>
    public interface IDaltatoObject
    {
        /// <summary>
        /// Gets or sets the name of an object.
        /// </summary>
        string Name { get; set; }
    }

    #endregion

    #region IDaltatoToolboxItem

    /// <summary>
    /// Header, type and image source shown for an item in a toolbox.
    /// </summary>
    public interface IDaltatoToolboxItem
    {
        /// <summary>
        /// Gets or sets the Toolbox Item header.
        /// </summary>
        string ToolboxItemHeader { get; set; }

        /// <summary>
        /// Gets or sets the Toolbox Item type.
        /// </summary>
        string ToolboxItemType { get; set; }

        /// <summary>
        /// Gets or sets the Toolbox Item source.
        /// </summary>
        string ToolboxImageSource { get; set; }
    }

    #endregion

    #region DaltatoObjectVisibilityType

    /// <summary>
    /// Visibility type for the DALTATO Objects and DALTATO Control objects.
    /// </summary>
    public enum DaltatoObjectVisibilityType
    {
        /// <summary>
        /// The default value.
        /// </summary>
        Visual,

        /// <summary>
        /// This object/control doesn't have a visualization, designed to perform DALTATO system task.
        /// </summary>
        NonVisual,
    }

    #endregion

    #region DaltatoButtonMode

    /// <summary>
    /// Role of a button; Default marks no special behaviour.
    /// </summary>
    public enum DaltatoButtonMode
    {
        Default,
        Navigation,
        Apply,
        Cancel
    }

    #endregion

    #region Log tag status type

    public enum LogTagStatusTypeEnum
    {
        /// <summary>
        /// Each member takes its display text from a resource key, so renaming a member leaves its
        /// shown text unchanged but renaming the key breaks the lookup.
        /// </summary>
        [DalneTec.DALTATO.Common.LocalizableDescriptionAttribute("LogTagStatusType_StatusTag", typeof(DalneTec.UI.Wpf.Resources.PresentationLayerCommonStrings))]
        StatusTag,
        [DalneTec.DALTATO.Common.LocalizableDescriptionAttribute("LogTagStatusType_DataTag", typeof(DalneTec.UI.Wpf.Resources.PresentationLayerCommonStrings))]
        DataTag,
        [DalneTec.DALTATO.Common.LocalizableDescriptionAttribute("LogTagStatusType_CachedTag", typeof(DalneTec.UI.Wpf.Resources.PresentationLayerCommonStrings))]
        CachedTag
    }

    #endregion

    #region Log full action type

    public enum LogFullActionTypeEnum
    {
        /// <summary>
        /// Action taken when a log is full: keep the old data by archiving it, or write over it.
        /// </summary>
        [DalneTec.DALTATO.Common.LocalizableDescriptionAttribute("LogFullActionType_Archive", typeof(DalneTec.UI.Wpf.Resources.PresentationLayerCommonStrings))]
        Archive,
        [DalneTec.DALTATO.Common.LocalizableDescriptionAttribute("LogFullActionType_Overwrite", typeof(DalneTec.UI.Wpf.Resources.PresentationLayerCommonStrings))]
        Overwrite
    }

    #endregion

    #region Events

    /// <summary>
    /// Receives tag values keyed by tag name.
    /// </summary>
    public delegate void ControlTagValueSetEventHandler(Dictionary<String, String> TagValues);

    #endregion

    #region DALTATOLoginUserNameChangedEventHandler

    /// <summary>
    /// Raised with the new name when the logged-in user changes.
    /// </summary>
    public delegate void DALTATOLoginUserNameChangedEventHandler(string userName);

    #endregion
}
