/*
 * Bundles the log files into one zip archive and offers three ways to hand it on: copy it to the
 * desktop, copy it and then clear the logs, or send it as an attachment through the system mail
 * client using MAPI. Each of these commands first rebuilds the archive at _zipPath through
 * ZipFiles, which adds the info file from a temporary copy that has the customer's text appended,
 * so the original file is never changed. Failures are caught, logged and shown in a message box.
 * Close raises Closed so the owner of the view can dismiss it. Email is offered only when a mailto
 * handler is registered, which the constructor checks once, and it is withdrawn after any failed
 * send.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using ProFit.Resources.GlobalResources;
using ProFitStringEnums;
using Zenrovio.Shared.Framework.MVVM;
using Zenrovio.Shared.Controls.WPF;
using Win32Mapi;
using MessageBoxButtons = Shared.Framework.MVVM.MessageBoxButtons;
using Microsoft.Win32;

namespace ProFit.Framework.UnhandledExceptions
{
	public class ProFitLogFilesViewModel : PropertyChangedViewModel
	{
		#region Constants

		public const string DEFAULT_LOG_FILENAME = "ProFit.log";
		public const string DEFAULT_LOG_ZIPFILENAME = "ProFitLogs.z_p";

		#endregion

		#region Fields

		/// <summary>
		/// Support address used both as the mail recipient and inside NoEmailClientMessage.
		/// </summary>
		private string _inspireSupportEmailDisplay = UIConfigurationManager.SupportEmail;
		private bool _sendEmailAllowed;
		private DelegateCommand _saveToDesktopCommand;
		private DelegateCommand _saveToDesktopAndClearCommand;
		private DelegateCommand _sendEmailCommand;
		/// <summary>
		/// Raised by Close; with no subscriber, closing does nothing.
		/// </summary>
		public EventHandler Closed;
		private DelegateCommand _cancelCommand;

		private readonly string _filename;
		private readonly string _zipFilename;
		/// <summary>
		/// Working location of the archive; it is recreated from scratch on every save or send.
		/// </summary>
		private readonly string _zipPath;
		/// <summary>
		/// Desktop target with the same file name; an existing file there is overwritten.
		/// </summary>
		private readonly string _zipDesktopPath;
		private readonly string _emailSubject;

		#endregion

		#region Constructors

		public ProFitLogFilesViewModel(string filename, string zipFilename, string emailSubject, string customerText)
		{
			_filename = filename;
			_zipFilename = zipFilename;
			_zipPath = Path.Combine(AppPathManager.LogFilesDirectory, zipFilename);
			_zipDesktopPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), zipFilename);
			_emailSubject = emailSubject;

			CustomerText = customerText;

			//This checks to see if mail client is installed and if mailto is registered with the os. 
			var mailToSubKey = Registry.ClassesRoot.OpenSubKey(@"mailto\shell\open\command", false);
			// A missing key or an empty default value leaves the name null or empty, which
			// disables email.
			string NameOfTheAssociatedProgram = mailToSubKey != null ? (string)mailToSubKey.GetValue(string.Empty) : null;
			SendEmailAllowed = !string.IsNullOrEmpty(NameOfTheAssociatedProgram);
		}

		#endregion

		#region Properties

		public string InspireSupportEmailDisplay
		{
			get { return _inspireSupportEmailDisplay; }
			set { SetProperty(ref _inspireSupportEmailDisplay, value, () => InspireSupportEmailDisplay); }
		}

		public string CustomerText { get; set; }

		/// <summary>
		/// Fills the translated error template with the translated attach-info text and the support
		/// address, so the user can send the file by hand.
		/// </summary>
		public string NoEmailClientMessage
		{
			get
			{
				return String.Format(
					CultureInfo.CurrentCulture,
					UITranslator.GetString(ProFitStringKeys.ERROR_ENCOUNTERED_WHILE_SENDING_SUPPORT_EMAIL),
					UITranslator.GetString(ProFitStringKeys.ATTACH_INFO_FILE), _inspireSupportEmailDisplay);
			}
		}

		public bool SendEmailAllowed
		{
			get { return _sendEmailAllowed; }
			// Setting it to false after a failed send lets bound controls disable the email
			// option.
			private set { SetProperty(ref _sendEmailAllowed, value, () => SendEmailAllowed); }
		}

		public bool AllowClearLogFunctionality
		{
			// The setting is read as a nullable bool, so an absent or unreadable value counts as
			// false.
			get { return AppConfigSettings.GetAppSettingBool("ShowTechnicalToolbox") ?? false; }
		}

		#endregion

		#region Interactions

		#region Save To Desktop Command

		public ICommand SaveToDesktopCommand
		{
			// Created on first access and then reused, so bindings always see the same command
			// instance.
			get { return _saveToDesktopCommand ?? (_saveToDesktopCommand = new DelegateCommand(ExecuteSaveToDesktop)); }
		}

		private void ExecuteSaveToDesktop(object parameter)
		{
			var success = SaveToDesktop();
			if (success) Close();

			// On success the message names the archive file, for example with _zipFilename set to
			// the default archive name.
			var displayMesssage = success ?
				String.Format(CultureInfo.InvariantCulture, UITranslator.GetString(ProFitStringKeys.COMPLETED_SAVE_INSPIRE_LOGS_TO_DESKTOP), _zipFilename) :
				UITranslator.GetString(ProFitStringKeys.UNABLE_TO_SAVE_INSPIRE_LOGS_TO_DESKTOP);

			var title = UITranslator.GetString(ProFitStringKeys.PROFIT);

			SimpleCustomWpfMessageBox.Show(displayMesssage, title, MessageBoxButtons.Ok);
		}

		#endregion

		#region Save To Desktop And Clear Command

		public ICommand SaveToDesktopAndClearCommand
		{
			get { return _saveToDesktopAndClearCommand ?? (_saveToDesktopAndClearCommand = new DelegateCommand(ExecuteSaveToDesktopAndClear)); }
		}

		private void ExecuteSaveToDesktopAndClear(object parameter)
		{
			// The && short-circuits, so the logs are cleared only after the desktop copy
			// succeeded, and they are never lost without a saved copy.
			var success = SaveToDesktop() && ClearInspireLogs();
			if (success) Close();

			var displayMesssage = success ?
				String.Format(CultureInfo.InvariantCulture,
					UITranslator.GetString(ProFitStringKeys.COMPLETED_SAVE_CLEAR_INSPIRE_LOGS_TO_DESKTOP), _zipFilename) :
				UITranslator.GetString(ProFitStringKeys.UNABLE_TO_SAVE_CLEAR_INSPIRE_LOGS_TO_DESKTOP);

			var title = UITranslator.GetString(ProFitStringKeys.PROFIT);

			SimpleCustomWpfMessageBox.Show(displayMesssage, title, MessageBoxButtons.Ok);
		}

		#endregion

		#region Send Email Command

		public ICommand SendEmailCommand
		{
			get { return _sendEmailCommand ?? (_sendEmailCommand = new DelegateCommand(ExecuteSendEmail)); }
		}

		private void ExecuteSendEmail(object parameter)
		{
			bool success;

			try
			{
				// The wait cursor is restored when the using block ends, before any message box
				// appears.
				using (ApplicationCursorManager.SetDisposableCursor(CursorType.WaitCursor))
				{
					ZipFiles();
					string subject = _emailSubject;
					// The customer text becomes the mail body, and the freshly built archive is
					// the attachment.
					success = SendMail(this.InspireSupportEmailDisplay, subject, CustomerText, _zipPath);
				}

				if (success)
				{
					var displayMessage = UITranslator.GetString(ProFitStringKeys.SUPPORT_EMAIL_SEND_SUCCESSFUL);
					var title = UITranslator.GetString(ProFitStringKeys.PROFIT);
					SimpleCustomWpfMessageBox.Show(displayMessage, title, MessageBoxButtons.Ok);
					Close();
				}
			}
			catch (Exception ex)
			{
				// Exceptions from ZipFiles end up here as well, so a failed archive build also
				// shows the no-email-client message.
				success = false;
				BasicLogManager.GetLogger(GetType()).Error("Unable to send Info.txt log file", ex);
			}

			// Reached when SendMail returns false and also after a caught exception.
			if (success == false)
			{
				var title = UITranslator.GetString(ProFitStringKeys.PROFIT);
				SimpleCustomWpfMessageBox.Show(NoEmailClientMessage, title, MessageBoxButtons.Ok, CustomMessageBoxIcon.Error);
			}
		}

		#endregion

		#region Cancel Command

		public ICommand CancelCommand
		{
			get { return _cancelCommand ?? (_cancelCommand = new DelegateCommand(ExecuteCancel)); }
		}

		private void ExecuteCancel(object paramter)
		{
			Close();
		}

		#endregion

		#endregion

		#region Private Members

		/// <summary>
		/// Returns false if building the archive or copying it throws, and logs the exception
		/// instead of letting it propagate.
		/// </summary>
		private bool SaveToDesktop()
		{
			var success = true;

			try
			{
				using (ApplicationCursorManager.SetDisposableCursor(CursorType.WaitCursor))
				{
					ZipFiles();
					File.Copy(_zipPath, _zipDesktopPath, true);
				}
			}
			catch (Exception ex)
			{
				success = false;
				BasicLogManager.GetLogger(GetType()).Error("Unable to create Info.txt log file", ex);
			}

			return success;
		}

		private bool ClearInspireLogs()
		{
			// The returned flag drives the combined success message in
			// ExecuteSaveToDesktopAndClear.
			return ProFitLogFilesHelper.TryClearLogFiles();
		}

		private void ZipFiles()
		{
			try
			{
				// FileMode.Create truncates any earlier archive, so no stale entries survive.
				using (var stream = new FileStream(_zipPath, FileMode.Create))
				using (var zip = new ZipArchive(stream, ZipArchiveMode.Create))
				{
					// info.txt is not automatically picked up so include it explicitly
					if (File.Exists(ProFitLogFilesHelper.INFO_FULLPATH))
					{
						// The appended text goes into this overwritten copy and not into the info
						// file itself.
						File.Copy(ProFitLogFilesHelper.INFO_FULLPATH, ProFitLogFilesHelper.INFO_FULLPATH + "_temp", true);

						// Write Customer Text to the end of the file before attachment to the email
						using (var sw = File.AppendText(ProFitLogFilesHelper.INFO_FULLPATH + "_temp"))
						{
							sw.Write(Environment.NewLine + Environment.NewLine
								+ "----------------------------  Customer Entered Text ----------------------------" + Environment.NewLine + Environment.NewLine);
							sw.Write(CustomerText);
						}


						// The temporary copy is stored under the info file's own name, so the
						// archive shows the usual name.
						zip.CreateEntryFromFile(ProFitLogFilesHelper.INFO_FULLPATH + "_temp", ProFitLogFilesHelper.INFO_FILENAME, CompressionLevel.Optimal);
					}

					// Leaves out, case-insensitively, the archive itself (which would otherwise be
					// read while it is being written), the original info file and its temporary
					// copy, which is already included.
					Directory.EnumerateFiles(ProFitLogFilesHelper.LOG_DIRECTORY)
						.Select(file => new FileInfo(file))
						.Where(
							file =>
								!file.Name.Equals(_zipFilename, StringComparison.OrdinalIgnoreCase) &&
								!file.FullName.Equals(ProFitLogFilesHelper.INFO_FULLPATH, StringComparison.OrdinalIgnoreCase) && 
								!file.FullName.Equals(ProFitLogFilesHelper.INFO_FULLPATH + "_temp", StringComparison.OrdinalIgnoreCase))
						.ForEach(file =>
						{
							// A file that cannot be read is logged and skipped, so the remaining files are still added.
							try
							{
								zip.CreateEntryFromFile(file.FullName, file.Name, CompressionLevel.Optimal);
							}
							catch (Exception ex)
							{
								BasicLogManager.GetLogger(GetType()).Error($"Unable to add {file.FullName} to the log archive.", ex);
							}
						});
				}
			}
			finally
			{
				// Runs even when archiving fails, and File.Delete does not throw if the temporary
				// copy was never created.
				File.Delete(ProFitLogFilesHelper.INFO_FULLPATH + "_temp");
			}
		}

		/// <summary>
		/// Returns true only when the MAPI send reports 0; any exception along the way is mapped to
		/// the error code -1.
		/// </summary>
		private bool SendMail(string recipient, string subject, string body, string attachmentFilename)
		{
			int error;

			try
			{
				var mapi = new Mapi();
				mapi.Reset();
				mapi.AddRecip(recipient, null, false);
				mapi.Attach(attachmentFilename);

				//Close the window before sending the mail
				//The email client doesnt take the focus when this window is shown. 
				Close();

				// A non-zero result, for example when the user cancels in the mail client, counts
				// as a failure.
				error = mapi.Send(subject, body);
				mapi.Logoff();
			}
			catch
			{
				error = -1;
			}

			if (error != 0)
				SendEmailAllowed = false;

			return error == 0;
		}

		private void Close()
		{
			// The null check keeps Close from throwing when no handler is attached.
			if (Closed != null)
				Closed(this, EventArgs.Empty);
		}

		#endregion
	}
}
