/*
 * Plays the attached animation while the panel is enabled and stops it when disabled.
 */
using UnityEngine;

public class WaitPanel : MonoBehaviour
{
    Animation ani;

    void Awake()
    {
        ani = GetComponent<Animation>();
    }

    void OnEnable()
    {
        ani.Play();
    }

    void OnDisable()
    {
        ani.Stop();
    }
}
