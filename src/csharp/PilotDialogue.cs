using HarmonyLib;
using UnityEngine;

namespace LethalFurry
{
    // --- фразы пилота перед уходом ---

    // HUDManager.ReadDialogue показывает субтитры пилота; они переводятся перед показом.
    // Голос подменяется отдельно (Voice).
    [HarmonyPatch(typeof(HUDManager), nameof(HUDManager.ReadDialogue))]
    static class PilotDialogue
    {
        static void Prefix(DialogueSegment[] __0)
        {
            // Segments are changed in place before the game shows them. A null array or a null
            // entry is skipped.
            if (__0 == null) return;
            foreach (var s in __0)
            {
                if (s == null) continue;
                s.speakerText = Texts.Translate(s.speakerText);
                s.bodyText = Texts.Translate(s.bodyText);
            }
        }
    }
}
