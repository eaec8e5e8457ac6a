/*
 * Routes the battle flow's skill-used events to the spell view's HandleSpellUsed; a null model or
 * view subscribes nothing.
 */
namespace Tornelia.Questland.MVC
{
    public class AllSkillsController : Controller
    {
        public AllSkillsController(IBattleFlowModel model, ISpellView view) : base(model, view)
        {
            if (model == null || view == null) return;

            model.OnSkillUsed += view.HandleSpellUsed;
        }
    }
}
