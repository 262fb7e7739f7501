/*
 * Lists an object's public properties with their values, one "Name: value" line each. A null value
 * leaves nothing after the colon.
 */
using System.Text;

namespace Utilities.Reflection
{
	public static class ReflectionUtils
	{
		public static string GetHumanReadablePropertyList(object obj)
		{
			var list = new StringBuilder();
			foreach (var property in obj.GetType().GetProperties())
			{
				list.AppendLine(property.Name + ": " + property.GetValue(obj, null));
			}
			return list.ToString();
		}
	}
}
