using System;
using System.Collections.Generic;

namespace Mellero.Common.Resource
{
    /// <summary>
    /// Sprite effect of the older format; NSprite(Effect) converts it. Its frames are stored in
    /// the layout NSprite.Frame reads under rom version 9.
    /// </summary>
    public class Effect : ResourceItem
    {
        public class Frame : NSprite.Frame
        {
        }

        public Guid graphic;
        public List<Guid> extraGraphic = new List<Guid>();
        public int nodeNum;
        public int numTiming;
        public NSprite.OrigPos origPos;
        public List<Frame> timeline = new List<Frame>();
    }
}
