/*
 * Builds a file path inside the local application data folder.
 */
namespace AlvoTia.Services
{
	public static class DataBasePathService
	{
		public static string GetPath(string fileName)
		{
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), fileName);
		}
	}
}
