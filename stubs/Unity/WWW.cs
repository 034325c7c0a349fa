/*
 * Part of the Unity stand-in: WWW and WWWForm. The request runs on one HttpClient in a background
 * task while the main thread polls isDone; an answer of 400 or more sets error to its status line and
 * keeps the body in text, a failed connection sets error and leaves text empty; Dispose cancels the
 * request. Where a request goes is up to the standard http_proxy and https_proxy variables, read once
 * by Mono at the first request. Certificates are checked as the device does, against the system's
 * roots, which here also hold the one in the file that APP_TRUSTED_CERT names, if set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW
	{
		static HttpClient client = new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = Trusted });

		volatile bool done;
		volatile float loaded;
		volatile byte[] body = new byte[0];
		volatile string errorText;
		volatile string bodyText = string.Empty;
		CancellationTokenSource cancel = new CancellationTokenSource();

		public bool isDone { get { return done; } }
		public float progress { get { return loaded; } }
		public string url { get; private set; }
		public byte[] bytes { get { return body; } }
		public string text { get { return bodyText; } }
		public string error { get { return errorText; } }

		public WWW(string url) : this(url, null, null) {}

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			Task.Run(() => Send(postData, headers));
		}

		static bool Trusted(HttpRequestMessage request, X509Certificate2 certificate, X509Chain chain, SslPolicyErrors errors)
		{
			if (errors == SslPolicyErrors.None) return true;
			string file = Environment.GetEnvironmentVariable("APP_TRUSTED_CERT");
			return errors == SslPolicyErrors.RemoteCertificateChainErrors && !string.IsNullOrEmpty(file)
				&& certificate.GetCertHashString() == new X509Certificate2(file).GetCertHashString();
		}

		async Task Send(byte[] postData, Dictionary<string, string> headers)
		{
			try
			{
				HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
				if (postData != null)
				{
					request.Content = new ByteArrayContent(postData);
					request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
				}
				if (headers != null)
				{
					foreach (KeyValuePair<string, string> pair in headers)
					{
						request.Headers.TryAddWithoutValidation(pair.Key, pair.Value);
					}
				}
				using (HttpResponseMessage response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancel.Token))
				{
					long length = response.Content.Headers.ContentLength ?? 0;
					MemoryStream received = new MemoryStream();
					using (Stream stream = await response.Content.ReadAsStreamAsync())
					{
						byte[] buffer = new byte[8192];
						int n;
						while ((n = await stream.ReadAsync(buffer, 0, buffer.Length, cancel.Token)) > 0)
						{
							received.Write(buffer, 0, n);
							if (length > 0) loaded = (float)received.Length / length;
						}
					}
					body = received.ToArray();
					bodyText = Encoding.UTF8.GetString(body);
					if ((int)response.StatusCode >= 400)
					{
						errorText = (int)response.StatusCode + " " + response.ReasonPhrase;
					}
				}
			}
			catch (Exception e)
			{
				bodyText = string.Empty;
				errorText = e.GetBaseException().Message;
			}
			loaded = 1.0f;
			done = true;
		}

		public void Dispose()
		{
			cancel.Cancel();
		}
	}

	public class WWWForm
	{
		StringBuilder fields = new StringBuilder();

		public void AddField(string fieldName, string value)
		{
			if (fields.Length > 0) fields.Append('&');
			fields.Append(Uri.EscapeDataString(fieldName)).Append('=').Append(Uri.EscapeDataString(value ?? string.Empty));
		}

		public byte[] data { get { return Encoding.UTF8.GetBytes(fields.ToString()); } }
	}
}
