/*
 * Links the battle flow and the passive notification view both ways. Activation changes go to the
 * view, and the view's effect-finished event reports the args' warrior and passive back to the
 * model.
 */
namespace Tornelia.Questland.MVC
{
    public class PassiveNotificationController : Controller
    {
        public PassiveNotificationController(IBattleFlowModel model, IPassivesNotificationView view) : 
            base(model, view)
        {
            if (model == null || view == null) return;

            view.OnEffectFinished += (sender, args) => {
                if (args == null) return;

                model.HandlePassiveAnimationFinished(args.Warrior, args.Passive);
            };
            model.OnPassiveActivated += view.HandlePassiveActivated;
            model.OnPassiveDeactivated += view.HandlePassiveDeactivated;
        }
    }
}
