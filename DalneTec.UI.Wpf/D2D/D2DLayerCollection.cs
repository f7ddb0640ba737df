/*
 * Keeps D2D layers, at most one per concrete runtime type, in a type-keyed dictionary for lookup
 * and in a list that sets their stacking order. Add and InsertAbove record a layer in both and
 * hand it this collection as owner, while Clear and Remove unset that owner. Indexing and
 * enumeration follow the list order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace DalneTec.UI.Wpf.D2D;

public sealed class D2DLayerCollection : ICollection<D2DLayer>, INotifyPropertyChanged, ID2DLayerCollection, IDisposable
{
    public event PropertyChangedEventHandler PropertyChanged;

    public int Count => _layers.Count;
    public bool IsReadOnly => false;

    public void Add(D2DLayer item)
    {
        // Dictionary.Add throws on a second layer of the same type before the list is touched, so
        // the two structures stay in step.
        _layers.Add(item.GetType(), item);
        _layerStack.Add(item);
        item.SetOwningCollection(this);
    }

    public void InsertAbove(D2DLayer newLayer, Type existingLayerType)
    {
        if (!_layers.ContainsKey(existingLayerType))
        {
            throw new Exception("Unable to insert layer, existing layer isn\'t in stack");
        }

        _layers.Add(newLayer.GetType(), newLayer);

        for (int layerIndex = 0; layerIndex < _layerStack.Count; layerIndex++)
        {
            if (_layerStack[layerIndex].GetType() == existingLayerType)
            {
                // The new layer goes just after the first layer of the matching type; for example,
                // stack [A, B] with existingLayerType A becomes [A, new, B].
                _layerStack.Insert(layerIndex + 1, newLayer);
                break;
            }
        }

        newLayer.SetOwningCollection(this);
    }

    public T GetLayer<T>() where T : D2DLayer
    {
        // Only an exact type match is found, so a layer of a derived type is missed, and a missing
        // layer gives null.
        _layers.TryGetValue(typeof(T), out var layer);

        return layer as T;
    }

    public D2DLayer this[int index] => _layerStack[index];

    public void Clear()
    {
        foreach (var layer in _layers.Values)
        {
            layer.SetOwningCollection(null);
        }
        _layers.Clear();
        _layerStack.Clear();
    }

    /// <summary>
    /// Compares by type only, so a different instance of the same type counts as contained.
    /// </summary>
    public bool Contains(D2DLayer item) => _layers.ContainsKey(item.GetType());

    public void CopyTo(D2DLayer[] array, int arrayIndex)
    {
        _layerStack.CopyTo(array, arrayIndex);
    }

    public IEnumerator<D2DLayer> GetEnumerator() => _layerStack.GetEnumerator();

    public bool Remove(D2DLayer item)
    {
        if (_layers.TryGetValue(item.GetType(), out var layer))
        {
            layer.SetOwningCollection(null);
            _layers.Remove(item.GetType());
            _layerStack.Remove(item);
            return true;
        }
        return false;
    }

    IEnumerator IEnumerable.GetEnumerator() => _layerStack.GetEnumerator();

    public void Dispose()
    {
        foreach (var layer in _layers.Values)
        {
            layer.Dispose();
        }
    }

    private readonly Dictionary<Type, D2DLayer> _layers = new();
    private readonly List<D2DLayer> _layerStack = new();
}
