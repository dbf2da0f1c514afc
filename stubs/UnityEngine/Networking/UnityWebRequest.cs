// Stand-in for the Unity engine API, written from this project's callers (not the real engine).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	/// <summary>
	/// A real HTTP request made with HttpClient; its result is taken in by the frame loop, so the
	/// operation completes on the main thread.
	/// </summary>
	public class UnityWebRequest : IDisposable
	{
		public enum Result
		{
			InProgress,
			Success,
			ConnectionError,
			ProtocolError,
			DataProcessingError
		}

		private sealed record Response(int Status, string Reason, byte[] Body);

		/// <summary>
		/// The shared HttpClient keeps its default 100-second timeout, after which a request ends
		/// as a ConnectionError; Unity's UnityWebRequest timeout defaults to 0, meaning no timeout.
		/// </summary>
		private static readonly HttpClient http = new HttpClient();
		private static readonly List<UnityWebRequest> pending = new List<UnityWebRequest>();

		private Task<Response> task;
		private UnityWebRequestAsyncOperation operation;
		private byte[] uploadData;
		private string uploadContentType;

		public UnityWebRequest(string url, string method)
		{
			this.url = url;
			this.method = method;
		}

		public string url { get; set; }
		public string method { get; set; }
		public DownloadHandler downloadHandler { get; set; }
		public Result result { get; private set; } = Result.InProgress;
		public string error { get; private set; }
		public long responseCode { get; private set; }
		public bool isDone => operation != null && operation.isDone;

		public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };

		public static UnityWebRequest Post(string uri, WWWForm formData) => new UnityWebRequest(uri, "POST")
		{
			downloadHandler = new DownloadHandlerBuffer(),
			uploadData = formData.data,
			uploadContentType = "application/x-www-form-urlencoded"
		};

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			if (operation != null)
				throw new InvalidOperationException("UnityWebRequest has already been sent; its request cannot be sent again.");
			operation = new UnityWebRequestAsyncOperation(this);
			string requestMethod = method, requestUrl = url, contentType = uploadContentType;
			byte[] body = uploadData;
			task = Task.Run(() => SendAsync(requestMethod, requestUrl, body, contentType));
			pending.Add(this);
			return operation;
		}

		private static async Task<Response> SendAsync(string method, string url, byte[] body, string contentType)
		{
			using var message = new HttpRequestMessage(new HttpMethod(method), url);
			if (body != null)
			{
				message.Content = new ByteArrayContent(body);
				message.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(contentType);
			}
			using HttpResponseMessage response = await http.SendAsync(message).ConfigureAwait(false);
			byte[] bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
			return new Response((int)response.StatusCode, response.ReasonPhrase, bytes);
		}

		internal static void PollAll()
		{
			foreach (UnityWebRequest request in pending.ToArray())
			{
				if (!request.task.IsCompleted)
					continue;
				pending.Remove(request);
				request.Finish();
			}
		}

		internal static void AbortAll()
		{
			foreach (UnityWebRequest request in pending.ToArray())
				request.Dispose();
		}

		private void Finish()
		{
			if (task.IsCompletedSuccessfully)
			{
				Response response = task.Result;
				responseCode = response.Status;
				if (response.Status >= 400)
				{
					downloadHandler?.Receive(response.Body, false);
					result = Result.ProtocolError;
					error = $"HTTP/1.1 {response.Status} {response.Reason}";
				}
				else if (downloadHandler != null && !downloadHandler.Receive(response.Body, true))
				{
					result = Result.DataProcessingError;
					error = "Data processing error, see Download Handler error";
				}
				else
				{
					result = Result.Success;
				}
			}
			else
			{
				result = Result.ConnectionError;
				error = task.Exception?.GetBaseException().Message ?? "Request aborted";
			}
			operation.Complete();
		}

		/// <summary>
		/// A request still in flight is aborted and completes with a connection error.
		/// </summary>
		public void Dispose()
		{
			if (operation == null || operation.isDone || !pending.Remove(this))
				return;
			result = Result.ConnectionError;
			error = "Request aborted";
			operation.Complete();
		}
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		internal UnityWebRequestAsyncOperation(UnityWebRequest webRequest)
		{
			this.webRequest = webRequest;
		}

		public UnityWebRequest webRequest { get; }
	}
}
