using System;
using System.Collections.Generic;
using System.Reflection;

namespace GalvoMex
{
	public class AssemblyInfo
	{
		private Assembly _assembly;
		private object _attributeValueCacheLock = new object();
		private Dictionary<string, string> _attributeValueCache =
			new Dictionary<string, string>();
		public AssemblyInfo(Assembly assembly)
		{
			this._assembly = assembly;
		}
		private string GetInfo<T>(string property) where T : Attribute
		{
			string val = String.Empty;
			try
			{
				bool cached;
				lock (_attributeValueCacheLock)
					cached = _attributeValueCache.TryGetValue(typeof(T).Name, out val);
				if (!cached)
				{
					// Get the attributes.
					if (this._assembly != null)
					{
						object[] attributes =
							this._assembly.GetCustomAttributes(typeof(T), false);
						if ((attributes != null) && (attributes.Length > 0))
						{
							PropertyInfo propertyInfo =
								attributes[0].GetType().GetProperty(property);
							val = propertyInfo.GetValue(attributes[0], null).ToString();
						}
						else
						{
							val = @"unknown";
						}
						// Cache the attribute value.
						if ((val == null))
						{
							val = string.Empty;
						}
						lock (_attributeValueCacheLock)
						{
							if (!_attributeValueCache.ContainsKey(typeof(T).Name))
							{
								_attributeValueCache.Add(typeof(T).Name, val);
							}
						}
					}
				} // if
			}
			catch
			{ // error
				val = @"unknown";
			} // catch
			return val;
		}
		public string Title
		{
			get { return GetInfo<AssemblyTitleAttribute>(@"Title"); }
		}
		public string Copyright
		{
			get { return GetInfo<AssemblyCopyrightAttribute>(@"Copyright"); }
		}
		public string FileVersion
		{
			get { return GetInfo<AssemblyFileVersionAttribute>(@"Version"); }
		}
		public string Product
		{
			get { return GetInfo<AssemblyProductAttribute>(@"Product"); }
		}
		public string Company
		{
			get { return GetInfo<AssemblyCompanyAttribute>(@"Company"); }
		}
		public string Description
		{
			get { return GetInfo<AssemblyDescriptionAttribute>(@"Description"); }
		}
		public string Trademark
		{
			get { return GetInfo<AssemblyTrademarkAttribute>(@"Trademark"); }
		}
		public string Version
		{
			get
			{
				string val = String.Empty;
				try
				{
					bool cached;
					lock (_attributeValueCacheLock)
						cached = _attributeValueCache.TryGetValue(@"Version", out val);
					if (!cached)
					{
						// Get the attributes.
						if (this._assembly != null)
						{
							val = this._assembly.GetName().Version.ToString();
							// Cache the attribute value.
							if ((val == null))
							{
								val = string.Empty;
							}
							lock (_attributeValueCacheLock)
							{
								if (!_attributeValueCache.ContainsKey(@"Version"))
								{
									_attributeValueCache.Add(@"Version", val);
								}
							}
						}
					} // if
				}
				catch
				{ // error
					val = @"unknown";
				} // catch
				return val;
			}
		}
	}
}
