namespace SharpZalvabexGfx
{
    /// <summary>
    /// テスト用クラス
    /// </summary>
    public class GfxTest
    {
        /// <summary>
        /// ロードテスト用のパーティクルリソースを登録する
        /// </summary>
        /// <param name="path">バイナリパーティクルパス</param>
        public static void addParticleResourceForLoadTest(string path)
        {
        }
    }
}
