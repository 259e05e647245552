/*
 * Keeps a single running copy by holding a lock file open in a static field. When the file cannot
 * be opened, the process pings each local listening port until a running copy of the same assembly
 * answers. It then forwards its launch mode and settings to that copy and shuts itself down.
 */
using brataza.Helper;
using System;
using System.Linq;
using System.IO;
using System.Windows;
using System.Reflection;
using System.Net.Http;
using System.Net;
using System.Threading.Tasks;

namespace brataza
{
	/// <summary>
	/// Guarantee that there is only one instance at the same time.
	/// </summary>
	sealed class SingleAppManager
	{
		/// <summary>
		/// Kept static so the open stream, and with it the file lock, lasts for the process
		/// lifetime.
		/// </summary>
		private static FileStream instanceStream;

		/// <summary>
		/// Check single instance.
		/// </summary>
		/// <returns>true, if this is the only running instance of BriveVan.</returns>
		public static bool CheckSingleInstance(LaunchMode mode, LaunchSettings settings)
		{
			try
			{
				// A second process's open fails with an IOException while the first process still
				// holds the file.
				instanceStream = new FileStream(Path.Combine(LocalStorageManager.Instance.LocalStoragePath, "lock.dat"), FileMode.Create);
				return true;
			}
			catch (IOException)
			{
				// Returns false at once; the pings, the notification and the shutdown run later on
				// the UI context.
				ActiveApp().ContinueWith(task =>
				{
					Go2PageHelper.NotifySibling(mode, settings).ContinueWith(t =>
					{
						Application.Current.Shutdown();
					}, TaskScheduler.FromCurrentSynchronizationContext());
				}, TaskScheduler.FromCurrentSynchronizationContext());

			}
			return false;
		}

		private static readonly string pulseUriTemplate = "http://localhost:{0}/Pulse?ActiveView=1";
		private static async Task ActiveApp()
		{
			// Ports are tried in order, and the loop stops at the first one that answers as this
			// application.
			foreach (int port in Constants.listenPorts)
			{
				if (await NotifiedApp(port))
				{
					break;
				}
			}
		}

		private static async Task<bool> NotifiedApp(int port)
		{
			using (var client = new HttpClient())
			{
				try
				{
					// Each port gets three seconds, so the worst case grows with the number of
					// listening ports.
					client.Timeout = TimeSpan.FromSeconds(3);
					string url = string.Format(pulseUriTemplate, port);
					var response = await client.GetAsync(url);
					if (response.StatusCode == System.Net.HttpStatusCode.OK)
					{
						if (response.Content is StreamContent)
						{
							string text = await (response.Content as StreamContent).ReadAsStringAsync();
							// The reply must begin with this assembly's name, so another service
							// answering on the port is not mistaken for a sibling.
							if (text.StartsWith(GetAppName()))
								return true;
							else
								return false;
						}
					}
					else
					{
						Logger.Log(string.Format("Sent pulse, but status code is not correct {0}", response.StatusCode));
						return false;
					}
				}
				catch (Exception ex)
				{
					Logger.Log("Can not get pulse from ellemex guide server");
					Logger.Log(ex.ToString());
					return false;
				}             
			}
			// Reached when an OK reply has content that is not StreamContent.
			return false;
		}

		private static string GetAppName()
		{
			return Assembly.GetExecutingAssembly().GetName().Name;
		}
	}
}
