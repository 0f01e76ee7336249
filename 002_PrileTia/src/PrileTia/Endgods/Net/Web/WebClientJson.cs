using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using UnityEngine;

namespace PrileTia.Endgods.Net.Web
{
	/// <summary>
	/// Client of one JSON web API (the account API, the leaderboard API). Each request is posted as
	/// JSON to ServerAddress/name, where name is the request's type name, for example
	/// http://127.0.0.1:8080/account/LoginGuestRequest; the body of a 2xx answer is the response
	/// DTO as JSON. Requests are sent one at a time, in the order they were queued, on a worker
	/// thread; their callbacks run in Update, on the frame loop.
	/// </summary>
	public class WebClientJson : MonoBehaviour
	{
		/// <summary>
		/// Base URL of the API, without a trailing slash.
		/// </summary>
		public string ServerAddress;

		/// <summary>
		/// Milliseconds to wait for an answer before the request fails.
		/// </summary>
		public int Timeout = 30000;

		/// <summary>
		/// Receives a line for each request sent and each answer or error received.
		/// </summary>
		public Action<string> OnMessage;

		private readonly object _lock = new object();
		private readonly Queue<WebRequestItem> _toSend = new Queue<WebRequestItem>();
		private readonly Queue<WebRequestItem> _answered = new Queue<WebRequestItem>();
		private bool _sending;

		private class WebRequestItem
		{
			public string Name;
			public string Url;
			public string Body;
			public Type ResponseType;
			public Action<GenericWebResponse> OnSuccess;
			public Func<GenericWebErrorResponse, bool> OnError;
			public object Response;
			public string Error;
		}

		/// <summary>
		/// Queues one call. onSuccess gets the answer read as TResp; onError gets the failure, and
		/// when it returns true the same request is queued again.
		/// </summary>
		public void QueueRequest<TReq, TResp>(string name, TReq request, Action<GenericWebResponse> onSuccess, Func<GenericWebErrorResponse, bool> onError)
		{
			WebRequestItem item = new WebRequestItem();
			item.Name = name;
			item.Url = ServerAddress + "/" + name;
			item.Body = JsonConvert.SerializeObject(request);
			item.ResponseType = typeof(TResp);
			item.OnSuccess = onSuccess;
			item.OnError = onError;
			Send(item);
		}

		private void Send(WebRequestItem item)
		{
			Message("WebClientJson::Send " + item.Url + " " + item.Body);
			lock (_lock)
			{
				_toSend.Enqueue(item);
				if (!_sending)
				{
					_sending = true;
					Thread worker = new Thread(SendQueued);
					worker.IsBackground = true;
					worker.Name = "WebClientJson";
					worker.Start();
				}
			}
		}

		/// <summary>
		/// Worker thread: sends until the queue is empty, then ends.
		/// </summary>
		private void SendQueued()
		{
			while (true)
			{
				WebRequestItem item;
				lock (_lock)
				{
					if (_toSend.Count == 0)
					{
						_sending = false;
						return;
					}
					item = _toSend.Dequeue();
				}

				Post(item);

				lock (_lock)
				{
					_answered.Enqueue(item);
				}
			}
		}

		private void Post(WebRequestItem item)
		{
			try
			{
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(item.Url);
				request.Method = "POST";
				request.ContentType = "application/json; charset=utf-8";
				request.Timeout = Timeout;
				byte[] body = Encoding.UTF8.GetBytes(item.Body);
				request.ContentLength = body.Length;
				using (Stream stream = request.GetRequestStream())
				{
					stream.Write(body, 0, body.Length);
				}

				using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
				using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
				{
					string text = reader.ReadToEnd();
					item.Response = JsonConvert.DeserializeObject(text, item.ResponseType);
					if (item.Response == null)
					{
						item.Error = "Empty answer";
					}
				}
			}
			catch (WebException ex)
			{
				HttpWebResponse response = ex.Response as HttpWebResponse;
				item.Error = response != null ? "HTTP " + (int)response.StatusCode + " " + response.StatusDescription : ex.Message;
				if (response != null)
				{
					response.Close();
				}
			}
			catch (Exception ex)
			{
				item.Error = ex.Message;
			}
		}

		/// <summary>
		/// Hands the answers that arrived since the last frame to their callbacks.
		/// </summary>
		void Update()
		{
			while (true)
			{
				WebRequestItem item;
				lock (_lock)
				{
					if (_answered.Count == 0)
					{
						return;
					}
					item = _answered.Dequeue();
				}

				if (item.Error == null)
				{
					Message("WebClientJson::Answer " + item.Name + " " + JsonConvert.SerializeObject(item.Response));
					if (item.OnSuccess != null)
					{
						item.OnSuccess(new GenericWebResponse() { Object = item.Response });
					}
				}
				else
				{
					Message("WebClientJson::Error " + item.Name + " " + item.Error);
					if (item.OnError != null && item.OnError(new GenericWebErrorResponse() { Name = item.Name, Message = item.Error }))
					{
						item.Error = null;
						item.Response = null;
						Send(item);
					}
				}
			}
		}

		private void Message(string text)
		{
			if (OnMessage != null)
			{
				OnMessage(text);
			}
		}
	}
}
