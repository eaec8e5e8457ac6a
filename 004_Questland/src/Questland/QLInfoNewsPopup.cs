/*
 * Shows a list of info items through the linked QLInfoNewsManager, passing each in list order.
 * Without a Config it logs an error, still plays the show tween and closes itself when that tween
 * finishes.
 */
using System.Collections.Generic;
using UnityEngine;
using Tornelia.Stone;

namespace Questland
{
    public class QLInfoNewsPopup : GenericPopupBehaviour
    {
        public class Config
        {
            public List<Info> InfosToShow;
        }

        [SerializeField]
        private QLInfoNewsManager _manager;

        public override TweenBase Show(object parameter)
        {
            var config = parameter as Config;
            if (config == null)
            {
                Log.Message(MessageType.Error, "Config is null in QLInfoNewsPopup");
                var tw = base.Show(parameter);
                tw.OnFinish += CloseSelf;
                return tw;
            }
            ShowInfoNewses(config.InfosToShow);
            return base.Show(parameter);
        }
        
        public void ShowInfoNewses(List<Info> infos)
        {
            foreach (var info in infos)
            {
                _manager.ShowInfo(info); 
            }
        }
    }
}
