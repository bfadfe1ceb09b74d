using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Mellero.Common.Rom;


namespace Mellero.Common.Plugin
{
    /// <summary>
    /// プラグインdefベースクラス
    /// </summary>
    public class PluginDef
    {
        /// <summary>
        /// PluginManager picks plugins for each editor location by comparing with these values.
        /// </summary>
        public enum PluginType
        {
            /// <summary>
            /// プラグインタイプ無し
            /// </summary>
            NONE,

            /// <summary>
            /// エクスポーター
            /// </summary>
            EXPORTER,

            /// <summary>
            /// DBから起動する小ツール
            /// </summary>
            MINITOOL,

            /// <summary>
            /// DB横に並ぶメインツール
            /// </summary>
            TOOL,

            /// <summary>
            /// DB設定画面内の拡張プラグイン
            /// </summary>
            DB_EXPAND,

            /// <summary>
            /// DBベースに追加する型
            /// </summary>
            DB_TYPE,

            /// <summary>
            /// インポーター
            /// </summary>
            IMPORTER,

            /// <summary>
            /// TestPlay時の挙動を変更する
            /// </summary>
            TESTPLAY,

            /// <summary>
            /// リソース編集
            /// </summary>
            RES_EDIT,
        }

        /// <summary>
        /// A plugin left at NONE is still loaded, but none of the type-specific getters in
        /// PluginManager return it.
        /// </summary>
        public virtual PluginType GetPluginType()
        {
            return PluginType.NONE;
        }

        public virtual string GetName() { return ""; }

        public virtual string GetDescription() { return ""; }

        /// <summary>
        /// 起動
        /// </summary>
        public virtual DialogResult ShowDialog(IWin32Window parent) { return DialogResult.None; }

        /// <summary>
        /// 起動
        /// </summary>
        /// <param name="inRoms">選択ロム</param>
        public virtual DialogResult ShowDialog(IWin32Window parent, RomItem[] inRoms) { return DialogResult.None; }

        /// <summary>
        /// プラグインのアイコン
        /// </summary>
        public virtual Image GetIcon()
        {
            return null;
        }

        /// <summary>
        /// プラグイン種別に合わせた表示位置に使われる情報
        /// </summary>
        public virtual Type GetRelativeType()
        {
            return null;
        }

        /// <summary>
        /// プラグイン個別の拡張ウインドウを作成
        /// </summary>
        public virtual UserControl CreateControl() { return null; }

        /// <summary>
        /// プラグイン個別の拡張ウインドウを作成。bool 指定可能
        /// </summary>
        public virtual UserControl CreateControl(bool isPreview) { return CreateControl(); }

        /// <summary>
        /// プラグインで固有な型の TypeGuid を返す
        /// </summary>
        /// <returns>グローバルGUID</returns>
        public virtual Guid GetTypeGuid()
        {
            // Guid.Empty means the plugin defines no type of its own.
            return Guid.Empty;
        }

        /// <summary>
        /// TestPlayが開始したときに呼ばれる
        /// </summary>
        public virtual void OnStartTestPlay(SBControl.SBEditorForm form)
        {

        }

        /// <summary>
        /// TestPlayが終了したときに呼ばれる
        /// </summary>
        public virtual void OnEndTestPlay()
        {

        }

        /// <summary>
        /// このプラグインが要求する外部 DLL のファイル名一覧を返す。
        /// ファイル名のみで、パスを含まない。
        /// </summary>
        public virtual string[] GetExternalDependencies()
        {
            // The default is null, not an empty array, so callers must handle null.
            return null;
        }

        /// <summary>
        /// プラグインのDLL
        /// </summary>
        public System.Reflection.Assembly asm;

        /// <summary>
        /// プラグインのパス
        /// </summary>
        public string path { get; internal set; }

        public Catalog catalog;
    }

    /// <summary>
    /// プラグイン編集パネルベースクラス
    /// </summary>
    public class PluginEditPanel : UserControl
    {
        /// <summary>
        /// パネル編集データの設定用。DB編集の時に呼び出す
        /// </summary>
        /// <param name="inRoms">編集するロムアイテム</param>
        public virtual void SetEditData(RomItem[] inRoms) { }

        /// <summary>
        /// パネルマネージャーから制御下にある時に呼ばれる
        /// </summary>
        public virtual void OnActive() { }

        /// <summary>
        /// プレビュー動作ではなく、 DBへの登録が指定された時に
        /// </summary>
        public virtual void OnDecideImport(List<RomItem> totalNewList) { }

        /// <summary>
        /// OKボタンの編集操作
        /// </summary>
        public Action<bool> SetOKButtonEnabled;
        
    }
}
