/*
 * Turns Unity pointer enter, exit, down and up callbacks on this object into the four UnityEvents
 * set in the Inspector. A plain UI object can then route them to methods chosen there.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class EpisodeButtonSub : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
    public UnityEvent eventPointerEnter;
    public UnityEvent eventPointerExit;
    public UnityEvent eventPointerDown;
    public UnityEvent eventPointerUp;

    // メソッド
    public void OnPointerEnter(PointerEventData ped)
    {
        this.eventPointerEnter.Invoke();
    }

    public void OnPointerExit(PointerEventData ped)
    {
        this.eventPointerExit.Invoke();
    }

    public void OnPointerDown(PointerEventData ped)
    {
        this.eventPointerDown.Invoke();
    }

    public void OnPointerUp(PointerEventData ped)
    {
        this.eventPointerUp.Invoke();
    }
}
