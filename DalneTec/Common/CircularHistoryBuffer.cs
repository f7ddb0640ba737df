/*
 * Keeps a fixed-size ring of recent values. Add writes at the write pointer and advances it,
 * wrapping to slot 0, so once full each new value overwrites the oldest. The indexer and
 * GetPointerValue count backwards from the newest write. SetReferencePoint freezes a slot that
 * GetValueFromReference reads back from while writes continue.
 */
using System;

namespace DalneTec.Common
{
    public class CircularHistoryBuffer<T>
    {
        private int _writePtr;
        private readonly int _arraySize;
        private int _refPtr;
        /// <summary>
        /// Becomes true the first time the pointer returns to 0 and stays true until Clear, which
        /// is how Count tells a partly filled buffer from a full one.
        /// </summary>
        private bool _wrapped;
        private readonly T[] _arrayData;
        public CircularHistoryBuffer(int Size)
        {
            _arrayData = new T[Size];
            _writePtr = 0;
            _arraySize = Size;
            _wrapped = false;
        }
        public int Count
        {
            get
            {
                return _wrapped ? _arraySize : _writePtr;
            }
        }
        public int Capacity
        {
            get
            {
                return _arraySize;
            }
        }
        public void Add(T value)
        {
            _arrayData[_writePtr] = value;
            //increment the pointer
            _writePtr++;
            //See if we have to wrap backaround
            if (_writePtr == _arraySize)
            {
                _writePtr = 0;
                _wrapped = true;
            }
        }
        /// <summary>
        /// Advances the write pointer exactly like Add but leaves the slot's old contents in place.
        /// </summary>
        public void Increment()
        {
            //increment the pointer
            _writePtr++;
            //See if we have to wrap backaround
            if (_writePtr == _arraySize)
            {
                _writePtr = 0;
                _wrapped = true;
            }
        }

        /// <summary>
        /// Only resets the pointer and wrap flag; stored values stay in the array and can still be
        /// read through the indexer.
        /// </summary>
        public void Clear()
        {
            _writePtr = 0;
            _wrapped = false;
        }

        public int GetPointerValue()
        {
            return _writePtr;
        }

        public T GetObjectAtWritePointer()
        {
            return _arrayData[_writePtr];
        }

        /// <summary>
        /// Index 1 gives the slot of the newest value; with capacity 4 and write pointer 1, index 2
        /// gives 1 - 2 + 4 = 3.
        /// </summary>
        public int GetPointerValue(int index)
        {
            if (index > _arraySize)
            {
                throw new IndexOutOfRangeException();
            }
#pragma warning disable IDE0059 // Unnecessary assignment of a value
            int indexValue = _writePtr - index;
#pragma warning restore IDE0059 // Unnecessary assignment of a value
#pragma warning disable IDE0054 // Use compound assignment
            return indexValue = _writePtr - index + (indexValue < 0 ? _arraySize : 0);
#pragma warning restore IDE0054 // Use compound assignment
        }

        /// <summary>
        /// With capacity 8, saved pointer 6 and current pointer 2, the result is 2 + 8 - 6 = 4
        /// writes; a full lap reads as 0.
        /// </summary>
        public int GetNumEntriesSince(int pointer)
        {
            int readPointer = _writePtr;
            if (_writePtr < pointer)
            {
                readPointer += _arraySize;
            }
            return readPointer - pointer;
        }

        /// <summary>
        /// The offset of one makes index 0 mark the newest value, matching the indexer.
        /// </summary>
        public void SetReferencePoint(int index)
        {
            _refPtr = GetPointerValue(index + 1);	//this is a pointer to the last sample read since the start of the measurement
        }

        public T GetValueFromReference(int index)
        {
            int lookupIndex = _refPtr - index;
            if (lookupIndex < 0)
            {
                lookupIndex += _arraySize;
            }
            return _arrayData[lookupIndex];
        }

        public T this[int index]
        {
            get // get the specified index
            {
                // The increment makes index 0 the newest value: with capacity 4 and write pointer
                // 1, index 0 reads slot 0 and index 1 reads slot 3.
                index++;
#pragma warning disable IDE0059 // Unnecessary assignment of a value
                int indexValue = _writePtr - index;
#pragma warning restore IDE0059 // Unnecessary assignment of a value
#pragma warning disable IDE0054 // Use compound assignment
                return _arrayData[indexValue = _writePtr - index + (indexValue < 0 ? _arraySize : 0)];
#pragma warning restore IDE0054 // Use compound assignment
            }
        }
        /// <summary>
        /// Writes a physical slot without moving the write pointer or changing Count.
        /// </summary>
        public void InitialiseElement(int index, T value)
        {
            if (index > _arraySize)
            {
                throw new IndexOutOfRangeException();
            }
            if (index < 0)
            {
                throw new IndexOutOfRangeException();
            }
            _arrayData[index] = value;
        }

    }
}
