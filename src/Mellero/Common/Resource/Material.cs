/*
 * Material keeps a material's text definition (m_image) and a SharpZalvabexGfx material built from
 * that text only when first needed. setText pushes new text into the engine object, and updateText
 * pulls the engine's definition back into the text. Saving and loading use tagged binary values,
 * and the text is scanned for GUID tokens so that referenced resources can be listed or remapped.
 * postLoad, run from initializeZalvabexGfx, builds the engine material and then upgrades old data
 * by version. MaterialSet holds the per-index material references of a model or effect, plus a
 * cached array of their engine materials that must be cleared whenever the references change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Mellero.Common.Resource
{
	public class Material : ResourceItem
	{
		/// <summary>
		/// Saved with the item; the constructor resets it to 0 while a catalog is loading, so data
		/// without a Version entry is treated as old and upgraded by updateVersion.
		/// </summary>
		public int version = 1;
		/// <summary>
		/// The version that updateVersion writes back after upgrading.
		/// </summary>
		const int nowVersion = 1;

		/// <summary>
		/// The text definition; this is what gets saved, what getMaterial builds from, and what the
		/// GUID scans read.
		/// </summary>
		public string m_image = "";
		public string m_modelMaterialName = "";

		/// <summary>
		/// Engine object created on demand by getMaterial and released by onCatalogCleanup; it is
		/// rebuilt from m_image, so it is not written to YAML.
		/// </summary>
		[YamlDotNet.Serialization.YamlIgnore]
		SharpZalvabexGfx.Material m_material = null;
		[YamlDotNet.Serialization.YamlIgnore]
		private Catalog catalog;
		/// <summary>
		/// Falls back to the global Catalog.sInstance when no catalog was assigned, including when
		/// Util.sCurrentCatalog was null at construction.
		/// </summary>
		public Catalog Catalog { get { if (catalog != null) return catalog; return Catalog.sInstance; } set { catalog = value; } }

		public static Guid CollisionId = new Guid("99276bc3-70b4-4bd9-8327-a70bad256da4");
		/// <summary>
		/// Catalog is assigned before the isLoading check, so that check reads the captured catalog
		/// or the global one; the item name starts out as its GUID string.
		/// </summary>
		public Material() {
			Catalog = Util.sCurrentCatalog;
			if (Util.sCurrentCatalog != null)   //テスト対処
			{
				Util.sReferenceList.Add(this);
			}
			this.name = guId.ToString();
			if (Catalog.isLoading)
			{
				version = 0;    //カタログ読み込み時はバージョン情報が無いので、バージョン処理のためにここでリセットする。
			}
		}

		/// <summary>
		/// Wraps an existing engine material without assigning a catalog, name or reference
		/// registration, and leaves m_image empty.
		/// </summary>
		public Material(SharpZalvabexGfx.Material material) { m_material = material; }

		/// <summary>
		/// The material is in error when it still has no shader name after trying to register its
		/// user shader, or when a texture slot with a non-empty GUID points to no catalog Texture
		/// or to one that is itself in error.
		/// </summary>
		protected override bool IsErrorImp(bool inCheckDispOnly)
		{
			var mtl = getMaterial();
			if (string.IsNullOrEmpty(mtl.getShaderName()))
			{
				// A user shader the engine does not know yet leaves the shader name empty;
				// registering it and reapplying the text can resolve it, so the name is checked a
				// second time.
				EnsureReferencedUserShaderRegistered();
				if (string.IsNullOrEmpty(mtl.getShaderName()))
					return true;
			}

			int slotnameIndex = 0;
			SharpZalvabexGfx.UNIFORMPARAMTYPE ptype = SharpZalvabexGfx.UNIFORMPARAMTYPE.kINVALID;
			// Slots are read by increasing index until getSlotName returns false; only
			// texture-typed slots are checked.
			while (true)
			{
				string name = "";
				bool hideInEdtior = false;
				if (!mtl.getSlotName(slotnameIndex++, ref ptype, ref hideInEdtior, out name))
					break;

				if (ptype == SharpZalvabexGfx.UNIFORMPARAMTYPE.kTEXTURE)
				{
					using (var texture = mtl.getTexture(name))
					{
						// Texture slots with no texture or an empty GUID do not count as errors.
						if (texture != null && texture.getGuid() != Guid.Empty)
						{
							var texItem = Catalog.getItemFromGuid(texture.getGuid(), true) as Texture;
							if (texItem == null || texItem.IsError(inCheckDispOnly))
								return true;
						}
					}
				}
			}

			return false;
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}
		/// <summary>
		/// Once disposed, the next getMaterial rebuilds from m_image, so any engine-side change not
		/// already pulled back with updateText is not carried over.
		/// </summary>
		public override void onCatalogCleanup() {
			if (m_material != null)
			{
				m_material.Dispose();
				m_material = null;
			}
		}

		/// <summary>
		/// Does nothing when the engine material has not been built yet.
		/// </summary>
		public void updateText() {
			if (m_material != null)
				m_image = m_material.getDefText();
		}
		/// <summary>
		/// The text is stored even if the engine object does not exist yet; it takes effect when
		/// getMaterial next builds it.
		/// </summary>
		public void setText(string txt) {
			m_image = txt;
			if (m_material != null)
				m_material.setDefByText(m_image);

			invalidateThumbnail();
		}

		/// <summary>
		/// Builds the engine object from the current text, GUID and name the first time it is
		/// called, and returns the same instance after that.
		/// </summary>
		public SharpZalvabexGfx.Material getMaterial() {
			if (m_material == null)
				m_material = new SharpZalvabexGfx.Material(m_image, guId, name);

			return m_material;
		}

		/// <summary>
		/// Reads name/value pairs until the end of the stream, after the base fields; the Image
		/// text is passed through Util.NewGuidConvertMaterial along with this item's name.
		/// </summary>
		public override void load(System.IO.BinaryReader reader)
		{
			base.load(reader);
				while (true)
			{
				if (reader.BaseStream.Position == reader.BaseStream.Length)
					break;
				{
					// The flag is set only while the property name is being read and is cleared
					// again before the value is read.
					BinaryReaderWrapper.sTemporaryIgnore = true;
					string propName = reader.ReadString();
					BinaryReaderWrapper.sTemporaryIgnore = false;

					if (propName == "Image")
						m_image = Util.NewGuidConvertMaterial(reader.ReadString(), this.name);
					if (propName == "ModelMaterialName")
						m_modelMaterialName = reader.ReadString();
					if (propName == "Version")
						version = reader.ReadInt32();
				}
			}
		}

		//このマテリアルを参照しているモデル、GfxResource（Effect）のサムネイルを再作成
		public void invalidateReferencingModelThumbnail()
		{
			// Walks every Model in the global catalog and invalidates a model's thumbnail once, at
			// its first slot that holds this material.
			Catalog.sInstance.enumItems<Model>(delegate (Model m) {
				if (m.m_materialSet == null)
					return;
				var count = m.m_materialSet.getCount();
				for (int i = 0; i < count; i++)
				{
					var matGuId = m.m_materialSet.getMaterial(i)?.guId;
					if (matGuId != null && matGuId == this.guId)
					{
						m.invalidateThumbnail();
						return;
					}
				}

			});

			// Effect-type resources are checked only when the resource they reference is a Model,
			// and their own material set is searched.
			Catalog.sInstance.enumItems<GfxResourceBase>(delegate (GfxResourceBase m) {
				var res = m.gfxResourceId.getResource();
				if (res == null)
					return;
				if (res is Model)
				{
					if (m.materialSet == null)
						return;
					var count = m.materialSet.getCount();
					for (int i = 0; i < count; i++)
					{
						var matGuId = m.materialSet.getMaterial(i)?.guId;
						if (matGuId != null && matGuId == this.guId)
						{
							m.invalidateThumbnail();
							return;
						}
					}
				}

			});
		}

		/// <summary>
		/// getMaterial must run first because updateVersion reads m_material directly.
		/// </summary>
		public void postLoad() {
			getMaterial();
			updateVersion();
		}
		public override void initializeZalvabexGfx() {
			base.initializeZalvabexGfx();
			postLoad();
		}

		/// <summary>
		/// Image and Version are always written, and ModelMaterialName only when it is non-empty;
		/// load reads them by name, so their order does not matter to it.
		/// </summary>
		public override void save(System.IO.BinaryWriter writer)
		{
			base.save(writer);
			//保存するデータが増えるなら相対位置を動的に計算するようにしておかないとまずい
			writer.Write("Image");
			writer.Write(m_image);
			if (!string.IsNullOrEmpty(m_modelMaterialName))
			{
				writer.Write("ModelMaterialName");
				writer.Write(m_modelMaterialName);
			}
			writer.Write("Version");
			writer.Write(version);
		}

		/// <summary>
		/// Each GUID is written as 16 raw bytes with no count. In reference-load mode these are the
		/// non-empty IDs from GetUsedResourceIdList; otherwise they are the engine material's
		/// distinct texture IDs followed by the shader ID.
		/// </summary>
		public override void saveUsedGUID(System.IO.BinaryWriter writer, bool inIncludeChildUseRomGUID)
		{
			base.saveUsedGUID(writer, inIncludeChildUseRomGUID);

			if (ResourceItem.sReferenceLoad)
			{
				var usedIdList = this.GetUsedResourceIdList();
				foreach (var usedId in usedIdList)
				{
					if (usedId != Guid.Empty)
					{
						writer.Write(usedId.ToByteArray());
					}
				}
			}
			else
			{
				saveUsedGUID(writer, getMaterial());

				//シェーダーだけ特別枠で
				var shaderstr = getMaterial()?.getShaderName();
				if (!string.IsNullOrEmpty(shaderstr))
				{
					Guid shaderId;
					// Only a shader name that is exactly 32 hex digits ("N" format) counts as a
					// GUID; other shader names add nothing.
					if (Guid.TryParseExact(shaderstr, "N", out shaderId) && shaderId != Guid.Empty)
					{
						writer.Write(shaderId.ToByteArray());
					}
				}
			}
		}

		//inIsRaw -> 重複したテクスチャもそのまま返す
		//	MaterialEditor用 // リソース依存度再構築用
		//inRemoveEmpty -> Guid.Empty のテクスチャを返さない
		//	一部Metarialは空欄に白テクスチャを入れて使いたい
		public static List<Guid> getTextureIds( SharpZalvabexGfx.Material inMaterial, bool inIsRaw = false, bool inRemoveEmpty = true )
		{
			// Example with slots A=X, B=X, C=empty GUID and D=no texture: the defaults give [X];
			// inIsRaw true with inRemoveEmpty false gives [X, X, Empty, Empty]; both false gives
			// [X, Empty, Empty], because a null texture is added without the duplicate check.
			var texIds = new List<Guid>();
			int slotnameIndex = 0;
			SharpZalvabexGfx.UNIFORMPARAMTYPE ptype = SharpZalvabexGfx.UNIFORMPARAMTYPE.kINVALID;
			while (true)
			{
				string name = "";
				bool hideInEdtior = false;
				if (!inMaterial.getSlotName(slotnameIndex++, ref ptype, ref hideInEdtior, out name))
					break;

				if (ptype == SharpZalvabexGfx.UNIFORMPARAMTYPE.kTEXTURE)
				{
					using (var texture = inMaterial.getTexture(name) )
					{
						if( texture != null )
						{
							Guid texId = texture.getGuid();
							// && binds tighter than ||, so a slot is skipped if it is an unwanted
							// empty ID or if it is a repeat when not raw.
							if( texId == Guid.Empty && inRemoveEmpty == true
							||  inIsRaw == false && texIds.Contains( texId ) )
								continue;

							texIds.Add( texId );
						}
						else if( !inRemoveEmpty )
						{
							texIds.Add( Guid.Empty );
						}
					}
				}
			}

			return texIds;
		}

		//MaterialEditor用 // リソース依存度再構築用
		public List<Guid> getTextureIds(bool inIsRaw = false, bool inRemoveEmpty = true)
        {
            // Builds the engine material if it does not exist yet.
            return getTextureIds( getMaterial(), inIsRaw, inRemoveEmpty );
        }

        public static void saveUsedGUID(BinaryWriter writer, SharpZalvabexGfx.Material mtl)
        {
            // Uses the defaults, so each distinct non-empty texture GUID is written once.
            var texIds = getTextureIds( mtl );
            foreach (var each in texIds)
            {
                writer.Write(each.ToByteArray());
            }
        }

        /// <summary>
        /// 初期化が必要ならtrue
        /// </summary>
        /// <returns></returns>
        public override bool initializingAfterLoading() {
			// Adds nothing to the base result.
			return base.initializingAfterLoading();
        }

		private void updateVersion() {

			// Applies only to data older than version 1, and only for the two shader IDs checked
			// below, when the texture file has an .hdr extension in any letter case; for example,
			// a brightness of 0.5 becomes 128, and the text is refreshed.
			if(version < 1) {
				//HDRの場合は256倍する
				//HDRの逆変換

				Guid shaderId = m_material.getShader().getGuid();
				SharpZalvabexGfx.Texture texture = null;
				if (shaderId == new Guid("3DF4E44B-55BF-4F81-AE91-DBD1F2B90F6E"))		//3DSprite
				{
					texture = m_material.getTexture("img");
				}
				else if (shaderId == new Guid("F4715730-8A4E-4AEA-82FC-F49C243B8F6D"))	//3DSpriteCube
				{
					texture = m_material.getTexture("cubemap");
				}

				if (texture != null && Path.GetExtension(texture.getFileName()).ToUpper() == ".HDR")
				{
					float b = m_material.getParameterF("brightness", 0);
					// Brightness uses only the first component; the other three are written as
					// zero.
					m_material.setParameterF("brightness", b * 256f, 0f, 0f, 0f);
					updateText();
				}

				if (texture != null)
				{
					// The slot texture handle is not in a using block, so it is disposed here.
					texture.Dispose();
				}
			}
			// Set in every case, so the upgrade runs at most once per loaded material.
			this.version = nowVersion;
		}

		/// <summary>
		/// Finds GUID tokens in the text that map to an item with a different GUID, then replaces
		/// each one's 32-digit hyphenless form in the text with the new item's hyphenless GUID.
		/// </summary>
		public override void ChangeId(Dictionary<Guid, Rom.RomItem> inChangeIdDic)
		{
			base.ChangeId(inChangeIdDic);

			// The base remap still runs when the text or the map is empty.
			if (string.IsNullOrEmpty(m_image) || inChangeIdDic.Count == 0)
				return;

			HashSet<Guid> changedUsedIds = null;

			var lines = m_image.Replace("\r\n", "\n").Replace("\r", "\n").Split('\n');

			foreach (var line in lines)
			{
				var tokens = line.Split(' ');
				foreach (var t in tokens)
				{
					Guid g;
					Rom.RomItem item;
					if (Guid.TryParse(t, out g) && g != Guid.Empty && inChangeIdDic.TryGetValue(g, out item) && item.guId != g)
					{
						// Allocated only on the first hit; the set also merges repeated tokens.
						changedUsedIds = changedUsedIds ?? new HashSet<Guid>();
						changedUsedIds.Add(g);
					}
				}
			}

			if (changedUsedIds == null)
				return;

			foreach (var src in changedUsedIds)
			{
				m_image = m_image.Replace(src.ToString().Replace("-", ""), inChangeIdDic[src].guId.ToString().Replace("-", ""));
			}
		}
		/// <summary>
		/// Appends every space-separated token on each line that parses as a non-empty GUID, in any
		/// format Guid.TryParse accepts; repeats are kept.
		/// </summary>
		public override List<Guid> GetUsedResourceIdList()
		{
			var list = base.GetUsedResourceIdList();

			var lines = m_image.Replace("\r\n", "\n").Replace("\r", "\n").Split('\n');

			foreach (var line in lines)
			{
				var tokens = line.Split(' ');
				foreach (var t in tokens)
				{
					Guid g;
					if (Guid.TryParse(t, out g) && g != Guid.Empty)
					{
						list.Add(g);
					}
				}
			}

			return list;
		}
		public override void onNameChanged()
		{
			// Builds the engine material if needed, so the engine-side name follows the item name.
			var m = this.getMaterial();
			if (m != null) m.setName(name);
		}

		//使わないテクスチャがあったらからに書き換える

		//テクスチャリソースに対し、MaterialEditor側が
		//Nullを書き込んだ結果になって問題が発生する
		//値自身は直っているので、保存してしまえばいい。

		public void NormalizeTexture()
        {
			//使われているテクスチャ
			var assignIds = GetUsedResourceIdList();

			// A texture slot whose GUID (Empty when it has no texture) is not among the IDs in the
			// text is set to null; if anything changed, the text is refreshed from the engine
			// material.
			var mtl = getMaterial();
			int slotnameIndex = 0;
			SharpZalvabexGfx.UNIFORMPARAMTYPE ptype = SharpZalvabexGfx.UNIFORMPARAMTYPE.kINVALID;
			bool isDirty = false;
			while (true)
			{
				string name = "";
				bool hideInEdtior = false;
				if (!mtl.getSlotName(slotnameIndex++, ref ptype, ref hideInEdtior, out name))
					break;

				if (ptype == SharpZalvabexGfx.UNIFORMPARAMTYPE.kTEXTURE)
				{
					using (var texture = mtl.getTexture(name))
					{
						var texId = texture?.getGuid() ?? Guid.Empty;
						if (!assignIds.Contains(texId))
						{
							mtl.setTexture(name, null);
							isDirty = true;
						}
					}
				}
			}

			if (isDirty)
				updateText();


		}

		/// <summary>
		/// Unlike getMaterial, this does not build the engine material; before it exists, the
		/// shader lookups below start from an empty name.
		/// </summary>
		string shaderName()
		{
			if (m_material == null)
				return "";
			return m_material.getShaderName();
		}

		/// <summary>
		/// Uses a built-in shader's Description when there is one, otherwise the tags of a user
		/// shader whose hyphenless GUID equals the shader name, and returns "" when neither
		/// matches.
		/// </summary>
		public string getShaderDescription()
		{
			var shaderName = this.shaderName();
			var shader = Shader.getShader(shaderName);
			if (shader != null && shader.Description != null)
				return shader.Description;

			//ユーザーシェーダまで検索
			if (!string.IsNullOrEmpty(shaderName))
			{
				foreach (var item in Catalog.getFilteredItemList(typeof(Shader), true))
				{
					var shader2 = (Shader)item;
					if (shader2.type == Shader.Type.User && shader2.guId.ToString("N") == shaderName)
					{
						return shader2.tags ?? "";
					}
				}
			}

			return "";
		}

		/// <summary>
		/// Returns "" when the shader or the parameter, or its name, is missing.
		/// </summary>
		string getShaderSlotLocalName(string name)
		{
			var shader = findShaderByName(shaderName());
			if (shader != null)
			{
				var param = shader.getParamInfo(name);
				if (param != null && !string.IsNullOrEmpty(param.name))
					return param.name;
			}

			return "";
		}

		/// <summary>
		/// Same lookup order as getShaderDescription: built-in shaders first, then catalog user
		/// shaders matched by hyphenless GUID.
		/// </summary>
		Shader findShaderByName(string sName)
		{
			var shader = Shader.getShader(sName);
			if (shader != null)
				return shader;

			//ユーザーシェーダまで検索
			if (!string.IsNullOrEmpty(sName))
			{
				foreach (var item in Catalog.getFilteredItemList(typeof(Shader), true))
				{
					var shader2 = (Shader)item;
					if (shader2.type == Shader.Type.User && shader2.guId.ToString("N") == sName)
						return shader2;
				}
			}

			return null;

		}

		/// <summary>
		/// Only the first line starting with "shader " is examined. If its second token is a
		/// non-empty hyphenless GUID of a catalog user shader, that shader is registered, and when
		/// the existing engine material still has no shader name the text is reapplied to it.
		/// </summary>
		public void EnsureReferencedUserShaderRegistered()
		{
			if (string.IsNullOrEmpty(m_image))
				return;

			var lines = m_image.Replace("\r\n", "\n").Replace("\r", "\n").Split('\n');
			foreach (var line in lines)
			{
				if (line.StartsWith("shader "))
				{
					var tokens = line.Split(' ');
					Guid guId;
					if (tokens.Length >= 2 && Guid.TryParseExact(tokens[1], "N", out guId) && guId != Guid.Empty)
					{
						var shaderItem = Catalog.getItemFromGuid(guId, false) as Shader;
						if (shaderItem == null || shaderItem.type != Shader.Type.User)
							break;
						shaderItem.RegisterToEngineIfNeeded();
						if (m_material == null || !string.IsNullOrEmpty(m_material.getShaderName()))
							break;
						m_material.setDefByText(m_image);
					}
					break;
				}
			}
		}

		/// <summary>
		/// Returns false with empty outputs when the engine material has not been built; this does
		/// not build it.
		/// </summary>
		public bool getSlotName( int index, ref SharpZalvabexGfx.UNIFORMPARAMTYPE ptype, ref bool hideInEdtior, out string name, out string localName )
		{
			hideInEdtior = false;
			name = "";
			localName = "";
			if( m_material == null )
				return false;

			var res = m_material.getSlotName(index, ref ptype, ref hideInEdtior, out name);
			localName = getShaderSlotLocalName(name);
			return res;
		}

		public string getDescription(string name)
		{
			var shader = findShaderByName(shaderName());
			if (shader != null)
			{
				var param = shader.getParamInfo(name);
				if (param != null && !string.IsNullOrEmpty(param.description))
					return param.description;
			}

			return "";
		}
	}

	/// <summary>
	/// A list of resource holders, one per material index of a model or effect.
	/// </summary>
	public class MaterialSet : Mellero.Common.Rom.IChunk
	{
		/// <summary>
		/// An array parallel to list; null means it must be rebuilt by getList.
		/// </summary>
		SharpZalvabexGfx.Material[] sharplistcache = null;

		public bool IsError(bool inCheckDispOnly = true)
		{
			foreach( var holder in list )
			{
				if( holder.IsError( inCheckDispOnly ) )
					return true;
			}
			return false;
		}

		public MaterialSet()
		{
		}

		public int getCount() { return list.Count; }

		/// <summary>
		/// Resizes to the model's material count. Example: 3 entries and a model with 5 materials,
		/// without overwrite, keeps entries 0 to 2 and fills 3 and 4 from the model; with
		/// overwrite, all 5 take the model's materials.
		/// </summary>
		public void syncModel(Model m, bool overwrite)
		{
			if (m == null)
				return; // nop

			var modelcount = m.m_materialSet.getCount();
			// Equal counts are left alone unless overwrite is set; any difference in count always
			// rebuilds the list.
			if (modelcount == list.Count && !overwrite)
				return;	// nop

			List<ResourceHolder> newlist = new List<ResourceHolder>();
			// Every index starts with a fresh holder and is then either pointed at the model's
			// material or replaced by the existing holder.
			for (var k = 0; k < modelcount; ++k)
				newlist.Add(new ResourceHolder());

			//多い分は消す
			if (modelcount < list.Count)
			{
				for (int i = 0; i < modelcount; ++i)
				{
					if (overwrite)
						newlist[i].setResource(m.m_materialSet.getMaterial(i));
					else
						newlist[i] = this.list[i];
				}
			}

			//足りないところは埋める
			else
			{
				for (int i = 0; i < modelcount; ++i)
				{
					if (i < list.Count)
					{
						if (overwrite)
							newlist[i].setResource(m.m_materialSet.getMaterial(i));
						else
							newlist[i] = this.list[i];
					}
					else
					{
						newlist[i].setResource(m.m_materialSet.getMaterial(i));
					}
				}
			}

			list = newlist;
			this.clearCache();
		}

		public List<ResourceHolder> list = new List<ResourceHolder>();

		public void clearCache() { sharplistcache = null; }
		/// <summary>
		/// Returns null for an empty set. Otherwise it builds each material's engine object,
		/// leaving null where a holder has no resource, and reuses the array until clearCache is
		/// called.
		/// </summary>
		public SharpZalvabexGfx.Material[] getList() {
			if (getCount() == 0)
				return null;

			//リスト文字列はゲーム起動中は変化しないので、キャッシュしておくことにした
			if (sharplistcache == null)
			{
				sharplistcache = new SharpZalvabexGfx.Material[getCount()];
				int i = 0;
				foreach (var each in list)
				{
					if (each != null && each.getResource() != null)
						sharplistcache[i] = ((Material)each.getResource()).getMaterial();
					i++;
				}
			}

			return sharplistcache;
		}

		/// <summary>
		/// With addIfLack, the list grows to index+1 entries; for example, 2 entries and index 4
		/// add 3 holders. Growth clears the cache, so an in-place patch of the cache only happens
		/// when the list did not grow.
		/// </summary>
		public void setMaterial(int index, Material mtl, bool addIfLack)
		{
			if (list.Count <= index && addIfLack)
			{
				var count = index - list.Count + 1;
				for (int i = 0; i < count; i++)
					list.Add(new ResourceHolder());
				clearCache();
			}

			list[index].setResource(mtl);

			if (sharplistcache != null)
				sharplistcache[index] = mtl?.getMaterial();
		}

		/// <summary>
		/// Only a GUID is stored here, so the cache is always cleared rather than patched.
		/// </summary>
		public void setMaterial(int index, Guid id, bool addIfLack)
		{
			if (list.Count <= index && addIfLack)
			{
				var count = index - list.Count + 1;
				for (int i = 0; i < count; i++)
					list.Add(new ResourceHolder());
			}

			list[index].setGuid(id);

			clearCache();
		}

		public Guid getMaterialGuid(int index)
		{
			if (index < list.Count)
				return list[index].getGuid();

			return Guid.Empty;
		}

		public Material getMaterial(int index) {
			if( index < list.Count )
				return list[index].getResource() as Material;
			return null;
		}

		/// <summary>
		/// Indices out of range are ignored.
		/// </summary>
		public void clearMaterial(int index)
		{
			if (index >= 0 && index < list.Count)
			{
				list[index].setResource(null);
				if (sharplistcache != null)
					sharplistcache[index] = null;
			}
		}

		/// <summary>
		/// Each entry is the tag "guid" followed by 16 bytes, written in list order.
		/// </summary>
		public void save(System.IO.BinaryWriter writer) {
			for (int i = 0; i < list.Count; ++i)
			{
				writer.Write("guid");
				writer.Write(list[i].getGuid().ToByteArray());
			}
		}
		/// <summary>
		/// Entries are appended in order with growth enabled; data older than catalog ROM version
		/// 32 stores each GUID as a string.
		/// </summary>
		public void load(System.IO.BinaryReader reader) {
			int num = 0;
			while (true)
			{
				if (reader.BaseStream.Position >= reader.BaseStream.Length)
					break;

				{
					string propName = reader.ReadString();
					if (propName == "guid")
					{
						Guid g;
						if (Mellero.Common.Catalog.sRomVersion < 32)
						{
							g = Guid.Parse(reader.ReadString());
						}
						else
						{
							g = Util.readGuid(reader);
						}
						setMaterial(num++, g, true);
					}
				}
			}
		}

		/// <summary>
		/// Copies resources by index and grows as needed; entries beyond the source's count are
		/// left as they were.
		/// </summary>
		public void copyFrom(MaterialSet set) {
			int i=0;
			foreach (var c in set.list) {
				setMaterial(i++, c.getResource() as Material, true);
			}
		}

		//完全未指定
		public void clear()
		{
            list.Clear();
            clearCache();
        }

		/// <summary>
		/// Holders whose GUID is a key in the map are pointed at the mapped item, or at null if it
		/// is not a ResourceItem; the cache is then cleared.
		/// </summary>
		public void ChangeId(Dictionary<Guid, Rom.RomItem> inChangeIdDic)
		{
			foreach (var v in list)
			{
				var oldid = v.getGuid();
				if (inChangeIdDic.ContainsKey(oldid))
				{
					v.setResource(inChangeIdDic[oldid] as ResourceItem);
				}
			}

            clearCache();
        }
    }
}
