namespace A
{
    class PYX
    {
        /// <summary>
        /// Default state is an empty path, the File type and the All scope.
        /// </summary>
        public string I;
        public MVL ay;
        public NYX az;
        public PYX(string path, MVL fileType, NYX scope)
        {
            this.az = scope;
            this.I = path;
            this.ay = fileType;
        }
        public PYX()
        {
            this.I = string.Empty;
            this.ay = MVL.File;
            this.az = NYX.All;
        }
    }
}
