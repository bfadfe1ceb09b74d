using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace Mellero.Common
{
    public static class Util
    {
        public enum StatusChangeType
        {
            Direct,
            Percent,
        }

        /// <summary>
        /// Text-file access used by the resource code.
        /// </summary>
        public class Files
        {
            public bool exists(string path)
            {
                return File.Exists(path);
            }

            public StreamReader getStreamReader(string path)
            {
                return new StreamReader(path);
            }
        }

        public static readonly Files file = new Files();

        /// <summary>
        /// The catalog being loaded; objects made meanwhile take it as theirs and register in sReferenceList.
        /// </summary>
        public static Catalog sCurrentCatalog;
        public static List<object> sReferenceList = new List<object>();

        public static string TempDir = Path.Combine(Path.GetTempPath(), "Mellero");

        public static Guid readGuid(BinaryReader reader)
        {
            return new Guid(reader.ReadBytes(16));
        }

        /// <summary>
        /// True when nothing is left to read: loaders stop here on older, shorter records.
        /// </summary>
        public static bool isEndOfStream(BinaryReader reader)
        {
            return reader.BaseStream.Position >= reader.BaseStream.Length;
        }

        public static bool isStreamEnded(BinaryReader reader)
        {
            return isEndOfStream(reader);
        }

        /// <summary>
        /// Compares the bytes of two streams like memcmp (0 when equal), from their beginnings or from their current positions.
        /// </summary>
        public static int compareBinary(MemoryStream a, MemoryStream b, bool inFromStart)
        {
            byte[] da = a.ToArray(), db = b.ToArray();
            int ia = inFromStart ? 0 : (int)a.Position, ib = inFromStart ? 0 : (int)b.Position;
            for (; ia < da.Length && ib < db.Length; ia++, ib++)
            {
                if (da[ia] != db[ib])
                    return da[ia] - db[ib];
            }
            return (da.Length - ia).CompareTo(db.Length - ib);
        }

        /// <summary>
        /// The amount a status change gives: changeParam itself, or changeParam percent of value.
        /// </summary>
        public static int CalcStatusChangeValue(int value, int changeParam, StatusChangeType changeType)
        {
            return changeType == StatusChangeType.Percent ? value * changeParam / 100 : changeParam;
        }

        public static void SetCurrentDirectory(string path)
        {
            Directory.SetCurrentDirectory(path);
        }

        public static void DeleteFile(string path)
        {
            File.Delete(path);
        }

        /// <summary>
        /// Returns false when the folder could not be deleted (without recursive, a folder that is not empty).
        /// </summary>
        public static bool DeleteFolder(string path, bool recursive)
        {
            try
            {
                Directory.Delete(path, recursive);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static string getDefaultResourceFolderName(string baseDir, Type type)
        {
            return Path.Combine(baseDir, "res", type.Name.ToLowerInvariant());
        }

        /// <summary>
        /// Material definition text refers to guids in "N" form; older text wrote them with dashes.
        /// </summary>
        public static string NewGuidConvertMaterial(string text, string materialName)
        {
            return Regex.Replace(text, "[0-9A-Fa-f]{8}-[0-9A-Fa-f]{4}-[0-9A-Fa-f]{4}-[0-9A-Fa-f]{4}-[0-9A-Fa-f]{12}", m => m.Value.Replace("-", ""));
        }

        public static string FormatExceptionForUser(Exception e)
        {
            return e.InnerException == null ? e.Message : e.Message + Environment.NewLine + FormatExceptionForUser(e.InnerException);
        }

        public static System.Drawing.Color ToDrawingColor(Microsoft.Xna.Framework.Color c)
        {
            return System.Drawing.Color.FromArgb(c.A, c.R, c.G, c.B);
        }

        public static Microsoft.Xna.Framework.Color ToXnaColor(System.Drawing.Color c)
        {
            return new Microsoft.Xna.Framework.Color(c.R, c.G, c.B, c.A);
        }
    }
}
