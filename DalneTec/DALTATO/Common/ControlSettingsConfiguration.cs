namespace DalneTec.DALTATO.Common
{
  /// <summary>
  /// A display control's settings as stored in its settings XML file.
  /// </summary>
  public class ControlSettingsConfiguration : EntityBase<ControlSettingsConfiguration>
  {
  }
}
