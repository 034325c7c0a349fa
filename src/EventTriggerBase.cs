/*
 * Gives any object with an EventTrigger five pointer hooks. On Awake it builds one trigger entry
 * each for pointer down, up, enter, exit and click. Each entry calls a virtual method that does
 * nothing here, so subclasses override only the events they need.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(EventTrigger))]
public class EventTriggerBase : MonoBehaviour {
	// Use this for initialization

	protected void Awake()
	{
		EventTrigger _eventTrigger = GetComponent<EventTrigger>();
		// Assigning a new list drops any entries set up in the Inspector before Awake.
		_eventTrigger.triggers = new List<EventTrigger.Entry>();

		EventTrigger.Entry _eventDown = new EventTrigger.Entry();
		EventTrigger.Entry _eventUp = new EventTrigger.Entry();

		EventTrigger.Entry _eventEnter = new EventTrigger.Entry();
		EventTrigger.Entry _eventExit = new EventTrigger.Entry();

		EventTrigger.Entry _eventClick = new EventTrigger.Entry();

		_eventDown.eventID = EventTriggerType.PointerDown;
		_eventUp.eventID = EventTriggerType.PointerUp;

		_eventEnter.eventID = EventTriggerType.PointerEnter;
		_eventExit.eventID = EventTriggerType.PointerExit;

		_eventClick.eventID = EventTriggerType.PointerClick;

		// The event data is ignored, because the hooks take no arguments.
		_eventDown.callback.AddListener((e) => ObjectDown());
		_eventUp.callback.AddListener((e) => ObjectUp());

		_eventEnter.callback.AddListener((e) => ObjectEnter());
		_eventExit.callback.AddListener((e) => ObjectExit());

		_eventClick.callback.AddListener((e) => ObjectClick());

		_eventTrigger.triggers.Add(_eventDown);
		_eventTrigger.triggers.Add(_eventUp);

		_eventTrigger.triggers.Add(_eventEnter);
		_eventTrigger.triggers.Add(_eventExit);

		_eventTrigger.triggers.Add(_eventClick);
	}

    protected void Start ()
    {


    }

    // Update is called once per frame
    protected virtual void Update ()
    {

    }



    public virtual void ObjectDown() { }
    public virtual void ObjectUp() { }

    public virtual void ObjectEnter() { }
    public virtual void ObjectExit() { }
    public virtual void ObjectClick() { }



}
