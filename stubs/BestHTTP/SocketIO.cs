// Replacement for BestHTTP.SocketIO (the socket.io client): hands on to the NuGet package SocketIOClient and calls its handlers on the main thread, as BestHTTP does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using SocketIOClient;
using UnityEngine;

namespace BestHTTP.SocketIO {
	public delegate void SocketIOCallback(Socket socket, Packet packet, params object[] args);

	public class SocketOptions {
		public bool AutoConnect { get; set; }
	}

	/// <summary>One received event: its name and its arguments as JSON.</summary>
	public class Packet {
		private readonly string eventName;
		private readonly string[] arguments;

		internal Packet(string eventName, string[] arguments) {
			this.eventName = eventName;
			this.arguments = arguments;
		}

		/// <summary>The payload without the event name: the arguments as a JSON array, or without the brackets if removeArrayMarks.</summary>
		public string RemoveEventName(bool removeArrayMarks) {
			string joined = string.Join(",", arguments);
			return removeArrayMarks ? joined : "[" + joined + "]";
		}

		internal static Packet Parse(string eventName, string rawText) {
			List<string> items = new List<string>();
			if (!string.IsNullOrEmpty(rawText)) {
				using (JsonDocument doc = JsonDocument.Parse(rawText.Substring(rawText.IndexOf('[')))) {
					foreach (JsonElement item in doc.RootElement.EnumerateArray()) items.Add(item.GetRawText());
				}
				if (items.Count > 0 && items[0] == JsonSerializer.Serialize(eventName)) items.RemoveAt(0);
			}
			return new Packet(eventName, items.ToArray());
		}
	}

	public class Socket {
		private readonly SocketManager manager;
		private readonly Dictionary<string, List<SocketIOCallback>> handlers = new Dictionary<string, List<SocketIOCallback>>();
		private readonly HashSet<SocketIOCallback> once = new HashSet<SocketIOCallback>();

		internal Socket(SocketManager manager) {
			this.manager = manager;
		}

		public bool IsOpen {
			get { return manager.client != null && manager.client.Connected; }
		}

		public void On(string eventName, SocketIOCallback callback) {
			List<SocketIOCallback> list;
			if (!handlers.TryGetValue(eventName, out list)) {
				handlers[eventName] = list = new List<SocketIOCallback>();
				if (manager.client != null) manager.Listen(eventName);
			}
			list.Add(callback);
		}

		public void Once(string eventName, SocketIOCallback callback) {
			once.Add(callback);
			On(eventName, callback);
		}

		public void Emit(string eventName, params object[] args) {
			if (manager.client != null) manager.client.EmitAsync(eventName, args);
		}

		internal IEnumerable<string> EventNames {
			get { return handlers.Keys; }
		}

		/// <summary>Runs the handlers of the event; called on the main thread.</summary>
		internal void Dispatch(string eventName, Packet packet) {
			List<SocketIOCallback> list;
			if (!handlers.TryGetValue(eventName, out list)) return;
			foreach (SocketIOCallback callback in list.ToArray()) {
				if (once.Remove(callback)) list.Remove(callback);
				callback(this, packet);
			}
		}
	}

	/// <summary>The connection to a socket.io server at a full address such as http://host:port/socket.io/.</summary>
	public class SocketManager {
		internal SocketIOClient.SocketIO client;
		private readonly Uri uri;
		private readonly HashSet<string> listened = new HashSet<string>();
		private static readonly string[] ownEvents = { "connect", "disconnect", "error" };

		public Socket Socket { get; private set; }

		public SocketManager(Uri uri, SocketOptions options) {
			this.uri = uri;
			Socket = new Socket(this);
		}

		public void Open() {
			SocketIOOptions options = new SocketIOOptions();
			options.Path = uri.AbsolutePath.TrimEnd('/');
			options.Reconnection = false;
			client = new SocketIOClient.SocketIO(new Uri(uri.GetLeftPart(UriPartial.Authority)), options);
			client.OnConnected += (sender, e) => Post("connect", null);
			client.OnDisconnected += (sender, reason) => Post("disconnect", null);
			client.OnError += (sender, error) => Post("error", null);
			listened.Clear();
			foreach (string eventName in Socket.EventNames.ToArray()) Listen(eventName);
			Player.Quitting += Close;
			SocketIOClient.SocketIO connecting = client;
			Task.Run(async () => {
				try {
					await connecting.ConnectAsync();
				} catch (Exception e) {
					Debug.Log("socket.io connect failed: " + e.Message);
					Post("error", null);
				}
			});
		}

		internal void Listen(string eventName) {
			if (Array.IndexOf(ownEvents, eventName) >= 0 || !listened.Add(eventName)) return;
			client.On(eventName, context => {
				Post(eventName, context.RawText);
				return Task.CompletedTask;
			});
		}

		private void Post(string eventName, string rawText) {
			Packet packet = Packet.Parse(eventName, rawText);
			Player.Post(() => Socket.Dispatch(eventName, packet));
		}

		public void Close() {
			Player.Quitting -= Close;
			SocketIOClient.SocketIO closing = client;
			client = null;
			if (closing != null) Task.Run(async () => {
				try {
					await closing.DisconnectAsync();
				} catch (Exception) {
				}
				closing.Dispose();
			});
		}
	}
}
