/*
 * Wraps a reference-counted native model instance from zalvabexCore.dll in a managed class whose
 * methods each forward to one or a few P/Invoke entry points through Common.callPInvoke or
 * Common.callPInvokeFunc. The handle in _native comes either from building a new instance out of
 * ModelData, materials and a stamp GUID, or from adopting an existing pointer with an added
 * reference. Dispose releases that reference and zeroes the handle. Every instance method first
 * checks the handle and returns a neutral value when it is zero, so a failed or disposed instance
 * turns each call into a no-op. Strings cross the boundary as byte arrays from StringConv.convert,
 * and native name lists and instance lists follow a create, read, delete sequence.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SharpZalvabex;
using SharpZalvabexMath;
using SharpZalvabexPhysics;
using SharpZalvabexBase;
using SharpZalvabexGfx;
using ModelExporter;

namespace SharpZalvabexGfx
{
    /** @addtogroup Gfx Gfx
     *  SharpZalvabexGfxライブラリを使用する場合に
     *  必要となる定義群です。
     *  @ingroup SharpZalvabex
     *  @{
     */

    public class ModelInstance
    {
        /// <summary>
        /// Native entry points: each takes the instance or node handle first and receives strings
        /// as byte arrays built by StringConv.convert, so the encoding is set in that helper rather
        /// than by marshalling attributes.
        /// </summary>
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxNodeInstanceSetIgnoreMotion(IntPtr nodeinstance, int channel, bool flg);
        [DllImport("zalvabexCore.dll")]
        static extern Matrix4 zalvabexGfxNodeInstanceGetWorldMatrix(IntPtr nodeinstance);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxModelInstanceSetVisibility(IntPtr modelinstance, bool flg);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxModelInstanceAddMotion(IntPtr modelinstance, byte[] name, IntPtr motiondata, float start, float end, bool loop, bool useCombine, byte[] stackName);
        [DllImport("zalvabexCore.dll")]
        static extern IntPtr zalvabexGfxModelInstanceConstruct(IntPtr modeldata, IntPtr[] materialist, int materiallistsize, byte[] guid);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxModelInstanceAddRef(IntPtr modelinstance);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxModelInstanceRemoveRef(IntPtr modelinstance);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxModelInstanceSetDisplayID(IntPtr modelInstance, uint id);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxModelInstanceSetPickupID(IntPtr modelInstance, ushort id);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxModelInstanceSetOverrideColor(IntPtr modelInstance, Color color);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxModelInstanceSetOpacityMultiplier(IntPtr modelInstance, float v);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxModelInstanceSetDrawHidden(IntPtr modelInstance, bool flg);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxModelInstanceSetBuildingLightOn(IntPtr modelInstance, bool flg);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxModelInstanceEnableFrustumCulling(IntPtr modelInstance, bool flg);
        /// <summary>
        /// Looks up a node by name and returns IntPtr.Zero when none matches; setIgnoreMotion and
        /// getNodeMatrix both branch on that zero.
        /// </summary>
        [DllImport("zalvabexCore.dll")]
        static extern IntPtr zalvabexGfxModelInstanceGetNodeInstance(IntPtr modelInstance, byte[] name);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxModelInstanceClearMotion(IntPtr modelInstance);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxModelInstanceRemoveAnimatedTransform(IntPtr modelInstance, bool clearAnimation);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxModelInstancePlayMotion(IntPtr modelInstance, byte[] name, float blendTime, float speed, bool force);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxModelInstanceSetMorphBlend(IntPtr modelInstance, byte[] name, float blend);
        [DllImport("zalvabexCore.dll")]
        static extern float zalvabexGfxModelInstanceGetMorphBlend(IntPtr modelInstance, byte[] name);
        /// <summary>
        /// The I1 return marshalling reads the native result as a single byte; without it, a bool
        /// return is marshalled as a four-byte value.
        /// </summary>
        [DllImport("zalvabexCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool zalvabexGfxModelInstanceContainsMotion(IntPtr modelInstance, byte[] name);
        [DllImport("zalvabexCore.dll")]
        static extern int zalvabexGfxModelInstanceGetEndPointCount(IntPtr modelInstance);
        /// <summary>
        /// Returns an opaque list handle and its length through count; entries are read with
        /// zalvabexGfxModelInstanceGetMotionName, and the list is then freed with
        /// zalvabexGfxModelInstanceDeleteNameList.
        /// </summary>
        [DllImport("zalvabexCore.dll")]
        static extern IntPtr zalvabexGfxModelInstanceCreateMotionNameList(IntPtr modelInstance, out int count);
        /// <summary>
        /// Yields a pointer and a byte length for each entry rather than a terminated string, and
        /// the caller copies the text out before the list is deleted.
        /// </summary>
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxModelInstanceGetMotionName(IntPtr strlit, int index, out IntPtr str, out int length);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxModelInstanceDeleteNameList(IntPtr strlist);
        [DllImport("zalvabexCore.dll")]
        static extern IntPtr zalvabexGfxModelInstanceCreateMorphNameList(IntPtr modelInstance, out int count);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxModelInstanceGetStampGUID(IntPtr modelInstance, byte[] buffer);
        [DllImport("zalvabexCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool zalvabexGfxModelInstanceIsVrm(IntPtr modelInstance);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxModelInstanceSetNodeMatrix(IntPtr modelInstance, byte[] name, Matrix4 matrix);
        [DllImport("zalvabexCore.dll")]
        static extern IntPtr zalvabexGfxModelInstanceGetRootNode(IntPtr modelInstance);
        [DllImport("zalvabexCore.dll")]
        static extern int zalvabexGfxModelInstanceGetMaterialCount(IntPtr modelInstance);
        [DllImport("zalvabexCore.dll")]
        static extern IntPtr zalvabexGfxModelInstanceGetMaterialInstance(IntPtr modelInstance, uint index);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxModelInstanceSetMaterial(IntPtr modelInstance, int index, IntPtr material);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxModelInstanceGetBound(IntPtr modelInstance, ref Vector3 min, ref Vector3 max);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxModelInstanceStopPickup(IntPtr modelInstance, bool flg);
        [DllImport("zalvabexCore.dll")]
        static extern IntPtr zalvabexGfxModelInstanceGetPhysicsObject(IntPtr modelInstance);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxModelInstanceClearNodePosturePhysicsOverrideFlag(IntPtr modelInstance);
        /// <summary>
        /// Returns the native instances registered under the given stamp GUID as a list handle with
        /// a count, read by index with zalvabexGfxModelInstanceGetInstancePtr.
        /// </summary>
        [DllImport("zalvabexCore.dll")]
        static extern IntPtr zalvabexGfxModelInstanceCreateListByStampID(byte[] guid, out int count);
        [DllImport("zalvabexCore.dll")]
        static extern IntPtr zalvabexGfxModelInstanceGetInstancePtr(IntPtr modelInstancelist, int index);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxModelInstanceDeleteList(IntPtr modelInstancelist);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxModelInstanceVrmTeleportRequest(IntPtr modelInstance);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxModelInstanceSetLODThreshold(IntPtr modelInstance, int level, float value);
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexGfxModelInstanceSetUseLOD(IntPtr modelInstance, bool use);
        [DllImport("zalvabexCore.dll")]
        static extern int zalvabexGfxModelInstanceGetUseLODLevel(IntPtr modelInstance);

        /// <summary>
        /// Native handle: IntPtr.Zero means there is no instance, either because construction was
        /// skipped or because Dispose already ran, and every method tests for it.
        /// </summary>
        IntPtr _native = IntPtr.Zero;
        /// <summary>
        /// Source model data, set only by the ModelData constructor; instances adopted from a raw
        /// pointer leave it null, so getModel returns null for them.
        /// </summary>
        public ModelData mdl;
        public float minX;
        public float minY;
        public float minZ;
        public float maxX;
        public float maxY;
        public float maxZ;

        /**
         * @brief コンストラクタ
         * 
         * ModelData、マテリアルリストよりモデルインスタンスを構築します。
         * @param[in] data モデルデータ
         * @param[in] list マテリアルインスタンスリスト
         * @param[in] stampGUID スタンプGUID
        */
        public ModelInstance(ModelData data, Material[] list, Guid stampGUID)
        {
            // Without usable model data, the constructor returns before calling native code and
            // leaves _native zero, so the object exists but every later call is a no-op.
            if (data == null || data.getNativeModelDataPtr() == IntPtr.Zero)
                return;
            if (list != null)
            {
                // The managed materials are flattened to their native handles in the same order,
                // so list[0] becomes element 0 of the array that is passed together with its
                // length.
                IntPtr[] tmpList = null;
                tmpList = new IntPtr[list.Length];
                for (int c = 0; c < list.Length; c++)
                {
                    tmpList[c] = list[c]._native;
                }
                // The native constructor runs through Common.callPInvokeFunc, so its IntPtr result
                // is returned from the lambda and stored as the handle.
                _native = Common.callPInvokeFunc<IntPtr>(() =>
                 {
                     // The stamp GUID is converted to its native byte form by
                     // GUID.ManagedGuidToNativeGuid; getStampGUID converts it back with the
                     // matching helper.
                     return zalvabexGfxModelInstanceConstruct(data.getNativeModelDataPtr(), tmpList, tmpList.Length, GUID.ManagedGuidToNativeGuid(stampGUID));
                 });
            }
            else
            {
                // With no material list, the native constructor receives a null array and a size
                // of 0.
                _native = Common.callPInvokeFunc<IntPtr>(() =>
               {
                   return zalvabexGfxModelInstanceConstruct(data.getNativeModelDataPtr(), null, 0, GUID.ManagedGuidToNativeGuid(stampGUID));
               });
            }
            // Assigned after the native call whatever handle that call returned, so mdl can be
            // non-null even when _native stayed zero.
            mdl = data;
        }

        /**
         * @brief コンストラクタ
         * 
         * 元になるモデルインスタンスより参照共有の複製を作成します
         * @param[in] modelinstance 元データ
        */
        public ModelInstance(IntPtr modelinstance)
        {
            // Adopts an existing native pointer and adds a reference, so this wrapper owns one
            // reference that its own Dispose releases independently of the source; a zero pointer
            // is stored without any native call.
            _native = modelinstance;
            if (_native != IntPtr.Zero)
            {
                Common.callPInvoke(() =>
                {
                    zalvabexGfxModelInstanceAddRef(_native);
                });
            }
        }

        /**
         * @brief デストラクタ
         * 
         * 保持している参照を消去します
        */
        public void Dispose()
        {
            // Releases the reference held by this wrapper; the handle is zeroed afterwards, so a
            // second Dispose finds IntPtr.Zero and does nothing.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        private void Dispose(bool disposing)
        {
            if (_native != IntPtr.Zero)
            {
                Common.callPInvoke(() =>
                {
                    zalvabexGfxModelInstanceRemoveRef(_native);
                });
                // Zeroing the handle after RemoveRef keeps later calls from reaching a released
                // instance, since every method treats zero as no instance.
                _native = IntPtr.Zero;
            }
        }

        /**
         * @brief ネイティブインスタンスを返します
         * @return ModelInstanceのネイティブインスタンス
        */
        public IntPtr getNativeModelInstance()
        {
            // Returns the raw handle without adding a reference, and it reads zero after Dispose;
            // a caller that needs the handle beyond this wrapper's lifetime can take its own
            // reference by passing it to the IntPtr constructor.
            return _native;
        }

        /**
         * @brief 描画、レイキャストの有効状態の切り替え
         * @param[in] flg 有効無効のフラグ
        */
        public void setVisibility(bool flg)
        {
            // The same guard appears in every instance method: a zero handle returns at once
            // instead of passing a null pointer to native code.
            if (_native == IntPtr.Zero)
                return;
            Common.callPInvoke(() =>
            {
                zalvabexGfxModelInstanceSetVisibility(_native, flg);
            });
        }

        /**
         * @brief ModelDataを返します
         * @return zalvabexGfxModelData
        */
        public ModelData getModel()
        {
            return mdl;
        }

        /**
         * @brief 表示用IDを設定
         * @param[in] id 表示用ID
        */
        public void setDisplayID(uint id)
        {
            if (_native == IntPtr.Zero)
                return;
            Common.callPInvoke(() =>
            {
                zalvabexGfxModelInstanceSetDisplayID(_native, id);
            });
        }

        /**
         * @brief ピック用IDを設定
         * @param[in] id ピック（に関する）用ID
        */
        public void setPickupID(ushort id)
        {
            if (_native == IntPtr.Zero)
                return;
            Common.callPInvoke(() =>
            {
                zalvabexGfxModelInstanceSetPickupID(_native, id);
            });
        }

        /**
         * @brief 上書き色を設定する
         * @param[in] r 赤
         * @param[in] g 緑
         * @param[in] b 青
         * @param[in] a 不透明度
        */
        public void setOverrideColor(float r, float g, float b, float a)
        {
            if (_native == IntPtr.Zero)
                return;
            Common.callPInvoke(() =>
            {
                // The four float components are packed into a Color value that is passed by value
                // to native code.
                zalvabexGfxModelInstanceSetOverrideColor(_native, new Color(r, g, b, a));
            });
        }

        /**
         * @brief 不透明度を乗算する
         * @param[in] p 不透明度
        */
        public void setOpacityMultiplier(float p)
        {
            if (_native == IntPtr.Zero)
                return;
            Common.callPInvoke(() =>
            {
                // p is forwarded unchanged, and no range is applied on the managed side.
                zalvabexGfxModelInstanceSetOpacityMultiplier(_native, p);
            });
        }

        /**
         * @brief 隠れた部分の描画の切り替え
         * @param[in] flg 有効無効のフラグ
        */
        public void setDrawHidden(bool flg)
        {
            if (_native == IntPtr.Zero)
                return;
            Common.callPInvoke(() =>
            {
                zalvabexGfxModelInstanceSetDrawHidden(_native, flg);
            });
        }

        /**
         * @brief 建物の照明の点灯を切り替える
         *
         * @param[in] flg	点灯するかどうか
        */
        public void buildingLightOn(bool flg)
        {
            if (_native == IntPtr.Zero)
                return;
            Common.callPInvoke(() =>
            {
                zalvabexGfxModelInstanceSetBuildingLightOn(_native, flg);
            });
        }

        /**
         * @brief フラスタムカリングの有効と無効を切り替える
         *
         * @param[in] flg	有効化か無効化
        */
        public void enableFrustumCulling(bool flg)
        {
            if (_native == IntPtr.Zero)
                return;
            Common.callPInvoke(() =>
            {
                zalvabexGfxModelInstanceEnableFrustumCulling(_native, flg);
            });
        }

        /**
         * @brief モーションを無視するノードを設定
         *
         * @param[in] channel  	モーションのチャンネル
         * @param[in] list		モーションを無視するノードの名前リスト
        */
        public void setIgnoreMotion(int channel, List<string> list)
        {
            if (_native == IntPtr.Zero)
                return;
            // A null list is treated like an empty one.
            if (list == null)
                return;
            // Each name is resolved to a node instance one at a time; names that match no node
            // come back as IntPtr.Zero and are skipped without error.
            for (int c = 0; c < list.Count; c++)
            {
                IntPtr n = Common.callPInvokeFunc<IntPtr>(() =>
                 {
                     // Node names are passed as given, without the lowercasing applied to motion
                     // names.
                     return zalvabexGfxModelInstanceGetNodeInstance(_native, StringConv.convert(list[c]));
                 });
                if (n != IntPtr.Zero)
                {
                    Common.callPInvoke(() =>
                     {
                         // The flag passed is always true, so this method can mark nodes to ignore
                         // the channel but never clear that mark.
                         zalvabexGfxNodeInstanceSetIgnoreMotion(n, channel, true);
                     });
                }
            }
        }

        /// <summary>
        /// Calls the stack-name overload with an empty stack name; the start and end times come
        /// from the motion data itself.
        /// </summary>
        public void addMotion(string name, ModelData motion, bool loop, bool useCombine)
        {
            addMotion(name, motion, loop, useCombine, "");
        }

        /**
         * @brief モーションの追加
         *
         * @param[in] name		モーションの名前
         * @param[in] motion		モーションモデルデータ
         * @param[in] loop		ループするか
         * @param[in] useCombine	結合して使用するか
         * @param[in] stackName	結合時のスタック名
        */
        public void addMotion(string name, ModelData motion, bool loop, bool useCombine, string stackName)
        {
            // A null name, a null stack name or a motion without native data makes the call a
            // silent no-op.
            if (_native == IntPtr.Zero)
                return;
            if (name == null)
                return;
            if (stackName == null)
                return;
            if (motion == null || motion.getNativeModelDataPtr() == IntPtr.Zero)
                return;

            Common.callPInvoke(() =>
            {
                // Motion and stack names are lowercased before registration, and playMotion and
                // containsMotion also lowercase, so adding "Walk" and then playing "WALK" both use
                // "walk".
                zalvabexGfxModelInstanceAddMotion(_native, StringConv.convert(name.ToLower()), motion.getNativeModelDataPtr(), motion.getStartTime(), motion.getEndTime(), loop, useCombine, StringConv.convert(stackName.ToLower()));
            });
        }

        /// <summary>
        /// Takes an explicit start and end time instead of the full range stored in the motion
        /// data, for example to register only a sub-range of a longer clip; the guards are the same
        /// as in the overload above.
        /// </summary>
        public void addMotion(string name, ModelData motion,float start,float end, bool loop, bool useCombine, string stackName)
        {
            if (_native == IntPtr.Zero)
                return;
            if (name == null)
                return;
            if (stackName == null)
                return;
            if (motion == null || motion.getNativeModelDataPtr() == IntPtr.Zero)
                return;

            // A zero-length range is always registered as non-looping: a start of 2.0 and an end
            // of 2.0 with loop set to true is passed on with loop set to false.
            if (start == end)
                loop = false;

            Common.callPInvoke(() =>
            {
                zalvabexGfxModelInstanceAddMotion(_native, StringConv.convert(name.ToLower()), motion.getNativeModelDataPtr(), start, end, loop, useCombine, StringConv.convert(stackName.ToLower()));
            });
        }

        /**
         * @brief モーションの削除
        */
        public void clearMotion()
        {
            if (_native == IntPtr.Zero)
                return;
            Common.callPInvoke(() =>
            {
                zalvabexGfxModelInstanceClearMotion(_native);
            });
        }

        /**
         * @brief アニメーションによる変形を取り除く
         *
         * @param[in] clearAnimation アニメーションも消去するか
        */
        public void removeAnimatedTransform(bool clearAnimation)
        {
            if (_native == IntPtr.Zero)
                return;
            Common.callPInvoke(() =>
            {
                // clearAnimation is forwarded as is; dropping the registered motions is the
                // separate clearMotion call.
                zalvabexGfxModelInstanceRemoveAnimatedTransform(_native, clearAnimation);
            });
        }

        /**
         * @brief モーションを再生する
         *
         * @param[in] name		モーションの名前
         * @param[in] blendTime		ブレンド時間
         * @param[in] force		強制的に再生するか
        */
        public void playMotion(string name, float blendTime, bool force)
        {
            if (_native == IntPtr.Zero)
                return;
            Common.callPInvoke(() =>
            {
                // A null name becomes an empty string instead of throwing, and this wrapper always
                // passes a playback speed of 1.
                zalvabexGfxModelInstancePlayMotion(_native, StringConv.convert(name?.ToLower() ?? ""), blendTime, 1f, force);
            });
        }

        /**
         * @brief モーションを再生する
         *
         * @param[in] name		モーションの名前
         * @param[in] blendTime		ブレンド時間
        */
        public void playMotion(string name, float blendTime)
        {
            // Calls the three-argument overload with force set to false.
            playMotion(name, blendTime, false);
        }

        /**
         * @brief モーフターゲットアニメーションの制御
         * @param[in] name 制御したいターゲットのNAME
         * @param[in] blend 制御値
        */
        public void setMorphBlend(string name, float blend)
        {
            if (_native == IntPtr.Zero)
                return;
            Common.callPInvoke(() =>
            {
                // Morph target names are passed unchanged and are not lowercased, unlike motion
                // names.
                zalvabexGfxModelInstanceSetMorphBlend(_native, StringConv.convert(name), blend);
            });
        }

        /**
         * @brief モーフターゲットアニメーションの制御値の取得
         * @param[in] name 制御値を取得したいターゲットのNAME
         * @return 設定されている制御値
        */
        public float getMorphBlend(string name)
        {
            // Returns 0 when there is no native instance, a result that can't be told apart from a
            // morph whose blend is 0.
            if (_native == IntPtr.Zero)
                return 0;
            return Common.callPInvokeFunc<float>(() =>
            {
                return zalvabexGfxModelInstanceGetMorphBlend(_native, StringConv.convert(name));
            });
        }

        /**
         * @brief モーションが登録されているかどうか
         *
         * @param[in] name モーションの名前
         * @return 登録されているかどうかのフラグ
        */
        public bool containsMotion(string name)
        {
            if (_native == IntPtr.Zero)
                return false;
            return Common.callPInvokeFunc<bool>(() =>
            {
                // Lowercased to match the names stored by addMotion.
                return zalvabexGfxModelInstanceContainsMotion(_native, StringConv.convert(name.ToLower()));
            });
        }

        /**
         * @brief モーション終端ポイントの数を取得
         *
         * @return 終端ポイントの数
        */
        public int getMotionLoopCount()
        {
            // Returns the native end point count directly, or 0 when there is no native instance.
            if (_native == IntPtr.Zero)
                return 0;
            return Common.callPInvokeFunc<int>(() =>
            {
                return zalvabexGfxModelInstanceGetEndPointCount(_native);
            });
        }

        /**
         * @brief モーション名一覧を取得
         * @return モーション名一覧
        */
        public List<string> getMotionNameList()
        {
            // Returns null, not an empty list, when there is no instance or the native call
            // returns no list; an instance with no motions yields an empty list.
            if (_native == IntPtr.Zero)
                return null;
            List<string> list = new List<string>();
            int count = 0;
            // count is filled through the out parameter inside the lambda, so it is valid only
            // after this call returns, and it bounds the loop below.
            IntPtr strlist = Common.callPInvokeFunc<IntPtr>(() =>
            {
                return zalvabexGfxModelInstanceCreateMotionNameList(_native, out count);
            });
            if (strlist == IntPtr.Zero)
                return null;
            for (int c = 0; c < count; c++)
            {
                IntPtr str = IntPtr.Zero;
                int length = 0;
                Common.callPInvoke(() =>
                {
                    zalvabexGfxModelInstanceGetMotionName(strlist, c, out str, out length);
                });
                // Each name is read as a pointer and a length, not as a terminated string, and is
                // copied before the list is deleted. The copy must happen before
                // zalvabexGfxModelInstanceDeleteNameList is called.
                list.Add(StringConv.New(str, length));
            }
            // Deleting the list only after the loop keeps every str pointer readable while
            // StringConv.New copies it.
            Common.callPInvoke(() =>
            {
                zalvabexGfxModelInstanceDeleteNameList(strlist);
            });
            return list;
        }

        /**
         * @brief モーフターゲット名一覧を取得
         * @return モーフターゲット名一覧
        */
        public List<string> getMorphNameList()
        {
            // Follows the same create, read, delete sequence as getMotionNameList, including its
            // null returns.
            if (_native == IntPtr.Zero)
                return null;
            List<string> list = new List<string>();
            int count = 0;
            IntPtr strlist = Common.callPInvokeFunc<IntPtr>(() =>
            {
                return zalvabexGfxModelInstanceCreateMorphNameList(_native, out count);
            });
            if (strlist == IntPtr.Zero)
                return null;
            for (int c = 0; c < count; c++)
            {
                IntPtr str = IntPtr.Zero;
                int length = 0;
                Common.callPInvoke(() =>
                {
                    // The morph list is read with the same accessor and freed with the same delete
                    // call as the motion list.
                    zalvabexGfxModelInstanceGetMotionName(strlist, c, out str, out length);
                });
                list.Add(StringConv.New(str, length));
            }
            Common.callPInvoke(() =>
            {
                zalvabexGfxModelInstanceDeleteNameList(strlist);
            });
            return list;
        }
        /**
         * @brief スタンプGUIDを取得
        */
        public Guid getStampGUID()
        {
            if (_native == IntPtr.Zero)
                return Guid.Empty;
            // The native side fills a 16-byte buffer, the size of a GUID, which
            // NativeGuidToManagedGuid turns back into a Guid; Guid.Empty signals that there is no
            // instance.
            byte[] buffer = new byte[16];
            Common.callPInvoke(() =>
            {
                zalvabexGfxModelInstanceGetStampGUID(_native, buffer);
            });
            return GUID.NativeGuidToManagedGuid(buffer);
        }

        /**
         * @brief ノードのワールド行列を取得
        */
        public Matrix4 getNodeMatrix(string name)
        {
            // Looks up a node by its exact name and returns the node's world matrix, falling back
            // to identity when there is no instance or no such node.
            bool IsVrm;
            if (_native == IntPtr.Zero)
            {
                return Matrix4.identity();
            }

            IntPtr n = Common.callPInvokeFunc<IntPtr>(() =>
            {
                return zalvabexGfxModelInstanceGetNodeInstance(_native, StringConv.convert(name));
            });
            if (n == IntPtr.Zero)
            {
                // The VRM check runs only after a lookup fails, so names that resolve cost a
                // single native lookup.
                IsVrm = Common.callPInvokeFunc<bool>(() =>
                {
                    return zalvabexGfxModelInstanceIsVrm(_native);
                });
                // For VRM models a missing "_root" is retried once as "_root_"; if that also
                // fails, the recursive call sees a name other than "_root" and returns identity,
                // so the recursion stops after one step.
                if ((IsVrm == true) && (name == "_root"))
                {
                    return getNodeMatrix("_root_");
                }
                else
                {
                    return Matrix4.identity();
                }
            }
            return Common.callPInvokeFunc<Matrix4>(() =>
            {
                // Matrix4 is a value returned from native code, so the caller receives its own
                // copy of the matrix.
                return zalvabexGfxNodeInstanceGetWorldMatrix(n);
            });
        }

        /**
         *  @brief ノードマトリックスを設定
         *  @param[in] name モデル中ノードの名前
         *  @param[in] matrix ノードの変換行列
        */
        public void setNodeMatrix(string name, Matrix4 matrix)
        {
            if (_native == IntPtr.Zero)
                return;
            Common.callPInvoke(() =>
            {
                // The matrix is passed by value, and the name is passed without lowercasing.
                zalvabexGfxModelInstanceSetNodeMatrix(_native, StringConv.convert(name), matrix);
            });
        }

        /**
         * @brief ルートノードを返します
         * @return ルートノード
        */
        public NodeInstance getRootNode()
        {
            if (_native == IntPtr.Zero)
                return null;
            // The root node is wrapped in a new NodeInstance on each call; the result is null when
            // there is no instance or no root.
            IntPtr n = Common.callPInvokeFunc<IntPtr>(() =>
            {
                return zalvabexGfxModelInstanceGetRootNode(_native);
            });
            if (n == IntPtr.Zero)
                return null;
            return new NodeInstance(n);
        }

        /**
         * @brief マテリアル数を返します
        */
        public int getMaterialCount()
        {
            if (_native == IntPtr.Zero)
                return 0;
            return Common.callPInvokeFunc<int>(() =>
            {
                return zalvabexGfxModelInstanceGetMaterialCount(_native);
            });
        }

        /**
         * @brief マテリアルインスタンスを返します
         * @param[in] idx マテリアルのインデックス
         * @return マテリアルインスタンス
        */
        public MaterialInstance getMaterialInstance(uint idx)
        {
            // Returns null when there is no instance or when native code yields no material for
            // idx.
            if (_native == IntPtr.Zero)
                return null;
            IntPtr m = Common.callPInvokeFunc<IntPtr>(() =>
            {
                return zalvabexGfxModelInstanceGetMaterialInstance(_native, idx);
            });
            if (m == IntPtr.Zero)
                return null;
            // Each call wraps the pointer in a new MaterialInstance.
            return new MaterialInstance(m);
        }

        /**
         * @brief マテリアルを設定
         * @param[in] index インデックス
         * @param[in] mtl マテリアルインスタンス
        */
        public void setMaterial(int index, Material mtl)
        {
            if (_native == IntPtr.Zero)
                return;
            Common.callPInvoke(() =>
            {
                // The material's native handle is read from mtl._native when the call runs.
                zalvabexGfxModelInstanceSetMaterial(_native, index, mtl._native);
            });
        }

        /**
         * @brief AABB
         * @param[in] min AABBの下限
         * @param[in] max AABBの上限
        */
        public void getBound(ref Vector3 min, ref Vector3 max)
        {
            if (_native == IntPtr.Zero)
                return;

            // C# does not allow ref parameters to be captured by a lambda, so the values are
            // copied into locals, passed by ref inside the lambda and then copied back.
            Vector3 tmin = min, tmax = max;
            Common.callPInvoke(() =>
            {
                zalvabexGfxModelInstanceGetBound(_native, ref tmin, ref tmax);
            });
            // The copy-back happens only after the native call; with no native instance, min and
            // max keep the values the caller supplied.
            max = tmax;
            min = tmin;
        }

        /**
         * @brief ピックを停止する
        */
        public void stopPickup(bool flg)
        {
            if (_native == IntPtr.Zero)
                return;
            Common.callPInvoke(() =>
            {
                zalvabexGfxModelInstanceStopPickup(_native, flg);
            });
        }

        /**
         * @brief 物理演算オブジェクトの取得
         * @return 物理演算オブジェクト
        */
        public PhysicsObject getPhysicsObject()
        {
            if (_native == IntPtr.Zero)
                return null;
            IntPtr p = Common.callPInvokeFunc<IntPtr>(() =>
            {
                return zalvabexGfxModelInstanceGetPhysicsObject(_native);
            });
            if (p == IntPtr.Zero)
                return null;
            // Wraps the pointer in a new PhysicsObject on each call; the result is null when there
            // is no instance or no physics object.
            return new PhysicsObject(p);
        }

        /**
         * @brief ノード姿勢の物理演算上書きフラグをクリア
        */
        public void clearNodePosturePhysicsOverrideFlag()
        {
            if (_native == IntPtr.Zero)
                return;
            Common.callPInvoke(() =>
            {
                zalvabexGfxModelInstanceClearNodePosturePhysicsOverrideFlag(_native);
            });
        }

        /**
         * @brief スタンプGUIDより同じスタンプのコピーモデルをリストとして取得
         * @param[in] guid スタンプGUID
         * @return スタンプごとのリスト
        */
        public static List<ModelInstance> getModelInstanceListByStampGUID(Guid guid)
        {
            // A static lookup across the native instances that share a stamp GUID, so it needs no
            // existing wrapper.
            List<ModelInstance> list = new List<ModelInstance>();
            int count = 0;
            IntPtr instanceList = Common.callPInvokeFunc<IntPtr>(() =>
            {
                // The native side builds a list that must be released with
                // zalvabexGfxModelInstanceDeleteList once every pointer has been read.
                return zalvabexGfxModelInstanceCreateListByStampID(GUID.ManagedGuidToNativeGuid(guid), out count);
            });
            // Returns null when native code gives no list.
            if (instanceList == IntPtr.Zero)
                return null;
            for (int c = 0; c < count; c++)
            {
                IntPtr instancePtr = Common.callPInvokeFunc<IntPtr>(() =>
                {
                    return zalvabexGfxModelInstanceGetInstancePtr(instanceList, c);
                });
                if (instancePtr == IntPtr.Zero)
                    return null;
                // Each pointer goes through the IntPtr constructor, which adds a reference, so
                // every returned ModelInstance holds its own reference and is disposed on its own.
                list.Add(new ModelInstance(instancePtr));
            }
            // The list is deleted only after all pointers have been wrapped.
            Common.callPInvoke(() =>
            {
                zalvabexGfxModelInstanceDeleteList(instanceList);
            });
            return list;
        }

        /**
         * @brief VRM瞬間移動リクエスト
        */
        public void vrmTeleportRequest()
        {
            if (_native == IntPtr.Zero)
                return;
            Common.callPInvoke(() =>
            {
                zalvabexGfxModelInstanceVrmTeleportRequest(_native);
            });
        }
        /**
         * @brief LODのしきい値を設定
         * @param[in] level インデックス
         * @param[in] value リミット値
        */
        public void setLODThreshold(int level, float value)
        {
            if (_native == IntPtr.Zero)
                return;
            Common.callPInvoke(() =>
            {
                // level and value are forwarded unchanged.
                zalvabexGfxModelInstanceSetLODThreshold(_native, level, value);
            });
        }

        /**
         * @brief LODを使用する設定
         * @param[in] use 使用フラグ
        */
        public void setUseLOD(bool use)
        {
            if (_native == IntPtr.Zero)
                return;
            Common.callPInvoke(() =>
            {
                zalvabexGfxModelInstanceSetUseLOD(_native, use);
            });
        }

        /**
         * @brief 描画に使っているLODのインデックスを返す
         * @return インデックス。使用しない場合は -1
        */
        public int getUseLODLevel()
        {
            // -1 is also returned when there is no native instance, so callers can't tell that
            // case apart from LOD being unused.
            if (_native == IntPtr.Zero)
                return -1;

            return Common.callPInvokeFunc<int>(() =>
            {
                return zalvabexGfxModelInstanceGetUseLODLevel(_native);
            });
        }
    }
    /** @} */
}
