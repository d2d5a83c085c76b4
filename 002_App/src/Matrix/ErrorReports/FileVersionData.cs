namespace Matrix.ErrorReports
{
    /// <summary>
    /// The FileVersionInfo fields of one program file that are kept in an error report
    /// </summary>
    [System.Serializable]
    public class FileVersionData
    {
        public string CompanyName { get; set; }

        public int FileBuildPart { get; set; }

        public int FileMajorPart { get; set; }

        public int FileMinorPart { get; set; }

        public string FileName { get; set; }

        public int FilePrivatePart { get; set; }

        public string FileVersion { get; set; }

        public string InternalName { get; set; }

        public string OriginalFilename { get; set; }

        public string PrivateBuild { get; set; }

        public int ProductBuildPart { get; set; }

        public int ProductMajorPart { get; set; }

        public int ProductMinorPart { get; set; }

        public string ProductName { get; set; }

        public int ProductPrivatePart { get; set; }

        public string ProductVersion { get; set; }

        public string SpecialBuild { get; set; }
    }
}
