/*
 * Background task that builds a lower-quality preview for one item and hands its size and image to
 * the callback. It returns true on every path.
 */
using System;

using System.Diagnostics;

using System.Drawing;

namespace A {
    class YSJ : HTJ {
        IOSImageCompressManger service;
        MDI item;
        JPC previewLoaded;

        public YSJ(IOSImageCompressManger service, MDI item, JPC previewLoaded)
            : base(null, RUJ.I) {
            this.service = service;
            this.item = item;
            this.previewLoaded = previewLoaded;
        }

        protected override bool I(object state) {
            try {
                long size = 0;
                Image preview = QVJ.I;

                // With no item, the callback gets size 0 and QVJ.I.
                if (item != null) {
                    BWF.AWF model = ((GTB<BWF.AWF>)RVJ.I(item)).NHB;
                    preview = service.compressEx.I(model, out size);
                }

                if (previewLoaded != null) {
                    previewLoaded(size, preview);
                }
            } catch (Exception ex) {
                Trace.WriteLine(AUJ.I(WTJ.I(17078), ex.Message));
                if (previewLoaded != null) {
                    // On an exception the callback still fires, with 0 and QVJ.I.
                    previewLoaded(0, QVJ.I);
                }
            }

            return true;
        }
    }
}
