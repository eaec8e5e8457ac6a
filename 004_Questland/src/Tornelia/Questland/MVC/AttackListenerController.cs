/*
 * Subscribes the attack view to the battle flow's attack-performing and attack-hit events, and
 * skips all wiring when either side is null.
 */
namespace Tornelia.Questland.MVC
{
    public class AttackListenerController : Controller
    {
        public AttackListenerController(IBattleFlowModel model, IAttackView view) : base(model, view)
        {
            if (model == null || view == null) return;

            model.OnAttackPerforming += view.HandleAttackPerforming;
            model.OnAttackHit += view.HandleAttackHit;
        }
    }
}
