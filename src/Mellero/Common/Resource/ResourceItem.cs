using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Mellero.Common.Rom;
using YamlDotNet.Serialization;

namespace Mellero.Common.Resource
{
    /// <summary>
    /// A catalog record that stands for a file of the project (a texture, a model, a sound...): path
    /// is that file, relative to the project folder, where import copies it.
    /// </summary>
    public class ResourceItem : RomItem
    {
        /// <summary>
        /// Tag of the textures imported for a 3D model.
        /// </summary>
        public const string TAG_3D = "3D";

        /// <summary>
        /// While set, loading a record also creates its engine resource (Texture, Model); otherwise
        /// that happens in initializingAfterLoading.
        /// </summary>
        public static bool sAttachResource = false;
        /// <summary>
        /// Set while records are pasted from the clipboard: the copies get no engine resource of
        /// their own.
        /// </summary>
        public static bool sClipboardLoad = false;
        /// <summary>
        /// Set while used ids are gathered from the files alone, without loading them into the engine.
        /// </summary>
        public static bool sReferenceLoad = false;

        public string path = "";
        public string relatedPath = "";
        public ResourceSource source = ResourceSource.RES_USER;
        /// <summary>
        /// The DLC the resource came with; Guid.Empty for the project's own.
        /// </summary>
        public Guid dlcGuid = Guid.Empty;
        [YamlIgnore]
        public Option option;
        private OptionFlags flags = OptionFlags.NONE;

        [YamlIgnore]
        public string SourcePath
        {
            get { return path; }
            set { setPath(value); }
        }

        /// <summary>
        /// The file the resource was imported from; the kinds that can be re-imported keep it.
        /// </summary>
        public virtual string ImportPath { get; set; } = "";

        [YamlIgnore]
        public virtual string SourceFileName
        {
            get { return Path.GetFileName(path); }
        }

        /// <summary>
        /// The file is exported even when nothing is found to use it.
        /// </summary>
        public virtual bool ForceExport
        {
            get { return flags.HasFlag(OptionFlags.FORCE_EXPORT); }
            set { flags = value ? flags | OptionFlags.FORCE_EXPORT : flags & ~OptionFlags.FORCE_EXPORT; }
        }

        [YamlIgnore]
        public virtual bool ConvertableToInternalFormat
        {
            get { return false; }
        }

        public string getExtension()
        {
            return Path.GetExtension(path);
        }

        public virtual void setPath(string path)
        {
            this.path = path;
            afterRenamePath(path);
        }

        /// <summary>
        /// The files the resource consists of.
        /// </summary>
        public virtual string[] getPathList()
        {
            return new[] { path, relatedPath }.Where(x => !string.IsNullOrEmpty(x)).ToArray();
        }

        /// <summary>
        /// The files that go with the resource when it is exported or re-imported, its own first.
        /// </summary>
        public virtual List<string> getRelatedFiles()
        {
            return getPathList().ToList();
        }

        public virtual List<ResourceHolder> GetResourceHolderList()
        {
            return new List<ResourceHolder>();
        }

        public virtual List<Guid> GetUsedResourceIdList()
        {
            return GetResourceHolderList().Select(x => x.getGuid()).Where(x => x != Guid.Empty).ToList();
        }

        public bool IsError(bool inCheckDispOnly = true)
        {
            return IsErrorImp(inCheckDispOnly);
        }

        /// <summary>
        /// A missing file is an error, except for the resources of the system and of a DLC, whose
        /// files come with the engine rather than with the project.
        /// </summary>
        protected virtual bool IsErrorImp(bool inCheckDispOnly)
        {
            if (string.IsNullOrEmpty(path) || FileUtil.Exists(SourcePath))
            {
                return false;
            }
            return source == ResourceSource.RES_USER && !Catalog.isSystemId(dlcGuid);
        }

        /// <summary>
        /// Where an imported file is copied in the project: res/(kind)/name.ext, or for the kinds that
        /// bring further files along (models, particles, Live2D) a folder of its own,
        /// res/(kind)/name/name.ext. Unless overwriting, a name already taken gets a number (name_1).
        /// The folder is created.
        /// </summary>
        public static string makeCreateFilePath(Type type, string srcPath, bool overwrite)
        {
            string dir = Util.getDefaultResourceFolderName("", type);
            string file = Path.GetFileName(srcPath);
            string dstPath;
            if (type == typeof(Model) || type == typeof(Particle) || type == typeof(Live2D))
            {
                dir = Path.Combine(dir, Path.GetFileNameWithoutExtension(srcPath));
                dstPath = Path.Combine(overwrite ? dir : freePath(dir), file);
            }
            else
            {
                dstPath = Path.Combine(dir, file);
                dstPath = overwrite ? dstPath : freePath(dstPath);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(dstPath));
            return dstPath;
        }

        // name.ext, name_1.ext, name_2.ext...: the first that is neither a file nor a folder.
        private static string freePath(string inPath)
        {
            string dir = Path.GetDirectoryName(inPath);
            string name = Path.GetFileNameWithoutExtension(inPath);
            string ext = Path.GetExtension(inPath);
            for (int i = 1; File.Exists(inPath) || Directory.Exists(inPath); ++i)
            {
                inPath = Path.Combine(dir, name + "_" + i + ext);
            }
            return inPath;
        }

        /// <summary>
        /// The file to re-import from: the recorded one while it exists, else (or when a new one is
        /// asked for) one the user picks. Null when the user cancels.
        /// </summary>
        public static string checkReImportPath(string importPath, string filter, bool inSelectNew = false)
        {
            if (!inSelectNew && File.Exists(importPath))
            {
                return importPath;
            }
            using (var dialog = new OpenFileDialog())
            {
                dialog.Filter = filter;
                if (!string.IsNullOrEmpty(importPath))
                {
                    dialog.InitialDirectory = Path.GetDirectoryName(importPath);
                    dialog.FileName = Path.GetFileName(importPath);
                }
                return dialog.ShowDialog() == DialogResult.OK ? dialog.FileName : null;
            }
        }

        /// <summary>
        /// Asks for another file to re-import from; the kinds that can be re-imported do it.
        /// </summary>
        public virtual void ChangeReImportPath()
        {
        }

        /// <summary>
        /// Copies the resource's file from the project in inSrcPath (a folder) to inDstPath, by default
        /// the same place in this project. A file already there is kept unless overwriting; with
        /// inIsExistFileRename the copy then takes a free name, which becomes the resource's path.
        /// </summary>
        public virtual void CopySourceResourceFile(string inSrcPath, string inDstPath = null, bool inIsOverwrite = false, bool inIsExistFileRename = false)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            string dstPath = inDstPath ?? path;
            if (!inIsOverwrite && File.Exists(dstPath))
            {
                if (!inIsExistFileRename)
                {
                    return;
                }
                dstPath = freePath(dstPath);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(dstPath)));
            File.Copy(Path.Combine(inSrcPath, path), dstPath, true);
            if (dstPath != (inDstPath ?? path))
            {
                setPath(dstPath);
            }
        }

        /// <summary>
        /// Reloads what the engine holds of the file after it changed; the kinds that hold engine
        /// data (Texture, Model, Particle) do it.
        /// </summary>
        public virtual void reload()
        {
        }

        /// <summary>
        /// Called once path has been set, so an engine resource can follow the file.
        /// </summary>
        protected virtual void afterRenamePath(string inNewPath)
        {
        }

        /// <summary>
        /// Makes the engine resource of a loaded record (texture, model, material) when the engine
        /// starts after the catalog was loaded.
        /// </summary>
        public virtual void initializeZalvabexGfx()
        {
        }

        /// <summary>
        /// Points the engine resource at the file in the given project folder.
        /// </summary>
        public virtual void setNativeResourcePath(string inFolderPath)
        {
        }

        /// <summary>
        /// The files of the engine's internal format made from the resource's files, by source file:
        /// .\library\assets\pc\(first two digits of the id)\(id).kast.
        /// </summary>
        public virtual Dictionary<string, string> getInternalFormatFilePath()
        {
            var dicFilePath = new Dictionary<string, string>();
            if (ConvertableToInternalFormat && !string.IsNullOrEmpty(path))
            {
                var id = guId.ToString("N");
                dicFilePath[path] = $".\\library\\assets\\pc\\{id.Substring(0, 2)}\\{id}.kast";
            }
            return dicFilePath;
        }

        /// <summary>
        /// Runs before the internal-format files are made.
        /// </summary>
        public virtual void ConvertInternalFormatPreProcess()
        {
        }

        /// <summary>
        /// Drops the thumbnails of the stamps set up with this resource, so they are drawn anew.
        /// </summary>
        public void updateSetuppedThumbnail()
        {
            Catalog.sInstance.enumItems<GfxResourceBase>((gfx) =>
            {
                if (gfx.gfxResourceId.getGuid() == guId)
                {
                    gfx.invalidateThumbnail(null);
                }
            });
        }

        public override void save(BinaryWriter writer)
        {
            base.save(writer);
            writer.Write(path ?? "");
            writer.Write((int)source);
            writer.Write(dlcGuid.ToByteArray());
            writer.Write(relatedPath ?? "");
            writer.Write((int)flags);
        }

        public override void load(BinaryReader reader)
        {
            base.load(reader);
            path = reader.ReadString();
            source = (ResourceSource)reader.ReadInt32();
            dlcGuid = Util.readGuid(reader);
            relatedPath = reader.ReadString();
            flags = (OptionFlags)reader.ReadInt32();
        }
    }
}
