using System;

namespace DalneTec.Tags
{
    /// <summary>
    /// An observer the tag store feeds on its slow interval, each changed tag once with its latest
    /// state, instead of on every change.
    /// </summary>
    public interface ISlowObserver<in T> : IObserver<T>
    {
    }
}
