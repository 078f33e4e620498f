/*
 * Holds a reference to a UI Image, and its Start and Update methods do nothing.
 */
using Glade.Client;
using Glade;

using UnityEngine;
using UnityEngine.UI;


namespace Glade.UI
{
    public class SmallHealthbar : MonoBehaviour
    {
        public Image image;

        void Start()
        {
        }

        void Update()
        {

        }
    }

}
