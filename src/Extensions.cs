using System;
using System.Net;
using log4net;
using System.Net.NetworkInformation;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.DirectoryServices.AccountManagement;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Belrabex.Utilities.Configuration.DebugFlags;

namespace Belrabex.Utilities
{
	public static class Extensions
	{
		private static readonly ILog log = LogManager.GetLogger(typeof (Extensions));

		/// <summary>
		/// Creates an MD5 hash of a file stream. 
		/// Resets the stream position to the beginning for use after this method.
		/// </summary>
		/// <param name="fs">The file stream to parse.</param>
		/// <returns>A string containing a hex representation of the MD5 hash.</returns>
		public static string Md5Hash(this FileStream fs)
		{
			// ComputeHash reads from the current position to the end of the stream. A stream that
			// is already partly read is hashed only from that point on.
			byte[] hash = System.Security.Cryptography.MD5.Create().ComputeHash(fs);
			// The hash is 16 bytes, each written as two uppercase hex digits, so the result is
			// always 32 characters.
			string results = String.Join("", hash.Select(a => a.ToString("x2").ToUpper()).ToList());
			// The position is rewound afterwards so callers can read the file again from the
			// start.
			fs.Position = 0;
			return results;
		}

		/// <summary>
		/// Ensures that we write out a warning to the trace system if a logged 
		/// background task fails.
		/// Recommended by Microsoft: 
		/// https://msdn.microsoft.com/en-us/library/dd997415(VS.110).aspx
		/// </summary>
		/// <param name="task">A task that we want to execute</param>
		public static Task WithExceptionHandling(this Task task, Action<Exception> exHandler=null, Action<TaskStatus> taskStatusHandler = null)
		{
			// This continuation runs only when the task faults or is cancelled. The original task
			// is returned rather than the continuation, so callers still await the real result.
			task.ContinueWith(t => TaskWork(exHandler, taskStatusHandler,  t),
				TaskContinuationOptions.NotOnRanToCompletion);

			return task;
		}

		public static Task<T> WithExceptionHandling<T>(this Task<T> task, Action<Exception> exHandler = null, Action<TaskStatus> taskStatusHandler = null)
		{
			// This casts to the non-generic overload to share its logic, then returns the typed
			// task so callers keep the result type.
			WithExceptionHandling((Task)task, exHandler, taskStatusHandler);
			return task;
		}

		private static void TaskWork(Action<Exception> exHandler, Action<TaskStatus> taskStatusHandler, Task a)
		{
			try
			{
				// Check for exceptions and dispatch them if
				// specified
				if (a.Exception != null)
				{
					if (exHandler != null)
					{
						// Flatten unwraps nested AggregateExceptions, so the handler gets each
						// inner exception separately. A cancelled task has no Exception, so only
						// the status handler runs for it.
						foreach (Exception ex in a.Exception.Flatten().InnerExceptions)
						{
							exHandler(ex);
						}
					}
				}

				// Dispatch status 
				if (taskStatusHandler != null)
				{
					taskStatusHandler(a.Status);
				}

			}

			catch (Exception ex)
			{
				// Exceptions thrown by the handlers are logged and swallowed, so the continuation
				// itself never faults.
				log.Warn(@"Invoking exception handler caused an exception!", ex);
			}
		}


		/// <summary>
		/// Tries to get a pointer to the internal exception handler.
		/// </summary>
		public static Action<Exception> DefaultExceptionLogger(this ILog log)
		{
			return s => log.Warn("Background task failed", s);
		}

		/// <summary>
		/// Default handler for logging Task status
		/// </summary>
		public static Action<TaskStatus> DefaultStatusLogger(this ILog log)
		{
			return s => log.DebugFormat(@"Task completed with status: {0}", s);
		}

		public static HttpWebRequest ToWebReq(this string url, string userAgent=null)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
			if (String.IsNullOrEmpty(userAgent))				// then use default
			{
				request.UserAgent = "AlvelioService-" + AgentInfo.FileVersion + "-" + Extensions.OsInfo.Value;
			}
			else
			{
				request.UserAgent = userAgent;
			}

			// Any DNS lookup runs on a separate task, so the request is returned without waiting
			// for it.
			url.DebugDnsInfo();
			DebugFlagsCtrl.AssumeSet(CommonHeimdalData.Registry.DumpUrlsDebugFlag, // Primitive profiling/tracing
				() => log.DebugFormat(@"Sending {0} -> {1}, Web proxy {2}",
					url,
					request.UserAgent,
					request.Proxy.GetProxy(new Uri(@"http://" + CommonHeimdalData.SecDNS.TestDnsHostname))
				));

			return request;
		}

		public static string ToString(this List<IPAddress> l, string delim)
		{
			if (l == null)
			{
				// A null list gives a marker string instead of throwing.
				return "NULL_LIST";
			}
			return String.Join(delim, l);
		}

		public static string ToString(this IPAddressCollection l, string delim)
		{
			return String.Join(delim, l);
		}

		public static void DebugDnsInfo(this string url)
		{
			// Debug output mainly
			DebugFlagsCtrl.AssumeSet
				(CommonHeimdalData.Registry.ClientDnsResolveDebugFlag,
				() => Task.Factory.StartNew(() =>
				{
					{
						var sw = Stopwatch.StartNew();
						try
						{
							// A malformed URL or a failed lookup is only logged at debug level.
							// The elapsed time is logged in the finally block whether or not it
							// succeeded.
							Uri uri = new Uri(url);
							IPHostEntry ipDns = Dns.GetHostEntry(uri.DnsSafeHost);
							log.DebugFormat(
								@"Resolving proxy and server hostnames {0}, {1}, {2}", url,
								uri.DnsSafeHost, @"Addresses: " + String.Join<IPAddress>(@", ", ipDns.AddressList) +
								               @"Aliases: " + String.Join(@", ", ipDns.Aliases));
						}
						catch (Exception ex)
						{
							log.Debug(@"Exception in hostname resolution " + url, ex);
						}
						finally
						{
							sw.Stop();
							log.DebugFormat(@"Took time to resolve: {0}", sw.Elapsed);
						}
					}
				}
				).WithExceptionHandling(log.DefaultExceptionLogger(), log.DefaultStatusLogger()));
		}

		public class WebDownload : WebClient
		{
			/// <summary>
			/// Time in milliseconds
			/// </summary>
			public int Timeout { get; set; }

			/// <summary>
			/// The default timeout is 60000 ms, which is 60 seconds.
			/// </summary>
			public WebDownload()
				: this(60000) { }

			public WebDownload(int timeout)
			{
				this.Timeout = timeout;
			}

			protected override WebRequest GetWebRequest(Uri address)
			{
				var request = base.GetWebRequest(address);
				// WebClient has no timeout setting of its own, so it is applied to every request
				// it creates.
				request.Timeout = this.Timeout;
				return request;
			}
		}

		public static WebClient NewWebClient()
		{
			WebClient client = new WebClient();
			client.Headers.Add(System.Net.HttpRequestHeader.UserAgent, @"AlvelioService-" + AgentInfo.FileVersion + "-" + OsInfo.Value);
			return client;
		}

		/// <summary>
		/// This is computed once, on first use, so the other helpers do not need OSInfo's WMI query.
		/// </summary>
		private static readonly Lazy<string> OsInfo = new Lazy<string>(OSInfo.GetOsInfo);
	}
}
