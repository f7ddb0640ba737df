/*
 * Modes of the slag settings window: open, save or edit.
 */
namespace DalneTec.Common.Enumerations;

public enum SlagSettingsWindowMode
{
    FileOpen,
    FileSave,
    EditSetting,
};
