/*
 * Plays sound effects and background music by adding AudioSource components to game objects, and
 * skips them when stored settings turn music or sounds off. Play and PlayById look up an item
 * config, loadAndPlay reads its C.bg, C.lp and C.vl values and builds a media URL, and PlayClip
 * attaches a source and loads the clip asynchronously. Only one background source is tracked in
 * bg_source, and starting a new one stops the old one first. Start sets the shared instance and
 * the default Audio_Listener object, so it must run before these calls.
 */
using System.Collections;
using Boo.Lang;
using UnityEngine;

// SOUND CONTROLLER
[System.Serializable]
public class SoundController : MonoBehaviour
{
    [System.NonSerialized]
    public static SoundController instance;
	
	public GameObject Audio_Listener;
	internal bool play_music;
	internal bool play_sounds;
	
	private AudioSource bg_source;

    public virtual void Start() {
        instance = this;
        Audio_Listener = UIController.instance.UICamera.gameObject;
    }

	/// <summary>
	/// A missing setting defaults to "1", and any other stored value turns that channel off. Music
	/// is started or stopped to match right away.
	/// </summary>
	public virtual void loadSoundConf() {
		play_music = LocalStore.getLocalSetting("mus", "1") == "1";
		play_sounds = LocalStore.getLocalSetting("snd", "1") == "1";
		if(!play_music) instance.stopBackgroundMusic();
		else instance.playBackgroundMusic();
		
		NGUITools.soundVolume = !play_sounds ? 0 : 1f;
	}

	public virtual void Play(string sound_name) {
		Play(sound_name, Audio_Listener, new Hash {});
	}
	public virtual void Play(string sound_name, GameObject source, Hashtable options) {
		Hashtable itemConf = (Hashtable) Items.getGroupItem("SOUND_ASSETS", sound_name);
		loadAndPlay(itemConf, source, options);
	}
	
	public virtual void PlayById(string item_id, GameObject target) {
		Hashtable itemConf = Items.getItem(item_id);
		loadAndPlay(itemConf, target);
	}

	public virtual void loadAndPlay(Hashtable itemConf, GameObject source) {
		loadAndPlay(itemConf, source, new Hash {});
	}
	public virtual void loadAndPlay(Hashtable itemConf, GameObject source, Hashtable options) {
		// Flags and volume come from the config's C table. Volume is a percentage, so a missing
		// C.vl means 100, which is full volume.
		bool is_background = Util.getInt(itemConf, "C.bg", 0) == 1;
		bool is_loop = Util.getInt(itemConf, "C.lp", 0) == 1;
		int volume = Util.getInt(itemConf, "C.vl", 100);
		
		if(is_background) {
			if(!play_music) return;
		} else {
			if(!play_sounds) return;
		}
		
		if(itemConf != null) {
			string url = __Config.media_path + "/" + (itemConf["C"] as Hashtable)["m"].ToString();
			PlayClip(url, source, volume, is_background, is_loop);
		}
	}
	
	private AudioSource PlayClip(string url, GameObject source, int volume, bool is_background, bool is_loop){
		if(source == null) source = Audio_Listener;
		AudioSource _source = (AudioSource) source.AddComponent(typeof(AudioSource));
		// The int is cast before dividing, so a volume of 50 gives 0.5 rather than an integer 0,
		// and 100 gives 1.
		_source.volume = (float) volume / 100;
		
		if(is_background) {
			// A new background track first destroys the previous background source, so no more
			// than one background source plays.
			if(bg_source) stopBackgroundMusic();
			bg_source = _source;
		}
		
		// The clip arrives later, and by then the source may have been destroyed, for example by
		// stopBackgroundMusic, so the callback checks it first.
		Assets.get_audio(url, new CallableAction<AudioClip>(delegate(AudioClip response) {
			if(_source != null) {
				_source.clip = response;
				if(is_loop) _source.loop = true;
				else {
					// A non-looping source removes itself once the clip length has passed. A
					// source object named temp_sound_src is removed along with it.
					Object.Destroy(_source, _source.clip.length);
					if(source.name == "temp_sound_src") Object.Destroy(source, _source.clip.length);
				}
				_source.Play();
			}
		}));
		return _source;
	}
	public virtual void stopBackgroundMusic() {
		if(bg_source) {
			Object.Destroy(bg_source);
			bg_source = null;
		}
	}
	public virtual void playBackgroundMusic() {
		// The list has one entry, so Random.RandomRange(0, 1) always picks index 0.
		UnityScript.Lang.Array tracks = new string[]{"BG_MUSIC"};
		// Does nothing while background music is already playing or when music is turned off.
		if(!bg_source && play_music) {
			int track_index = Random.RandomRange(0, tracks.Count);
			instance.Play(tracks[track_index] as string, Audio_Listener, new Hash {});
		}
	}
}
