/*
 * Shows a location's NPC dialogue sequence and closes itself when the sequence ends or there is
 * nothing to show. Show takes a Config. When DialogueData is set, its dialogues are used directly.
 * Otherwise Id is looked up in the world's location dialogues.
 */
using Tornelia.Stone;
using UnityEngine;


namespace Questland
{
	public class QLLocationDialoguePopup : GenericPopupBehaviour
	{
		public class Config
		{
			/// <summary>
			/// When set, this takes precedence over Id.
			/// </summary>
			public LocationDialogueData DialogueData;
			/// <summary>
			/// Defaults to -1 and is only read when DialogueData is null.
			/// </summary>
			public int Id = -1;
		}

		#region Editor

		[SerializeField]
		private QLNPCDialogue _dialogueBehaviour;

		#endregion

		private int _dialogueId;
		private Config _config;


		public override TweenBase Show(object parameter)
		{
			// A parameter that is not a Config becomes null here and takes the warning path.
			_config = parameter as Config;

			if (_config == null)
			{
				Log.Message(MessageType.Warning, "Can't open LocationDialoguePopup, parameter is equal null");
				// base.Show still runs with null, so the popup appears with no dialogue content.
				return base.Show(null);
			}

			if (_config.DialogueData == null)
			{
                _dialogueId = _config.Id;
				SetupContentId();
			}
			else
			{
				SetupContentDialogues();
			}

			return base.Show(parameter);
		}

	    private void SetupContentDialogues()
	    {
		    if (_config.DialogueData.Dialogues == null || _config.DialogueData.Dialogues.Count == 0)
		    {
			    if (Application.isEditor)
			    {
				    Log.Message(MessageType.Warning, "Can't get any dialogue from config");
			    }
			    // A missing or empty list closes the popup immediately, before Show reaches
			    // base.Show.
			    CloseSelf();
		    }
		    else
		    {
			    // The completion callback closes the popup once the last dialogue has finished.
			    _dialogueBehaviour.ShowDialogue(_config.DialogueData.Dialogues, delegate
			    {
				    CloseSelf();
			    }, false);
		    }
		}


		private void SetupContentId()
        {
	        // Looks up _dialogueId, which Show assigns just before calling this method.
	        var dialogueData = GameMaster.World.LocationDialogues.GetDialogue(_dialogueId);

			if (dialogueData == null || dialogueData.Dialogues == null || dialogueData.Dialogues.Count == 0)
            {
                if (Application.isEditor)
                {
                    Log.Message(MessageType.Warning, "Can't get any dialogue with id: ", _dialogueId);
                }
                CloseSelf();
            }
            else
            {
                _dialogueBehaviour.ShowDialogue(dialogueData.Dialogues, delegate 
                {
                    CloseSelf();
                }, false);
            }
        }


		public void Close()
		{
			CloseSelf();
		}
	}
}
