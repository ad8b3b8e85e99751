/*
 * Opens the diagnostic report window as a modal dialog and launches the auto-discovery executable
 * in its performance-checking mode. Each report call closes any earlier view and builds a new view
 * and view model. It wires the view model's close event back to closing the current view.
 */
using Common.Locations;
using Common.Utilities;
using Pellenex.ValvaRo.ConsoleUI.ViewModels;
using Pellenex.ValvaRo.ConsoleUI.Views;
using Pellenex.Wpf.Behaviours;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace Pellenex.ValvaRo.ConsoleUI.Model
{
	public class DiagnosticWindow
	{
		private DiagnosticReportViewModel diagnosticReportViewModel;
		private DiagnosticReport diagnosticReportView;
		public DiagnosticWindow()
		{
		}

		public DiagnosticReportViewModel DiagnosticReportViewModel
		{
			get { return diagnosticReportViewModel; }
			set { diagnosticReportViewModel = value; }
		}

		public DiagnosticReport DiagnosticReportView
		{
			get { return diagnosticReportView; }
			set { diagnosticReportView = value; }
		}

		public void ShowDiagnosticReportWindow()
		{

			// Closes a view left from an earlier call before the fields are replaced by the new
			// one.
			Dispose();
			diagnosticReportView = new DiagnosticReport();
			diagnosticReportViewModel = new DiagnosticReportViewModel();
			string registryTitle = string.Format(CultureInfo.InvariantCulture, @"Software\brineLix\ValvaRo\Diagnostic Report");
			PersistWindowState.Start(diagnosticReportView, registryTitle, true);
			diagnosticReportViewModel.CloseWindowevent += WindowClose;
			diagnosticReportView.DataContext = diagnosticReportViewModel;
			diagnosticReportView.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
			// ShowDialog blocks until the window closes, either by the user or through
			// WindowClose.
			diagnosticReportView.ShowDialog();
		}

		public void ShowAutoDiscoveryPerformanceChecker()
		{
			// The executable sits in the x64 folder under the installation directory. It is
			// started without the shell, and this method does not wait for it to exit.
			const string ProgramX64 = "x64";
			const string PerformanceChecker = "PerformanceChecker";

			// Set the Program Path
			string autoDiscoveryExePath = Path.Combine(Locator.InstallationDirectory, ProgramX64, "ValvaRo.Autodiscovery.exe");

			string processPath = ProcessSanitizer.SanitizeFilePath(autoDiscoveryExePath, nameof(autoDiscoveryExePath));
			string sanitizedParameter = ProcessSanitizer.SanitizeArgument(PerformanceChecker, "parameter");

			// Create process to run in AutoDiscovery Mode
			ProcessStartInfo processStart =  new ProcessStartInfo()
			{
				FileName = processPath,
				Arguments = sanitizedParameter,
				UseShellExecute = false
			};

			// Start the process
			Process.Start(processStart);
		}

		/// <summary>
		/// Runs when the view model raises CloseWindowevent and closes whichever view the property
		/// holds at that moment.
		/// </summary>
		private void WindowClose(object s, EventArgs e)
		{
			DiagnosticReportView.Close();
		}

		private void Dispose()
		{
			if (DiagnosticReportView != null)
				DiagnosticReportView.Close();
		}
	}
}
