/*
 * Initialize stores a new QLHelpshiftImpl in the static Instance and then initializes it; Instance
 * is null until then.
 */
namespace Questland {
    public class QLHelpshift {

        public static QLHelpshiftAPI Instance { get; private set; }

        public static void Initialize() {
            Instance = new QLHelpshiftImpl();
            Instance.Initialize();
        }

    }


    public class QLHelpshiftFAQSections {
        public const string CONNECTION_PROBLEMS = "connection_problems";
    }


}
