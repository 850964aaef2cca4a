/*
 * Offers, records and donates a Siri shortcut for the "SkyTonight" intent, and logs analytics
 * along the way. One lazily created instance holds a lazily created shortcut service. Three
 * persisted flags in States decide when the suggestion alert may appear:
 * isSiriSkyTonightShortcutSuggested, isSiriSkyTonightShortcutDialogShown and
 * isSiriSkyTonightShortcutDonated. Every flag change is saved right away.
 */
using Evrerel.Metrics;
using Evrerel.Siri;
using Evrerel.StarWalk;

public class SkyTonightSiriService {
    private static SkyTonightSiriService _instance;
    private const string SiriShortcutIntentName = "SkyTonightIntent";

    private ISiriShortcutService _siriShortcutService;

    private SkyTonightSiriService() { }

    public static SkyTonightSiriService Instance => _instance ?? (_instance = new SkyTonightSiriService());

    public ISiriShortcutService SiriShortcutService
        => _siriShortcutService ?? (_siriShortcutService = SiriShortcutProvider.CreateShortcutService());

    private static string SiriShortcutDonationPhrase => Localization.Localize("SkyTonightIntentSuggestion");

    /// <summary>
    /// The alert appears only while the service is available and the user has neither seen the
    /// suggestion nor opened the record controller through ShowController.
    /// </summary>
    public void ShowSiriDialogIfNeeded() {
        if (SiriShortcutService.IsAvailable && !States.isSiriSkyTonightShortcutSuggested &&
            !States.isSiriSkyTonightShortcutDialogShown) {
            SkyCore.interfaceScript.AlertManager.ShowAlertOkCancel(
                "SkyTonight",
                Localization.Localize("SkyTonightSuggestionAlertTitle"),
                Localization.Localize("SkyTonightSuggestionAlertText"),
                clickedButtonName => {
                    Analytics.LogEvent("SkyTonight", "ShowAlertDialog", clickedButtonName);
                    
                    if (clickedButtonName == "ButtonOk") {
                        Analytics.LogEvent("SkyTonight", "ShowRecordDialog", "AlertFirst");
                        SiriShortcutService.ShowRecordController(SiriShortcutIntentName);
                    }

                    // Any button marks the suggestion as made, so the alert is offered only once,
                    // whatever the user chose.
                    States.isSiriSkyTonightShortcutSuggested = true;
                    States.Save();
                }
            );
        }
    }

    public void DonateSiri() {
        SiriShortcutService.DonateInteraction(SiriShortcutIntentName, SiriShortcutDonationPhrase,
            success => {
                if (success) {
                    // The flag is only ever set, and it is saved only on its first successful
                    // donation.
                    if (!States.isSiriSkyTonightShortcutDonated) {
                        States.isSiriSkyTonightShortcutDonated = true;
                        States.Save();
                    }
                }
            }
        );
    }

    public void ShowController() {
        SiriShortcutService.ShowRecordController(SiriShortcutIntentName);

        // "ButtonFirst" is logged only when the user has neither seen the alert nor opened this
        // controller before. "Button" is logged on every call.
        if (!States.isSiriSkyTonightShortcutDialogShown && !States.isSiriSkyTonightShortcutSuggested) {
            Analytics.LogEvent("SkyTonight", "ShowRecordDialog", "ButtonFirst");
        }
        Analytics.LogEvent("SkyTonight", "ShowRecordDialog", "Button");
        
        if (!States.isSiriSkyTonightShortcutDialogShown) {
            // Setting this flag also stops ShowSiriDialogIfNeeded from showing the alert later.
            States.isSiriSkyTonightShortcutDialogShown = true;
            States.Save();
        }
    }
}
