/*
 * Subscribes the warrior listener view to the warrior model's init, attacked, performed-attack-hit
 * and defense events, so the view reacts to each; nothing is wired if either is null.
 */
namespace Tornelia.Questland.MVC
{
    public sealed class WarriorListenerController : Controller
    {
        public WarriorListenerController(IWarriorModel model, IWarriorListenerView view) : base(model, view)
        {
            if (model == null || view == null) return;

            model.OnInit += view.HandleInit;
            model.OnAttacked += view.HandleAttack;
            model.OnPerformedAttackHit += view.HandlePerformedAttackHit;
            model.OnDefense += view.HandleDefense;
        }
    }
}
