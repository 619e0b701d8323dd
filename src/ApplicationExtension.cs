using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;

namespace Utils
{
	/// <summary>
	/// Provides extansion methods for Application instances.
	/// </summary>
	public static class ApplicationExtension
	{
		/// <summary>
		/// Gets the entry assembly file version.
		/// </summary>
		/// <returns>A <see cref="String"/> which contains the entry assembly file version.</returns>
		public static string GetVersion()
		{
			// Reads ProductVersion from the entry assembly, whereas the Application overloads read
			// FileVersion; the two can differ. The entry assembly is null when called from
			// unmanaged code, and this line then throws.
			return GetVersion(FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location).ProductVersion);
		}

		/// <summary>
		/// Gets the specified application assembly file version.
		/// </summary>
		/// <param name="app">The application which file version to query.</param>
		/// <returns>A <see cref="String"/> which contains the specified application assembly file version.</returns>
		public static string GetVersion(this Application app)
		{
			// Uses the assembly that defines the runtime type of app, which can be a derived
			// Application class rather than the entry assembly.
			return GetVersion(FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(app.GetType()).Location).FileVersion);
		}

		/// <summary>
		/// Gets the specified application assembly file version.
		/// </summary>
		/// <param name="app">The application which file version to query.</param>
		/// <returns>A <see cref="Version"/> with the specified application assembly file version.</returns>
		public static Version GetVersionAsVersion(this Application app)
		{
			// new Version throws when FileVersion is null or is not a dotted numeric string.
			return new Version(FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(app.GetType()).Location).FileVersion);
		}

		/// <summary>
		/// Extracts the specified version in either four or three part format into a three part format.
		/// </summary>
		/// <param name="version"></param>
		/// <returns>A new version stripped from the fourth version part.</returns>
		public static string GetVersion(string version)
		{
			// Throws ArgumentException or FormatException when the string is not two to four
			// numeric parts.
			var ver = new Version(version);
			return String.Format("{0}.{1}.{2}", ver.Major, ver.Minor, ver.Build);
		}

		/// <summary>
		/// Restarts the specified application, with the original startup command line.
		/// </summary>
		/// <param name="app">The application to restart.</param>
		public static void Restart(this Application app)
		{
			// Starts the new instance with only the "restart" marker and none of the current
			// arguments.
			Restart(app, "");
		}

		/// <summary>
		/// Restarts the specified application, with the original startup command line.
		/// </summary>
		/// <param name="app">The application to restart.</param>
		public static void RestartWithOriginalCommandLine(this Application app)
		{
			string parameters = GetCommandLineWithoutAppName();

			Restart(app, parameters);
		}

		/// <summary>
		/// Restarts the specified application, with the supplied startup command line parameters.
		/// </summary>
		/// <param name="app">The application to restart.</param>
		/// <param name="parameters">Startup command line parameters.</param>
		public static void Restart(this Application app, [NotNull] string parameters)
		{
			// Drops any earlier restart marker so that repeated restarts do not pile up "restart
			// restart ...".
			parameters = RemoveRestartParameter(parameters);

			// Shutdown comes before the new process starts, so the new instance can launch while
			// this one is still running.
			app.Shutdown();
			Process.Start(Application.ResourceAssembly.Location, "restart " + parameters);
		}

		/// <summary>
		/// Restarts the specified application and ends it with the supplied exit code, with the original startup 
		/// command line.
		/// </summary>
		/// <param name="app">The application to restart.</param>
		/// <param name="exitCode">Exit code to terminate the application.</param>
		public static void RestartAndExit(this Application app, int exitCode)
		{
			RestartAndExit(app, "", exitCode);
		}

		/// <summary>
		/// Restarts the specified application and ends it with the supplied exit code, using the supplied startup command 
		/// line parameters.
		/// </summary>
		/// <param name="app">The application to restart.</param>
		/// <param name="parameters">Startup command line parameters.</param>
		/// <param name="exitCode">Exit code to terminate the application.</param>
		public static void RestartAndExit(this Application app, [NotNull] string parameters, int exitCode)
		{
			parameters = RemoveRestartParameter(parameters);

			// Starts the new process first, because Environment.Exit ends this process at once and
			// never returns.
			Process.Start(Application.ResourceAssembly.Location, "restart " + parameters);
			Environment.Exit(exitCode);
		}

		static string RemoveRestartParameter(string parameters)
		{
			// Word boundaries mean that "restarted" is left alone while any standalone "restart",
			// in any case, is removed.
			return Regex.Replace(parameters, "\\brestart\\b", "",
				RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.CultureInvariant);
		}

		static string GetCommandLineWithoutAppName()
		{
			// The first token of the command line is the executable path, which may be quoted.
			var parameters = (Environment.CommandLine ?? "").Trim();
			if (parameters.StartsWith("\""))
			{
				// Looks for the closing quote after the opening one; if there is none, the whole
				// line is kept as it is.
				int quoteLoc = parameters.IndexOf("\"", 1, StringComparison.Ordinal);
				if (quoteLoc < parameters.Length && quoteLoc >= 0)
				{
					parameters = parameters.Substring(quoteLoc + 1).Trim();
				}
			}
			else
			{
				// With no space, the line is only the program name, and the method returns it
				// unchanged.
				int spaceLoc = parameters.IndexOf(' ');
				if (spaceLoc > -1)
				{
					parameters = parameters.Substring(spaceLoc).Trim();
				}
			}

			return parameters;
		}
	}
}
