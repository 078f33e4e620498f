/*
 * Holds four fixed web addresses as public constants, with one parameterless method per address
 * that opens it through Application.OpenURL. That shape lets each method be wired directly to a UI
 * button event.
 */
using UnityEngine;

namespace Glade.Helper
{
    public class SocialLinks : MonoBehaviour
    {
        public const string Twitter = "https://social.example/examplestudio";
        public const string Discord = "https://chat.example/examplestudio";
        public const string BetaForm = "https://forms.example/beta/viewform";
        public const string FeedbackForm = "https://forms.example/feedback/viewform";
        
        public void OpenTwitter()
        {
            Application.OpenURL(Twitter);
        }

        public void OpenDiscord()
        {
            Application.OpenURL(Discord);
        }

        public void OpenBetaForm()
        {
            Application.OpenURL(BetaForm);
        }

        public void OpenFeedbackForm()
        {
            Application.OpenURL(FeedbackForm);
        }
    }
}
