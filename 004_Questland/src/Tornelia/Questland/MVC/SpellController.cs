/*
 * Wires spells both ways: the model's spell-used event drives the view, and the view's hit and
 * finished events call back into the model.
 */
namespace Tornelia.Questland.MVC
{
    public class SpellController : Controller
    {
        public SpellController(ISpellModel model, ISpellView view) : base(model, view)
        {
            if (model == null || view == null) return;

            model.OnSpellUsed += view.HandleSpellUsed;

            view.OnSpellHit += model.HandleSpellHit;
            view.OnSpellFinished += model.HandleSpellFinished;
        }
    }
}
