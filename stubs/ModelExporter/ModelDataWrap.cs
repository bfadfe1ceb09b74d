// Stand-in for the outside ModelExporter assembly (an FBX exporter that is not part of this
// project): written from its callers in src/, it only keeps the native model it is given.
using System;

namespace ModelExporter
{
    public class ModelDataWrap
    {
        public IntPtr Model { get; private set; }

        public void SetModel(IntPtr nativeModel)
        {
            Model = nativeModel;
        }
    }
}
