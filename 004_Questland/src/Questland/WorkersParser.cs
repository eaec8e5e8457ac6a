/*
 * Gathers worker strings from a multi-item response and hands them to network settings.
 * ParseCustom collects each non-empty string between BeforParseMultiple and NotifyFinished.
 * NotifyFinished passes the list to AddWokers and then clears it. The base AddWokers does nothing;
 * WorkersFullParser stores full worker entries and WorkersIPsParser stores IPs. A temporary
 * NullMultiContainer is created on demand for the batch and disposed at the end.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;
using Tornelia.Stone.Utils;

namespace Questland
{
    public class WorkersFullParser : WorkersParser
    {
        protected override void AddWokers(List<string> workers)
        {
            NetworkSettings.UpdateFullWorkers(workers);
        }
    }

    public class WorkersIPsParser : WorkersParser
    {
        protected override void AddWokers(List<string> workers)
        {
            NetworkSettings.UpdateWorkersIPs(workers);
        }
    }

    public class WorkersParser : Parser<NullRevertible, NullData>
    {
        /// <summary>
        /// Filled across ParseCustom calls, then passed to AddWokers and cleared right after that
        /// call returns.
        /// </summary>
        private readonly List<string> _workers = new List<string>();
        private NullMultiContainer _temporaryMultiContainer;

        protected virtual void AddWokers(List<string> workers)
        {
        }

        public override void NotifyFinished()
        {
            AddWokers(_workers);
            _workers.Clear();
            // With no batch there is no container, so the dispose step is skipped.
            if (_temporaryMultiContainer == null)
            {
                return;
            }
            _temporaryMultiContainer.Dispose();
            _temporaryMultiContainer = null;
        }

        protected override MultiDataContainer<NullRevertible, NullData> GetMultipleContainer()
        {
            // Created lazily once per batch and dropped in NotifyFinished, so the next batch gets
            // a fresh container.
            return _temporaryMultiContainer ?? (_temporaryMultiContainer = new NullMultiContainer());
        }

        protected override void ParseData(Dictionary<string, object> data, NullData storage)
        {

        }

        protected override void BeforParseMultiple()
        {
            _workers.Clear();
        }

        public override void ParseCustom(object data)
        {
            string worker = null;
            if (Converter.TryConvert(data, ref worker) && !string.IsNullOrEmpty(worker))
            {
                _workers.Add(worker);
            }
        }
    }
}
