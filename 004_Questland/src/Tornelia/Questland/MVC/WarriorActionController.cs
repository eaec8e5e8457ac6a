/*
 * The view's attack-hit, attack-finished and defense-finished events each call the matching
 * warrior model handler; a null model or view wires nothing.
 */
namespace Tornelia.Questland.MVC
{
    public sealed class WarriorActionController : Controller
    {
        public WarriorActionController(IWarriorModel model, IWarriorActionView view) : base(model, view)
        {
            if (model == null || view == null) return;

            view.OnAttackHit += model.HandleAttackHit;
            view.OnAttackFinished += model.HandleAttackFinished;
            view.OnDefenseFinished += model.HandleDefenseFinished;
        }
    }
}
