/*
 * Asks a COM auto-update service which applications have pending updates, and answers whether a
 * given application id is among them. CheckAppUpdate and CheckAppUpdateAsync each refresh the
 * shared updateApplications list through GetUpdateApplications or GetUpdateApplicationsAsync, then
 * search it. A refresh creates the COM object, reads the last check time and, if it is non-zero,
 * calls CheckUpdate. CheckUpdate picks a branch from the self status, and the handled branches
 * enumerate the updates to rebuild the list. A refresh that is skipped or fails leaves the
 * previous list in place, so answers can come from an earlier check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using brataza.Helper;
using System.Threading.Tasks;
using brataza.ReportIssue;
using System.Windows;

namespace brataza
{
	/// <summary>
	/// Handle update of Ellemex
	/// </summary>
	sealed class AlleNex : IAlleNex
	{
		/// <summary>
		/// When false, both check methods return false at once without creating the COM object.
		/// </summary>
		private bool isNeed2CheckUpdate = true;

		public bool IsNeed2CheckUpdate
		{
			get { return isNeed2CheckUpdate; }
			set { isNeed2CheckUpdate = value; }
		}

		/// <summary>
		/// Checks the application update.
		/// </summary>
		/// <param name="appId">The application unique identifier.</param>
		/// <returns></returns>
		public bool CheckAppUpdate(string appId)
		{
			// A null id returns before any COM work; a blank id still runs a refresh and then
			// fails the IsNullOrWhiteSpace test below.
			if (!isNeed2CheckUpdate || appId == null)
				return false;
			GetUpdateApplications();
			// Ids are compared as the decimal text of the COM uint id, so "42" matches an update
			// whose id is 42. If no enumeration has ever completed, the list is null and the
			// result is false.
			return updateApplications != null && !String.IsNullOrWhiteSpace(appId) && updateApplications.Any(app => app.Id == appId);
		}

		/// <summary>
		/// Checks the application update.
		/// </summary>
		/// <param name="appId">The application unique identifier.</param>
		/// <returns></returns>
		public async Task<bool> CheckAppUpdateAsync(string appId)
		{
			if (!isNeed2CheckUpdate || appId == null)
				return false;
			// The awaited task finishes after at most about ten seconds even if the COM work is
			// still running, and the list may then still hold its earlier value.
			await GetUpdateApplicationsAsync();
			return updateApplications != null && !String.IsNullOrWhiteSpace(appId) && updateApplications.Any(app => app.Id == appId);
		}

		/// <summary>
		/// Gets the update applications.
		/// </summary>
		/// <returns></returns>
		Task GetUpdateApplicationsAsync()
		{
			// The outer task blocks a pool thread on the inner one, so the caller's await is
			// bounded by the timeout below rather than by the COM calls.
			return Task.Run(() =>
			{
				var task = Task.Run(() =>
				{
					Logger.Debug("GetUpdateApplicationsAsync", tag);
					try
					{
						Guid ClassID = new Guid("88847533-3EF4-4661-BCF5-86D88A025AC5");
						// The CLSID must be registered; if it is not, activation throws and the
						// catch logs the error.
						Type AopType = Marshal.GetTypeFromCLSID(ClassID);
						var AopUpdate = (global::AlleNex.interop.AutoUpdate)Activator.CreateInstance(AopType);

						AopUpdate.SetClientContext(1, 11);

						ulong lastCheckTime;
						AopUpdate.GetLastCheckForUpdate(out lastCheckTime);

						// A zero last-check time skips the enumeration, so updateApplications
						// keeps whatever it held before.
						if (lastCheckTime != 0)
						{
							Logger.Debug("Check update", tag);
							CheckUpdate(AopUpdate);
						}
						//For COM releasing
						Marshal.ReleaseComObject(AopUpdate);
					}
					catch (Exception ex)
					{
						Logger.Error("Can not create update interface " + ex.ToString(), tag);
					}
					Logger.Debug("End GetUpdateApplicationsAsync", tag);
				});
				// Wait returns false after ten seconds and only a warning is logged; the inner
				// task keeps running and may still replace the list later.
				if(!task.Wait(TimeSpan.FromSeconds(10)))
				{
					Logger.Warn("Checking update timeout...", tag);
				}			
			});
		}

		/// <summary>
		/// make sure the call being in background
		/// </summary>
		void GetUpdateApplications()
		{
			// Runs the same steps as the inner task of GetUpdateApplicationsAsync, directly on the
			// calling thread and with no timeout.
			Logger.Debug("GetUpdateApplications", tag);
			try
			{
				Guid ClassID = new Guid("88847533-3EF4-4661-BCF5-86D88A025AC5");
				Type AopType = Marshal.GetTypeFromCLSID(ClassID);
				var AopUpdate = (global::AlleNex.interop.AutoUpdate)Activator.CreateInstance(AopType);

				AopUpdate.SetClientContext(1, 11);

				ulong lastCheckTime;
				AopUpdate.GetLastCheckForUpdate(out lastCheckTime);

				if (lastCheckTime != 0)
				{
					Logger.Debug("Check update", tag);
					CheckUpdate(AopUpdate);
				}
				//For COM releasing
				Marshal.ReleaseComObject(AopUpdate);
			}
			catch (Exception ex)
			{
				Logger.Error("Can not create update interface " + ex.ToString(), tag);
			}
			Logger.Debug("End GetUpdateApplications", tag);
		}

		void CheckUpdate(global::AlleNex.interop.AutoUpdate update)
		{
			// Only the third out value, cast to UpdateStatus, selects the branch.
			if (update != null)
			{
				uint UpStatus;
				uint UpSubStatus;
				uint UpSelfStatus;

				update.GetState(out UpStatus, out UpSubStatus, out UpSelfStatus);
				Logger.Log("Check Ellemex Update State " + (global::AlleNex.interop.UpdateStatus)UpSelfStatus, tag);
				switch ((global::AlleNex.interop.UpdateStatus)UpSelfStatus)
				{
					// While a check or self-update is in progress nothing is enumerated, so the
					// list is not refreshed on this call.
					case global::AlleNex.interop.UpdateStatus.UPDATESTATUS_SELF_UPDATE:
					case global::AlleNex.interop.UpdateStatus.UPDATESTATUS_SELF_UPDATE_PENDING:
					case global::AlleNex.interop.UpdateStatus.UPDATESTATUS_DOWNLOADING_SELF_UPDATE:
					case global::AlleNex.interop.UpdateStatus.UPDATESTATUS_CHECK_FOR_UPDATES:
						//checking
						break;
					case global::AlleNex.interop.UpdateStatus.UPDATESTATUS_NONE:
					case global::AlleNex.interop.UpdateStatus.UPDATESTATUS_IDLE:
						//check is over, and no update(for now)
						HandleCheckUpdate(update);
						break;
					// Down, error and lifecycle states still enumerate, so updates the service
					// already knows about are listed.
					case global::AlleNex.interop.UpdateStatus.UPDATESTATUS_DM_DOWN:
					case global::AlleNex.interop.UpdateStatus.UPDATESTATUS_IM_DOWN:
					case global::AlleNex.interop.UpdateStatus.UPDATESTATUS_DMIM_DOWN:
					case global::AlleNex.interop.UpdateStatus.UPDATESTATUS_DM_ERROR:
					case global::AlleNex.interop.UpdateStatus.UPDATESTATUS_IM_ERROR:
					case global::AlleNex.interop.UpdateStatus.UPDATESTATUS_DMIM_ERROR:
					case global::AlleNex.interop.UpdateStatus.UPDATESTATUS_MAINTENANCE:
					case global::AlleNex.interop.UpdateStatus.UPDATESTATUS_INITIALIZING:
					case global::AlleNex.interop.UpdateStatus.UPDATESTATUS_TERMINATING:
					case global::AlleNex.interop.UpdateStatus.UPDATESTATUS_TERMINATED:
						HandleNoUpdate(update);
						break;
					case global::AlleNex.interop.UpdateStatus.UPDATESTATUS_DOWNLOAD_PENDING:
					case global::AlleNex.interop.UpdateStatus.UPDATESTATUS_DOWNLOADING:
					case global::AlleNex.interop.UpdateStatus.UPDATESTATUS_INSTALL_PENDING:
					case global::AlleNex.interop.UpdateStatus.UPDATESTATUS_INSTALLING:
					case global::AlleNex.interop.UpdateStatus.UPDATESTATUS_REBOOT_PENDING:
					case global::AlleNex.interop.UpdateStatus.UPDATESTATUS_USERMODEINSTALL_PENDING:
					case global::AlleNex.interop.UpdateStatus.UPDATESTATUS_USERMODEINSTALL_INSTALLING:
						HandleHasUpdate(update);
						break;
					// Any status not named above leaves the list untouched.
					default: break;
				}
			}
		}

		/// <summary>
		/// Ellemex Checking for update
		/// </summary>
		/// <param name="update"></param>
		void HandleCheckUpdate(global::AlleNex.interop.AutoUpdate update)
		{
			// HandleCheckUpdate, HandleHasUpdate and HandleNoUpdate all run the same enumeration.
			HandleFindUpdateApplicationList(update);
		}

		void HandleHasUpdate(global::AlleNex.interop.AutoUpdate update)
		{
			HandleFindUpdateApplicationList(update);
		}

		void HandleNoUpdate(global::AlleNex.interop.AutoUpdate update)
		{
			HandleFindUpdateApplicationList(update);
		}

		bool HandleFindUpdateApplicationList(global::AlleNex.interop.AutoUpdate update)
		{
			bool foundUpdate = false;
			// The list is built separately and assigned only after the enumerator is exhausted, so
			// readers never see a half-filled list; an exception keeps the previous list.
			var applications = new List<UpdateApplication>();
			try
			{
				global::AlleNex.interop.EnumUpdates updateEnumerator;
				update.EnumerateUpdates(1, out updateEnumerator);
				if (updateEnumerator != null)
				{
					global::AlleNex.interop.Update updateItem;
					uint n;
					// Items are fetched one at a time, and the loop ends when Next yields a null
					// item.
					updateEnumerator.Next(1, out updateItem, out n);
					string appName;
					// These are declared outside the loop and passed by ref, so each GetUpdateInfo
					// call starts from the previous item's values.
					uint appId = 0;
					var guidUpdate_Nr = Guid.Empty;
					var guidUpdate_Rv = Guid.Empty;
					uint uRecNr = 0;
					uint uRelease = 0;
					uint uVersion = 0;
					uint dwSize = 0;
					uint dwDownloadSize = 0;
					while (updateItem != null)
					{
						updateItem.GetName(out appName);
						updateItem.GetUpdateInfo(out appId, ref guidUpdate_Nr, ref guidUpdate_Rv, ref uRecNr, ref uRelease, ref uVersion, ref dwSize, ref dwDownloadSize);
						// An item with id 0 is logged and sets foundUpdate, but it is not added to
						// the list.
						if (appId > 0)
						{
							applications.Add(new UpdateApplication
							{
								Id = appId.ToString(),
								Name = appName
							});
						}
						Logger.Debug(String.Format("Find update of {0}, id={1}", appName, appId), tag);
						if (!foundUpdate)
							foundUpdate = true;
						// Each item is released before the next one is fetched.
						Marshal.ReleaseComObject(updateItem);
						updateEnumerator.Next(1, out updateItem, out n);
					}
					Marshal.ReleaseComObject(updateEnumerator);
					updateApplications = applications;
				}
			}
			catch (Exception ex)
			{
				Logger.Error("Fail to enumerate application list with update\n" + ex.ToString(), tag);
			}
			return foundUpdate;
		}

		public void StartUpdate(string appIdText)
		{
			// Requires the main window to be a MainWindow; otherwise the as cast yields null and
			// the next call throws.
			var mainWindow = Application.Current.MainWindow as MainWindow;
			mainWindow.ShowUpdatePage();
		}

		/// <summary>
		/// Volatile because background tasks assign the list while callers read it.
		/// </summary>
		private volatile List<UpdateApplication> updateApplications;

		public static AlleNex Instance
		{
			get
			{
				return AlleNex.updateInstance;
			}
		}

		/// <summary>
		/// Created once when the type initializes, and served by Instance.
		/// </summary>
		private static AlleNex updateInstance = new AlleNex();

		/// <summary>
		/// Initializes a new instance of the <see cref="AlleNex"/> class.
		/// </summary>
		public AlleNex()
		{
		}
		private const string tag = "AlleNex";
	}
}
