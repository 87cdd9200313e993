/*
 * Stores photos in a "photo" folder under the base path given at construction: copies images in,
 * resolves their paths by id and size, and deletes one id's files or all of them. The writing and
 * deleting methods create the folder when it is missing, so no setup call is needed.
 */
using BraneNix.Lib.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BraneNix.Lib.Client
{
    public class ImageManager
    {
        private string BasePath;
        public String PhotoDirPath => Path.Combine(BasePath,"photo");

        public ImageManager(string BasePath)
        {
            this.BasePath=BasePath;
        }

        public DirectoryInfo ClearPhoto()
        {
            var result = new DirectoryInfo(PhotoDirPath);
            if(result.Exists==false)
            {
                result.Create();
            }
            // Only files directly in the folder are removed and subfolders stay; the returned
            // directory is the now-empty folder.
            result.GetFiles().ToList().ForEach(file => file.Delete());
            return result;
        }

        public void DeletePhoto(Guid PhotoId)
        {
            var dir = new DirectoryInfo(PhotoDirPath);
            if (dir.Exists == false)
            {
                dir.Create();
            }
            // Matches every .jpg whose name starts with the lowercased id, so the id + ".jpg" file
            // that WritePhoto creates is included, as are other files sharing that prefix.
            dir.GetFiles(PhotoId.ToString().ToLower() + "*.jpg").ToList().ForEach(file => file.Delete());
        }

        public FileInfo PhotoFileInfo(Guid PhotoId)
        {
            var info = new PhotoInfo(PhotoId);
            // First throws when PhotoInfo lists no raw entry; the returned file need not exist on
            // disk.
            return new FileInfo(Path.Combine(PhotoDirPath, info.Files.First(a => a.PhotoSize == PhotoSize.Raw).FileName));
        }

        public FileInfo PhotoFileInfo(Guid PhotoId, PhotoSize Size)
        {
            var info = new PhotoInfo(PhotoId);
            return new FileInfo(Path.Combine(PhotoDirPath, info.Files.First(a => a.PhotoSize == Size).FileName));
        }


        public FileInfo WritePhoto(FileInfo SrcFile, Boolean RemoveSrcFile, Guid PhotoId)
        {
            String FileName = SrcFile.Name;
            // An empty id keeps the source file's name instead of naming the copy after the id.
            if (PhotoId != Guid.Empty)
            {
                FileName = PhotoId.ToString() + ".jpg";
            }
            var dest = new FileInfo(Path.Combine(PhotoDirPath, FileName));
            if (dest.Directory.Exists == false)
            {
                dest.Directory.Create();
            }
            if (dest.Exists == true)
            {
                dest.Delete();
            }
            var result = SrcFile.CopyTo(dest.FullName, true);
            if (RemoveSrcFile == true && SrcFile.Exists == true)
            {
                SrcFile.Delete();
            }
            return result;
        }
    }
}
