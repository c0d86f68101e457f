// Stand-in for the Unity engine's web and media classes (WWW, WWWForm, Texture2D, Material, AudioClip, AudioSource): real HTTP over HttpClient, textures and clips kept as bytes and sizes, nothing drawn or played.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine {
	public enum TextureFormat { ARGB32, RGB24, DXT1, DXT5 }

	public enum FilterMode { Point, Bilinear, Trilinear }

	public enum TextureWrapMode { Repeat, Clamp }

	public class WWWForm {
		internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value) {
			fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
		}
	}

	/// <summary>A download (GET, or POST of a form) over HTTP, or a read of a file:// address; done when isDone.</summary>
	public class WWW : IDisposable, IYield {
		private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

		/// <summary>Downloads finish on the thread pool: keep it from starving while the frame loop holds a thread.</summary>
		static WWW() {
			System.Threading.ThreadPool.SetMinThreads(16, 16);
		}
		private volatile bool _done;
		private byte[] _bytes = new byte[0];
		private string _error;
		public readonly string url;

		public WWW(string url) : this(url, null) {}

		public WWW(string url, WWWForm form) {
			this.url = url;
			Task.Run(() => Fetch(form));
		}

		/// <summary>The address a request really goes to: a host of Player.Hosts is replaced by its address there.</summary>
		private string Address() {
			Uri uri = new Uri(url);
			string to;
			return Player.Hosts.TryGetValue(uri.Host, out to) ? to + uri.PathAndQuery : url;
		}

		private async Task Fetch(WWWForm form) {
			try {
				if (url.StartsWith("file://")) {
					_bytes = File.ReadAllBytes(new Uri(url).LocalPath);
				} else {
					string address = Address();
					HttpResponseMessage response = form == null ? await client.GetAsync(address) : await client.PostAsync(address, new FormUrlEncodedContent(form.fields));
					_bytes = await response.Content.ReadAsByteArrayAsync();
					if (!response.IsSuccessStatusCode) _error = (int) response.StatusCode + " " + response.ReasonPhrase;
				}
			} catch (Exception e) {
				_error = e.Message;
			}
			_done = true;
		}

		public bool isDone {
			get { return _done; }
		}

		bool IYield.keepWaiting {
			get { return !_done; }
		}

		public float progress {
			get { return _done ? 1f : 0f; }
		}

		public string error {
			get { return _done ? _error : null; }
		}

		public byte[] bytes {
			get { return _done ? _bytes : new byte[0]; }
		}

		public string text {
			get { return Encoding.UTF8.GetString(bytes); }
		}

		public Texture2D texture {
			get {
				Texture2D texture = new Texture2D(1, 1);
				LoadImageIntoTexture(texture);
				return texture;
			}
		}

		public void LoadImageIntoTexture(Texture2D texture) {
			texture.LoadImage(bytes);
			texture.source = Path.GetFileNameWithoutExtension(new Uri(url).AbsolutePath);
		}

		public AudioClip GetAudioClip(bool threeD) {
			return new AudioClip(bytes);
		}

		public void Dispose() {
		}

		public static string EscapeURL(string s) {
			return WebUtility.UrlEncode(s);
		}

		public static string UnEscapeURL(string s) {
			return WebUtility.UrlDecode(s);
		}
	}

	public class Texture : Object {
		public int width { get; protected set; }
		public int height { get; protected set; }
		public int anisoLevel { get; set; }
		public FilterMode filterMode { get; set; }
		public float mipMapBias { get; set; }
		public TextureWrapMode wrapMode { get; set; }
	}

	/// <summary>An image kept as its bytes and size; nothing is drawn.</summary>
	public class Texture2D : Texture {
		/// <summary>A blank 1x1 PNG image.</summary>
		internal static readonly byte[] BlankPng = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVR4nGNgAAIAAAUAAXpeqz8AAAAASUVORK5CYII=");
		private byte[] _bytes = new byte[0];
		/// <summary>The file the image came from, without its extension: what the screen shows of it.</summary>
		internal string source;
		/// <summary>After PackTextures: the images in this atlas and where each lies.</summary>
		internal Texture2D[] packed;
		internal Rect[] packedRects;

		public Texture2D(int width, int height) {
			this.width = width;
			this.height = height;
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) {}

		/// <summary>Takes a PNG or JPEG image and reads its size from the header.</summary>
		public bool LoadImage(byte[] data) {
			if (data.Length > 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G') {
				width = BigEndian(data, 16);
				height = BigEndian(data, 20);
			} else if (data.Length > 4 && data[0] == 0xFF && data[1] == 0xD8) {
				int i = 2;
				while (i + 9 < data.Length && data[i] == 0xFF) {
					byte marker = data[i + 1];
					if (marker >= 0xC0 && marker <= 0xC3) {
						height = data[i + 5] << 8 | data[i + 6];
						width = data[i + 7] << 8 | data[i + 8];
						break;
					}
					i += 2 + (data[i + 2] << 8 | data[i + 3]);
				}
				if (width == 0) return false;
			} else {
				return false;
			}
			_bytes = data;
			return true;
		}

		private static int BigEndian(byte[] data, int at) {
			return data[at] << 24 | data[at + 1] << 16 | data[at + 2] << 8 | data[at + 3];
		}

		/// <summary>
		/// Packs the textures into this one in rows, in the order given, shrinking them all until they fit in maximumAtlasSize;
		/// this texture takes the smallest power-of-two size that holds them, and each rectangle is returned in 0..1 units.
		/// </summary>
		public Rect[] PackTextures(Texture2D[] textures, int padding, int maximumAtlasSize) {
			for (float scale = 1f; ; scale *= 0.9f) {
				Rect[] rects = new Rect[textures.Length];
				int x = 0, y = 0, row = 0, used = 0;
				bool fits = true;
				for (int i = 0; i < textures.Length && fits; i++) {
					int w = Math.Max(1, (int) (textures[i].width * scale)), h = Math.Max(1, (int) (textures[i].height * scale));
					if (x > 0 && x + w > maximumAtlasSize) {
						x = 0;
						y += row + padding;
						row = 0;
					}
					rects[i] = new Rect(x, y, w, h);
					x += w + padding;
					row = Math.Max(row, h);
					used = Math.Max(used, x - padding);
					fits = x - padding <= maximumAtlasSize && y + row <= maximumAtlasSize;
				}
				if (!fits) continue;
				width = PowerOfTwo(used);
				height = PowerOfTwo(y + row);
				for (int i = 0; i < rects.Length; i++) rects[i] = new Rect(rects[i].x / width, rects[i].y / height, rects[i].width / width, rects[i].height / height);
				packed = textures;
				packedRects = rects;
				return rects;
			}
		}

		private static int PowerOfTwo(int size) {
			int power = 1;
			while (power < size) power *= 2;
			return power;
		}

		public void Compress(bool highQuality) {
		}
	}

	public class Material : Object {
		public Texture mainTexture { get; set; }
	}

	/// <summary>A sound kept as its bytes; its length is read from a WAV header.</summary>
	public class AudioClip : Object {
		internal readonly byte[] data;

		internal AudioClip(byte[] data) {
			this.data = data;
		}

		public float length {
			get {
				if (data.Length < 44 || Encoding.ASCII.GetString(data, 0, 4) != "RIFF") return 0f;
				int byteRate = BitConverter.ToInt32(data, 28);
				return byteRate > 0 ? (data.Length - 44) / (float) byteRate : 0f;
			}
		}
	}

	/// <summary>A sound player that plays nothing but keeps its state; the screen shows a sound while it would be heard.</summary>
	public class AudioSource : Behaviour {
		public AudioClip clip;
		public bool loop;
		public float volume = 1f;
		private float playedAt = float.NaN;

		public bool isPlaying {
			get { return clip != null && (loop ? !float.IsNaN(playedAt) : Time.time < playedAt + clip.length); }
		}

		public void Play() {
			playedAt = Time.time;
		}

		internal override string Describe() {
			return isPlaying && volume > 0f ? (loop ? "[sound playing, looped]" : "[sound playing]") : null;
		}
	}

	public static class AudioListener {
		public static float volume = 1f;
	}
}
