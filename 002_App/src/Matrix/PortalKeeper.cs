/*
 * Holds the six job screens of the main form and switches between them by name. Four jobs raise a
 * portal-clicked event wired to EnterPortal. EnterPortal reads where the active job sits, starts
 * the requested job at that point, then calls CloseOpenPortals with the started job as sender,
 * which quits the settings and setup jobs unless one of them is that sender.
 */
using SSMXProtocol;
using VelroVan;
using System.Windows.Forms;
using LorvoRa;
using System.Drawing;
using System;

namespace Matrix {
	public class PortalKeeper {
		SettingsJob _settingsJob;
		BackupRestoreJob _backupRestoreJob;
		SetupJob _setupJob;
		SensorDiagnosticsJob _sensorDiagnosticsJob;
		TrackerLoggingJob _trackerLoggingJob;
		DebugJob _debugJob;

		private BaseForm _parent;

		public PortalKeeper(ref Form parent) {
			// The cast throws if the form is not a BaseForm, and the cast form is used only to
			// read ActualLocation as a fallback position.
			_parent = (BaseForm)parent;
			_settingsJob = new SettingsJob(ref parent);
			_setupJob = new SetupJob(ref parent);
			_backupRestoreJob = new BackupRestoreJob(ref parent);
			_backupRestoreJob.BackupRestoreJobPortalClicked += new BackupRestoreJob.BackupRestoreJobPortalEvent(EnterPortal);
			_sensorDiagnosticsJob = new SensorDiagnosticsJob(ref parent);
			_sensorDiagnosticsJob.SensorDiagnosticsJobPortalClicked += new SensorDiagnosticsJob.SensorDiagnosticsJobPortalEvent(EnterPortal);
			_trackerLoggingJob = new TrackerLoggingJob(ref parent);
			_trackerLoggingJob.TrackerLoggingJobPortalClicked += new TrackerLoggingJob.TrackerLoggingJobPortalEvent(EnterPortal);
			_debugJob = new DebugJob(ref parent);
			_debugJob.DebugJobPortalClicked += new DebugJob.DebugJobPortalEvent(EnterPortal);
		}

		/// <summary>
		/// Names are compared exactly, case included. An unknown name still reads the location but
		/// starts and quits nothing.
		/// </summary>
		public void EnterPortal(string name) {
			// get the current location
			Point last_pos = GetCurrentLocation();

			// shut down any active threads
			this.TerminateThreads();
			
			// The location was read before any StartJob, so it comes from whichever job was active
			// when the portal was chosen.
			if (name == "Settings") {
				_settingsJob.StartJob(last_pos);
				this.CloseOpenPortals(_settingsJob, null);
			}
			else if (name == "Setup") {
				_setupJob.StartJob(last_pos);
				this.CloseOpenPortals(_setupJob, null);
			}
			else if (name == "Portal7") {
				_backupRestoreJob.StartJob(last_pos);
				this.CloseOpenPortals(_backupRestoreJob, null);

			}
			else if (name == "Portal8") {
				_sensorDiagnosticsJob.StartJob(last_pos);
				this.CloseOpenPortals(_sensorDiagnosticsJob, null);
			}
			else if (name == "Portal9") {
				_trackerLoggingJob.StartJob(last_pos);
				this.CloseOpenPortals(_trackerLoggingJob, null);
			}
			else if (name == "Portal10") {
				_debugJob.StartJob(last_pos);
				this.CloseOpenPortals(_debugJob, null);
			}
		}

		/// <summary>
		/// Has the EventHandler shape so it can be attached to events. The e argument is ignored.
		/// </summary>
		public void CloseOpenPortals(object sender, EventArgs e) {
			if (sender != _settingsJob) _settingsJob.QuitJob();
			if (sender != _setupJob) _setupJob.QuitJob();
		}

		public void TerminateThreads() {
		}

		/// <summary>
		/// Jobs are checked in a fixed order, so the first active one wins. For example, with setup
		/// and debug both active, setup's LastLocation is returned.
		/// </summary>
		public Point GetCurrentLocation() {
			if (_settingsJob.IsActive) return _settingsJob.LastLocation;
			if (_setupJob.IsActive) return _setupJob.LastLocation;

			if (_backupRestoreJob.IsActive) return _backupRestoreJob.LastLocation;
			if (_sensorDiagnosticsJob.IsActive) return _sensorDiagnosticsJob.LastLocation;
			if (_trackerLoggingJob.IsActive) return _trackerLoggingJob.LastLocation;
			if (_debugJob.IsActive) return _debugJob.LastLocation;

			return _parent.ActualLocation;
		}
	}
}
