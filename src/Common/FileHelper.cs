/*
 * Passes file operations to the platform IFileHelper from Xamarin.Forms DependencyService, with a
 * few local changes: listings become bare file names, image saves depend on the path, and
 * System.IO helpers create, overwrite and locate files under ApplicationData.
 */
using System;
using System.Collections.Generic;
using System.IO;
using QuaveVan.Interfaces;
using Xamarin.Forms;

namespace QuaveVan.Common
{
    public class FileHelper : IFileHelper, IDisposable
    {
        /// <summary>
        /// Resolved once, when the instance is constructed, and shared by every delegating method.
        /// </summary>
        IFileHelper fileHelper = DependencyService.Get<IFileHelper>();

        public bool Exists(string filename)
        {
            return fileHelper.Exists(filename);
        }

        public void WriteText(string _exceptionName, string _exceptionPlace)
        {
            fileHelper.WriteText(_exceptionName, _exceptionPlace);
        }

        public string ReadText(string filename)
        {
            return fileHelper.ReadText(filename);
        }

        public IEnumerable<string> GetFiles()
        {
            List<string> fileNames = new List<string>();

            foreach(var file in fileHelper.GetFiles())
            {
                // Keeps only the name, so "/data/logs/a.txt" is returned as "a.txt".
                fileNames.Add(Path.GetFileName(file));
            }
            
            return fileNames;
        }

        public void Delete(string filename)
        {
            fileHelper.Delete(filename);
        }

        public Stream GetStream(string _Path)
        {
            return fileHelper.GetStream(_Path);
        }

        public bool SaveImage(Stream _data, string _path)
        {
            // Saves only when the path already exists or contains "Sig"; otherwise nothing is
            // written and false is returned.
            if (Exists(_path))
            {
                fileHelper.SaveImage(_data, _path);
                return true;
            }
            else if (_path.Contains("Sig"))
            {
                fileHelper.SaveImage(_data, _path);
                return true;
            }

            return false;
        }

        public string[] GetErrorLogs()
        {
            return fileHelper.GetErrorLogs();
        }

        public void Dispose()
        {

        }

        public void OpenAndWriteIntoFile(MemoryStream stream, string filePath)
        {
            // FileMode.Open needs an existing file; writing starts at offset zero without
            // truncating, so an older, longer file keeps its trailing bytes.
            using (var fileStream = File.Open(filePath, FileMode.Open, FileAccess.ReadWrite))
            {
                stream.WriteTo(fileStream);
            }
        }

        public void CreateNewFile(string filePath)
        {
            // Creates the file, or empties an existing one, and closes it at once.
            using (var file = File.Create(filePath)) { }
        }

        public string GetFilePath(string fileName)
        {
            return Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), fileName);
        }
    }
}
