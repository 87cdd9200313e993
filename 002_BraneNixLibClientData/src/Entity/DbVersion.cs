/*
 * Plain holder for a database version string.
 */
namespace BraneNix.Lib.Client.Data.Entity
{
	public class DbVersion
	{
		public string Version { get; set; }
	}
}
