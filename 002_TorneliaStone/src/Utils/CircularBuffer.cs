/*
 * Fixed-capacity FIFO ring that overwrites its oldest element when full, with every member locking
 * one private object. One slot is always left unused, so head equal to tail means empty.
 */
using System;


namespace Tornelia.Stone.Utils {
    /// <summary>
    /// Class represents circular buffer with Put\Get technique.
    /// </summary>
    public class CircularBuffer<T> {
        private T[] _buffer;
        private int _tail;
        private int _head;
        private readonly int _size;
        private readonly object _sync = new object();
        
        public CircularBuffer(int size) {
            // Capacity 10 allocates 11 slots, and Size reports 10.
            _size = size + 1;
            Clear();
        }

        public void Push(T element) {
            lock (_sync) {
                _buffer[_head] = element;
                _head = (_head + 1) % _buffer.Length;
                // The buffer is full: advancing tail drops the oldest element.
                if (_head == _tail) {
                    _tail = (_tail + 1) % _buffer.Length;
                }
            }
        }

        public T Pop() {
            lock (_sync) {
                if (_head == _tail) {
                    return default(T);
                }
                var item = _buffer[_tail];
                _tail = (_tail + 1) % _buffer.Length;
                return item;
            }
        }

        public void Clear() {
            lock (_sync) {
                _buffer = new T[_size];
                for (var j = 0; j < _size; j++) {
                    _buffer[j] = default(T);
                }
                _tail = 0;
                _head = 0;
            }
        }
        
        public void Reset() {
            lock (_sync) {
                // Unlike Clear, this leaves old elements in their slots, so GetNext can still hand
                // them out for reuse.
                _tail = 0;
                _head = 0;
            }
        }

        public bool ContainsData() {
            lock (_sync) {
                return _tail != _head;
            }
        }

        public T GetLast() {
            lock (_sync) {     
                // With head at 0 the newest element sits in the last slot, index _size - 1.
                return _head == _tail ? default(T) : _buffer[_head > 0 ? _head - 1 : _size - 1];
            }
        }
        
        public T Get(int index) {
            lock (_sync) {
                if (_head == _tail) {
                    return default(T);
                }
                // The index counts from the oldest element: tail 9 and index 3 with 11 slots give
                // slot 1.
                index += _tail;
                index %= _buffer.Length;
                return _buffer[index];
            }
        }

        /// <summary>
        /// Gets number of elements inside buffer.
        /// </summary>
        public int Count {
            get {
                lock (_sync) {
                    // In the wrapped case, head 2, tail 5 and 11 slots give 2 + 11 - 5 = 8.
                    return _head >= _tail ? _head - _tail : _head + _size - _tail;
                }
            }
        }
        
        /// <summary>
        /// Gets buffer size (always constant).
        /// </summary>
        public int Size {
            get {
                return _size - 1;
            }
        }

        public bool IsFull {
            get {
                lock (_sync) {
                    return Count == Size;
                }
            }
        }

        public T GetNext() {
            lock (_sync) {
                // This is the slot the next Push will write. It holds default until first written,
                // and afterwards an element the buffer no longer counts.
                return _buffer[_head];
            }
        }
        
        public void ForEach(Action<T> action) {
            if (action == null) { return; }

            lock (_sync) {
                for (var i = 0; i < Count; i++) {
                    action(Get(i));
                }
            }
        }
    }
}
