// Заглушка сборки Unity.TextMeshPro (TextMeshPro здесь нет): надписи, поле ввода, шрифты.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace TMPro
{
    public abstract class TMP_Text : MonoBehaviour
    {
        public string m_text = "";   // так текст ставит сцена, без сеттера

        public virtual string text
        {
            get => m_text;
            [MethodImpl(MethodImplOptions.NoInlining)] set => m_text = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetText(string sourceText, bool syncTextInputBox = true) => m_text = sourceText;
    }

    public class TextMeshProUGUI : TMP_Text { }

    // Набранные символы проходят фильтр characterValidation, как в TMP.
    public class TMP_InputField : MonoBehaviour
    {
        public enum CharacterValidation { None, Digit, Integer, Decimal, Alphanumeric, Name, Regex, EmailAddress, CustomValidator }

        public CharacterValidation characterValidation;
        public string text = "";

        public void Append(string input)
        {
            foreach (char ch in input)
                if (characterValidation != CharacterValidation.Alphanumeric || ch < 128 && char.IsLetterOrDigit(ch))
                    text += ch;
        }
    }

    public class TMP_FontAsset : ScriptableObject
    {
        public List<TMP_FontAsset> fallbackFontAssetTable = new List<TMP_FontAsset>();

        /// <summary>
        /// Unlike TMP, no glyph atlas is built. The result is an empty asset named after the font
        /// with " SDF" appended, for example "Arial SDF".
        /// </summary>
        public static TMP_FontAsset CreateFontAsset(Font font) => new TMP_FontAsset { name = font.name + " SDF" };
    }
}
