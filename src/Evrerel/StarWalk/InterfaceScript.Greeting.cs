using Evrerel.Interface;

namespace Evrerel.StarWalk
{
	// The greeting screen of the first start: the tutorial or one of the intros, as the greeting
	// experiment picked. Awake registers the panels (RegisterGreetingPanels), Start opens the
	// greeting (OpenGreetingScreen).
	public partial class InterfaceScript
	{
		partial void RegisterGreetingPanels();
		partial void OpenGreetingScreen();

		partial void RegisterGreetingPanels()
		{
			panelManager.RegisterPanel<TutorialView>("Tutorial/TutorialView");
			panelManager.OnPanelDidClose += OnGreetingClosed;
		}

		/// <summary>
		/// Only while the tutorial has not been seen.
		/// </summary>
		partial void OpenGreetingScreen()
		{
			if (!States.shouldShowTutorial)
				return;
			switch (OpenGreetingScreenExperiment.Instance.CurrentBehaviour)
			{
				case OpenGreetingScreenExperiment.GreetingType.Tutorial:
					panelManager.Open<TutorialView>();
					break;
			}
		}

		/// <summary>
		/// Closing the tutorial marks it as seen and saves it, as closing an intro does.
		/// </summary>
		void OnGreetingClosed(Panel panel)
		{
			if (panel is TutorialView)
			{
				States.shouldShowTutorial = false;
				States.Save();
			}
		}
	}
}
