/*
 * Base class for option rows that step through values with decrease and increase buttons and
 * commit them with Apply. Awake hooks up whichever buttons are assigned and then calls Setup,
 * which subclasses override to load their starting value. SetValue stores the chosen text and
 * shows it in the value field if one is set.
 */
using Glade.Client;
using Glade.Cameras;
using UnityEngine;
using UnityEngine.UI;




namespace Glade.UI
{
    public class UISetting : MonoBehaviour
    {
        protected string value;

        public TMPro.TMP_Text valueField;
        public UnityEngine.UI.Button buttonDecrease;
        public UnityEngine.UI.Button buttonIncrease;

        /// <summary>
        /// Subclasses that override Awake must call this, or the buttons stay unhooked and Setup
        /// never runs.
        /// </summary>
        protected virtual void Awake()
        {
            if(buttonDecrease)
                buttonDecrease.onClick.AddListener(Decrease);
            if(buttonIncrease)
                buttonIncrease.onClick.AddListener(Increase);

            Setup();
        }
        protected virtual void Setup()
        {

        }
        protected virtual void SetValue(string value)
        {
            this.value = value;

            if(valueField)
                valueField.SetText(value);
        }

        public virtual void Decrease()
        {

        }
        public virtual void Increase()
        {

        }

        public virtual void Apply()
        {

        }
    }
}
