namespace A
{
    class AppFile
    {
        /// <summary>
        /// Default state is an empty path, the File type and the AppNeed clean type.
        /// </summary>
        public string FileName;
        public MVL FileType;
        public CleanType CleanType;
        public AppFile(string path, MVL fileType, CleanType cleanType)
        {
            this.CleanType = cleanType;
            this.FileName = path;
            this.FileType = fileType;
        }
        public AppFile()
        {
            this.FileName = string.Empty;
            this.FileType = MVL.File;
            this.CleanType = CleanType.AppNeed;
        }
    }
}
