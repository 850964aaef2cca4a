/// <summary>
/// Lazily creates one shared instance whose rate, pitch, volume, speaking and availability check
/// all pass through to an Android implementation created in the private constructor.
/// </summary>
public class TextToSpeech {
	private static TextToSpeech instance = null;
	public static TextToSpeech Instance {
		get {
			if (instance == null) {
				instance = new TextToSpeech ();
			}
			return instance;
		}
	}

	public float SpeechRate {
		get { return impl.SpeechRate; }
		set { impl.SpeechRate = value; }
	}

	public float Pitch {
		get { return impl.Pitch; }
		set { impl.Pitch = value; }
	}

	public float Volume {
		get { return impl.Volume; }
		set { impl.Volume = value; }
	}

	private ITextToSpeechImpl impl;

	private TextToSpeech() {
        impl = new TextToSpeechAndroidImpl();
	}

	public void Speak(string text, string localeId) {
		impl.Speak (text, localeId);
	}

	public bool IsAvailable() {
		return impl.IsAvailable ();
	}
}
