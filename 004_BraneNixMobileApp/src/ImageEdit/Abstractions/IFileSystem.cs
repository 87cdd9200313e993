using System.IO;

namespace ImageEdit.Abstractions
{
    /// <summary>
    /// Dependency service to handle file's placement in a device.
    /// Implement it in a device when making a device plug-in.
    /// </summary>
    public interface IFileSystem
    {
        /// <summary>
        /// Resize the image and create new image on destination path (toPath).
        /// </summary>
        /// <param name="toSize">New size</param>
        /// <param name="fromSize">Old size</param>
        /// <param name="fromPath">Old image path</param>
        /// <param name="toPath">New image path</param>
        void Resize((double x, double y) toSize, (double x, double y) fromSize, string fromPath, string toPath);

        /// <summary>
        /// Open file as stream.
        /// </summary>
        /// <param name="path">File path</param>
        /// <returns>File as a stream</returns>
        Stream OpenFile(string path);
    }
}
