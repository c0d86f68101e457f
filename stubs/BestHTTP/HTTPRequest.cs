// Stand-in for BestHTTP's HTTPRequest and HTTPResponse: a plain stand-in holding a response's bytes (only an uncalled loader of the game names them).
namespace BestHTTP {
	public class HTTPResponse {
		public byte[] Data { get; internal set; }
	}

	public class HTTPRequest {
		public HTTPResponse Response { get; internal set; }
	}
}
