using ZALRELIN;

namespace A {
    public class ZSJ : GSJ {
        #region 서비스

        NYF device;

        BTJ backupService;
        KSJ backupRecoveryService;
        LTJ backupRecoveringService;

        BSJ backup;
        #endregion

        #region 생성자
        /// <summary>
        /// Services below are created on first access and reused, all sharing this one device.
        /// </summary>
        public ZSJ(CBI idebug) {
            device = SVJ.I(idebug);
        }
        #endregion

        #region 프로퍼티
        public ISJ I {
            get {
                if (backupService == null) {
                    backupService = new BTJ(device);
                }

                return backupService;
            }
        }

        public PPC Z {
            get {
                if (backupRecoveringService == null) {
                    backupRecoveringService = new LTJ(device);
                }

                return backupRecoveringService;
            }
        }

        public GPC AB {
            get {
                if (backupRecoveryService == null) {
                    backupRecoveryService = new KSJ(device);
                }

                return backupRecoveryService;
            }
        }

        public CPC BB {
            get {
                if (backup == null) {
                    backup = new BSJ(device);
                }

                return backup;
            }
        }
        #endregion
    }
}
