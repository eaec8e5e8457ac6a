/*
 * Connects a warrior model's passive activation and deactivation events to the passive effect
 * view; nothing is wired when the model or view is null.
 */
namespace Tornelia.Questland.MVC
{
    public class PassiveEffectController : Controller
    {
        public PassiveEffectController(IWarriorModel model, IPassiveEffectView view) : base(model, view)
        {
            if (model == null || view == null) return;

            model.OnPassiveActivated += view.HandlePassiveActivated;
            model.OnPassiveDeactivated += view.HandlePassiveDeactivated;
        }
    }
}
