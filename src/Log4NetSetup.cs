/*
 * Configures log4net from XML held in embedded resources. SetupForConsole loads the console
 * configuration and logs a startup banner. The two-argument Setup is for file logging: it creates
 * the trace directory, loads the file configuration and points every file appender into that
 * directory. The overload that takes includeUserName can first add a user or domain tag to the
 * file name, then hands off to it. Both paths end by logging the assembly version, name, location
 * and Windows identity at Warn level.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Repository;

namespace Belrabex.Utilities
{
	public static class Log4NetSetup
	{
		/// <summary>
		/// Read once, when the class is initialized; Setup creates the directory if it is missing,
		/// so appenders have a place to write.
		/// </summary>
		private static readonly DirectoryInfo Dir = new DirectoryInfo(CommonHeimdalData.TraceDirectory);

		/// <summary>
		/// Unlike Setup, this leaves the appenders as configured and does not create the trace
		/// directory.
		/// </summary>
		public static void SetupForConsole()
		{
			var logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
			var stream = new MemoryStream(Encoding.UTF8.GetBytes(Resources.log4netConfigFileConsole));
			XmlConfigurator.Configure(stream);

			// Get client Info. To help identify which laptops are using this dataset.
			logger.DebugFormat(@"----------- Application Starting ---------------");

			if (logger.IsWarnEnabled)
			{
				try
				{
					WindowsIdentity id = WindowsIdentity.GetCurrent();
					logger.WarnFormat(
						@"Assembly: {0}, {1} {2} starting with identity {3}",
						Assembly.GetExecutingAssembly().GetName().Version,
						Assembly.GetExecutingAssembly().GetName().Name,
						Assembly.GetExecutingAssembly().Location,
						id == null ? @"NULL" : id.Name
						);
				}
				catch
				{
					if (logger.IsWarnEnabled)
					{
						logger.Warn(@"Unable to find Windows auth info.");
					}
				}
			}
		}

		/// <summary>
		/// The user name wins over the domain name, and backslashes become underscores, so
		/// "DOM\bob" yields "_user_DOM_bob_".
		/// </summary>
		private static string AppendMachineName(MachineInfo m)
		{
			if (!String.IsNullOrEmpty(m.UserName))
			{
				return @"_user_" + m.UserName.Replace(@"\", @"_") + @"_";
			}
			if (!String.IsNullOrEmpty(m.UserDomainName))
			{
				return @"_domain_" + m.UserDomainName.Replace(@"\", @"_") + @"_";
			}
			return @"_not_found_";
		}

		public static void Setup(string logfilePath, bool includeUserName, bool console = false)
		{
			var m = new MachineInfo();
			// Without includeUserName, or if neither the user name nor the domain name is known, the
			// path is used unchanged.
			if (!includeUserName || (String.IsNullOrEmpty(m.UserName) && String.IsNullOrEmpty(m.UserDomainName)))
			{
				Setup(logfilePath, console);
				return;
			}

			// Add the user or domain name to the filename
			var index = logfilePath.LastIndexOf('.');
			// The last dot is replaced by the tag, so "app.log" for user "bob" becomes
			// "app_user_bob_log", and a name with no dot, "applog", becomes "applog_user_bob_".
			if (index != -1)
			{
				logfilePath = logfilePath.Remove(index, 1).Insert(index, AppendMachineName(m));
			}
			else
			{
				logfilePath += AppendMachineName(m);
			}

			Setup(logfilePath, console);
		}
		
		public static void Setup(string logfilePath, bool console=false)
		{
			if (!Dir.Exists)
			{
				Dir.Create();
			}

				var logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
				var stream = new MemoryStream(Encoding.UTF8.GetBytes(Resources.log4netConfigFile));
				XmlConfigurator.Configure(stream);

				// set the dynamic filename in the config
				ILoggerRepository repository = LogManager.GetRepository();
				IAppender[] appenders = repository.GetAppenders();
				// Holds the File value each appender had from the configuration, captured before
				// that value is overwritten.
				string filepath = @"";
				foreach (FileAppender fileAppender in appenders.OfType<FileAppender>())
				{
					// Keep the debug logger intact
                    filepath = fileAppender.File;
					// Only the appender named DebugLogger gets the "debugging_" prefix, so it
					// writes to a file separate from the others.
					if (fileAppender.Name.Equals(@"DebugLogger"))
					{
						fileAppender.File = Path.Combine(CommonHeimdalData.TraceDirectory, @"debugging_" + logfilePath);
					}
					else
					{
						fileAppender.File = Path.Combine(CommonHeimdalData.TraceDirectory, logfilePath);
					}

					if (console)
					{
						Console.WriteLine(@"Writing Log to: " + fileAppender.File);
					}

					// log4net applies a changed File setting only after ActivateOptions, so
					// without this call the appender keeps its configured path.
					fileAppender.ActivateOptions();
					if (!String.IsNullOrEmpty(filepath))
					{
						// A configured path that ends in "config" counts as the default and is not
						// reported.
						if (!filepath.ToLower().EndsWith(@"config"))
						{
							// If (from the config file) it's not reading the default location, it's logging it 
							logger.DebugFormat(@"Log output will be at {0} instead of {1}", filepath, fileAppender.File);
						}
					}
				}

				// Get client Info. To help identify which laptops are using this dataset.
				logger.DebugFormat(@"----------- Application Starting ---------------");

				if (logger.IsWarnEnabled)
				{
					// Any exception while reading the identity or writing the banner is reduced to
					// a single warning, so logging setup never fails at this point.
					try
					{
						var id = WindowsIdentity.GetCurrent();
						logger.WarnFormat(
							@"Assembly: {0}, {1} {2} starting with identity {3}",
							Assembly.GetExecutingAssembly().GetName().Version,
							Assembly.GetExecutingAssembly().GetName().Name,
							Assembly.GetExecutingAssembly().Location,
							id == null ? @"NULL" : id.Name
							);
					}
					catch
					{
						if (logger.IsWarnEnabled)
						{
							logger.Warn(@"Unable to find Windows auth info.");
						}
					}
				}
			}
	}
}
