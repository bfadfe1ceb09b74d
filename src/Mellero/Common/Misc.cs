/*
 * Gathers static helpers for the game and editor: a running min/max tracker, integer rectangle
 * intersection and clamping, small vector and float-rectangle value types, experience and level
 * math over a list of thresholds, angle wrapping, a native UTF-8 string reader, a path comparison,
 * Live2D animation name lookup, and image size probing. The experience helpers chain together: a
 * list of cumulative thresholds gives a level, and a level plus experience gives the span of the
 * current level and the progress within it. The clamping overloads all go through
 * RectangleIntersect, and GetImageSize reads a PNG header directly, decoding the whole image only
 * for other formats.
 */
using SBControl;
using System;
using System.Collections.Generic;

namespace Mellero.Common
{
    public static class Misc
    {
        /// <summary>
        /// Tracks the smallest and largest of the values passed to Set; Min and Max hold default(T)
        /// until the first Set.
        /// </summary>
        public class MaxMin<T> where T : IComparable
        {
            /// <summary>
            /// True until a value has been set; it decides whether the next Set seeds both bounds
            /// or compares against them.
            /// </summary>
            bool isFirst = true;

            public T Min { get; private set;}
            public T Max { get; private set; }
            /// <summary>
            /// Returns the tracker to its unset state so the next Set seeds both bounds again.
            /// </summary>
            public void Reset()
            {
                Min = default(T);
                Max = default(T);
                isFirst = true;
            }
            /// <summary>
            /// Example: Set(5), Set(2), Set(9) gives Min 2 and Max 9; the first call copies its
            /// value into both bounds.
            /// </summary>
            public void Set(T val)
            {
                if (isFirst)
                {
                    Min = val;
                    Max = val;
                    isFirst = false;
                    return;
                }

                // Ties keep the incoming value, which matters only when equal values still differ
                // in identity.
                Max = Max.CompareTo(val) > 0 ? Max : val;
                Min = Min.CompareTo(val) < 0 ? Min : val;
            }
            public bool HasValue { get { return !isFirst; } }

            /// <summary>
            /// Value equality: two trackers match when both bounds and the set state agree, so two
            /// unset trackers are equal, and two nulls are equal by the reference check.
            /// </summary>
            public static bool operator ==(MaxMin<T> a, MaxMin<T> b)
            {
                if (ReferenceEquals(a, b)) { return true; }
                if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
                {
                    return false;
                }

                if (EqualityComparer<T>.Default.Equals(a.Min, b.Min)
                    && EqualityComparer<T>.Default.Equals(a.Max, b.Max)
                    && a.isFirst == b.isFirst)
                {
                    return true;
                }

                return false;
            }
            public static bool operator !=(MaxMin<T> a, MaxMin<T> b)
            {
                return !(a == b);
            }
            public override bool Equals(object obj)
            {
                var d = obj as MaxMin<T>;
                if ((object)d == null) { return false; }

                return (this == d);
            }
            /// <summary>
            /// Combines Max, Min and the set state so trackers equal under == hash alike.
            /// </summary>
            public override int GetHashCode()
            {
                return (Max.GetHashCode() * 31 ^ Min.GetHashCode())* 31 ^ isFirst.GetHashCode();
            }
        }

        /// <summary>
        /// 矩形
        /// </summary>
        /// <param name="src">矩形1</param>
        /// <param name="dst">矩形2</param>
        /// <returns>交差部分形</returns>
        public static Microsoft.Xna.Framework.Rectangle RectangleIntersect( Microsoft.Xna.Framework.Rectangle src, Microsoft.Xna.Framework.Rectangle dst )
        {
            // The overlap runs from the larger left and top edges to the smaller right and bottom
            // edges. Example: (0,0,10,10) with (5,5,10,10) gives l=5, r=10, t=5, b=10, so
            // (5,5,5,5).
            var l = Math.Max( src.X, dst.X );
            var r = Math.Min( src.X + src.Width, dst.X + dst.Width );
            var t = Math.Max( src.Y, dst.Y );
            var b = Math.Min( src.Y + src.Height, dst.Y + dst.Height );

            // Only a negative span counts as no overlap; edges that just touch, such as r equal to
            // l, return a zero-width rectangle at that position instead of Empty.
            if( r < l || b < t )
                return Microsoft.Xna.Framework.Rectangle.Empty;

            return new Microsoft.Xna.Framework.Rectangle( l, t, r - l, b - t );
        }

        /// <summary>
        /// 矩形クランプ
        /// </summary>
        /// <param name="tw">テクスチャ幅（キャンバスサイズ）</param>
        /// <param name="th">テクスチャ高さ（キャンバスサイズ）</param>
        /// <param name="rect">設定サイズ</param>
        /// <returns>クランプ後サイズ</returns>
        public static Microsoft.Xna.Framework.Rectangle ClampRectangle( int tw, int th, Microsoft.Xna.Framework.Rectangle rect )
        {
            // Clamps by intersecting with the canvas (0,0,tw,th). Example: (-4,2,10,10) on a 8x8
            // canvas gives (0,2,6,6).
            return RectangleIntersect( rect, new Microsoft.Xna.Framework.Rectangle( 0, 0, tw, th ) );
        }
        /// <summary>
        /// 矩形クランプ
        /// </summary>
        /// <param name="tw">テクスチャ幅（キャンバスサイズ）</param>
        /// <param name="th">テクスチャ高さ（キャンバスサイズ）</param>
        /// <param name="x">設定矩形の左上座標x</param>
        /// <param name="y">設定矩形の左上座標x y</param>
        /// <param name="w">設定矩形の幅</param>
        /// <param name="h">設定矩形の高さ</param>
        /// <returns>クランプ後矩形</returns>
        public static Microsoft.Xna.Framework.Rectangle ClampRectangle( int tw, int th, int x, int y, int w, int h )
        {
            // Same clamp as the rectangle overload, built from separate coordinates.
            return RectangleIntersect( new Microsoft.Xna.Framework.Rectangle( x, y, w, h ), new Microsoft.Xna.Framework.Rectangle( 0, 0, tw, th ) );
        }

        /// <summary>
        /// 矩形クランプ
        /// </summary>
        /// <param name="tw">テクスチャ幅（キャンバスサイズ）</param>
        /// <param name="th">テクスチャ高さ（キャンバスサイズ）</param>
        /// <param name="x">矩形左上座標x</param>
        /// <param name="y">矩形左上座標y</param>
        /// <param name="w">矩形幅</param>
        /// <param name="h">矩形高さ</param>
        /// <returns>クランプ後矩形</returns>
        public static bool ClampRectangle( int tw, int th, ref int x, ref int y, ref int w, ref int h )
        {
            var rct = RectangleIntersect( new Microsoft.Xna.Framework.Rectangle( x, y, w, h ), new Microsoft.Xna.Framework.Rectangle( 0, 0, tw, th ) );
            // XNA's IsEmpty is true only when all four fields are zero, so a zero-size result away
            // from the origin still takes the true branch with a zero width or height.
            if( rct.IsEmpty ) {
                x = 0; y = 0; w = 0; h = 0;
                return false;
            }
            else {
                x = rct.X; y = rct.Y; w = rct.Width; h = rct.Height;
                return true;
            }
        }


        /// <summary>
        /// 矩形が正の面積を持っているかどうかを返す
        /// </summary>
        /// <param name="rect">判定したい矩形</param>
        /// <returns>正の面積を持っているかどうか</returns>
        public static bool HasArea( Microsoft.Xna.Framework.Rectangle rect )
        {
            // Use this rather than IsEmpty when a zero-width or zero-height rectangle must count
            // as having no area.
            return rect.Width > 0 && rect.Height > 0;
        }

        /// <summary>
        /// Integer 3D vector with component-wise arithmetic and value equality over X, Y and Z.
        /// </summary>
        public struct Vector3Int : IEquatable<Vector3Int>
        {
            public int X;
            public int Y;
            public int Z;

            public Vector3Int( int X, int Y, int Z )
            {
                this.X = X;
                this.Y = Y;
                this.Z = Z;
            }

            public static Vector3Int operator +( Vector3Int a, Vector3Int b )
            {
                return new Vector3Int( a.X + b.X, a.Y + b.Y, a.Z + b.Z );
            }
            public static Vector3Int operator -( Vector3Int a, Vector3Int b )
            {
                return new Vector3Int( a.X - b.X, a.Y - b.Y, a.Z - b.Z );
            }
            public static Vector3Int operator -( Vector3Int v )
            {
                return new Vector3Int( -v.X, -v.Y, -v.Z );
            }
            public static Vector3Int operator *( Vector3Int v, int scalar )
            {
                return new Vector3Int( v.X * scalar, v.Y * scalar, v.Z * scalar );
            }
            public static Vector3Int operator *( int scalar, Vector3Int v )
            {
                return v * scalar;
            }
            /// <summary>
            /// Each component uses integer division, which truncates toward zero: (7,-7,3)/2 gives
            /// (3,-3,1); a zero divisor throws DivideByZeroException.
            /// </summary>
            public static Vector3Int operator /( Vector3Int v, int divisor )
            {
                return new Vector3Int( v.X / divisor, v.Y / divisor, v.Z / divisor );
            }

            public static readonly Vector3Int Zero = new Vector3Int( 0, 0, 0 );
            public static readonly Vector3Int One = new Vector3Int( 1, 1, 1 );


            #region IEquatable<Vector3Int> メンバ

            /// <summary>
            /// IEquatable<Vector3Int>.Equals
            /// </summary>
            /// <param name="other">比較したいオブジェクト</param>
            /// <returns>等値判定結果</returns>
            public bool Equals( Vector3Int other )
            {
                return X == other.X && Y == other.Y && Z == other.Z;
            }

            public override bool Equals( object obj )
            {
                if( !( obj is Vector3Int ) )
                    return false;
                return Equals( ( Vector3Int ) obj );
            }
            public static bool operator ==( Vector3Int a, Vector3Int b )
            {
                return a.Equals( b );
            }
            public static bool operator !=( Vector3Int a, Vector3Int b )
            {
                return !a.Equals( b );
            }
            /// <summary>
            /// Mixes the components with a multiply-by-31 and xor so vectors equal under Equals
            /// always hash alike.
            /// </summary>
            public override int GetHashCode()
            {
                return ( X * 31 ^ Y ) * 31 ^ Z;
            }
            #endregion
            #region override
            public override string ToString()
            {
                return string.Format( "({0}, {1}, {2})", X, Y, Z );
            }
            #endregion
        }

        /// <summary>
        /// Float rectangle with derived edges; Right and Bottom are X plus Width and Y plus Height,
        /// so negative sizes put them left of or above the origin.
        /// </summary>
        public struct RectangleF : IEquatable<RectangleF>
        {
            public float X;
            public float Y;
            public float Width;
            public float Height;

            public float Left { get { return X; } }
            public float Top { get { return Y; } }
            public float Right { get { return X + Width; } }
            public float Bottom { get { return Y + Height; } }

            public RectangleF( float x, float y, float width, float height )
            {
                X = x;
                Y = y;
                Width = width;
                Height = height;
            }

            /// <summary>
            /// Compares the four floats exactly, with no tolerance, so values differing only by
            /// rounding are unequal.
            /// </summary>
            public bool Equals( RectangleF other )
            {
                return X == other.X && Y == other.Y && Width == other.Width && Height == other.Height;
            }

            public override bool Equals( object obj )
            {
                if( !( obj is RectangleF ) )
                    return false;
                return Equals( ( RectangleF ) obj );
            }

            public static bool operator ==( RectangleF a, RectangleF b )
            {
                return a.Equals( b );
            }

            public static bool operator !=( RectangleF a, RectangleF b )
            {
                return !a.Equals( b );
            }

            public override int GetHashCode()
            {
                return ( ( X.GetHashCode() * 31 ^ Y.GetHashCode() ) * 31 ^ Width.GetHashCode() ) * 31 ^ Height.GetHashCode();
            }

            public static readonly RectangleF Empty = new RectangleF( 0, 0, 0, 0 );

            /// <summary>
            /// Lets an XNA integer rectangle be used wherever a RectangleF is expected, with no
            /// explicit cast.
            /// </summary>
            public static implicit operator RectangleF( Microsoft.Xna.Framework.Rectangle r )
            {
                return new RectangleF( r.X, r.Y, r.Width, r.Height );
            }

            public override string ToString()
            {
                return string.Format( "{{X={0},Y={1},Width={2},Height={3}}}", new object[] { X, Y, Width, Height } );
            }
        }

        /// <summary>
        /// Result of GetExpInfo: the threshold bounds of the current level and the progress within
        /// it, all zero by default.
        /// </summary>
        public class ExpInfo
        {
            /// <summary>
            /// Cumulative experience at which the current level starts and the next one begins; a
            /// bound with no entry in the list stays 0.
            /// </summary>
            public int currentLevelBaseExp = 0;
            public int nextLevelBaseExp = 0;

            /// <summary>
            /// Experience earned inside the current level, clamped to between 0 and
            /// currentLevelMaxExp, and the width of the level's span.
            /// </summary>
            public int currentLevelExp = 0;
            public int currentLevelMaxExp = 0;
            /// <summary>
            /// Never negative: at or past the span's end it reports 0.
            /// </summary>
            public int currentLevelRemainingExp { get { return Math.Max( currentLevelMaxExp - currentLevelExp, 0 ); } }
        }

        /// <summary>レベルリストからexp値に対応したレベルを取得する</summary>
        /// <param name="expList">レベルリスト</param>
        /// <param name="exp">exp値</param>
        /// <returns></returns>
        public static int GetExpLevel( List<int> expList, int exp )
        {
            // A null or empty list puts everyone at level 1. Example with [10,30,60]: exp 5 gives
            // 1, 35 gives 3, and 60 or more gives 4, one past the list's length.
            if( expList == null || expList.Count == 0 )
            {
                return 1;
            }
            else if( exp >= expList[expList.Count - 1] )
            {
                return expList.Count + 1;
            }
            // Returns one plus the index of the first threshold above exp, so entry i is the
            // experience needed to reach level i+2.
            for( int i = 0; i < expList.Count; i++ )
            {
                if( exp < expList[i] )
                {
                    return i + 1;
                }
            }

            return 1;
        }

        /// <summary>
        /// レベルリストを元に指定のリストのレベル情報を取得する
        /// </summary>
        /// <param name="expList">レベルリスト</param>
        /// <param name="exp">現在の経験値</param>
        /// <param name="level">現在のレベル</param>
        /// <returns>レベルリストを元に指定のリストのレベル情報</returns>
        public static ExpInfo GetExpInfo( List<int> expList, int exp, int level )
        {
            // A null list or a level below 1 gives null rather than an ExpInfo.
            if( expList == null )
            {
                return null;
            }

            if( level < 1 )
            {
                return null;
            }
            // Converted to zero-based so expList[level-1] is the current level's start and
            // expList[level] the next level's start.
            level -= 1;

            var expInfo = new ExpInfo();
            // Level 1 has no entry before it, so its start stays 0.
            if( IsValidIndex( expList, level - 1 ))
            {
                expInfo.currentLevelBaseExp = expList[level - 1];
            }

            if( IsValidIndex( expList, level ) )
            {
                expInfo.nextLevelBaseExp = expList[level];
            }

            // Example with [10,30,60], exp 35 at level 3: base 30, next 60, span 30, progress 5.
            // At level 4 there is no next entry, so next stays 0 and both span and progress become
            // 0.
            expInfo.currentLevelMaxExp = Math.Max( expInfo.nextLevelBaseExp - expInfo.currentLevelBaseExp, 0 );
            // Clamping keeps progress within the span even when exp and level disagree.
            expInfo.currentLevelExp = Clamp( exp - expInfo.currentLevelBaseExp, 0, expInfo.currentLevelMaxExp );

            return expInfo;
        }

        /// <summary>
        /// レベルリストと経験値を元にレベル情報を取得する
        /// </summary>
        /// <param name="expList">レベルリスト</param>
        /// <param name="exp">現在の経験値</param>
        /// <returns>レベルリストと経験値を元にレベル情報</returns>
        public static ExpInfo GetExpInfoByExp( List<int> expList, int exp )
        {
            // Derives the level from exp first, so the two inputs to GetExpInfo always agree.
            var lv = GetExpLevel( expList, exp );
            return GetExpInfo( expList, exp, lv );
        }

        /// <summary>
        /// レベルリストとレベルを元にレベル情報を取得する
        /// </summary>
        /// <param name="expList">レベルリスト</param>
        /// <param name="level">現在のレベル</param>
        /// <returns>レベルリストとレベルを元にレベル情報</returns>
        public static ExpInfo GetExpInfoByLevel( List<int> expList, int level )
        {
            int exp = 0;
            // Uses the start threshold of the given level as the experience, so progress is 0.
            // Example with [10,30,60] at level 3: exp = expList[1] = 30, giving base 30, span 30,
            // progress 0; level 1 uses exp 0.
            if( level > 0 && IsValidIndex( expList, level - 2 ) )
            {
                exp = expList[level - 2];
            }
            return GetExpInfo( expList, exp, level );
        }

        /// <summary>
        /// 主人公の経験値情報を取得する
        /// </summary>
        /// <param name="hero">主人公データ</param>
        /// <returns>主人公の経験値情報</returns>
        public static ExpInfo GetExpInfo( GameData.Hero hero )
        {
            if( hero == null )
            {
                return null;
            }

            // A hero whose rom is null passes a null list, so the result is null.
            return GetExpInfo( hero.rom?.levelUpExpList, hero.exp, hero.level );
        }

        /// <summary>
        /// 主人公の指定のレベルでの経験値情報を取得する
        /// </summary>
        /// <param name="hero">主人公データ</param>
        /// <returns>主人公の経験値情報</returns>
        public static ExpInfo GetExpInfo( GameData.Hero hero, int level )
        {
            if( hero == null )
            {
                return null;
            }

            // Uses the hero's current experience against the given level, so progress is clamped
            // to that level's span.
            return GetExpInfo( hero.rom?.levelUpExpList, hero.exp, level );
        }

        /// <summary>
        /// 冒険者の経験値情報を取得する
        /// </summary>
        /// <param name="castJob">冒険者データ</param>
        /// <returns>冒険者の経験値情報</returns>
        public static ExpInfo GetExpInfo( GameData.CastJob castJob )
        {
            if( castJob == null )
            {
                return null;
            }

            // Same as the hero overload, using the cast job's own threshold list, experience and
            // level.
            return GetExpInfo( castJob.rom?.levelUpExpList, castJob.exp, castJob.level );
        }

        /// <summary>
        /// 冒険者の指定のレベルでの経験値情報を取得する
        /// </summary>
        /// <param name="castJob">冒険者データ</param>
        /// <returns>冒険者の経験値情報</returns>
        public static ExpInfo GetExpInfo( GameData.CastJob castJob, int level )
        {
            if( castJob == null )
            {
                return null;
            }

            // A null rom passes a null list and gives null; experience is the cast job's current
            // value measured against the given level.
            return GetExpInfo( castJob.rom?.levelUpExpList, castJob.exp, level );
        }

        /// <summary>
        /// Returns null, not an exception, for a null collection or an index outside 0 to Count-1.
        /// </summary>
        public static string GetFlavorText( Rom.FlavorTexts flavorTexts, int index )
        {
            if( flavorTexts == null )
            {
                return null;
            }

            if( index < 0 || index >= flavorTexts.Count )
            {
                return null;
            }

            return flavorTexts[index];
        }

        /// <summary>
        /// 値をクランプする
        /// </summary>
        /// <typeparam name="T">値の型</typeparam>
        /// <param name="val">値</param>
        /// <param name="min">最小値</param>
        /// <param name="max">最大値</param>
        /// <returns>クランプされた値</returns>
        public static T Clamp<T>( T val, T min, T max ) where T : IComparable<T>
        {
            // The upper bound is applied before the lower, so when min exceeds max the result is
            // min.
            val = val.CompareTo( max ) > 0 ? max : val;
            val = val.CompareTo( min ) < 0 ? min : val;
            return val;
        }

        /// <summary>
        /// 配列のインデックスが有効かどうか
        /// </summary>
        /// <typeparam name="T">配列の型</typeparam>
        /// <param name="list">配列</param>
        /// <param name="index">インデックス</param>
        /// <returns>は配列のインデックスが有効かどうか</returns>
        public static bool IsValidIndex<T>( IReadOnlyList<T> list, int index )
        {
            // False for a null list, so callers can skip their own null check.
            return list != null && index >= 0 && index < list.Count;
        }

        /// <summary>
        /// 角度を[0, 360]にクランプする
        /// </summary>
        /// <param name="angle">角度</param>
        /// <returns>[0, 360]にクランプされた角度</returns>
        public static float ClampAngle360( float angle )
        {
            // C# % keeps the dividend's sign, so the first % can be negative; adding 360 and
            // taking % again lands in [0,360). Example: -30 gives 330, 720 gives 0.
            return ( angle % 360.0f + 360.0f ) % 360.0f;
        }

        /// <summary>
        /// 角度を[-180, 180]にクランプする
        /// </summary>
        /// <param name="angle">角度</param>
        /// <returns>[-180, 180]にクランプされた角度</returns>
        public static float ClampAngle180( float angle )
        {
            angle = ClampAngle360( angle );
            // Values above 180 wrap to negative; 180 itself stays 180. Example: 270 becomes -90.
            return ( angle > 180.0f ) ? angle - 360.0f : angle;
        }

        private static float CalcFitScale( int targetW, int targetH, int srcW, int srcH )
        {
            // Picks the smaller axis ratio so the source fits inside the target keeping its
            // aspect. Example: target 200x100 over source 400x100 gives min(0.5, 1.0) = 0.5.
            return Math.Min( targetW / (float)srcW, targetH / (float)srcH );
        }

        /// <summary>
        /// UTF8の文字列のポインタをstringに変換する
        /// </summary>
        /// <param name="ptr">UTF8文字列のポインタ</param>
        /// <returns>ポインタから取得した文字列</returns>
        public static string PtrToStringUtf8( IntPtr ptr )
        {
            if( ptr == IntPtr.Zero )
            {
                return string.Empty;
            }

            // Counts bytes up to the first zero byte, which is the terminator and is not copied.
            int len = 0;
            while( System.Runtime.InteropServices.Marshal.ReadByte( ptr, len ) != 0 )
            {
                ++len;
            }
            var buffer = new byte[len];
            System.Runtime.InteropServices.Marshal.Copy( ptr, buffer, 0, len );
            return System.Text.Encoding.UTF8.GetString( buffer );
        }

        /// <summary>
        /// 指定のパスが等しいか
        /// </summary>
        /// <param name="path1">比較するパス</param>
        /// <param name="path2">比較するパス</param>
        /// <returns>等しいか</returns>
        public static bool IsSamePath( string path1, string path2 )
        {
            var currentDir = System.IO.Directory.GetCurrentDirectory();
            try
            {
                // Relative paths are resolved against one fixed root so the result doesn't depend
                // on the current working directory; both paths are compared case-insensitively
                // after resolving.
                System.IO.Directory.SetCurrentDirectory( "C:\\" );
                return string.Equals( System.IO.Path.GetFullPath( path1 ), System.IO.Path.GetFullPath( path2 ), StringComparison.OrdinalIgnoreCase );
            }
            finally
            {
                // Restores the caller's working directory even when GetFullPath throws.
                System.IO.Directory.SetCurrentDirectory( currentDir );
            }
        }

        /// <summary>
        /// 指定のLive2Dモデルからアニメーション情報のリストを取得する
        /// </summary>
        /// <param name="live2d">Live2Dモデルデータ</param>
        /// <param name="motions">リストを取得するモーションリスト</param>
        /// <param name="expressions">リストを取得する表情リスト</param>
        public static void GetLive2DAnimationList( Common.Resource.Live2D live2d, out List<string> motions, out List<string> expressions )
        {
            if( live2d != null )
            {
                // The instance exists only to read the name lists and is disposed right after.
                using( var inst = new SharpZalvabexGfx.Live2DInstance( live2d, false ) )
                {
                    motions = inst.GetMotionNames();
                    expressions = inst.GetExpressionNames();
                }
            }
            else
            {
                // Without a model both outputs are empty lists, never null.
                motions = new List<string>();
                expressions = new List<string>();
            }
        }

        /// <summary>
        /// 画像のサイズ（画像をデコードすることによって取得する）を取得する
        /// </summary>
        /// <param name="path">画像ファイルパス</param>
        /// <param name="width">画像横幅</param>
        /// <param name="height">画像縦幅</param>
        /// <returns></returns>
        public static bool GetImageSizeDecoded( string path, out int width, out int height )
        {
            width = 0;
            height = 0;
            try
            {
                // Any failure while loading, whether missing file or unknown format, is swallowed
                // and reported as false with both sizes 0.
                using( var image = System.Drawing.Image.FromFile( path ) )
                {
                    width = image.Width;
                    height = image.Height;
                    return true;
                }
            }
            catch 
            {
            }
            return false;
        }

        /// <summary>
        /// 画像の横幅と縦幅を取得する
        /// </summary>
        /// <param name="path">画像ファイルパス</param>
        /// <param name="width">画像横幅</param>
        /// <param name="height">画像縦幅</param>
        /// <returns>取得の成功可否</returns>
        public static bool GetImageSize( string path, out int width, out int height )
        {
            width = 0;
            height = 0;
            // PNGは自前でチャンクデータから取得する
            if( string.Equals( System.IO.Path.GetExtension( path ), ".png", StringComparison.OrdinalIgnoreCase ) ) {
                try {
                    using(var stream = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                    {
                        // 24 bytes cover the 8-byte signature, the first chunk's 4-byte length and
                        // 4-byte type, then the 4-byte width and 4-byte height.
                        var buff = new byte[24];
                        if (stream.Read(buff, 0, buff.Length) < buff.Length)
                        {
                            return false;
                        }

                        // PNGファイルチェック
                        if (buff[0] != 0x89 || buff[1] != 0x50 || buff[2] != 0x4e || buff[3] != 0x47)
                        {
                            return false;
                        }

                        // IHDRチャンクチェック
                        if (buff[12] != 0x49 || buff[13] != 0x48 || buff[14] != 0x44 || buff[15] != 0x52)
                        {
                            return false;
                        }

                        // PNG stores the dimensions big-endian, so the first byte of each field is
                        // the most significant.
                        width = (buff[16] << 24) | (buff[17] << 16) | (buff[18] << 8) | buff[19];
                        height = (buff[20] << 24) | (buff[21] << 16) | (buff[22] << 8) | buff[23];
                        return true;
                    }
                } catch {
                    // A PNG that fails these header checks returns false without falling back to
                    // full decoding.
                    return false;
                }
            }

            return GetImageSizeDecoded( path, out width, out height );
        }
    }
}
