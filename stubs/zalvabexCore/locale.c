/* Stand-in for the native engine zalvabexCore.dll: languages (SharpZalvabexBase.Locale) and the
 * language menu of Entry. A locale name such as "ja-JP" or "zh_Hant" maps to the number of
 * Locale.LanguageID; the most specific entry of the table that the name starts with wins. */
#include "zalvabex.h"
#include <ctype.h>

enum { JA, EN_US, FR, DE, IT, ES, ZH_HANS, KO, NL, PT, RU, ZH_HANT, EN_GB, FR_CA, ES_419, UNDEFINED };
static const struct { const char *name; int id; } g_names[] = {
    { "en-gb", EN_GB }, { "fr-ca", FR_CA }, { "es-419", ES_419 }, { "zh-hant", ZH_HANT }, { "zh-tw", ZH_HANT },
    { "zh-hk", ZH_HANT }, { "zh-mo", ZH_HANT }, { "ja", JA }, { "en", EN_US }, { "fr", FR }, { "de", DE },
    { "it", IT }, { "es", ES }, { "zh", ZH_HANS }, { "ko", KO }, { "nl", NL }, { "pt", PT }, { "ru", RU },
};

API int zalvabexBaseLocaleGetLanguageId(const char *str)
{
    char s[32];
    size_t n = 0;
    for (; str[n] && n < sizeof s - 1; n++)
        s[n] = str[n] == '_' ? '-' : tolower((unsigned char)str[n]);
    s[n] = 0;
    for (size_t i = 0; i < sizeof g_names / sizeof *g_names; i++) {
        size_t l = strlen(g_names[i].name);
        if (!strncmp(s, g_names[i].name, l) && (s[l] == 0 || s[l] == '-'))
            return g_names[i].id;
    }
    return UNDEFINED;
}

API void zalvabexBaseLocaleSetDebugLanguageId(int id)
{
    static const char *names[] = { "JA", "EN_US", "FR", "DE", "IT", "ES", "ZH_HANS", "KO", "NL", "PT", "RU",
                                   "ZH_HANT", "EN_GB", "FR_CA", "ES_419", "UNDEFINED" };
    obj_seti(zsys(), "language", id);
    zlog(0, "language %s", id >= 0 && id <= UNDEFINED ? names[id] : "?");
}

/* The menu has no user here, so no change of language is ever requested. */
API int zalvabexNonameGetChangeLanguageRequested(void) { return -1; }

/* Entries are kept as "name=locale" lines, "*" before the checked one; a null name is a separator. */
API void zalvabexPlatformPlatformAddLanguageMenu(const char *name, const char *locale, BOOL32 checked)
{
    obj_appendf(zsys(), "languageMenu", name ? "%s%s=%s\n" : "-\n", checked ? "*" : "", name, locale);
}
