using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GalvoMex.CommandLine;

namespace GalvoMex
{
	/// <summary>
	/// Helpers that read switches and values from Environment.GetCommandLineArgs, whose first
	/// element is the program path; matching is always against a "/" prefix plus the given name.
	/// </summary>
	public static class CommandLineOperations
	{
		/// <summary>
		/// True only when an argument equals "/name" exactly, ignoring case, so "/sync=1" does not
		/// count as the switch "sync".
		/// </summary>
		public static bool ArgumentSwitchAvailable(string argumentName)
		{
			int i;
			bool matchFound = false;

			// Any failure, such as a null name throwing on ToLower, goes to the exception handler
			// and the method returns false.
			try
			{
				argumentName = string.Format("/{0}", argumentName.ToLower());
				string[] parsedCommandLineArgument = Environment.GetCommandLineArgs();
				for (i = 0; i < parsedCommandLineArgument.Length; ++i)
				{
					string arg = parsedCommandLineArgument[i];
					if (arg.ToLower() == argumentName)
					{
						matchFound = true;
						break;
					}
				}
			}
			catch (Exception e)
			{
				ExceptionHandler.HandleException(e);
			}

			return matchFound;
		}

		/// <summary>
		/// Prefix match, so asking for "log" also returns true for "/logfile" or "/log=x".
		/// </summary>
		public static bool ArgumentAvailable(string argumentName)
		{
			int i;
			bool matchFound = false;

			try
			{
				argumentName = string.Format("/{0}", argumentName.ToLower());
				string[] parsedCommandLineArgument = Environment.GetCommandLineArgs();
				for (i = 0; i < parsedCommandLineArgument.Length; ++i)
				{
					string arg = parsedCommandLineArgument[i];
					if (arg.StartsWith(argumentName, StringComparison.OrdinalIgnoreCase))
					{
						matchFound = true;
						break;
					}
				}
			}
			catch (Exception e)
			{
				ExceptionHandler.HandleException(e);
			}

			return matchFound;
		}

		/// <summary>
		/// Returns an empty string when the argument is absent.
		/// </summary>
		public static string GetArgumentValue(string argumentName)
		{
			return GetArgumentValue(argumentName, string.Empty);
		}
		/// <summary>
		/// The value is whatever follows "/name" in the first argument that starts with it:
		/// "/user:bob" asked as "user" gives ":bob", so any separator stays in the value. On
		/// failure the default is returned.
		/// </summary>
		public static string GetArgumentValue(string argumentName, string defaultValue)
		{
			int i;
			string argumentValue = defaultValue;

			try
			{
				argumentName = string.Format("/{0}", argumentName.ToLower());
				string[] parsedCommandLineArgument = Environment.GetCommandLineArgs();
				for (i = 0; i < parsedCommandLineArgument.Length; ++i)
				{
					string arg = parsedCommandLineArgument[i];
					if (arg.StartsWith(argumentName, StringComparison.OrdinalIgnoreCase))
					{
						argumentValue = arg.Substring(argumentName.Length);
						break;
					}
				}
			}
			catch (Exception e)
			{
				ExceptionHandler.HandleException(e);
			}

			return argumentValue;
		}

		/// <summary>
		/// This method takes in an object and fills out its properties that 
		/// have been flagged with the <see cref="CmdLineArgAttribute"/> using
		/// the string passed in on the command line
		/// </summary>
		/// <param name="objectToFill">The object to fill</param>
		public static void FillFromCmdLine(object objectToFill)
		{
			FillFromCmdLine(objectToFill,
			  Environment.GetCommandLineArgs());
		}

		/// <summary>
		/// Takes the first argument whose text before the first '=' equals keyName exactly
		/// (case-sensitive, no "/" added). Later '=' signs stay in the value, and surrounding
		/// double quotes are trimmed: key="a=b" gives a=b. An argument without '=' never matches,
		/// and a missing key gives an empty string.
		/// </summary>
		static string ReadKeyValueArg(IEnumerable<string> args, string keyName)
		{
			var rawArg = args.Select(arg => new { arg, parts = arg.Split('=') })
				.Where(argWithParts => argWithParts.parts.Length > 1 && argWithParts.parts[0] == keyName)
				.Select(argWithParts => new { Result = string.Join("=", argWithParts.parts.Skip(1)).Trim('\"') })
				.FirstOrDefault();
			if (rawArg == null)
				return string.Empty;
			return rawArg.Result;
		}

		/// <summary>
		/// Exact, case-sensitive whole-argument match.
		/// </summary>
		static bool ReadArgExists(IEnumerable<string> args, string keyName)
		{
			return args.Where(a => a == keyName).Count() > 0;
		}

		/// <summary>
		/// This method takes in an object and argument list and fills out 
		/// its properties that have been flagged with the 
		/// <see cref="CmdLineArgAttribute"/> using the strings passed in
		/// from the command line
		/// </summary>
		/// <param name="objectToFill">The object to fill</param>
		/// <param name="args">the arguments passed in from the command line
		/// </param>
		static void FillFromCmdLine(object objectToFill,
		  IEnumerable<string> args)
		{
			// Only public properties carrying CmdLineArgAttribute are filled. KeyValue properties
			// receive a string and Key properties a bool, so the property types must match or
			// SetValue throws. Any other argument type leaves the property untouched.
			objectToFill.GetType().GetProperties()
			  .Select(p => new
			  {
				  PropertyInfo = p,
				  PropertyAttribute = p.GetFirstCustomAttribute
					<CmdLineArgAttribute>()
			  })
			  .Where(a => a.PropertyAttribute != null)
			  .Select(a => new
			  {
				  a.PropertyAttribute,
				  a.PropertyInfo
			  })
			  .ForEach(arg =>
			  {
				  switch (arg.PropertyAttribute.ArgumentType)
				  {
					  case ArgType.KeyValue:
						  arg.PropertyInfo.SetValue(
							objectToFill,
							ReadKeyValueArg(args,
							  arg.PropertyAttribute.KeyName),
							null);
						  break;
					  case ArgType.Key:
						  arg.PropertyInfo.SetValue(
							objectToFill,
							ReadArgExists(args,
							  arg.PropertyAttribute.KeyName),
							null);
						  break;
				  }
			  });
		}
	}
}
