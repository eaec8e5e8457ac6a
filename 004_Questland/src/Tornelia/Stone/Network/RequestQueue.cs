/*
 * Runs server requests one at a time from a queue. Update sends the next queued request when none
 * is in flight and otherwise ticks the one in flight, and ServerReplayed closes it out when the
 * reply arrives. LastSend marks the request in flight; RequestInProgress and IsRetrying both
 * depend on it. Requests that wait for a response block input in the Request group from the moment
 * they are queued until a successful reply or a failure is handled.
 */
using System.Collections.Generic;
using Tornelia.Stone.Threading;
using Questland;

namespace Tornelia.Stone.Network
{
    class RequestQueue
    {
        readonly ConcurrentQueue<HTTPProtocol> _queue;
        /// <summary>
        /// Chooses TickError over Tick for the request in flight.
        /// </summary>
        readonly bool _isErrorsQueue;

        public float BlockInputTimeout = 3f;

        public RequestQueue()
            : this(false)
        { }

        public RequestQueue(bool isErrorsQueue)
        {
            _queue = new ConcurrentQueue<HTTPProtocol>();

            _isErrorsQueue = isErrorsQueue;
        }

        public HTTPProtocol LastSend { get; private set; }

        public ConcurrentQueue<HTTPProtocol> Queue
        {
            get { return _queue; }
        }

        public void Add(HTTPProtocol protocol)
        {
            if (protocol.WaitForResponse())
            {
                InputBlocker.StartBlocking(BlockGroup.Request);
            }

            _queue.Enqueue(protocol);
        }

        /// <summary>
        /// Puts the request at the head of the queue; it still waits for any request already in
        /// flight.
        /// </summary>
        public void AddFirst(HTTPProtocol protocol)
        {
            if (protocol.WaitForResponse())
            {
                InputBlocker.StartBlocking(BlockGroup.Request);
            }

            _queue.EnqueueFirst(protocol);
        }

        public int RequestsCount()
        {
            return _queue.Count;
        }

        public bool RequestInProgress()
        {
            return LastSend != null;
        }

        void HandleRequestError()
        {
            InputBlocker.EndBlocking(BlockGroup.Request);
            Clear();
        }

        public void Clear()
        {
            LastSend = null;
            _queue.Clear();
        }

        /// <summary>
        /// A failed reply ends the Request input block and drops the request in flight together
        /// with every queued one.
        /// </summary>
        public void ServerReplayed(bool success)
        {
            if (!success)
            {
                HandleRequestError();
                return;
            }

            var wasBlockingInput = LastSend != null && LastSend.WaitForResponse();

            LastSend = null;

            // The next request goes out before the finished request's input block is released.
            SendNextRequest();

            if (wasBlockingInput)
            {
                InputBlocker.EndBlocking(BlockGroup.Request);
            }
        }

        void SendNextRequest()
        {
            // Keeps at most one request in flight. A dequeued null leaves LastSend null, so the
            // next Update tries again.
            if (LastSend != null || _queue.Count == 0)
            {
                return;
            }
            LastSend = _queue.Dequeue();
            if (LastSend != null)
            {
                LastSend.Send();
            }
        }

        public void Update()
        {
            if (LastSend == null)
            {
                SendNextRequest();
                return;
            }

            if (_isErrorsQueue)
            {
                LastSend.TickError();
            } 
            else
            {
                LastSend.Tick();
            }
        }

        public bool IsRetrying()
        {
            return LastSend != null && LastSend.Request().IsRetrying;
        }
    }
}
