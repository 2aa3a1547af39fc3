// Заглушка сборки UnityEngine.UI (Unity здесь нет): надпись UI.Text.
using System.Runtime.CompilerServices;

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string m_Text = "";   // так текст ставит сцена, без сеттера

        public virtual string text
        {
            get => m_Text;
            [MethodImpl(MethodImplOptions.NoInlining)] set => m_Text = value;
        }
    }
}
