using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DalneTec.Common.Settings
{
    /// <summary>
    /// One row of a user data query: the tag it reads (a TagId string), the bracket and the
    /// operator joining it to the next row.
    /// </summary>
    public class QueryExpression : INotifyPropertyChanged
    {
        private int _index;
        private string _selectedTag;
        private string _braceOperator;
        private string _conditionalOperator;

        public QueryExpression()
        {
        }

        public QueryExpression(int index)
        {
            _index = index;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public int Index { get => _index; set => Set(ref _index, value); }
        public string SelectedTag { get => _selectedTag; set => Set(ref _selectedTag, value); }
        public string BraceOperator { get => _braceOperator; set => Set(ref _braceOperator, value); }
        public string ConditionalOperator { get => _conditionalOperator; set => Set(ref _conditionalOperator, value); }

        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
