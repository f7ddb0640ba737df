/*
 * Picks a data template for combo box content: when the container's templated parent is a ComboBox
 * (the closed selection box), SelectedItemTemplate is returned; any other container gets
 * ItemTemplate.
 */
using System.Windows;
using System.Windows.Controls;

namespace DalneTec.UI.Wpf;

public class ComboBoxItemTemplateSelector : DataTemplateSelector
{
    public DataTemplate SelectedItemTemplate { get; set; }
    
    public DataTemplate ItemTemplate { get; set; }

    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
        var inComboBox = false;

        if (container is FrameworkElement element)
        {
            if (element.TemplatedParent is ComboBox) inComboBox = true;
        }

        return inComboBox ? SelectedItemTemplate : ItemTemplate;
    }
}
