/*
 * Prefix patches translate text at the moment it is written to a TextMeshPro or UI Text component,
 * through the text setters and both SetText overloads, so labels created after a scene sweep are
 * translated as well.
 */
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using TMPro;

namespace LethalFurry
{
    // --- новые надписи переводятся в момент записи ---

    [HarmonyPatch(typeof(TMP_Text), nameof(TMP_Text.text), MethodType.Setter)]
    static class TmpTextSetter
    {
        static void Prefix(ref string value) => value = Texts.Translate(value);
    }

    [HarmonyPatch]
    static class TmpSetText
    {
        /// <summary>
        /// Only overloads that exist are yielded, so a missing one is skipped.
        /// </summary>
        static IEnumerable<MethodBase> TargetMethods()
        {
            foreach (var args in new[] { new[] { typeof(string) }, new[] { typeof(string), typeof(bool) } })
            {
                var m = AccessTools.Method(typeof(TMP_Text), "SetText", args);
                if (m != null) yield return m;
            }
        }

        static void Prefix(ref string sourceText) => sourceText = Texts.Translate(sourceText);
    }

    [HarmonyPatch(typeof(UnityEngine.UI.Text), nameof(UnityEngine.UI.Text.text), MethodType.Setter)]
    static class UiTextSetter
    {
        static void Prefix(ref string value) => value = Texts.Translate(value);
    }
}
