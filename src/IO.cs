using System;
using System.Collections;
using System.Globalization;
using Boo.Lang;
using UnityEngine;

/// <summary>
/// The link to the game's server. api posts its params as a form to __Config.api_path + "/" +
/// endpoint and hands the parsed JSON reply first to the ON_IO_RESPONSE listeners of
/// Main.instance.io, then to the callback; request fetches text, textures or audio.
/// </summary>
[Serializable]
public class IO : EventDispatcher
{
	/// <summary>
	/// Seconds between two tries of a failed call.
	/// </summary>
	private const float RETRY_DELAY = 3f;

	public static void api(string endpoint, Hashtable @params, Action<Hashtable> callback, Hashtable options)
	{
		api(endpoint, @params, new CallableAction<Hashtable>(callback), options);
	}

	/// <summary>
	/// Options: "signed" (unless false, the user's signature and the session id go with the call),
	/// "show_err" (unless false, a failed call is told to the player), "no_retry" (a failed call is
	/// not tried again and the callback gets {status:"f", err:"io"}), "cache_url" (the reply is read
	/// from that file instead).
	/// </summary>
	public static void api(string endpoint, Hashtable @params, ICallable callback, Hashtable options)
	{
		Main.instance.StartCoroutine(_api(endpoint, @params, callback, options ?? new Hash()));
	}

	private static IEnumerator _api(string endpoint, Hashtable @params, ICallable callback, Hashtable options)
	{
		WWWForm form = new WWWForm();
		foreach (DictionaryEntry field in @params)
			form.AddField(field.Key.ToString(), Convert.ToString(field.Value, CultureInfo.InvariantCulture));
		if (!object.Equals(options["signed"], false))
		{
			form.AddField("_us", Main.instance.user.getSig());
			form.AddField("_ss", Main.instance.session_id);
		}
		bool told = false;
		while (true)
		{
			WWW www = options["cache_url"] != null ? new WWW((string) options["cache_url"]) : new WWW(__Config.api_path + "/" + endpoint, form);
			yield return www;
			Hashtable response = www.error == null ? JSONUtils.ParseJSON(www.text) : null;
			if (response == null && object.Equals(options["no_retry"], true))
				response = new Hash { { "status", "f" }, { "err", "io" } };
			if (response != null)
			{
				Main.instance.io.fireEvent("ON_IO_RESPONSE", new Hash { { "response", response } });
				if (callback != null) callback.Call(new object[] { response });
				yield break;
			}
			if (!told && !object.Equals(options["show_err"], false))
			{
				told = true;
				Util.showNotification("Unable to reach the server. Retrying...", "gf");
			}
			yield return new WaitForSeconds(RETRY_DELAY);
		}
	}

	/// <summary>
	/// Fetches url and calls back with its text, or with a Texture2D or an AudioClip when the
	/// "type" option is "texture" or "audio"; null on failure, unless "wait_till_success" makes it
	/// try again until it succeeds. "cache" keeps the downloaded file and reads it next time.
	/// </summary>
	public static void request<T>(string url, Hashtable @params, Action<T> callback, Hashtable options)
	{
		Main.instance.StartCoroutine(_request(url, options, delegate(object response) { callback((T) response); }));
	}

	private static IEnumerator _request(string url, Hashtable options, Action<object> callback)
	{
		string cached = Application.persistentDataPath + "/cache/url/" + SecureHash.sha256(url, string.Empty);
		bool keep = object.Equals(options["cache"], true);
		while (true)
		{
			WWW www = new WWW(keep && System.IO.File.Exists(cached) ? new Uri(cached).AbsoluteUri : url);
			yield return www;
			if (www.error == null)
			{
				if (keep)
				{
					System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(cached));
					System.IO.File.WriteAllBytes(cached, www.bytes);
				}
				if (object.Equals(options["type"], "texture"))
					callback(Assets.get_mip_map_texture_from_response(www));
				else if (object.Equals(options["type"], "audio"))
					callback(www.GetAudioClip(false));
				else
					callback(www.text);
				yield break;
			}
			if (!object.Equals(options["wait_till_success"], true))
			{
				callback(null);
				yield break;
			}
			yield return new WaitForSeconds(RETRY_DELAY);
		}
	}
}
