/*
 * Exposes a Policies object and a DataEntity.Entity instance to callers.
 */
using UnityEngine;
using DataEntity;

namespace Questland
{
    public interface IDataRoot
    {
        Policies  Policies { get; }
        global::DataEntity.Entity Instance { get; }

    }
}
