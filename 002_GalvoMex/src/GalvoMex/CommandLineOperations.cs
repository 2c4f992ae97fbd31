/*
 * Checks the process's command-line arguments for a dash switch or for a slash-prefixed value,
 * matching without regard to case. Any exception is traced, and the caller then gets the default
 * result: false or an empty string.
 */
using System;
using System.Diagnostics.Tracing;

namespace GalvoMex
{
    using System;

    internal class CommandLineOperations
    {
        public CommandLineOperations() { }

        public static Boolean ArgumentSwitchAvailable(String argumentName)
        {
            Boolean hasArgument = false;
            try
            {
                // The switch must equal "-name" as a whole token, so
                // ArgumentSwitchAvailable("Verbose") matches "-VERBOSE" but not "-verbose=1"; a
                // null name throws here and ends as false.
                argumentName = string.Format("-{0}", argumentName.ToLower());

                String[] args = Environment.GetCommandLineArgs();
                for (Int32 i = 0; i < args.Length; i++)
                {
                    String s = args[i];
                    if (s.ToLower() == argumentName)
                    {
                        hasArgument = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex);
            }
            return hasArgument;
        }

        public static String GetArgumentValue(
            String argumentName)
        {
            string argumentValue = string.Empty;

            try
            {
                // The value is joined to its switch: with the name "port", "/PORT8080" yields
                // "8080" and "/port:8080" yields ":8080"; no match leaves an empty string.
                argumentName = string.Format("/{0}", argumentName.ToLower());

                String[] args = Environment.GetCommandLineArgs();
                for (Int32 i = 0; i < args.Length; i++)
                {
                    String s = args[i];

                    if (s.StartsWith(argumentName, StringComparison.OrdinalIgnoreCase))
                    {
                        argumentValue = s.Substring(argumentName.Length);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex);
            }
            return argumentValue;
        }
    }
}
