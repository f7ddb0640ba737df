using System.Collections.ObjectModel;
using DalneTec.Common.Enumerations;

namespace DalneTec.Common.Settings
{
    /// <summary>
    /// A tag the user defines: its name (under the device "UserData"), its type and, for a query or
    /// an expression, the rows and text that give its value.
    /// </summary>
    public class UserDataItem
    {
        public const string DeviceName = "UserData";

        public string Name { get; set; }
        public TypeOfTag TagType { get; set; }
        public string SelectedBoolType { get; set; }
        public string QueryExpressionString { get; set; }
        public ObservableCollection<QueryExpression> QueryExpressions { get; set; } = new ObservableCollection<QueryExpression>();
        public bool TemperatureTag { get; set; }
        public string Units { get; set; }

        public TagId TagId => new TagId(DeviceName, Name);
    }
}
