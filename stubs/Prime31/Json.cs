// Stand-in for Prime31's Json helper (Prime31 plug-ins): encodes with Newtonsoft.Json.
using Newtonsoft.Json;

namespace Prime31
{
	public static class Json
	{
		public static string jsonEncode(object obj)
		{
			return JsonConvert.SerializeObject(obj);
		}
	}
}
