/*
 * Builds a two-level check tree: each data source node holds one child per tag id, and both levels
 * have a check state that can be true, false or null. Checking a parent pushes the value down to
 * all of its children. Changing a child recomalculates the parent from all its siblings. Each side
 * writes the other's field directly, so neither update calls back into the other.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Tags;
using Telerik.Windows.Controls;

namespace DalneTec.UI.Wpf.ViewModels;

/// <summary>
///     Specific implementation to use with tree datasources.
/// </summary>
public class TreeViewDataSource : ViewModelBase
{
    private List<TreeViewTagData> _dataTags;
    private bool? _isChecked = false;

    public TreeViewDataSource(bool isMultiSelect, string name, IEnumerable<TagId> tagIds)
    {
        Name = name;
        IsMultiSelect = isMultiSelect;

        _dataTags = new List<TreeViewTagData>();
        foreach (var tag in tagIds) _dataTags.Add(new TreeViewTagData(this, tag));
    }

    public bool IsSelectable => false;

    public bool IsMultiSelect { get; private set; }

    public string Name { get; set; }

    public List<TreeViewTagData> TagIds => _dataTags;

    public bool? IsChecked
    {
        get => _isChecked;
        set
        {
            if (_isChecked != value)
            {
                _isChecked = value;
                UpdateChildrenCheckState();
                OnPropertyChanged("IsChecked");
            }
        }
    }

    internal void ChildStateUpdated()
    {
        // All children checked gives true, all unchecked gives false, and any mix or any null
        // child gives null. An empty list counts as all checked. The field is set directly so the
        // new state is not pushed back down to the children.
        if (_dataTags.Count(x => x.IsChecked ?? false) == _dataTags.Count)
            _isChecked = true;
        else if (_dataTags.Count(x => x.IsChecked == false) == _dataTags.Count)
            _isChecked = false;
        else
            _isChecked = null;
        OnPropertyChanged("IsChecked");
    }

    private void UpdateChildrenCheckState()
    {
        // Only a definite true or false is pushed down; setting null leaves the children as they
        // are.
        if (_isChecked.HasValue)
            foreach (var tag in _dataTags)
                tag.UpdateParentCheckState(_isChecked.Value);
    }
}

public class TreeViewTagData : ViewModelBase
{
    private bool? _isChecked = false;
    private TreeViewDataSource _parent;
    private TagId _tagId;

    public TreeViewTagData(TreeViewDataSource parent, TagId tagId)
    {
        _parent = parent;
        _tagId = tagId;
        if (_parent != null) IsMultiSelect = _parent.IsMultiSelect;
    }

    /// <summary>
    /// A null tag id shows as an empty name.
    /// </summary>
    public string Name => _tagId != null ? _tagId.TagName : "";

    public bool IsSelectable => true;

    public bool IsMultiSelect { get; private set; }

    public bool? IsChecked
    {
        get => _isChecked;
        set
        {
            if (_isChecked != value)
            {
                _isChecked = value;
                _parent?.ChildStateUpdated();
                OnPropertyChanged("IsChecked");
            }
        }
    }

    internal TagId TagId => _tagId;

    internal void UpdateParentCheckState(bool parentState)
    {
        // Sets the field without going through the property, so the parent is not asked to
        // recalculate for each child.
        _isChecked = parentState;
        OnPropertyChanged("IsChecked");
    }
}
