/*
 * Builds a serializable snapshot for an error report: the exception wrapped in
 * SerializableException, every environment variable of the process, and version details of each
 * .exe and .dll found directly in the current working directory. All of this is gathered in the
 * exception-taking constructor. The parameterless constructor leaves every property null.
 */
using System.IO;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Matrix.ErrorReports
{
    [System.Serializable]
    public class ExceptionDetails
    {
        public ExceptionDetails()
        {
        }

        public ExceptionDetails(System.Exception exception)
        {
            Exception = new SerializableException(exception);

            FileVersions = new List<KeyValuePair<string, FileVersionData>>();
            // Pairs are typed object because DictionaryEntry exposes Key and Value as object, and
            // no conversion to string is done.
            Environment = new List<KeyValuePair<object, object>>();

            foreach(DictionaryEntry env in System.Environment.GetEnvironmentVariables())
            {
                Environment.Add(new KeyValuePair<object, object>(env.Key, env.Value));
            }

            // This is the process working directory, which need not be the folder the program was
            // loaded from, and subdirectories are not searched.
            var currentDirectory = System.IO.Directory.GetCurrentDirectory();
            var dlls = Directory.GetFiles(currentDirectory, "*.exe", SearchOption.TopDirectoryOnly).ToList();
            // Executables come first and libraries after, and FileVersions keeps that order.
            dlls.AddRange(Directory.GetFiles(currentDirectory, "*.dll", SearchOption.TopDirectoryOnly));

            foreach (var dll in dlls)
            {
                FileInfo info = new FileInfo(dll);
                // The key is the bare file name, while FileVersionData.FileName carries the full
                // path that FileVersionInfo reports.
                FileVersions.Add(new KeyValuePair<string, FileVersionData>(info.Name, GetVersionData(dll)));
            }
        }

        public SerializableException Exception { get; set; }

        public List<KeyValuePair<object, object>> Environment { get; set; }

        public List<KeyValuePair<string, FileVersionData>> FileVersions { get; set; }

        FileVersionData GetVersionData(string path)
        {
            // GetVersionInfo throws FileNotFoundException for a path that no longer exists, and
            // that escapes the constructor. A file without a version resource gives null strings
            // and zero number parts.
            FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(path);

            return new FileVersionData
            {
                CompanyName = myFileVersionInfo.CompanyName,
                FileBuildPart = myFileVersionInfo.FileBuildPart,
                FileMajorPart = myFileVersionInfo.FileMajorPart,
                FileMinorPart = myFileVersionInfo.FileMinorPart,
                FileName = myFileVersionInfo.FileName,
                FilePrivatePart = myFileVersionInfo.FilePrivatePart,
                FileVersion = myFileVersionInfo.FileVersion,
                InternalName = myFileVersionInfo.InternalName,
                OriginalFilename = myFileVersionInfo.OriginalFilename,
                PrivateBuild = myFileVersionInfo.PrivateBuild,
                ProductBuildPart = myFileVersionInfo.ProductBuildPart,
                ProductMajorPart = myFileVersionInfo.ProductMajorPart,
                ProductMinorPart = myFileVersionInfo.ProductMinorPart,
                ProductName = myFileVersionInfo.ProductName,
                ProductPrivatePart = myFileVersionInfo.ProductPrivatePart,
                ProductVersion = myFileVersionInfo.ProductVersion,
                SpecialBuild = myFileVersionInfo.SpecialBuild
            };
        }
    }
}
