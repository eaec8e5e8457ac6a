/*
 * Hooks a one-shot server command into the data root: a policy on the path built from the tag
 * fires when that entry is created or updated, confirms all store transactions, then deletes the
 * command entity.
 */
using DataEntity;
using Tornelia.Stone;
using Zenject;

namespace Questland
{
    public class ServerCommands
    {
        private const string TAG = "fix_confirm_all_transactions";
        
        [Inject]
        public ServerCommands(IDataRoot root)
        {
            PreparePolicy(root, TAG, () => GameMaster.Store.ConfirmAllTransactions());
        }

        private static void PreparePolicy(IDataRoot root, string tag, System.Action execute) 
        {
            root.Policies.Add(DataRoot.CreatePolicyPath(tag), new Policy(
                new Policy.ExecuteOnUpdate(() => ExecuteAndRemove(execute)),
                new Policy.ExecuteOnCreate(() => ExecuteAndRemove(execute))
                ));
        }

        private static void ExecuteAndRemove(System.Action execute) 
        {
            var serverCommand = new InterEntity(false, "data", TAG);
            // If the entity built from TAG is not valid, neither the action nor the removal runs.
            if (!serverCommand.IsValid)
                return;

            execute?.Invoke();

            // Removal comes after the action, so an exception from execute leaves the entity in
            // place.
            serverCommand.Remove();
        }

    }
}
