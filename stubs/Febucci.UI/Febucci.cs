// Stand-in for Febucci's Text Animator (Febucci.UI): stores the text it is given; nothing is animated.
using UnityEngine;

namespace Febucci.UI
{
    public class TextAnimator : MonoBehaviour
    {
        public string text { get; private set; } = "";

        public void SyncText(string text, bool showAllCharacters)
        {
            this.text = text;
        }
    }

    public class TextAnimatorPlayer : MonoBehaviour
    {
        public bool isShowingText { get; private set; }

        public void StartShowingText(bool restart = false)
        {
            isShowingText = true;
        }
    }
}
