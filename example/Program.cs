// The start: does the host's part on the Unity stand-in from stubs/ (builds the scene that a scene file
// would hold, runs the frames) and sets the real scripts going. The stand-in prints what plays and stops.
using System.Collections.Generic;
using SelviNia.AddressableUtilities;
using SelviNia.Audio;
using SelviNia.TickSystem;
using StandIn;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Audio;
using UnityEngine.UI;

// One second at 0.05 s a frame is Math.Round(1 / 0.05) = 20 frames for each Engine.Run(1f,
// FrameTime) below.
const float FrameTime = 0.05f;
// Samples are seconds times 44100 at 44100 Hz, so the clip's length is the seconds given. For
// example, 1.5 gives 66150 samples, a 1.5 s clip. The int cast drops any fraction of a sample.
AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(seconds * 44100), 2, 44100, false);
// Builds one mixer setting as name and value pairs. Serialized.Set turns each such object[] inside
// the object[][] into one element of the audioMixerSettings array.
object[] Channel(AudioChannel channel, int limit) => new object[] { "name", channel.ToString(), "audioChannel", channel, "audioMixer", new AudioMixerGroup { name = channel.ToString() }, "maxAudioLimit", limit };

GameObject tickSystem = new GameObject("TimeTickSystem");
tickSystem.AddComponent<TimeTickSystem>();

AudioSystem audioSystem = Serialized.Set(new GameObject("AudioSystem").AddComponent<AudioSystem>(),
    "audioMixerSettings", new[] { Channel(AudioChannel.Music, 1), Channel(AudioChannel.Sfx, 3), Channel(AudioChannel.Ui, 3) },
    "buttonsSfx", new[] { Clip("Click", 0.2f), Clip("Tap", 0.2f) },
    "startPool", 3);
audioSystem.Initialize();

Addressables.Catalog["music/night"] = Clip("Night", 2f);
MusicPlayer musicPlayer = Serialized.Set(new GameObject("MusicPlayer").AddComponent<MusicPlayer>(),
    "startClips", new List<AudioClip> { Clip("Opening", 1.5f) },
    "musicClips", new List<AudioClip> { Clip("Day", 2f) },
    "addressableMusicClips", new List<AssetReferenceAudioClip> { new AssetReferenceAudioClip("music/night") },
    "autoStartMusicLoop", true,
    "autoStartMusicDelaySeconds", 0.5f,
    "pauseRange", new Vector2(0.5f, 1f));

GameObject button = new GameObject("Button");
button.AddComponent<AudioTriggerButton>();

GameObject door = new GameObject("Door");
// The door is inactive, so its components' Awake and OnEnable wait until the door is enabled
// below.
door.SetActive(false);
door.transform.position = new Vector3(3, 0, 1);
Serialized.Set(door.AddComponent<AudioTriggerOnActivate>(), "sfxChannel", AudioChannel.Sfx, "sfxClip", Clip("Creak", 0.5f));

Engine.Run(1f, FrameTime);
Debug.Log("The button is clicked");
button.GetComponent<Button>().onClick.Invoke();
Engine.Run(1f, FrameTime);
Debug.Log("The door is enabled");
door.SetActive(true);
Engine.Run(7f, FrameTime);

Debug.Log("The scene is destroyed");
foreach (GameObject root in new[] { musicPlayer.gameObject, button, door, audioSystem.gameObject, tickSystem })
{
    Object.Destroy(root);
}
Engine.Run(3f, FrameTime);
