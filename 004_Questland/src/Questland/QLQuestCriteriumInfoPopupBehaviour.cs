/*
 * A popup that, on Awake, runs the base popup setup and then writes fixed literal strings into its
 * header and body text fields. Nothing here changes that text later.
 */
using UnityEngine;

namespace Questland {
    public class QLQuestCriteriumInfoPopupBehaviour : GenericPopupBehaviour {
        /// <summary>
        /// Assigned in the inspector. Awake calls SetText on this field and on _contentText without
        /// a null check, so leaving either unassigned makes Awake throw.
        /// </summary>
        [SerializeField] private TMPContentWidthFitter _topText;
        [SerializeField] private TMPLayoutHeightFitter _contentText;

        /// <summary>
        /// base.Awake() runs first so the shared popup setup finishes before either text is set.
        /// </summary>
        protected override void Awake() {
            base.Awake();
            _topText.SetText("Some top text blahblahblah");
            // The doubled backslash in the verbatim-free literal yields the two characters
            // backslash and n, not a newline character, unless the text component treats that
            // sequence specially.
            _contentText.SetText("Lorem ipsum dolor sit amet, consectetur adipiscing elit. Praesent risus nulla, auctor vel efficitur efficitur, fermentum at est. Nam sit amet leo vitae nisl lobortis euismod. Vivamus eu sodales libero. Nulla at sem placerat, imperdiet sem id, laoreet nibh. Vivamus eu dictum orci. Maecenas eu nibh id lectus sodales sodales nec ac nisi. Integer lobortis commodo elementum. Nulla mattis aliquet lacus non faucibus. Pellentesque ligula leo, commodo sit amet justo consequat, dictum lobortis magna. Aenean rhoncus convallis ante, ac egestas ligula vestibulum at. Etiam luctus dolor ut fringilla vulputate. Vivamus ut porta libero. Suspendisse pulvinar rhoncus velit, vitae tempus odio consectetur id. Mauris rutrum tempus ante, id tincidunt risus volutpat nec. Sed id sem ut nisl consequat faucibus. Curabitur sed erat sit amet enim sodales sodales.\\nAliquam nec diam in lacus dictum ultrices ut id elit. Suspendisse non ex felis. Nulla quis arcu pharetra, tincidunt augue vel, ultrices enim. Nunc vulputate justo ut nibh tempor, quis tempor eros sodales. Nulla a justo posuere, consectetur eros eu, ullamcorper est. Nunc iaculis mauris et sem hendrerit, vel ornare nunc pellentesque. Phasellus magna nibh, tincidunt eu maximus quis, pharetra in ligula. Nullam scelerisque nulla ut felis ornare, nec viverra lacus bibendum. In at lacus tortor. In ex purus, ullamcorper nec est at, hendrerit laoreet eros. In sit amet varius neque. Donec venenatis leo turpis, ut rhoncus lectus interdum in. Vivamus eros magna, porttitor a odio quis, porta sollicitudin justo. Donec at mauris vitae lorem rhoncus iaculis in eu nisl. Suspendisse diam tortor, ullamcorper at malesuada ac, pharetra vitae odio. In rhoncus, dolor quis interdum mattis, diam augue porttitor magna, nec tempor quam arcu non dui.");
        }
    }
}
