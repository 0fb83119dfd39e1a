// Stand-in for MvvmCross 4's file plugin (MvvmCross.Plugins.File): a file store rooted on one folder.
// Bare names go under the root; rooted paths (such as NativePath results) are used as they are.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MvvmCross.Plugins.File
{
    public interface IMvxFileStore
    {
        string NativePath(string path);

        bool TryReadBinaryFile(string path, out byte[] contents);

        void WriteFile(string path, IEnumerable<byte> contents);

        void DeleteFile(string path);

        bool Exists(string path);

        Stream OpenWrite(string path);
    }

    public class MvxFileStore : IMvxFileStore
    {
        private readonly string _root;

        public MvxFileStore(string rootFolder)
        {
            _root = Path.GetFullPath(rootFolder ?? throw new ArgumentNullException(nameof(rootFolder)));
            Directory.CreateDirectory(_root);
        }

        public string NativePath(string path)
        {
            return Path.IsPathRooted(path) ? path : Path.Combine(_root, path);
        }

        public bool TryReadBinaryFile(string path, out byte[] contents)
        {
            var fullPath = NativePath(path);
            if (!System.IO.File.Exists(fullPath))
            {
                contents = null;
                return false;
            }
            contents = System.IO.File.ReadAllBytes(fullPath);
            return true;
        }

        public void WriteFile(string path, IEnumerable<byte> contents)
        {
            // Written beside and moved in place, so a reader never sees half a file.
            var fullPath = PrepareFolder(path);
            var temporary = fullPath + "." + Guid.NewGuid().ToString("N");
            System.IO.File.WriteAllBytes(temporary, contents as byte[] ?? contents.ToArray());
            if (System.IO.File.Exists(fullPath))
            {
                System.IO.File.Replace(temporary, fullPath, null);
            }
            else
            {
                System.IO.File.Move(temporary, fullPath);
            }
        }

        public void DeleteFile(string path)
        {
            var fullPath = NativePath(path);
            if (System.IO.File.Exists(fullPath))
            {
                System.IO.File.Delete(fullPath);
            }
        }

        public bool Exists(string path)
        {
            return System.IO.File.Exists(NativePath(path));
        }

        /// <summary>Creates or truncates the file.</summary>
        public Stream OpenWrite(string path)
        {
            return new FileStream(PrepareFolder(path), FileMode.Create, FileAccess.Write, FileShare.Read);
        }

        private string PrepareFolder(string path)
        {
            var fullPath = NativePath(path);
            var folder = Path.GetDirectoryName(fullPath);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
            return fullPath;
        }
    }
}
