/*
 * A legacy sound resource preset as looping background sound; its save and load only call the base
 * class, so nothing beyond the base fields is stored.
 */
using System;
using System.IO;

namespace Mellero.Common.Resource
{
    [Obsolete("Legacy type; merged into Yukar.Common.Resource.SoundResource and no longer used.")]
    class Bgs : SoundResource
    {
        public Bgs() : base()
		{
            usage = UsageType.BGS;
            isLoop = true;
        }

		public override void save( BinaryWriter writer )
		{
			base.save( writer );
		}

		public override void load( BinaryReader reader )
		{
			base.load( reader );
		}
	}
}
