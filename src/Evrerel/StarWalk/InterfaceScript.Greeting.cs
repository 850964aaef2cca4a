using Evrerel.Interface;
using Evrerel.Interface.Menu;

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
			panelManager.RegisterPanel<IntroComposed>("Intro/IntroComposed");
			panelManager.RegisterPanel<IntroMultipage>("Intro/IntroMultipage");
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
				case OpenGreetingScreenExperiment.GreetingType.Single:
					OpenIntro(panelManager.GetPanel<IntroComposed>());
					break;
				case OpenGreetingScreenExperiment.GreetingType.Multipage:
					var intro = panelManager.GetPanel<IntroMultipage>();
					// The language's greeting screen style: a blurred or a picture background, else
					// the view's own.
					if (GreetingScreen.CurrentType != GreetingScreen.GreetingScreenType.Background)
						intro.SwitchBackground(GreetingScreen.CurrentType == GreetingScreen.GreetingScreenType.Blur);
					OpenIntro(intro);
					break;
			}
		}

		/// <summary>
		/// An intro's own place button opens the location screen over it.
		/// </summary>
		void OpenIntro(Intro intro)
		{
			intro.locationPickPanel = panelManager.GetPanel<LocationListPanel>();
			intro.OpenPickLocationPanel = () => panelManager.Open<LocationListPanel>();
			intro.Open();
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
