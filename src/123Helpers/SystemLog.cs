using System;
using System.Diagnostics;

namespace _123Helpers
{
	/// <summary>
	/// Writes trace lines tagged with the name of the class that logs them.
	/// </summary>
	public class SystemLog
	{
		private readonly string _category;

		public SystemLog(Type type)
		{
			_category = type.FullName;
		}

		public void Trace(string message)
		{
			System.Diagnostics.Trace.WriteLine(message, _category);
		}
	}
}
