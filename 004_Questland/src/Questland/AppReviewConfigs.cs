/*
 * A serialized list of test group configurations, looked up by group number to decide whether the
 * review popup may show and which side its button goes on. A missing list, a missing group, or
 * only null entries makes both answers false.
 */
using System;
using System.Collections.Generic;

namespace Questland
{
    [Serializable]
    public class AppReviewConfigs
    {
        public List<AppReviewTestGroupConfiguration> Configs;

        public bool IsTestingAvailable()
        {
            return Configs != null && Configs.Count > 0;
        }

        /// <summary>
        /// A linear scan that returns the first non-null entry whose TestGroup matches, so with
        /// duplicate group numbers the earlier entry wins.
        /// </summary>
        AppReviewTestGroupConfiguration GetTestGroupConfig(int nr)
        {
            if(!IsTestingAvailable())
            {
                return null;
            }

            for (int i = 0, n = Configs.Count; i < n; ++i)
            {
                AppReviewTestGroupConfiguration localData = Configs[i];

                if (localData != null && localData.TestGroup == nr)
                {
                    return localData;
                }
            }

            return null;
        }

        public bool IsMeetingRequirementToShowPopup(int testGroup)
        {
            AppReviewTestGroupConfiguration config = GetTestGroupConfig(testGroup);

            return config != null && config.IsMeetingRequirement();
        }

        public bool IsButtonOnLeftSide(int testGroup)
        {
            AppReviewTestGroupConfiguration config = GetTestGroupConfig(testGroup);

            return config != null && config.ButtonOnLeft;
        }
    }
}
