using TMPro;
using UnityEngine;
using Object = UnityEngine.Object;

namespace LethalFurry
{
    // --- шрифты ---

    // В шрифтах игры нет кириллицы: каждому TMP_FontAsset добавляется запасной шрифт,
    // собранный один раз из шрифта системы и живущий между сценами, как клипы Voice.
    internal static class Fonts
    {
        private static TMP_FontAsset cyrillic;

        public static void Apply()
        {
            // Built only on the first call; later calls reuse it across scene loads.
            if (cyrillic == null)
            {
                cyrillic = TMP_FontAsset.CreateFontAsset(Font.CreateDynamicFontFromOSFont("Arial", 90));
                Object.DontDestroyOnLoad(cyrillic);
                cyrillic.hideFlags = HideFlags.HideAndDontSave;
                Plugin.Log.LogInfo("шрифт: запасной " + cyrillic.name);
            }
            // Skips the fallback itself and any table already holding it, so each gets one entry.
            foreach (var f in Resources.FindObjectsOfTypeAll<TMP_FontAsset>())
                if (f != cyrillic && !f.fallbackFontAssetTable.Contains(cyrillic))
                    f.fallbackFontAssetTable.Add(cyrillic);
        }
    }
}
