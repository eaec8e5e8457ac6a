/*
 * Base for controllers that wire a model to a view. It keeps both so that Clear can reset them,
 * model first and then view, skipping any that is null.
 */
namespace Tornelia.Questland.MVC
{
    public abstract class Controller
    {
        private readonly IModel _model;
        private readonly IView _view;

        protected Controller(IModel model, IView view)
        {
            _model = model;
            _view = view;
        }

        public void Clear()
        {
            if (_model != null)
            {
                _model.Clear();
            }

            if (_view != null)
            {
                _view.Clear();
            }
        }
    }
}
