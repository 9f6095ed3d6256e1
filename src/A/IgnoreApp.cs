namespace A
{
    class SYX
    {
        public string I;
        public string Z;
        public MVL bg;
        public ZALRELIN.Device.AppIgnoreType bh;
        /// <summary>
        /// Defaults are empty strings, the File type and no ignore mode.
        /// </summary>
        public SYX()
        {
            this.I = string.Empty;
            this.Z = string.Empty;
            this.bg = MVL.File;
            this.bh = ZALRELIN.Device.AppIgnoreType.none;
        }
    }
}
