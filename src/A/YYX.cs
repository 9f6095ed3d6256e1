/*
 * Holds a device handle created from a YMP description and hands out four wrapper objects, each
 * built on that shared handle.
 */
using ZALRELIN.Device;

namespace A
{
    /// <summary>
    /// Device manager
    /// </summary>
    public class YYX : LYX
    {
        /// <summary>
        /// Created once in the constructor and passed to every wrapper.
        /// </summary>
        private OJV _pHandle;
        private KYX _pPMedia;
        private VYX _pMedia;
        private OEX _pDirList;
        private FGX _pReceiveFile;

        public YYX(YMP vInfo)
        {
            this._pHandle = MFX.I(vInfo);
        }

        #region wrapper methods
        /// <summary>
        /// Each wrapper property builds its object on first use and returns that same instance
        /// afterwards.
        /// </summary>
        public QYX I
        {
            get
            {
                if (_pPMedia == null)
                {
                    _pPMedia = new KYX(_pHandle);
                }

                return _pPMedia;
            }
        }

        public HMW Z
        {
            get
            {
                if (null == _pDirList)
                {
                    _pDirList = new OEX(_pHandle);
                }

                return _pDirList;
            }
        }

        public SMW DL
        {
            get
            {
                if (_pMedia == null)
                {
                    _pMedia = new VYX(_pHandle);
                }

                return _pMedia;
            }
        }

        public BMW LL
        {
            get
            {
                if (_pReceiveFile == null)
                {
                    _pReceiveFile = new FGX(_pHandle);
                }

                return _pReceiveFile;
            }
        }
        #endregion wrapper methods
    }
}
