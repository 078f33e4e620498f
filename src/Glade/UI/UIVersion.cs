/*
 * Treats the text's own content as a format template and fills it with Application.version, so a
 * template "Version {0}" gets the build version in place of {0}.
 */
using UnityEngine;
using TMPro;

namespace Glade.UI
{
    public class UIVersion : MonoBehaviour
    {
        public TMP_Text text;

        private void Awake()
        {
            string version = Application.version;
            string textTemplate = text.text;
            text.SetText(string.Format(textTemplate, version));
        }
    }
}
