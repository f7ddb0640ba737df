/*
 * Describes an indexed Direct2D layer collection that raises PropertyChanged and has the usual
 * collection members. Layers can also be fetched by their type with GetLayer, and InsertAbove
 * places a new layer relative to an existing layer's type.
 */
namespace DalneTec.UI.Wpf.D2D
{
    using SharpDX.Direct2D1;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;

    public interface ID2DLayerCollection
    {
        D2DLayer this[int index] { get; }
        int Count { get; }
        bool IsReadOnly { get; }

        event PropertyChangedEventHandler PropertyChanged;

        void Add(D2DLayer item);

        void Clear();

        bool Contains(D2DLayer item);

        void CopyTo(D2DLayer[] array, int arrayIndex);

        IEnumerator<D2DLayer> GetEnumerator();

        T GetLayer<T>() where T : D2DLayer;

        void InsertAbove(D2DLayer newLayer, Type existingLayerType);

        bool Remove(D2DLayer item);
    }
}
