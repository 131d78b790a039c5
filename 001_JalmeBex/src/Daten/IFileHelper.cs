/*
 * Declares one method that maps a file name to a local path.
 */
namespace JalmeBex.Daten
{
	public interface IFileHelper
	{
		string GetLocalFilePath(string filename);
	}
}
