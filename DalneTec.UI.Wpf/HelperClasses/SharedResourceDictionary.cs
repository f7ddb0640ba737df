using System.Collections.Generic;
using System.Windows;

namespace DalneTec.UI.Wpf.HelperClasses;

public class SharedResourceDictionary : ResourceDictionary
{
    // Static dictionary to store shared resources
    private static readonly Dictionary<Uri, ResourceDictionary> SharedDictionaries = [];

    // Store the URI of the resource dictionary
    private Uri? _sourceUri;

    // Property to load resource dictionaries
    public new Uri? Source
    {
        get { return _sourceUri; }
        // The first instance to load a Uri stores itself in the static cache, which is never
        // cleared. Later instances with that Uri merge the cached dictionary instead of loading
        // the file again. Failures, including a null Uri, are only written to the console.
        set
        {
            try
            {
                _sourceUri = value;
                if (!SharedDictionaries.ContainsKey(value))
                {
                    base.Source = value;
                    SharedDictionaries.Add(value, this);
                }
                else
                {
                    MergedDictionaries.Add(SharedDictionaries[value]);
                }
            }
            catch (Exception ex) { Console.WriteLine(ex); }
        }
    }
}
