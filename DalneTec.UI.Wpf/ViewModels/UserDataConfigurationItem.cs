/*
 * A list row that copies a UserDataItem's fields for display and keeps a reference to the item
 * itself. The Edit and Delete commands call the owner's callbacks with this row. That lets the
 * owning view model find the row in its list and rebuild the item from it.
 */
using DalneTec.Common.Settings;
using DalneTec.Tags;
using Prism.Commands;
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows.Input;

namespace DalneTec.UI.Wpf.ViewModels
{
    public class UserDataConfigurationItem
    {
        public string Name { get; set; }
        public Common.Enumerations.TypeOfTag TagType { get; set; }
        public string QueryExpressionString { get; set; }
        public ObservableCollection<QueryExpression> QueryExpressions { get; set; }
        public StringBuilder QueryExpressionBuilder { get; set; }
        public ICommand EditCommand { get; private set; }
        public ICommand DeleteCommand { get; private set; }
        public UserDataItem UserDataItem { get; set; }
        public string SelectedBoolType { get; set; }
        public string Units { get; set; }
        public bool TemperatureTag { get; set; }

        public UserDataConfigurationItem(UserDataItem userDataItem, Action<UserDataConfigurationItem> editCallback, Action<UserDataConfigurationItem> deleteCallback)
        {
            UserDataItem = userDataItem;
            Name = userDataItem.Name;
            TagType = userDataItem.TagType;
            QueryExpressionString = userDataItem.QueryExpressionString;
            // This copies the expressions into a new collection, so adding to or removing from it
            // does not change the source item's list. The expression objects themselves are
            // shared, and a null source list throws.
            QueryExpressions = new ObservableCollection<QueryExpression>(userDataItem.QueryExpressions);
            // The bool type is copied only for Bool tags; for other types it stays null.
            if (TagType == Common.Enumerations.TypeOfTag.Bool)
                SelectedBoolType = userDataItem.SelectedBoolType;
            Units = userDataItem.Units;
            TemperatureTag = userDataItem.TemperatureTag;
            // The lambdas capture this row, so each callback receives the row that raised the
            // command.
            EditCommand = new DelegateCommand(() => editCallback(this));
            DeleteCommand = new DelegateCommand(() => deleteCallback(this));
        }
    }
}
