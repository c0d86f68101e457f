/*
 * Loads textures and audio clips by URL into one static cache keyed by URL. Each request tries
 * four sources in order: the memory cache, media packaged with the update manager, a download
 * already in flight, and a new download through IO.request. While a download is pending,
 * _requested marks the URL and later callers wait in _callbacks. When it finishes, all of them get
 * the result. preloadTextures chains texture loads one at a time through PreloadNext, and the
 * texture helpers name each texture from a running counter.
 */
using System.Collections;
using Boo.Lang;
using BestHTTP;
using UnityEngine;

[System.Serializable]
public class Assets {
	
	/// <summary>
	/// Holds textures and clips under their full URL; nothing in this class removes entries.
	/// </summary>
	private static Hashtable _cache = new Hash();
	/// <summary>
	/// Marks URLs with a download in flight. When set, new callers queue instead of downloading
	/// again.
	/// </summary>
	private static Hashtable _requested = new Hash();
	private static Hashtable _callbacks = new Hash();

	/// <summary>
	/// Incremented for each named texture, giving names "1", "2", "3" and so on.
	/// </summary>
	private static int texture_counter = 0;

	private static Hashtable _sprite_keys = new Hash { { "a0", 1 }, { "a45", 1 }, { "a90", 1 }, { "a135", 1 }, { "a180", 1 }, { "a225", 1 }, { "a270", 1 }, { "a315", 1 } };
	
	
	public static void get_texture(string url, ICallable callback) {
		// An empty URL returns without ever calling the callback.
		if (url == string.Empty ) return;
		
		// For example, media_path + "/img/a.png?v=3" becomes "img/a.png", which is the name
		// checked against packaged media.
		string fileName = getFileNameFromUrl(url);
		
		if ( _cache[url] != null ) {
			callback.Call(new object[] { _cache[url] });
		}
		else if ( Main.instance.updateManager.isMediaFilePackaged( fileName ) ) {
			// Stored under the URL, so later calls hit the cache.
			_cache[url] = Main.instance.updateManager.getMediaFilePackagedData( fileName, typeof(Texture2D));
			callback.Call(new object[] { _cache[url] });
		}
		else if ( _requested[url] != null ) {
			if ( _callbacks[url] == null ) _callbacks[url] = new UnityScript.Lang.Array();
			(_callbacks[url] as UnityScript.Lang.Array).push(callback);
			return;
		}
		else {
			// The mark is set before the request starts, so calls arriving meanwhile are queued.
			_requested[url] = 1;
			
			Hashtable options = new Hashtable();
			options.Add("type", "texture");
			// auto download and cache the images from fb graph to avoid calling the web more than once
			if (url.IndexOf("graph.facebook.com") > -1)
				options.Add("cache", true);
			
			IO.request( url , new Hash() , delegate(Texture2D response) {
				// On a null response nothing is cached; the caller and the queued callbacks get
				// null, and the mark is cleared so that a later call downloads again.
				if(response) {
					_cache[url] = response;
					callback.Call(new object[] { _cache[url] });
					
					// With no queued callers the mark stays set. Later calls check _cache first,
					// so they never reach it.
					if  (_callbacks[url] != null ) {
						UnityScript.Lang.Array arr = _callbacks[url] as UnityScript.Lang.Array;
						for (int i=0;i<arr.Count;i++) (arr[i] as ICallable).Call(new object[] { _cache[url] });
						_callbacks.Remove(url);
						_requested.Remove(url);
					}
				}
				else {
					UnityScript.Lang.Array arr = _callbacks[url] as UnityScript.Lang.Array;
					_callbacks.Remove(url);
					_requested.Remove(url);
					callback.Call(new object[] { null });
					if (arr != null) for (int i=0;i<arr.Count;i++) (arr[i] as ICallable).Call(new object[] { null });
				}
			} , options);
		}
	}
	
	public static void get_audio(string url, ICallable callback) {
		if (url == string.Empty ) return;
		
		string fileName = getFileNameFromUrl(url);
		
		if ( _cache[url] != null ) {
			callback.Call(new object[] { _cache[url] });
		}
		else if ( Main.instance.updateManager.isMediaFilePackaged( fileName ) ) {
			_cache[url] = Main.instance.updateManager.getMediaFilePackagedData( fileName, typeof(AudioClip));
			callback.Call(new object[] { _cache[url] });
		}
		else if ( _requested[url] != null ) {
			if ( _callbacks[url] == null ) _callbacks[url] = new UnityScript.Lang.Array();
			(_callbacks[url] as UnityScript.Lang.Array).push(callback);
			return;
		}
		else {
			_requested[url] = 1;
			// Unlike a texture failure, the first caller gets no call at all on failure.
			IO.request( url , new Hash() , delegate(AudioClip response) {
				if(response) {
					_cache[url] = response;
					callback.Call(new object[] { _cache[url] });
					
					if  (_callbacks[url] != null ) {
						UnityScript.Lang.Array arr = _callbacks[url] as UnityScript.Lang.Array;
						for (int i=0;i<arr.Count;i++) (arr[i] as ICallable).Call(new object[] { _cache[url] });
						_callbacks.Remove(url);
						_requested.Remove(url);
					}
				}
				// A failed clip is not played: the mark and the queue are cleared, so a later call
				// downloads again (a null clip would fail in SoundController.Play).
				else {
					_callbacks.Remove(url);
					_requested.Remove(url);
				}
			}, new Hash { { "type", "audio" } } );
		}
	}
	
	/*
	https://developer.android.com/training/displaying-bitmaps/load-bitmap.html
	https://groups.google.com/forum/#!topic/android-developers/gA_6hhxFhfI
	https://groups.google.com/forum/#!topic/android-developers/9EL_5MXtbVg
	*/
	public static Texture2D get_mip_map_texture_from_response( WWW httpResponse ) {
		// The 1x1 size only starts the texture; loading the image replaces its size and contents.
		Texture2D texture = new Texture2D(1, 1, TextureFormat.DXT5, false);
        httpResponse.LoadImageIntoTexture( texture );
		
		texture_counter++;
		texture.name = texture_counter.ToString();
		return texture;
	}
	
	public static Texture2D get_mip_map_texture_from_response( HTTPRequest request ) {
		Texture2D texture = new Texture2D(1, 1);
        // LoadImage decodes the downloaded image bytes and resizes the texture to fit them.
        texture.LoadImage( request.Response.Data );
		
		texture_counter++;
		texture.name = texture_counter.ToString();
		return texture;
	}
	
	/// <summary>
	/// Only names the given texture and returns the same object.
	/// </summary>
	public static Texture2D get_mip_map_texture_from_resource( Texture2D texture ) {
		texture_counter++;
		texture.name = texture_counter.ToString();
		return texture;
	}
	

	
	/// <summary>
	/// Each loaded texture calls PreloadNext with index + 1. For three URLs this runs 0, 1, 2, and
	/// then at index 3 calls the final callback. An empty array calls the callback at once.
	/// </summary>
	public static void preloadTextures( UnityScript.Lang.Array urls , int index, ICallable callback ) {
		
		if (index < urls.length) {
			
			string url = urls[index] as string;
			get_texture( url , new PreloadNext(urls, index + 1, callback) );
		}
		else if (callback != null) callback.Call(new object[0]);
		
	}
	
	
	public static string getFileNameFromUrl( string url ) {
		url = url.Replace(__Config.media_path+"/", string.Empty);
		
		// Keeps the part before the first '?' and drops any query string.
		string[] urlSplit = url.Split("?"[0]);
		url = urlSplit[0];
		
		return url;
	}

	/// <summary>
	/// An ICallable that ignores its arguments and resumes the preload chain at its stored index.
	/// </summary>
	private class PreloadNext : ICallable {
		private UnityScript.Lang.Array urls;
		private int index;
		private ICallable callback;

		public PreloadNext( UnityScript.Lang.Array urls, int index, ICallable callback ) {
			this.urls = urls;
			this.index = index;
			this.callback = callback;
		}

		public object Call( object[] args ) {
			preloadTextures(urls, index, callback);
			return null;
		}
	}
}
