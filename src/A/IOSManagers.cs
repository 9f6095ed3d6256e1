/*
 * Holds one device handle, built from the debug object given to the constructor, and hands out
 * four managers that all wrap that same handle. Each manager is created on its first property
 * read, and later reads return the same instance.
 */
using ZALRELIN;

namespace A {
    public class IOSManagers : IiOSManagers {
        #region 서비스

        NYF device;

        BTJ iTunesManager;
        IOSImageCompressManger compressManager;
        LTJ cleanManager;

        IOSAppUninstallManager uninstallManager;
        #endregion

        #region 생성자
        public IOSManagers(CBI idebug) {
            // All four managers below receive this one handle; none of them opens its own.
            device = SVJ.I(idebug);
        }
        #endregion

        #region 프로퍼티
        public IiTunes ITunesManager {
            get {
                // Created on first read and cached; later reads return this instance for as long
                // as the field stays non-null.
                if (iTunesManager == null) {
                    iTunesManager = new BTJ(device);
                }

                return iTunesManager;
            }
        }

        public PPC CleanManager {
            get {
                if (cleanManager == null) {
                    cleanManager = new LTJ(device);
                }

                return cleanManager;
            }
        }

        public GPC CompressManager {
            get {
                if (compressManager == null) {
                    compressManager = new IOSImageCompressManger(device);
                }

                return compressManager;
            }
        }

        public CPC AppUninstallManager {
            get {
                if (uninstallManager == null) {
                    uninstallManager = new IOSAppUninstallManager(device);
                }

                return uninstallManager;
            }
        }
        #endregion
    }
}
