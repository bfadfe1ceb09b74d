/*
 * Sets the native debug language, either from a Japanese/English flag or from a locale string that
 * native code resolves to a LanguageID.
 */
using System.Runtime.InteropServices;
using SharpZalvabexGfx;

#pragma warning disable IDE1006

namespace SharpZalvabexBase
{
    public class Locale
    {
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexBaseLocaleSetDebugLanguageId(int id);
        [DllImport("zalvabexCore.dll")]
        static extern int zalvabexBaseLocaleGetLanguageId(byte[] str);

        /// <summary>
        /// Values cross to native code as ints in declaration order, from JA = 0 through ES_419 =
        /// 14 and UNDEFINED = 15. Reordering the members changes what native code receives.
        /// </summary>
        public enum LanguageID

        {
            JA,
            EN_US,
            FR,
            DE,
            IT,
            ES,
            ZH_HANS,
            KO,
            NL,
            PT,
            RU,	//	ロシア
            ZH_HANT,
            EN_GB,	//	イギリス
            FR_CA,	//	カナダ(フランス語)
            ES_419,	//	ラテンアメリカ(スペイン語)
            UNDEFINED,	//	エラー等で未定義の場合
        };
        public static void setJapanese(bool flg)
        {
            SharpZalvabex.Common.callPInvoke(() =>
        {
            zalvabexBaseLocaleSetDebugLanguageId(flg ? (int)LanguageID.JA : (int)LanguageID.EN_US);
        });


        }
        public static void setLocale(string locale)
        {
            SharpZalvabex.Common.callPInvoke(() =>
           {

               // A null locale leaves the current language unchanged and makes no native call.
               if (locale != null)
               {
                   LanguageID id = (LanguageID)zalvabexBaseLocaleGetLanguageId(StringConv.convert(locale));
                   // An unrecognized locale falls back to English: native code returning 15
                   // (UNDEFINED) results in 1 (EN_US) being set.
                   if (id == LanguageID.UNDEFINED)
                   {
                       id = LanguageID.EN_US;
                   }
                   zalvabexBaseLocaleSetDebugLanguageId((int)id);
               }
           });
        }
    }
}
