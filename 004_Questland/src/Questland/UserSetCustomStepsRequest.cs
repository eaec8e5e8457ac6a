/*
 * Posts custom step names and their times as two repeated array-style form fields, step_names[]
 * and times[]. Null or empty entries are skipped.
 */
using Tornelia.Stone.Network;

namespace Questland
{
    public class UserSetCustomStepsRequest : HTTPRequest
    {
        private readonly string[] _steps;
        private readonly string[] _times;

        public UserSetCustomStepsRequest(string[] steps, string[] times)
        {
            // This constructor turns UseRequestID off, which none of the other requests here do.
            UseRequestID = false;
            _steps = steps;
            _times = times;
        }

        public override string URL()
        {
            return "user/setcustomsteps/";
        }

        public override StoneWWWForm POSTParams()
        {
            StoneWWWForm formData = new StoneWWWForm();

            if (_steps != null)
            {
                for (int i = 0; i < _steps.Length; i++)
                {
                    string step = _steps[i];

                    // Each array is filtered on its own. For example, steps {a, "", b} with times
                    // {1, 2, 3} send two names and three times.
                    if (!string.IsNullOrEmpty(step))
                        formData.AddField("step_names[]", step, false);
                }
            }

            if (_times != null)
            {
                for (int i = 0; i < _times.Length; i++)
                {
                    string time = _times[i];

                    if (!string.IsNullOrEmpty(time))
                        formData.AddField("times[]", time, false);
                }
            }

            return formData;
        }
    }
}
