/*
 * Stores a video resource: a copy of a .webm file in the resource folder, the path it was imported
 * from, and billboard, lighting and loop settings. The settings are written after the base
 * ResourceItem data in a fixed order. Loading stops at end of stream, so shorter records leave the
 * later fields at their defaults. Import copies the file and then reuses the catalog entry for the
 * destination path or registers a new one. Re-import and overwrite copy a new source over the
 * existing path and reload only when that copy succeeds.
 */
using System;
using System.Windows.Forms;
using System.IO;
using SharpZalvabexGfx;
using Mellero.Common.Rom;

namespace Mellero.Common.Resource
{
    public class Movie : ResourceItem
    {
        /// <summary>
        /// Source file the copy came from; empty until import sets it, and the starting point that
        /// checkReImportPath receives when re-importing.
        /// </summary>
        public string importPath = "";

        public override string ImportPath
        {
            get { return importPath; }
            set { importPath = value; }
        }

        public SliceAnimationSet.BillboardType billboardType = SliceAnimationSet.BillboardType.NONE;
        /// <summary>
        /// Casts between int and the enum with no range check, so any integer is stored as given.
        /// </summary>
        public int BillboardType
        {
            get { return (int)billboardType; }
            set { billboardType = (SliceAnimationSet.BillboardType)value; }
        }

        public bool useLighting = true;
        public bool UseLighting
        {
            get
            {
                return useLighting;
            }

            set
            {
                useLighting = value;
            }
        }

        public bool loop = true;
        public bool Loop
        {
            get { return loop; }
            set { loop = value; }
        }

        /// <summary>
        /// Reports an error only when no file exists at SourcePath; inCheckDispOnly does not change
        /// the result.
        /// </summary>
        protected override bool IsErrorImp(bool inCheckDispOnly)
        {
            return !File.Exists(SourcePath);
        }

        #region filter
        /// <summary>
        /// WinForms-style filter string passed to checkReImportPath, limited to *.webm.
        /// </summary>
        private string filter = "File|*.webm";
        #endregion

        public Movie()
        {
        }

        /// <summary>
        /// Write order must match load: importPath, billboard type as a 32-bit int, lighting flag,
        /// loop flag.
        /// </summary>
        public override void save(BinaryWriter writer)
        {
            base.save(writer);

            writer.Write(importPath);
            writer.Write((int)billboardType);
            writer.Write(useLighting);

            writer.Write(loop);
        }

        public override void load(BinaryReader reader)
        {
            base.load(reader);

            // Each end-of-stream check lets older, shorter records load with defaults for the
            // rest; useLighting has no check of its own and is read in the same group as
            // billboardType.
            if (Util.isEndOfStream(reader)) return;
            importPath = reader.ReadString();

            if (Util.isEndOfStream(reader)) return;
            billboardType = (SliceAnimationSet.BillboardType)reader.ReadInt32();

            useLighting = reader.ReadBoolean();

            if (Util.isEndOfStream(reader)) return;
            loop = reader.ReadBoolean();
        }

        public static string makeCreatePath(string srcpath, bool overwrite = false)
        {
            return makeCreateFilePath(typeof(Movie), srcpath, overwrite);
        }


        /// <summary>
        /// The destination is overwritten if it exists; an existing catalog item for createpath
        /// keeps its settings and only its importPath changes.
        /// </summary>
        public static Movie import(string srcpath, string createpath)
        {
            // 元のファイル名を取得する
            string name = Path.GetFileNameWithoutExtension(srcpath);

            // 動画ファイルをコピーする
            File.Copy(srcpath, createpath, true);

            Movie movie = Catalog.sInstance.getItemFromPath(createpath, true) as Movie;
            if (movie == null)
            {
                movie = new Movie();
                movie.name = Path.GetFileNameWithoutExtension(createpath);
                movie.setPath(createpath);
                Catalog.sInstance.addItem(movie, Catalog.OVERWRITE_RULES.NEVER);
            }

            movie.importPath = srcpath;

            return movie;
        }

        /// <summary>
        /// Extension check is case-insensitive through ToUpper, so "clip.WebM" is copied; other
        /// extensions return false without copying, and any exception from the copy also returns
        /// false.
        /// </summary>
        internal static bool CopyMovieFile(string inSrcFilePath, ref string inDstFilePath)
        {
            try
            {
                string ext = Path.GetExtension(inSrcFilePath).ToUpper();
                if (ext == ".WEBM")
                {
                    File.Copy(inSrcFilePath, inDstFilePath, true);
                }
                else
                {
                    return false;
                }

                return true;
            }
            catch (Exception)
            {
                // do nothing.
            }
            return false;
        }

        /// <summary>
        /// Copies onto this item's current path; importPath is updated and reload is called only
        /// after a successful copy.
        /// </summary>
        public void overwriteImport(string newPath)
        {
            try
            {
                if (!CopyMovieFile(newPath, ref path))
                {
                    return;
                }

                importPath = newPath;

                reload();
            }
            catch (Exception)
            {
                // do nothing.
            }
        }

        /// <summary>
        /// Only records a new source path and copies nothing; a null result leaves importPath as it
        /// was.
        /// </summary>
        public override void ChangeReImportPath()
        {
            var newPath = checkReImportPath(importPath, filter, true);
            if (newPath == null)
            {
                return;
            }

            importPath = newPath;
        }

        public override void reImport()
        {
            try
            {
                var newPath = checkReImportPath(importPath, filter, false);
                if (newPath == null) { return; }
                if (!CopyMovieFile(newPath, ref path)) { return; }

                importPath = newPath;

                reload();
            }
            catch (Exception)
            {
                // do nothing.
            }
        }
    }
}
