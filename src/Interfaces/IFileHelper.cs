/*
 * Declares file operations: checking existence, reading, listing and deleting files, opening a
 * stream for a path, saving image data from a stream, and writing and retrieving error logs.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace QuaveVan.Interfaces
{
    public interface IFileHelper
    {
        string[] GetErrorLogs();

        bool Exists(string filename);

        void WriteText(string ExceptionName, string ExceptionPlace);

        String ReadText(string filename);

        IEnumerable<string> GetFiles();

        void Delete(string filename);

        Stream GetStream(string _Path);

        bool SaveImage(Stream _data, string _path);

    }
}
