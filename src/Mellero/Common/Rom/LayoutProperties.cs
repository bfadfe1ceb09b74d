/*
 * Stores the screen layouts as one saved ROM item, made of three parts: a list of legacy nodes,
 * separate system and user LayoutNode lists, and a folder tree for each usage. The tree's leaves
 * are LayoutNodeWrapper objects that point at those nodes. save writes, in order: the legacy
 * nodes, the item GUID and six GUID slots, the system nodes, the user nodes, the root folders
 * keyed by usage, and a flat list of subfolders. load reads them back and rebuilds the tree by
 * matching each child id first against that folder list and then against the combined node list.
 * LoadFromSystem and CreateLayoutNodeWithResolution replace node objects in the lists and call
 * ReplaceInTree, so the wrappers keep pointing at the current instances. The static usage getters
 * build their lists on the first call and return the same list objects after that.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;

using Vector2XNA = Microsoft.Xna.Framework.Vector2;
using Mellero.Common.Resource;

namespace Mellero.Common.Rom
{
    /// <summary>
    /// Owns every layout node. The SystemLayoutNodes and UserLayoutNodes lists hold the nodes
    /// themselves, while dicRootFolder only holds wrappers that refer to them. Code that swaps a
    /// node object in a list must therefore also swap it in the tree, as ReplaceInTree does.
    /// </summary>
    public class LayoutProperties : RomItem
    {
        /// <summary>
        /// レイアウトとして設定できるメンバー
        /// </summary>
        private static List<LayoutProperties.LayoutNode.UsageInGame> usingUsage;
        /// <summary>
        /// レイアウトとして適応されるメンバー
        /// </summary>
        private static List<LayoutProperties.LayoutNode.UsageInGame> usingUsageInGame;
        /// <summary>
        /// レイアウト一覧に表示されるメンバー
        /// </summary>
        private static List<LayoutProperties.LayoutNode.UsageInGame> usageInLayoutToolTree;

        /// <summary>
        /// Node record read from and written to the first counted block of the LayoutProperties
        /// stream. No other code in this class reads its fields.
        /// </summary>
        public class OldLayoutNode : IChunk
        {
            public string Name { get; set; }
            public string Tag { get; set; }
            public int NodeType { get; set; }
            public List<int> NodeIndicesFromParent { get; set; }
            public MenuSettings MenuSettings { get; set; }
            public bool IsExpanded { get; set; }

            /// <summary>
            /// MenuSettings stays null here. load creates one only when the stream still has data
            /// after the index list.
            /// </summary>
            public OldLayoutNode()
            {
                this.Name = "";
                this.Tag = "";
                this.NodeType = 0;
                this.NodeIndicesFromParent = new List<int>();
                this.MenuSettings = null;
            }

            public OldLayoutNode(string name, string tag, int nodeType, List<int> nodeIndicesFromParent, MenuSettings menuSettings, bool isExpanded)
            {
                this.Name = name;
                this.Tag = tag;
                this.NodeType = nodeType;
                this.NodeIndicesFromParent = nodeIndicesFromParent;
                this.MenuSettings = menuSettings;
                this.IsExpanded = isExpanded;
            }

            /// <summary>
            /// The field order here must match load: name, tag, type, the index count followed by
            /// that many ints, the MenuSettings chunk, then IsExpanded.
            /// </summary>
            public void save(BinaryWriter writer)
            {
                writer.Write(this.Name);
                writer.Write(this.Tag);
                writer.Write(this.NodeType);
                writer.Write(this.NodeIndicesFromParent.Count);
                foreach (var i in this.NodeIndicesFromParent)
                {
                    writer.Write(i);
                }
                RomItem.writeChunk(writer, this.MenuSettings);
                writer.Write(this.IsExpanded);
            }

            public void load(BinaryReader reader)
            {
                Name = reader.ReadString();
                Tag = reader.ReadString();
                NodeType = reader.ReadInt32();
                // The read indices are appended to NodeIndicesFromParent rather than replacing it,
                // so load expects a fresh instance. The only caller here passes a newly
                // constructed node.
                var count = reader.ReadInt32();
                for(var i = 0; i < count; i++)
                {
                    var index = reader.ReadInt32();
                    NodeIndicesFromParent.Add(index);
                }
                // Data that ends right after the index list returns here, leaving MenuSettings
                // null and IsExpanded false.
                if(Util.isEndOfStream(reader))
                {
                    return;
                }
                if (this.MenuSettings == null)
                {
                    this.MenuSettings = new MenuSettings();
                }
                readChunk(reader, this.MenuSettings);
                this.IsExpanded = reader.ReadBoolean();
            }
        }

        public List<LayoutProperties.OldLayoutNode> OldLayoutNodes { get; set; }

        /// <summary>
        /// One screen layout. It carries its identity and tree placement, the MenuSettings holding
        /// its items, and per-screen options such as usage, sounds, filters, input textures and
        /// preview settings. Its binary form grows by appending fields, and load stops at the first
        /// end-of-stream check that succeeds, so fields missing from shorter data keep the
        /// constructor defaults.
        /// </summary>
        public class LayoutNode : IChunk
        {
            /// <summary>
            /// LoadFromSystem and CreateLayoutNodeWithResolution stamp TAB_SYSTEM_SCREEN_TAG onto
            /// every system node they handle. The other three tags are not assigned anywhere in
            /// this class.
            /// </summary>
            public const string TAB_SYSTEM_SCREEN_TAG = "systemscreen";
            public const string TAB_SYSTEM_FOLDER_TAG = "systemfolder";
            public const string TAB_USER_SCREEN_TAG = "userscreen";
            public const string TAB_USER_FOLDER_TAG = "userfolder";
            /// <summary>
            /// Used as the constructor default, and written back onto every user copy that
            /// CreateLayoutNodeWithResolution makes for a new resolution.
            /// </summary>
            public static readonly float DEFAULT_PREVIEW_SCALE = 0.5f;
            public enum NodeTypes
            {
                SystemFolder,
                SystemResource,
                UserFolder,
                UserResource,
            };

            /// <summary>
            /// save stores this as an int near the end of the chunk, and load casts it back. No
            /// code in this class branches on its value.
            /// </summary>
            public enum MessageWaitTypes
            {
                None,
                MessagePriority,    // フラグが OFFならアイコンも非表示
                LayoutPriority,     // フラグが ONならアイコンも表示
            };

            // レイアウトを存在させる使用場所
            public enum UsageInGame
            {
                /// <summary>
                /// save writes these values as ints and load casts them straight back. The numeric
                /// values are therefore part of the stored data: inserting a member in the middle
                /// would shift every later value and change which usage saved layouts read back as.
                /// Invalid and None are the only negative values, so the usages start counting at
                /// zero.
                /// </summary>
                Invalid = -2,   // 無効
                None = -1,      // ゲーム中使用しない
                MainMenu,		// メインメニュー
                ItemSelect,     // アイテム	表示切替技能				[アイテム使用]
                ItemTarget,     // アイテム	対象選択					[アイテム使用]
                SkillSelectUser,// 技能		使用者選択					[技能使用]
                SkillSelect,    // 技能		技能選択					[技能使用]
                SkillTarget,	// 技能		対象選択					[技能使用]
                EquipmentTarget,// 装備		変更対象キャラ選択			[装備]
                EquipmentSelectCategory,// 装備	カテゴリ選択				[装備]
                EquipmentSelectItem,// 装備	変更アイテム選択			[装備]
                Member,         // メンバー 表示切替技能					[並び替え] [装備] 
                CastDictionary, // キャスト図鑑 表示切替技能				[キャスト図鑑]
                Map,			// マップ画面 | ALT+Mで表示
                SaveSelect,		// セーブ
                SaveAsk,		// セーブ確認
                Config,			// 各種設定
                Exit,			// 終了
                Logo,           // ロゴ
                Title,			// タイトル
                Loading,		// ロード
                MapName,		// マップ名
                GameOver,       // ゲームオーバー
                BattleMessage,	// 戦闘：メッセージ
                BattleStatus,	// 戦闘：ステータス
                BattleSkill,	// 戦闘：技能
                BattleItem,		// 戦闘：アイテム
                BattleChange,	// 戦闘：交代
                BattleCommand,	// 戦闘：選択肢
                BattleResult,	// 戦闘：リザルト
                BattleSelectSkill, // 戦闘：技能-行動
                ShopSelect,		// 購入|売却|やめる|選択肢
                ShopBuy,		// 商店購入選択
                ShopBuyQuantity,// 個数選択 購入
                ShopSell,       // 商店売却選択
                ShopSellQuantity,// 個数選択 売却
                Message,		// 会話文
                Dialogue,       // 対話テキスト
                Telop,          // Telop
                Inn,			// 宿屋
                ItemTrash,      // アイテム	表示切替技能				[アイテム使用]
                ItemTrashAsk,   // 確認画面
                Toast,          // Toast
                Choice,         // 選択肢(常時表示)
                InputString,    // 入力画面
                Status,         // メンバー情報 表示切替技能				[アイテム使用]
                ItemEnhance,    // 強化 表示切替技能				[アイテム使用]
                LoadSelect,     // ロードセレクト(ダイレクトセーブ画面)
                ItemDictionary,	// アイテム図鑑 
                SkillDictionary,// 技能図鑑
                BackLog,        // バックログ画面
                InputBinding,   // インプットバインディング一覧画面
                InputBindingDecide, // インプットバインディングで入力を割り当て中の画面
            };

            /// <summary>
            /// Stored as an int in the chunk just like UsageInGame, so the member values must stay
            /// fixed. New layouts default to UsingGameSettings.
            /// </summary>
            public enum PartyTypes
            {
                None = -1,
                UsingGameSettings,
                Party,
                PartyAndReserve,
            };

            /// <summary>
            /// Identity used by the folder tree, by script GuidAttr values, by FindLayout and by
            /// GetLayoutDictionary. Both constructors generate a fresh value, so a copy is distinct
            /// unless a caller puts the original back, as CreateLayoutNodeWithResolution does for
            /// system nodes.
            /// </summary>
            public Guid Guid { get; set; }
            public Guid ParentGuid { get; set; }
            public string Name { get; set; }
            public string USName { get; set; }  // ローカライズ名
            public string Tag { get; set; }
            public NodeTypes NodeType { get; set; }
            public MenuSettings MenuSettings { get; set; }
            public bool IsExpanded { get; set; }
            public int NodeIndex { get; set; }
            /// <summary>
            /// Marks the node chosen for its Usage. GetLayoutWithUsage prefers flagged nodes, and
            /// LoadFromSystem flags the first system node of any usage that has no flagged node.
            /// </summary>
            public bool UseInGame { get; set; }
            public UsageInGame Usage { get; set; }
            public int CloseIconImageIndex { get; set; }
            public int OpenIconImageIndex { get; set; }
            public bool Selected { get; set; }
            public string SearchTag { get; set; }
            /// <summary>
            /// CreateLayoutNodeWithResolution sets this to the target resolution on every copy it
            /// makes. A new node starts at zero.
            /// </summary>
            public Vector2XNA ScreenResolution { get; set; }
            public Guid BGM { get; set; }
            public Guid BGS { get; set; }

            public string VariableName { get; set; } = "";
            /// <summary>
            /// 選択しているキャストや装備を記録している変数の名称
            /// </summary>
            public string SelectingVariableName { get; set; } = "";
            /// <summary>
            /// カーソルが合わせてあるキャストや装備を記録している変数の名称
            /// </summary>
            public string HoveringVariableName { get; set; } = "";

            public bool CompatibleMode { get; set; } = true;  //	Ver.156130 2016.08.23

            //	Ver.156476 2016.09.21
            public bool SetVariableOneOrigin { get; set; }

            //	Ver.159031 2016.10.25
            public bool SetContainerNumber { get; set; }

            /// <summary>
            /// Maps a menu item action to the usage of the layout it leads to. Close, decide,
            /// cancel, volume, message-speed, cursor and restore-config changes, member or reserve
            /// selection, shop amount and decide, and starting a new game all give Invalid.
            /// SHOW_FREE_LAYOUT gives None. SAVE and LOAD_GAME both resolve to SaveSelect, and any
            /// action not listed falls through to Invalid.
            /// </summary>
            public static LayoutProperties.LayoutNode.UsageInGame GetUsageFromAction(MenuSettings.MenuItem.ActionType action)
            {
                switch (action)
                {
                    case MenuSettings.MenuItem.ActionType.MAIN_MENU:	return LayoutProperties.LayoutNode.UsageInGame.MainMenu;
                    case MenuSettings.MenuItem.ActionType.NONE: return LayoutProperties.LayoutNode.UsageInGame.Invalid;
                    case MenuSettings.MenuItem.ActionType.ITEM:	return LayoutProperties.LayoutNode.UsageInGame.ItemSelect;
                    case MenuSettings.MenuItem.ActionType.SKILL:return LayoutProperties.LayoutNode.UsageInGame.SkillSelectUser;
                    case MenuSettings.MenuItem.ActionType.EQUIP:return LayoutProperties.LayoutNode.UsageInGame.EquipmentTarget;
                    case MenuSettings.MenuItem.ActionType.SAVE: return LayoutProperties.LayoutNode.UsageInGame.SaveSelect;
                    case MenuSettings.MenuItem.ActionType.CONFIG:return LayoutProperties.LayoutNode.UsageInGame.Config;
                    case MenuSettings.MenuItem.ActionType.EXIT_APPLICATION: return LayoutProperties.LayoutNode.UsageInGame.Exit;
                    case MenuSettings.MenuItem.ActionType.EVENT_COMMON_AND_CLOSE: return LayoutProperties.LayoutNode.UsageInGame.Invalid;
                    case MenuSettings.MenuItem.ActionType.CLOSE_LAYOUT: return LayoutProperties.LayoutNode.UsageInGame.Invalid;
                    case MenuSettings.MenuItem.ActionType.CLOSE_LAYOUT_DECIDE: return LayoutProperties.LayoutNode.UsageInGame.Invalid;
                    case MenuSettings.MenuItem.ActionType.MEMBER: return LayoutProperties.LayoutNode.UsageInGame.Member;
                    case MenuSettings.MenuItem.ActionType.DICTIONARY: return LayoutProperties.LayoutNode.UsageInGame.CastDictionary;
                    case MenuSettings.MenuItem.ActionType.MAP: return LayoutProperties.LayoutNode.UsageInGame.Map;
                    case MenuSettings.MenuItem.ActionType.ITEM_TARGET: return LayoutProperties.LayoutNode.UsageInGame.ItemTarget;
                    case MenuSettings.MenuItem.ActionType.EQUIPMENT_CATEGOTY: return LayoutProperties.LayoutNode.UsageInGame.EquipmentSelectCategory;
                    case MenuSettings.MenuItem.ActionType.EQUIPMENT_SELECT_ITEM: return LayoutProperties.LayoutNode.UsageInGame.EquipmentSelectItem;
                    case MenuSettings.MenuItem.ActionType.SKILL_SELECT: return LayoutProperties.LayoutNode.UsageInGame.SkillSelect;
                    case MenuSettings.MenuItem.ActionType.SKILL_TARGET: return LayoutProperties.LayoutNode.UsageInGame.SkillTarget;
                    case MenuSettings.MenuItem.ActionType.SAVE_ASK: return LayoutProperties.LayoutNode.UsageInGame.SaveAsk;
                    case MenuSettings.MenuItem.ActionType.__: return LayoutProperties.LayoutNode.UsageInGame.Invalid;
                    case MenuSettings.MenuItem.ActionType.SHOP_SELECT: return LayoutProperties.LayoutNode.UsageInGame.ShopSelect;
                    case MenuSettings.MenuItem.ActionType.SHOP_BUY: return LayoutProperties.LayoutNode.UsageInGame.ShopBuy;
                    case MenuSettings.MenuItem.ActionType.SHOP_BUY_QUANTITY: return LayoutProperties.LayoutNode.UsageInGame.ShopBuyQuantity;
                    case MenuSettings.MenuItem.ActionType.SHOP_SELL: return LayoutProperties.LayoutNode.UsageInGame.ShopSell;
                    case MenuSettings.MenuItem.ActionType.SHOP_SELL_QUANTITY: return LayoutProperties.LayoutNode.UsageInGame.ShopSellQuantity;
                    case MenuSettings.MenuItem.ActionType.START_NEW_GAME: return LayoutProperties.LayoutNode.UsageInGame.Invalid;
                    case MenuSettings.MenuItem.ActionType.LOAD_GAME: return LayoutProperties.LayoutNode.UsageInGame.SaveSelect;
                    case MenuSettings.MenuItem.ActionType.CHANGE_BGM_VOLUME: return LayoutProperties.LayoutNode.UsageInGame.Invalid;
                    case MenuSettings.MenuItem.ActionType.CHANGE_SE_VOLUME: return LayoutProperties.LayoutNode.UsageInGame.Invalid;
                    case MenuSettings.MenuItem.ActionType.CHANGE_MESSAGE_SPEED: return LayoutProperties.LayoutNode.UsageInGame.Invalid;
                    case MenuSettings.MenuItem.ActionType.CHANGE_CURSOR_POSITION: return LayoutProperties.LayoutNode.UsageInGame.Invalid;
                    case MenuSettings.MenuItem.ActionType.RESTORE_CONFIG: return LayoutProperties.LayoutNode.UsageInGame.Invalid;
                    case MenuSettings.MenuItem.ActionType.STATUS: return LayoutProperties.LayoutNode.UsageInGame.Status;
                    case MenuSettings.MenuItem.ActionType.DECIDE: return LayoutProperties.LayoutNode.UsageInGame.Invalid;
                    case MenuSettings.MenuItem.ActionType.CANCEL: return LayoutProperties.LayoutNode.UsageInGame.Invalid;
                    case MenuSettings.MenuItem.ActionType.MEMBER_SELECT: return LayoutProperties.LayoutNode.UsageInGame.Invalid;
                    case MenuSettings.MenuItem.ActionType.RESERVE_SELECT: return LayoutProperties.LayoutNode.UsageInGame.Invalid;
                    case MenuSettings.MenuItem.ActionType.SHOP_CHANGE_AMOUNT: return LayoutProperties.LayoutNode.UsageInGame.Invalid;
                    case MenuSettings.MenuItem.ActionType.SHOP_DECIDE: return LayoutProperties.LayoutNode.UsageInGame.Invalid;
                    // SHOW_MENU shares MainMenu with MAIN_MENU, just as RETURN_TITLE below shares
                    // Exit with EXIT_APPLICATION.
                    case MenuSettings.MenuItem.ActionType.SHOW_MENU: return LayoutProperties.LayoutNode.UsageInGame.MainMenu;
                    case MenuSettings.MenuItem.ActionType.SHOW_FREE_LAYOUT: return LayoutProperties.LayoutNode.UsageInGame.None; // 任意の screen を呼び出す
                    case MenuSettings.MenuItem.ActionType.ITEM_ENHANCE: return LayoutProperties.LayoutNode.UsageInGame.ItemEnhance;
                    case MenuSettings.MenuItem.ActionType.ITEM_TRASH: return LayoutProperties.LayoutNode.UsageInGame.ItemTrash;
                    case MenuSettings.MenuItem.ActionType.ITEM_TRASH_ASK: return LayoutProperties.LayoutNode.UsageInGame.ItemTrashAsk;
                    case MenuSettings.MenuItem.ActionType.ITEM_DICTIONARY: return LayoutProperties.LayoutNode.UsageInGame.ItemDictionary;
                    case MenuSettings.MenuItem.ActionType.SKILL_DICTIONARY: return LayoutProperties.LayoutNode.UsageInGame.SkillDictionary;
                    case MenuSettings.MenuItem.ActionType.RETURN_TITLE: return LayoutProperties.LayoutNode.UsageInGame.Exit;
                    case MenuSettings.MenuItem.ActionType.SHOW_BACKLOG: return LayoutProperties.LayoutNode.UsageInGame.BackLog;
                    case MenuSettings.MenuItem.ActionType.INPUT_BINDING: return LayoutProperties.LayoutNode.UsageInGame.InputBinding;
                    // Among the input-binding actions, awaiting input maps to Toast, while cancel
                    // and default both map to SaveAsk.
                    case MenuSettings.MenuItem.ActionType.INPUT_BINDING_AWAITING_INPUT: return LayoutProperties.LayoutNode.UsageInGame.Toast;
                    case MenuSettings.MenuItem.ActionType.INPUT_BINDING_DECIDE: return LayoutProperties.LayoutNode.UsageInGame.InputBindingDecide;
                    case MenuSettings.MenuItem.ActionType.INPUT_BINDING_CANCEL: return LayoutProperties.LayoutNode.UsageInGame.SaveAsk;
                    case MenuSettings.MenuItem.ActionType.INPUT_BINDING_DEFAULT: return LayoutProperties.LayoutNode.UsageInGame.SaveAsk;


                    default: return LayoutProperties.LayoutNode.UsageInGame.Invalid;
                }
            }

            /// <summary>
            /// Starts from true, and only the cases that assign false turn it off. The cases that
            /// just break, and every usage not listed, keep true. For example, Message and Telop
            /// return false, while Title and an unlisted usage such as ItemSelect return true.
            /// </summary>
            public static bool CanUseMenuConatiner(LayoutProperties.LayoutNode.UsageInGame usageInGame)
            {
                bool useMenu = true;
                switch (usageInGame)
                {
                    case LayoutProperties.LayoutNode.UsageInGame.Map: useMenu = false; break;
                    case LayoutProperties.LayoutNode.UsageInGame.Logo: useMenu = false; break;
                    case LayoutProperties.LayoutNode.UsageInGame.Loading: useMenu = false; break;
                    case LayoutProperties.LayoutNode.UsageInGame.MapName: useMenu = false; break;
                    case LayoutProperties.LayoutNode.UsageInGame.GameOver: useMenu = false; break;

                    case LayoutProperties.LayoutNode.UsageInGame.BattleMessage: useMenu = false; break;
                    case LayoutProperties.LayoutNode.UsageInGame.BattleResult: useMenu = false; break;
                    case LayoutProperties.LayoutNode.UsageInGame.Message: useMenu = false; break;
                    case LayoutProperties.LayoutNode.UsageInGame.Dialogue: useMenu = false; break;
                    case LayoutProperties.LayoutNode.UsageInGame.Telop: useMenu = false; break;

                    case LayoutProperties.LayoutNode.UsageInGame.SaveSelect: break;
                    case LayoutProperties.LayoutNode.UsageInGame.SaveAsk: break;
                    case LayoutProperties.LayoutNode.UsageInGame.Config: break;
                    case LayoutProperties.LayoutNode.UsageInGame.Exit: break;
                    case LayoutProperties.LayoutNode.UsageInGame.Title: break;
                    case LayoutProperties.LayoutNode.UsageInGame.Toast: useMenu = false; break;
                    case LayoutProperties.LayoutNode.UsageInGame.InputString: useMenu = false; break;// Enterで入力確定出来なくなるので
                    case LayoutProperties.LayoutNode.UsageInGame.Inn: break;
                    case LayoutProperties.LayoutNode.UsageInGame.ItemTrash: break;
                    case LayoutProperties.LayoutNode.UsageInGame.ItemTrashAsk: break;
                    case LayoutProperties.LayoutNode.UsageInGame.Choice: break;
                }
                return useMenu;
            }

            public bool AutoSort { get; set; }

            public MenuSettings.MenuItem.SortTypes SortType { get; set; }

            public bool LockCamera { get; set; }

            public LayoutProperties.LayoutNode.MessageWaitTypes MessageWaitType { get; set; }
            public int MaxLineNum { get { return MenuSettings.maxLineNum; } }
            public int LineOffset { get { return MenuSettings.lineOffset; } }
            public float DisplayTime4Logo { get; set; }
            public int DrawOrder { get; set; }
            public DrawLayers DrawLayer { get; set; }
            public enum DrawLayers
            {
                BehindMenu,
                FrontMenu,
            }

            public bool ShouldLockControl { get; set; }
            public bool SuspendEvents { get; set; }
            public bool CanHideWithCancel { get; set; }
            /// <summary>
            /// CanHide and each Input*Texture getter below are read-only aliases of the matching
            /// stored property. Setting the stored property changes what the alias returns.
            /// </summary>
            public bool CanHide { get { return CanHideWithCancel; } }
            public float PreviewScale { get; set; }
            public Vector2XNA PreviewOffset { get; set; }
            public string CastFilteringTag { get; set; }
            public string FilteringTag { get; set; }
            public string SkillFilteringTag { get; set; }
            public string PreviewTexts { get; set; }
            public int PreviewSelectRows { get; set; }
            public int PreviewWindowAlign { get; set; }
            public Guid InputCancelTextureGuid { get; set; }
            public Guid InputCancelTexture { get { return InputCancelTextureGuid; } }
            public Guid InputDecideTextureGuid { get; set; }
            public Guid InputDecideTexture { get { return InputDecideTextureGuid; } }
            public Guid InputDeleteTextureGuid { get; set; }
            public Guid InputDeleteTexture { get { return InputDeleteTextureGuid; } }
            public Guid InputType0TextureGuid { get; set; }
            public Guid InputType0Texture { get { return InputType0TextureGuid; } }
            public Guid InputType1TextureGuid { get; set; }
            public Guid InputType1Texture { get { return InputType1TextureGuid; } }
            public Guid InputType2TextureGuid { get; set; }
            public Guid InputType2Texture { get { return InputType2TextureGuid; } }
            public Guid InputType3TextureGuid { get; set; }
            public Guid InputType3Texture { get { return InputType3TextureGuid; } }
            public bool ShouldSave { get; set; }
            public LayoutProperties.LayoutNode.PartyTypes PartyType { get; set; }

            /// <summary>
            /// Saved as a plain string near the end of the chunk. Data that stops before it leaves
            /// the empty default.
            /// </summary>
            public string category = "";

            /// <summary>
            /// These defaults also serve as the values for every field missing from shorter data,
            /// because load returns early without touching later properties. A new Guid is
            /// generated on every construction, and load then replaces it with the stored one.
            /// </summary>
            public LayoutNode()
            {
                this.Guid = System.Guid.NewGuid();
                this.ParentGuid = System.Guid.Empty;
                this.Name = string.Empty;
                this.USName = string.Empty;
                this.Tag = string.Empty;
                this.NodeType = LayoutProperties.LayoutNode.NodeTypes.SystemFolder;
                this.MenuSettings = null;
                this.NodeIndex = -1;
                this.UseInGame = false;
                this.Usage = LayoutProperties.LayoutNode.UsageInGame.None;
                this.CloseIconImageIndex = 0;
                this.OpenIconImageIndex = 0;
                this.Selected = false;
                this.SearchTag = string.Empty;
                this.ScreenResolution = Vector2XNA.Zero;
                this.BGM = System.Guid.Empty;
                this.BGS = System.Guid.Empty;
                this.VariableName = string.Empty;
                this.SelectingVariableName = string.Empty;
                this.HoveringVariableName = string.Empty;
                this.SetVariableOneOrigin = false;
                this.DisplayTime4Logo = 1.0f;
                this.DrawOrder = 0;
                this.DrawLayer = DrawLayers.BehindMenu;
                this.ShouldLockControl = false;
                this.SuspendEvents = false;
                this.CanHideWithCancel = false;
                this.PreviewScale = DEFAULT_PREVIEW_SCALE;
                this.PreviewOffset = Vector2XNA.Zero;
                this.CastFilteringTag = string.Empty;
                this.FilteringTag = string.Empty;
                this.SkillFilteringTag = string.Empty;
                this.PreviewTexts = "Preview";
                this.PreviewSelectRows = 1;
                this.PreviewWindowAlign = -1;
                // Each input texture defaults to a common texture through
                // GetDefaultInputTextureGuid. That method yields Guid.Empty for enum values
                // outside its 9 to 15 range.
                this.InputDecideTextureGuid = this.GetDefaultInputTextureGuid(Mellero.Common.Resource.Texture.CommonTexture.InputDecide);
                this.InputCancelTextureGuid = this.GetDefaultInputTextureGuid(Mellero.Common.Resource.Texture.CommonTexture.InputCancel);
                this.InputDeleteTextureGuid = this.GetDefaultInputTextureGuid(Mellero.Common.Resource.Texture.CommonTexture.InputDelete);
                this.InputType0TextureGuid = this.GetDefaultInputTextureGuid(Mellero.Common.Resource.Texture.CommonTexture.InputType0);
                this.InputType1TextureGuid = this.GetDefaultInputTextureGuid(Mellero.Common.Resource.Texture.CommonTexture.InputType1);
                this.InputType2TextureGuid = this.GetDefaultInputTextureGuid(Mellero.Common.Resource.Texture.CommonTexture.InputType2);
                this.InputType3TextureGuid = this.GetDefaultInputTextureGuid(Mellero.Common.Resource.Texture.CommonTexture.InputType3);
                this.ShouldSave = true;
                this.PartyType = LayoutProperties.LayoutNode.PartyTypes.UsingGameSettings;
                this.AutoSort = false;	//	Ver.157645 2016.09.22
                this.SortType = MenuSettings.MenuItem.SortTypes.Database;
                this.LockCamera = false;
                this.MessageWaitType = MessageWaitTypes.None;	//	Ver.154705 2016.06.28
            }

            /// <summary>
            /// Makes a copy with a fresh Guid, no parent, NodeIndex -1, UseInGame false, and a
            /// MenuSettings built by that type's own copy constructor. Callers that need the
            /// original identity or in-game flag set them afterwards. Properties not assigned here,
            /// such as USName, IsExpanded, Selected, category, PreviewTexts, PreviewSelectRows and
            /// PreviewWindowAlign, keep the values set by this().
            /// </summary>
            public LayoutNode(LayoutNode other) : this()
            {
                this.Guid = System.Guid.NewGuid();
                this.ParentGuid = System.Guid.Empty;
                this.Name = other.Name;
                this.Tag = other.Tag;
                this.NodeType = other.NodeType;
                this.MenuSettings = new MenuSettings(other.MenuSettings);
                this.NodeIndex = -1;
                this.UseInGame = false;
                this.Usage = other.Usage;
                this.CloseIconImageIndex = other.CloseIconImageIndex;
                this.OpenIconImageIndex = other.OpenIconImageIndex;
                this.SearchTag = other.SearchTag;
                this.ScreenResolution = new Vector2XNA(other.ScreenResolution.X, other.ScreenResolution.Y);
                this.BGM = other.BGM;
                this.BGS = other.BGS;
                this.VariableName = other.VariableName;
                this.SelectingVariableName = other.SelectingVariableName;
                this.HoveringVariableName = other.HoveringVariableName;
                this.SetVariableOneOrigin = other.SetVariableOneOrigin;
                this.SetContainerNumber = other.SetContainerNumber;
                this.DisplayTime4Logo = other.DisplayTime4Logo;
                this.DrawOrder = other.DrawOrder;
                this.DrawLayer = other.DrawLayer;
                this.ShouldLockControl = other.ShouldLockControl;
                this.SuspendEvents = other.SuspendEvents;
                this.CanHideWithCancel = other.CanHideWithCancel;
                this.PreviewScale = other.PreviewScale;
                this.PreviewOffset = other.PreviewOffset;
                this.CastFilteringTag = other.CastFilteringTag;
                this.FilteringTag = other.FilteringTag;
                this.SkillFilteringTag = other.SkillFilteringTag;
                this.InputCancelTextureGuid = other.InputCancelTextureGuid;
                this.InputDecideTextureGuid = other.InputDecideTextureGuid;
                this.InputDeleteTextureGuid = other.InputDeleteTextureGuid;
                this.InputType0TextureGuid = other.InputType0TextureGuid;
                this.InputType1TextureGuid = other.InputType1TextureGuid;
                this.InputType2TextureGuid = other.InputType2TextureGuid;
                this.InputType3TextureGuid = other.InputType3TextureGuid;
                this.ShouldSave = other.ShouldSave;
                this.PartyType = other.PartyType;
                this.AutoSort = other.AutoSort;	//	Ver.157645 2016.09.22
                this.SortType = other.SortType;
                this.CompatibleMode = other.CompatibleMode;//	Ver.156130 2016.08.23
                this.LockCamera = other.LockCamera;
                this.MessageWaitType = other.MessageWaitType;	//	Ver.154705 2016.06.28
            }

            /// <summary>
            /// Cast filtering applies only to the five listed usages. The item and skill checks
            /// below also accept None, so a free layout allows item and skill filtering but not
            /// cast filtering.
            /// </summary>
            public bool CanCastFiltering()
            {
                switch (this.Usage)
                {
                    case UsageInGame.ItemTarget:
                    case UsageInGame.SkillSelectUser:
                    case UsageInGame.SkillTarget:
                    case UsageInGame.EquipmentTarget:
                    case UsageInGame.CastDictionary:
                        return true;
                    default: return false;
                }
            }

            /// <summary>
            /// Lists the usages that show item lists, plus None. The result decides nothing inside
            /// this class, but callers use it to gate FilteringTag.
            /// </summary>
            public bool CanItemFiltering()
            {
                switch (this.Usage)
                {
                    case UsageInGame.None:
                    case UsageInGame.ItemSelect:
                    case UsageInGame.EquipmentSelectItem:
                    case UsageInGame.ShopSell:
                    case UsageInGame.BattleItem:
                    case UsageInGame.ItemTrash:
                    case UsageInGame.ItemEnhance:
                    case UsageInGame.ItemDictionary:
                        return true;
                    default: return false;
                }
            }

            public bool CanSkillFiltering()
            {
                switch (this.Usage)
                {
                    case UsageInGame.None:
                    case UsageInGame.SkillSelectUser:
                    case UsageInGame.SkillSelect:
                    case UsageInGame.BattleSkill:
                    case UsageInGame.SkillDictionary:
                        return true;
                    default: return false;
                }
            }

            /// <summary>
            /// Starts from the MenuSettings list and adds to it directly. Each of the seven input
            /// texture GUIDs is added only when it is non-empty and not already present. For
            /// example, if the decide and cancel textures share one GUID that MenuSettings does not
            /// list, that GUID is added once.
            /// </summary>
            public List<Guid> GetUsingResourceGuids()
            {
                List<Guid> guids = this.MenuSettings.GetUsingResourceGuids();
                if (InputCancelTextureGuid != Guid.Empty && !guids.Contains(InputCancelTextureGuid)) guids.Add(InputCancelTextureGuid);
                if (InputDecideTextureGuid != Guid.Empty && !guids.Contains(InputDecideTextureGuid)) guids.Add(InputDecideTextureGuid);
                if (InputDeleteTextureGuid != Guid.Empty && !guids.Contains(InputDeleteTextureGuid)) guids.Add(InputDeleteTextureGuid);
                if (InputType0TextureGuid != Guid.Empty && !guids.Contains(InputType0TextureGuid)) guids.Add(InputType0TextureGuid);
                if (InputType1TextureGuid != Guid.Empty && !guids.Contains(InputType1TextureGuid)) guids.Add(InputType1TextureGuid);
                if (InputType2TextureGuid != Guid.Empty && !guids.Contains(InputType2TextureGuid)) guids.Add(InputType2TextureGuid);
                if (InputType3TextureGuid != Guid.Empty && !guids.Contains(InputType3TextureGuid)) guids.Add(InputType3TextureGuid);

                return guids;
            }

            /// <summary>
            /// The write order is the stored format and must stay in step with load. New fields go
            /// at the end, so load's end-of-stream checks can treat their absence as shorter data.
            /// Each Guid is written as its byte array and read back by Util.readGuid, and each enum
            /// is written as an int.
            /// </summary>
            public void save(BinaryWriter writer)
            {
                writer.Write(this.Guid.ToByteArray());
                writer.Write(this.ParentGuid.ToByteArray());
                writer.Write(this.Name);
                writer.Write(this.Tag);
                writer.Write((int)this.NodeType);
                writeChunk(writer, this.MenuSettings);
                writer.Write(this.IsExpanded);
                writer.Write(this.NodeIndex);
                writer.Write(this.UseInGame);
                writer.Write((int)this.Usage);
                writer.Write(this.CloseIconImageIndex);
                writer.Write(this.OpenIconImageIndex);
                writer.Write(this.Selected);
                writer.Write(this.SearchTag);
                writer.Write(this.ScreenResolution.X);
                writer.Write(this.ScreenResolution.Y);
                writer.Write(this.BGM.ToByteArray());
                writer.Write(this.BGS.ToByteArray());
                writer.Write(this.DisplayTime4Logo);
                writer.Write(this.ShouldLockControl);
                writer.Write(this.CanHideWithCancel);
                writer.Write(this.PreviewScale);
                writer.Write(this.PreviewOffset.X);
                writer.Write(this.PreviewOffset.Y);
                writer.Write(this.VariableName);
                writer.Write(this.FilteringTag);
                writer.Write(this.InputCancelTextureGuid.ToByteArray());
                writer.Write(this.InputDecideTextureGuid.ToByteArray());
                writer.Write(this.InputDeleteTextureGuid.ToByteArray());
                writer.Write(this.InputType0TextureGuid.ToByteArray());
                writer.Write(this.InputType1TextureGuid.ToByteArray());
                writer.Write(this.InputType2TextureGuid.ToByteArray());
                writer.Write(this.InputType3TextureGuid.ToByteArray());
                writer.Write(this.PreviewTexts);
                writer.Write(this.PreviewSelectRows);
                writer.Write(this.PreviewWindowAlign);
                writer.Write(this.ShouldSave);
                writer.Write((int)this.PartyType);
                writer.Write(this.SuspendEvents);
                writer.Write(this.DrawOrder);
                writer.Write(this.AutoSort);	//	Ver.157428 2016.09.13
                writer.Write((int)this.SortType);
                // Ver.153750 - added member defaults
                writer.Write(this.CastFilteringTag);
                writer.Write(this.SkillFilteringTag);
                // Ver.154265 : レイアウトのカテゴリ情報保存
                writer.Write(this.category);

                writer.Write(this.CompatibleMode);//	Ver.156130 2016.08.23
                writer.Write(this.SelectingVariableName);//	Ver.156130 2016.08.23
                //	Ver.156476 2016.09.21 レイアウト項目のオリジンを1にしておくと
                //何番目のグラフィックかを表示する際にわかりやすい
                writer.Write(this.SetVariableOneOrigin);//	Ver.156476 2016.09.21
                writer.Write(this.SetContainerNumber);//	Ver.159031 2016.10.25
                writer.Write(this.LockCamera);
                writer.Write((int)this.MessageWaitType);	//	Ver.154705 2016.06.28
                writer.Write(this.HoveringVariableName);
                writer.Write((int)this.DrawLayer);
            }

            /// <summary>
            /// Reads the same sequence that save writes. Guid, ParentGuid, name, tag, type,
            /// MenuSettings and IsExpanded are always read. After that, each group is preceded by
            /// Util.isEndOfStream, and a true result returns at once, so every later property keeps
            /// the value it had before the call.
            /// </summary>
            public void load(BinaryReader reader)
            {
                this.Guid = Util.readGuid(reader);
                this.ParentGuid = Util.readGuid(reader);
                this.Name = reader.ReadString();
                this.Tag = reader.ReadString();
                this.NodeType = ((NodeTypes)reader.ReadInt32());
                // A MenuSettings is created only when the node has none. A node that already has
                // one reads the chunk into that existing object.
                if (this.MenuSettings == null)
                {
                    this.MenuSettings = new MenuSettings();
                }
                readChunk(reader, this.MenuSettings);
                this.IsExpanded = reader.ReadBoolean();

                if (Util.isEndOfStream(reader))
                {
                    return;
                }

                this.NodeIndex = reader.ReadInt32();

                if (Util.isEndOfStream(reader))
                {
                    return;
                }

                this.UseInGame = reader.ReadBoolean();
                this.Usage = (UsageInGame)reader.ReadInt32();
                // Derives a value before the stored flag is reached: an ItemSelect layout gets
                // true, while a MainMenu or None layout gets false. If the stream goes on to
                // contain the stored flag, that value overwrites this one further down.
                this.SetVariableOneOrigin = this.Usage != UsageInGame.None && this.Usage != UsageInGame.MainMenu;

                if (Util.isEndOfStream(reader))
                {
                    return;
                }

                this.CloseIconImageIndex = reader.ReadInt32();
                this.OpenIconImageIndex = reader.ReadInt32();

                if (Util.isEndOfStream(reader))
                {
                    return;
                }

                this.Selected = reader.ReadBoolean();

                if (Util.isEndOfStream(reader))
                {
                    return;
                }

                this.SearchTag = reader.ReadString();

                if (Util.isEndOfStream(reader))
                {
                    return;
                }

                // Both resolution floats are read as one group, with no check between them, just
                // as save writes them back to back.
                float x = reader.ReadSingle();
                float y = reader.ReadSingle();
                this.ScreenResolution = new Vector2XNA(x, y);

                if (Util.isEndOfStream(reader))
                {
                    return;
                }

                this.BGM = Util.readGuid(reader);

                if (Util.isEndOfStream(reader))
                {
                    return;
                }

                this.BGS = Util.readGuid(reader);

                if (Util.isEndOfStream(reader))
                {
                    return;
                }

                this.DisplayTime4Logo = reader.ReadSingle();

                if (Util.isEndOfStream(reader))
                {
                    return;
                }

                this.ShouldLockControl = reader.ReadBoolean();

                if (Util.isEndOfStream(reader))
                {
                    return;
                }

                this.CanHideWithCancel = reader.ReadBoolean();

                if (Util.isEndOfStream(reader))
                {
                    return;
                }

                // The scale and the two offset floats form one group with no check between them,
                // so they must always be written together and in this order.
                this.PreviewScale = reader.ReadSingle();
                float px = reader.ReadSingle();
                float py = reader.ReadSingle();
                this.PreviewOffset = new Vector2XNA(px, py);

                if (Util.isEndOfStream(reader))
                {
                    return;
                }

                this.VariableName = reader.ReadString();

                if (Util.isEndOfStream(reader))
                {
                    return;
                }

                this.FilteringTag = reader.ReadString();

                if (Util.isEndOfStream(reader))
                {
                    return;
                }

                // The seven input texture GUIDs form one group, in cancel, decide, delete, then
                // type 0 to 3 order. Data that ends before them keeps the common-texture defaults
                // from the constructor.
                this.InputCancelTextureGuid = Util.readGuid(reader);
                this.InputDecideTextureGuid = Util.readGuid(reader);
                this.InputDeleteTextureGuid = Util.readGuid(reader);
                this.InputType0TextureGuid = Util.readGuid(reader);
                this.InputType1TextureGuid = Util.readGuid(reader);
                this.InputType2TextureGuid = Util.readGuid(reader);
                this.InputType3TextureGuid = Util.readGuid(reader);

                if (Util.isEndOfStream(reader))
                {
                    return;
                }

                // Preview text, row count and alignment are read as one group. Data that stops
                // before this group keeps Preview, 1 and -1.
                this.PreviewTexts = reader.ReadString();
                this.PreviewSelectRows = reader.ReadInt32();
                this.PreviewWindowAlign = reader.ReadInt32();

                if (Util.isEndOfStream(reader))
                {
                    return;
                }

                this.ShouldSave = reader.ReadBoolean();

                if (Util.isEndOfStream(reader))
                {
                    return;
                }

                this.PartyType = (PartyTypes)reader.ReadInt32();
                //-----------------------------------------------
                // Ver 103 new items
                //-----------------------------------------------
                if (Util.isEndOfStream(reader))
                {
                    return;
                }

                this.SuspendEvents = reader.ReadBoolean();

                if (Util.isEndOfStream(reader))
                {
                    return;
                }

                this.DrawOrder = reader.ReadInt32();

                if (Util.isEndOfStream(reader))
                {
                    return;
                }

                this.AutoSort = reader.ReadBoolean();	//	Ver.157428 2016.09.13
                this.SortType = (MenuSettings.MenuItem.SortTypes)reader.ReadInt32();

                //-----------------------------------------------
                // Ver 153 added member defaults
                //-----------------------------------------------
                if (Util.isEndOfStream(reader))
                {
                    // Data that ends right after SortType has no separate cast and skill tags. In
                    // that case the single FilteringTag is copied into SkillFilteringTag for the
                    // four skill usages, or into CastFilteringTag for CastDictionary. Other usages
                    // keep empty specific tags.
                    switch (this.Usage)
                    {
                        case UsageInGame.SkillSelectUser:
                        case UsageInGame.SkillSelect:
                        case UsageInGame.BattleSkill:
                        case UsageInGame.SkillDictionary:
                            this.SkillFilteringTag = this.FilteringTag;
                            break;
                        case UsageInGame.CastDictionary:
                            this.CastFilteringTag = this.FilteringTag;
                            break;
                    }
                    return;
                }

                this.CastFilteringTag = reader.ReadString();
                this.SkillFilteringTag = reader.ReadString();

                // Ver 154 category added
                if (Util.isEndOfStream(reader))
                {
                    return;
                }

                this.category = reader.ReadString();
                //	Ver.156130 2016.08.23 //////////////////////////////
                if (Util.isEndOfStream(reader))
                {
                    return;
                }

                this.CompatibleMode = reader.ReadBoolean();
                if (Util.isEndOfStream(reader))
                {
                    // When data ends right after CompatibleMode, SelectingVariableName takes
                    // VariableName's value instead of staying empty.
                    this.SelectingVariableName = this.VariableName;
                    return;
                }

                this.SelectingVariableName = reader.ReadString();

                if (Util.isEndOfStream(reader))
                {
                    return;
                }
                //	Ver.156476 レイアウト項目のオリジンを1にしているかどうか
                this.SetVariableOneOrigin = reader.ReadBoolean();
                //	Ver.159031 2016.10.25
                if (Util.isEndOfStream(reader))
                {
                    return;
                }
                // Each remaining field has its own check, so data may end after any one of them,
                // and the rest keep their defaults.
                this.SetContainerNumber = reader.ReadBoolean();
                if (Util.isEndOfStream(reader))
                {
                    return;
                }
                this.LockCamera = reader.ReadBoolean();
                if (Util.isEndOfStream(reader))
                {
                    return;
                }
                this.MessageWaitType = (MessageWaitTypes)reader.ReadInt32();	//	Ver.154705 2016.06.28

                if (Util.isEndOfStream(reader))
                {
                    return;
                }
                this.HoveringVariableName = reader.ReadString();

                if (Util.isEndOfStream(reader))
                {
                    return;
                }
                this.DrawLayer = (DrawLayers)reader.ReadInt32();
            }

            /// <summary>
            /// Looks up the GUID only for CommonTexture values whose integer lies between 9 and 15
            /// inclusive. Any other value, such as 8 or 16, returns Guid.Empty.
            /// </summary>
            public Guid GetDefaultInputTextureGuid(Mellero.Common.Resource.Texture.CommonTexture commonTexture)
            {
                if (9 <= (int)commonTexture && (int)commonTexture <= 15)
                {
                    return Mellero.Common.Resource.Texture.GetCommonTextureGuid(commonTexture);
                }
                return Guid.Empty;
            }
        }

        /// <summary>
        /// Lets a LayoutNode sit in a Folder as a RomItem. guId and Name are copies of the node's
        /// values, taken at construction, at Replace and at load. Later renames of the node are
        /// therefore not seen by the wrapper until Replace runs again.
        /// </summary>
        public class LayoutNodeWrapper : RomItem
        {
            LayoutProperties.LayoutNode node;

            public string SearchTag { get { return node?.SearchTag; } }
            /// <summary>
            /// Returns Guid.Empty when no node is wrapped, as after the parameterless constructor.
            /// </summary>
            public Guid MenuSettingsGuid { get { return node != null ? node.MenuSettings.guId : Guid.Empty; } }

            public LayoutNodeWrapper() { }

            public LayoutNodeWrapper(LayoutProperties.LayoutNode _node)
            {
                Replace(_node);
            }

            /// <summary>
            /// Swaps the wrapped node while keeping the wrapper's place in its folder.
            /// ReplaceInTree uses this to point an existing tree entry at a new node instance.
            /// </summary>
            internal void Replace(LayoutNode _node)
            {
                node = _node;
                guId = node.Guid;
                Name = node.Name;
            }

            /// <summary>
            /// Returns the wrapped node. That node is null for a wrapper made with the
            /// parameterless constructor and not yet loaded.
            /// </summary>
            public static implicit operator LayoutProperties.LayoutNode(LayoutProperties.LayoutNodeWrapper wrapper)
            {
                return wrapper.node;
            }

            public List<Guid> GetUsingResourceGuids()
            {
                return node.GetUsingResourceGuids();
            }

            public override void save(BinaryWriter writer)
            {
                node.save(writer);
            }

            /// <summary>
            /// Always builds a fresh node instead of loading into the existing one. It then copies
            /// that node's Guid and Name to the wrapper.
            /// </summary>
            public override void load(BinaryReader reader)
            {
                node = new LayoutNode();
                node.load(reader);
                guId = node.Guid;
                Name = node.Name;
            }
        }

        /// <summary>
        /// Holds one root folder per usage. GetRootFolder creates roots on demand, and load clears
        /// and refills the map. Remove and ReplaceInTree look under the root for the node's current
        /// Usage, so a node whose Usage changes without its wrapper moving is no longer found by
        /// them.
        /// </summary>
        public Dictionary<LayoutProperties.LayoutNode.UsageInGame, Folder> dicRootFolder = new Dictionary<LayoutNode.UsageInGame, Folder>();

        public List<LayoutProperties.LayoutNode> SystemLayoutNodes { get; set; }  // システムレイアウト一覧
        public List<LayoutProperties.LayoutNode> UserLayoutNodes { get; set; }  // 独自レイアウト一覧
        /// <summary>
        /// Builds a new list on every read, with system nodes first and then user nodes. Adding to
        /// or removing from the result changes neither source list. Lookups that take the first
        /// match, such as GetLayoutWithUsage and FindLayout, see system nodes before user nodes.
        /// </summary>
        public List<LayoutProperties.LayoutNode> AllLayoutNodes
        {
            get
            {
                // システムレイアウトと独自レイアウトを結合
                List<LayoutNode> all = new List<LayoutNode>();
                all.AddRange(this.SystemLayoutNodes);
                all.AddRange(this.UserLayoutNodes);
                return all;
            }
            private set { }
        }
        /// <summary>
        /// LoadFromSystem copies each of these GUIDs from the system instance when it is empty
        /// here.
        /// </summary>
        public Guid MainMenuGuid { get; set; }
        public Guid MapNameGuid { get; set; }
        public Guid TitleGuid { get; set; }
        public Guid LoadingGuid { get; set;}
        public Guid ScoreBoardGuid { get; set; }
        public Guid GameOverGuid { get; set; }

        public LayoutProperties()
        {
            this.OldLayoutNodes = new List<OldLayoutNode>();
            this.SystemLayoutNodes = new List<LayoutNode>();
            this.UserLayoutNodes = new List<LayoutNode>();
            this.AllLayoutNodes = new List<LayoutNode>();
            this.MainMenuGuid = System.Guid.Empty;
            this.MapNameGuid = System.Guid.Empty;
            this.TitleGuid = System.Guid.Empty;
            this.LoadingGuid = System.Guid.Empty;
            this.ScoreBoardGuid = System.Guid.Empty;
            this.GameOverGuid = System.Guid.Empty;
        }

        /// <summary>
        /// Clears OldLayoutNodes and reads it first. End-of-stream checks come before the item
        /// GUID, the GUID slots, the system list, the user list and the folder map. Each list is
        /// cleared only once its section is reached, so data that ends early leaves the existing
        /// system and user nodes in place.
        /// </summary>
        public override void load(BinaryReader reader)
        {
            OldLayoutNodes.Clear();
            var size = reader.ReadInt32();
            for (var i = 0; i < size; i++)
            {
                var layoutNode = new OldLayoutNode();
                readChunk(reader, layoutNode);
                OldLayoutNodes.Add(layoutNode);
            }

            // RomItemで必須の情報が登録されていないことがありえるので eofかどうかで区切る
            if (Util.isEndOfStream(reader))
            {
                return;
            }

            this.guId = Util.readGuid(reader);

            // RomItemで必須の情報が登録されていないことがありえるので eofかどうかで区切る
            if (Util.isEndOfStream(reader))
            {
                return;
            }

            Guid mainMenuGuid = Util.readGuid(reader);
            Guid balloonGuid = Util.readGuid(reader);

            // RomItemで必須の情報が登録されていないことがありえるので eofかどうかで区切る
            if (Util.isEndOfStream(reader))
            {
                return;
            }

            Guid titleGuid = Util.readGuid(reader);

            // RomItemで必須の情報が登録されていないことがありえるので eofかどうかで区切る
            if (Util.isEndOfStream(reader))
            {
                return;
            }

            Guid loadingGuid = Util.readGuid(reader);
            Guid mapNameGuid = Util.readGuid(reader);
            Guid scoreBoardGuid = Util.readGuid(reader);

            // RomItemで必須の情報が登録されていないことがありえるので eofかどうかで区切る
            if (Util.isEndOfStream(reader))
            {
                return;
            }

            // The count is followed by that many node chunks. Each one is read into a new node, so
            // fields missing from shorter chunks keep the constructor defaults.
            this.SystemLayoutNodes.Clear();
            size = reader.ReadInt32();
            for (var i = 0; i < size; i++)
            {
                var layoutNode = new LayoutNode();
                readChunk(reader, layoutNode);
                this.SystemLayoutNodes.Add(layoutNode);
            }

            if (Util.isEndOfStream(reader))
            {
                return;
            }

            this.UserLayoutNodes.Clear();
            size = reader.ReadInt32();
            for (var i = 0; i < size; i++)
            {
                var layoutNode = new LayoutNode();
                readChunk(reader, layoutNode);
                this.UserLayoutNodes.Add(layoutNode);
            }

            if (Util.isEndOfStream(reader))
            {
                return;
            }

            // Root folders are stored as pairs of an int usage and a folder. Dictionary.Add throws
            // ArgumentException if two pairs carry the same usage.
            dicRootFolder.Clear();
            size = reader.ReadInt32();
            for (var i = 0; i < size; i++)
            {
                var usageInGame = (LayoutNode.UsageInGame)reader.ReadInt32();
                var rootFolder = new Folder();
                rootFolder.load(reader);
                dicRootFolder.Add(usageInGame, rootFolder);
            }

            // フォルダ再現
            List<Folder> childFolders = new List<Folder>();
            // This count is read without an end-of-stream check, so data that contains the root
            // map must also contain it. These folders are loaded as a flat list, and canonicalize
            // attaches them by id.
            size = reader.ReadInt32();
            for (var i = 0; i < size; i++)
            {
                var folder = new Folder();
                folder.load(reader);
                childFolders.Add(folder);
            }
            // AllLayoutNodes is evaluated once per root here. The combined list it builds is
            // passed down through the whole recursion.
            foreach (var root in dicRootFolder)
            {
                canonicalize(root.Value, AllLayoutNodes);
            }
            // For each child id, a folder match takes priority over a node match. A matched folder
            // is attached and its own ids are resolved recursively, while a matched node is given
            // a new LayoutNodeWrapper. Ids found in neither list are skipped and do not appear in
            // the rebuilt tree.
            void canonicalize(Folder parent, List<LayoutNode> nodes)
            {
                foreach(var id in parent.ChildIds)
                {
                    var folder = childFolders.Find(x => x.guId == id);
                    if(folder != null)
                    {
                        parent.AddChild(folder, false);
                        canonicalize(folder, nodes);
                        continue;
                    }

                    var node = nodes.Find(x => x.Guid == id);
                    if(node != null)
                    {
                        var wrapper = new LayoutNodeWrapper(node);
                        parent.AddChild(wrapper, false);
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// Writes the legacy nodes, the item GUID, six Guid.Empty slots, and then the system and
        /// user node lists as chunks. Next comes the usage-to-root map, and finally every folder
        /// returned by each root's AllFolders. load matches those folders against the ChildIds to
        /// rebuild the nesting.
        /// </summary>
        public override void save(BinaryWriter writer)
        {
            Guid emptyGuid = Guid.Empty;
            writer.Write(this.OldLayoutNodes.Count);
            foreach (var layoutNode in this.OldLayoutNodes)
            {
                writeChunk(writer, layoutNode);
            }
            writer.Write(this.guId.ToByteArray());
            writer.Write(emptyGuid.ToByteArray());
            writer.Write(emptyGuid.ToByteArray());
            writer.Write(emptyGuid.ToByteArray());
            writer.Write(emptyGuid.ToByteArray());
            writer.Write(emptyGuid.ToByteArray());
            writer.Write(emptyGuid.ToByteArray());
            writer.Write(this.SystemLayoutNodes.Count);
            foreach (var layoutNode in this.SystemLayoutNodes)
            {
                writeChunk(writer, layoutNode);
            }
            writer.Write(this.UserLayoutNodes.Count);
            foreach (var layoutNode in this.UserLayoutNodes)
            {
                writeChunk(writer, layoutNode);
            }
            List<Folder> allFolders = new List<Folder>();
            writer.Write(dicRootFolder.Count);
            foreach (var dic in dicRootFolder)
            {
                writer.Write((int)dic.Key);
                var rootFolder = dic.Value;
                rootFolder.save(writer);
                allFolders.AddRange(rootFolder.AllFolders());
            }

            writer.Write(allFolders.Count);
            foreach(var folder in allFolders)
            {
                folder.save(writer);
            }
        }

        /// <summary>
        /// レイアウトを削除
        /// レイアウトのフォルダも削除する
        /// </summary>
        /// <param name="layoutNode"></param>
        public void Remove(LayoutNode layoutNode, bool fromFolder = true)
        {
            // Tries the system list first and only then the user list. The tree is left alone if
            // neither list held the node or fromFolder is false. Otherwise the item with the
            // node's Guid is searched under the root for the node's Usage and removed from its
            // parent, or from the root when it has no parent.
            var ret = this.SystemLayoutNodes.Remove(layoutNode);
            if (!ret)
            {
                ret = this.UserLayoutNodes.Remove(layoutNode);
            }
            if (!(ret && fromFolder))
            {
                return;
            }
            Folder root;
            if (!dicRootFolder.TryGetValue(layoutNode.Usage, out root) || root == null)
            {
                return;
            }
            var item = root.AllItems(true).Find(x => x.guId == layoutNode.Guid);
            if (item != null)
            {
                var container = item.Parent != null ? item.Parent : root;
                container.RemoveChild(item);
            }
        }

        /// <summary>
        /// レイアウトフォルダの削除
        /// レイアウトフォルダのレイアウト・フォルダも削除する
        /// </summary>
        /// <param name="folder"></param>
        public void Remove(Folder folder)
        {
            // No usage is stored for a folder, so RemoveChild is called on every root in turn.
            foreach(var root in dicRootFolder)
            {
                root.Value.RemoveChild(folder);
            }
        }

        /// <summary>
        /// システムレイアウトで指定したUsageのレイアウトを取得する
        /// </summary>
        /// <param name="usageInGame"></param>
        /// <returns></returns>
        public List<LayoutNode> FindSystemLayoutsWithUsage(LayoutNode.UsageInGame usageInGame)
        {
            return this.SystemLayoutNodes.Where(x => x.Usage == usageInGame).ToList();
        }

        /// <summary>
        /// ユーザーレイアウトで指定したUsageのレイアウトを取得する
        /// </summary>
        /// <param name="usageInGame"></param>
        /// <returns></returns>
        public List<LayoutNode> FindUserLayoutsWithUsage(LayoutNode.UsageInGame usageInGame)
        {
            return this.UserLayoutNodes.Where(x => x.Usage == usageInGame).ToList();
        }

        /// <summary>
        /// 全レイアウトから指定したUsageのレイアウトを取得する
        /// </summary>
        /// <param name="usageInGame"></param>
        /// <returns></returns>
        public List<LayoutNode> FindAllLayoutsWithUsage(LayoutNode.UsageInGame usageInGame)
        {
            // Searches AllLayoutNodes, so the matches come back with system nodes ahead of user
            // nodes.
            return this.AllLayoutNodes.Where(x => x.Usage == usageInGame).ToList();
        }

        /// <summary>
        /// 指定したUsageのレイアウトを取得する
        /// 優先度は ユーザーレイアウト → システムレイアウト
        /// </summary>
        /// <param name="usageInGame"></param>
        /// <returns></returns>
        public LayoutNode GetLayoutWithUsage(LayoutNode.UsageInGame usageInGame)
        {
            // The first choice is the first node flagged UseInGame in AllLayoutNodes order, which
            // puts system nodes before user nodes. If none is flagged, the first system node with
            // the usage is returned even though it is unflagged. null comes back only when no
            // system node has the usage, so a user node is returned only while it carries the
            // flag.
            var layout = this.AllLayoutNodes.Where(x => x.Usage == usageInGame && x.UseInGame).ToList();
            if (layout.Count > 0)
                return layout[0];
            
            layout = this.SystemLayoutNodes.Where(x => x.Usage == usageInGame).ToList();
            if (layout.Count > 0)
                return layout[0];

            return null;
        }

        /// <summary>
        /// レイアウトとして設定できるメンバーを返す
        /// </summary>
        /// <returns></returns>
        public static List<LayoutProperties.LayoutNode.UsageInGame> GetUsingUsage()
        {
            // Built on the first call and cached in the static field. Callers see the entries in
            // the order of the Add calls.
            if (usingUsage != null)
            {
                return usingUsage;
            }
            else
            {
                usingUsage = new List<LayoutNode.UsageInGame>();
                usingUsage.Add(LayoutProperties.LayoutNode.UsageInGame.Logo);
                usingUsage.Add(LayoutProperties.LayoutNode.UsageInGame.Title);
                usingUsage.Add(LayoutProperties.LayoutNode.UsageInGame.BattleStatus);
                usingUsage.Add(LayoutProperties.LayoutNode.UsageInGame.BattleCommand);
                usingUsage.Add(LayoutProperties.LayoutNode.UsageInGame.BattleMessage);
                usingUsage.Add(LayoutProperties.LayoutNode.UsageInGame.BattleItem);
                usingUsage.Add(LayoutProperties.LayoutNode.UsageInGame.BattleSkill);
                usingUsage.Add(LayoutProperties.LayoutNode.UsageInGame.BattleResult);
                usingUsage.Add(LayoutProperties.LayoutNode.UsageInGame.Loading);
                usingUsage.Add(LayoutProperties.LayoutNode.UsageInGame.ItemTrash);
                usingUsage.Add(LayoutProperties.LayoutNode.UsageInGame.MainMenu);
                usingUsage.Add(LayoutProperties.LayoutNode.UsageInGame.SaveSelect);
                usingUsage.Add(LayoutProperties.LayoutNode.UsageInGame.ShopSelect);
                usingUsage.Add(LayoutProperties.LayoutNode.UsageInGame.Message);
                usingUsage.Add(LayoutProperties.LayoutNode.UsageInGame.Dialogue);
                usingUsage.Add(LayoutProperties.LayoutNode.UsageInGame.Telop);
                usingUsage.Add(LayoutProperties.LayoutNode.UsageInGame.Inn);
                usingUsage.Add(LayoutProperties.LayoutNode.UsageInGame.MapName);
                usingUsage.Add(LayoutProperties.LayoutNode.UsageInGame.GameOver);
                usingUsage.Add(LayoutProperties.LayoutNode.UsageInGame.Choice);
                usingUsage.Add(LayoutProperties.LayoutNode.UsageInGame.InputString);
                usingUsage.Add(LayoutProperties.LayoutNode.UsageInGame.Toast);
                usingUsage.Add(LayoutProperties.LayoutNode.UsageInGame.Exit);
                usingUsage.Add(LayoutProperties.LayoutNode.UsageInGame.Member);
                return usingUsage;
            }
        }

        /// <summary>
        /// レイアウトとして実際に使われるメンバーを返す
        /// </summary>
        /// <returns></returns>
        public static List<LayoutProperties.LayoutNode.UsageInGame> GetUsingUsageInGame()
        {
            // Same caching as GetUsingUsage. This list has no Logo entry, which the editable list
            // above does have.
            if (usingUsageInGame != null)
            {
                return usingUsageInGame;
            }
            else
            {
                usingUsageInGame = new List<LayoutNode.UsageInGame>();
                usingUsageInGame.Add(LayoutProperties.LayoutNode.UsageInGame.Title);
                usingUsageInGame.Add(LayoutProperties.LayoutNode.UsageInGame.Loading);
                usingUsageInGame.Add(LayoutProperties.LayoutNode.UsageInGame.MapName);
                usingUsageInGame.Add(LayoutProperties.LayoutNode.UsageInGame.GameOver);
                usingUsageInGame.Add(LayoutProperties.LayoutNode.UsageInGame.MainMenu);
                usingUsageInGame.Add(LayoutProperties.LayoutNode.UsageInGame.Message);
                usingUsageInGame.Add(LayoutProperties.LayoutNode.UsageInGame.Dialogue);
                usingUsageInGame.Add(LayoutProperties.LayoutNode.UsageInGame.Telop);
                usingUsageInGame.Add(LayoutProperties.LayoutNode.UsageInGame.Toast);
                usingUsageInGame.Add(LayoutProperties.LayoutNode.UsageInGame.Choice);
                usingUsageInGame.Add(LayoutProperties.LayoutNode.UsageInGame.InputString);
                usingUsageInGame.Add(LayoutProperties.LayoutNode.UsageInGame.ShopSelect);
                usingUsageInGame.Add(LayoutProperties.LayoutNode.UsageInGame.ItemTrash);
                usingUsageInGame.Add(LayoutProperties.LayoutNode.UsageInGame.Inn);
                usingUsageInGame.Add(LayoutProperties.LayoutNode.UsageInGame.BattleMessage);
                usingUsageInGame.Add(LayoutProperties.LayoutNode.UsageInGame.BattleStatus);
                usingUsageInGame.Add(LayoutProperties.LayoutNode.UsageInGame.BattleSkill);
                usingUsageInGame.Add(LayoutProperties.LayoutNode.UsageInGame.BattleItem);
                usingUsageInGame.Add(LayoutProperties.LayoutNode.UsageInGame.BattleCommand);
                usingUsageInGame.Add(LayoutProperties.LayoutNode.UsageInGame.BattleResult);
                usingUsageInGame.Add(LayoutProperties.LayoutNode.UsageInGame.Exit);
				usingUsageInGame.Add(LayoutProperties.LayoutNode.UsageInGame.Member);
				return usingUsageInGame;
            }
        }

        /// <summary>
        /// レイアウト一覧に表示されるメンバーを返す
        /// </summary>
        /// <returns></returns>
        public static List<LayoutProperties.LayoutNode.UsageInGame> GetUsageInLayoutToolTree()
        {
            // Of the three cached lists, only this one includes None, so free layouts get an entry
            // in the layout tool tree.
            if (usageInLayoutToolTree != null)
            {
                return usageInLayoutToolTree;
            }
            else
            {
                usageInLayoutToolTree = new List<LayoutNode.UsageInGame>();
                usageInLayoutToolTree.Add(LayoutProperties.LayoutNode.UsageInGame.Title);
                usageInLayoutToolTree.Add(LayoutProperties.LayoutNode.UsageInGame.Loading);
                usageInLayoutToolTree.Add(LayoutProperties.LayoutNode.UsageInGame.Logo);
                usageInLayoutToolTree.Add(LayoutProperties.LayoutNode.UsageInGame.MapName);
                usageInLayoutToolTree.Add(LayoutProperties.LayoutNode.UsageInGame.GameOver);
                usageInLayoutToolTree.Add(LayoutProperties.LayoutNode.UsageInGame.None);
                usageInLayoutToolTree.Add(LayoutProperties.LayoutNode.UsageInGame.MainMenu);
                usageInLayoutToolTree.Add(LayoutProperties.LayoutNode.UsageInGame.ItemSelect);
                usageInLayoutToolTree.Add(LayoutProperties.LayoutNode.UsageInGame.ItemTarget);
                usageInLayoutToolTree.Add(LayoutProperties.LayoutNode.UsageInGame.SkillSelectUser);
                usageInLayoutToolTree.Add(LayoutProperties.LayoutNode.UsageInGame.SkillSelect);
                usageInLayoutToolTree.Add(LayoutProperties.LayoutNode.UsageInGame.SkillTarget);
                usageInLayoutToolTree.Add(LayoutProperties.LayoutNode.UsageInGame.EquipmentTarget);
                usageInLayoutToolTree.Add(LayoutProperties.LayoutNode.UsageInGame.EquipmentSelectCategory);
                usageInLayoutToolTree.Add(LayoutProperties.LayoutNode.UsageInGame.EquipmentSelectItem);
                usageInLayoutToolTree.Add(LayoutProperties.LayoutNode.UsageInGame.Status);
                usageInLayoutToolTree.Add(LayoutProperties.LayoutNode.UsageInGame.Member);
                usageInLayoutToolTree.Add(LayoutProperties.LayoutNode.UsageInGame.CastDictionary);
                usageInLayoutToolTree.Add(LayoutProperties.LayoutNode.UsageInGame.ItemDictionary);
                usageInLayoutToolTree.Add(LayoutProperties.LayoutNode.UsageInGame.SkillDictionary);
                usageInLayoutToolTree.Add(LayoutProperties.LayoutNode.UsageInGame.Map);
                usageInLayoutToolTree.Add(LayoutProperties.LayoutNode.UsageInGame.SaveSelect);
                usageInLayoutToolTree.Add(LayoutProperties.LayoutNode.UsageInGame.SaveAsk);
                usageInLayoutToolTree.Add(LayoutProperties.LayoutNode.UsageInGame.Config);
                usageInLayoutToolTree.Add(LayoutProperties.LayoutNode.UsageInGame.Exit);
                usageInLayoutToolTree.Add(LayoutProperties.LayoutNode.UsageInGame.Message);
                usageInLayoutToolTree.Add(LayoutProperties.LayoutNode.UsageInGame.Dialogue);
                usageInLayoutToolTree.Add(LayoutProperties.LayoutNode.UsageInGame.Telop);
                usageInLayoutToolTree.Add(LayoutProperties.LayoutNode.UsageInGame.Toast);
                usageInLayoutToolTree.Add(LayoutProperties.LayoutNode.UsageInGame.Choice);
                usageInLayoutToolTree.Add(LayoutProperties.LayoutNode.UsageInGame.InputString);
                usageInLayoutToolTree.Add(LayoutProperties.LayoutNode.UsageInGame.ShopSelect);
                usageInLayoutToolTree.Add(LayoutProperties.LayoutNode.UsageInGame.ShopBuy);
                usageInLayoutToolTree.Add(LayoutProperties.LayoutNode.UsageInGame.ShopBuyQuantity);
                usageInLayoutToolTree.Add(LayoutProperties.LayoutNode.UsageInGame.ShopSell);
                usageInLayoutToolTree.Add(LayoutProperties.LayoutNode.UsageInGame.ShopSellQuantity);
                usageInLayoutToolTree.Add(LayoutProperties.LayoutNode.UsageInGame.ItemTrash);
                usageInLayoutToolTree.Add(LayoutProperties.LayoutNode.UsageInGame.ItemTrashAsk);
                usageInLayoutToolTree.Add(LayoutProperties.LayoutNode.UsageInGame.Inn);
                usageInLayoutToolTree.Add(LayoutProperties.LayoutNode.UsageInGame.ItemEnhance);
                usageInLayoutToolTree.Add(LayoutProperties.LayoutNode.UsageInGame.BattleMessage);
                usageInLayoutToolTree.Add(LayoutProperties.LayoutNode.UsageInGame.BattleStatus);
                usageInLayoutToolTree.Add(LayoutProperties.LayoutNode.UsageInGame.BattleSkill);
                usageInLayoutToolTree.Add(LayoutProperties.LayoutNode.UsageInGame.BattleItem);
                usageInLayoutToolTree.Add(LayoutProperties.LayoutNode.UsageInGame.BattleCommand);
                usageInLayoutToolTree.Add(LayoutProperties.LayoutNode.UsageInGame.BattleResult);
                usageInLayoutToolTree.Add(LayoutProperties.LayoutNode.UsageInGame.BackLog);
                usageInLayoutToolTree.Add(LayoutProperties.LayoutNode.UsageInGame.InputBinding);
                usageInLayoutToolTree.Add(LayoutProperties.LayoutNode.UsageInGame.InputBindingDecide);
                return usageInLayoutToolTree;
            }
        }

        /// <summary>
        /// Merges a system layout set into this one. Each empty screen GUID is copied from the
        /// system set, and the system node list is replaced by the system set's nodes. User nodes
        /// that share a system node's Guid are dropped, and tree wrappers are repointed. Then each
        /// usage receives a flagged node, and the title BGM and BGS move from game settings onto
        /// the title layouts.
        /// </summary>
        public bool LoadFromSystem(Catalog catalog, LayoutProperties systemLayoutProperties, Vector2XNA screenResolution)
        {
            var ret = false;
            if (this.MainMenuGuid == Guid.Empty)
            {
                this.MainMenuGuid = systemLayoutProperties.MainMenuGuid;
            }
            if (this.MapNameGuid == Guid.Empty)
            {
                this.MapNameGuid = systemLayoutProperties.MapNameGuid;
            }
            if (this.TitleGuid == Guid.Empty)
            {
                this.TitleGuid = systemLayoutProperties.TitleGuid;
            }
            if (this.LoadingGuid == Guid.Empty)
            {
                this.LoadingGuid = systemLayoutProperties.LoadingGuid;
            }
            if (this.ScoreBoardGuid == System.Guid.Empty)
            {
                this.ScoreBoardGuid = systemLayoutProperties.ScoreBoardGuid;
            }
            if (this.GameOverGuid == System.Guid.Empty)
            {
                this.GameOverGuid = systemLayoutProperties.GameOverGuid;
            }
            // AddRange stores the same node objects that systemLayoutProperties holds. The flag,
            // type and tag changes in the loop below therefore show up in that instance as well.
            this.SystemLayoutNodes.Clear();
            this.SystemLayoutNodes.AddRange(systemLayoutProperties.AllLayoutNodes);

            foreach (LayoutNode systemLayoutNode in this.SystemLayoutNodes)
            {
                systemLayoutNode.UseInGame = false;
                systemLayoutNode.NodeType = LayoutNode.NodeTypes.SystemResource;
                systemLayoutNode.Tag = LayoutNode.TAB_SYSTEM_SCREEN_TAG;

                // A user node with the same Guid as a system node is removed, which leaves that id
                // only on the system node. ReplaceInTree then repoints any wrapper with that Guid
                // to the system node, including a wrapper that held the removed user node.
                var layoutNodes = this.UserLayoutNodes.Where(x => x.Guid == systemLayoutNode.Guid).ToList();
                foreach (var layoutNode in layoutNodes)
                {
                    this.UserLayoutNodes.Remove(layoutNode);
                }
                ReplaceInTree(systemLayoutNode);
            }

            // Runs over every enum value except None, so Invalid is included. A usage with no
            // layouts, or with a layout already flagged, is skipped; otherwise the first system
            // node for it is flagged. For example, if MainMenu has one system and one user layout
            // and neither is flagged, the system one becomes UseInGame; if only user layouts
            // exist, nothing changes.
            foreach (LayoutNode.UsageInGame usage in Enum.GetValues(typeof(LayoutNode.UsageInGame)))
            {
                if (usage != LayoutNode.UsageInGame.None)
                {
                    var layouts = FindAllLayoutsWithUsage(usage);
                    if (layouts.Count == 0)
                        continue;

                    //使用中のレイアウトがなければシステムのものを使用中にする
                    if ((from x in layouts where (x.UseInGame == true) select x).Any())
                    {
                        continue;
                    }
                    var systemLayouts = this.SystemLayoutNodes.Where(x => x.Usage == usage).ToList();
                    if (systemLayouts.Count > 0)
                    {
                        systemLayouts[0].UseInGame = true;
                    }
                }
            }

            // 2017/05/08 Actionlistの中身が空だと反応しないのでBGMを登録しておく

            var layoutTitle = this.AllLayoutNodes.Where(x => x.Usage == LayoutNode.UsageInGame.Title).ToList();

            // The title BGM and BGS GUIDs from game settings are resolved to catalog items. Each
            // title layout with an empty BGM or BGS receives that item's guId, and the settings
            // field is then cleared, so a second call has nothing left to move. If a lookup
            // returns null, that settings field and the layouts stay as they were.
            RomItem loadedBGM = catalog.getItemFromGuid(catalog.getGameSettings().BGMTitle);
            RomItem loadedBGS = catalog.getItemFromGuid(catalog.getGameSettings().BGSTitle);
            foreach (var bg in layoutTitle)
            {
                if (loadedBGM != null && bg.BGM == System.Guid.Empty)
                {
                    bg.BGM = loadedBGM.guId;
                }
                if (loadedBGS != null && bg.BGS == System.Guid.Empty)
                {
                    bg.BGS = loadedBGS.guId;
                }
            }
            // ゲーム設定側の BGM BGS は不要になるので無効。
            if (loadedBGM != null)
            {
                catalog.getGameSettings().BGMTitle = System.Guid.Empty;
            }
            if (loadedBGS != null)
            {
                catalog.getGameSettings().BGSTitle = System.Guid.Empty;
            }

            return ret;
        }

        /// <summary>
        /// Does nothing when no root exists for the node's Usage. Otherwise the first wrapper under
        /// that root with the same Guid has the node swapped in. With no match, a new wrapper is
        /// added directly under the root, not inside any subfolder.
        /// </summary>
        private void ReplaceInTree(LayoutNode node)
        {
            if (!dicRootFolder.ContainsKey(node.Usage))
                return;

            var root = dicRootFolder[node.Usage];
            var item = root.AllItems(true).FirstOrDefault(x => (x as LayoutNodeWrapper)?.guId == node.Guid);
            if (item is LayoutNodeWrapper wrapper)
            {
                wrapper.Replace(node);
            }
            else
            {
                AddToTree(root, node);
            }
        }

        /// <summary>
        /// Appends a new wrapper for the node to the given folder and returns that wrapper.
        /// </summary>
        public LayoutNodeWrapper AddToTree(Folder root, LayoutNode node)
        {
            var wrapper = new LayoutNodeWrapper(node);
            root.AddChild(wrapper, false);
            return wrapper;
        }

        /// <summary>
        /// First builds a map from name to usName covering every menu item, at any depth, in the
        /// system set; the first usName seen for each name is kept. Then every item in this set
        /// whose usName is null or empty takes the mapped value for its name. For example, a user
        /// item named Title with no usName gets the usName of the first system item named Title.
        /// </summary>
        public void LoadLocalizeTextFromSystem(LayoutProperties systemLayoutProperties)
        {
            Dictionary<string, string> usNames = new Dictionary<string, string>();

            //システムレイアウトを走査 名前 -> 翻訳名 の辞書を作る
            foreach (var node in systemLayoutProperties.AllLayoutNodes)
            {
                foreach (var item in node.MenuSettings.items)
                {
                    LoadSystemMenuItemName(item, usNames);
                }
            }

            //ユーザーレイアウトを走査 翻訳名がなければシステムから作る
            foreach (var node in this.AllLayoutNodes)
            {
                foreach (var item in node.MenuSettings.items)
                {
                    ChangeMenuItemUsName(item, usNames);
                }
            }
        }

        /// <summary>
        /// Goes through every top-level menu item of every node, and ConvertRenderPanel2ImageOrText
        /// then follows each item's sub items recursively.
        /// </summary>
        public void ConvertRenderPanel2ImageOrText()
        {
            foreach (var node in this.AllLayoutNodes)
            {
                foreach (var item in node.MenuSettings.items)
                {
                    ConvertRenderPanel2ImageOrText(item);
                }
            }
        }

        /// <summary>
        /// A RENDER_PANEL item with a non-empty image GUID becomes IMAGE_PANEL, and any other
        /// RENDER_PANEL item becomes TEXT_PANEL. The RenderPanel text in its name is replaced to
        /// match, so RenderPanel3 becomes ImagePanel3 or TextPanel3. Sub items are visited whatever
        /// the parent's type.
        /// </summary>
        private void ConvertRenderPanel2ImageOrText(MenuSettings.MenuItem menuItem)
        {
            if (menuItem.layoutType == MenuSettings.MenuItem.LayoutType.RENDER_PANEL)
            {
                if (menuItem.image != System.Guid.Empty)
                {
                    menuItem.layoutType = MenuSettings.MenuItem.LayoutType.IMAGE_PANEL;
                    menuItem.name = menuItem.name.Replace("RenderPanel", "ImagePanel");
                    menuItem.usName = menuItem.name.Replace("RenderPanel", "ImagePanel");
                }
                else
                {
                    menuItem.layoutType = MenuSettings.MenuItem.LayoutType.TEXT_PANEL;
                    menuItem.name = menuItem.name.Replace("RenderPanel", "TextPanel");
                    menuItem.usName = menuItem.name.Replace("RenderPanel", "TextPanel");
                }
            }

            foreach (var item in menuItem.subItems)
            {
                ConvertRenderPanel2ImageOrText(item);
            }
        }

        /// <summary>
        /// Walks depth-first, and the first occurrence of a name wins. A later item with the same
        /// name but a different usName does not change the map.
        /// </summary>
        private void LoadSystemMenuItemName(MenuSettings.MenuItem menuItem, Dictionary<string, string> usNames)
        {
            var name = menuItem.name;
            var usName = menuItem.usName;
            if (!usNames.ContainsKey(name))
            {
                usNames.Add(name, usName);
            }
            foreach (var item in menuItem.subItems)
            {
                LoadSystemMenuItemName(item, usNames);
            }
        }

        /// <summary>
        /// Only fills a null or empty usName and never overwrites an existing one. It then recurses
        /// into every sub item.
        /// </summary>
        private void ChangeMenuItemUsName(MenuSettings.MenuItem menuItem, Dictionary<string, string> usNames)
        {
            var name = menuItem.name;
            if(string.IsNullOrEmpty(menuItem.usName) && usNames.ContainsKey(name))
            {
                menuItem.usName = usNames[name];
            }
            foreach (var item in menuItem.subItems)
            {
                ChangeMenuItemUsName(item, usNames);
            }
        }

        /// <summary>
        /// ゲームで使うメニュー設定かどうかを返す
        /// </summary>
        /// <param name="usageIngame"></param>
        /// <returns></returns>
        public static bool EnabledUsage(Rom.LayoutProperties.LayoutNode.UsageInGame usageIngame)
        {
            // Only None is rejected. Invalid and every other value return true.
            if (usageIngame == Rom.LayoutProperties.LayoutNode.UsageInGame.None)
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// レイアウトを解像度に合わせて再生成する
        /// </summary>
        /// <param name="resolustion">解像度</param>
        public void CreateLayoutNodeWithResolution(Vector2XNA resolustion, bool changePosition, bool changeSize, bool verticalScaling, bool systemOnly)
        {
            // Rebuilds layouts for a new resolution. System nodes are replaced by converted copies
            // that keep the original Guid and MenuSettings guId, so their tree wrappers are
            // repointed in place. Unless systemOnly is set, each user node also gets a converted
            // copy with a new Guid and a resolution-suffixed name, added beside the original.
            // Script GUID attributes and the in-game flag move to that copy.
            List<LayoutNode> tempLayouts = new List<LayoutNode>();

            // システム レイアウトを解像度に合わせて生成
            var conversions = new Dictionary<Guid, LayoutNode>();
            // The script list is fetched once and scanned again for each user node below.
            var rootScripts = Catalog.sInstance.getFilteredItemList<Script>();

            foreach (var node in this.SystemLayoutNodes)
            {
                LayoutNode newNode = new LayoutNode(node);
                // The copy constructor assigned a new Guid, so the original one is restored here.
                // ReplaceInTree then finds the existing wrapper and swaps the copy into it.
                newNode.Guid = node.Guid;
                newNode.MenuSettings.guId = node.MenuSettings.guId;
                newNode.ScreenResolution = resolustion;
                newNode.UseInGame = node.UseInGame;
                newNode.NodeType = LayoutNode.NodeTypes.SystemResource;
                newNode.Tag = LayoutNode.TAB_SYSTEM_SCREEN_TAG;
                newNode.MenuSettings.ConvertItemParametersWithResolution(resolustion, changePosition, changeSize, verticalScaling);
                newNode.Name = node.Name;
                // Selection moves to the copy and is cleared on the old node, so at most one of
                // the two stays selected.
                if(node.Selected)
                {
                    node.Selected = false;
                    newNode.Selected = true;
                }

                tempLayouts.Add(newNode);
                // Keyed by the old node's MenuSettings guId. If two nodes share one guId, the
                // first converted node keeps the entry.
                if (!conversions.ContainsKey(node.MenuSettings.guId))
                {
                    conversions.Add(node.MenuSettings.guId, newNode);
                }
                ReplaceInTree(newNode);
            }
            // The system list is rebuilt from the copies alone. The user list below only receives
            // additions, so the original user nodes stay in it.
            this.SystemLayoutNodes.Clear();
            this.SystemLayoutNodes.AddRange(tempLayouts);
            tempLayouts.Clear();

            if(systemOnly)
            {
                return;
            }
            foreach (var node in this.UserLayoutNodes)
            {
                LayoutNode newNode = new LayoutNode(node);
                // The in-game flag moves from the original to the copy. After conversion, the
                // new-resolution layout is the one in use for that usage.
                newNode.UseInGame = false;
                if (node.UseInGame == true)
                {
                    newNode.UseInGame = true;
                    node.UseInGame = false;
                }
                newNode.ScreenResolution = resolustion;
                newNode.NodeType = LayoutNode.NodeTypes.UserResource;
                newNode.MenuSettings.ConvertItemParametersWithResolution(resolustion, changePosition, changeSize, verticalScaling);
                // Names chosen earlier in this call are passed in, so the CreateNewName path can
                // avoid them as well as the stored names.
                newNode.Name = GetLayoutNameWithResolution(node, resolustion, tempLayouts);
                newNode.PreviewScale = LayoutNode.DEFAULT_PREVIEW_SCALE;
                newNode.PreviewOffset = Vector2XNA.Zero;
				if (node.Selected)
				{
					node.Selected = false;
					newNode.Selected = true;
				}

				tempLayouts.Add(newNode);
                if (!conversions.ContainsKey(node.MenuSettings.guId))
                {
                    conversions.Add(node.MenuSettings.guId, newNode);
                }
                // Every GuidAttr in every script command that points at the old user node is
                // redirected to the copy's new Guid.
                foreach(var rootScriptItem in rootScripts)
                {
                    if(rootScriptItem is Script rootScriptW)
                    {
                        foreach(var cmd in rootScriptW.commands)
                        {
                            foreach(var attr in cmd.attrList)
                            {
                                if(attr is Script.GuidAttr guidAttr && guidAttr.value == node.Guid)
                                {
                                    guidAttr.value = newNode.Guid;
                                }
                            }
                        }
                    }
                }
                // The copy has a new Guid, so ReplaceInTree finds no matching wrapper and adds a
                // new one under the usage root. The tree then holds both the original and the
                // copy.
                ReplaceInTree(newNode);
            }
            this.UserLayoutNodes.AddRange(tempLayouts);
            // Runs only after both lists are rebuilt, so each converted MenuSettings is handed the
            // full conversions map of old MenuSettings guId to new node.
            foreach (var node in conversions.Values)
            {
                node.MenuSettings.ChangeOpenMenuGuid2ConvaertLayout(conversions);
            }
            tempLayouts.Clear();
        }

        /// <summary>
        /// 解像度に合わせたレイアウト名を返す
        /// </summary>
        /// <param name="layoutNode"></param>
        /// <returns></returns>
        private string GetLayoutNameWithResolution(LayoutNode layoutNode, Vector2XNA resolution, List<LayoutNode> addedLayoutNodes)
        {
            // A name counts as carrying a resolution if any underscore-separated token contains x
            // and is all digits once x is removed, such as 640x480. A token that is just x also
            // passes, because All on an empty string is true. Without such a token, the resolution
            // is simply appended: Menu at 1280 by 720 becomes Menu_1280x720.
            string layoutName = layoutNode.Name;

            // 解像度表記を編集
            string[] names = layoutName.Split('_');
            // 「x」が含まれていて解像度表記が出来ているならそちらを上書き
            bool isResolution = false;
            foreach (var name in names)
            {
                if (name.Contains('x'))
                {
                    if (name.Replace("x", "").All(c => char.IsDigit(c)))
                    {
                        isResolution = true;
                        break;
                    }
                }
            }

            if (!isResolution)
            {
                return layoutNode.Name + "_" + resolution.X.ToString() + "x" + resolution.Y.ToString();
            }

            if (names.Length > 0)
            {
                // 末尾が数字ならその数を書き換える
                string last = names.Last();
                // A trailing all-digit token is incremented in place, so Menu_640x480_2 becomes
                // Menu_640x480_3. This branch neither checks existing names nor changes the
                // resolution text. A digit run too large for int makes int.Parse throw
                // OverflowException.
                if (last.Length > 0 && last.All(c => char.IsDigit(c)))
                {
                    int no = int.Parse(last) + 1;
                    return layoutName.Remove(layoutName.Length - last.Length) + no.ToString();
                }
                // 新しく命名
                string newName = "";
                // Otherwise the last token is dropped, unless it is the only one, and the new
                // resolution is appended. Menu_640x480 becomes Menu_1280x720, while
                // Old_640x480_Big becomes Old_640x480_1280x720.
                var limit = names.Length;
                if (1 < limit)
                {
                    limit--;
                }
                for (int i = 0; i < limit; ++i)
                {
                    if (i > 0)
                    {
                        newName += "_";
                    }
                    newName += names[i];
                }

                newName = newName + "_" + resolution.X.ToString() + "x" + resolution.Y.ToString();

                // The candidate is made unique against the system names, the user names and the
                // names already produced in this call. For example, it becomes Menu_1280x720_1 if
                // Menu_1280x720 is taken.
                List<string> names1 = new List<string>();
                names1.AddRange(this.SystemLayoutNodes.ConvertAll<string>(delegate (LayoutNode x) { return x.Name; }));
                names1.AddRange(this.UserLayoutNodes.ConvertAll<string>(delegate (LayoutNode x) { return x.Name; }));
                names1.AddRange(addedLayoutNodes.ConvertAll<string>(delegate (LayoutNode x) { return x.Name; }));
                newName = LayoutProperties.CreateNewName(names1, newName);

                return newName;
            }
            return "";
        }

        // 新しいリソース名を作成する
        public static string CreateNewName(List<string> inNameList, string inPrefix, bool inAddNo = false)
        {
            // Offers the bare prefix first, when inAddNo is false and the prefix is not null, then
            // prefix_1, prefix_2 and so on, returning the first name not in the list. With A and
            // A_1 taken and prefix A, the result is A_2, and with inAddNo true the bare A is never
            // offered. A null prefix with inAddNo false yields _0 first, because string.Format
            // writes null as empty.
            for (int no = (inAddNo ? 1 : 0); no < int.MaxValue; no++)
            {
                string newName;
                if (inPrefix != null && no == 0)
                {
                    newName = inPrefix;
                }
                else
                {
                    newName = string.Format("{0}_{1}", inPrefix, no);
                }
                if (!inNameList.Contains(newName))
                {
                    return newName;
                }
            }
            return "NO NAME";
        }

        /// <summary>
        /// tree構造を返す
        /// </summary>
        /// <param name="usage"></param>
        /// <returns></returns>
        public Folder GetRootFolder(LayoutNode.UsageInGame usage)
        {
            // Creates and registers an empty root the first time a usage is requested. The result
            // is therefore never null, and the call can change dicRootFolder.
            if(!dicRootFolder.ContainsKey(usage))
            {
                var root = new Folder();
                dicRootFolder.Add(usage, root);
            }
            return dicRootFolder[usage];
        }

        public MenuSettings FindLayout(Guid layoutNodeGuid)
        {
            // Returns the MenuSettings of the first node with that Guid, searching system nodes
            // before user nodes, or null when nothing matches.
            return this.AllLayoutNodes.FirstOrDefault(x => x.Guid == layoutNodeGuid)?.MenuSettings;
        }

        public Dictionary<Guid, LayoutNode> GetLayoutDictionary(LayoutNode.UsageInGame usage)
        {
            var allNodes = FindAllLayoutsWithUsage(usage);
            // ToDictionary throws on duplicate keys, so duplicate Guids are resolved first: in
            // each group, the first node keeps its Guid and every other node gets a new one. The
            // change is made on the nodes themselves and stays after the call. For example, three
            // nodes sharing one Guid end up as one with the original value and two with fresh
            // values.
            foreach (var sameGuid in
                    from x in allNodes
                    group x by x.Guid
                    into g
                    where g.Count() > 1
                    select g)
            {
                // 両方とも同じGuidで作ってしまっているケース
                foreach (var node in sameGuid.Skip(1))
                {
                    node.Guid = Guid.NewGuid(); // もう片方のGuidを書き換える
                }
            }
            return allNodes.ToDictionary(x => x.Guid);
        }
    }
}
