/*
 * A legacy item resource that adds a shield flag after the base fields, tolerates older data that
 * lacks it, and reports related files through the Character FBX helper.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Mellero.Common.Resource
{
    /// <remarks>
    /// Legacy SGB-format type retained only for converting old game files.
    /// </remarks>
    [Obsolete("Legacy SGB-format type; retained only for converting old game files.")]
    public class Item : ResourceItem
    {
		public bool isShield = false;

		public override void save( BinaryWriter writer )
		{
			base.save( writer );
			writer.Write( isShield );
		}

		public override void load( BinaryReader reader )
		{
			base.load( reader );

			// Data written before the flag existed ends here, so isShield keeps its default of
			// false instead of the read failing.
			if( Util.isEndOfStream(reader) )
				return;

			isShield = reader.ReadBoolean();
		}

		/// <summary>
		/// 関連するファイルを取得する。
		/// </summary>
		/// <returns>関連するファイルのパス。</returns>
		public override List<String> getRelatedFiles()
		{
			List<String> files = new List<string>();

			// 関連ファイルを取得する。
			Character.getRelatedFilesForFbx( path, ref files );

			return files;
		}
	}
}
