using System.Collections.ObjectModel;

namespace DalneTec.DALTATO.Common
{
  /// <summary>
  /// The tags a device publishes, as stored in its tags XML file.
  /// </summary>
  public class TagConfiguration : EntityBase<TagConfiguration>
  {
    public ObservableCollection<TagType> Tag { get; set; } = new ObservableCollection<TagType>();
  }
}
