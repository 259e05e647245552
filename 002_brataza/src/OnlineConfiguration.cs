/*
 * OnlineConfiguration is the XML shape of the downloaded settings, and OnlineConfigurationManager
 * copies it into a process-wide instance made by Create. The constructor loads any cached copy
 * first, then always starts a new download and reloads from it. CompleteWaiter completes once,
 * either at once from a valid cache or later with the download result. The continuation is
 * scheduled on the current synchronization context, so Create must run on a thread that has one,
 * such as the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Threading.Tasks;
using brataza.Helper;
using System.IO;
using System.Net;

namespace brataza
{
	public class OnlineConfiguration
	{
		/// <summary>
		/// Serialized as an attribute of the root element, not as a child element.
		/// </summary>
		[XmlAttribute]
		public string Version { get; set; }

		public bool IsTranslationEnabled { get; set; }

		public string[] Languages4ReportIssue { get; set; }

		public int FeedbackIssueVersion { get; set; }

		public ReportIssueModule ReportIssueModule { get; set; }

		public SupportedProductGroup[] SupportedProductGroups { get; set; }

		public SupportedProduct[] SupportedProducts { get; set; }
	}

	/// <summary>
	/// Contains online configuration fetched from internet, serve for all modules.
	/// </summary>
	sealed class OnlineConfigurationManager
	{
		const string onlineConfigName = "OnlineConfig";
		const string onlineConfigUri = "https://downloads.example/config.xml";
		// app.dat setting that points the download elsewhere, e.g. at a server on this machine
		const string onlineConfigUriKey = "OnlineConfigUri";

		/// <summary>
		/// Null until Create has been called.
		/// </summary>
		public static OnlineConfigurationManager Instance { get; private set; }

		public static void Create()
		{
			Instance = new OnlineConfigurationManager();
		}

		public string Version
		{
			get;
			set;
		}

		public bool IsTranslationEnabled
		{
			get;
			private set;
		}

		public List<string> Languages4ReportIssue
		{
			get;
			private set;
		}

		public int FeedbackIssueVersion
		{
			get;
			private set;
		}

		/// <summary>
		/// Completes with the first result only; later results are dropped by TrySetResult.
		/// </summary>
		public Task<WebOpeationResult> CompleteWaiter { get; private set; }

		public ReportIssueModule ReportIssueModule
		{
			get;
			private set;
		}

		public SupportedProductGroup[] SupportedProductGroups
		{
			get;
			private set;
		}

		public SupportedProduct[] SupportedProducts { get; set; }

		OnlineConfigurationManager()
		{
			var completeTaskSource = new TaskCompletionSource<WebOpeationResult>();
			this.CompleteWaiter = completeTaskSource.Task;
			// These defaults remain when neither the cache nor the download yields a readable
			// file.
			this.Version = "1.0";

			this.FeedbackIssueVersion = 0;

			var downloader = new HttpFileDownloader(Path.Combine(LocalStorageManager.Instance.LocalStoragePath, onlineConfigName));

			// A stored setting replaces the built-in address; a missing or non-string value makes
			// the as cast null, so the default is used.
			string configUri = LocalStorageManager.Instance.LocalPropertyStorage.Get(onlineConfigUriKey) as string ?? onlineConfigUri;
			string filePath = downloader.GetFilePathFromCache(configUri, onlineConfigName);
			bool hasLocalCache = false;
			if (filePath != null)
			{
				hasLocalCache = LoadConfig(filePath);
				if (hasLocalCache)
				{
					SetResult(completeTaskSource);
				}
			}

			// when we get cache, we still need to update our cache even we get a cach, in case that the network is recovered from partial outage and the online config file is updated
			downloader
				.DownloadFile(configUri, onlineConfigName, !hasLocalCache)
				.ContinueWith(task =>
				{
					// The continuation reads task.Result, so it blocks or throws if the download
					// task did not produce a result.
					Logger.Log("Download online config file result: " + task.Result.Status);

					// Only an OK status reloads; any other successful status keeps the values
					// already loaded.
					if (task.Result.IsSucceeded
					&& task.Result.Status == HttpStatusCode.OK)
					{
						// The return value is not checked, so a file that fails to parse keeps the
						// earlier values while success is still reported.
						LoadConfig(task.Result.FilePath);
					}

					// When the cache already completed the waiter, this call has no effect.
					SetResult(completeTaskSource, task.Result.IsSucceeded, task.Result.Error);

				}, TaskScheduler.FromCurrentSynchronizationContext());
		}

		void SetResult(TaskCompletionSource<WebOpeationResult> completeTaskSource, bool isResult = true, WebError error = null)
		{
			// TrySetResult is used because the cache load and the download can both try to
			// complete the same source.
			completeTaskSource.TrySetResult(new WebOpeationResult
			{
				IsSucceeded = isResult,
				Error = error
			});
		}

		bool LoadConfig(string filePath)
		{
			// The nested element types are passed to the serializer explicitly.
			var onlineConfig = XmlSerializerHelper.Deserialize<OnlineConfiguration>(filePath, new Type[] { 
						typeof(ReportIssueModule), 
						typeof(SupportedProductGroup), 
						typeof(SupportedProduct), 
						typeof(SupportedApplication)
			});
			if (onlineConfig != null)
			{
				this.Version = onlineConfig.Version;
				this.IsTranslationEnabled = onlineConfig.IsTranslationEnabled;
				// A missing language list keeps the previous list, which stays null if none was
				// ever loaded; the other properties are overwritten even when null.
				if (onlineConfig.Languages4ReportIssue != null)
				{
					this.Languages4ReportIssue = new List<string>(onlineConfig.Languages4ReportIssue);
				}
				this.FeedbackIssueVersion = onlineConfig.FeedbackIssueVersion;
				this.ReportIssueModule = onlineConfig.ReportIssueModule;
				this.SupportedProductGroups = onlineConfig.SupportedProductGroups;
				this.SupportedProducts = onlineConfig.SupportedProducts;
				return true;
			}

			return false;
		}
	}
}
