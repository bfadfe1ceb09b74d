/*
 * Callback signature that fills a Bitmap passed by reference for a RomItem, taking a force flag
 * and a THUMBNAILMAKERNOTIFY.
 */
using System.Drawing;

namespace Mellero.Common.Rom
{
	public delegate void CREATETHUMBNAIL(ref Bitmap target, RomItem item, bool force, THUMBNAILMAKERNOTIFY notify);
}
