using System;
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Network;
using Tornelia.Stone.Utils;
using Questland;
using static Questland.SceneSwitcher;


namespace Questland
{
	/// <summary>
	/// Base class for a tutorial. It holds an ordered list of steps and packs its progress into one
	/// uint with this layout: bits 0-4 hold the saved step, bits 5-9 hold the tutorial in progress,
	/// and bits 10 and up hold one completion flag per tutorial type.
	/// </summary>
	public class Tutorial
	{
		public TutorialType Type;
		protected List<TutorialStep> _steps;
		/// <summary>
		/// The steps in the order they run; tutorials that build their list in one go set it here.
		/// </summary>
		protected List<TutorialStep> Steps
		{
			get { return _steps; }
			set { _steps = value; }
		}
		public int StepIndex;
		
		/// <summary>
		/// Width of each packed field. Step and type values must stay below 32, or they run into
		/// the next field.
		/// </summary>
		public const short BITS_RANGE = 5;
		public const int VERSION = 4;
		
		private bool _canceled;

		public Tutorial()
		{
		}

		/// <summary>
		/// The version of this tutorial's step list; a tutorial whose saved steps changed meaning returns
		/// its own.
		/// </summary>
		protected virtual int Version()
		{
			return VERSION;
		}

		/// <summary>
		/// The name analytics reports this tutorial under.
		/// </summary>
		protected virtual string AnalyticsTutorialName()
		{
			return Type.ToString();
		}

		public void Cancel()
		{
			_canceled = true;
		}
		
		private void LoadDefaultScreen()
		{
			if (GameplaySettings.HeroCreated.Get())
			{
				GameMaster.Switcher.ShowScreen(GameplayScreen.World);
			}
			else
			{
				GameMaster.Switcher.ShowScreen(GameplayScreen.City);
			}
		}
		
		public static uint GetTutorialStep(uint packed)
		{
			return Converter.GetBits(packed, BITS_RANGE, 0);
		}
		
		public static TutorialType GetIdOfTutorialInProgress(uint packed)
		{
			return (TutorialType) Converter.GetBits(packed, BITS_RANGE, 1);
		}

		public static uint GetTutorialFlagFromTutorialId(TutorialType id)
		{
			// Type 1 maps to bit 0 and type 3 maps to bit 2. Type values start at 1. A type of 0
			// underflows the byte shift.
			return (uint)1 << ((byte)id - 1);
		}
		
		public static uint GetCompletedTutorialFlags(uint packed)
		{
			// Drops the two 5-bit fields. For example, 0b1_00010_00011 gives 1.
			return packed >> (BITS_RANGE + BITS_RANGE);
		}
		
		/// <summary>
		/// Keeps the existing completion flags and adds this type's flag when end is true. On end
		/// it clears the step and type to 0. The result is also written into the hero data.
		/// </summary>
		public static uint Pack(int tutorialStep, TutorialType tutorialType, bool end)
		{
			uint existingBits = GameMaster.Hero.Stats.TutorialStep;
			
			uint completedTutorialFlags = GetCompletedTutorialFlags(existingBits);
			
			
			if (end)
			{
				completedTutorialFlags |= GetTutorialFlagFromTutorialId(tutorialType);
				
				tutorialStep = 0;
				tutorialType = TutorialType.Unknown;
			}
			
			// pack information
			uint packed = 0;
			packed = Converter.ValueFromBits(new uint[] { (uint)tutorialStep, (uint)tutorialType }, BITS_RANGE);


			
			// pack completed tutorials
			packed = packed | (completedTutorialFlags << (BITS_RANGE + BITS_RANGE));
			
			// save
			GameMaster.Hero.Data.TutorialStep = packed;


			return packed;
		}

		public virtual bool CanRunTutorial()
		{
			return true;
		}
		
		public bool Initialize()
		{
			if (!CanRunTutorial())
			{
				QLTutorialManager.EndTutorial();
				return false;
			}
			
			// A loaded index past the last step means the tutorial is already finished.
			StepIndex = LoadLastStep();
		
			// We reach the end of my tutorials
			if (_steps.Count <= StepIndex)
			{
				QLTutorialManager.EndTutorial();
                
				// Load default screen
				LoadDefaultScreen();
				return false;
			}
		
			// get current step
			TutorialStep step = GetCurrentStep();
			if (step == null)
			{
				QLTutorialManager.EndTutorial();
                
				// Load default screen
				LoadDefaultScreen();
				return false;
			}
		
			// if the game is in wrong screen for current step, then change screen and initialize tutorial on callback 
			if (GameMaster.Switcher.CurrentScreen != step.StartScreen)
			{
				// Start runs as the callback once the screen has loaded. Start checks the screen
				// again and gives up if it is still wrong.
				GameMaster.Switcher.ShowScreen(step.StartScreen, Start);
			}
			else
			{
				// start current step of tutorial
				Start();	
			}
		
			return true;
		}
		
		public TutorialStep GetCurrentStep()
		{
			return GetStep(StepIndex);
		}

		public TutorialStep GetStep(int index)
		{
			if (index >= 0 && index < _steps.Count)
			{
				return _steps[index];
			}
			
			return null;
		}

		public List<TutorialStep> GetAllSteps()
		{
			return _steps;
		}

		public void Start()
		{
			// Cancel only stops future starts. A step that is already running is not interrupted.
			if (_canceled)
			{
				return;
			}
			
			TutorialStep step = GetCurrentStep();
			if (step == null)
			{
				Log.Message(MessageType.Warning, "tutorial - cannot start, no current step, tutorialStep: ", StepIndex);
				return;
			}
			
			if (GameMaster.Switcher.CurrentScreen != step.StartScreen)
			{
				Log.Message(MessageType.Warning, string.Format("tutorial - wrong screen ({0}), should be: {1}", GameMaster.Switcher.CurrentScreen, step.StartScreen));
				return;
			}
			
			step.Start(StepIndex);
		}
		
		public void NextStep()
		{
			TutorialStep step = GetCurrentStep();
			if (step == null)
			{
				Log.Message(MessageType.Warning, "tutorial - no current step, cannot go to next step, tutorialStep: ", StepIndex);
				return;
			}
			
			bool shouldSave = false;
			int tutorialStepToSend = 0;
			
			// should save?
			if(step.SaveAs != 0)
			{
				shouldSave = true;
				// The index that is sent is the finished step, not the next one. SaveStep later
				// turns it into that step's SaveAs value.
				tutorialStepToSend = StepIndex;
			}
			
			// next tutorial step
			StepIndex++;

			GameMaster.Analytics.TutorialEvent(Type, StepIndex);
		
			step = GetCurrentStep();
			if (step == null)
			{
				// end tutorial groups
				QLTutorialManager.EndTutorial();
				
				return;
			}
			
			// we delayed the saving on the next frame because it can disrupt the PopupClosed event by killing the highlight and showing the LV warnings at the same time
			if (shouldSave)
			{
				GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1, () => { SaveStep(tutorialStepToSend); }, this));
			}
		
			
			// this is usual when we are going to switch screen while using UUI 
			if (step.EndingEvent == GameEventType.ScreenChanged)
			{
				GameplayScreen screen = GameMaster.Switcher.CurrentScreen;
				if (screen == step.EndScreen)
				{
					step.SkipStep();
					return;
				}
			}
		
			step.Start(StepIndex);
		}
		
		public void End()
		{
			SaveStep(_steps.Count - 1, true);
		}

		/// <summary>
		/// Searches backwards for the last step whose SaveAs equals index and returns the index
		/// just after it, so resuming starts after the saved point. Returns 0 when there is no
		/// match.
		/// </summary>
		private int GetLastStep(int index)
		{
			// find save step index for given save index
			int saveStepIndex = -1;
			int max = _steps.Count - 1;
			for (int i = max; i >= 0; i--)
			{
				if (_steps[i].SaveAs == index)
				{
					saveStepIndex = i;
					break;
				}
			}
	
			if (saveStepIndex < 0)
			{
				return 0;
			}
	
			// increase save step index
			saveStepIndex++;
	
			return saveStepIndex;
		}

		public int LoadLastStep()
		{
			uint existingBits = GameMaster.Hero.Stats.TutorialStep;
		
			uint tutorialStep = GetTutorialStep(existingBits);
	
			// we have not saved any tutorial step - follow the default logic to determine whether tutorials are started or no
			if (!GameplaySettings.HeroCreated.Get())
			{
				return 0;
			}

			// A created hero with no saved bits at all resumes after SaveAs 1.
			if (GameplaySettings.HeroCreated.Get() && existingBits == 0)
			{
				return GetLastStep(1);
			}
			
			// nothing saved... some error with hero
			if (tutorialStep == 0)
			{
				return 0;
			}
		
			// find save step index for given save index
			return GetLastStep((int)tutorialStep);
		}
		
		/// <summary>
		/// Does nothing before the hero is created. An index that is out of range is clamped to the
		/// last step.
		/// </summary>
		public void SaveStep(int stepIndex, bool end = false)
		{
			if (!GameplaySettings.HeroCreated.Get())
			{
				return;
			}
			
			if (stepIndex >= _steps.Count)
			{
				stepIndex = _steps.Count - 1;
			}

			int saveAs = _steps[stepIndex].SaveAs;

			uint packed = Pack(saveAs, Type, end);

			SetTutorialStepRequest request = new SetTutorialStepRequest(packed);
			GameMaster.Network.SendRequest(request, null, false, true);
		}

		public bool AlreadyStarted()
		{
			TutorialType type = GetIdOfTutorialInProgress(GameMaster.Hero.Data.TutorialStep);
			// A zero type means no tutorial is in progress, so it never matches.
			return type != TutorialType.Unknown && type == Type;
		}

		public int GetStepsCount()
		{
			return _steps.Count - 1;
		}

		public int GetLastSaveableStep()
		{
			int r = LoadLastStep() - 1;
			if (r < 0 || r >= _steps.Count)
			{
				return 0;
			}
			
			return _steps[r].SaveAs;
		}
		
		public static void ModifyRequest(HTTPRequest request, TutorialType type, int step)
		{
			if (QLTutorialManager.Instance.IsTutorialActive(type) && !QLTutorialManager.Instance.IsSaveAbleStepCompleted(type, step))
			{
				request.AdditionalParameters = new Dictionary<string, string> { { "tutorial_step", Pack(step, type, false).ToString() } };
			}
		}
		
		public string DisplayTutorialStep(int number)
		{
			if (_steps == null)
			{
				return "steps are null";
			}
			
			// The number is 1-based. 0 or a value above the count throws.
			TutorialStep step = _steps[number - 1];
			if (step == null)
			{
				return "step for number " + number + " is null";
			}
			
			return step.ToString();
		}
	}
}
