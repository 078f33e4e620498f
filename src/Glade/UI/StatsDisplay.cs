/*
 * Fills one text field with six values from a Stats object, one per line, in the order health,
 * mana, armor class, strength, agility and speed, with no labels.
 */
using UnityEngine;

using Glade.UI;

namespace Glade.UI
{
    public class StatsDisplay : MonoBehaviour
    {
        public TMPro.TextMeshProUGUI text;

        public void UpdateStats(Stats stats)
        {
            string statstring = "{0}\n{1}\n{2}\n{3}\n{4}\n{5}";
            text.text = string.Format(statstring, stats.Health, stats.Mana, stats.ArmorClass, stats.Strength, stats.Agility, stats.Speed);
        }
    }

}
