using System.Collections;
using System.Collections.Generic;
using Febucci.UI;
using TMPro;
using UnityEngine;

public class SpeechBubble : MonoBehaviour
{
    public TextMeshPro textComponent;
    public TextAnimatorPlayer animatorPlayer;
    public TextAnimator animator;
    public Vector2 padding;
    
    private string text;
    private SpriteRenderer bubble;
    private float height;

    private void Awake()
    {
        bubble = GetComponent<SpriteRenderer>();
        height = bubble.size.y;
    }

    public void SetText(string text)
    {
        this.text = text;
        StartCoroutine(PrintText());
    }

    IEnumerator PrintText()
    {
        animator.SyncText(text, true);
        textComponent.SetText(text);
        
        // Waits one frame so the text's rect size reflects the new text before the bubble is
        // resized.
        yield return null;
        Vector2 newSize = bubble.size;
        newSize.x = textComponent.rectTransform.sizeDelta.x + padding.x;
        // Width is recomputed from the text on each call, and the height is the bubble's own plus
        // padding.y, so repeated calls never add up.
        newSize.y = height + padding.y;
        bubble.size = newSize;
        animatorPlayer.StartShowingText();
        yield return null;
    }
}
