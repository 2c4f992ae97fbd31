/*
 * Marks a property as bound to a named command-line key, recording the key name and its ArgType;
 * at most one per property, not inherited.
 */
#region usings

using System;

#endregion

namespace GalvoMex.CommandLine
{
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
	public class CmdLineArgAttribute : Attribute
	{
		public CmdLineArgAttribute(string keyName, ArgType argumentType)
		{
			#region code

			if(keyName == null)
			{
				throw new ArgumentNullException("keyName");
			}
			KeyName = keyName;
			ArgumentType = argumentType;

			#endregion
		}

		public string KeyName { get; private set; }

		public ArgType ArgumentType { get; private set; }
	}
}
